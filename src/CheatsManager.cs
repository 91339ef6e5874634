/*
 * Per-frame debug hotkeys that work only while the game manager reports the Race state.
 * OnLevelStarted finds the game manager by the "GameManagers" tag, and until that happens Update
 * does nothing. Each key reaches into another system by message or direct call. The keys start or
 * stop the rallenty, toggle the player's AI, log the vehicle speed while starting a depth-of-field
 * effect, show an interface flyer, or trigger the 2D screen effects.
 */
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Core;

public class CheatsManager: MonoBehaviour {
  /// <summary>
  /// Assigned in OnLevelStarted and null before it, which keeps every hotkey inactive.
  /// </summary>
  protected RR_GameManager gameManager;
	/// <summary>
	/// Debug hotkeys, read every frame of a race.
	/// </summary>
	void Update () {
		if(gameManager != null && gameManager.GameState == RR_GameManager.GameStates.Race) {
			HandleCheats();
		}
	}

	void  HandleCheats () {
		if(Input.GetKeyDown("1") ) {
		  // DontRequireReceiver means no error is raised when nothing under the level root handles
		  // the message.
		  LevelRoot.Instance.BroadcastMessage("BeginRallenty", new RallentyManager.RallentyData(0.25f, 0)  , SendMessageOptions.DontRequireReceiver);
		}
		if(Input.GetKeyDown("2") ) {
		  LevelRoot.Instance.BroadcastMessage("StopRallenty", SendMessageOptions.DontRequireReceiver);
		}
		if(Input.GetKeyDown("3") ) {
		  // FindGameObjectWithTag returns null when no Player-tagged object exists, and
		  // player.name then throws.
		  GameObject player = GameObject.FindGameObjectWithTag("Player");
		  Debug.Log("GameObject.Find(player) " + player.name);
		  player.BroadcastMessage("SetAIEnabled", true);  
		}
		if(Input.GetKeyDown("4") ) {
      GameObject player = GameObject.FindGameObjectWithTag("Player");
      Debug.Log("GameObject.Find(player) " + player.name);
      player.BroadcastMessage("SetAIEnabled", false);  
		}
		if(Input.GetKeyDown("5") ) {
      GameObject player = GameObject.FindGameObjectWithTag("Player");

      Debug.Log("SPEED: " + DALTETECMath.Floor(player.GetComponentInChildren<VehiclePhysics>().Speed*VehicleUtils.ToKmh));

      {
        // Traced through the code: the effect runs for 10*1.2 = 12 seconds at intensity 10*0.5 =
        // 5, starting at the master clock's current time.
        float duration = 10;

        DepthOfFieldController.DepthOfFieldEffectData effect = new DepthOfFieldController.DepthOfFieldEffectData();
        effect.startTime = TimeManager.Instance.MasterSource.TotalTime;
        effect.duration = duration*1.2f;
        effect.intensity = duration*0.5f;

        GameCamera.Instance.gameObject.GetComponent<DepthOfFieldController>().StartDepthOfFieldEffect(effect);
      }
		}
    if(Input.GetKeyDown("6")) {
      GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>().SendMessage("CreateDynamicFlyer", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.GoodEnd, "{ingame_fantastic}", (int)(Screen.width * 0.5f), -80));
    }

    if(Input.GetKeyDown("m")) {

      // A factor of exactly 0.5 takes the ShowEffect branch that adds three drops and sets mud
      // alpha to 0.5.
      GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Effects2DController>().ShowEffect(Effects2DController.EffectType.MUD, 0.5f);
    }

    if(Input.GetKeyDown("g")) {

      // No factor is passed, so the default of -1 applies, and the GLASS branch does not read it.
      GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Effects2DController>().ShowEffect(Effects2DController.EffectType.GLASS);
    }
	}

  private void OnLevelStarted() {
    gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
  }
}

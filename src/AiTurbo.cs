/*
 * Lets an AI car fire timed nitro boosts during a race. OnStartRace enables it with a random
 * initial cooldown. Update ends an active boost at its end time or when the game leaves the Race
 * state. Otherwise, after a 10 s cooldown, it boosts if the player is well ahead or 25 s have
 * passed, unless NotifyAttack has set a target. Boosts and ramp triggers both drive
 * EngineNitroPower, so boost end and ramp exit each check the other before zeroing it. gameManager
 * comes from OnLevelStarted and must be set before the enabled Update runs.
 */
using UnityEngine;

public class AiTurbo : MonoBehaviour {

	protected RR_GameManager 	gameManager;
	protected bool 				isEnabled;
	protected bool				boosting;

	protected float	lastTurboUseTime = -1.0f;
	protected float	turboEndTime = -1.0f;

	protected VehicleTrackData vehicleTrackData, humanTrackData, opponentToAttack;
	protected VehiclePhysics vehiclePhysics;

	protected bool isOnRamp = false;

	// Use this for initialization
	void Start () {
		isEnabled = false;
		boosting = false;
		lastTurboUseTime = -1.0f;
		turboEndTime = -1.0f;

        var humanPlayer = GameObject.FindGameObjectWithTag("Player");
        humanTrackData = humanPlayer.GetComponentInChildren<VehicleTrackData>();
        vehicleTrackData = GetComponent<VehicleTrackData>();
        vehiclePhysics = GetComponent<VehiclePhysics>();

		opponentToAttack = null;
	}
	
	// Update is called once per frame
	void Update () {
		if(!isEnabled) {
			return;
		}

        var totalTime = TimeManager.Instance.MasterSource.TotalTime;

		if(boosting) {
			if(totalTime >= turboEndTime || gameManager.GameState != RR_GameManager.GameStates.Race) {
				EndBoost(totalTime);
			}
		}
		else {
			if(totalTime - lastTurboUseTime > 10.0f && gameManager.GameState == RR_GameManager.GameStates.Race) {
				bool useTurbo = false;

				// Positive when the player's TrackPosition exceeds this car's; a gap above 5
				// triggers a catch-up boost.
				float distDiff = this.humanTrackData.TrackPosition -  this.vehicleTrackData.TrackPosition;
				if(distDiff > 5.0f) {
					useTurbo = true;
				}

				if(totalTime - lastTurboUseTime > 25.0f) {
					useTurbo = true;
				}
				
				if(opponentToAttack != null) {
					useTurbo = false;
				}
				
				if(useTurbo) {
					StartBoost(totalTime);
				}
			}
		}
	}

	private void StartBoost(float time) {
		boosting = true;

		// The int overload of Random.Range excludes 4, so a boost lasts 2, 3 or 4 s.
		turboEndTime = time + 1.0f + Random.Range(1, 4);
		vehiclePhysics.EngineNitroPower = 0.45f;

		// Broadcast through the parent so any component under the car's root with an
		// IsConsumingBoost method can react; no receiver is required.
		this.gameObject.transform.parent.BroadcastMessage("IsConsumingBoost", true, SendMessageOptions.DontRequireReceiver);
	}

	private void EndBoost(float time) {
		boosting = false;
		lastTurboUseTime = time;

		// A ramp under the car keeps its nitro power until the ramp ends.
		if(!isOnRamp) {
			vehiclePhysics.EngineNitroPower = 0.0f;
		}
		
		gameObject.transform.parent.BroadcastMessage("IsConsumingBoost", false, SendMessageOptions.DontRequireReceiver);
	}
	
	void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
	
		isOnRamp = false;
	}
	
	#region Events:
	public void OnInitRace() {
		isEnabled = false;
		boosting = false;

		vehiclePhysics.EngineNitroPower = 0.0f;

		isOnRamp = false;
	}
	
	public void OnStartRace() {
		isEnabled = true;
		boosting = false;

		// Setting the last-use time 1 to 14 s into the future delays the first boost: with 5, the
		// earliest boost is 15 s after start and a forced one comes at 30 s.
		lastTurboUseTime = TimeManager.Instance.MasterSource.TotalTime + Random.Range(1, 15);
		
		isOnRamp = false;
	}

	public void OnLevelEnd() {
		isEnabled = false;
		if(boosting) {
			EndBoost(TimeManager.Instance.MasterSource.TotalTime);
		}
		boosting = false;
	}
	
	public void IsBraking() {
		if(boosting) {
			EndBoost(TimeManager.Instance.MasterSource.TotalTime);
		}
	}
	
	void OnRampTrigger(bool withTurbo) {
		isOnRamp = true;
		vehiclePhysics.EngineNitroPower = 0.45f;
	}
	
	void OnRampTriggerExit() {
		isOnRamp = false;
		if(!boosting) {
			vehiclePhysics.EngineNitroPower = 0.0f;
		}
	}
	#endregion
	
	public void NotifyAttack(VehicleTrackData _opponentToAttack) {
		opponentToAttack = _opponentToAttack;
	}

	public void NotifyAttackEnd(VehicleTrackData _opponentToAttack) {
		opponentToAttack = null;
	}
}

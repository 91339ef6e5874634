/*
 * Keeps the car's turbo charge between 0 and 100 and turns it into extra engine nitro power.
 * Update does nothing until OnLevelStarted has found the game manager and set started. Then, each
 * frame during a race and with AI off, holding X or J spends charge at consumeCoeff per second
 * while power is applied, and otherwise charge refills at reloadCoeff per second once a second has
 * passed since the last use. Ramps with turbo add a smaller constant power, and a change in turbo
 * use is broadcast as IsConsumingBoost to the rest of the vehicle.
 */
using UnityEngine;
using DALTETEC.Core;


/// Legge input dalla tastiera e li traduce in accelerazioni sulla macchina.
public class TurboBoost : MonoBehaviour {

   protected bool started = false;
	protected bool initialized = false;
	protected float _turboValue = 100;
	protected float _lastTurboTime = -1;
	protected VehiclePhysics vehiclePhysics;
	protected bool _aiEnabled;
	protected bool turboOn;
	protected bool isUsingTurbo;
	protected bool isOnRamp;
	protected RR_GameManager gameManager;
	protected RR_SoundsManager soundsManager;
	protected RR_Interface interfaces;
	
	// Turbo consume in "percentage per second".
	// consume = consumeCoeff * time.
	// reload = reloadCoeff * time.
	public float consumeCoeff = 1.0f;
	public float reloadCoeff = 1.0f;
	
	/// <summary>
	/// Switching AI on while turbo is active cuts nitro power at once.
	/// </summary>
	void SetAIEnabled(bool value) { 
		_aiEnabled = value; 
		if (_aiEnabled && turboOn) {				
			turboOn = false;
			vehiclePhysics.EngineNitroPower = 0.0f;
		}
	}

	public bool TurboOn { get { return turboOn; } } 
	public float TurboValue { get { return _turboValue; } set { _turboValue = value; } }
	public float LastTurboTime { get { return _lastTurboTime; } }

	/// <summary>
	/// AI-driven cars never gain charge this way; charge is capped at 100.
	/// </summary>
	public void AddTurbo(float value) {
		if (_aiEnabled)
			return;
		
		_turboValue += value;
		if (_turboValue > 100.0f)
			_turboValue = 100.0f;
	}

	/// <summary>
	/// Empties down to 0 at most and stamps the time when that happens; while charge remains it
	/// applies 0.8 nitro power and refreshes the time, which delays refilling.
	/// </summary>
	public void ConsumeTurbo(float value, float time) {
		_turboValue -= value;
		if (_turboValue < 0.0f) {
			_turboValue = 0.0f;
			_lastTurboTime = time;
		}

		if (_turboValue > 0.0f) {
			vehiclePhysics.EngineNitroPower = 0.8f;
			turboOn = true;
			_lastTurboTime = time;
		}
	}
   
   void Awake()
   {
	initialized = false;
	started = false;

	_turboValue = 100.0f;
	isUsingTurbo = false;

	isOnRamp = false;
   }


   void Start() {
		vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
	}
   
   
   void Update()
   {
		if (!started)
			return;

		// turboOn is cleared every frame, so turbo stays on only while ConsumeTurbo keeps being
		// called; the base power here is overwritten if it is.
		turboOn = false; // Ogni frame mi devo ri abilitare il turbo per attivarlo.		
		if (isOnRamp) {
			vehiclePhysics.EngineNitroPower = 0.45f;
		} else {
			vehiclePhysics.EngineNitroPower = 0.0f;
		}
		
		TimeSource timeSource = TimeManager.Instance.MasterSource;
		float totalTime = timeSource.TotalTime;
		
		if (gameManager.GameState == RR_GameManager.GameStates.Race && !_aiEnabled) {
			float deltaTime = timeSource.DeltaTime;

			if (( Input.GetKey(KeyCode.X)) || Input.GetKey(KeyCode.J) ) { // Consumiamo
				if (_turboValue > Mathf.Epsilon) {
					// With consumeCoeff 1 a full charge lasts 100 seconds of holding the key.
					ConsumeTurbo (deltaTime * consumeCoeff, totalTime);
				}
			} else {
				// Refill waits until more than 1 second has passed since turbo was last used or
				// ran out.
				if (totalTime - _lastTurboTime > 1.0f) { // Ricarichiamo
					AddTurbo (deltaTime * reloadCoeff);
				}
			}
		}
		
		// Only a change in use is broadcast, so receivers get one message per start or stop, not
		// one per frame.
		if (turboOn) {
			if (!isUsingTurbo) {
				isUsingTurbo = true;
				gameObject.transform.parent.BroadcastMessage("IsConsumingBoost",true, SendMessageOptions.DontRequireReceiver);
			}
		} else {
			if(isUsingTurbo) {
				isUsingTurbo = false;
				gameObject.transform.parent.BroadcastMessage("IsConsumingBoost",false, SendMessageOptions.DontRequireReceiver);
			}
		}		
	}

	void OnLevelStarted () {
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();
		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>();
		started = true;
		isOnRamp = false;
	}
	
	void OnBonusTurbo () {
		// Only cars with keyboard input gain the bonus, which fills the charge to 100.
		if (GetComponent<PlayerKeyboardInputs>() == null)
			return;
		
		_turboValue += 100f;
		if (_turboValue > 100.0f)
			_turboValue = 100.0f;
	}

	void OnRampTrigger (bool withTurbo) {
		if(withTurbo) {
			isOnRamp = true;
		}
	}

	void OnRampTriggerExit() {
		isOnRamp = false;
	}	
}

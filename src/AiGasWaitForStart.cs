/*
 * Revs an AI car on the start line: from OnInitRace or FreezedForEndTrack until OnStartRace,
 * Update gives full throttle in bursts that stop once the engine reaches 8000 RPM, then pauses for
 * a random span.
 */
using UnityEngine;

public class AiGasWaitForStart : MonoBehaviour {

	protected bool isEnabled;
	protected VehiclePhysics vehiclePhysics;

	protected float lastchangeGearOnStartlineTimer = -1.0f;

	// Use this for initialization
	void Awake () {
		isEnabled = false;
		vehiclePhysics = GetComponent<VehiclePhysics>();

		lastchangeGearOnStartlineTimer = -1.0f;
	}
	
	
	// Update is called once per frame
	void Update () {
		if(!isEnabled) {
			return;
		}
		
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		float engineRPM = vehiclePhysics.Engine.RPM;
		
		float idealRPM = 8000.0f;
		
		VehicleInputs inputs = gameObject.GetComponent<VehicleInputs>();
		inputs.Throttle = 0.0f;
		
		if(time - lastchangeGearOnStartlineTimer > 1.0f) {
			if(engineRPM < idealRPM) {
				inputs.Throttle = 1.0f;
			}
			else {
				// With r in [-1.5, 1.5], throttle resumes r + 1 s later, so the pause lasts up to
				// 2.5 s, or there is none when r is below -1.
				lastchangeGearOnStartlineTimer = time + Random.Range(-1.5f, 1.5f);
			}
		}
	}
	
	public void OnInitRace() {
		isEnabled = true;
	}

	public void FreezedForEndTrack() {
		isEnabled = true;
	}

	public void OnStartRace() {
		isEnabled = false;
	}
}

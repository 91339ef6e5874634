/*
 * Turns engine and gearbox state into broadcast messages for this object and its children. Nothing
 * happens until OnInitRace enables it. Update then looks up VehiclePhysics in the children and its
 * Engine until both exist. After that it sends IsAccelerating or IsBraking only when throttle
 * crosses ±0.5, and OnChangeGear only when the gear changes.
 */
using UnityEngine;
using DALTETEC.Racing;

public class VehicleInputSignalerToVehicle : MonoBehaviour {
	protected Engine engine;
	protected VehiclePhysics vehiclePhysics;

	protected bool isAccelerating;
	protected bool isBraking;
	
	protected bool initialized;
	protected bool isEnabled;
	
	protected int currentGear;
	
	
	void Awake (){
		initialized = false;
		isEnabled = false;
		isAccelerating = false;
		isBraking = false;
		
		// A start value of -1 makes the first comparison broadcast the current gear, unless that
		// gear is itself -1.
		currentGear = -1;
	}
	
	void Update () {
		if (!isEnabled) return;
	
		
		if (!initialized) {
			vehiclePhysics = GetComponentInChildren<VehiclePhysics>();
					

			if (vehiclePhysics != null) {
				engine = vehiclePhysics.gameObject.GetComponent<VehiclePhysics>().Engine;
				if (engine != null) {
					initialized = true;
				}
			}
		} else {

			if (engine.Throttle > 0.5f) {
			
				if (!isAccelerating) {
					gameObject.BroadcastMessage("IsAccelerating", true, SendMessageOptions.DontRequireReceiver);
					
					isAccelerating = true;
				}
			} else {
				if (isAccelerating) {
					gameObject.BroadcastMessage("IsAccelerating", false, SendMessageOptions.DontRequireReceiver);
					
					isAccelerating = false;
				}
			}
	
			if (engine.Throttle < -0.5f) {
				if (!isBraking) {
					gameObject.BroadcastMessage("IsBraking", true, SendMessageOptions.DontRequireReceiver);
					
					isBraking = true;
				}
			} else {
				if (isBraking) {
					gameObject.BroadcastMessage("IsBraking", false, SendMessageOptions.DontRequireReceiver);
					
					isBraking = false;
				}
			}
			
			if (vehiclePhysics.GearBox.CurrentGear != currentGear){
				gameObject.BroadcastMessage("OnChangeGear", vehiclePhysics.GearBox.CurrentGear, SendMessageOptions.DontRequireReceiver);

				
				currentGear = vehiclePhysics.GearBox.CurrentGear;
			}
		}
	}
			

	public void OnInitRace() {
		isEnabled = true;
	}
}

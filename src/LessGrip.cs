using UnityEngine;

/// <summary>
/// Lowers Grip on a spectacular crash and sets it back to 1 once endEffectTime passes; -1 means no
/// pending end.
/// </summary>
public class LessGrip : MonoBehaviour {
	
	protected VehiclePhysics vehiclePhysics;
	protected bool isActive;
	
	protected float	endEffectTime;

	// Use this for initialization
	void Awake () {
		vehiclePhysics = GetComponent<VehiclePhysics>();
		isActive = false;
		endEffectTime = -1.0f;
	}
	
	// Update is called once per frame
	void Update () {
		if(!isActive) {
			return;
		}
		
		if(endEffectTime > 0.0f && TimeManager.Instance.MasterSource.TotalTime > endEffectTime) {
			endEffectTime = -1.0f;
			vehiclePhysics.Grip = 1.0f;
		}
	}
	
	void OnStartRace() {
		isActive = true;
	}

	void OnCollisionWithStrength(float impactStrength) {
		// Only moves the end time, to now + 0.15 + impactStrength, if that is later than both now
		// and the current end. Grip is left unchanged.
		float newEndTime = TimeManager.Instance.MasterSource.TotalTime + 0.15f + impactStrength;
		if(newEndTime > TimeManager.Instance.MasterSource.TotalTime && newEndTime > this.endEffectTime)
		{
			this.endEffectTime = newEndTime;
		}
	}

	void StartSpectacularCrash(Vector3 collisionPos) {
		float newEndTime = TimeManager.Instance.MasterSource.TotalTime + 1.5f;
		
		if(newEndTime > TimeManager.Instance.MasterSource.TotalTime && newEndTime > this.endEffectTime) {
			vehiclePhysics.Grip = 0.15f;
			this.endEffectTime = newEndTime;
		}
	}

	/// <summary>
	/// Ends the effect at once.
	/// </summary>
	void RestoredOnTrack() {
		this.endEffectTime = -1.0f;
		vehiclePhysics.Grip = 1.0f;
	}	
}

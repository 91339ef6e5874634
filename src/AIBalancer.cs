/*
 * Sets this AI vehicle's speed limit every frame so it keeps pace with the player, or with a
 * chosen opponent while attacking it. OnLevelSetupped caches components and the reference speed,
 * OnLevelStarted fetches the game manager, OnInitRace lets Update run, and EndTrackPassed stops
 * it. Update scales the limit by how far the vehicle is ahead of or behind its target, and
 * switches the final drive when an attack needs more than the base speed.
 */
using UnityEngine;
using System.Linq;

public class AIBalancer : MonoBehaviour {

	protected bool started = false;
	protected bool finished = false;
	protected RR_GameManager gameManager;
	protected VehicleTrackData humanVehicleTrackData;
	protected VehicleTrackData vehicleTrackData;
	protected VehicleTrackData opponentToAttack;
	protected RR_VehicleAi vehicleAi;
	protected bool isPlayerBoosting;
	protected float speedRef;
	protected bool needMorePower = false;
	protected bool prevNeedMorePower = false;

	public float levelSkillCoeff = 1f;
	public float vehicleSkill = 1f;
	public float minSkill = -0.2f;
	public float maxSkill = 0.2f;
	public float nearDistance = 10f;
	public float frontDistance = 100f;
	public float backDistance = 25f;

	public void Initialize() {
	}

	void Awake() {
		started = false;
		finished = false;
		needMorePower = false;
		prevNeedMorePower = false;
	}

	void OnLevelSetupped() {
		GameObject humanVehicle = GameObject.FindGameObjectWithTag ("Player");
		humanVehicleTrackData = humanVehicle.GetComponentInChildren<VehicleTrackData> ();

		vehicleTrackData = GetComponent<VehicleTrackData> ();
		vehicleTrackData.enabled = false;

		vehicleAi = GetComponent<RR_VehicleAi> ();

		started = false;
		isPlayerBoosting = false;

		// Every limit set in Update is a multiple of this reference speed, so levelSkillCoeff
		// scales the whole level's pace.
		speedRef = levelSkillCoeff * 185f * VehicleUtils.ToMetersPerSecs;
	}

	void Update () {
		// Update does nothing until OnInitRace sets started; gameManager is assigned in
		// OnLevelStarted, which the end-of-track check below relies on.
		if(!started) return;
		if(finished) return;

		// These locals shadow the fields so an attack can change the tuning for one frame without
		// touching the inspector values.
		float minSkill = this.minSkill;
		float maxSkill = this.maxSkill;
		float nearDistance = this.nearDistance;
		float frontDistance = this.frontDistance;
		float backDistance = this.backDistance;
		float vehicleSkill = this.vehicleSkill;
		float speedRef = this.speedRef;

		float followPos = 0.0f;
		if(opponentToAttack != null) {
			followPos = opponentToAttack.TrackPosition + 2f;
			minSkill = -0.3f;
			maxSkill = 0.2f;
			nearDistance = 0f;
			frontDistance = 25f;
			backDistance = 10f;
			vehicleSkill = isPlayerBoosting? this.vehicleSkill: 1f;
			// Takes the larger of the reduced reference speed and the opponent's current speed.
			speedRef = Mathf.Max((vehicleSkill + minSkill) * speedRef, opponentToAttack.gameObject.GetComponent<VehiclePhysics>().Speed);
		}
		else {
			followPos = humanVehicleTrackData.TrackPosition + 12f;
			vehicleSkill = this.vehicleSkill;
		}

		float skill = 0.0f;
		// Positive means the target is ahead. With the defaults, player at 100 and AI at 50: 112 −
		// 50 = 62, (62 − 10) / 25 clamps to 1, so skill is 0.2. With the AI at 130 instead: −18,
		// (18 − 10) / 100 = 0.08, so skill is −0.016.
		float followDistance = followPos - vehicleTrackData.TrackPosition;
		if(Mathf.Abs(followDistance) < nearDistance) {
			skill = 0.0f;
		}
		else if(followDistance > 0) {
			skill = maxSkill * Mathf.Clamp01((followDistance - nearDistance) / backDistance);
		}
		else {
			skill = minSkill * Mathf.Clamp01((-followDistance - nearDistance) / frontDistance);
		}

		if(isPlayerBoosting) {
			skill = 0;
		}

		// In the last 500 units before EndTrackPos the limit falls back to speedRef ×
		// vehicleSkill.
		if(vehicleTrackData.TrackPosition > gameManager.EndTrackPos - 500f) {
			skill = 0f;
		}
		vehicleAi.limitSpeed = speedRef * (vehicleSkill + skill);

		needMorePower = false;
		// This compares with the field, the base reference speed, not the local one raised above.
		if((opponentToAttack != null) && ((vehicleAi.limitSpeed) > this.speedRef)) {
			needMorePower = true;
		}
		// UpdateFinalDrive is called only when the flag changes, not on every frame.
		if(prevNeedMorePower != needMorePower) {
			GetComponent<VehicleController>().UpdateFinalDrive(needMorePower);
		}
		prevNeedMorePower = needMorePower;
	}

	void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<RR_GameManager>();
		vehicleTrackData.enabled = true;
	}

	void OnInitRace() {
		started = true;
		finished = false;
	}

	void IsPlayerBoosting(bool value) {
		isPlayerBoosting = value;
	}
	
	public void NotifyAttack(VehicleTrackData _opponentToAttack) {
		opponentToAttack = _opponentToAttack;
	}

	/// <summary>
	/// The argument is ignored, so any current target is cleared.
	/// </summary>
	public void NotifyAttackEnd(VehicleTrackData _opponentToAttack) {
		opponentToAttack = null;
	}

	void EndTrackPassed() {
		finished = true;
	}
}

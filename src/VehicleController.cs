/*
 * Drives one racing vehicle through a race's phases by reacting to Unity messages. OnLevelSetupped
 * gathers sibling components and resets flags, and OnLevelStarted finds the game manager and the
 * vehicle type string. OnInitRace holds the car on the grid and tunes the player's torque, then
 * OnStartRace releases it and hands opponents to AI. Update waits for raceInitialized and for the
 * physics to report Initialized, then caches the original final drive. After that it runs the
 * delayed precipice restore, pushes airborne cars from their inputs, freezes finished cars once
 * they settle, and detects the end of the track. The vehicleType string selects the force, torque
 * and impact constants used throughout.
 */
using UnityEngine;
using System;

	public class VehicleController : MonoBehaviour {
		protected RR_GameManager gameManager;
	
		protected VehiclePhysics vehiclePhysics;
		protected VehicleAIBase aiBase;
		protected VehicleTrackData vehicleTrackData;
		protected RR_VehicleAi aiRace;
		
		/// <summary>
		/// A value of -1 means no timer is pending; a positive value holds a TotalTime stamp from
		/// TimeManager's master source.
		/// </summary>
		protected float endTrackPassedTime = -1;
		protected float precipiceRestoreTime = -1;
		
		protected PlayerKeyboardInputs playerKeyboardInputs;
		
		/// <summary>
		/// True when the parent is not tagged "Player"; it decides between AI and keyboard control
		/// and whether camera effects play.
		/// </summary>
		protected bool isOpponent;
		
		protected bool raceInitialized;
		protected bool raceStarted;
		protected bool finished;
		
		protected bool won;
		
		protected GameObject humanPlayerGo;
		protected VehicleTrackData humanTrackData;
		
		/// <summary>
		/// Set once the finished vehicle has been frozen, so the freeze in Update runs only once
		/// for each end-track pass.
		/// </summary>
		protected bool endTrackPassedFreezed;
		
		protected GameObject restoreGo;
		
		protected bool initialized;
		
		
		
		/// <summary>
		/// Indexed by traction as GetFinalDrive and SetFinalDrive read it: 0 front, 1 rear, 2
		/// all-wheel.
		/// </summary>
		protected DALTETEC.Racing.Differential[] differentials;
		
		/// <summary>
		/// Captured once after the physics initializes; boost always scales from this value, so
		/// switching boost on and off never compounds.
		/// </summary>
		protected float finalDriveOrig;
	
		protected string vehicleType;
		
		/// <summary>
		/// Filled in Start; Update reads throttle and steering from the enabled entries while the
		/// car is airborne.
		/// </summary>
		protected VehicleInputs[] vehicleInputs;
		
		/// <summary>
		/// Reads the differential that matches the current traction and returns 1 for any other
		/// traction value; differentials must already be cached by Update.
		/// </summary>
		public float GetFinalDrive(){
			float finalDrive = 1;
			switch(vehiclePhysics.Traction){
				case VehicleUtils.Traction.FrontWheelDrive:
					finalDrive = differentials[0].FinalDrive;
				break;
				
				case VehicleUtils.Traction.RearWheelDrive:
					finalDrive = differentials[1].FinalDrive;
				break;
				
				case VehicleUtils.Traction.AllWheelDrive:
					finalDrive = differentials[2].FinalDrive;
				break;
			}
			return finalDrive;
		}
				
		/// <summary>
		/// Writes only the differential that matches the current traction; any other traction value
		/// leaves all of them unchanged.
		/// </summary>
		private void SetFinalDrive(float finalDrive){
			
			switch(vehiclePhysics.Traction){
				case VehicleUtils.Traction.FrontWheelDrive:
					differentials[0].FinalDrive = finalDrive;
				break;
				
				case VehicleUtils.Traction.RearWheelDrive:
					differentials[1].FinalDrive = finalDrive;
				break;
				
				case VehicleUtils.Traction.AllWheelDrive:
					differentials[2].FinalDrive = finalDrive;
				break;
			}
		}
	
		/// <summary>
		/// Needs a parent transform; an opponent also needs a Player-tagged object with
		/// VehicleTrackData in its children, which ExplosiveObjectHitted compares against.
		/// </summary>
		private void OnLevelSetupped () {
			
			humanPlayerGo = null;
			
			isOpponent = false;
			
			vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
			vehicleTrackData = gameObject.GetComponent<VehicleTrackData>();
			
			playerKeyboardInputs = gameObject.GetComponent<PlayerKeyboardInputs>();
			
			// The parent's tag decides the role, not the tag of this object.
			isOpponent = transform.parent.CompareTag("Player") == false;
			if (isOpponent){
				playerKeyboardInputs.enabled = false;
				
				humanPlayerGo = GameObject.FindGameObjectWithTag("Player");
				humanTrackData = humanPlayerGo.GetComponentInChildren<VehicleTrackData>();
			}
			else{
				playerKeyboardInputs.enabled = false;
				humanPlayerGo = null;
			}
		
			aiBase = gameObject.GetComponent<VehicleAIBase>();
			aiRace = gameObject.GetComponent<RR_VehicleAi>();
			
			aiBase.enabled = false;
			aiRace.enabled = false;
			
			raceInitialized = false;
			raceStarted = false;
			finished = false;
		
			initialized = false;
		
			won = false;
			
			precipiceRestoreTime = -1;
			endTrackPassedTime = -1;
			
			endTrackPassedFreezed = false;
			
		}
		
		void Start () {
			vehicleInputs = gameObject.GetComponents<VehicleInputs>();
			
		}
		
		void Update () {
			
			// Nothing below runs until OnInitRace sets raceInitialized.
			if (!raceInitialized) return;
			
			// Differentials exist only after VehiclePhysics reports Initialized, so the original
			// final drive is captured on the first such frame, and the rest of Update is skipped
			// until then.
			if (!initialized){
				if (vehiclePhysics.Initialized){
					finalDriveOrig = 1;
					
					differentials = vehiclePhysics.Differentials;
					finalDriveOrig = GetFinalDrive();
					
					initialized = true;
				}
				
				return;
			}
			
			// PrecipiceRestore stamps the time, and on the first frame more than one second later
			// the timer clears; e.g. stamped at 12.0, it clears just after 13.0. Only opponents
			// are moved here, while the player's restore goes through
			// gameManager.StartRestoringPlayer.
			if (precipiceRestoreTime>0 && TimeManager.Instance.MasterSource.TotalTime - precipiceRestoreTime>1.0f){
				precipiceRestoreTime = -1;
				if (isOpponent){
					DoRestore();
				}
			}
			
			// Wheel indices 0 to 3 are polled, so the count ranges from 0 to 4.
			int wheelsOnGround = 0;
			for (int i=0; i<4; i++){
				if (vehiclePhysics.wheelOnGround(i)){
					wheelsOnGround ++;
				}
			}
			
			// With no wheel on the ground, the last enabled VehicleInputs in the array pushes the
			// rigidbody directly; if none is enabled, both values stay 0 and nothing is applied.
			// For example, a throttle of 1 on a truck adds 500 along forward.
			if (wheelsOnGround == 0){
				
				float throttle = 0;
				float steering = 0;
				
				for (int i=0; i<vehicleInputs.Length; i++){
					if (vehicleInputs[i].enabled){
						throttle = vehicleInputs[i].Throttle;
						steering = vehicleInputs[i].Steering;
					}
				}
				
	
			
				// vehicleType is set in OnLevelStarted, which must run before this point, because
				// Equals called on a null string throws.
				if (vehicleType.Equals("truck")){
					rigidbody.AddForce(throttle*500.0f*transform.forward);
					rigidbody.AddForce(steering*3250.0f*transform.right);
					rigidbody.AddTorque(steering*150.0f*transform.up);
				}
				else if (vehicleType.Equals("quad")){
					rigidbody.AddForce(throttle*500.0f*transform.forward);			
					rigidbody.AddForce(steering*9250.0f*transform.right);
					rigidbody.AddTorque(steering*600.0f*transform.up);
				}
				else{
					rigidbody.AddForce(throttle*1000.0f*transform.forward);			
					rigidbody.AddForce(steering*12500.0f*transform.right);
					rigidbody.AddTorque(steering*750.0f*transform.up);
				}
		
			}
			
			// Eight seconds after the end-track pass the AI speed limit drops to 0. Once all four
			// wheels are down and speed is below 2, the body is frozen, wheels and inputs are
			// reset, AI is switched off and the parent hierarchy receives FreezedForEndTrack.
			// Setting the timer to -1 stops both checks.
			if (endTrackPassedTime>0){
				if (TimeManager.Instance.MasterSource.TotalTime - endTrackPassedTime>8){
					aiRace.limitSpeed = 0;
				}
				if (!endTrackPassedFreezed){
					if (wheelsOnGround == 4 && Mathf.Abs(vehiclePhysics.Speed)<2){
						endTrackPassedTime = -1;
						endTrackPassedFreezed = true;
						
						vehiclePhysics.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
						vehiclePhysics.resetWheels();
						vehiclePhysics.ResetInputs();
						
						aiBase.enabled = false;
						aiRace.enabled = false;
												
						transform.parent.gameObject.BroadcastMessage( "FreezedForEndTrack");
					}
				}
			}
			
			// EndTrackPassed sets finished, so this fires once. For the player, every vehicle
			// still racing gets FinishLineCounter 1, and LevelRoot is told to force the race end
			// with this vehicle's race data.
			if (!finished && vehicleTrackData.TrackPosition>gameManager.EndTrackPos){
				gameObject.SendMessage("EndTrackPassed");
				gameObject.SendMessage("OnNextLap", 0, SendMessageOptions.DontRequireReceiver );
				if (!isOpponent){
					for (int i=0; i<RacingManager.Instance.vehicles.Count; i++){
						if(!RacingManager.Instance.vehicles[i].RaceEnded) {
							RacingManager.Instance.vehicles[i].FinishLineCounter = 1;
						}
					}
					LevelRoot.Instance.BroadcastMessage("ForceRaceEnd", GetComponent<VehicleRaceData>());
				}
					
			}
			
		}
		
		/// <summary>
		/// The manager is found by its "GameManagers" tag, and the vehicle type is looked up from
		/// the parent object's name.
		/// </summary>
		private void OnLevelStarted () {
			gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		
			won = false;
			
			vehicleType = gameManager.GetVehicleStringIdFromName(transform.parent.gameObject.name);
		}
		
		private void IsConsumingBoost(bool value){

			UpdateFinalDrive(value);
		}
		
		/// <summary>
		/// While boosting, the final drive drops to 0.7 of the original for opponents and 0.75 for
		/// the player; e.g. an original of 4.0 gives 2.8 or 3.0. Turning boost off restores the
		/// original.
		/// </summary>
		public void UpdateFinalDrive(bool value){
			if (value){
				if(isOpponent) {
					SetFinalDrive(finalDriveOrig * 0.7f);
				}
				else {
					SetFinalDrive(finalDriveOrig * 0.75f);
				}
			}
			else{
				SetFinalDrive(finalDriveOrig);
			}
		}
		
		/// <summary>
		/// Prepares the grid: AI is off, X/Z position and Y rotation are frozen so the car cannot
		/// move before the start, auto-shift is off, and the engine is at 0 RPM in gear 0.
		/// </summary>
		public void OnInitRace(){
		
			aiBase.enabled = false;
			aiRace.enabled = false;
			
			if (!isOpponent){
				playerKeyboardInputs.enabled = false;
			}
		
			raceInitialized = true;
			
			rigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationY;
			
			vehiclePhysics.AutoShiftEnabled = false;
			vehiclePhysics.StopRearing();
			vehiclePhysics.Engine.SetRPM(0);
			vehiclePhysics.GearBox.ChangeGear(0);
			
			if (isOpponent){
				// Opponents get a long stuck timeout while they wait on the grid; OnStartRace sets
				// it to 2 for everyone.
				aiBase.timeToStartStuck = 200;
			}
			else{
				playerKeyboardInputs.enabled = true;
				aiBase.enabled = false;
			}
			
			
			// Player only: the torque coefficient is scaled by type (buggy 0.9, rally 0.85, truck
			// 0.75 plus an XML coefficient factor of 0.95), and a quad raises its XML coefficient
			// by 1.1. RefreshEngineTorqueCurve applies the values. Each call multiplies whatever
			// values are current.
			if (!isOpponent){
				float engineTorqueCoeff = vehiclePhysics.EngineTorqueCoeff;
				switch (vehicleType){
					case "quad":
						vehiclePhysics.EngineTorqueCoeff = engineTorqueCoeff;
						
						vehiclePhysics.XmlTorqueCoeff  = vehiclePhysics.XmlTorqueCoeff * 1.1f;
						vehiclePhysics.RefreshEngineTorqueCurve();
						
					break;
					
					case "buggy":
						engineTorqueCoeff = engineTorqueCoeff * 0.9f;
						vehiclePhysics.EngineTorqueCoeff = engineTorqueCoeff;
						vehiclePhysics.RefreshEngineTorqueCurve();
						break;
						
					case "rally":
						engineTorqueCoeff = engineTorqueCoeff * 0.85f;
						vehiclePhysics.EngineTorqueCoeff = engineTorqueCoeff;
						vehiclePhysics.RefreshEngineTorqueCurve();
						break;
						
					case "truck":
						engineTorqueCoeff = engineTorqueCoeff * 0.75f;
						
						vehiclePhysics.XmlTorqueCoeff  = vehiclePhysics.XmlTorqueCoeff * 0.95f;
						
						
												
						vehiclePhysics.EngineTorqueCoeff = engineTorqueCoeff;
						vehiclePhysics.RefreshEngineTorqueCurve();
						break;
				}
			}
		}
		
		/// <summary>
		/// Lifts all constraints and turns auto-shift on; only opponents have their AI enabled
		/// here.
		/// </summary>
		public void OnStartRace(){
			rigidbody.constraints = RigidbodyConstraints.None;
			aiBase.ResetStuck();
			
			vehiclePhysics.AutoShiftEnabled = true;
			
			if (isOpponent){
				aiBase.enabled = true;
				aiRace.enabled = true;
				aiBase.ResetStuck();
			}
			
			aiBase.timeToStartStuck = 2;
			
			raceStarted = true;
			finished = false;
			
		}
		
		/// <summary>
		/// Ignored before race initialization and for opponents; for the player it swaps between AI
		/// and keyboard control. EndTrackPassed also calls it through SendMessage.
		/// </summary>
		public void SetAIEnabled(bool aiEnabled){
			
			if (!raceInitialized) return;
			
			if (!isOpponent){
				if (aiEnabled){
					aiRace.enabled = true;
					aiBase.enabled = true;
					aiBase.ResetStuck();
					aiBase.timeToStartStuck = 200;
					
					playerKeyboardInputs.enabled = false;
				}
				else{
					aiRace.enabled = false;
					aiBase.enabled = false;
					playerKeyboardInputs.enabled = true;
				}
			}
			
		}
		
		private void Attacked(Collision collision){
			
			if (!isOpponent){
				GameCamera.ShakeData shake = new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, 1.0f, 6, true);
				GameCamera.Instance.StartShake(shake);
			}
			
		}
		
		private void OnLand(LandController.LandInfo landInfo){
			
			if (!isOpponent){
				// The camera shakes only when the landing is faster than 10 downward, with
				// intensity set to half the excess and clamped to 0–4. For example, velocity.y of
				// -16 gives 6 and intensity 3, while -30 gives 20, clamped to 4.
				float ammount = -landInfo.velocity.y - 10.0f;
				if (ammount>0){
					float intensity = Mathf.Clamp(ammount*0.5f, 0, 4);
					GameCamera.ShakeData shake = new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, 1.0f, intensity, true);
					GameCamera.Instance.StartShake(shake);
				}
			}
			
		}
		
		/// <summary>
		/// A point is unsafe when any other vehicle stands within 5 meters horizontally; height is
		/// ignored.
		/// </summary>
		private bool CheckSafePoint(Vector3 pos)
		{
			bool safe = true;
				
			for(int i = 0; i < RacingManager.Instance.vehicles.Count; i++)
			{
				VehicleRaceData riv = RacingManager.Instance.vehicles[i];
				if(riv.gameObject != gameObject)
				{
					Vector3 riv2Me = pos - riv.gameObject.transform.position;
					riv2Me.y = 0; // Dont take care of height.
		
					if(riv2Me.magnitude < 5.0f) // 5 meters MAX OUT OF COLLISION RANGE TO RESTORE.
					{
						safe = false;
					}
				}
	
			}
			
			return safe;
		}
		
		/// <summary>
		/// Targets the track point of restoreGo's track data. If that spot is occupied, it tries
		/// slots 5 m apart along restoreGo's right axis, centred by numVehicles; e.g. with 4
		/// vehicles, startOffset is 1.5 and the slots lie at -7.5, -2.5, 2.5 and 7.5 m. The number
		/// of slots tried follows vehicles.Count.
		/// </summary>
		private void OnRestore(GameObject restoreGo) {
			
			restoreGo.SendMessage("OnPostInit");
			
			VehicleTrackData trackData = restoreGo.GetComponent<VehicleTrackData>();
			
			DALTETEC.Math.DALTETECVector3 trackPoint = new DALTETEC.Math.DALTETECVector3();
			DALTETEC.Math.DALTETECVector3 tangent = new DALTETEC.Math.DALTETECVector3();
			trackData.Token.TokenToWorld (trackData.Longitudinal, trackData.Trasversal, out trackPoint, out tangent);
			Vector3 pos = trackPoint;
			
			
			
			bool safe = CheckSafePoint(pos);
			
			if(!safe) {
				float startOffset = -0.5f + RR_GameManager.PlayerPersistentData.numVehicles / 2.0f;
			
				int safe_check = 0;
				for(int i = 0; i < RacingManager.Instance.vehicles.Count; i++) 
				{
					Vector3 slotPos = restoreGo.transform.position + restoreGo.transform.right * (-startOffset + i) * 5;
					safe = CheckSafePoint(slotPos);		
					if(safe) {
						pos = slotPos;
						break;
					} else {
						safe_check++;
					}
				}
				
				if(safe) {
					Debug.Log("RESTORED WITH check " + safe_check);
				}
				
			}
			
			// When no slot is free, restoreGo's own position is used; the height always comes from
			// restoreGo.
			if(!safe) {
				pos = restoreGo.transform.position;
			}
			
			pos.y = restoreGo.transform.position.y;
			
			// Velocity is zeroed and the rotation is set directly, so the vehicle does not keep
			// its fall momentum.
			gameObject.rigidbody.MovePosition(pos);
			gameObject.rigidbody.MoveRotation(restoreGo.transform.rotation);
			gameObject.rigidbody.velocity = new Vector3();
			gameObject.rigidbody.rotation = restoreGo.transform.rotation;
			
			
		}
		
		private void StartRestoreOnTrack () {
		}
		
		/// <summary>
		/// Ignored while a restore is already pending; Update performs the restore about a second
		/// later.
		/// </summary>
		private void PrecipiceRestore(GameObject _restoreGo) {
		
			if (precipiceRestoreTime>0) return;
			
			restoreGo = _restoreGo;
			
			float time = TimeManager.Instance.MasterSource.TotalTime;
			precipiceRestoreTime = time;
			
			
			if (!isOpponent){
				gameManager.StartRestoringPlayer(time);
			}
		}
		
		private void DoRestore () {
			OnRestore(restoreGo);
			
		}
		
		/// <summary>
		/// AI takes over after the finish, with a speed limit of 35 for the player and 25 for
		/// opponents, minus up to 15 by race position. For example, a player in 3rd of 6 gets 35 -
		/// 15*(2/6) = 30.
		/// </summary>
		private void EndTrackPassed(){
			
			finished = true;
			
				gameObject.SendMessage("SetAIEnabled", true);
				aiRace.limitSpeed = 25;
				if (!isOpponent){
					aiRace.limitSpeed = 35;
				}
				
				aiRace.limitSpeed = aiRace.limitSpeed - 15.0f * ((GetComponent<VehicleRaceData>().Position - 1.0f) / RR_GameManager.PlayerPersistentData.numVehicles);
		
			endTrackPassedTime = TimeManager.Instance.MasterSource.TotalTime;	
			endTrackPassedFreezed = false;
		}
		
		/// <summary>
		/// Opponents more than 10 track units behind the player ignore hits. The effect is the
		/// vehicle factor times the object factor, so trucks and any unlisted type or object give 0
		/// and no effect; e.g. a buggy hitting a bush gives 0.375.
		/// </summary>
		private void ExplosiveObjectHitted(ExplosiveObject explosiveObject){
			
			if (isOpponent && vehicleTrackData.TrackPosition<humanTrackData.TrackPosition - 10){
				return;
			}
			
			float vehicleSensibilityFactor = 0;
			
			switch (vehicleType){
				case "quad":
					vehicleSensibilityFactor = 1;
				break;
				
				case "buggy":
					vehicleSensibilityFactor = 0.75f;
				break;
				
				case "rally":
					vehicleSensibilityFactor = 0.55f;
				break;
				
				case "truck":
					vehicleSensibilityFactor = 0.0f;
				break;
			}
			
			float objectSensibilityFactor = 0;
			
			switch (explosiveObject.explosiveObjectType){
				case ExplosiveObject.ExplosiveObjectType.BUSH:
					objectSensibilityFactor = 0.5f;
					break;
				case ExplosiveObject.ExplosiveObjectType.TREE1:
					objectSensibilityFactor = 1;
					break;
					
				case ExplosiveObject.ExplosiveObjectType.TREE2:
					objectSensibilityFactor = 1;
					break;
			}
			
			vehicleSensibilityFactor *= objectSensibilityFactor;
			
			if (vehicleSensibilityFactor>0 ){
				
				if (!isOpponent){
					// Shake duration and strength both scale with the combined factor.
					GameCamera.ShakeData shake = new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, 1.5f*vehicleSensibilityFactor, 8*vehicleSensibilityFactor, true);
					GameCamera.Instance.StartShake(shake);
				}
				
				
				
				if (!isOpponent){
					DepthOfFieldController.DepthOfFieldEffectData dofShake = new DepthOfFieldController.DepthOfFieldEffectData();
					dofShake.startTime = TimeManager.Instance.MasterSource.TotalTime;
					dofShake.duration = 0.75f;
					dofShake.intensity = vehicleSensibilityFactor;
					GameCamera.Instance.gameObject.GetComponent<DepthOfFieldController>().StartDepthOfFieldEffect(dofShake);
				}
				
				// The impulse pushes the vehicle horizontally away from the object at 9000 times
				// the factor, backward along the track tangent at 8500 times the factor, and
				// upward at 1500 times the factor at the object's position, which tips the car.
				Vector3 explosiveObjectDir = explosiveObject.gameObject.transform.position - transform.position;
				explosiveObjectDir.y = 0;
				explosiveObjectDir.Normalize();
				
				Vector3 resultForce = -explosiveObjectDir*vehicleSensibilityFactor*9000;
				
				if (vehicleTrackData!=null){
					resultForce -= vehicleTrackData.TokenTangent*vehicleSensibilityFactor*8500;
				}
				
				rigidbody.AddForce(resultForce, ForceMode.Impulse);
			
				
				Vector3 upwardForce = vehicleSensibilityFactor*1500*Vector3.up;
				rigidbody.AddForceAtPosition(upwardForce, explosiveObject.gameObject.transform.position, ForceMode.Impulse);
			}
		}
}

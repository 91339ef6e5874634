/*
 * Drives a chase camera behind the player's vehicle, with a finite-state machine calling
 * OnFollowVehicleEnter, OnFollowVehicleExec and OnFollowVehicleExit. Each Exec step builds a frame
 * from three wheel positions and can twist it toward the track tangent. It then eases yaw, roll,
 * distance and lateral slide from the vehicle's velocity, lifts the camera when a truck is close,
 * adds shake noise and eases the field of view. The public setters only store targets (the fields
 * ending in To), which Exec approaches at a fixed rate. Offset blends, crash focus and
 * return-to-follow blends are armed by other methods and applied inside Exec. Awake runs Init to
 * capture the original offsets, and OnLevelStarted must run before OnSpectacularCrash because it
 * is the only place gameManager is set.
 */
using System;
using UnityEngine;
using DALTETEC;
using DALTETEC.Math;

using FSMData = FiniteStateMachine.FSMObject;

/** @brief Aim the vehicle from a certain point.
 */
public class FollowVehicle : MonoBehaviour
{
	/// <summary>
	/// Assigned only in OnLevelStarted; OnSpectacularCrash reads its GameState.
	/// </summary>
	protected RR_GameManager gameManager;
	
	/// <summary>
	/// Vehicle.
	/// </summary>
	public VehiclePhysics vehicle;
	
	/// <summary>
	/// Found on the player vehicle in OnFollowVehicleEnter; Exec reads TokenTangent and Trasversal
	/// from it.
	/// </summary>
	public VehicleTrackData trackData;
	
	/// <summary>
	/// Pivot Offset.
	/// </summary>
	public Vector3 pivotOffset = new DALTETECVector3(0f, 0f, 1.55f);
	
	/// <summary>
	/// How much does the lateral angle (yaw) of the vehicle affect the camera.
	/// </summary>
	public float yawMultiplier = 0.07875f;
	
	/// <summary>
	/// How much does the lateral offset of the camera move with yaw.
	/// </summary>
	public float latOffsetMult = 0.013499999f;

	/// <summary>
	/// How much does the inclination angle of the vehicle affect the camera. 
	/// </summary>
	public float rollMultiplier = -12.5f;
	
	/// <summary>
	/// Basic offset in Z alxis.
	/// </summary>
	public float offsetBase = 0.95f;
	
	/// <summary>
	/// Offset multiplier.
	/// </summary>
	public float offsetMultiplier = 0.018f;
	
	/// <summary>
	/// Offset maximum speed.
	/// </summary>
	public float offsetMaxSpeed = 205f * VehicleUtils.ToMetersPerSecs;
	
	/// <summary>
	/// Base field of view.
	/// </summary>
	public float fovBase = 45f;
	
	/// <summary>
	/// Field of view increase with speed.
	/// </summary>
	public float fovSpeedMult = 0.4f;
	
	/// <summary>
	/// Offset for destino.
	/// </summary>
	public Vector3 sourceOffset;
	
	/// <summary>
	/// Target for destino.
	/// </summary>
	public Vector3 targetOffset;
	
	/// <summary>
	/// Captured by Init; ResetCamInterp, ReturnToFollowCam and OnStartRace blend back to these two
	/// values.
	/// </summary>
	public Vector3 origSourceOffset;
	
	public Vector3 origTargetOffset;
	
	/// <summary>
	/// This sets the vehicle orientation for the camera (little curves, etc).
	/// </summary>
	public bool tokenOrientation = true;

	/// <summary>
	/// Blend parameter used to rotate upDir toward forward; Exec moves it toward pitchValueTo.
	/// </summary>
	protected float pitchValue = 1f;
	
	protected float pitchValueTo;

	protected float rollValue = 1f;
	
	protected float rollValueTo = 1f;

	/// <summary>
	/// Angle in radians beyond which the track-tangent correction in Exec starts; eased toward
	/// maxAngleTo.
	/// </summary>
	protected float maxAngle;
	
	protected float maxAngleTo;

	protected float yawMultiplierTo;

	protected float rollMultiplierTo;
	
	protected float yawMultiplierOrig;
	
	protected float rollMultiplierOrig;
	
	/// <summary>
	/// True while the flipped-vehicle settings (all targets zero) are in force; Exec clears it once
	/// the vehicle is upright again.
	/// </summary>
	protected bool haveTorestoreCrashCam;

	public bool vehicleOnBack;
	
	/// <summary>
	/// Smoothed from sideways velocity each step; yawAngle turns the camera offset and rollAngle
	/// tilts the up vector.
	/// </summary>
	protected float yawAngle;
	
	protected float rollAngle;
	
	/// <summary>
	/// Smoothed distance scale; Exec uses offset - 1 to stretch the source and target offsets.
	/// </summary>
	protected float offset = 1f;
	
	protected float latOffset;
	
	/// <summary>
	/// While true, Exec seeds tokenTangent and prevRotation directly instead of smoothing them.
	/// </summary>
	protected bool firstFrame = true;

	protected DALTETECQuaternion prevRotation;

	protected DALTETECVector3 noise = default(DALTETECVector3);

	/// <summary>
	/// Time at which the current shake ends; noise is active while time &lt;= noiseTimer.
	/// </summary>
	protected float noiseTimer = -1f;
	
	protected float noiseIntensity = 1f;
	
	protected float noiseDuration = 1f;

	protected bool isUsingTurbo = false;
	
	protected float latOffsetMultOrig;

	/// <summary>
	/// Kept within 45..95 by Exec before it is written to the camera.
	/// </summary>
	protected float _fieldOfView = 50f;
	
	protected bool raceStarted = false;
	
	/// <summary>
	/// 0..1 weight that lifts the camera by up to 2.5 units while a truck is close in front or
	/// beside the vehicle.
	/// </summary>
	protected float vehicleOnBackCoeff = 0.0f;
	
	/// <summary>
	/// Start time of the crash focus; Exec runs the effect while (time - crashTimer) * 2 &lt;= 1.
	/// </summary>
	protected float crashTimer = -1f;
	
	protected bool noiseProgressive;

	protected GameObject crashObject;

	/// <summary>
	/// -1 means no return blend is running; otherwise the start time of the blend armed by
	/// ReturnToFollowCamWithInterp.
	/// </summary>
	protected float startIntTime = -1;
	protected float intTimeLenght;

	/// <summary>
	/// 0.45 * PI radians, that is 81 degrees.
	/// </summary>
	public static float MaxAngle = DALTETECMath.PI * 0.45f;
	
	/// <summary>
	/// Last non-degenerate track tangent, kept so that a zero tangent from trackData does not reset
	/// the orientation.
	/// </summary>
	protected DALTETECVector3 tokenTangent = default(DALTETECVector3);

	protected Vector3 camIntPos;
	protected Quaternion camIntRot;

	/// <summary>
	/// -1 means no offset blend is running; otherwise its start time, with the start and end
	/// offsets stored in the fields below.
	/// </summary>
	protected float _camInterpTimer = -1;
	protected float _camInterpTimeLength;
	protected DALTETECVector3 _camInterpSource;
	protected DALTETECVector3 _camInterpTarget;
	protected DALTETECVector3 _camInterpSourceStart;
	protected DALTETECVector3 _camInterpTargetStart;

	protected float antiWall = 1f;
	
	/// <summary>
	/// Takes the current offsets and multipliers as the originals and sets every target equal to
	/// its current value, so nothing eases on the first step.
	/// </summary>
	public void Init()
	{
		origSourceOffset = sourceOffset;
		origTargetOffset = targetOffset;
		sourceOffset = origSourceOffset;
		targetOffset = origTargetOffset;

		pitchValueTo = pitchValue;

		rollValueTo = rollValue;

		maxAngle = MaxAngle;
		maxAngleTo = maxAngle;

		yawMultiplierTo = yawMultiplier;

		rollMultiplierTo = rollMultiplier;
		
		yawMultiplierOrig = yawMultiplier;
		rollMultiplierOrig = rollMultiplier;
		latOffsetMultOrig = latOffsetMult;
		
		haveTorestoreCrashCam = false;
	}

	void Awake()
	{
		vehicleOnBackCoeff = 0.0f;
		raceStarted = false;
		Init();
	}


	/// <summary>
	/// Sends InitializeLoadingPage with the argument true to the RR_Interface on the object tagged
	/// Interface.
	/// </summary>
	void Start ()
	{
		GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>().SendMessage("InitializeLoadingPage", true);
	}

	public void SetPitchValueTo(float value)
	{
		pitchValueTo = value;
	}
	
	public void SetRollValueTo(float value)
	{
		rollValueTo = value;
	}
	
	public void SetMaxAngleTo (float value) 
	{
		maxAngleTo = value;
	}
	
	public void SetYawMultiplierTo (float value) 
	{
		yawMultiplierTo = value;
	}
	
	public void SetRollMultiplierTo (float value)
	{
		rollMultiplierTo = value;
	}
	
	/// <summary>
	/// Arms a linear blend of sourceOffset and targetOffset from their current values to the given
	/// ones; Exec computes (time - start) / timeLength. For example, time 10 and timeLength 2 give
	/// 0.5 at time 11.
	/// </summary>
	public void SetupCamInterp(DALTETECVector3 source, DALTETECVector3 target, float time, float timeLength)
	{
		// A length below float.Epsilon applies the offsets at once and cancels any blend that is
		// running.
		if (timeLength < float.Epsilon) {
			sourceOffset = source;
			targetOffset = target;
			_camInterpTimer = -1f;
			return;
		}
		_camInterpTimer = time;
		_camInterpTimeLength = timeLength;
		_camInterpSource = source;
		_camInterpTarget = target;
		_camInterpSourceStart = sourceOffset;
		_camInterpTargetStart = targetOffset;
	}
	
	/// <summary>
	/// Same blend as SetupCamInterp, but toward the original offsets captured by Init.
	/// </summary>
	public void ResetCamInterp(float time, float timeLength)
	{
		_camInterpTimer = time;
		_camInterpTimeLength = timeLength;
		_camInterpSource = origSourceOffset;
		_camInterpTarget = origTargetOffset;
		_camInterpSourceStart = sourceOffset;
		_camInterpTargetStart = targetOffset;
	}

	public void StartCamShake (GameCamera.ShakeData _shakeData)
	{
		// A new shake is ignored only when the current one has not ended yet and is stronger. For
		// example, with noiseTimer 12 and intensity 2, a shake at time 11 with intensity 1 is
		// dropped, while intensity 3 replaces it and ends at 11 + duration.
		if (_shakeData.time - noiseTimer < 0f && _shakeData.intensity < noiseIntensity) {
			return;
		}
		noiseTimer = _shakeData.time + _shakeData.duration;
		noiseIntensity = _shakeData.intensity;
		noiseProgressive = _shakeData.progressive;
		noiseDuration = _shakeData.duration;
	}
	
	/// <summary>
	/// Stores the current camera pose; at the end of each Exec step the computed pose is blended
	/// from it over timeLenght.
	/// </summary>
	public void ReturnToFollowCamWithInterp (float time, float timeLenght) 
	{
		startIntTime = time;
		camIntPos = gameObject.camera.transform.position;
		camIntRot = gameObject.camera.transform.rotation;
		intTimeLenght = timeLenght;
		Debug.Log("ReturnToFollowCamWithInterp");
	}
	
	public void ReturnToFollowCam (float time, float timeLenght) 
	{
		// Starts the offset blend from the present world-space gap between camera and vehicle,
		// moving toward the original offsets.
		sourceOffset = gameObject.transform.position - vehicle.gameObject.transform.position;
		SetupCamInterp(origSourceOffset, origTargetOffset, time, timeLenght);
		Debug.Log("ReturnToFollowCamWithInterp");
	}
		
	public void OnFollowVehicleEnter (FSMData self, float time)
	{
		Debug.Log("OnFollowVehicleEnter");
		// Picks up the VehiclePhysics under the object tagged Player, then resets all smoothed
		// state so the first Exec step starts fresh.
		vehicle = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<VehiclePhysics>();
		trackData = vehicle.gameObject.GetComponent<VehicleTrackData>();
		yawAngle = 0f;
		rollAngle = 0f;
		offset = offsetBase;
		latOffset = 0f;
		firstFrame = true;
		crashObject = null;
		startIntTime = -1f;
		isUsingTurbo = false;
		haveTorestoreCrashCam = false;
	}
	
	public void OnFollowVehicleExec(FSMData self, float time)
	{
		if (null == vehicle) {
			return;
		}
		if (TimeManager.Instance.MasterSource.IsPaused) {
			return;
		}

		// Steps use Time.fixedDeltaTime, while the time argument is used only for the timed blends
		// and shakes.
		float deltaTime = Time.fixedDeltaTime;
		
		// Targets are approached at 9.75 per second, or 2 per second while pitch is rising. For
		// example, at deltaTime 0.02 that is 0.195 or 0.04 per step.
		float interpRateMult = 9.75f;
		if (pitchValue < pitchValueTo) {
			interpRateMult = 2f;
		}

		pitchValue = Mathf.MoveTowards(pitchValue, pitchValueTo, deltaTime*interpRateMult);
		
		rollValue = Mathf.MoveTowards(rollValue, rollValueTo, deltaTime*interpRateMult);

		maxAngle = Mathf.MoveTowards(maxAngle, maxAngleTo, deltaTime*interpRateMult);
		
		yawMultiplier = Mathf.MoveTowards(yawMultiplier, yawMultiplierTo, deltaTime*interpRateMult);
		
		rollMultiplier = Mathf.MoveTowards(rollMultiplier, rollMultiplierTo, deltaTime*interpRateMult);
		
		if (_camInterpTimer != -1) {
			float val = ((time - _camInterpTimer) / _camInterpTimeLength);
			// The blend fraction is clamped at 1; on reaching it the final offsets stay and the
			// blend is turned off.
			if (val > 1) {
				val = 1;
			}

			this.sourceOffset = _camInterpSourceStart + (_camInterpSource - _camInterpSourceStart) * val;
			this.targetOffset = _camInterpTargetStart + (_camInterpTarget - _camInterpTargetStart) * val;

			if (val == 1) {
				_camInterpTimer = -1;
			}
		}

		DALTETECVector3 wheelFL = vehicle.GetWheelPositionPrecomputed(0);
		DALTETECVector3 wheelRR = vehicle.GetWheelPositionPrecomputed(2);
		DALTETECVector3 wheelRL = vehicle.GetWheelPositionPrecomputed(3);

		// forward runs from wheel 2 to wheel 0 and right from wheel 2 to wheel 3.
		DALTETECVector3 forward = wheelFL - wheelRR;
		DALTETECVector3 right = wheelRL - wheelRR;

		forward.Normalize();
		right.Normalize();

		// Removes the vertical part of right; when right is nearly vertical, a horizontal side
		// vector is taken from forward crossed with up.
		DALTETECVector3 flatRight = right - DALTETECVector3.Dot(right, DALTETECVector3.up) * DALTETECVector3.up;

		if (flatRight.sqrMagnitude < DALTETECMath.SqrEpsilon) {
			flatRight = DALTETECVector3.Cross(forward, DALTETECVector3.up);
		}

		flatRight.Normalize();

		// rollValue weights how far the side axis follows the body's own right vector rather than
		// the level one.
		DALTETECVector3 side = DALTETECVector3.Rotate(flatRight, right, rollValue);
		
		DALTETECVector3 upDir = DALTETECVector3.Cross(side, DALTETECVector3.up);
		upDir.Normalize();

		Vector3 translateToken = new Vector3();
		
		DALTETECVector3 currPivotOffset = pivotOffset;
		
		//Gets the tangent to the middle of the road as an DALTETECVector3
		if (trackData != null && tokenOrientation) {
			
			// On the first frame the tangent is taken as is; after that a near-zero tangent keeps
			// the previous one.
			if (firstFrame || trackData.TokenTangent.sqrMagnitude > DALTETECMath.SqrEpsilon) {
				tokenTangent = trackData.TokenTangent;
			}
			
			// The dot and the XZ cross product of the tangent and forward, passed to Atan2 as
			// (cross, dot), give the signed angle between them in -PI..PI.
			float sinYaw = 	tokenTangent.x * forward.x + tokenTangent.z * forward.z;
			float cosYaw =  tokenTangent.x * forward.z - tokenTangent.z * forward.x;

			float sinRoll =  tokenTangent.x * upDir.x + tokenTangent.z * upDir.z;
			float cosRoll =  tokenTangent.x * upDir.z - tokenTangent.z * upDir.x;

			float angYaw = DALTETECMath.Atan2(cosYaw, sinYaw);
			float angRoll = DALTETECMath.Atan2(cosRoll, sinRoll);

			float remain = 0;
			float fac = 0;
			DALTETECQuaternion rotY = new DALTETECQuaternion(0, 0, 0, 1);
			DALTETECQuaternion rotZ = new DALTETECQuaternion(0, 0, 0, 1);

			// Past maxAngle, fac ramps from 0 to 1 as the angle goes up to PI. Example with
			// maxAngle 0.45PI and angYaw 0.8PI: fac is about 0.636, remain 0.2PI is below maxAngle
			// so angYaw becomes 1.05PI, then 0.6PI after removing maxAngle, and is halved to 0.3PI
			// for a Y rotation of 0.6PI.
			if (angYaw > maxAngle || angYaw < -maxAngle) {
				fac = (DALTETECMath.Abs(angYaw) - maxAngle) / (DALTETECMath.PI - maxAngle);
				remain = DALTETECMath.PI - DALTETECMath.Abs(angYaw);
				if (remain < maxAngle) {
					if (angYaw < 0) {
						angYaw -= maxAngle - remain;
					} else {
						angYaw += maxAngle - remain;
					}
				}

				angYaw = angYaw < 0 ? angYaw + maxAngle : angYaw - maxAngle;
				angYaw *= 0.5f;

				rotY.y = DALTETECMath.Sin(angYaw);
				rotY.w = DALTETECMath.Cos(angYaw);
				rotY.Normalize();
			}

			if (angRoll > maxAngle || angRoll < -maxAngle) {
				// fac keeps the larger overshoot of yaw and roll.
				fac = DALTETECMath.Max(fac, (DALTETECMath.Abs(angRoll) - maxAngle) / (DALTETECMath.PI - maxAngle));
				remain = DALTETECMath.PI - DALTETECMath.Abs(angRoll);
				if (remain < maxAngle) {
					if (angRoll < 0) {
						angRoll -= maxAngle - remain;
					} else {
						angRoll += maxAngle - remain;
					}
				}

				angRoll = angRoll < 0 ? angRoll + maxAngle : angRoll - maxAngle;
				angRoll *= 0.5f;

				rotZ.y = DALTETECMath.Sin(angRoll);
				rotZ.w = DALTETECMath.Cos(angRoll);
				rotZ.Normalize();
			}

			// The overshoot pulls the pivot back by 1.5 and raises the camera by 3 per unit of
			// fac; side is turned by the halfway blend of the yaw and roll rotations.
			currPivotOffset.z -= fac * 1.5f;
			translateToken.y = fac * 3f;
			rotY.Rotate(forward, ref forward);
			rotZ.Rotate(upDir, ref upDir);
			rotY = DALTETECQuaternion.Slerp(rotY, rotZ, 0.5f);
			rotY.Rotate(side, ref side);
		}

		// The frame axes are side (x), the cross of upVecRaw and side (y) and upVecRaw (z).
		DALTETECVector3 upVecRaw = DALTETECVector3.Rotate(upDir, forward, pitchValue);

		DALTETECVector3 upVec = DALTETECVector3.Cross(upVecRaw, side);

		DALTETECMatrix4x4 transf;
		transf = new DALTETECMatrix4x4 ();
		transf.xAxis = side;
		transf.yAxis = upVec;
		transf.zAxis = upVecRaw;
		
		// The pivot sits at the midpoint of wheels 0 and 3 plus currPivotOffset expressed in this
		// frame.
		DALTETECVector3 pivotPos = transf.MultiplyVector(currPivotOffset) + 0.5f * (wheelFL + wheelRL);
		transf.position = pivotPos;
		DALTETECQuaternion pivotRot = transf.rotation;
		
		if (firstFrame) {
			prevRotation = pivotRot;
		} else {
			// Slerp factor deltaTime * 8, capped at 1: 0.16 per step at deltaTime 0.02.
			pivotRot = DALTETECQuaternion.Slerp(prevRotation, pivotRot, DALTETECMath.Min(deltaTime*8f, 1f));
			prevRotation = pivotRot;
			transf.rotation = pivotRot;
		}
		
		DALTETECVector3 velocity = vehicle.Velocity;

		float velSide = DALTETECVector3.Dot(velocity, side);
		float velForward = DALTETECVector3.Dot(velocity, upVecRaw);

		// Each quantity moves a fraction min(1, deltaTime * rate) of the way to its target, with
		// rates 2.5 for yaw, 8 for roll, 8 for distance and 2 for lateral slide.
		float yawTarget = velSide * yawMultiplier;

		yawAngle += (yawTarget - yawAngle) * DALTETECMath.Min(1f, deltaTime * 2.5f);

		float rollTarget = velSide * rollMultiplier;

		rollAngle += (rollTarget - rollAngle) * DALTETECMath.Min(1f, deltaTime * 8f);

		// Example with the defaults: velForward 40 gives 0.95 + 40 * 0.018 * 2.5 = 2.75.
		float offsetTarget = offsetBase + DALTETECMath.Abs(DALTETECMath.Min(velForward, offsetMaxSpeed)) * offsetMultiplier * 2.5f;

		offset += (offsetTarget - offset) * DALTETECMath.Min(1f, deltaTime * 8f);

		float lateralTarget = -velSide * latOffsetMult;

		latOffset += (lateralTarget - latOffset) * DALTETECMath.Min(1f, deltaTime * 2f);
		
		// offsetMult scales the vertical part of targetOffset and the forward part of
		// sourceOffset. For example, offset 2.75 turns a source z of -7 into -7 + (-7 * 1.75) =
		// -19.25.
		float offsetMult = offset-1f;
		
		DALTETECVector3 lookTarget = DALTETECVector3.up * (DALTETECVector3.Dot(this.targetOffset, DALTETECVector3.up) * offsetMult);
		lookTarget.IncrementBy(this.targetOffset);
		lookTarget = transf * lookTarget;

		GameObject truck = null;
		bool hasTruck = false;
		VehicleAISensor sensor = vehicle.gameObject.GetComponentInChildren<VehicleAISensor>();

		GameObject frontNeighbour = sensor.GetNearestNeighbour(VehicleAISensor.Region.Frontal);
		GameObject leftNeighbour = sensor.GetNearestNeighbour(VehicleAISensor.Region.Left);
		GameObject rightNeighbour = sensor.GetNearestNeighbour(VehicleAISensor.Region.Right);
		
		// A neighbour counts as a truck when its parent's name contains "truck" and its Trasversal
		// is within 0.28 of the player's. Front, right and left are checked in that order, so a
		// later match replaces an earlier one.
		if (frontNeighbour != null &&
		    frontNeighbour.transform.parent.gameObject.name.Contains("truck") &&
		    Mathf.Abs(frontNeighbour.GetComponent<VehicleTrackData>().Trasversal - trackData.Trasversal) < 0.28f) {
			
			truck = frontNeighbour;
		}
		
		if (rightNeighbour != null &&
		    rightNeighbour.transform.parent.gameObject.name.Contains("truck") &&
		    Mathf.Abs(rightNeighbour.GetComponent<VehicleTrackData>().Trasversal - trackData.Trasversal) < 0.28f) {
			
			truck = rightNeighbour;
		}
		if (leftNeighbour != null &&
		    leftNeighbour.transform.parent.gameObject.name.Contains("truck") &&
		    Mathf.Abs(leftNeighbour.GetComponent<VehicleTrackData>().Trasversal - trackData.Trasversal) < 0.28f) {
			
			truck = leftNeighbour;
		}
		if (truck != null) {
			// The truck only counts within 16 units of the player.
			hasTruck = (trackData.transform.position - truck.transform.position).magnitude < 16f;
		} 
	
		// The lift rises slowly (rate 0.2) and falls faster (rate 1.5).
		if (hasTruck) {
			vehicleOnBackCoeff = Mathf.Lerp(vehicleOnBackCoeff, 1f, deltaTime * 0.2f);
		} else {
			vehicleOnBackCoeff = Mathf.Lerp(vehicleOnBackCoeff, 0f, deltaTime * 1.5f);
		}
				
		Vector3 currentSourceOffset = new Vector3(this.sourceOffset.x, this.sourceOffset.y + vehicleOnBackCoeff * 2.5f, this.sourceOffset.z);
		
		DALTETECVector3 cameraOffset = DALTETECVector3.forward * (DALTETECVector3.Dot(currentSourceOffset, DALTETECVector3.forward) * offsetMult);
		cameraOffset.IncrementBy(currentSourceOffset + translateToken);
		cameraOffset.x += latOffset;

		// Yaw is applied about world up on top of the smoothed pivot rotation.
		DALTETECQuaternion yawRotation = DALTETECQuaternion.AngleAxis(yawAngle, DALTETECVector3.up) * pivotRot;
		DALTETECVector3 position = pivotPos + yawRotation * cameraOffset;

		// The same variable is reused as the roll about upVecRaw, which only tilts the up vector
		// given to LookAt.
		yawRotation.SetAngleAxis(rollAngle, upVecRaw);

		bool hasNoise = false;

		if (time - noiseTimer <= 0f)
			hasNoise = true;

		if (hasNoise) {
			float mult = 1f;
			if (noiseProgressive) {
				// A progressive shake fades linearly to zero at its end. For example, duration 0.5
				// ending at 12 gives 0.5 at time 11.75.
				mult = (noiseTimer - time) / (noiseDuration);

			}
			DALTETECVector3 randomOffset;
			randomOffset = new DALTETECVector3 ();
			randomOffset.x = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity) ;
			randomOffset.y = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity) ;
			randomOffset.z = UnityEngine.Random.Range(-noiseIntensity, noiseIntensity) ;
			randomOffset *= mult;

			noise = DALTETECVector3.Lerp(noise, randomOffset, DALTETECMath.Min(deltaTime*3f, 1f));

		} else {
			// With no shake running, speed starts a 0.5-long shake through GameCamera, capped at
			// 15: always 0.025 * velForward while boosting, and 0.015 * velForward otherwise, but
			// only once that reaches 1.
			if (isUsingTurbo) {
				float noiseVal = velForward * 0.025f;
				if (noiseVal > 15f) {
					noiseVal = 15f;
				}

				GameCamera.ShakeData sData = new GameCamera.ShakeData(time, 0.5f, noiseVal , false);
				GameCamera.Instance.StartShake(sData);
			} else {
				float noiseVal = velForward * 0.015f;
				if (noiseVal > 15f) {
					noiseVal = 15f;
				}
				if (noiseVal >= 1f) {
					GameCamera.ShakeData sData = new GameCamera.ShakeData(time, 0.5f, noiseVal , false);
					GameCamera.Instance.StartShake(sData);
				}
			}
			// Outside a shake, the offset decays toward zero at rate 5.
			noise = DALTETECVector3.Lerp(noise, default(DALTETECVector3), DALTETECMath.Min(deltaTime * 5f, 1f));
			
		}
		
		gameObject.transform.position = position;
		gameObject.transform.LookAt(lookTarget + noise, yawRotation * DALTETECVector3.up);
		
		
		VehiclePhysics vp = vehicle.GetComponent<VehiclePhysics>();
		
		// Example: 45 + 0.4 * 40 = 61, plus 3 while nitro power is above zero.
		float fovTarget = fovBase + fovSpeedMult*velForward;
		
		if (vp.EngineNitroPower > 0) {
			fovTarget += 3f;
		}
		
		if (haveTorestoreCrashCam) {
			// A dot product below 0.5 means the body is tilted more than 60 degrees from upright;
			// every orientation target is then zeroed until the vehicle is back above 0.5.
			if (Vector3.Dot(vp.transform.up, Vector3.up) > 0.5f) {
				haveTorestoreCrashCam = false;
				SetPitchValueTo(0.975f);
				SetRollValueTo(1f);
				SetMaxAngleTo(MaxAngle);
				SetYawMultiplierTo(yawMultiplierOrig);
				SetRollMultiplierTo(rollMultiplierOrig);
			}			
		} else {
			if (Vector3.Dot(vp.transform.up, Vector3.up) < 0.5f) {
				SetPitchValueTo(0f);
				SetRollValueTo(0f);
				SetMaxAngleTo(0f);
				SetYawMultiplierTo(0f);
				SetRollMultiplierTo(0f);
				haveTorestoreCrashCam = true;
			}	
		}

		if (crashObject != null) {
			// The crash focus lasts 0.5 time units, with a weight that rises 0 to 1 and back. For
			// example, an elapsed 0.1 gives 0.2, then 0.4; an elapsed 0.375 gives 0.75, then 0.5.
			float interp = (time-crashTimer)*2f;
			
			if (interp > 1) {
				crashObject = null;
				LevelRoot.Instance.BroadcastMessage("StopRallenty", SendMessageOptions.DontRequireReceiver);
				// Setting this makes the next step restore the normal targets if the vehicle is
				// upright.
				haveTorestoreCrashCam = true;
			} else {
				if (interp < 0.5f) {
					interp *= 2f;
				} else {
					interp = (1f-interp)*2f;
				}

				Vector3 vecDir = gameObject.transform.position - crashObject.transform.position;
				vecDir.y = 0;

				// camLookAngle is 1 when the camera faces the crash and 0 at 75 degrees or more.
				float camLookAngle = Math.Abs(Vector3.Angle(gameObject.transform.forward, -vecDir));
				camLookAngle = camLookAngle/75f;
				camLookAngle = 1f - Mathf.Clamp01(camLookAngle);

				float vecDist = DALTETECMath.Min(vecDir.magnitude * 0.05f, 1f);
				// vecDir points from the crash to the camera, so the camera moves up to 1 unit
				// away from the crash, 0.05 per unit of distance.
				Vector3 targetPos = gameObject.transform.position + vecDir.normalized*vecDist;
				
				gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, targetPos, interp);
				
				Quaternion curQuat = gameObject.transform.rotation;
				
				gameObject.transform.LookAt(crashObject.transform.position, DALTETECVector3.up);
				
				curQuat = Quaternion.Slerp(curQuat, gameObject.transform.rotation, interp*0.9f*camLookAngle);
				
				gameObject.transform.rotation = curQuat;

				fovTarget = 68f;
				if (camLookAngle < float.Epsilon) {
					// While the camera looks fully away, moving crashTimer back advances the
					// effect by an extra step.
					crashTimer -= deltaTime;
				}
				
				// The slow-motion factor drops from 1 to 0.15 at the peak of the weight.
				LevelRoot.Instance.BroadcastMessage("BeginRallenty", new RallentyManager.RallentyData(1f-0.85f*interp, 0), SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Eased with the master time source's delta at rate 4, not the fixed step.
		_fieldOfView = Mathf.Clamp(_fieldOfView + (fovTarget - _fieldOfView) * TimeManager.Instance.MasterSource.DeltaTime * 4f, 45f, 95f);
		
		gameObject.camera.fieldOfView = _fieldOfView;

		if (startIntTime != -1) {
			float interp = (time-startIntTime)/intTimeLenght;
			
			// Once the fraction passes 1 it is clamped and the blend ends, leaving the computed
			// pose in place.
			if (interp > 1) {
				interp = 1f;
				startIntTime = -1;
			}

			if (interp <= 1) {
				gameObject.transform.position = Vector3.Lerp(camIntPos, gameObject.transform.position, interp);
				gameObject.transform.rotation = Quaternion.Slerp(camIntRot, gameObject.transform.rotation, interp);
			}
		}
		firstFrame = false;
	}
	
	public void OnFollowVehicleExit(FSMData self, float time)
	{
		crashObject = null;
		// Also stops any slow motion left running by a crash focus.
		LevelRoot.Instance.BroadcastMessage("StopRallenty", SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnSpectacularCrash(GameObject crashedVehicle) {
		
		// Reacts only during the Race state while the camera is in its FollowVehicle state.
		if (gameManager.GameState != RR_GameManager.GameStates.Race) {
			return;
		}
		
		if (GameCamera.Instance.State != (int)GameCamera.States.FollowVehicle) {
			return;
		}
		
		Rigidbody rigidBody = crashedVehicle.GetComponentInChildren<Rigidbody>();
		
		Vector3 vecDir = rigidBody.transform.position - gameObject.camera.transform.position;
		
		float aheadDistance = Vector3.Dot(vecDir, gameObject.camera.transform.forward);
		
		int rand = UnityEngine.Random.Range(0, 100);
		
		// Range(0, 100) gives 0..99, so 99 of 100 draws pass; the crash must also be more than 5
		// units ahead along the view.
		if (rand > 0 && aheadDistance > 5f) {
			crashObject = rigidBody.gameObject;
			crashTimer = TimeManager.Instance.MasterSource.TotalTime;
			// When the player's own vehicle crashed, all orientation targets are zeroed.
			if (crashedVehicle == vehicle.gameObject) {
				SetPitchValueTo(0f);
				SetRollValueTo(0f);
				SetMaxAngleTo(0f);
				SetYawMultiplierTo(0f);
				SetRollMultiplierTo(0f);
			}
		}
		
	}
	
	public void OnInitRace () {		
		SetPitchValueTo(1);
		
		// Jumps to an intro pose at source (-32, 4, -14) and target (-36, 1.45, 1.5), then blends
		// over 6 time units to (0, 2, -7.5) and (0, 1.45, 1).
		sourceOffset = new Vector3(0,1.5f,-7) + new Vector3(-32,2.5f,-7);
		targetOffset = new Vector3(0,1.45f,0.5f) + new Vector3(-36,0,1);
		SetupCamInterp(new Vector3(0,1.5f,-7) + new Vector3(0, 0.5f, -0.5f), new Vector3(0,1.45f,0.5f) + new Vector3(0,0,0.5f), TimeManager.Instance.MasterSource.TotalTime, 6);
	}
	
	public void OnReady () 
	{
		// Blends over 1 time unit to (0, 1.75, -7.25) and (0, 1.45, 0.75).
		SetupCamInterp(new Vector3(0,1.5f,-7) + new Vector3(0, 0.25f, -0.25f), new Vector3(0,1.45f,0.5f) + new Vector3(0,0,0.25f), TimeManager.Instance.MasterSource.TotalTime, 1);
	}
	
	public void OnStartRace () {
		raceStarted = true;
		SetPitchValueTo(0.975f);
		// Returns to the original offsets over 2 time units.
		SetupCamInterp(origSourceOffset, origTargetOffset, TimeManager.Instance.MasterSource.TotalTime, 2f);
	}
	
	public void IsPlayerBoosting(bool value) 
	{
		isUsingTurbo = value;		
	}
	
	void OnLevelStarted() 
	{
		// Looks up the manager on the object tagged GameManagers; OnSpectacularCrash depends on
		// it.
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		raceStarted = false;
	}

}

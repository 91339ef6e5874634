/*
 * Applies a spring-damper torque that turns the rigidbody's up vector back toward `up` once the
 * tilt exceeds an allowed angle. That restoring is paused during timed crash windows.
 * OnCollisionWithStrength and StartSpectacularCrash push spectacularHitTime forward, and
 * FixedUpdate does nothing until it passes. After that, FixedUpdate puts back the saved air drag
 * and resumes restoring. Initialisation waits until VehiclePhysics reports Initialized.
 */
using System;
using UnityEngine;
using DALTETEC.Racing;
using DALTETEC.Math;

// Restores the vehicle up vector using simple forces

public class RR_VehicleRestore : MonoBehaviour {

	public float maxAngle = 30;

	public float restoreStrength = 800;

	public float restoreDamping = 0.4f;

	public Vector3 up = Vector3.up;

	protected Rigidbody rb;

	protected VehiclePhysics vehiclePhysics;

	protected float spectacularHitTime = -1f;

	protected float lastSpectacularHitTime = -1f;

	protected float onAirTime = -1f;

	protected bool withSpectacularTorque;

	protected Vector3 spectacularTorque;

	protected bool initialized;

	protected float[] springCoeffs;

	protected bool crashingActive;

	/// <summary>
	/// VehiclePhysics air drag saved at initialisation and restored when crash mode ends.
	/// </summary>
	protected float onAirAngularDrag;

	/// <summary>
	/// True for non-player cars, which are restored even when nearly upside down and bounce on
	/// ground hits.
	/// </summary>
	protected bool isOpponent;

	private void Awake()
	{
		rb = GetComponent<Rigidbody>();
		vehiclePhysics = GetComponent<VehiclePhysics>();
		spectacularHitTime = -1f;
		lastSpectacularHitTime = -1f;
		onAirTime = -1f;
		initialized = false;
		springCoeffs = new float[4];
		crashingActive = false;
		onAirAngularDrag = 0f;
		withSpectacularTorque = false;
		spectacularTorque = default(Vector3);
	}

	/// <summary>
	/// In crash mode, a contact with an object whose name contains "ground" gives a 2500 impulse
	/// along the contact normal and multiplies the spin by 15. This happens only if the car is
	/// tilted less than about 70° or is an opponent.
	/// </summary>
	private void OnCollisionEnter(Collision collision) {
		if (collision.collider.gameObject.name.Contains("ground")) {
			if (crashingActive) {
				withSpectacularTorque = false;
				DALTETECVector3 carUp = rb.transform.up;
				if (Vector3.Dot(Vector3.up,carUp) > 0.35f || isOpponent) {
					rigidbody.AddForceAtPosition(collision.contacts[0].normal * 2500,collision.contacts[0].point,ForceMode.Impulse);
					rigidbody.angularVelocity *= 15;
				}
			}
		}
	}

	private void FixedUpdate()
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		// The first fixed step after VehiclePhysics reports ready copies its values and then
		// returns.
		if (!initialized)
		{
			if (vehiclePhysics.Initialized)
			{
				initialized = true;
				for (int i = 0; i < 4; i++)
				{
					springCoeffs[i] = vehiclePhysics.Suspensions[i].SpringCoeff;
				}
				onAirAngularDrag = vehiclePhysics.onAirAngularDrag;
				isOpponent = transform.parent.gameObject.CompareTag ("Player") == false;
			}
			return;
		}

		 // No restoring happens inside a crash window.
		 if (totalTime < spectacularHitTime) {	
		 	return;
		 }

        if (crashingActive)
        {
            crashingActive = false;
			vehiclePhysics.onAirAngularDrag = onAirAngularDrag;
        }

		DALTETECVector3 carUp = rb.transform.up;
		// A player car tilted more than about 70° is left alone.
		if (Vector3.Dot (Vector3.up, carUp) < 0.35f && !isOpponent) {
			return;
		}

		float angle = DALTETECVector3.Angle(carUp, this.up);
		DALTETECVector3 axis = DALTETECVector3.Cross(carUp, this.up);

		float allowedAngle = maxAngle;

		float k = restoreStrength;
		float damping = restoreDamping;
		int wheelsOnGround = 0;
		for (int i = 0; i < 4; i++)
		{
			if (vehiclePhysics.wheelOnGround(i))
			{
				wheelsOnGround++;
			}
		}
		// After 0.4 s with all wheels in the air, the tolerance drops to 2°.
		if (wheelsOnGround == 0)
		{
			if (onAirTime < 0)
			{
				onAirTime = totalTime;
			}
			else if (totalTime - onAirTime > 0.4f)
			{
				allowedAngle = 2f;
			} 
		}
		else
		{
			onAirTime = -1f;
		}

		if (angle > allowedAngle)
		{
			// The torque grows with the excess angle. The second term removes a fraction 1 - (1 -
			// damping)^dt of the spin about the axis. Example: damping 0.4 and dt 0.02 remove
			// about 1% per step.
			if (axis.Normalize() > 0)
			{
				rb.AddTorque((angle - allowedAngle) * k * (Vector3)axis, ForceMode.Force);
				rb.AddTorque(-DALTETECVector3.Dot(rb.angularVelocity, axis) * (1 - DALTETECMath.Pow(1 - damping, Time.fixedDeltaTime)) * (Vector3)axis, ForceMode.VelocityChange);
			}
		}
	}

	private void OnLevelStarted()
	{
		spectacularHitTime = -1;
	}

	private void OnCollisionWithStrength(float impactStrength)
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		if (spectacularHitTime > totalTime && lastSpectacularHitTime - totalTime > float.Epsilon)
		{
			return;
		}
		// The recovery window is 1 s plus 4 s per unit of impact strength, and it is only ever
		// extended. Example: 0.5 gives 3 s.
		float newSpectacularHitTime = totalTime + 1f + impactStrength * 4f;
		if (newSpectacularHitTime > spectacularHitTime)
		{
			spectacularHitTime = newSpectacularHitTime;
		}

		lastSpectacularHitTime = totalTime;
	}

	private void StartSpectacularCrash(Vector3 collisionPos)
	{
		float totalTime = TimeManager.Instance.MasterSource.TotalTime;
		if (spectacularHitTime > totalTime && lastSpectacularHitTime - totalTime > float.Epsilon)
		{
			Debug.Log("*** StartSpectacularCrash spectacularHitTime>TimeManager.Instance.MasterSource.TotalTime " + transform.parent.gameObject.name + " " + (lastSpectacularHitTime - totalTime > float.Epsilon));
			return;
		}
		// A crash blocks restoring for 2 s.
		float newSpectacularHitTime = totalTime + 2f;
		if (newSpectacularHitTime > spectacularHitTime)
		{
			spectacularHitTime = newSpectacularHitTime;
		}

		// The flip axis is perpendicular to both the lever from the centre to the contact and the
		// car's up vector. Air drag is zeroed so the spin persists while airborne.
		Vector3 lever = collisionPos - rigidbody.position;
		Vector3 flipAxis = Vector3.Cross(lever, transform.up);
        rigidbody.AddForce(15000f * Vector3.up, ForceMode.Impulse);
		spectacularTorque = flipAxis * 850000;
		rigidbody.AddTorque(spectacularTorque, ForceMode.Impulse);
		withSpectacularTorque = true;
		lastSpectacularHitTime = totalTime;
        vehiclePhysics.onAirAngularDrag = 0f;
        crashingActive = true;
		Debug.Log("*** StartSpectacularCrash " + transform.parent.gameObject.name);
	}

	// Activated on puttin in track :
	private void RestoredOnTrack(){
		// Leaves crash mode early and puts back the saved air drag.
		crashingActive = false;
		vehiclePhysics.onAirAngularDrag = onAirAngularDrag;
	}
}

using UnityEngine;

/// <summary>
/// Drives a vehicle by itself while enabled: steers toward targetPosition and holds targetSpeed
/// (m/s), braking when above it by a margin or at once with forceBrake. A car held below 1 m/s
/// under throttle for timeToStartStuck seconds is stuck: it reverses with the steering turned the
/// other way for a moment, then drives on. The race AI (RR_VehicleAi) sets the targets; the
/// sensor tells it about the cars around.
/// </summary>
public class VehicleAIBase : VehicleInputs
{
	public float targetSpeed;
	public Vector3 targetPosition;
	public bool forceBrake;
	public VehicleAISensor sensor;
	public float timeToStartStuck = 2.0f;

	/// <summary>Angle to the target, in degrees, that gives full steering.</summary>
	public float fullSteerAngle = 15.0f;
	/// <summary>Seconds spent reversing to get unstuck.</summary>
	public float unstuckDuration = 1.5f;

	protected VehiclePhysics vehiclePhysics;
	protected float stuckStartTime = -1.0f;
	protected float unstuckEndTime = -1.0f;

	void Awake()
	{
		vehiclePhysics = GetComponent<VehiclePhysics>();
		if (sensor == null)
		{
			sensor = gameObject.AddComponent<VehicleAISensor>();
		}
	}

	public void ResetStuck()
	{
		stuckStartTime = -1.0f;
		unstuckEndTime = -1.0f;
	}

	void Update()
	{
		float time = TimeManager.Instance.MasterSource.TotalTime;
		float speed = vehiclePhysics != null ? vehiclePhysics.Speed : 0.0f;

		Vector3 local = transform.InverseTransformPoint(targetPosition);
		float angle = System.MathF.Atan2(local.x, local.z) / Mathf.Deg2Rad;
		float steer = Mathf.Clamp(angle / fullSteerAngle, -1.0f, 1.0f);

		float diff = targetSpeed - speed;
		float gas = 0.0f;
		if (diff > 0.0f)
		{
			gas = Mathf.Clamp01(diff * 0.5f);
		}
		else if (diff < -3.0f || (forceBrake && diff < 0.0f))
		{
			gas = Mathf.Clamp(diff * 0.3f, -1.0f, 0.0f);
		}

		if (unstuckEndTime > time)
		{
			throttle = -1.0f;
			steering = -steer;
			return;
		}

		if (gas > 0.1f && Mathf.Abs(speed) < 1.0f)
		{
			if (stuckStartTime < 0.0f)
			{
				stuckStartTime = time;
			}
			else if (time - stuckStartTime > timeToStartStuck)
			{
				stuckStartTime = -1.0f;
				unstuckEndTime = time + unstuckDuration;
			}
		}
		else
		{
			stuckStartTime = -1.0f;
		}

		throttle = gas;
		steering = steer;
	}
}

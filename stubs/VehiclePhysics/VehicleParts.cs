// Stand-in for the studio's car physics simulation (DALTETEC.Racing vehicle parts): engine, gearbox, differential, suspension, wheel contact, the physics interface and a simple kinematic vehicle. Not the real simulation.
using UnityEngine;
using DALTETEC.Math;

namespace DALTETEC.Racing
{
	public interface IVehiclePhysics
	{
		/// <summary>Speed in m/s.</summary>
		float CurrentSpeed { get; }
	}

	/// <summary>Engine state: RPM, the throttle it is given (-1..1), the rev limit and the torque curve.</summary>
	public class Engine
	{
		protected float rpm;
		protected float throttle;
		protected float idleRPM;
		protected float rpmLimit;
		protected float maxTorque;

		public Engine(float idleRPM, float rpmLimit, float maxTorque)
		{
			this.idleRPM = idleRPM;
			this.rpmLimit = rpmLimit;
			this.maxTorque = maxTorque;
			rpm = idleRPM;
		}

		public float RPM
		{
			get { return rpm; }
		}

		public float Throttle
		{
			get { return throttle; }
		}

		public float RPMLimit
		{
			get { return rpmLimit; }
		}

		public float IdleRPM
		{
			get { return idleRPM; }
		}

		public float MaxTorque
		{
			get { return maxTorque; }
			set { maxTorque = value; }
		}

		public void SetRPM(float value)
		{
			rpm = Mathf.Clamp(value, 0.0f, rpmLimit);
		}

		public void SetThrottle(float value)
		{
			throttle = Mathf.Clamp(value, -1.0f, 1.0f);
		}

		/// <summary>Torque in N·m at the current RPM: rising to the peak at 60% of the limit, then falling to half.</summary>
		public float Torque()
		{
			float x = Mathf.Clamp01(rpm / rpmLimit);
			float curve = x < 0.6f ? 0.75f + 0.25f * x / 0.6f : 1.0f - 0.5f * (x - 0.6f) / 0.4f;
			return maxTorque * curve;
		}
	}

	/// <summary>Gears: -1 reverse, 0 neutral, 1..TopGear forward.</summary>
	public class Gearbox
	{
		protected float[] ratios;
		protected float reverseRatio;
		protected int currentGear;

		public Gearbox(float[] ratios, float reverseRatio)
		{
			this.ratios = ratios;
			this.reverseRatio = reverseRatio;
		}

		public int CurrentGear
		{
			get { return currentGear; }
		}

		public int TopGear
		{
			get { return ratios.Length; }
		}

		public void ChangeGear(int gear)
		{
			currentGear = Mathf.Clamp(gear, -1, ratios.Length);
		}

		/// <summary>Ratio of a gear, negative in reverse and 0 in neutral.</summary>
		public float RatioOf(int gear)
		{
			if (gear > 0)
			{
				return ratios[Mathf.Min(gear, ratios.Length) - 1];
			}
			return gear < 0 ? -reverseRatio : 0.0f;
		}
	}

	public class Differential
	{
		public Differential(float finalDrive)
		{
			FinalDrive = finalDrive;
		}

		public float FinalDrive { get; set; }
	}

	public class Suspension
	{
		public Suspension(float springCoeff)
		{
			SpringCoeff = springCoeff;
		}

		public float SpringCoeff { get; private set; }
	}

	/// <summary>Where and on what a wheel touches the ground.</summary>
	public class ContactData
	{
		public enum SurfaceType
		{
			NONE,
			Dynamic,
			Grass
		}

		public ContactData(DALTETECVector3 position, Vector3 normal, SurfaceType typeOfSurface)
		{
			Position = position;
			Normal = normal;
			TypeOfSurface = typeOfSurface;
		}

		public DALTETECVector3 Position { get; private set; }
		public Vector3 Normal { get; private set; }
		public SurfaceType TypeOfSurface { get; private set; }
	}

	/// <summary>A vehicle moved by other means (script or animation): its speed is measured from its motion.</summary>
	public class VehiclePhysicsSimple : MonoBehaviour, IVehiclePhysics
	{
		protected Vector3 lastPosition;
		protected float currentSpeed;
		protected bool started;

		public float CurrentSpeed
		{
			get { return currentSpeed; }
		}

		void FixedUpdate()
		{
			Vector3 position = transform.position;
			if (started && Time.fixedDeltaTime > 0.0f)
			{
				currentSpeed = (position - lastPosition).magnitude / Time.fixedDeltaTime;
			}
			lastPosition = position;
			started = true;
		}
	}
}

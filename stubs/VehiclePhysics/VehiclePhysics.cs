// Stand-in for the studio's car physics simulation (VehiclePhysics): a plain car model, not the real simulation. Engine torque from throttle and gear, automatic gears, brakes, steering that turns the body, speed along the heading with grip killing the sideways slide, per-wheel ground contact from a ray down, nitro power, DynamicStart. It moves the car through its Rigidbody in FixedUpdate.
using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Racing;

public class VehiclePhysics : MonoBehaviour, IVehiclePhysics
{
	// Tuning (a vehicle prefab may change these).
	public VehicleUtils.Traction traction = VehicleUtils.Traction.RearWheelDrive;
	public float maxTorque = 400.0f;        // N·m at the torque peak
	public float idleRPM = 1000.0f;
	public float rpmLimit = 8500.0f;
	public float[] gearRatios = { 3.5f, 2.5f, 1.9f, 1.55f, 1.33f };
	public float reverseRatio = 3.2f;
	public float finalDrive = 3.9f;
	public float wheelRadius = 0.35f;
	public float wheelBase = 2.6f;          // wheel places when no wheel graphics are handed
	public float trackWidth = 1.6f;
	public float wheelHeight = -0.2f;       // local height of the wheel centres
	public float suspensionTravel = 0.3f;
	public float bodyClearance = 0.3f;      // how high the body origin rests when it lies on the ground
	public float springCoeff = 35000.0f;
	public float maxSteerAngle = 35.0f;     // degrees, at low speed
	public float highSpeedSteerAngle = 8.0f;
	public float maxLateralAccel = 25.0f;   // m/s², caps the turn rate at speed
	public float maxReverseSpeed = 8.0f;    // m/s
	public float brakeDecel = 14.0f;
	public float rollingDecel = 0.3f;
	public float dragCoeff = 1.25f;         // N per (m/s)²
	public float lateralGrip = 8.0f;        // share of the sideways speed killed per second at grip 1
	public float onAirAngularDrag = 0.5f;

	public FiniteStateMachine cameraFSM;

	protected Engine engine;
	protected Gearbox gearBox;
	protected Differential[] differentials;
	protected Suspension[] suspensions;
	protected Transform[] wheelGraphics = new Transform[4];
	protected Vector3[] wheelLocal;
	protected Vector3[] wheelCentres;
	protected ContactData[] contacts;
	protected float[] slides;
	protected Rigidbody body;
	protected Transform chassisGraphics;
	protected Vector3 chassisOffset;
	protected VehicleInputs[] inputs;

	protected bool initialized;
	protected bool autoShift = true;
	protected float grip = 1.0f;
	protected float nitroPower;
	protected float engineTorqueCoeff = 1.0f;
	protected float xmlTorqueCoeff = 1.0f;
	protected float dynamicStart;
	protected float steering;
	protected float speed;
	protected Vector3 velocity;
	protected int wheelsOnGround;

	public Engine Engine { get { return engine; } }
	public Gearbox GearBox { get { return gearBox; } }
	public Differential[] Differentials { get { return differentials; } }
	public Suspension[] Suspensions { get { return suspensions; } }
	public VehicleUtils.Traction Traction { get { return traction; } }
	public bool Initialized { get { return initialized; } }
	public bool IsOnGround { get { return wheelsOnGround > 0; } }
	public bool AutoShiftEnabled { get { return autoShift; } set { autoShift = value; } }
	public float Grip { get { return grip; } set { grip = value; } }
	public float EngineNitroPower { get { return nitroPower; } set { nitroPower = value; } }
	public float EngineTorqueCoeff { get { return engineTorqueCoeff; } set { engineTorqueCoeff = value; } }
	public float XmlTorqueCoeff { get { return xmlTorqueCoeff; } set { xmlTorqueCoeff = value; } }

	/// <summary>Launches the car at this speed (km/h) along its heading at the next physics step.</summary>
	public float DynamicStart { set { dynamicStart = value; } }

	/// <summary>Signed speed along the heading, m/s.</summary>
	public float Speed { get { return speed; } }

	/// <summary>Speed in m/s whatever the direction.</summary>
	public float CurrentSpeed { get { return velocity.magnitude; } }

	public DALTETECVector3 Velocity { get { return velocity; } }

	void Awake()
	{
		engine = new Engine(idleRPM, rpmLimit, maxTorque);
		gearBox = new Gearbox(gearRatios, reverseRatio);
		differentials = new Differential[] { new Differential(finalDrive), new Differential(finalDrive), new Differential(finalDrive) };
		suspensions = new Suspension[4];
		wheelLocal = new Vector3[4];
		wheelCentres = new Vector3[4];
		contacts = new ContactData[4];
		slides = new float[4];
		for (int i = 0; i < 4; i++)
		{
			suspensions[i] = new Suspension(springCoeff);
		}
		body = GetComponent<Rigidbody>();
		RefreshEngineTorqueCurve();
	}

	void Start()
	{
		float halfWidth = trackWidth * 0.5f;
		float halfBase = wheelBase * 0.5f;
		Vector3[] defaults = {
			new Vector3(-halfWidth, wheelHeight, halfBase), new Vector3(halfWidth, wheelHeight, halfBase),
			new Vector3(-halfWidth, wheelHeight, -halfBase), new Vector3(halfWidth, wheelHeight, -halfBase) };
		for (int i = 0; i < 4; i++)
		{
			wheelLocal[i] = wheelGraphics[i] != null ? transform.InverseTransformPoint(wheelGraphics[i].position) : defaults[i];
			wheelCentres[i] = transform.TransformPoint(wheelLocal[i]);
		}
		if (transform.parent != null)
		{
			chassisGraphics = transform.parent.Find("veh_chassis");
			if (chassisGraphics != null)
			{
				chassisOffset = transform.InverseTransformPoint(chassisGraphics.position);
			}
		}
		initialized = true;
	}

	public void SetWheelGraphics(int index, Transform graphics)
	{
		wheelGraphics[index] = graphics;
	}

	/// <summary>The wheel's graphics, or the body when none was handed.</summary>
	public Transform GetWheelGraphics(int index)
	{
		return wheelGraphics[index] != null ? wheelGraphics[index] : transform;
	}

	public DALTETECVector3 GetWheelPositionPrecomputed(int index)
	{
		return wheelCentres[index];
	}

	/// <summary>The wheel's ground contact, null when the wheel is in the air.</summary>
	public ContactData GetWheelContactProperties(int index)
	{
		return contacts[index];
	}

	public bool wheelOnGround(int index)
	{
		return contacts[index] != null;
	}

	public Vector3 GetWheelVelocity(int index)
	{
		return body.GetPointVelocity(wheelCentres[index]);
	}

	/// <summary>How much the tyre slides, 0 (gripping) to 1.</summary>
	public float GetTyreSlide(int index)
	{
		return slides[index];
	}

	public void RefreshEngineTorqueCurve()
	{
		engine.MaxTorque = maxTorque * engineTorqueCoeff * xmlTorqueCoeff;
	}

	public void ResetInputs()
	{
		engine.SetThrottle(0.0f);
		steering = 0.0f;
	}

	public void resetWheels()
	{
		for (int i = 0; i < 4; i++)
		{
			contacts[i] = null;
			slides[i] = 0.0f;
		}
		wheelsOnGround = 0;
	}

	public void StopRearing()
	{
		body.angularVelocity = Vector3.zero;
	}

	/// <summary>Puts the body graphics on the simulated body and the wheel graphics on their wheels.</summary>
	public void ForceUpdateGraphics()
	{
		if (!initialized)
		{
			return;
		}
		if (chassisGraphics != null)
		{
			chassisGraphics.position = transform.TransformPoint(chassisOffset);
			chassisGraphics.rotation = transform.rotation;
		}
		for (int i = 0; i < 4; i++)
		{
			wheelCentres[i] = transform.TransformPoint(wheelLocal[i]);
			if (wheelGraphics[i] != null)
			{
				wheelGraphics[i].position = wheelCentres[i];
				float steer = i < 2 ? steering * maxSteerAngle : 0.0f;
				wheelGraphics[i].rotation = Quaternion.AngleAxis(steer, transform.up) * transform.rotation;
			}
		}
	}

	void FixedUpdate()
	{
		if (!initialized)
		{
			return;
		}
		float dt = Time.fixedDeltaTime;
		float throttle;
		ReadInputs(out throttle, out steering);
		engine.SetThrottle(throttle);

		RigidbodyConstraints constraints = body.constraints;
		bool frozen = constraints == RigidbodyConstraints.FreezeAll;
		bool yawFrozen = frozen || (constraints & RigidbodyConstraints.FreezeRotationY) == RigidbodyConstraints.FreezeRotationY;

		UpdateContacts();

		Vector3 current = body.velocity;
		Vector3 forward = transform.forward;
		Vector3 right = transform.right;
		Vector3 up = transform.up;
		float vF = Vector3.Dot(current, forward);
		float vR = Vector3.Dot(current, right);
		float vU = Vector3.Dot(current, up);

		if (dynamicStart > 0.0f)
		{
			vF = dynamicStart * VehicleUtils.ToMetersPerSecs;
			vR = 0.0f;
			vU = 0.0f;
			dynamicStart = 0.0f;
			if (autoShift)
			{
				gearBox.ChangeGear(GearForSpeed(vF));
			}
		}

		UpdateGear(throttle, vF);
		UpdateEngine(throttle, vF, dt);

		float yawRate = 0.0f;
		if (wheelsOnGround > 0)
		{
			vF = Drive(throttle, vF, dt);
			vR *= Mathf.Max(0.0f, 1.0f - lateralGrip * grip * dt);
			yawRate = TurnRate(vF);
			UpdateSlides(throttle, vF, vR);
		}
		else
		{
			for (int i = 0; i < 4; i++)
			{
				slides[i] = 0.0f;
			}
			body.angularVelocity = body.angularVelocity * Mathf.Max(0.0f, 1.0f - onAirAngularDrag * dt);
		}

		velocity = forward * vF + right * vR + up * vU;
		if (!frozen)
		{
			if (wheelsOnGround > 0)
			{
				HoldOnGround(dt);
			}
			else
			{
				KeepBodyAboveGround(dt);
			}
			if (!yawFrozen && yawRate != 0.0f)
			{
				transform.rotation = Quaternion.AngleAxis(yawRate * dt / Mathf.Deg2Rad, transform.up) * transform.rotation;
			}
			body.velocity = velocity;
		}
		else
		{
			velocity = Vector3.zero;
		}
		speed = Vector3.Dot(velocity, transform.forward);

		ForceUpdateGraphics();
		if (cameraFSM != null)
		{
			cameraFSM.ForceUpdate();
		}
	}

	/// <summary>The last enabled input source of the car, else its first one (e.g. the grid revs).</summary>
	protected void ReadInputs(out float throttle, out float steer)
	{
		throttle = 0.0f;
		steer = 0.0f;
		if (inputs == null)
		{
			inputs = GetComponents<VehicleInputs>();
		}
		VehicleInputs source = null;
		for (int i = 0; i < inputs.Length; i++)
		{
			if (inputs[i] != null && inputs[i].enabled)
			{
				source = inputs[i];
			}
		}
		if (source == null && inputs.Length > 0)
		{
			source = inputs[0];
		}
		if (source != null)
		{
			throttle = Mathf.Clamp(source.Throttle, -1.0f, 1.0f);
			steer = Mathf.Clamp(source.Steering, -1.0f, 1.0f);
		}
	}

	/// <summary>
	/// A ray down the car's own up axis from above each wheel centre; a hit within the wheel radius
	/// plus travel is a contact. A car on its side or roof has none.
	/// </summary>
	protected void UpdateContacts()
	{
		wheelsOnGround = 0;
		Vector3 up = transform.up;
		bool upright = up.y > 0.3f;
		float reach = 0.5f + wheelRadius + suspensionTravel;
		for (int i = 0; i < 4; i++)
		{
			wheelCentres[i] = transform.TransformPoint(wheelLocal[i]);
			contacts[i] = null;
			if (!upright)
			{
				continue;
			}
			RaycastHit hit;
			Vector3 origin = wheelCentres[i] + up * 0.5f;
			if (CastDown(origin, -up, reach, out hit))
			{
				Collider ground = hit.collider;
				ContactData.SurfaceType surface = ground.gameObject.name.ToLower().Contains("grass") ? ContactData.SurfaceType.Grass : ContactData.SurfaceType.Dynamic;
				contacts[i] = new ContactData(hit.point, hit.normal, surface);
				wheelsOnGround++;
			}
		}
	}

	/// <summary>
	/// Nearest solid hit from `origin` along `direction`, passing through triggers, this vehicle's own
	/// colliders and, as the engine's ray does, colliders the origin lies inside.
	/// </summary>
	protected bool CastDown(Vector3 origin, Vector3 direction, float reach, out RaycastHit hit)
	{
		Transform root = transform.parent != null ? transform.parent : transform;
		foreach (RaycastHit h in Physics.RaycastAll(origin, direction, reach))
		{
			if (!h.collider.isTrigger && h.distance > 0.0f && !IsUnder(h.collider.transform, root))
			{
				hit = h;
				return true;
			}
		}
		hit = new RaycastHit();
		return false;
	}

	protected static bool IsUnder(Transform t, Transform root)
	{
		for (Transform p = t; p != null; p = p.parent)
		{
			if (p == root)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>Lifts the body so that the wheels in contact stand on the ground, and settles it on the ground under them.</summary>
	protected void HoldOnGround(float dt)
	{
		float lift = 0.0f;
		Vector3 normal = Vector3.zero;
		int count = 0;
		for (int i = 0; i < 4; i++)
		{
			if (contacts[i] != null)
			{
				Vector3 point = contacts[i].Position;
				lift += point.y + wheelRadius - wheelCentres[i].y;
				normal = normal + contacts[i].Normal;
				count++;
			}
		}
		lift /= count;
		if (lift > 0.0f)
		{
			transform.position = transform.position + Vector3.up * lift;
			float vU = Vector3.Dot(velocity, Vector3.up);
			if (vU < 0.0f)
			{
				velocity = velocity - Vector3.up * vU;
			}
		}
		if (normal.magnitude > 0.001f)
		{
			Quaternion target = Quaternion.FromToRotation(transform.up, normal / normal.magnitude) * transform.rotation;
			transform.rotation = Quaternion.Slerp(transform.rotation, target, Mathf.Min(1.0f, dt * 8.0f));
			body.angularVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// With no wheel down (on its side or roof) the body itself rests on the ground: it does not
	/// sink, and it slides to a stop.
	/// </summary>
	protected void KeepBodyAboveGround(float dt)
	{
		RaycastHit hit;
		if (!CastDown(transform.position + Vector3.up * 1.5f, -Vector3.up, 1.5f + bodyClearance, out hit))
		{
			return;
		}
		float lift = hit.point.y + bodyClearance - transform.position.y;
		if (lift <= 0.0f)
		{
			return;
		}
		transform.position = transform.position + Vector3.up * lift;
		float vU = Vector3.Dot(velocity, Vector3.up);
		Vector3 flat = velocity - Vector3.up * vU;
		float flatSpeed = flat.magnitude;
		if (flatSpeed > 0.0001f)
		{
			flat = flat * (Mathf.MoveTowards(flatSpeed, 0.0f, 6.0f * dt) / flatSpeed);
		}
		velocity = flat + Vector3.up * Mathf.Max(vU, 0.0f);
		body.angularVelocity = body.angularVelocity * Mathf.Max(0.0f, 1.0f - 3.0f * dt);
	}

	protected float FinalDriveRatio()
	{
		switch (traction)
		{
			case VehicleUtils.Traction.FrontWheelDrive:
				return differentials[0].FinalDrive;
			case VehicleUtils.Traction.RearWheelDrive:
				return differentials[1].FinalDrive;
			default:
				return differentials[2].FinalDrive;
		}
	}

	protected bool IsDriven(int wheel)
	{
		switch (traction)
		{
			case VehicleUtils.Traction.FrontWheelDrive:
				return wheel < 2;
			case VehicleUtils.Traction.RearWheelDrive:
				return wheel >= 2;
			default:
				return true;
		}
	}

	protected float RPMAtSpeed(int gear, float vF)
	{
		float wheelRPM = Mathf.Abs(vF) / (2.0f * Mathf.PI * wheelRadius) * 60.0f;
		return wheelRPM * Mathf.Abs(gearBox.RatioOf(gear)) * FinalDriveRatio();
	}

	protected int GearForSpeed(float vF)
	{
		for (int gear = 1; gear < gearBox.TopGear; gear++)
		{
			if (RPMAtSpeed(gear, vF) < 0.85f * engine.RPMLimit)
			{
				return gear;
			}
		}
		return gearBox.TopGear;
	}

	/// <summary>Automatic gears: first on throttle, reverse on brake at a standstill, shifts by RPM.</summary>
	protected void UpdateGear(float throttle, float vF)
	{
		if (!autoShift)
		{
			return;
		}
		int gear = gearBox.CurrentGear;
		if (gear == 0)
		{
			if (throttle > 0.05f)
			{
				gearBox.ChangeGear(1);
			}
			else if (throttle < -0.05f && vF < 0.5f)
			{
				gearBox.ChangeGear(-1);
			}
		}
		else if (gear < 0)
		{
			if (throttle > 0.05f && vF > -0.5f)
			{
				gearBox.ChangeGear(1);
			}
		}
		else if (throttle < -0.05f && vF < 0.5f)
		{
			gearBox.ChangeGear(-1);
		}
		else
		{
			float rpm = RPMAtSpeed(gear, vF);
			if (rpm > 0.92f * engine.RPMLimit && gear < gearBox.TopGear)
			{
				gearBox.ChangeGear(gear + 1);
			}
			else if (gear > 1 && rpm < 0.5f * engine.RPMLimit)
			{
				gearBox.ChangeGear(gear - 1);
			}
		}
	}

	/// <summary>In gear the RPM follows the wheels; in neutral it rises with the throttle.</summary>
	protected void UpdateEngine(float throttle, float vF, float dt)
	{
		int gear = gearBox.CurrentGear;
		if (gear == 0 || wheelsOnGround == 0)
		{
			float target = engine.IdleRPM + Mathf.Abs(throttle) * (engine.RPMLimit - engine.IdleRPM);
			engine.SetRPM(engine.RPM + (target - engine.RPM) * Mathf.Min(1.0f, dt * 2.0f));
		}
		else
		{
			engine.SetRPM(Mathf.Max(engine.IdleRPM, RPMAtSpeed(gear, vF)));
		}
	}

	/// <summary>New speed along the heading: engine push, brakes, rolling resistance and air drag.</summary>
	protected float Drive(float throttle, float vF, float dt)
	{
		float carMass = body.mass;
		int gear = gearBox.CurrentGear;
		int driven = 0;
		int drivenOnGround = 0;
		for (int i = 0; i < 4; i++)
		{
			if (IsDriven(i))
			{
				driven++;
				if (contacts[i] != null)
				{
					drivenOnGround++;
				}
			}
		}
		bool pushing = (gear > 0 && throttle > 0.0f) || (gear < 0 && throttle < 0.0f);
		if (gear < 0 && vF < -maxReverseSpeed)
		{
			pushing = false;
		}
		if (pushing && engine.RPM < engine.RPMLimit)
		{
			float force = engine.Torque() * Mathf.Abs(gearBox.RatioOf(gear)) * FinalDriveRatio() / wheelRadius;
			force *= Mathf.Abs(throttle) * (1.0f + nitroPower) * drivenOnGround / driven;
			vF += Mathf.Sign(gear) * force / carMass * dt;
		}
		float decel = rollingDecel + dragCoeff * vF * vF / carMass;
		bool braking = (throttle < 0.0f && vF > 0.5f) || (throttle > 0.0f && vF < -0.5f);
		if (braking)
		{
			decel += brakeDecel * Mathf.Abs(throttle) * grip;
		}
		return Mathf.MoveTowards(vF, 0.0f, decel * dt);
	}

	/// <summary>Yaw rate (rad/s) from the steering: a bicycle model, capped by the lateral acceleration.</summary>
	protected float TurnRate(float vF)
	{
		float angle = steering * Mathf.Lerp(maxSteerAngle, highSpeedSteerAngle, Mathf.Clamp01(Mathf.Abs(vF) / 45.0f));
		float rate = vF * Mathf.Tan(angle * Mathf.Deg2Rad) / wheelBase;
		float cap = Mathf.Min(2.0f, maxLateralAccel / Mathf.Max(Mathf.Abs(vF), 0.1f));
		return Mathf.Clamp(rate, -cap, cap) * (0.4f + 0.6f * Mathf.Clamp01(grip));
	}

	protected void UpdateSlides(float throttle, float vF, float vR)
	{
		bool braking = (throttle < 0.0f && vF > 5.0f) || (throttle > 0.0f && vF < -5.0f);
		bool spinning = gearBox.CurrentGear == 1 && throttle > 0.9f && Mathf.Abs(vF) < 5.0f;
		for (int i = 0; i < 4; i++)
		{
			float slide = 0.0f;
			if (contacts[i] != null)
			{
				slide = Mathf.Clamp01(Mathf.Abs(vR) / 6.0f);
				if (braking)
				{
					slide = Mathf.Max(slide, 0.7f * Mathf.Abs(throttle));
				}
				if (spinning && IsDriven(i))
				{
					slide = Mathf.Max(slide, 0.7f);
				}
			}
			slides[i] = slide;
		}
	}
}

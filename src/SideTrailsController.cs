/*
 * Shows two mud trail effects on the player car, one per side, whose height follows speed and
 * whether a wheel on that side is in mud. Start finds the player car by tag and its chassis parts
 * by child name; Update rescales the trails, scrolls their texture, and turns them on or off.
 * Wheel mud state arrives as NotifyIntoMud and NotifyOufOfMud messages. Turning off goes through a
 * short shrink before the renderers are disabled.
 */
using UnityEngine;

public class SideTrailsController: MonoBehaviour {
	protected float shiftSpeed = 4.0f;
	protected GameObject leftTrail = null;
	protected GameObject rightTrail = null;
	protected Vector2 shiftOffset = Vector2.zero;
	protected float maxScaleSpeed = 50.0f;	
	protected GameObject playerRef;
	protected GameObject playerChassisRbRef;
	protected bool isActive = false;
	protected VehiclePhysics vehiclePhysics;
	protected VehicleTrackData vehicleTrackData;
	protected float deactivationTimer = -1.0f;
	protected bool[] mudInfo;
	
	void Start () {
		mudInfo = new bool[4];
		playerRef = GameObject.FindGameObjectWithTag("Player");
		playerChassisRbRef = playerRef.transform.Find("veh_chassis_rb").gameObject;
		Transform playerChassis = playerRef.transform.Find("veh_chassis");
		GameObject sideTrails = playerChassis.Find("SideTrails").gameObject;
		sideTrails.active = true;
		leftTrail = sideTrails.transform.Find("FxSideTrail_L").gameObject;
		rightTrail = sideTrails.transform.Find("FxSideTrail_R").gameObject;
		vehiclePhysics = playerChassisRbRef.GetComponent<VehiclePhysics>();
		vehicleTrackData = playerChassisRbRef.GetComponent<VehicleTrackData>();
		leftTrail.renderer.enabled = false;
		rightTrail.renderer.enabled = false;
		Deactivate();
	}
	
	void Update () {
		float dt = TimeManager.Instance.MasterSource.DeltaTime;

		float vel = playerChassisRbRef.rigidbody.velocity.magnitude;
		float lMud = 0.0f;
		// Wheel indices 0 and 2 feed the left trail and 1 and 3 the right trail.
		if(mudInfo[0] || mudInfo[2]) {
			lMud = 1.0f;
		}
		float rMud = 0.0f;
		if(mudInfo[1] || mudInfo[3]) {
			rMud = 1.0f;
		}

		// Height grows with speed up to 50: at speed 25 the factor is 0.5, giving a height of 1 on
		// a muddy side and 0 on a clean one.
		float scaleFactor = Mathf.Clamp01(vel / maxScaleSpeed);
		leftTrail.transform.localScale = new Vector3(1,scaleFactor * 2.0f * lMud, 2.5f);
		rightTrail.transform.localScale = new Vector3(1,scaleFactor * 2.0f * rMud, 2.5f);
	
		// The offset only ever decreases, at 4 texture units per second, so the texture keeps
		// scrolling.
		shiftOffset = new Vector2(shiftOffset.x - dt * shiftSpeed,0.0f);
		leftTrail.renderer.material.mainTextureOffset = shiftOffset;
		rightTrail.renderer.material.mainTextureOffset = shiftOffset;

		// Fast enough means a factor above 0.1, which is a speed above 5.
		bool fastEnough = scaleFactor > 0.1f;
		bool allWheelsInAir = !vehiclePhysics.wheelOnGround(0) && !vehiclePhysics.wheelOnGround(2) && !vehiclePhysics.wheelOnGround(1) && !vehiclePhysics.wheelOnGround(3);

		if(!fastEnough || allWheelsInAir) {
			PrepareDeactivation();
		} else if(fastEnough) {
			Activate();
		}
		
		if(deactivationTimer >= 0) { 
			// The shrink timer counts from 1 down at four times real rate, so the trails collapse
			// over about a quarter second before being disabled.
			deactivationTimer -= dt * 4.0f;
			leftTrail.transform.localScale = new Vector3(1,deactivationTimer * 2.0f * lMud,1.5f);
			rightTrail.transform.localScale = new Vector3(1,deactivationTimer * 2.0f * rMud,1.5f);
			if (deactivationTimer < 0)
				Deactivate();
		}


		// Facing against the track token's direction hides the trails at once, without the shrink.
		if( Vector3.Dot(vehicleTrackData.TokenTangent,playerChassisRbRef.transform.forward) < 0) {
			Deactivate();
		}

	}
	
	void PrepareDeactivation() {
		if(deactivationTimer < 0)
			deactivationTimer = 1.0f;
	}
	
	void Activate() {
		if(!isActive) {
			isActive = true;
			leftTrail.renderer.enabled = true;
			rightTrail.renderer.enabled = true;
		}
	}
	
	void Deactivate() {
		if(isActive) {
			isActive = false;
			leftTrail.renderer.enabled = false;
			rightTrail.renderer.enabled = false;
		}
	}

	void NotifyIntoMud(int wheelIndex) {
		mudInfo[wheelIndex] = true;
	}

	void NotifyOufOfMud(int wheelIndex) {
		mudInfo[wheelIndex] = false;
	}
}

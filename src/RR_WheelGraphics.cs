/*
 * Draws the per-wheel effects for a vehicle: a tyre-mark mesh trail that grows while the tyre
 * slides, and dust, smoke and mud particle systems that follow the wheel's ground contact point.
 * Awake hands this wheel's transform to VehiclePhysics, Start builds the trail mesh and
 * instantiates the particle prefabs, and Update then reads slide, contact and speed data from
 * VehiclePhysics every frame. The trail runs from the first frame, but the particles only move and
 * switch once OnStartRace has set raceStarted. Acceleration and mud state arrive from outside
 * through IsAccelerating and the mud enter and exit messages, which are also relayed to the rest
 * of the vehicle.
 */
using System;
using UnityEngine;


public class RR_WheelGraphics : MonoBehaviour {

	// Movement trail.
	public float polylineWidth = 0.5f, polylineTextureMult = 1.0f;
	public int polylinePoints = 25;
	public float polylineHeightOffset = 0.01f;
	protected float smokePartilesActiveTimer = -1.0f;
	public VehiclePhysics vehiclePhysics;
	public VehicleUtils.WheelPos index;
	public Material polylineMaterial;
	public GameObject[] particleSystems;
	protected bool polylineActive;
	protected DALTETEC.VFX.Polyline polyline;
	protected GameObject polylineGo;
	protected bool specialPolylineActive;
	protected DALTETEC.VFX.Polyline specialPolyline;
	protected GameObject specialPolylineGo;
	protected GameObject[] particles;

	protected bool isAccelerating;
	protected bool intoMud;
	protected bool isOpponent;

	protected bool raceStarted;
	
	/// <summary>
	/// Visits slots 0 to 2 of the instantiated particles, skipping empty ones, and stops any that
	/// are playing; the system is looked up on the object itself first and then among its children.
	/// </summary>
	public void ResetParticles () {
		// Stop smoke trail FX.
		for( int i = 0; i < 3; ++i ) {
			if( null == particles[i] ) {
				continue;
			}
			ParticleSystem ps = particles[i].GetComponent<ParticleSystem>();
			if( ps == null ) {
				ps = particles[i].GetComponentInChildren<ParticleSystem>();
			}
			if( ps.isPlaying ) {
				ps.Stop();
			}
		}
	}

	void Awake() {
		isAccelerating = false;
		if (vehiclePhysics != null) {
			// Registers this wheel's transform with the physics under its wheel-position index, so
			// the enum value doubles as the physics wheel number.
			vehiclePhysics.SetWheelGraphics ((int)index, transform);
		}
		intoMud = false;	
		smokePartilesActiveTimer = -1.0f;
		raceStarted = false;
	}
	
	void Start () {
		// Create movement trail.
		polylineActive = false;
		DALTETEC.VFX.Polyline.Point startPoint = new DALTETEC.VFX.Polyline.Point();
		startPoint.point = DALTETEC.Math.DALTETECVector3.zero;
		startPoint.tangent = DALTETEC.Math.DALTETECVector3.forward;
		startPoint.normal = DALTETEC.Math.DALTETECVector3.up;
		startPoint.width = polylineWidth;
		startPoint.u0 = 0.0f;
		startPoint.u1 = 1.0f;
		startPoint.v = 0.0f;
		// The trail keeps polylinePoints points, starting from a dummy point at the origin; a new
		// point is accepted at least 1 unit from the previous one, with no time limit.
		polyline = new DALTETEC.VFX.Polyline ( name + "_pl", polylinePoints, startPoint, null );
		polyline.minDistBetweenPoints = 1.0f;
		polyline.minTimeBetweenPoints = 0.0f;
		polylineGo = new GameObject ( polyline.Mesh.name );
		// The trail mesh lives under the level root rather than the wheel, so it stays in world
		// space as the car moves on; OnDestroy removes it.
		polylineGo.transform.parent = LevelRoot.Instance.Root;
		MeshFilter mf = polylineGo.AddComponent<MeshFilter>();
		mf.sharedMesh = polyline.Mesh;
		Renderer r = polylineGo.AddComponent<MeshRenderer>();
		r.sharedMaterial = polylineMaterial;

		// Create special polyline for items.
		specialPolylineActive = false;
		startPoint = new DALTETEC.VFX.Polyline.Point();
		startPoint.point = DALTETEC.Math.DALTETECVector3.zero;
		startPoint.tangent = DALTETEC.Math.DALTETECVector3.forward;
		startPoint.normal = DALTETEC.Math.DALTETECVector3.up;
		startPoint.width = polylineWidth;
		startPoint.u0 = 0.0f;
		startPoint.u1 = 1.0f;
		startPoint.v = 0.0f;
		
		// Instatiate dust/smoke particle systems.
		particles = new GameObject[particleSystems.Length];
		for( int i = 0; i < particleSystems.Length; ++i ) {
			int psi = Mathf.Clamp( i, 0, particleSystems.Length - 1 );
			if( null == particleSystems[psi] ) {
				particles[i] = null;
			} else {
				GameObject go = Instantiate(particleSystems[psi]) as GameObject;
				particles[i] = go;
				// Each particle object is parented to the wheel's parent, not the wheel, so the
				// wheel's spin does not rotate the effect; Update then places it at the contact
				// point every frame.
				go.transform.parent = transform.parent;
			}
		}
		
		// The vehicle root is the grandparent of the wheel; any vehicle whose root is not tagged
		// Player counts as an opponent, which picks the particle slots used below.
		isOpponent = !(transform.parent.transform.parent.CompareTag("Player"));
	}

	void OnDestroy () {
		if( polylineGo != null ) {
			DestroyImmediate( polylineGo );
		}
		if( specialPolylineGo != null ) {
			DestroyImmediate( specialPolylineGo );
		}
	}

	void Update () {
		// Update polyline.
		if( null == vehiclePhysics || !vehiclePhysics.Initialized ) {
			return;
		}

		float tyreForceSlide = vehiclePhysics.GetTyreSlide( (int)index );
		float slideThreshold = 0.65f;
		DALTETEC.Racing.ContactData contactData = vehiclePhysics.GetWheelContactProperties( (int)index );
		if( null == contactData ) {
			return;
		}
		float vehicleSpeed = vehiclePhysics.Speed;

		DALTETEC.VFX.Polyline.Point point = new DALTETEC.VFX.Polyline.Point ();
		point.normal = contactData.Normal;
		point.width = polylineWidth;
		point.u0 = 0.0f;
		point.u1 = 1.0f;
		// The texture v coordinate is the trail's current length times polylineTextureMult, so the
		// texture repeats along the trail instead of stretching.
		point.v = (polyline.Length * polylineTextureMult);

		DALTETEC.Math.DALTETECVector3 wheelPosition = (DALTETEC.Math.DALTETECVector3)transform.position;
		DALTETEC.Math.DALTETECVector3 wheelVelocity = (DALTETEC.Math.DALTETECVector3)vehiclePhysics.rigidbody.GetPointVelocity((Vector3)wheelPosition);

		point.point = contactData.Position + DALTETEC.Math.DALTETECVector3.up * polylineHeightOffset;
		point.tangent = wheelVelocity;
		point.width = polylineWidth;
		point.isFirst = false;
		
		// If the trail was active and the threshold falls below the limit, stop.
		if( polylineActive && tyreForceSlide < slideThreshold ) {
			polylineActive = false;
		}

		// Add poliline points.
		if (!polylineActive && tyreForceSlide >= slideThreshold 
		    && contactData.TypeOfSurface != DALTETEC.Racing.ContactData.SurfaceType.NONE && vehiclePhysics.wheelOnGround((int)index))
		{
			polylineActive = true;
			point.isFirst = true;
			polyline.AddPoint(point);
		}

		// Update points.
		if( polylineActive ) {
			// When AddPoint does not accept the point, the newest point is overwritten with it so
			// the trail's end keeps following the wheel; a segment's first point is never
			// overwritten, so each segment keeps its start.
			if( !polyline.AddPoint( point ) ) {
				if( !polyline.Back.isFirst ) {
					polyline.Back = point;
				}
			}

			polyline.Flush();
		}

		// Smoke skids.
		float currentTime = TimeManager.Instance.MasterSource.TotalTime;		
		// Everything below only drives particles, so before the race the trail still works but no
		// smoke is shown.
		if (!raceStarted)
			return;

		// Adjusting particles rotations.
		Quaternion rotation = new Quaternion();
		// Right wheels turn their spray 30 degrees one way about the car's up axis and left wheels
		// 30 degrees the other way; adjustment also tilts it 30 degrees about the car's right
		// axis.
		if(index == VehicleUtils.WheelPos.REAR_RIGHT || index == VehicleUtils.WheelPos.FRONT_RIGHT)
			rotation = Quaternion.AngleAxis(30, vehiclePhysics.transform.up);
		else if(index == VehicleUtils.WheelPos.REAR_LEFT || index == VehicleUtils.WheelPos.FRONT_LEFT)
			rotation = Quaternion.AngleAxis(-30, vehiclePhysics.transform.up);
		
		Quaternion adjustment = new Quaternion();
		adjustment = rotation * Quaternion.AngleAxis(30, vehiclePhysics.transform.right);
		
		for( int i = 0; i < particles.Length; ++i ) {
			if( null == particles[i] ) {
				continue;
			}
			particles[i].transform.position = (Vector3)contactData.Position;
			if(i == 0) {
				// LookAt targets the contact point minus a forward direction, so each system faces
				// backwards from the car: slot 0 along the rotated direction, slot 1 straight
				// back, slots 2 and 3 along the tilted direction.
				particles[i].transform.LookAt((Vector3)(contactData.Position  - (DALTETEC.Math.DALTETECVector3)(rotation * vehiclePhysics.transform.forward)), (Vector3)DALTETEC.Math.DALTETECVector3.up);
			} else if(i == 1) {
				particles[i].transform.LookAt((Vector3)(contactData.Position  - (DALTETEC.Math.DALTETECVector3)vehiclePhysics.transform.forward), (Vector3)DALTETEC.Math.DALTETECVector3.up);
			} else if(i == 2 || i == 3) {
				particles[i].transform.LookAt((Vector3)(contactData.Position  - (DALTETEC.Math.DALTETECVector3)(adjustment * vehiclePhysics.transform.forward)), (Vector3)DALTETEC.Math.DALTETECVector3.up);
			}
		}

		// Enable and disable partcle systems.
		bool wheelOnGround = vehiclePhysics.wheelOnGround( (int)index );
		// Boost smoke is for the player car only and uses signed speed, so it needs forward
		// movement above 1 while accelerating out of mud.
		bool boostActive = 
			  wheelOnGround 
				&& vehiclePhysics.Speed > 1.0f 
				&& isAccelerating 
				&& !intoMud 
				&& !isOpponent;
		
		// Slide smoke is for opponents only, at an absolute speed above 2 out of mud.
		bool slideActive = 
			  wheelOnGround 
				&& Mathf.Abs(vehiclePhysics.Speed) > 2.0f 
				&& !intoMud 
				&& isOpponent;
		
		// Mud spray needs an absolute speed above 1; it plays on slot 2 for opponents and slot 3
		// for the player.
		bool mudActive = 
			  wheelOnGround 
				&& Mathf.Abs(vehiclePhysics.Speed) > 1.0f 
				&& intoMud;

		// Fix slide particles jitter.
		if(slideActive) {
			// Slide smoke stays on for one second after its conditions last held: if they held at
			// time 10.0, it is still on at 10.6 and goes off from 11.0, so brief drops do not
			// flicker it.
			smokePartilesActiveTimer = currentTime;
		}
		else if(currentTime - smokePartilesActiveTimer < 1.0f)
			slideActive = true;

		// Drive particles.
		for( int i = 0; i < particles.Length; ++i ) {
			if( null == particles[i] ) {
				continue;
			}

			bool enableParticle = ( ( i == 0 && boostActive ) 
			   || ( i == 1 && slideActive ) 
			   || ( ((i == 2 && isOpponent) || (i == 3 && !isOpponent)) && mudActive ) );

			ParticleSystem ps = particles[i].GetComponent<ParticleSystem>();
			if( ps == null ) {
				ps = particles[i].GetComponentInChildren<ParticleSystem>();
			}

			if( enableParticle ) {
				if( !ps.isPlaying ) {
					ps.Play();
				}
			} else {
				if( ps.isPlaying ) {
					ps.Stop();
				}
			}
		}
	}

	void OnStartRace() {
		raceStarted = true;
	}

	public void IsAccelerating(bool value) {
		isAccelerating = value;
	}

	void OnMudEnter(GameObject mudGo) {
		intoMud = true;
		// Tells every component under the vehicle root which wheel entered mud;
		// SideTrailsController uses these wheel numbers to pick its side.
		vehiclePhysics.transform.parent.BroadcastMessage("NotifyIntoMud", (int)index, SendMessageOptions.DontRequireReceiver);
	}

	void OnMudExit(GameObject mudGo) {
		intoMud = false;
		// Sends the matching message when the wheel leaves mud, under the same spelling the
		// receivers listen for.
		vehiclePhysics.transform.parent.BroadcastMessage("NotifyOufOfMud", (int)index, SendMessageOptions.DontRequireReceiver);
	}
}

/*
 * Detects a car's landings once the race has started. The car counts as airborne when none of its
 * four wheels touches the ground, and it lands when any wheel touches again. On landing it
 * broadcasts OnLand with a LandInfo and plays the land clip if falling faster than 5. For half a
 * second after a landing it damps any new upward bounce.
 */
using UnityEngine;

public class LandController : MonoBehaviour {
	
	public AudioClip landClip;
	
	protected AudioSource audioSource;
	protected VehiclePhysics vehiclePhysics;
	
	protected bool	onAir;
	protected float distanceOnAir;

	protected bool raceStarted;

	protected float landTimer = -1.0f;

	// Use this for initialization
	void Awake () {
		onAir = false;
		distanceOnAir = 0.0f;
		vehiclePhysics = this.gameObject.GetComponent<VehiclePhysics>();
		
		if(landClip != null) {
			// The audio source exists only when landClip is set.
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.minDistance = 10;
			audioSource.maxDistance = 80;
			audioSource.clip = landClip;
			audioSource.volume = 1.0f;
		}

		raceStarted = false;
		landTimer = -1.0f;
	}
	
	// Update is called once per frame
	void Update () {
		if(!raceStarted) {
			return;
		}

		bool bNotOnGround = false;
		float curDistOnAir = 0.0f;

		int wheelsOnGround = 0;

		for(int i=0; i<4; ++i) {
			if(vehiclePhysics.wheelOnGround(i)) {
				wheelsOnGround++;
			}
		}

		bNotOnGround = (wheelsOnGround == 0);

		if(bNotOnGround && !onAir) {
			this.onAir = true;
			this.distanceOnAir = curDistOnAir;
		}
		else if(bNotOnGround && onAir) {
			this.onAir = true;
			this.distanceOnAir = Mathf.Max(this.distanceOnAir, curDistOnAir);
		}
		else if(!bNotOnGround && onAir) {
			// Touchdown time, which starts the half-second bounce window below.
			landTimer = TimeManager.Instance.MasterSource.TotalTime;

			this.onAir = false;

			LandInfo info = new LandInfo();
			info.velocity = rigidbody.velocity;
			info.distanceOnAir = distanceOnAir;

			gameObject.transform.parent.BroadcastMessage("OnLand", info);
			
			if(this.rigidbody.velocity.y < -5) {
				SoundsManager.Instance.PlaySource(this.audioSource);
			}
		}

		// Within 0.5 s of touchdown, if all wheels leave the ground again while rising, vertical
		// speed is cut to 15%, so 4 becomes 0.6.
		if(bNotOnGround) {
			if(TimeManager.Instance.MasterSource.TotalTime - landTimer < 0.5f) {
				if(rigidbody.velocity.y > 0.0f) {
					rigidbody.velocity = new Vector3(rigidbody.velocity.x,rigidbody.velocity.y * 0.15f, rigidbody.velocity.z);
				}
			}
		}
	}

	void OnStartRace() {
		raceStarted = true;
	}

	public class LandInfo
	{
		public Vector3 velocity;
		public float distanceOnAir;
	}
}

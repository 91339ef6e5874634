/*
 * When a collider with VehiclePhysics enters this trigger, the object tells the vehicle, spawns
 * its particle effects, optionally plays its sound through SoundsManager, then hides itself and
 * turns off its collider so later contacts are ignored.
 */
using UnityEngine;

public class ExplosiveObject : MonoBehaviour {
	public enum ExplosiveObjectType {
		BUSH,
		TREE1,
		TREE2
	};

	public ExplosiveObjectType explosiveObjectType;
	public GameObject[] particleSystems;
	public AudioClip audioClip;
	protected AudioSource audioSource;

	// Use this for initialization
	void Start () {
		audioSource = this.gameObject.AddComponent<AudioSource>();
	}

	void OnTriggerEnter(Collider other) {
		// Ignores other trigger volumes, so only solid colliders can set it off.
		if (other.isTrigger) return;

		VehiclePhysics vehicle = other.GetComponent<VehiclePhysics>();
		if (vehicle == null) return;

		vehicle.gameObject.SendMessage("ExplosiveObjectHitted", this, SendMessageOptions.DontRequireReceiver);

		for (int i = 0; i < particleSystems.Length; i++) {
			// Each effect spawns 2 units above the pivot and is destroyed after 4 seconds.
			ParticleSystem p = Instantiate(particleSystems[i].renderer.particleSystem, transform.position + new Vector3(0, 2, 0), Quaternion.identity) as ParticleSystem;
			p.Play();
			Destroy(p.gameObject, 4);
		}

		if (audioClip != null) {
			audioSource = this.gameObject.AddComponent<AudioSource>();
			audioSource.minDistance = 6f;
			audioSource.maxDistance = 120f;
			audioSource.clip = audioClip;
			audioSource.volume = 1f;
			SoundsManager.Instance.PlaySource(audioSource);
		}

		// Hiding rather than destroying the object keeps its AudioSource alive while the sound
		// plays.
		this.gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
		this.gameObject.collider.enabled = false;
	}
}

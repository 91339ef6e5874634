/*
 * Drives a speed-streak particle effect on this object from the player's chassis rigidbody. Ramp
 * and boost messages update canBeActivated through UpdateEffect. Update emits 100 particles per
 * second only while that flag is set and the player moves faster than 10 units per second.
 */
using UnityEngine;

public class DraftController : MonoBehaviour {

	protected ParticleSystem speedParticlesRef;
	protected Rigidbody playerRB;
	
	protected bool canBeActivated;
	protected bool isOnRampWithTurbo;

	protected bool isBoosting;

	// Use this for initialization
	void Start () {
        speedParticlesRef = gameObject.GetComponent<ParticleSystem>();
        speedParticlesRef.Play();

        isOnRampWithTurbo = false;
		isBoosting = false;
		
		GameObject playerGo = GameObject.FindGameObjectWithTag("Player");
		// Expects the Player-tagged object to have a child named veh_chassis_rb that carries a
		// rigidbody.
		playerRB = playerGo.transform.Find("veh_chassis_rb").rigidbody;
		
		UpdateEffect();
	}
	
	// Update is called once per frame
	void Update () {
		float speed = playerRB.velocity.magnitude;
		if(speed > 10.0f && canBeActivated) {
			speedParticlesRef.GetComponent<ParticleSystem>().emissionRate = 100.0f;
		}
		else {
			speedParticlesRef.GetComponent<ParticleSystem>().emissionRate = 0.0f;
		}
	}

	
	void UpdateEffect() {
		if(isOnRampWithTurbo || isBoosting) {
			canBeActivated = true;
		}
		else {
			canBeActivated = false;
			speedParticlesRef.GetComponent<ParticleSystem>().emissionRate = 0.0f;
		}
	}

	void OnRampTrigger(bool withTurbo) {
		// A ramp without turbo leaves the flag as it was.
		if(withTurbo)
			isOnRampWithTurbo = true;

		UpdateEffect();
	}
	
	void OnRampTriggerExit() {
		isOnRampWithTurbo = false;
		UpdateEffect();
	}

	void IsConsumingBoost(bool value) {
		isBoosting = value;

		UpdateEffect();
	}
}

/*
 * Spawns a sparkle effect at the first contact point when the vehicle hits ground or road
 * geometry, matched by name. The effect is parented to the vehicle and destroyed after four
 * seconds. Die and Resurrect toggle whether this happens.
 */
using UnityEngine;
using System;

public class VehicleSparklesOnGround : MonoBehaviour {
	public GameObject effectSource;
	public bool isActive = true;
	
	void Start () {
		isActive = true;
	}
	
	void Resurrect () {
		isActive = true;
	}
	
	void Die () {
		isActive = false;
	}
	
	void OnCollisionEnter (Collision collision) {
		if (!isActive) return;
		
		if (collision.transform == null) return;
		
		if (collision.collider.name.StartsWith("Ground") ||
			collision.gameObject.name.Contains("Road") ||
			collision.gameObject.name.Contains("Stright") ||
			collision.gameObject.name.Contains("Straight") ||
			collision.gameObject.name.Contains("Rise")) {
			
			GameObject sparkles = Instantiate(effectSource, collision.contacts[0].point, Quaternion.identity) as GameObject;
			sparkles.transform.parent = transform;
			Destroy(sparkles, 4.0f);
			
			Debug.Log("VEHICLESPARKLESONGROUND");
		}
	}
}

/*
 * Shows a smoke effect on a car while its Health energy is below energyThreshold. Start spawns the
 * particle prefab at offsetPos in the car's local space and parents it to the car. Update plays or
 * stops it only when energy crosses the threshold, with smokeActive holding the current state.
 */
using UnityEngine;
using DALTETEC.Math;

public class DamagedSmokeController : MonoBehaviour {
	public GameObject damagedSmokeSource;
	public int energyThreshold;
	public Vector3 offsetPos;
	public float rotX;
	
	protected GameObject smokeParticleGo;
	protected ParticleSystem smokeParticle;
	protected VehiclePhysics vehiclePhysics;
	
	protected bool smokeActive;

	protected Health health;
	
	
	
	// Use this for initialization
	void Start () {
		smokeActive=false;
		
		this.smokeParticleGo = (GameObject)Instantiate(damagedSmokeSource); 
		this.smokeParticleGo.transform.position = this.gameObject.transform.TransformPoint(offsetPos);
		DALTETECQuaternion rotXQuat = DALTETECQuaternion.AngleAxis(rotX, Vector3.right);
		this.smokeParticleGo.transform.parent = this.transform;
		// Applied as a world rotation at spawn time; after that the smoke turns with the car.
		this.smokeParticleGo.transform.rotation = rotXQuat;
		this.smokeParticle = this.smokeParticleGo.GetComponent<ParticleSystem>();
	
		this.health = this.gameObject.GetComponent<Health>();
		this.vehiclePhysics = this.gameObject.GetComponent<VehiclePhysics>();
	}
	
	// Update is called once per frame
	void Update () {
		if(!smokeActive) {
			if(this.health.Energy < this.energyThreshold) {
				this.smokeParticle.Play();
				this.smokeActive = true;
			}
		}
		else {
			if(this.health.Energy >= this.energyThreshold) {
				this.smokeParticle.Stop();
				this.smokeActive = false;
			}
		}
	}
}

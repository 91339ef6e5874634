/*
 * Emits short exhaust puffs after gear changes at speed. Awake spawns effectPrefab at each mount,
 * then collects and stops its ParticleSystems; Start finds the VehiclePhysics among the parent's
 * children. OnChangeGear only sets a flag. Update runs from OnStartRace until OnLevelEnd or
 * OnInitRace, and only once physics is Initialized; it turns a flagged change into a puff and
 * stops the puff at stopEffectTimer.
 */
using UnityEngine;

public class MufflerPuffController : MonoBehaviour {
	
	public GameObject	effectPrefab;
	public Transform	[]effectPositions;
	
	protected bool isEnabled;
	
	protected VehiclePhysics vehiclePhysics;
	
	protected float	lastEffectTimer = -1.0f;
	protected float stopEffectTimer = -1.0f;
	
	protected System.Collections.Generic.List<ParticleSystem> particleSystemList;
	
	protected int lastGear;
	protected bool gearChanged = false;

	// Use this for initialization
	void Awake () {
		isEnabled = false;
		
		lastEffectTimer = -1.0f;
		stopEffectTimer = -1.0f;
		
		lastGear = -1;
		gearChanged = false;
		
		particleSystemList = new System.Collections.Generic.List<ParticleSystem>();
		
		foreach(Transform t in effectPositions) {
			GameObject go = t.gameObject;
			GameObject curGo = (GameObject)GameObject.Instantiate(effectPrefab, go.transform.position, go.transform.rotation);
			curGo.transform.parent = go.transform;
			ParticleSystem[] emitterList = curGo.GetComponentsInChildren<ParticleSystem>();
			
			foreach(ParticleSystem emitter in emitterList) {
				particleSystemList.Add(emitter);
			}
		}

		foreach(ParticleSystem p in particleSystemList) {
			p.Stop();
		}
	}
	
	void Start () {
		this.vehiclePhysics = gameObject.transform.parent.GetComponentInChildren<VehiclePhysics>();
	}
	
	// Update is called once per frame
	void Update () {
		if(!isEnabled) {
			return;
		}
		
		if(!this.vehiclePhysics.Initialized) {
			return;
		}
		
		float time = TimeManager.Instance.MasterSource.TotalTime;
		
		if(stopEffectTimer > 0.0f && time > stopEffectTimer) {
			foreach(ParticleSystem p in particleSystemList) {
				p.Stop();
			}
			
			stopEffectTimer = -1.0f;
		}
		
		// Gear changes within 5 s of the last puff are dropped, not queued.
		if(time - lastEffectTimer < 5.0f) {
			gearChanged = false;
			return;
		}
		
		float speed = this.vehiclePhysics.Speed;
		
		// At speed 20 or less the flag stays set, so a later speed-up fires the puff for the
		// earlier change.
		if(speed > 20.0f && this.gearChanged) {
			lastEffectTimer = time;
			stopEffectTimer = time + Random.Range(0.2f, 0.6f);
			
			foreach(ParticleSystem p in particleSystemList) {
				// The int range is 0 to 99, so each emitter plays with a 59 in 100 chance, and a
				// puff may show none at all; it lasts 0.2 to 0.6 s.
				if(Random.Range(0, 100) > 40) {
					p.Play();
				}
			}
			
			this.gearChanged = false;
		}
	}
	
	#region Events:
	void OnInitRace() {
		isEnabled = false;

		foreach(ParticleSystem p in particleSystemList) {
			p.Stop();
		}
	}
	
	void OnStartRace() {
		isEnabled = true;
		lastEffectTimer = -1.0f;
		stopEffectTimer = -1.0f;
		
		lastGear = -1;
		gearChanged = false;
	}
	
	void OnLevelEnd() {
		isEnabled = false;

		foreach(ParticleSystem p in particleSystemList) {
			p.Stop();
		}
	}
	
	void OnChangeGear(int gear)
	{
		this.gearChanged = true;
	}
	#endregion
}

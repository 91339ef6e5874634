using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns the nitro effect prefab at each exhaust point and plays or stops all of its particle
/// systems together. Broadcasts of IsConsumingBoost only take effect between OnStartRace and the
/// next OnInitRace, so the effects stay off before the race.
/// </summary>
public class TurboParticlesController : MonoBehaviour {
	public GameObject nitroPrefab;
	public Transform[] nitroPositions;
	protected List<ParticleSystem> particleSystemList;
	protected bool isEnabled;

	void Awake() {
		particleSystemList = new List<ParticleSystem>();
		foreach(Transform nitroPos in nitroPositions) {
			GameObject nitroObj = nitroPos.gameObject;
			// Each copy is parented to its position, so it follows the car; every particle system
			// inside it, at any depth, is collected.
			GameObject nitroParticles = (GameObject)Instantiate(nitroPrefab, nitroObj.transform.position, nitroObj.transform.rotation);
			nitroParticles.transform.parent = nitroObj.transform;
			ParticleSystem[] pss = nitroParticles.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem ps in pss) {
				particleSystemList.Add(ps);
			}
		}

		foreach(ParticleSystem ps in particleSystemList) {
			ps.Stop();
		}
		
		isEnabled = false;
	}

	public void OnInitRace() {
		isEnabled = false;
		foreach(ParticleSystem ps in particleSystemList) {
			ps.Stop();
		}
	}

	public void OnStartRace() {
		isEnabled = true;
	}

	public void IsConsumingBoost(bool value) {
		if(isEnabled) {
			foreach(ParticleSystem ps in particleSystemList) {
				if(value)
					ps.Play();
				else
					ps.Stop();
			}
		}
	}
}

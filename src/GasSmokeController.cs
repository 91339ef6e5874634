/*
 * Plays exhaust smoke while a car waits on the start line. Awake spawns effectPrefab at each
 * mount, parented so it follows the mount, then collects and stops every ParticleSystem inside.
 * OnInitRace plays them all and enables IsAccelerating, which starts or stops all of them together
 * until OnStartRace stops them and disables it.
 */
using UnityEngine;

public class GasSmokeController : MonoBehaviour {
	
	public GameObject	effectPrefab;
	public Transform	[]effectPositions;

	protected System.Collections.Generic.List<ParticleSystem> particleSystemList;
	protected bool isEnabled;

	// Use this for initialization
	void Awake () {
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
		
		isEnabled = false;
	}
	
	#region Events:
	public void OnInitRace() {
		isEnabled = true;
		
		foreach(ParticleSystem p in particleSystemList) {
			p.Play();
		}
	}
	
	public void OnStartRace() {
		isEnabled = false;
		
		foreach(ParticleSystem p in particleSystemList) {
			p.Stop();
		}
	}
	
	public void IsAccelerating(bool value) {
		if(isEnabled) {
			foreach(ParticleSystem p in particleSystemList) {
				if(value) {
					p.Play();
				}
				else {
					p.Stop();
				}
			}
		}
	}

	public void FreezedForEndTrack() {
		// Re-enables IsAccelerating without starting the particles; they stay as they were until
		// the next call.
		isEnabled = true;
	}
	#endregion
}

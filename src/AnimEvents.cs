using UnityEngine;

[ExecuteInEditMode]
public class AnimEvents : MonoBehaviour
{
	public ParticleSystem[] emitters = null;
	public Collider[] colliders = null;

	//EVENTS 
	public void PlayEmitter(string name)
	{
		// Matches by substring, so every emitter whose name contains the text plays, and an empty
		// name plays them all.
		foreach (ParticleSystem emitter in emitters)
		{
			if (emitter.name.Contains(name)) emitter.Play();
		}
	}
	public void EnableCollider(string name)
	{
		Debug.Log("enable"+ name);
		// A match activates the collider's GameObject and turns back on the collider that
		// DisableCollider turned off.
		foreach (Collider col in colliders)
		{
			Debug.Log("name to check"+ col.name);
			if ( col.name == name)
			{
				Debug.Log("found");
				col.gameObject.active = true;
				col.enabled = true;
			}
		}
	}
	public void DisableCollider(string name)
	{
		foreach (Collider col in colliders)
		{
			if (col.name == name)
			{
				col.enabled = false;
			}
		}
	}

	
}

/*
 * Plays the ramp clip from its own AudioSource when a turbo ramp is entered, for the player's
 * vehicle only; RampTrigger reaches OnRampTrigger by broadcasting to the vehicle's parent.
 */
using UnityEngine;

public class RampEvents : MonoBehaviour 
{
	public AudioClip rampClip;
	
	protected VehiclePhysics vehiclePhysics;	
	protected AudioSource audioSource;
	protected bool isOpponent = false;
	
	#region monobehaviour functions
	
	private void Start()
	{
		audioSource = gameObject.AddComponent<AudioSource>();
		// Needs a parent; anything not tagged Player counts as an opponent.
		isOpponent = !transform.parent.gameObject.CompareTag("Player");
	}
	
	private void OnRampTrigger(bool withTurbo)
	{
		if(!withTurbo)
			return;

		if(rampClip != null && !isOpponent)
		{
			audioSource.minDistance = 10;
			audioSource.maxDistance = 80;
			audioSource.clip = rampClip;
			audioSource.volume = 1.0f;
			SoundsManager.Instance.PlaySource(audioSource);			
		}
	}
	
	private void OnRampTriggerExit()
	{
		
	}
	
	#endregion
}

/*
 * Passes a non-trigger collider's entry and exit to everything under that collider's parent by
 * BroadcastMessage, sending this ramp's withTurbo flag on entry; colliders without RampEvents are
 * ignored.
 */
using UnityEngine;

public class RampTrigger : MonoBehaviour 
{
    public bool withTurbo;

	private void OnTriggerEnter(Collider other)
	{
        if(other.isTrigger)
            return;

        if (other.GetComponent<RampEvents>() == null)
        {   
            return;
        }

        other.transform.parent.gameObject.BroadcastMessage("OnRampTrigger", withTurbo);		
	}

	private void OnTriggerExit(Collider other)
	{
        if(other.isTrigger)
            return;

        if (other.GetComponent<RampEvents>() == null)
        {
            return;
        }

		other.transform.parent.gameObject.BroadcastMessage("OnRampTriggerExit");		
	}
}

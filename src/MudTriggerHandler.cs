using UnityEngine;

/// <summary>
/// On a patch of mud: a trigger volume. A car body driving into it tells the car's wheels they are
/// in the mud ("OnMudEnter" with this patch), and driving out tells them they are out of it
/// ("OnMudExit"); the wheels pass it on to the car's mud effects.
/// </summary>
public class MudTriggerHandler : MonoBehaviour {

	private void OnTriggerEnter(Collider other) {
		// Only a car's solid body counts, not another trigger volume.
		if(other.isTrigger || other.GetComponent<VehiclePhysics>() == null)
			return;

		other.transform.parent.BroadcastMessage("OnMudEnter", gameObject, SendMessageOptions.DontRequireReceiver);
	}

	private void OnTriggerExit(Collider other) {
		if(other.isTrigger || other.GetComponent<VehiclePhysics>() == null)
			return;

		other.transform.parent.BroadcastMessage("OnMudExit", gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

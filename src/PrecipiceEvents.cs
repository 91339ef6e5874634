/*
 * Relays a precipice trigger as a PrecipiceRestore broadcast from the parent.
 */
using UnityEngine;

public class PrecipiceEvents : MonoBehaviour 
{
	void OnPrecipiceTrigger(GameObject restoreGo)
    {
        transform.parent.BroadcastMessage("PrecipiceRestore", restoreGo);
	}
}

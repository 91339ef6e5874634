using UnityEngine;

/// <summary>
/// On the trigger volume of a precipice, where a car that leaves the road falls. A car body that
/// falls into it is told where it will be put back on the road: this precipice's restore point
/// ("OnPrecipiceTrigger", received by the car's PrecipiceEvents).
/// </summary>
public class PrecipiceTrigger : MonoBehaviour
{
    public GameObject restorePoint;

    private void OnTriggerEnter(Collider other)
    {
        // Only a car's solid body counts, not another trigger volume.
        if (other.isTrigger || other.GetComponent<PrecipiceEvents>() == null)
        {
            return;
        }

        other.SendMessage("OnPrecipiceTrigger", restorePoint);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the player's car body (added by the interface when the cars are set up). When the car falls
/// at a precipice ("PrecipiceRestore", broadcast over the car by PrecipiceEvents with the
/// precipice's restore point) it asks the game camera for the precipice shot
/// ("OnPrecipiceSpecialCam" with the restore point as its camera position). When the car is put
/// back on the road ("DoRestore") it hands the camera back to following the car
/// ("OnPrecipiceSpecialCamExit").
/// </summary>
public class PrecipiceSpecialCamEvents : MonoBehaviour
{
    private bool specialCamOn = false;

    private void PrecipiceRestore(GameObject restoreGo)
    {
        specialCamOn = true;
        GameCamera.Instance.gameObject.SendMessage("OnPrecipiceSpecialCam", new List<GameObject> { restoreGo });
    }

    private void DoRestore()
    {
        if (!specialCamOn)
        {
            return;
        }
        specialCamOn = false;
        GameCamera.Instance.gameObject.SendMessage("OnPrecipiceSpecialCamExit");
    }
}

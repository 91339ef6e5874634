using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On the player's car body (added by the interface when the cars are set up). When the car falls
/// at a precipice ("PrecipiceRestore", broadcast over the car by PrecipiceEvents with the
/// precipice's restore point) it asks the game camera for the precipice shot
/// ("OnPrecipiceSpecialCam" with the camera positions: the restore point's children, or the
/// restore point itself when it has none). When the car is put back on the road ("DoRestore")
/// it hands the camera back to following the car ("OnPrecipiceSpecialCamExit").
/// </summary>
public class PrecipiceSpecialCamEvents : MonoBehaviour
{
    private bool specialCamOn = false;

    private void PrecipiceRestore(GameObject restoreGo)
    {
        GameCamera gameCamera = GameCamera.Instance;
        if (gameCamera == null || restoreGo == null)
        {
            return;
        }

        List<GameObject> camPosList = new List<GameObject>();
        Transform restorePoint = restoreGo.transform;
        for (int i = 0; i < restorePoint.childCount; i++)
        {
            camPosList.Add(restorePoint.GetChild(i).gameObject);
        }
        if (camPosList.Count == 0)
        {
            camPosList.Add(restoreGo);
        }

        specialCamOn = true;
        gameCamera.gameObject.SendMessage("OnPrecipiceSpecialCam", camPosList);
    }

    private void DoRestore()
    {
        if (!specialCamOn)
        {
            return;
        }
        specialCamOn = false;

        GameCamera gameCamera = GameCamera.Instance;
        if (gameCamera != null)
        {
            gameCamera.gameObject.SendMessage("OnPrecipiceSpecialCamExit");
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The garage's rules (on the object tagged "GameManagers"): the four vehicles, which of them
/// the player has unlocked, the one shown in the garage and the one the player races with.
///
/// Unlock rule: the rally car and the buggy are free; the truck unlocks on reaching track 4 of
/// the championship and the quad on reaching track 6 (championship level 3 and 5, counted from
/// 0, RR_GameManager.PlayerPersistentData.Level). The unlocks follow the championship's saved
/// level, so a new championship locks them again (and sets the rally car); whether an unlock has
/// been shown is saved in PlayerPrefs and cleared while the vehicle is locked.
///
/// In the garage scene it also starts the garage camera on the shown vehicle ("OnGarageStarted"),
/// ticks the camera's state machine each frame while the camera shows the garage (the camera
/// waits for ForceUpdate), and runs a vehicle change:
/// "ChangeVehicle(+1/-1)" (broadcast from the level root by the arrows) tells the interface
/// OnChangeVehicleEnter, swings the camera to the next vehicle, and tells the interface
/// OnChangeVehicleExit when the camera is done.
/// </summary>
public class Garage : MonoBehaviour
{
    public class VehicleConfiguration
    {
        public int id;
        /// <summary>
        /// Championship level (from 0) on whose reaching the vehicle unlocks; 0 for free ones.
        /// </summary>
        public int unlockLevel;
        public bool unlocked;

        private bool showed;

        public VehicleConfiguration(int id, int unlockLevel)
        {
            this.id = id;
            this.unlockLevel = unlockLevel;
            showed = unlockLevel == 0 || PlayerPrefs.GetInt(ShowedKey, 0) == 1;
        }

        /// <summary>
        /// Whether the garage has played this vehicle's unlock (lock opening, fireworks). Free
        /// vehicles count as shown.
        /// </summary>
        public bool unlockedShowed
        {
            get { return showed; }
            set
            {
                showed = value;
                PlayerPrefs.SetInt(ShowedKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        private string ShowedKey
        {
            get { return "garage_unlock_showed_" + id; }
        }
    }

    /// <summary>
    /// Unlock level by vehicle id: rally, truck, buggy, quad (the ids of
    /// RR_GameManager.GetVehicleStringId).
    /// </summary>
    public static readonly int[] unlockLevels = { 0, 3, 0, 5 };

    private List<VehicleConfiguration> vehicles;
    private RR_GameManager gameManager;

    /// <summary>
    /// The vehicle shown in the garage; -1 until a garage visit picks one.
    /// </summary>
    private int visualizedId = -1;

    private bool cameraInitPending = false;
    private bool changing = false;

    /// <summary>
    /// The vehicle the player races with, saved with the progress.
    /// </summary>
    public int CurrentVehicleId
    {
        get { return GameManager.persistentData.Vehicle; }
        set
        {
            GameManager.persistentData.Vehicle = value;
            GameManager.persistentData.Save();
        }
    }

    public VehicleConfiguration GetVisualizedVehicleConfiguration()
    {
        Refresh();
        if (visualizedId < 0)
        {
            visualizedId = FirstShownVehicle();
        }
        return vehicles[visualizedId];
    }

    /// <summary>
    /// Whether finishing this championship level (from 0) unlocks a vehicle the player does not
    /// have yet.
    /// </summary>
    public bool IsNewCarUnlocked(int level)
    {
        Refresh();
        foreach (VehicleConfiguration vehicle in vehicles)
        {
            if (!vehicle.unlocked && vehicle.unlockLevel == level + 1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Whether a vehicle is unlocked whose unlock the garage has not shown yet.
    /// </summary>
    public bool UnlockedCarUnshowed()
    {
        Refresh();
        return FirstUnshowedVehicle() != null;
    }

    private RR_GameManager GameManager
    {
        get
        {
            if (gameManager == null)
            {
                gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
            }
            return gameManager;
        }
    }

    /// <summary>
    /// Works out the unlocks from the championship level reached.
    /// </summary>
    private void Refresh()
    {
        if (vehicles == null)
        {
            vehicles = new List<VehicleConfiguration>();
            for (int id = 0; id < unlockLevels.Length; id++)
            {
                vehicles.Add(new VehicleConfiguration(id, unlockLevels[id]));
            }
        }

        int level = GameManager.persistentData.Level;
        foreach (VehicleConfiguration vehicle in vehicles)
        {
            vehicle.unlocked = level >= vehicle.unlockLevel;
            if (!vehicle.unlocked && vehicle.unlockedShowed)
            {
                vehicle.unlockedShowed = false;
            }
        }
    }

    /// <summary>
    /// A garage visit opens on a vehicle whose unlock is still to be shown, else on the player's
    /// vehicle.
    /// </summary>
    private int FirstShownVehicle()
    {
        VehicleConfiguration unshowed = FirstUnshowedVehicle();
        if (unshowed != null)
        {
            return unshowed.id;
        }
        int current = CurrentVehicleId;
        return current >= 0 && current < vehicles.Count ? current : 0;
    }

    private VehicleConfiguration FirstUnshowedVehicle()
    {
        return vehicles.Find(vehicle => vehicle.unlocked && !vehicle.unlockedShowed);
    }

    private GarageCam FindGarageCam()
    {
        GameCamera gameCamera = GameCamera.Instance;
        return gameCamera != null ? gameCamera.GetComponent<GarageCam>() : null;
    }

    private void SendToInterface(string message)
    {
        GameObject ui = GameObject.FindGameObjectWithTag("Interface");
        if (ui != null)
        {
            ui.SendMessage(message);
        }
    }

    // Messages

    private void OnGarageStarted()
    {
        visualizedId = -1;
        changing = false;
        // The camera is set up on the next frame: the camera gets this broadcast too and resets
        // its states on it.
        cameraInitPending = true;
    }

    /// <summary>
    /// The garage page has closed: a vehicle change still running is dropped with it.
    /// </summary>
    private void OnGarageEnd()
    {
        changing = false;
    }

    private void OnLevelStarted()
    {
        cameraInitPending = false;
        changing = false;
    }

    /// <summary>
    /// Steps the shown vehicle: +1 next, -1 previous, wrapping round the four.
    /// </summary>
    private void ChangeVehicle(int direction)
    {
        if (changing)
        {
            return;
        }
        int count = unlockLevels.Length;
        int from = GetVisualizedVehicleConfiguration().id;
        visualizedId = ((from + direction) % count + count) % count;

        changing = true;
        SendToInterface("OnChangeVehicleEnter");
        GarageCam garageCam = FindGarageCam();
        if (garageCam != null && GameCamera.Instance.State == (int)GameCamera.States.GarageCam)
        {
            garageCam.OnChangeVehicle(visualizedId);
        }
    }

    private void Update()
    {
        if (!cameraInitPending)
        {
            return;
        }
        GarageCam garageCam = FindGarageCam();
        if (garageCam != null)
        {
            cameraInitPending = false;
            garageCam.Init(GetVisualizedVehicleConfiguration().id);
        }
    }

    /// <summary>
    /// Ticks the camera while it shows the garage, and ends a vehicle change when the camera has
    /// arrived.
    /// </summary>
    private void LateUpdate()
    {
        GarageCam garageCam = FindGarageCam();
        bool cameraInGarage = garageCam != null && GameCamera.Instance.State == (int)GameCamera.States.GarageCam;
        if (cameraInGarage)
        {
            GameCamera.Instance.ForceUpdate();
        }
        if (changing && (!cameraInGarage || garageCam.HasDone()))
        {
            changing = false;
            SendToInterface("OnChangeVehicleExit");
        }
    }
}

using UnityEngine;

/// <summary>
/// The managers' top object: the object tagged "GameManagers", the interface and the UI camera hang
/// under it. It is kept through the scene loads (LevelRoot keeps it and takes it back); before a race
/// loads, the interface tells it, and it leaves the old level root.
/// </summary>
public class Managers : MonoBehaviour
{
    void OnLoadNewLevel()
    {
        transform.parent = null;
    }
}

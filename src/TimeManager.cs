using UnityEngine;

/// <summary>
/// Owner of the game's master clock; it stands on the managers' object, kept through the scene
/// loads.
/// </summary>
public class TimeManager : MonoBehaviour
{
    private static TimeManager instance = null;

    private TimeSource masterSource = new TimeSource();

    public static TimeManager Instance
    {
        get { return instance; }
    }

    public TimeSource MasterSource
    {
        get { return masterSource; }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        masterSource.Advance();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

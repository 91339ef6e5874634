using UnityEngine;

/// <summary>
/// Owner of the game's master clock. There is always one: the first use creates it (on its own
/// object, kept across scene loads) when no scene has brought one.
/// </summary>
public class TimeManager : MonoBehaviour
{
    private static TimeManager instance = null;

    private TimeSource masterSource = new TimeSource();

    public static TimeManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("TimeManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TimeManager>();
            }
            return instance;
        }
    }

    public TimeSource MasterSource
    {
        get { return masterSource; }
    }

    private void Awake()
    {
        instance = this;
        // A scene's own time manager keeps running through the loads that follow, so the clock
        // never starts again from zero.
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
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

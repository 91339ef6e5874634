using UnityEngine;

/// <summary>
/// The game's master clock (TimeManager.Instance.MasterSource). TotalTime and DeltaTime move on
/// once a frame by the engine's frame time; a paused clock holds its TotalTime and reports a zero
/// DeltaTime. The clock also sets the engine's time scale, so physics and timed waits slow down
/// with TimeMultiplier (slow motion) and stop while paused.
/// </summary>
public class TimeSource
{
    private float totalTime = 0f;
    private float deltaTime = 0f;
    private float timeMultiplier = 1f;
    private int pauseCount = 0;
    private int lastFrame = -1;
    private float lastRealtime = 0f;

    public float TotalTime
    {
        get
        {
            Advance();
            return totalTime;
        }
    }

    public float DeltaTime
    {
        get
        {
            Advance();
            return deltaTime;
        }
    }

    public bool IsPaused
    {
        get { return pauseCount > 0; }
    }

    /// <summary>
    /// How fast this clock runs against real time: 1 is normal speed, 0.2 a fifth of it.
    /// </summary>
    public float TimeMultiplier
    {
        get { return timeMultiplier; }
        set
        {
            timeMultiplier = value;
            ApplyTimeScale();
        }
    }

    /// <summary>
    /// Pauses nest: every Pause needs its own Resume (each open in-race popup holds one).
    /// "OnPause" is sent to the scene when the clock stops, "OnResume" when it runs again.
    /// </summary>
    public void Pause()
    {
        pauseCount++;
        ApplyTimeScale();
        if (pauseCount == 1)
        {
            SendToScene("OnPause");
        }
    }

    public void Resume()
    {
        if (pauseCount > 0)
        {
            pauseCount--;
            if (pauseCount == 0)
            {
                SendToScene("OnResume");
            }
        }
        ApplyTimeScale();
    }

    private static void SendToScene(string message)
    {
        foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)))
        {
            t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Moves the clock on by this frame's time: the real time since the last frame times the
    /// multiplier. It is called every frame by the TimeManager and before every read, and counts
    /// each frame once, so every script reads this frame's time, in Update as in FixedUpdate.
    /// </summary>
    public void Advance()
    {
        if (Time.frameCount == lastFrame)
        {
            return;
        }
        float now = Time.realtimeSinceStartup;
        float realDelta = lastFrame < 0 ? 0f : Mathf.Max(0f, now - lastRealtime);
        lastFrame = Time.frameCount;
        lastRealtime = now;

        deltaTime = IsPaused ? 0f : realDelta * timeMultiplier;
        totalTime += deltaTime;
    }

    private void ApplyTimeScale()
    {
        Time.timeScale = IsPaused ? 0f : timeMultiplier;
    }
}

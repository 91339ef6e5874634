/*
 * Drives a DepthOfField component through timed effects once OnLevelStarted has arrived.
 * StartDepthOfFieldEffect begins an effect unless a stronger one is running, and
 * UpdateDepthOfFieldEffect changes the running effect's intensity. Update turns elapsed master
 * time into a fade-in, hold and fade-out envelope. The caller-supplied startTime is compared
 * against the master source's TotalTime.
 */
using UnityEngine;

public class DepthOfFieldController : MonoBehaviour {

	public class DepthOfFieldEffectData
	{
		public float 	startTime;
		public float 	duration;
		public float 	intensity;
	}

    protected bool started;
    protected DepthOfField depthOfField;
    protected bool effectOn;
    protected float effectStartTime;
    protected float effectDuration;
    protected float effectIntensity;
	
	private void Start () 
    {
        depthOfField = GetComponent<DepthOfField>();
        // The component stays off until an effect runs.
        depthOfField.enabled = false;
        effectOn = false;
	}
	
	private void Update () 
    {
        if (!started) return;

        if (effectOn)
        {
            float t = TimeManager.Instance.MasterSource.TotalTime;
            float f = (t - effectStartTime) / effectDuration;
            if (f > 1.0f)
            {
                effectOn = false;
            }
            else
            {
                // The envelope ramps up over the first 15%, holds until 75%, then falls over the
                // last 25%. For example, f 0.9 gives 1 − 0.15/0.25 = 0.4.
                float tensity = 0.0f;
                if (f < 0.15f)
                    tensity = f / 0.15f;
                else if (f < 0.75f)
                    tensity = 1.0f;
                else
                    tensity = 1.0f - (f - 0.75f) / 0.25f;

                depthOfField.strength = tensity * effectIntensity;
            }
            // Once f passes 1, the component is switched off in the same frame.
            depthOfField.enabled = effectOn;
        }
	}

    private void OnLevelStarted()
    {
        started = true;
    }

    public void StartDepthOfFieldEffect( DepthOfFieldEffectData depthOfFieldEffectData )
    {
        // A weaker effect is ignored while one runs; an equal or stronger one restarts with its
        // own timing.
        if( effectOn && effectIntensity > depthOfFieldEffectData.intensity )
        {
            return;
        }
        effectOn = true;
        effectStartTime = depthOfFieldEffectData.startTime;
        effectDuration = depthOfFieldEffectData.duration;
        effectIntensity = depthOfFieldEffectData.intensity;

    }

    public void UpdateDepthOfFieldEffect( float intensity )
    {
        if (effectOn)
            effectIntensity = intensity;
    }

}

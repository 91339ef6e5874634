using UnityEngine;

/// <summary>
/// The garage's fireworks: the particle systems under this object stay still until the garage shows
/// a newly unlocked vehicle ("StartFireworks", broadcast from the level root by the interface).
/// </summary>
public class Fireworks : MonoBehaviour
{
    private void StartFireworks()
    {
        foreach (ParticleSystem emitter in GetComponentsInChildren<ParticleSystem>())
        {
            emitter.Play();
        }
    }
}

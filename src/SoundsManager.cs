using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's sound switch. Every sound is played through PlaySource and the music through
/// PlayMusicSource, so turning sounds or music off stops what is playing and keeps new sounds
/// silent. It stands on the managers' object, kept through the scene loads.
/// </summary>
public class SoundsManager : MonoBehaviour
{
    private static SoundsManager instance = null;

    /// <summary>
    /// The clip the music source should be playing; it is put back on the source when music is
    /// turned on again.
    /// </summary>
    public AudioClip musicClip;

    private bool soundsActive = true;
    private bool musicActive = true;

    private AudioSource musicSource;
    /// <summary>
    /// Sources started through PlaySource, so they can be stopped when sounds are turned off.
    /// </summary>
    private List<AudioSource> playedSources = new List<AudioSource>();
    /// <summary>
    /// Looping sources stopped by turning sounds off, or asked to play while sounds were off; they
    /// start again when sounds come back.
    /// </summary>
    private List<AudioSource> mutedLoops = new List<AudioSource>();

    public static SoundsManager Instance
    {
        get { return instance; }
    }

    public bool SoundsActive
    {
        get { return soundsActive; }
        set
        {
            if (soundsActive == value)
            {
                return;
            }
            soundsActive = value;
            if (soundsActive)
            {
                foreach (AudioSource source in mutedLoops)
                {
                    PlaySource(source);
                }
                mutedLoops.Clear();
            }
            else
            {
                foreach (AudioSource source in playedSources)
                {
                    if (source != null && source.isPlaying)
                    {
                        if (source.loop)
                        {
                            mutedLoops.Add(source);
                        }
                        source.Stop();
                    }
                }
            }
            playedSources.RemoveAll(source => source == null);
        }
    }

    public bool MusicActive
    {
        get { return musicActive; }
        set
        {
            if (musicActive == value)
            {
                return;
            }
            musicActive = value;
            if (musicSource == null)
            {
                return;
            }
            if (musicActive)
            {
                if (musicClip != null)
                {
                    musicSource.clip = musicClip;
                }
                musicSource.Play();
            }
            else
            {
                musicSource.Stop();
            }
        }
    }

    /// <summary>
    /// Plays a sound, only while sounds are on; a loop asked for while they are off plays when
    /// they come back on.
    /// </summary>
    public void PlaySource(AudioSource source)
    {
        if (source == null)
        {
            return;
        }
        if (!soundsActive)
        {
            if (source.loop && !mutedLoops.Contains(source))
            {
                mutedLoops.Add(source);
            }
            return;
        }
        source.Play();
        if (!playedSources.Contains(source))
        {
            playedSources.Add(source);
        }
    }

    /// <summary>
    /// Makes this source the music source and plays it, only while music is on.
    /// </summary>
    public void PlayMusicSource(AudioSource source)
    {
        musicSource = source;
        if (source == null || !musicActive)
        {
            return;
        }
        source.Play();
    }

    private void StopMusicSource()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}

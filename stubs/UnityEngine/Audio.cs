// Stand-in for the Unity engine (UnityEngine): sound state only (AudioSource plays for its clip's length of game time, AudioClip, AudioListener). Not the real engine.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public sealed class AudioClip : Object
    {
        readonly float m_length;

        public AudioClip() { }

        // Host-side: a clip of that many seconds (there is no sound data).
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        public float length { get { return m_length; } }
        public int frequency { get { return 44100; } }
        public int channels { get { return 1; } }
        public int samples { get { return (int)(m_length * 44100f); } }
        public bool isReadyToPlay { get { return true; } }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float panLevel = 1f;
        public float dopplerLevel = 1f;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        public AudioVelocityUpdateMode velocityUpdateMode;

        bool m_playing;
        bool m_paused;
        double m_startTime;

        internal override void EngineAwake()
        {
            if (playOnAwake && clip != null && m_enabled) Play();
        }

        internal override void EngineOnDisable() { Stop(); }

        // Seconds into the clip.
        public float time
        {
            get { return m_playing ? (float)(Time.s_time - m_startTime) : 0f; }
            set { if (m_playing) m_startTime = Time.s_time - value; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null) return false;
                if (loop) return true;
                return Time.s_time - m_startTime < clip.length;
            }
        }

        public void Play()
        {
            m_playing = true;
            m_paused = false;
            m_startTime = Time.s_time;
        }

        public void Play(ulong delay) { Play(); }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        public void Pause() { m_paused = true; }

        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}

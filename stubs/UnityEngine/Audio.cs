// Stand-in for the Unity engine (UnityEngine): sound state only (AudioSource plays for its clip's length of game time, AudioClip). Not the real engine.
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
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public AudioVelocityUpdateMode velocityUpdateMode;

        bool m_playing;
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
                if (!m_playing || clip == null) return false;
                if (loop) return true;
                return Time.s_time - m_startTime < clip.length;
            }
        }

        public void Play()
        {
            m_playing = true;
            m_startTime = Time.s_time;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }
}

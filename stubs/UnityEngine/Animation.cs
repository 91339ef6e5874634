// Stand-in for the Unity engine (UnityEngine): animation and particle state only (Animation, AnimationState whose time runs while it plays, ParticleSystem). Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationState
    {
        public float speed = 1f;
        public int layer;
        public bool enabled;

        // The clip is missing: a placeholder of one second.
        public float length { get { return 1f; } }

        // While enabled, time runs at speed from where it was last set.
        float m_normalizedTime;
        double m_setTime;

        public float normalizedTime
        {
            get
            {
                if (!enabled) return m_normalizedTime;
                return m_normalizedTime + (float)(Time.s_time - m_setTime) * speed / length;
            }
            set
            {
                m_normalizedTime = value;
                m_setTime = Time.s_time;
            }
        }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        string m_current;

        // A state is made the first time its name is asked for.
        public AnimationState this[string name]
        {
            // Here a name with no state yields a new, disabled state, whereas Unity gives null for
            // a name the Animation has no clip for.
            get
            {
                AnimationState s;
                if (!m_states.TryGetValue(name, out s))
                {
                    s = new AnimationState();
                    m_states[name] = s;
                }
                return s;
            }
        }

        public void CrossFade(string animation) { Start(animation); }
        /// <summary>
        /// The fade length is ignored: the old state stops and the new one starts at once, whereas
        /// Unity blends them over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Start(animation); }

        void Start(string animation)
        {
            if (m_current != null && m_current != animation) this[m_current].enabled = false;
            AnimationState s = this[animation];
            if (m_current != animation) s.normalizedTime = 0f;
            s.enabled = true;
            m_current = animation;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_states.Values) s.enabled = false;
            m_current = null;
        }
    }

    // The engine gives every particle system its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public float emissionRate = 10f;
        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;
        public float startLifetime = 5f;

        bool m_playing;
        double m_startTime;

        internal override void EngineAwake()
        {
            if (playOnAwake) Play();
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing) return false;
                if (loop) return true;
                return Time.s_time - m_startTime < duration + startLifetime;
            }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            if (!isPlaying) m_startTime = Time.s_time;
            m_playing = true;
            if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.Play(false);
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            m_playing = false;
            if (withChildren) foreach (ParticleSystem p in ChildSystems()) p.Stop(false);
        }

        List<ParticleSystem> ChildSystems()
        {
            List<ParticleSystem> list = new List<ParticleSystem>();
            foreach (Transform child in transform.m_children)
            {
                list.AddRange(child.gameObject.GetComponentsInChildren<ParticleSystem>(true));
            }
            return list;
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}

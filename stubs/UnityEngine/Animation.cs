// Stand-in for the Unity engine (UnityEngine): animation and particle state only (Animation, AnimationState, ParticleSystem). Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public sealed class AnimationState
    {
        public string name;
        public float normalizedTime;
        public float speed = 1f;
        public int layer;
        public float weight;
        public bool enabled;
        public float length = 1f;
        public WrapMode wrapMode;

        public float time
        {
            get { return normalizedTime * length; }
            set { normalizedTime = length > 0f ? value / length : 0f; }
        }
    }

    public sealed class Animation : Behaviour
    {
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        string m_current;

        // A state is made the first time its name is asked for.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!m_states.TryGetValue(name, out s))
                {
                    s = new AnimationState();
                    s.name = name;
                    m_states[name] = s;
                }
                return s;
            }
        }

        // The name of the state playing now (null when stopped).
        public string currentState { get { return m_current; } }

        public bool isPlaying { get { return m_current != null; } }

        public bool Play() { return m_current != null || m_states.Count > 0 && Play(new List<string>(m_states.Keys)[0]); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            Start(animation);
            return true;
        }

        public void CrossFade(string animation) { Start(animation); }
        public void CrossFade(string animation, float fadeLength) { Start(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Start(animation); }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { this[animation].weight = targetWeight; }

        void Start(string animation)
        {
            if (m_current != null && m_current != animation) this[m_current].enabled = false;
            AnimationState s = this[animation];
            if (m_current != animation) s.normalizedTime = 0f;
            s.enabled = true;
            s.weight = 1f;
            m_current = animation;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_states.Values) s.enabled = false;
            m_current = null;
        }

        public void Stop(string name)
        {
            this[name].enabled = false;
            if (m_current == name) m_current = null;
        }

        public bool IsPlaying(string name) { return m_current == name; }

        public void Sample() { }
    }

    // The engine gives every particle system its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public float emissionRate = 10f;
        public bool enableEmission = true;
        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float startLifetime = 5f;
        public float startDelay;
        public float playbackSpeed = 1f;
        public Color startColor = Color.white;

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

        public bool isStopped { get { return !isPlaying; } }
        public bool isPaused { get { return false; } }
        public int particleCount { get { return isPlaying ? (int)emissionRate : 0; } }
        public float time { get { return m_playing ? (float)(Time.s_time - m_startTime) : 0f; } }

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

        public void Pause() { m_playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }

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

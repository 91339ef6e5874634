// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (lifecycle state, coroutines, messages). Not the real engine.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        // Lifecycle state kept by the runtime.
        internal bool m_awoken;
        internal bool m_enableSent;
        internal bool m_started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
        internal override void SetName(string value)
        {
            if (m_gameObject != null) m_gameObject.name = value;
            else base.SetName(value);
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

        // True when the component wants OnEnable-state (Behaviours: their enabled flag).
        internal virtual bool IsEnabledForLifecycle { get { return true; } }

        // Hooks the runtime calls; MonoBehaviour routes them to the script's methods.
        internal virtual void EngineAwake() { }
        internal virtual void EngineOnEnable() { }
        internal virtual void EngineOnDisable() { }
        internal virtual void EngineOnDestroy() { }

        public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return m_gameObject.GetComponentsInChildren<T>(); }

        public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
        public Collider collider { get { return m_gameObject.collider; } }
        public Camera camera { get { return m_gameObject.camera; } }
        public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!m_destroyed) Runtime.Refresh(this);
            }
        }

        internal override bool IsEnabledForLifecycle { get { return m_enabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void EngineAwake() { Messages.CallLifecycle(this, "Awake"); }
        internal override void EngineOnEnable() { Messages.CallLifecycle(this, "OnEnable"); }
        internal override void EngineOnDisable() { Messages.CallLifecycle(this, "OnDisable"); }
        internal override void EngineOnDestroy() { Messages.CallLifecycle(this, "OnDestroy"); }

        // Runs the routine up to its first yield now; the runtime resumes it later.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_destroyed || !m_gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            Runtime.StartCoroutine(co);
            return co;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal object m_wait;
        internal int m_waitFrame;
        internal float m_waitUntil;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A scene load started by Application.LoadLevelAsync; done in the frame after.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_progress; } }
    }
}

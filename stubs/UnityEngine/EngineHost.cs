// Stand-in for the Unity engine (UnityEngine): the frame loop, object registry, lifecycle, coroutines and scene switching, and the host API (EngineHost) the start and tests drive it with. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Host-side control of the stand-in (not part of the engine API).
    public static class EngineHost
    {
        // Label of the OnGUI button pressed in the next frame; cleared after that frame's OnGUI pass.
        public static string PressedGuiButton;

        // The build action creates the scene's objects (Awake/OnEnable run after it, for all of them).
        public static void RegisterScene(string name, Action build) { Runtime.s_scenes[name] = build; }

        // Immediate scene switch: destroys the current scene's objects but DontDestroyOnLoad ones, builds the named scene.
        public static void LoadLevel(string name) { Runtime.LoadScene(name); }

        public static void Frame() { Runtime.Frame(); }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Runtime.Frame();
        }

        // For tests: every object gone (no callbacks), time and input cleared, Random reseeded; registered scenes kept.
        public static void Reset() { Runtime.Reset(); }

        public static IEnumerable<GameObject> AllGameObjects() { return Runtime.Snapshot(); }
    }

    internal static class Runtime
    {
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_components = new List<Component>();
        static readonly List<Collider> s_colliders = new List<Collider>();
        static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Component> s_pending = new List<Component>();
        static readonly HashSet<Component> s_pendingSet = new HashSet<Component>();
        static int s_deferDepth;

        struct DestroyRequest
        {
            public Object target;
            public float time;
        }

        static readonly List<DestroyRequest> s_destroyQueue = new List<DestroyRequest>();
        static readonly List<KeyValuePair<string, AsyncOperation>> s_loads = new List<KeyValuePair<string, AsyncOperation>>();

        // ---- registry ----

        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static void Register(Component c)
        {
            s_components.Add(c);
            if (c is Collider) s_colliders.Add((Collider)c);
            if (c is Rigidbody) s_bodies.Add((Rigidbody)c);
        }

        internal static List<Collider> Colliders() { return s_colliders; }

        internal static List<Rigidbody> Bodies() { return s_bodies; }

        static void Unregister(Predicate<Component> gone)
        {
            s_components.RemoveAll(gone);
            s_colliders.RemoveAll(gone);
            s_bodies.RemoveAll(gone);
        }

        internal static GameObject[] Snapshot() { return s_objects.ToArray(); }

        internal static Component[] Components() { return s_components.ToArray(); }

        // ---- lifecycle ----

        internal static void BeginDefer() { s_deferDepth++; }

        internal static void EndDefer()
        {
            s_deferDepth--;
            if (s_deferDepth > 0) return;
            Component[] pending = s_pending.ToArray();
            s_pending.Clear();
            s_pendingSet.Clear();
            foreach (Component c in pending) Refresh(c);
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.m_destroyed) return;
            GameObject go = c.m_gameObject;
            if (!go.activeInHierarchy)
            {
                SendDisable(c);
                if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
                return;
            }
            if (s_deferDepth > 0)
            {
                if (s_pendingSet.Add(c)) s_pending.Add(c);
                return;
            }
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                c.EngineAwake();
                if (c.m_destroyed || !go.activeInHierarchy) return;
            }
            bool want = c.IsEnabledForLifecycle;
            if (want && !c.m_enableSent)
            {
                c.m_enableSent = true;
                c.EngineOnEnable();
            }
            else if (!want) SendDisable(c);
        }

        static void SendDisable(Component c)
        {
            if (!c.m_enableSent) return;
            c.m_enableSent = false;
            c.EngineOnDisable();
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray()) Refresh(c);
            foreach (Transform child in go.transform.m_children.ToArray()) RefreshTree(child.gameObject);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new DestroyRequest { target = obj, time = Time.time + delay });
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject) DestroyGameObject((GameObject)obj);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component) DestroyComponent((Component)obj);
            else obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_gameObject.m_dying) return;
            SendDisable(c);
            if (c.m_destroyed) return;
            if (c.m_awoken) c.EngineOnDestroy();
            c.m_destroyed = true;
            c.m_gameObject.m_components.Remove(c);
            Unregister(x => ReferenceEquals(x, c));
            if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
        }

        static void DestroyGameObject(GameObject root)
        {
            if (root.m_dying || root.m_destroyed) return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject go in tree) go.m_dying = true;
            // OnDisable for all, then OnDestroy for all, then the objects are gone.
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (!c.m_destroyed) SendDisable(c);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_awoken && !c.m_destroyed)
                    {
                        c.m_awoken = false;
                        c.EngineOnDestroy();
                    }
                }
            }
            root.transform.Detach();
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                    if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
                }
                go.m_destroyed = true;
            }
            s_objects.RemoveAll(g => g.m_destroyed);
            Unregister(c => c.m_destroyed);
        }

        internal static void CollectTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_children) CollectTree(child.gameObject, list);
        }

        static void ProcessDestroyQueue()
        {
            if (s_destroyQueue.Count == 0) return;
            float now = Time.time;
            List<DestroyRequest> due = s_destroyQueue.FindAll(r => r.time <= now + 1e-5f);
            s_destroyQueue.RemoveAll(r => r.time <= now + 1e-5f);
            foreach (DestroyRequest r in due) DestroyNow(r.target);
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine co)
        {
            s_coroutines.Add(co);
            Step(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines)
            {
                if (co.m_owner == owner) co.m_done = true;
            }
        }

        static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.m_done = true;
                return;
            }
            object y = co.m_routine.Current;
            co.m_wait = y;
            co.m_waitFrame = Time.frameCount;
            if (y is WaitForSeconds) co.m_waitUntil = Time.time + ((WaitForSeconds)y).m_seconds;
            else if (y is IEnumerator) co.m_wait = co.m_owner.StartCoroutine((IEnumerator)y);
        }

        static bool Ready(Coroutine co)
        {
            object y = co.m_wait;
            if (y is WaitForSeconds) return Time.frameCount > co.m_waitFrame && Time.time >= co.m_waitUntil - 1e-5f;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            if (y is WWW) return ((WWW)y).isDone;
            if (y is Coroutine) return ((Coroutine)y).m_done;
            return Time.frameCount > co.m_waitFrame;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy)
                {
                    co.m_done = true;
                    continue;
                }
                bool waitsForEnd = co.m_wait is WaitForEndOfFrame;
                if (endOfFrame)
                {
                    if (waitsForEnd) Step(co);
                }
                else if (!waitsForEnd && Ready(co))
                {
                    Step(co);
                }
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- scenes ----

        internal static AsyncOperation QueueLoad(string name)
        {
            AsyncOperation op = new AsyncOperation();
            s_loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        internal static void LoadScene(string name)
        {
            Action build;
            if (!s_scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in Snapshot())
            {
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_keepOnLoad) DestroyGameObject(go);
            }
            s_destroyQueue.RemoveAll(r => Object.IsNull(r.target));
            Application.s_loadedLevelName = name;
            BeginDefer();
            try
            {
                build();
            }
            finally
            {
                EndDefer();
            }
        }

        static void CompleteLoads()
        {
            if (s_loads.Count == 0) return;
            KeyValuePair<string, AsyncOperation>[] loads = s_loads.ToArray();
            s_loads.Clear();
            foreach (KeyValuePair<string, AsyncOperation> load in loads)
            {
                LoadScene(load.Key);
                load.Value.m_isDone = true;
                load.Value.m_progress = 1f;
            }
        }

        // ---- the frame ----

        static bool Runs(Component c) { return !c.m_destroyed && c.m_enableSent; }

        static void CallAll(string method)
        {
            foreach (Component c in Components())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || !Runs(mb) || !mb.m_started) continue;
                Messages.CallLifecycle(mb, method);
            }
        }

        static void RunStarts()
        {
            foreach (Component c in Components())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_started || !Runs(mb)) continue;
                mb.m_started = true;
                object result = Messages.CallLifecycle(mb, "Start");
                if (result is IEnumerator && !mb.m_destroyed) mb.StartCoroutine((IEnumerator)result);
            }
        }

        internal static void Frame()
        {
            Time.BeginFrame();
            RunStarts();

            int steps = 0;
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-7)
            {
                // After 50 fixed steps in one frame, this stub drops the rest of the backlog by
                // moving fixed time up to the frame time. Unity instead limits how much fixed time
                // one frame may catch up through Time.maximumDeltaTime.
                if (++steps > 50)
                {
                    Time.s_fixedTime = Time.s_time;
                    break;
                }
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.s_inFixedStep = false;
                }
            }

            Input.BeginFrame();
            RunStarts();
            CallAll("Update");
            ResumeCoroutines(false);
            CompleteLoads();
            CallAll("LateUpdate");
            // OnGUI runs once per frame here. Unity calls it several times a frame, once for each
            // GUI event such as layout and repaint.
            CallAll("OnGUI");
            EngineHost.PressedGuiButton = null;
            ResumeCoroutines(true);
            Input.EndFrame();
            ProcessDestroyQueue();
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_components.Clear();
            s_colliders.Clear();
            s_bodies.Clear();
            s_coroutines.Clear();
            s_pending.Clear();
            s_pendingSet.Clear();
            s_deferDepth = 0;
            s_destroyQueue.Clear();
            s_loads.Clear();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Random.Reseed(0);
            Application.s_loadedLevelName = "";
            EngineHost.PressedGuiButton = null;
        }
    }
}

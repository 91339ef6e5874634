// Stand-in for the Unity engine (UnityEngine): GameObject (tag, layer, activation, components, find, messages). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal string m_tag = "Untagged";
        internal bool m_activeSelf = true;
        internal bool m_keepOnLoad;
        internal bool m_dying;
        readonly Transform m_transform;

        /// <summary>
        /// Any int is accepted here. Unity allows only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer;

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Runtime.Register(this);
            if (components != null)
            {
                foreach (Type t in components) AddComponent(t);
            }
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_tag; }
            // Any string is accepted as a tag here, and null becomes "Untagged". Unity rejects a
            // tag that is not defined in its tag manager.
            set { m_tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag) { return m_tag == tag; }

        // ---- activation ----

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf) return false;
                }
                return !m_destroyed;
            }
        }

        // The pre-4.0 flag; reads whether the object is active in the hierarchy.
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy) Runtime.RefreshTree(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentInternal(componentType);
            Runtime.Refresh(c);
            return c;
        }

        internal Component AddComponentInternal(Type componentType, bool addRequired = true)
        {
            if (componentType == typeof(Transform)) return m_transform;
            if (addRequired) foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the attribute's first type is added here. Unity also adds the second and
                // third types that a RequireComponent can name.
                Type req = ((RequireComponent)a).m_Type0;
                if (GetComponent(req) == null) AddComponent(req);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Runtime.Register(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T) list.Add((T)c);
            }
            return list.ToArray();
        }

        // Self first, then the children depth first; only active objects, as the engine does.
        public Component GetComponentInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_transform.m_children)
            {
                c = child.m_gameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return (T)GetComponentInChildren(typeof(T));
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && c is T) list.Add((T)c);
            }
            foreach (Transform child in m_transform.m_children)
            {
                child.m_gameObject.CollectInChildren(list, includeInactive);
            }
        }

        // ---- component shortcuts (engine 3.x/4.x) ----

        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        // ---- messages ----

        public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }

        public void BroadcastMessage(string methodName) { Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { Messages.Broadcast(this, methodName, parameter, true, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Broadcast(this, methodName, null, false, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Broadcast(this, methodName, parameter, true, options); }

        // ---- finding ----

        // First active object with that name.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            foreach (GameObject go in Runtime.Snapshot())
            {
                // The name is compared as a whole here, so a name such as "a/b" is matched
                // literally. Unity reads a name containing '/' as a path through the hierarchy.
                if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Runtime.Snapshot())
            {
                // A tag that is not defined just matches nothing here, giving null (or an empty
                // array below). Unity throws for a tag that is not defined.
                if (go.m_tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Runtime.Snapshot())
            {
                if (go.m_tag == tag && go.activeInHierarchy) list.Add(go);
            }
            return list.ToArray();
        }
    }
}

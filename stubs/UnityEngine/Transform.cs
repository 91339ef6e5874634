// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world pose, point/direction transforms). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        // ---- hierarchy ----

        // Setting the parent keeps the world pose, as the engine does.
        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        /// <summary>
        /// This method is private here and takes no worldPositionStays argument, so a new parent
        /// always keeps the world pose. In Unity, SetParent is public and can keep the local values
        /// instead.
        /// </summary>
        void SetParent(Transform newParent)
        {
            if (ReferenceEquals(newParent, null) || newParent.m_destroyed) newParent = null;
            if (newParent == m_parent) return;
            for (Transform t = newParent; t != null; t = t.m_parent)
            {
                if (t == this)
                {
                    Debug.Log("Cannot make '" + name + "' a child of its own descendant.");
                    return;
                }
            }
            bool wasActive = m_gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            Detach();
            AttachTo(newParent);
            position = pos;
            rotation = rot;
            Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            if (wasActive != m_gameObject.activeInHierarchy) Runtime.RefreshTree(m_gameObject);
        }

        internal void Detach()
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = null;
        }

        internal void AttachTo(Transform newParent)
        {
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) { return m_children[index]; }

        // A name or a path "a/b/c" of child names (inactive children included).
        public Transform Find(string name)
        {
            if (name == null) return null;
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        // ---- local pose ----

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        // ---- world pose ----

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set
            {
                Quaternion q = Quaternion.Normalize(value);
                m_localRotation = m_parent == null ? q : Quaternion.Normalize(Quaternion.Inverse(m_parent.rotation) * q);
            }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        // ---- motion ----

        public void Rotate(Vector3 eulerAngles) { localRotation = m_localRotation * Quaternion.Euler(eulerAngles); }

        // Old form: turns about a world axis through the own position; the angle is in radians.
        public void RotateAround(Vector3 axis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): plain physics (rigidbody integration, box-bounds colliders, trigger/collision messages, raycasts, layers). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        const float AngularDrag = 0.05f;
        const float MaxAngularVelocity = 7f;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        // Changes gathered between fixed steps (velocity and angular velocity deltas).
        Vector3 m_dv;
        Vector3 m_dw;
        bool m_hasMovePosition;
        Vector3 m_movePosition;
        bool m_hasMoveRotation;
        Quaternion m_moveRotation;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// The centre of mass is the transform position here, not the centre Unity computes from
        /// the attached colliders. Torques and point velocities are therefore taken about the
        /// pivot.
        /// </summary>
        Vector3 worldCenterOfMass { get { return transform.position; } }

        // Velocity change from a force or torque (a plain inertia: the mass, as a unit body).
        Vector3 Delta(Vector3 f, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / m);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { m_dv += Delta(force, mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { m_dw += Delta(torque, mode); }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }

        public void MovePosition(Vector3 position)
        {
            m_hasMovePosition = true;
            m_movePosition = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            m_hasMoveRotation = true;
            m_moveRotation = rot;
        }

        // One fixed step: forces, gravity, drag, constraints, then the move.
        internal void Integrate(float dt)
        {
            if (m_hasMovePosition) transform.position = m_movePosition;
            if (m_hasMoveRotation) transform.rotation = m_moveRotation;
            m_hasMovePosition = m_hasMoveRotation = false;
            velocity += m_dv;
            angularVelocity += m_dw;
            m_dv = m_dw = Vector3.zero;
            // Gravity acts on every integrated body, with no useGravity or isKinematic switch as
            // in Unity. No linear drag is applied either.
            velocity += Physics.gravity * dt;
            angularVelocity *= Mathf.Clamp01(1f - AngularDrag * dt);
            if (angularVelocity.magnitude > MaxAngularVelocity) angularVelocity = angularVelocity.normalized * MaxAngularVelocity;

            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;

            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity) * transform.rotation;
        }
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;

        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    // World bounds: the box (center, size) in local space, turned into an axis-aligned box around its rotated corners.
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        PhysicMaterial m_material;

        // The engine makes the collider its own material on first access.
        public PhysicMaterial material
        {
            get
            {
                if (m_material == null)
                {
                    m_material = new PhysicMaterial("Default (Instance)");
                }
                return m_material;
            }
            set { m_material = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 half = Vector3.Scale(LocalSize * 0.5f, t.lossyScale);
                Quaternion q = t.rotation;
                Vector3 ax = q * new Vector3(half.x, 0f, 0f);
                Vector3 ay = q * new Vector3(0f, half.y, 0f);
                Vector3 az = q * new Vector3(0f, 0f, half.z);
                Vector3 ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                Bounds b = new Bounds(t.TransformPoint(LocalCenter), Vector3.zero);
                b.extents = ext;
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return size; } }
    }

    public struct ContactPoint
    {
        internal Vector3 m_point;
        internal Vector3 m_normal;

        public Vector3 point { get { return m_point; } }
        public Vector3 normal { get { return m_normal; } }
    }

    // What a receiver learns about the other side of a contact.
    public class Collision
    {
        internal Collider m_collider;
        internal Vector3 m_relativeVelocity;
        internal ContactPoint[] m_contacts;

        public Collider collider { get { return m_collider; } }
        public GameObject gameObject { get { return m_collider != null ? m_collider.gameObject : null; } }
        public Transform transform { get { return m_collider != null ? m_collider.transform : null; } }
        public Vector3 relativeVelocity { get { return m_relativeVelocity; } }
        public ContactPoint[] contacts { get { return m_contacts; } }
    }

    public struct RaycastHit
    {
        Collider m_collider;
        Vector3 m_point;
        Vector3 m_normal;
        float m_distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_collider = collider;
            m_point = point;
            m_normal = normal;
            m_distance = distance;
        }

        public Collider collider { get { return m_collider; } }
        public Vector3 point { get { return m_point; } }
        public Vector3 normal { get { return m_normal; } }
        public float distance { get { return m_distance; } }
    }

    public struct LayerMask
    {
        // Built-in layer names; any other name asked for gets the next free number from 8.
        static readonly List<string> s_names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", ""
        };

        /// <summary>
        /// A name that is not built in gets a new layer number from 8 upward here, whereas Unity
        /// returns -1 for layers not defined in its settings. The list also lacks Unity's built-in
        /// UI layer at 5, so NameToLayer("UI") gives a new number instead of 5.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_names.Count >= 32) return -1;
            s_names.Add(layerName);
            return s_names.Count - 1;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>
        /// This value is fixed here, while Unity lets scripts assign Physics.gravity.
        /// </summary>
        public static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Pairs in contact after the last step (trigger or collision).
        static readonly Dictionary<(Collider, Collider), bool> s_contacts = new Dictionary<(Collider, Collider), bool>();

        internal static void Reset()
        {
            s_contacts.Clear();
        }

        static List<Collider> LiveColliders()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider col in Runtime.Colliders())
            {
                if (!col.m_destroyed && col.enabled && col.gameObject.activeInHierarchy) list.Add(col);
            }
            return list;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Runtime.Bodies())
            {
                if (!rb.m_destroyed && rb.gameObject.activeInHierarchy) rb.Integrate(dt);
            }
            DetectContacts();
        }

        // Overlapping bounds: trigger or collision messages to both sides; a pair needs a rigidbody on one side.
        static void DetectContacts()
        {
            // Contacts are only detected, never resolved. Overlapping bodies keep their velocities
            // and pass through each other, unlike in Unity, which pushes colliding rigidbodies
            // apart.
            List<Collider> cols = LiveColliders();
            Bounds[] bounds = new Bounds[cols.Count];
            Rigidbody[] bodies = new Rigidbody[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                bounds[i] = cols[i].bounds;
                bodies[i] = cols[i].attachedRigidbody;
            }
            Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
            List<(Collider, Collider, bool, int, int)> entered = new List<(Collider, Collider, bool, int, int)>();
            List<(Collider, Collider, bool, int, int)> stayed = new List<(Collider, Collider, bool, int, int)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (!bounds[i].Intersects(bounds[j])) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    (Collider, Collider) key = (cols[i], cols[j]);
                    now[key] = trigger;
                    if (s_contacts.ContainsKey(key)) stayed.Add((cols[i], cols[j], trigger, i, j));
                    else entered.Add((cols[i], cols[j], trigger, i, j));
                }
            }
            List<KeyValuePair<(Collider, Collider), bool>> exited = new List<KeyValuePair<(Collider, Collider), bool>>();
            foreach (KeyValuePair<(Collider, Collider), bool> old in s_contacts)
            {
                if (!now.ContainsKey(old.Key)) exited.Add(old);
            }
            s_contacts.Clear();
            foreach (KeyValuePair<(Collider, Collider), bool> p in now) s_contacts.Add(p.Key, p.Value);

            foreach ((Collider a, Collider b, bool trigger, int i, int j) in entered)
            {
                if (trigger) SendTrigger(a, b, "OnTriggerEnter");
                else SendCollision(a, b, bounds[i], bounds[j], "OnCollisionEnter");
            }
            foreach ((Collider a, Collider b, bool trigger, int i, int j) in stayed)
            {
                if (trigger) SendTrigger(a, b, "OnTriggerStay");
                else SendCollision(a, b, bounds[i], bounds[j], "OnCollisionStay");
            }
            foreach (KeyValuePair<(Collider, Collider), bool> p in exited)
            {
                Collider a = p.Key.Item1, b = p.Key.Item2;
                if (Object.IsNull(a) || Object.IsNull(b)) continue;
                if (p.Value) SendTrigger(a, b, "OnTriggerExit");
                else SendCollision(a, b, a.bounds, b.bounds, "OnCollisionExit");
            }
        }

        // To the collider's object and, when it hangs under a rigidbody on another object, to that object too.
        static void Deliver(Collider self, string message, object arg)
        {
            if (Object.IsNull(self)) return;
            GameObject go = self.gameObject;
            Messages.Notify(go, message, arg);
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != go) Messages.Notify(rb.gameObject, message, arg);
        }

        static void SendTrigger(Collider a, Collider b, string message)
        {
            Deliver(a, message, b);
            Deliver(b, message, a);
        }

        static void SendCollision(Collider a, Collider b, Bounds ba, Bounds bb, string message)
        {
            // Each collision carries a single contact point at the middle of the bounds overlap,
            // with a normal along the axis of least overlap. Unity reports points on the actual
            // collider shapes.
            Vector3 lo = Vector3.Max(ba.min, bb.min), hi = Vector3.Min(ba.max, bb.max);
            Vector3 point = (lo + hi) * 0.5f;
            Vector3 overlap = hi - lo;
            int axis = 0;
            if (overlap.y < overlap[axis]) axis = 1;
            if (overlap.z < overlap[axis]) axis = 2;
            // The normal, as a receives it, points from b towards a.
            Vector3 normal = Vector3.zero;
            normal[axis] = ba.center[axis] >= bb.center[axis] ? 1f : -1f;
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            Vector3 va = ra != null ? ra.velocity : Vector3.zero;
            Vector3 vb = rb != null ? rb.velocity : Vector3.zero;
            Deliver(a, message, MakeCollision(a, b, point, normal, vb - va));
            Deliver(b, message, MakeCollision(b, a, point, -normal, va - vb));
        }

        static Collision MakeCollision(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relativeVelocity)
        {
            Collision c = new Collision();
            c.m_collider = other;
            c.m_relativeVelocity = relativeVelocity;
            ContactPoint cp = new ContactPoint();
            cp.m_point = point;
            cp.m_normal = normal;
            c.m_contacts = new ContactPoint[] { cp };
            return c;
        }

        // ---- raycasts against collider bounds (triggers included, as the engine does by default) ----

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f) return hits.ToArray();
            foreach (Collider c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                float d;
                Vector3 n;
                // The ray is tested against the axis-aligned world bounds, so a rotated box can be
                // hit anywhere inside the larger box around it. Unity tests the collider's own
                // shape.
                if (c.bounds.IntersectRay(origin, dir, out d, out n) && d <= distance)
                {
                    hits.Add(new RaycastHit(c, origin + dir * d, n, d));
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, distance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }
    }
}

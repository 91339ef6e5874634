// Stand-in for the Unity engine (UnityEngine): Object (null-equality of destroyed objects, Instantiate, Destroy, Find) and the clone machinery. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId = 1;

        string m_name = "";
        internal bool m_destroyed;
        readonly int m_id = s_nextId++;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value ?? ""; }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() { return m_id; }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // ---- creation and destruction ----

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, true, position, rotation);
        }

        // Copy for plain assets (materials, textures, clips ...).
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_destroyed = false;
            copy.m_name = m_name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Runtime.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Runtime.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.transform.root.gameObject.m_keepOnLoad = true;
        }

        // Components (or GameObjects) of that type on active objects; the array has that element type.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Runtime.Snapshot())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }
    }

    // Instantiate: copies a GameObject hierarchy with its components and their field values.
    // References to objects inside the copied hierarchy are pointed at their copies; other references are shared.
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcGo == null && srcComp == null) return original.CloneAsset();
            if (srcGo == null) srcGo = srcComp.gameObject;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            Runtime.BeginDefer();
            try
            {
                copy = CreateCopy(srcGo, null, map);
                copy.name = srcGo.name + "(Clone)";
                if (placed)
                {
                    copy.transform.m_localPosition = position;
                    copy.transform.m_localRotation = rotation;
                }
                else
                {
                    copy.transform.m_localPosition = srcGo.transform.position;
                    copy.transform.m_localRotation = srcGo.transform.rotation;
                }
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    Component from = pair.Key as Component;
                    if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                }
                foreach (Object o in map.Values)
                {
                    if (o is Component) Runtime.Refresh((Component)o);
                }
            }
            finally
            {
                Runtime.EndDefer();
            }
            if (srcComp != null) return map.TryGetValue(srcComp, out Object c) ? c : null;
            return copy;
        }

        static GameObject CreateCopy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name);
            go.m_tag = src.m_tag;
            go.layer = src.layer;
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform;
            t.m_localPosition = src.transform.m_localPosition;
            t.m_localRotation = src.transform.m_localRotation;
            t.m_localScale = src.transform.m_localScale;
            if (parent != null) t.AttachTo(parent);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component nc = go.AddComponentInternal(c.GetType(), false);
                map[c] = nc;
            }
            foreach (Transform child in src.transform.m_children.ToArray())
            {
                CreateCopy(child.gameObject, t, map);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Behaviour fb = from as Behaviour;
            if (fb != null) ((Behaviour)to).m_enabled = fb.m_enabled;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every field down to MonoBehaviour is copied, including private fields without
                // SerializeField and fields marked NonSerialized. Unity's Instantiate copies only
                // serialized fields and leaves the rest at the values the new object starts with.
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    object value = f.GetValue(from);
                    // Delegates and collections the engine would not serialize keep the copy's own (initial) value.
                    if (value is Delegate || (IsUnserializedCollection(value) && f.GetValue(to) != null)) continue;
                    f.SetValue(to, Remap(value, map, 0));
                }
            }
        }

        static bool IsUnserializedCollection(object value)
        {
            if (value == null || value is Array) return false;
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return value is IEnumerable && type.Namespace != null && type.Namespace.StartsWith("System.Collections");
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) return map.TryGetValue(o, out Object m) ? m : o;
            if (depth > 8 || value is string || value is Delegate) return value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsArray)
            {
                Array src = (Array)value;
                if (src.Rank != 1) return src.Clone();
                Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(Remap(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(type);
                foreach (object item in src) dst.Add(Remap(item, map, depth + 1));
                return dst;
            }
            bool serializable = type.IsDefined(typeof(SerializableAttribute), false);
            if (type.IsClass && serializable && type.Namespace != null && type.Namespace.StartsWith("System")) return value;
            if (type.IsClass && serializable && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // Serializable plain classes are copied as the engine's serializer would.
                object dst = Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (f.IsInitOnly || f.IsLiteral) continue;
                        f.SetValue(dst, Remap(f.GetValue(value), map, depth + 1));
                    }
                }
                return dst;
            }
            // An instance of a class that is not serializable is shared between the original and
            // the copy here. Unity's serializer would not carry it over, so the copy's field would
            // keep its initial value.
            return value;
        }
    }
}

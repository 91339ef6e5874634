// Stand-in for the Unity engine (UnityEngine): finding and calling script methods by name (lifecycle callbacks, SendMessage, BroadcastMessage). Not the real engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Methods of that name with at most one parameter, the most derived first; cached per type.
        static readonly Dictionary<(Type, string), MethodInfo[]> s_cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Candidates(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
                    // An override is represented by its most derived declaration only.
                    if (m.IsVirtual && list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) continue;
                    list.Add(m);
                }
            }
            found = list.ToArray();
            s_cache[(type, name)] = found;
            return found;
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_lifecycle = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindLifecycle(Type type, string name)
        {
            MethodInfo found;
            if (s_lifecycle.TryGetValue((type, name), out found)) return found;
            foreach (MethodInfo m in Candidates(type, name))
            {
                if (m.GetParameters().Length == 0)
                {
                    found = m;
                    break;
                }
            }
            s_lifecycle[(type, name)] = found;
            return found;
        }

        // Calls a parameterless lifecycle method if the script has one; returns its result.
        internal static object CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindLifecycle(mb.GetType(), name);
            if (m == null) return null;
            return Invoke(mb, m, null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Calls the receiver on one script; false when it has none.
        static bool Deliver(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            MethodInfo[] candidates = Candidates(mb.GetType(), name);
            if (candidates.Length == 0) return false;
            MethodInfo chosen = null;
            if (hasValue)
            {
                foreach (MethodInfo m in candidates)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && Accepts(ps[0].ParameterType, value))
                    {
                        chosen = m;
                        break;
                    }
                }
            }
            if (chosen == null) chosen = FindLifecycle(mb.GetType(), name) ?? candidates[0];
            ParameterInfo[] parameters = chosen.GetParameters();
            if (parameters.Length == 0)
            {
                Invoke(mb, chosen, null);
                return true;
            }
            Type pt = parameters[0].ParameterType;
            object arg = !hasValue ? (pt.IsValueType ? Activator.CreateInstance(pt) : null) : Accepts(pt, value) ? value : Convert(value, pt);
            Invoke(mb, chosen, new object[] { arg });
            return true;
        }

        static bool Accepts(Type t, object value)
        {
            if (value == null) return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            return t.IsInstanceOfType(value);
        }

        static object Convert(object value, Type t)
        {
            try
            {
                if (value is IConvertible && t.IsPrimitive) return System.Convert.ChangeType(value, t);
            }
            catch (Exception)
            {
            }
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static bool DeliverToObject(GameObject go, string name, object value, bool hasValue)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (Deliver(mb, name, value, hasValue)) received = true;
            }
            return received;
        }

        internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = DeliverToObject(go, name, value, hasValue);
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            List<GameObject> all = new List<GameObject>();
            Runtime.CollectTree(go, all);
            bool received = false;
            foreach (GameObject g in all)
            {
                if (!g.m_destroyed && DeliverToObject(g, name, value, hasValue)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + name + " has no receiver!");
        }

        // Physics callbacks: a message with one argument, no receiver required.
        internal static void Notify(GameObject go, string name, object arg)
        {
            if (go == null || go.m_destroyed) return;
            DeliverToObject(go, name, arg, true);
        }
    }
}

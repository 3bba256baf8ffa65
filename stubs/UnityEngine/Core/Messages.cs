// Stand-in for the Unity engine: calling script methods by name (cached reflection), as messages and callbacks do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        // The methods of that name with 0 or 1 parameter, most derived first (private ones in base classes too).
        static MethodInfo[] Methods(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Declared))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                            && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() && x.GetParameters().Length == m.GetParameters().Length))
                            list.Add(m);
                return cache[(type, name)] = list.ToArray();
            }
        }

        internal static bool Has(Component c, string name) => Methods(c.GetType(), name).Length > 0;

        // Calls the method `name` on c with `value` (if a 1-parameter overload accepts it) or without; false if none exists.
        internal static bool TryCall(Component c, string name, object value, bool hasValue, out object result)
        {
            result = null;
            MethodInfo[] ms = Methods(c.GetType(), name);
            if (ms.Length == 0) return false;
            MethodInfo m = null;
            object[] args = null;
            if (hasValue && value != null) m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (m != null) args = new[] { value };
            else if ((m = ms.FirstOrDefault(x => x.GetParameters().Length == 0)) != null) args = new object[0];
            else
            {
                m = ms.FirstOrDefault(x => hasValue && value == null && !x.GetParameters()[0].ParameterType.IsValueType) ?? ms[0];
                Type pt = m.GetParameters()[0].ParameterType;
                if (value is IConvertible && (pt.IsPrimitive || pt.IsEnum) && !pt.IsInstanceOfType(value))
                    try { value = pt.IsEnum ? Enum.ToObject(pt, value) : Convert.ChangeType(value, pt); } catch (Exception) { }
                if (value != null && !pt.IsInstanceOfType(value))
                {
                    Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + ": wrong parameter type " + value.GetType().Name);
                    return true;
                }
                args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        internal static object CallByName(Component c, string name, object value, bool hasValue)
        {
            TryCall(c, name, value, hasValue, out object r);
            return r;
        }

        // A player-loop callback without arguments; a returned IEnumerator runs as a coroutine.
        internal static void Callback(MonoBehaviour mb, string name)
        {
            if (Methods(mb.GetType(), name).Length == 0) return;
            if (TryCall(mb, name, null, false, out object r) && r is IEnumerator e && !mb.destroyed)
                PlayerLoop.StartRoutine(mb, e, name);
        }

        internal static void Send(IList<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in targets)
            {
                if (Object.IsNull(g) || !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (TryCall(mb, name, value, value != null, out object r))
                    {
                        received = true;
                        if (r is IEnumerator e && !mb.destroyed) PlayerLoop.StartRoutine(mb, e, name);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver && targets.Count > 0)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (types)
            {
                if (types.TryGetValue(name, out Type t)) return t;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                    t = all.FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && (x.Name == name || x.FullName == name));
                    if (t != null) break;
                }
                if (t != null) types[name] = t;
                return t;
            }
        }
    }
}

// Stand-in for the Unity engine: Instantiate's copying (object tree, components, serialized fields with references remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] CoreBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject) };

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) return CloneAsset(original);

            GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(srcRoot, null, map);
            root.name = srcRoot.name + "(Clone)";
            root.transform.localScale = srcRoot.transform.localScale;
            root.transform.rotation = rotation ?? srcRoot.transform.rotation;
            root.transform.position = position ?? srcRoot.transform.position;
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            foreach (Transform t in root.transform.SelfAndDescendants().ToList())
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components.ToList())
                        if (c is MonoBehaviour mb && !mb.destroyed) PlayerLoop.Wake(mb);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            map[src.transform] = g.transform;
            if (parent != null) g.transform.AttachSilently(parent);
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components.ToList())
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)copy).enabledSilently = b.enabled;
                g.Attach(copy, false);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children.ToList()) CopyTree(child.gameObject, g.transform, map);
            return g;
        }

        internal static IEnumerable<FieldInfo> Fields(Type type, bool serializedOnly)
        {
            for (Type t = type; t != null && !CoreBases.Contains(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (engine && !serializedOnly ? true : IsSerialized(f)) yield return f;
            }
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && SerializableType(f.FieldType, 0);

        static bool SerializableType(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType(), false))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the clone. Unity's serializer gives a null field of a
                // Serializable plain class a fresh instance instead.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    {
                        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                        return copy;
                    }
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (object x in list) copy.Add(CopyValue(x, map, depth + 1));
                        return copy;
                    }
                case IDictionary dict when v.GetType().GetConstructor(Type.EmptyTypes) != null:
                    {
                        var copy = (IDictionary)Activator.CreateInstance(v.GetType());
                        foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, depth + 1);
                        return copy;
                    }
            }
            Type t = v.GetType();
            // Past depth 7, a Serializable plain object is handed to the clone as the same
            // instance. Unity's serializer never shares such objects between original and clone;
            // it copies them by value.
            if (t.IsValueType || depth > 7 || !t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly || t.IsGenericType) return v;
            object obj = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(Declared))
                    if (IsSerialized(f)) f.SetValue(obj, CopyValue(f.GetValue(v), map, depth + 1));
            return obj;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = original.CopyShell();
            for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    object v = f.GetValue(copy);
                    // Replaces only the arrays and collections found on the copy, one level deep,
                    // and puts their elements in as they are. Unity's copy of an asset also
                    // duplicates nested Serializable objects.
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v is ICollection && v.GetType().IsGenericType && v.GetType().GetConstructor(new[] { v.GetType() }) is ConstructorInfo ci)
                        f.SetValue(copy, ci.Invoke(new[] { v }));
                    else if (v is IDictionary d && v.GetType().GetConstructor(Type.EmptyTypes) != null)
                    {
                        var nd = (IDictionary)Activator.CreateInstance(v.GetType());
                        foreach (DictionaryEntry e in d) nd[e.Key] = e.Value;
                        f.SetValue(copy, nd);
                    }
                }
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}

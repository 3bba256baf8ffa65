// Stand-in for the Unity engine: the base Object (identity, names, destroyed-is-null, Destroy/Instantiate/Find statics).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static readonly HashSet<Object> Live = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        internal int instanceId;
        internal bool destroyed;
        string objName = "";

        public Object()
        {
            instanceId = ++nextId;
            Live.Add(this);
        }

        internal Object CopyShell()
        {
            var o = (Object)MemberwiseClone();
            o.instanceId = ++nextId;
            Live.Add(o);
            return o;
        }

        public virtual string name { get => objName; set => objName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => (IsNull(this) ? "null" : name) + " (" + GetType().FullName + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored here and any object, asset or not, is destroyed at
        /// once; Unity refuses to destroy an asset unless that flag is true and logs an error
        /// instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            PlayerLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, position, rotation);

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => Typed(type, Find(type, false));
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        // As Unity's, the array is of the asked type, so `FindObjectsOfType(typeof(X)) as X[]` works.
        internal static Object[] Typed(Type type, IEnumerable<Object> found)
        {
            var list = found.ToList();
            var array = (Object[])Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) array[i] = list[i];
            return array;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();

        // Scene objects that are active (components: on an active object); assets and inactive ones only when `all`.
        internal static IEnumerable<Object> Find(Type type, bool all)
        {
            foreach (Object o in Live.OrderBy(x => x.instanceId).ToList())
            {
                if (o.destroyed || !type.IsInstanceOfType(o)) continue;
                if (all) { yield return o; continue; }
                if (o is GameObject g) { if (g.activeInHierarchy) yield return o; }
                else if (o is Component c) { if (c.gameObject != null && c.gameObject.activeInHierarchy) yield return o; }
                else yield return o;
            }
        }
    }
}

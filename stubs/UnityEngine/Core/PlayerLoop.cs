// Stand-in for the Unity engine: the player loop (script callbacks and OnGUI, coroutines, Invoke, Destroy, level changes) driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        const double Eps = 1e-5;

        public static Action<string> SceneLoader;
        public static IList<string> SceneNames = new List<string>();
        public static bool QuitRequested;
        public static event Action BeforeFrame;
        public static event Action AfterFrame;

        internal static string levelName = "";
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        static readonly List<(AsyncOperation op, int frame)> asyncLoads = new List<(AsyncOperation, int)>();
        static (string name, bool additive)? pendingLoad;

        sealed class Invocation { public MonoBehaviour owner; public string method; public double due; public float repeat; }

        internal static bool LoadPending => pendingLoad != null || asyncLoads.Count > 0;

        // ---- host entry points ----
        public static void LoadFirstScene(string name)
        {
            if (!Known(name)) return;
            DoLoad(name, false);
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static int RunUntilQuit(int maxFrames)
        {
            int n = 0;
            while (!QuitRequested && n < maxFrames) { RunFrame(); n++; }
            return n;
        }

        public static void Reset()
        {
            foreach (Object o in Object.Live.ToList()) o.destroyed = true;
            Object.Live.Clear();
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear();
            pendingDestroys.Clear(); asyncLoads.Clear(); pendingLoad = null;
            SceneNames = new List<string>();
            SceneLoader = null;
            levelName = "";
            QuitRequested = false;
            Time.Reset();
            Resources.ClearCache();
            MediaState.Reset();
            GUI.BeginFrame();
            GUI.EndFrame();
            GUIUtility.keyboardControl = 0;
        }

        static void Safe(Action a, string what)
        {
            try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void RunFrame()
        {
            Safe(BeforeFrame, "BeforeFrame");
            Time.frameCount++;
            Time.now += Time.deltaTime;
            Time.real += Time.fixedDeltaTime;

            foreach (var (op, frame) in asyncLoads.ToList())
                if (frame < Time.frameCount && op.allowSceneActivation)
                {
                    asyncLoads.Remove((op, frame));
                    op.onActivate?.Invoke();
                    op.progress = 1f;
                    op.isDone = true;
                }
            if (pendingLoad != null) LoadPendingLevel();

            RunStarts();
            // FixedUpdate runs at most once per frame here, and only while timeScale is above
            // zero; Unity runs it as many times as the accumulated fixed steps call for, which can
            // be zero or several in one frame.
            if (Time.timeScale > 0f)
            {
                Broadcast("FixedUpdate");
                RunRoutines(2);
            }
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            RunRoutines(1);
            Broadcast("LateUpdate");
            // OnGUI is sent once per frame here, whereas Unity calls it once for every GUI event,
            // so layout, repaint and each input event get their own call.
            GUI.BeginFrame();
            Broadcast("OnGUI");
            GUI.EndFrame();
            RunRoutines(3);
            foreach (var (obj, due) in pendingDestroys.ToList())
                if (due <= Time.now + Eps)
                {
                    pendingDestroys.Remove((obj, due));
                    DestroyNow(obj);
                }
            if (pendingLoad != null) LoadPendingLevel();
            Safe(AfterFrame, "AfterFrame");
        }

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.go != null && mb.go.activeInHierarchy;

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.started && Runs(mb))
                {
                    mb.started = true;
                    Messages.Callback(mb, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && Runs(mb)) Messages.Callback(mb, message);
        }

        // ---- registration and lifecycle ----
        internal static void Register(GameObject g) => objects.Add(g);
        internal static void RegisterBehaviour(MonoBehaviour mb) => behaviours.Add(mb);
        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.isAsset).ToList();

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Callback(mb, "Awake");
            }
            if (!mb.onEnableSent && Runs(mb))
            {
                mb.onEnableSent = true;
                Messages.Callback(mb, "OnEnable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.awoken || mb.go == null || !mb.go.activeInHierarchy) return;
            if (mb.enabled && !mb.onEnableSent)
            {
                mb.onEnableSent = true;
                Messages.Callback(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Messages.Callback(mb, "OnDisable");
            }
        }

        // Applies a change (activation or reparenting) and sends Awake/OnEnable/OnDisable to what it switched on or off.
        internal static void ChangeActivation(Transform top, Action change)
        {
            var before = top.SelfAndDescendants().Select(t => (t, t.gameObject.activeInHierarchy)).ToList();
            change();
            foreach (var (t, was) in before)
            {
                GameObject g = t.gameObject;
                if (g.destroyed) continue;
                bool now = g.activeInHierarchy;
                if (was == now) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (now) Wake(mb);
                    else
                    {
                        StopRoutines(mb, r => true);
                        if (mb.onEnableSent)
                        {
                            mb.onEnableSent = false;
                            Messages.Callback(mb, "OnDisable");
                        }
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
            pendingDestroys.Add((obj, Time.now + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject g:
                    List<Transform> tree = g.transform.SelfAndDescendants().ToList();
                    var all = tree.SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList();
                    foreach (MonoBehaviour mb in all)
                        if (mb.onEnableSent && !mb.destroyed) { mb.onEnableSent = false; Messages.Callback(mb, "OnDisable"); }
                    foreach (MonoBehaviour mb in all)
                        if (mb.awoken && !mb.destroyed) Messages.Callback(mb, "OnDestroy");
                    foreach (Transform t in tree)
                    {
                        foreach (Component c in t.gameObject.components.ToList()) Forget(c);
                        Forget(t.gameObject);
                        objects.Remove(t.gameObject);
                    }
                    g.transform.DetachSilently();
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m.onEnableSent) { m.onEnableSent = false; Messages.Callback(m, "OnDisable"); }
                        if (m.awoken && !m.destroyed) Messages.Callback(m, "OnDestroy");
                    }
                    c.go?.components.Remove(c);
                    Forget(c);
                    break;
                default:
                    Forget(obj);
                    break;
            }
        }

        static void Forget(Object o)
        {
            if (o is MonoBehaviour mb)
            {
                StopRoutines(mb, r => true);
                invokes.RemoveAll(i => i.owner == (object)mb);
                behaviours.Remove(mb);
            }
            o.destroyed = true;
            Object.Live.Remove(o);
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (mb.destroyed || mb.go == null || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine, methodName = methodName };
            c.stack.Push(routine);
            mb.coroutines.Add(c);
            routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in mb.coroutines.Where(which).ToList())
            {
                c.done = c.stopped = true;
                mb.coroutines.Remove(c);
                routines.Remove(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.resumeFrame = Time.frameCount + 1;
                c.resumeTime = y is WaitForSeconds w ? Time.now + w.seconds : 0;
                if (y is Coroutine child && child.done && !child.stopped) continue;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.Remove(c);
            routines.Remove(c);
            foreach (Coroutine waiter in routines.Where(r => r.waitingOn == c).ToList())
                if (!waiter.done) Step(waiter);
        }

        // phase 1: after Update, 2: after FixedUpdate, 3: end of frame.
        static bool Ready(Coroutine c, int phase)
        {
            object y = c.waitingOn;
            if (y is WaitForFixedUpdate) return phase == 2 && Time.frameCount >= c.resumeFrame;
            if (y is WaitForEndOfFrame) return phase == 3;
            if (phase != 1) return false;
            switch (y)
            {
                case WaitForSeconds _: return Time.now + Eps >= c.resumeTime && Time.frameCount >= c.resumeFrame;
                case Coroutine child: return child.done && !child.stopped;
                case AsyncOperation op: return op.isDone;
                case IWaitable w: return !w.keepWaiting;
                default: return Time.frameCount >= c.resumeFrame;
            }
        }

        static void RunRoutines(int phase)
        {
            foreach (Coroutine c in routines.ToList())
            {
                if (c.done) continue;
                MonoBehaviour mb = c.owner;
                if (mb.destroyed || mb.go == null || !mb.go.activeInHierarchy) { StopRoutines(mb, r => r == c); continue; }
                bool ready;
                try { ready = Ready(c, phase); } catch (Exception e) { Debug.LogException(e); ready = true; }
                if (ready) Step(c);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            invokes.Add(new Invocation { owner = mb, method = method, due = Time.now + Math.Max(0f, time), repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour mb, string method) =>
            invokes.RemoveAll(i => i.owner == (object)mb && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour mb, string method) =>
            invokes.Any(i => i.owner == (object)mb && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.OrderBy(x => x.due).ToList())
            {
                if (!invokes.Contains(i) || i.due > Time.now + Eps) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.due += i.repeat; else invokes.Remove(i);
                if (!Messages.TryCall(i.owner, i.method, null, false, out object r))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else if (r is IEnumerator e && !i.owner.destroyed && i.owner.go.activeInHierarchy) StartRoutine(i.owner, e, i.method);
            }
        }

        // ---- levels ----
        internal static string NameOf(int index) => index >= 0 && index < SceneNames.Count ? SceneNames[index] : "#" + index;

        static bool Known(string name)
        {
            if (name != null && SceneNames.Contains(name)) return true;
            Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        internal static void RequestLoad(string name, bool additive)
        {
            if (Known(name)) pendingLoad = (name, additive);
        }

        internal static AsyncOperation RequestLoadAsync(string name, bool additive)
        {
            if (!Known(name)) return null;
            // Progress is 0.9 from the start here, and the scene is built on the first frame after
            // the request once activation is allowed; in Unity progress climbs from zero while
            // loading and activation can take several frames.
            var op = new AsyncOperation { progress = 0.9f, onActivate = () => DoLoad(name, additive) };
            asyncLoads.Add((op, Time.frameCount));
            return op;
        }

        static void LoadPendingLevel()
        {
            var (name, additive) = pendingLoad.Value;
            pendingLoad = null;
            DoLoad(name, additive);
        }

        static void DoLoad(string name, bool additive)
        {
            List<GameObject> survivors = null;
            if (!additive)
            {
                foreach (GameObject g in SceneObjects())
                    if (!g.destroyed && g.transform.parent == null && !g.dontDestroy) DestroyNow(g);
                pendingDestroys.RemoveAll(p => Object.IsNull(p.obj));
                survivors = SceneObjects().ToList();
                levelName = name;
            }
            Safe(() => SceneLoader?.Invoke(name), "SceneLoader");
            if (survivors == null) return;
            Network.NumberSceneViews(SceneObjects().Except(survivors));
            int index = SceneNames.IndexOf(name);
            foreach (GameObject g in survivors)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour mb && !mb.destroyed && Messages.Has(mb, "OnLevelWasLoaded"))
                            Messages.TryCall(mb, "OnLevelWasLoaded", index, true, out _);
        }

        // ---- serialized references ----
        public static void FillSerializedFields(Component c) => Fill(c, 0);

        /// <summary>
        /// Unlike Unity, which leaves an unassigned object reference null after loading, this fills
        /// each null reference field declared outside the engine assembly with a placeholder: a new
        /// child object of the owner, named after the field, carrying the field's component type.
        /// That component is filled one level deeper as well. Abstract types, and plain objects
        /// with no public parameterless constructor, stay null.
        /// </summary>
        internal static void Fill(Component c, int depth)
        {
            if (Object.IsNull(c) || c.gameObject == null) return;
            foreach (var f in Cloner.Fields(c.GetType(), true).ToList())
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                if (f.FieldType == c.GetType()) continue; // a link to another of its kind (a node's next node) stays empty
                Type t = f.FieldType;
                object v = f.GetValue(c);
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (Object.IsNull(v as Object)) f.SetValue(c, Placeholder(t, f.Name, c, depth));
                }
                else if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType()))
                {
                    var a = v as Array;
                    // A null array of objects becomes one element long here and gets a
                    // placeholder, whereas Unity deserializes an array field with no data as an
                    // empty array.
                    if (a == null) { a = Array.CreateInstance(t.GetElementType(), 1); f.SetValue(c, a); }
                    for (int i = 0; i < a.Length; i++)
                        if (Object.IsNull(a.GetValue(i) as Object)) a.SetValue(Placeholder(t.GetElementType(), f.Name, c, depth), i);
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    var list = v as IList;
                    // Likewise, a null list gets one slot here where Unity gives an empty list,
                    // and slots whose type cannot be made are removed again.
                    if (list == null) { list = (IList)Activator.CreateInstance(t); list.Add(null); f.SetValue(c, list); }
                    for (int i = list.Count - 1; i >= 0; i--)
                        if (Object.IsNull(list[i] as Object)) { list[i] = Placeholder(t.GetGenericArguments()[0], f.Name, c, depth); if (list[i] == null) list.RemoveAt(i); }
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && v == null)
                    f.SetValue(c, Activator.CreateInstance(t));
                else if (v == null && IsSerializableClass(t))
                    f.SetValue(c, Activator.CreateInstance(t)); // Unity deserializes a [Serializable] class field to an instance
            }
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsArray && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
            && t != typeof(string) && !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null;

        static Object Placeholder(Type t, string name, Component owner, int depth)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract && t != typeof(Component)) return null;
                var g = new GameObject(name);
                g.activeSelfFlag = false;
                g.transform.AttachSilently(owner.transform);
                Object result = g;
                if (t == typeof(Transform) || t == typeof(Component)) result = g.transform;
                else if (t != typeof(GameObject))
                {
                    var comp = g.AddComponent(t);
                    if (comp != null && depth < 1) Fill(comp, depth + 1);
                    result = comp;
                }
                g.SetActive(true);
                return result;
            }
            if (t.IsAbstract || t == typeof(Object) || t.GetConstructor(Type.EmptyTypes) == null) return null;
            var asset = (Object)Activator.CreateInstance(t);
            asset.name = name;
            return asset;
        }
    }
}

// Stand-in for the Unity engine: Resources (placeholder assets, text files under a settable folder, object queries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static string Root { get; set; }
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static readonly string[] TextExtensions = { "", ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string name = path.Replace('\\', '/').Split('/').Last();
            if (type == typeof(TextAsset)) return LoadText(path, name);
            if (cache.TryGetValue((path, type), out Object known) && known) return known;
            Object asset;
            // Unity returns null when nothing exists at the path. Here, every request for a
            // non-abstract type gives a new object named after the last path segment. A GameObject
            // or plain Object request also gets a MeshRenderer.
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var g = new GameObject(name, true);
                asset = g;
                // A prefab loaded whole is a visual (the game's bars, effects): it has a renderer, as theirs do.
                if (!typeof(Component).IsAssignableFrom(type)) g.Attach(new MeshRenderer(), false);
                // A prefab named after a script carries that script (the game's ProjectConfig prefab).
                Type named = type == typeof(Object) || type == typeof(GameObject) || type == typeof(Transform) ? Messages.FindType(name) : null;
                if (named != null && typeof(MonoBehaviour).IsAssignableFrom(named) && !named.IsAbstract)
                    PlayerLoop.Fill(g.Attach((Component)Activator.CreateInstance(named, true), false), 1);
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (type == typeof(Transform) || type == typeof(Component)) asset = g.transform;
                    else if (type.IsAbstract) asset = null;
                    else
                    {
                        Component c = g.Attach((Component)Activator.CreateInstance(type, true), false);
                        PlayerLoop.Fill(c, 1);
                        asset = c;
                    }
                }
            }
            else if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) asset = null;
            else
            {
                asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
            }
            if (asset != null) cache[(path, type)] = asset;
            return asset;
        }

        static TextAsset LoadText(string path, string name)
        {
            if (string.IsNullOrEmpty(Root)) return null;
            foreach (string ext in TextExtensions)
            {
                string file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Typed(type, Object.Find(type, true));
        /// <summary>
        /// Nothing is unloaded here and the operation is already done, while Unity frees assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1f };

        internal static void ClearCache() => cache.Clear();
    }
}

// Stand-in for the Unity engine: renderers, materials, shaders, meshes, lights and render settings (state kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats;
        bool on = true;

        public bool enabled { get => on; set => on = value; }
        /// <summary>
        /// Here this is only enabled and active in the hierarchy, unlike Unity, where it means some
        /// camera actually sees the renderer.
        /// </summary>
        public bool isVisible => on && gameObject != null && gameObject.activeInHierarchy;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        // A renderer that was never given materials draws with its own default one, as a blank placeholder.
        Material[] Mats => mats ?? (mats = new[] { new Material() });

        public Material sharedMaterial
        {
            get => Mats.Length > 0 ? Mats[0] : null;
            set { if (Mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])Mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }
        // Reading `material` gives this renderer its own copy of the shared material (once), as Unity does.
        public Material material
        {
            get { Material[] m = Mats; return m.Length > 0 ? Own(m, 0) : null; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Material[] m = Mats; for (int i = 0; i < m.Length; i++) Own(m, i); return (Material[])m.Clone(); }
            set => sharedMaterials = value;
        }
        Material Own(Material[] m, int i)
        {
            if (m[i] != null && m[i].instanceOwner != this) m[i] = m[i].InstanceFor(this);
            return m[i];
        }

        // World-space box of the mesh drawn (a MeshFilter's mesh), else an empty box at the object's position.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null) return new Bounds();
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh mesh = f != null ? f.meshField : null;
                if (mesh == null || mesh.vertexData.Length == 0) return new Bounds(t.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Vector3 mn = local.min, mx = local.max;
                var b = new Bounds(t.TransformPoint(mn), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class ParticleRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public void SetVertexCount(int count)
        {
            if (count < 0) count = 0;
            Array.Resize(ref points, count);
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition: index " + index + " out of bounds (" + points.Length + " vertices)"); return; }
            points[index] = position;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        public Shader() { }

        // One shader object per name, so materials and lookups keyed by shader agree.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (known)
            {
                if (known.TryGetValue(name, out Shader s) && !IsNull(s)) return s;
                // An unknown name makes and remembers a new shader here, so Find never returns
                // null for a non-null name, unlike Unity, which returns null when no shader has
                // that name.
                return known[name] = new Shader { name = name };
            }
        }
    }

    public class Material : Object
    {
        internal Renderer instanceOwner;
        Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Material() : this(Shader.Find("Diffuse")) { }
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        internal Material InstanceFor(Renderer owner)
        {
            var m = new Material(shader)
            {
                name = name + " (Instance)",
                instanceOwner = owner,
                colors = new Dictionary<string, Color>(colors),
                textures = new Dictionary<string, Texture>(textures),
                scales = new Dictionary<string, Vector2>(scales),
                offsets = new Dictionary<string, Vector2>(offsets),
            };
            return m;
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
        public void SetColor(string propertyName, Color color) => colors[propertyName] = color;

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out Texture t) ? t : null;
        public void SetTexture(string propertyName, Texture texture) => textures[propertyName] = texture;

        public Vector2 mainTextureScale { get => scales.TryGetValue("_MainTex", out Vector2 v) ? v : new Vector2(1f, 1f); set => scales["_MainTex"] = value; }
        public Vector2 mainTextureOffset { get => offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; set => offsets["_MainTex"] = value; }
    }

    public class Mesh : Object
    {
        internal Vector3[] vertexData = new Vector3[0];
        Vector2[] uvData = new Vector2[0];
        int[] triangleData = new int[0];
        Vector3[] normalData = new Vector3[0];
        Bounds box;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])vertexData.Clone(); set => vertexData = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvData.Clone(); set => uvData = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public int[] triangles
        {
            get => (int[])triangleData.Clone();
            set
            {
                int[] t = value ?? new int[0];
                foreach (int i in t)
                    if (i < 0 || i >= vertexData.Length) { Debug.LogError("Mesh.triangles is out of bounds: " + i + " (" + vertexData.Length + " vertices)"); return; }
                triangleData = (int[])t.Clone();
                RecalculateBounds();
            }
        }
        internal Bounds bounds => box;

        // Smooth vertex normals: the area-weighted sum of the faces around each vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[vertexData.Length];
            for (int i = 0; i + 2 < triangleData.Length; i += 3)
            {
                int a = triangleData[i], b = triangleData[i + 1], c = triangleData[i + 2];
                Vector3 face = Vector3.Cross(vertexData[b] - vertexData[a], vertexData[c] - vertexData[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normalData = n;
        }

        public void RecalculateBounds()
        {
            if (vertexData.Length == 0) { box = new Bounds(); return; }
            var b = new Bounds(vertexData[0], Vector3.zero);
            foreach (Vector3 v in vertexData) b.Encapsulate(v);
            box = b;
        }

        // Reorders data for the GPU in Unity; nothing is drawn here, so the data stays as it is.
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        internal Mesh meshField;
        Mesh ownMesh;
        public Mesh sharedMesh { get => meshField; set => meshField = value; }
        // As Unity's: the filter's own copy of its shared mesh (made on first use), so editing it leaves the prefab's alone.
        public Mesh mesh
        {
            get
            {
                // The copy carries only the name, vertices, uv and triangles, so normals set on
                // the shared mesh are not carried over, unlike Unity, whose copy keeps all of the
                // mesh's data.
                if (IsNull(meshField)) meshField = ownMesh = new Mesh();
                else if (!ReferenceEquals(meshField, ownMesh))
                    meshField = ownMesh = new Mesh { name = meshField.name, vertices = meshField.vertices, uv = meshField.uv, triangles = meshField.triangles };
                return meshField;
            }
            set => meshField = ownMesh = value;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
    }
}

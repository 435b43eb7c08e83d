// Stand-in for UnityEngine (rendering as plain data, no drawing): Mesh, Material, Shader.Find, Texture2D with
// ImageConversion.LoadImage (reads a PNG's size from its IHDR header; false for anything else), Sprite, MeshFilter,
// Renderer/MeshRenderer, Animator (empty), Rendering.ShadowCastingMode; JsonUtility (Newtonsoft.Json over public and
// [SerializeField] fields); UnityEngine.Networking.NetworkServer.active (true); AddressableAssets references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];
        public Vector3[] vertices { get => v; set => v = value ?? new Vector3[0]; }
        public Vector3[] normals { get => n; set => n = value ?? new Vector3[0]; }
        public Vector2[] uv { get => uvs; set => uvs = value ?? new Vector2[0]; }
        public int[] triangles { get => tris; set => tris = value ?? new int[0]; }
        public int vertexCount => v.Length;
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            var b = new Bounds(v[0], Vector3.zero);
            foreach (var p in v) b.Encapsulate(p);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var acc = new Vector3[v.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(v[tris[i + 1]] - v[tris[i]], v[tris[i + 2]] - v[tris[i]]);
                acc[tris[i]] += f; acc[tris[i + 1]] += f; acc[tris[i + 2]] += f;
            }
            n = acc.Select(x => x.normalized).ToArray();
        }
    }

    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> all = new Dictionary<string, Shader>();
        public static Shader Find(string name) => all.TryGetValue(name, out var s) ? s : all[name] = new Shader { name = name };
    }

    public partial class Material : Object
    {
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; mainTexture = source.mainTexture; color = source.color; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed partial class Texture2D : Texture
    {
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; format = textureFormat; }
    }

    public static partial class ImageConversion
    {
        static readonly byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0, 0x49, 0x48, 0x44, 0x52 };
        static int BE(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < sig.Length; i++) if (i < 8 || i >= 12) if (data[i] != sig[i]) return false;
            tex.width = BE(data, 16); tex.height = BE(data, 20);
            return true;
        }
    }

    public sealed partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public sealed partial class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        bool instanced;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = false; } }
        public Material material
        {
            get { if (!instanced && m_Material) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; instanced = true; } return m_Material; }
            set => sharedMaterial = value;
        }
    }

    public sealed partial class MeshRenderer : Renderer { }
    public partial class Animator : Behaviour { }

    public static partial class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (var x = t; x != null && x != typeof(object) && x != typeof(ValueType); x = x.BaseType)
                    list.AddRange(x.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms) { var p = base.CreateProperty(member, ms); p.Readable = p.Writable = true; return p; }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active = true;
    }
}

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public partial class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }
        public virtual object RuntimeKey => m_AssetGUID;
    }
    [Serializable]
    public partial class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }
}

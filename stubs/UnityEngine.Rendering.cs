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

namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On } }
namespace UnityEngine.Networking { public static partial class NetworkServer { public static bool active = true; } }
namespace UnityEngine.AddressableAssets { [Serializable] public partial class AssetReferenceT<TObject> where TObject : Object { public AssetReferenceT(string guid) { } } }
namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        int[] tris = new int[0];
        public int[] triangles { get => tris; set => tris = value ?? new int[0]; }
        public int vertexCount => vertices.Length;
        public Bounds bounds;
        public void RecalculateBounds()
        {
            bounds = vertices.Length == 0 ? default : new Bounds(vertices[0], Vector3.zero);
            foreach (var p in vertices) bounds.Encapsulate(p);
        }
        /// <summary>
        /// The body is empty and Mesh has no normals array, while Unity computes vertex normals
        /// from the triangles and vertices.
        /// </summary>
        public void RecalculateNormals() { }
    }
    public sealed partial class Shader : Object
    {
        /// <summary>
        /// Every name, including unknown ones, gives a new Shader here, while Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public partial class Material : Object
    {
        public Texture mainTexture;
        /// <summary>
        /// The shader argument is dropped and Material has no shader field, while Unity keeps it as
        /// material.shader.
        /// </summary>
        public Material(Shader shader) { }
    }
    public partial class Texture : Object { public int width, height; }
    public sealed partial class Texture2D : Texture { public Texture2D(int width, int height) { this.width = width; this.height = height; } }
    public static partial class ImageConversion
    {
        static readonly byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0, 0x49, 0x48, 0x44, 0x52 };
        static int BE(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < sig.Length; i++) if ((i < 8 || i >= 12) && data[i] != sig[i]) return false;
            tex.width = BE(data, 16); tex.height = BE(data, 20);
            return true;
        }
    }
    public sealed partial class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot are ignored and only the texture is kept, while Unity uses them for
        /// the sprite's rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
    public sealed partial class MeshFilter : Component { public Mesh sharedMesh; }
    public partial class Renderer : Component { public Material sharedMaterial; }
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

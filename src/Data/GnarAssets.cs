using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;
using UnityEngine;

namespace GnarSurvivor.Data
{
    /// <summary>Loads Gnar's data from the plug-in's assets folder: manifest, models, clips, icons,
    /// textures. Paths given to the getters are relative to that folder.</summary>
    public static class GnarAssets
    {
        public static GnarManifest Manifest { get; private set; }
        public static GnarClipSet MiniClips { get; private set; }
        public static GnarClipSet MegaClips { get; private set; }

        private static string assetDir;
        private static ManualLogSource log;
        private static readonly Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, GnarModel> models = new Dictionary<string, GnarModel>();
        private static readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
        private static readonly Dictionary<string, Mesh> props = new Dictionary<string, Mesh>();

        public static void Init(string pluginDir, ManualLogSource logSource)
        {
            log = logSource;
            assetDir = Path.Combine(pluginDir, "assets");
            Manifest = JsonUtility.FromJson<GnarManifest>(File.ReadAllText(Full("manifest.json")));
            MiniClips = GnarClipSet.Load(File.ReadAllText(Full("clips/gnar_mini.json")));
            MegaClips = GnarClipSet.Load(File.ReadAllText(Full("clips/gnar_mega.json")));
            log?.LogInfo($"[assets] {Manifest.skins.Length} skin(s), {MiniClips.clips.Length} mini and {MegaClips.clips.Length} mega clips.");
        }

        private static string Full(string path) => Path.Combine(assetDir, path);

        /// <summary>Sprite of a PNG under assets/, or null when the file is missing.</summary>
        public static Sprite GetIcon(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (icons.TryGetValue(path, out Sprite cached)) return cached;
            Texture2D tex = GetTexture(path);
            Sprite s = null;
            if (tex)
            {
                s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                s.name = Path.GetFileNameWithoutExtension(path);
            }
            else log?.LogWarning("[assets] icon missing: " + path);
            // A missing file is cached as null, so it is looked up (and warned about) once.
            icons[path] = s;
            return s;
        }

        private static Texture2D GetTexture(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Texture2D tex = null;
            string full = Full(path);
            if (File.Exists(full))
            {
                tex = new Texture2D(2, 2);
                // LoadImage resizes the texture to the PNG's size; a file it cannot read gives no texture.
                if (ImageConversion.LoadImage(tex, File.ReadAllBytes(full))) tex.name = Path.GetFileNameWithoutExtension(path);
                else tex = null;
            }
            return tex;
        }

        /// <summary>The model file at assets/<paramref name="path"/>, parsed once.</summary>
        public static GnarModel GetModel(string path)
        {
            if (models.TryGetValue(path, out GnarModel cached)) return cached;
            var m = JsonUtility.FromJson<GnarModel>(File.ReadAllText(Full(path)));
            m.path = path;
            models[path] = m;
            return m;
        }

        /// <summary>Material named <paramref name="name"/> showing assets/<paramref name="texture"/> (none when null).</summary>
        public static Material GetMaterial(string texture, string name)
        {
            string key = texture + "|" + name;
            if (materials.TryGetValue(key, out Material cached) && cached) return cached;
            var mat = new Material(Shader.Find("Standard")) { name = name };
            Texture2D tex = GetTexture(texture);
            if (tex) mat.mainTexture = tex;
            materials[key] = mat;
            return mat;
        }

        /// <summary>The mesh of skin <paramref name="skin"/>'s form model whose name contains
        /// <paramref name="match"/>, scaled from League units by <paramref name="scale"/>; null when absent.</summary>
        public static Mesh BuildProp(int skin, bool mega, string match, float scale, out Material mat)
        {
            mat = null;
            if (Manifest == null || Manifest.skins.Length == 0 || string.IsNullOrEmpty(match)) return null;
            // Out-of-range skins use skin 0.
            if (skin < 0 || skin >= Manifest.skins.Length) skin = 0;
            FormEntry form = mega ? Manifest.skins[skin].mega : Manifest.skins[skin].mini;
            GnarMesh src = FindMesh(GetModel(form.model), match);
            if (src == null) return null;
            mat = FormMaterial(form);
            string key = form.model + "|" + src.name + "|" + scale;
            if (props.TryGetValue(key, out Mesh cached) && cached) return cached;
            Mesh mesh = ToMesh(src, scale);
            props[key] = mesh;
            return mesh;
        }

        internal static GnarMesh FindMesh(GnarModel model, string match)
        {
            if (model?.meshes == null) return null;
            foreach (GnarMesh m in model.meshes)
                if (m.name != null && m.name.IndexOf(match, StringComparison.OrdinalIgnoreCase) >= 0) return m;
            return null;
        }

        internal static Material FormMaterial(FormEntry form) =>
            GetMaterial(form.texture, "mat_" + Path.GetFileNameWithoutExtension(form.texture ?? form.model));

        /// <summary>A Unity mesh from model data: flat xyz vertices times <paramref name="scale"/>,
        /// triangles, flat uv (zeros when absent), normals computed.</summary>
        internal static Mesh ToMesh(GnarMesh src, float scale)
        {
            int n = src.vertices.Length / 3;
            var verts = new Vector3[n];
            var uv = new Vector2[n];
            bool hasUv = src.uv != null && src.uv.Length >= n * 2;
            for (int i = 0; i < n; i++)
            {
                verts[i] = new Vector3(src.vertices[i * 3], src.vertices[i * 3 + 1], src.vertices[i * 3 + 2]) * scale;
                if (hasUv) uv[i] = new Vector2(src.uv[i * 2], src.uv[i * 2 + 1]);
            }
            return NewMesh(src.name, verts, uv, src.triangles);
        }

        private static Mesh NewMesh(string name, Vector3[] verts, Vector2[] uv, int[] triangles)
        {
            var mesh = new Mesh { name = name };
            mesh.vertices = verts;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>The shared rock shape: an icosahedron of radius about <paramref name="size"/> whose
        /// corners are pushed in and out by a fixed pattern, so every rock is the same lumpy stone.</summary>
        public static Mesh BuildRock(float size)
        {
            float t = (1f + Mathf.Sqrt(5f)) / 2f;
            float[] c =
            {
                -1, t, 0, 1, t, 0, -1, -t, 0, 1, -t, 0,
                0, -1, t, 0, 1, t, 0, -1, -t, 0, 1, -t,
                t, 0, -1, t, 0, 1, -t, 0, -1, -t, 0, 1,
            };
            int[] tris =
            {
                0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11,
                1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
                3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9,
                4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1,
            };
            var verts = new Vector3[12];
            var uv = new Vector2[12];
            for (int i = 0; i < 12; i++)
            {
                // Fixed hash of the corner index: radius between 0.8 and 1.1 of size.
                float h = Mathf.Abs(Mathf.Sin(i * 12.9898f) * 43758.547f) % 1f;
                Vector3 d = new Vector3(c[i * 3], c[i * 3 + 1], c[i * 3 + 2]).normalized;
                verts[i] = d * (size * (0.8f + 0.3f * h));
                uv[i] = new Vector2(d.x * 0.5f + 0.5f, d.y * 0.5f + 0.5f);
            }
            return NewMesh("GnarRock", verts, uv, tris);
        }
    }

    // manifest.json: one entry per skin.
    [Serializable]
    public class GnarManifest
    {
        public SkinEntry[] skins;
    }

    [Serializable]
    public class SkinEntry
    {
        public int index;
        public string name;
        public string icon;
        public FormEntry mini;
        public FormEntry mega;
    }

    // One form of a skin: model file and texture, both under assets/.
    [Serializable]
    public class FormEntry
    {
        public string model;
        public string texture;
    }

    // A model file: joints (parents before children) and meshes, in League units.
    [Serializable]
    public class GnarModel
    {
        public GnarJoint[] joints;
        public GnarMesh[] meshes;
        [NonSerialized] public string path;
    }

    // pos is relative to the parent joint; rot (xyzw) and scale may be left out for identity and one.
    [Serializable]
    public class GnarJoint
    {
        public string name;
        public int parent;
        public float[] pos;
        public float[] rot;
        public float[] scale;
    }

    // vertices are flat xyz in the frame of the joint the mesh rides on; uv flat xy per vertex.
    [Serializable]
    public class GnarMesh
    {
        public string name;
        public string joint;
        public float[] vertices;
        public int[] triangles;
        public float[] uv;
        public bool hidden;
    }
}

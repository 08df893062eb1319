// Stand-in for Unity's API (meshes, materials, shaders, textures, renderers, cameras, lights and
// probes), written from the project's call sites. Images are decoded by StbImageSharp and encoded
// by StbImageWriteSharp; drawing itself is not done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum CubemapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum ReceiveGI { Lightmaps = 1, LightProbes = 2 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }

    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public class Mesh : Object
    {
        private class BlendShape
        {
            public string Name;
            public Vector3[] Vertices, Normals, Tangents;
        }

        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private readonly Vector2[][] _uvs = Enumerable.Range(0, 8).Select(_ => new Vector2[0]).ToArray();
        private Color[] _colors = new Color[0];
        private BoneWeight[] _boneWeights = new BoneWeight[0];
        private Matrix4x4[] _bindposes = new Matrix4x4[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private List<BlendShape> _blendShapes = new List<BlendShape>();

        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        public int vertexCount => _vertices.Length;
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])_tangents.Clone(); set => _tangents = (Vector4[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uvs[0].Clone(); set => _uvs[0] = (Vector2[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])_uvs[1].Clone(); set => _uvs[1] = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = (Color[])value.Clone(); }
        public Color32[] colors32 { get => _colors.Select(c => (Color32)c).ToArray(); set => _colors = value.Select(c => (Color)c).ToArray(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])_boneWeights.Clone(); set => _boneWeights = (BoneWeight[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])_bindposes.Clone(); set => _bindposes = (Matrix4x4[])value.Clone(); }
        public int[] triangles { get => _subMeshes.SelectMany(s => s).ToArray(); set => _subMeshes = new List<int[]> { (int[])value.Clone() }; }
        public int blendShapeCount => _blendShapes.Count;

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
                if (_subMeshes.Count > value) _subMeshes.RemoveRange(value, _subMeshes.Count - value);
            }
        }

        public void SetVertices(List<Vector3> v)
        {
            // A 16-bit index buffer addresses at most 65535 vertices; the engine refuses more.
            if (indexFormat == IndexFormat.UInt16 && v.Count > 65535) { Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65000 vertices."); return; }
            _vertices = v.ToArray();
        }
        public void SetNormals(List<Vector3> n) => _normals = n.ToArray();
        public void SetTangents(Vector4[] t) => _tangents = (Vector4[])t.Clone();
        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = uvs.ToArray();
        public void SetColors(List<Color> c) => _colors = c.ToArray();
        public void SetColors(Color[] c) => _colors = (Color[])c.Clone();

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => SetIndices(indices.ToArray(), topology, submesh);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (indices.Any(i => i < 0 || i >= _vertices.Length))
                throw new ArgumentException("Mesh.SetIndices: indices are out of bounds of the vertex array.");
            // A submesh index past the end grows the submesh list in this stub; Unity logs an
            // error instead unless subMeshCount was raised first.
            if (submesh >= _subMeshes.Count) subMeshCount = submesh + 1;
            _subMeshes[submesh] = (int[])indices.Clone();
        }

        public int[] GetIndices(int submesh) => (int[])_subMeshes[submesh].Clone();

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _tangents = new Vector4[0]; _colors = new Color[0];
            for (var i = 0; i < _uvs.Length; i++) _uvs[i] = new Vector2[0];
            _boneWeights = new BoneWeight[0];
            _subMeshes = new List<int[]> { new int[0] };
            _blendShapes.Clear();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var min = _vertices.Aggregate(Vector3.Min);
            var max = _vertices.Aggregate(Vector3.Max);
            bounds = new Bounds((min + max) / 2f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var tris in _subMeshes)
                for (var i = 0; i + 2 < tris.Length; i += 3)
                {
                    var face = Vector3.Cross(_vertices[tris[i + 1]] - _vertices[tris[i]], _vertices[tris[i + 2]] - _vertices[tris[i]]);
                    n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
                }
            _normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>A tangent along each vertex's first texture direction, or the x axis without UVs.</summary>
        public void RecalculateTangents()
        {
            var t = new Vector3[_vertices.Length];
            var uv = _uvs[0];
            if (uv.Length == _vertices.Length)
                foreach (var tris in _subMeshes)
                    for (var i = 0; i + 2 < tris.Length; i += 3)
                    {
                        int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                        Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
                        Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
                        var det = d1.x * d2.y - d2.x * d1.y;
                        if (Math.Abs(det) < 1e-12f) continue;
                        var tan = (e1 * d2.y - e2 * d1.y) / det;
                        t[a] += tan; t[b] += tan; t[c] += tan;
                    }
            // The w of every tangent is set to 1, so mirrored UV layouts get no handedness sign;
            // Unity stores -1 or 1 in w according to the UV winding.
            _tangents = t.Select(v => v.magnitude > 0 ? (Vector4)v.normalized : new Vector4(1, 0, 0, 0)).Select(v => new Vector4(v.x, v.y, v.z, 1)).ToArray();
        }

        public string GetBlendShapeName(int index) => _blendShapes[index].Name;
        public int GetBlendShapeIndex(string blendShapeName) => _blendShapes.FindIndex(b => b.Name == blendShapeName);

        /// <summary>
        /// frameWeight is ignored, and each call adds a new shape even when the name is already
        /// used; Unity adds the call as another frame of the existing shape with that name.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices.Length != _vertices.Length) throw new ArgumentException("Mesh.AddBlendShapeFrame: wrong length of deltaVertices array.");
            _blendShapes.Add(new BlendShape
            {
                Name = shapeName,
                Vertices = (Vector3[])deltaVertices.Clone(),
                Normals = deltaNormals == null ? new Vector3[_vertices.Length] : (Vector3[])deltaNormals.Clone(),
                Tangents = deltaTangents == null ? new Vector3[_vertices.Length] : (Vector3[])deltaTangents.Clone()
            });
        }

        /// <summary>
        /// frameIndex is ignored because each shape holds exactly one frame here, whereas a Unity
        /// blend shape can have several frames.
        /// </summary>
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var shape = _blendShapes[shapeIndex];
            Array.Copy(shape.Vertices, deltaVertices, Math.Min(deltaVertices.Length, shape.Vertices.Length));
            Array.Copy(shape.Normals, deltaNormals, Math.Min(deltaNormals.Length, shape.Normals.Length));
            Array.Copy(shape.Tangents, deltaTangents, Math.Min(deltaTangents.Length, shape.Tangents.Length));
        }

        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy._subMeshes = _subMeshes.ToList();
            copy._blendShapes = _blendShapes.ToList();
            return copy;
        }
    }

    /// <summary>A shader is its name and its property list; the known names are the ones the code asks for.</summary>
    public class Shader : Object
    {
        private static readonly string[] Standard =
        {
            "_Color:C", "_MainTex:T", "_Cutoff:R", "_Glossiness:R", "_GlossMapScale:R", "_Metallic:R", "_MetallicGlossMap:T",
            "_BumpScale:F", "_BumpMap:T", "_OcclusionMap:T", "_EmissionColor:C", "_EmissionMap:T", "_Mode:F", "_SrcBlend:F",
            "_DstBlend:F", "_ZWrite:F"
        };

        private static readonly string[] Autodesk =
        {
            "_Color:C", "_MainTex:T", "_Cutoff:R", "_Glossiness:R", "_GlossMapScale:R", "_Metallic:R", "_SpecGlossMap:T",
            "_BumpMap:T", "_EmissionColor:C", "_EmissionMap:T", "_Mode:F", "_SrcBlend:F", "_DstBlend:F", "_ZWrite:F"
        };

        private static readonly string[] MToon =
        {
            "_Cutoff:R", "_Color:C", "_ShadeColor:C", "_MainTex:T", "_ShadeTexture:T", "_BumpMap:T", "_ReceiveShadowTexture:T",
            "_ShadingGradeTexture:T", "_ShadeShift:R", "_ShadeToony:R", "_RimColor:C", "_RimTexture:T", "_RimLightingMix:R",
            "_RimFresnelPower:R", "_RimLift:R", "_SphereAdd:T", "_EmissionColor:C", "_EmissionMap:T", "_OutlineWidthTexture:T",
            "_OutlineWidth:R", "_OutlineColor:C", "_UvAnimMaskTexture:T", "_UvAnimScrollX:F", "_UvAnimScrollY:F",
            "_OutlineWidthMode:F", "_CullMode:F", "_Mode:F", "_SrcBlend:F", "_DstBlend:F", "_ZWrite:F"
        };

        private static readonly string[] Toon =
        {
            "_BaseColor:C", "_MainTex:T", "_BumpMap:T", "_EmissionMap:T", "_Emission:C", "_1st_ShadeColor:C", "_BaseColor_Step:R",
            "_BaseShade_Feather:R", "_2nd_ShadeColor:C", "_ShadeColor_Step:R", "_1st2nd_Shades_Feather:R", "_Outline_Width:F",
            "_Outline_Color:C", "_Cutoff:R", "_CullMode:F"
        };

        private static readonly Dictionary<string, string[]> Known = new Dictionary<string, string[]>
        {
            ["Standard"] = Standard,
            ["Autodesk Interactive"] = Autodesk,
            ["VRM/MToon"] = MToon,
            ["UnityChanToonShader/Toon_DoubleShadeWithFeather"] = Toon,
            ["UnlitWF/WF_FakeFur_Transparent"] = new[] { "_Color:C", "_MainTex:T", "_BumpMap:T", "_Cutoff:R", "_CullMode:F" },
            ["UnlitWF/WF_UnToon_Opaque"] = new[] { "_Color:C", "_MainTex:T", "_BumpMap:T", "_EmissionMap:T", "_Emission:C", "_CullMode:F" },
            ["ALVERIX/WaterPanel"] = new[] { "_Color:C", "_MainTex:T", "_BumpMap:T", "_AddColor:C", "_SpecuColor:C", "_SpecPower:F", "_WaveMagX:F", "_WaveMagY:F", "_WaveSpeed:F", "_WaveSize:F" },
            ["ALVERIX/Fur"] = new[] { "_Color:C", "_MainTex:T", "_NoiseTex:T", "_FurLength:F", "_NumofLayer:F" },
            ["ALVERIX/VketChanDoubleSided"] = new[] { "_Color:C", "_MainTex:T" },
            ["ALVERIX/VketChanDoubleSidedCutoff"] = new[] { "_Color:C", "_MainTex:T", "_Cutoff:R" },
            ["ALVERIX/VketChanDoubleSidedTransparent"] = new[] { "_Color:C", "_MainTex:T" },
            ["Unlit/Texture"] = new[] { "_MainTex:T" },
            ["Unlit/Color"] = new[] { "_Color:C" },
            ["Unlit/Transparent"] = new[] { "_MainTex:T" },
            ["Unlit/Transparent Cutout"] = new[] { "_MainTex:T", "_Cutoff:R" },
            ["Hidden/VketCloudBillboard"] = new[] { "_MainTex:T", "_SrcBlend:F", "_DstBlend:F", "_LookAtCamera:F", "_CullMode:F", "_ZBias:F" },
            ["GUI/Text Shader"] = new[] { "_MainTex:T", "_Color:C" },
        };

        private static readonly Dictionary<string, Shader> Cache = new Dictionary<string, Shader>();
        private static readonly List<string> PropertyIds = new List<string>();

        private (string Name, ShaderPropertyType Type)[] _properties;

        /// <summary>
        /// Only the names in Known resolve, each to a fixed property list, and the result is cached
        /// so repeated calls return the same Shader; any other name gives null, whereas Unity finds
        /// every shader included in the build.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!Known.TryGetValue(name, out var props)) return null;
            if (!Cache.TryGetValue(name, out var shader))
            {
                shader = new Shader { name = name, _properties = props.Select(Parse).ToArray() };
                Cache[name] = shader;
            }
            return shader;
        }

        private static (string, ShaderPropertyType) Parse(string p)
        {
            var parts = p.Split(':');
            var type = parts[1] switch
            {
                "C" => ShaderPropertyType.Color, "T" => ShaderPropertyType.Texture, "R" => ShaderPropertyType.Range,
                "V" => ShaderPropertyType.Vector, _ => ShaderPropertyType.Float
            };
            return (parts[0], type);
        }

        public static int PropertyToID(string name)
        {
            var id = PropertyIds.IndexOf(name);
            if (id >= 0) return id;
            PropertyIds.Add(name);
            return PropertyIds.Count - 1;
        }

        internal static string IDToProperty(int id) => PropertyIds[id];

        public int GetPropertyCount() => _properties.Length;
        public string GetPropertyName(int index) => _properties[index].Name;
        public ShaderPropertyType GetPropertyType(int index) => _properties[index].Type;
        internal bool Has(string property) => _properties.Any(p => p.Name == property);
        internal bool IsTexture(string property) => _properties.Any(p => p.Name == property && p.Type == ShaderPropertyType.Texture);
        internal IEnumerable<string> TextureNames => _properties.Where(p => p.Type == ShaderPropertyType.Texture).Select(p => p.Name);
    }

    public class Material : Object
    {
        internal Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();
        internal Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        internal Dictionary<string, Vector4> TextureST = new Dictionary<string, Vector4>();
        internal HashSet<string> Keywords = new HashSet<string>();
        internal Dictionary<string, string> Tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        internal void CopyFrom(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            Floats = new Dictionary<string, float>(source.Floats);
            Vectors = new Dictionary<string, Vector4>(source.Vectors);
            Textures = new Dictionary<string, Texture>(source.Textures);
            TextureST = new Dictionary<string, Vector4>(source.TextureST);
            Keywords = new HashSet<string>(source.Keywords);
            Tags = new Dictionary<string, string>(source.Tags);
        }

        internal override Object CloneObject() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public string[] shaderKeywords { get => Keywords.ToArray(); set => Keywords = new HashSet<string>(value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => shader.Has(name);
        public void SetFloat(string name, float value) => Floats[name] = value;
        /// <summary>
        /// A property never set on this material reads as 0 here; in Unity a new material starts
        /// with the shader's default values, so it reads that default instead.
        /// </summary>
        public float GetFloat(string name) => Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInt(string name, int value) => Floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => Vectors[name] = value;
        /// <summary>
        /// An unset color reads as Color.clear (all zeros) here, not as the shader's default as it
        /// would in Unity.
        /// </summary>
        public Color GetColor(string name) => Vectors.TryGetValue(name, out var v) ? (Color)v : Color.clear;

        public void SetVector(string name, Vector4 value)
        {
            if (name.EndsWith("_ST") && shader.IsTexture(name.Substring(0, name.Length - 3))) TextureST[name.Substring(0, name.Length - 3)] = value;
            else Vectors[name] = value;
        }

        public Vector4 GetVector(string name) => Vectors.TryGetValue(name, out var v) ? v : Vector4.zero;
        public void SetTexture(string name, Texture value) => Textures[name] = value;
        public Texture GetTexture(string name) => Textures.TryGetValue(name, out var t) && t ? t : null;
        public string[] GetTexturePropertyNames() => shader.TextureNames.Union(Textures.Keys).ToArray();

        private Vector4 ST(string name) => TextureST.TryGetValue(name, out var st) ? st : new Vector4(1, 1, 0, 0);
        public void SetTextureScale(string name, Vector2 value) { var st = ST(name); TextureST[name] = new Vector4(value.x, value.y, st.z, st.w); }
        public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }
        public void SetTextureOffset(string name, Vector2 value) { var st = ST(name); TextureST[name] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(Shader.IDToProperty(nameID), value);
        public Vector2 GetTextureOffset(int nameID) => GetTextureOffset(Shader.IDToProperty(nameID));

        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => Tags[tag] = value;
    }

    public class MaterialPropertyBlock
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public Texture GetTexture(string name) => _values.TryGetValue(name, out var v) ? v as Texture : null;
        public Vector4 GetVector(string name) => _values.TryGetValue(name, out var v) && v is Vector4 vec ? vec : Vector4.zero;
        public void Clear() => _values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) => _values = new Dictionary<string, object>(other._values);
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels are kept as RGBA32, bottom row first, as the engine keeps them.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] Pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            Pixels = new Color32[w * h];
        }

        internal override Object CloneObject()
        {
            var copy = (Texture2D)base.CloneObject();
            copy.Pixels = (Color32[])Pixels.Clone();
            return copy;
        }

        /// <summary>Decodes an image file's bytes; false (and the texture unchanged) when they are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(image.Width, image.Height);
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var i = ((height - 1 - y) * width + x) * 4;
                    Pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    var p = Pixels[y * width + x];
                    var i = ((height - 1 - y) * width + x) * 4;
                    data[i] = p.r; data[i + 1] = p.g; data[i + 2] = p.b; data[i + 3] = p.a;
                }
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public Color[] GetPixels() => Pixels.Select(p => (Color)p).ToArray();
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels(Color[] colors) => Pixels = colors.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) => Pixels = (Color32[])colors.Clone();
        /// <summary>
        /// Empty here, because pixels live only in the managed array and every read and write goes
        /// to it directly; in Unity, Apply uploads pending changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies from the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (var y = 0; y < (int)source.height && destY + y < height; y++)
                for (var x = 0; x < (int)source.width && destX + x < width; x++)
                    Pixels[(destY + y) * width + destX + x] = rt.Pixels[((int)source.y + y) * rt.width + (int)source.x + x];
        }
    }

    public class Cubemap : Texture
    {
        private readonly Color[][] _faces = new Color[6][];

        /// <summary>
        /// format and mipCount are ignored: every face is held as a plain Color array with no mip
        /// levels, whatever format Unity would have allocated.
        /// </summary>
        public Cubemap(int width, TextureFormat format, int mipCount)
        {
            this.width = width;
            height = width;
            for (var i = 0; i < 6; i++) _faces[i] = new Color[width * width];
        }

        public void SetPixels(Color[] colors, CubemapFace face) => _faces[(int)face] = (Color[])colors.Clone();
        public Color[] GetPixels(CubemapFace face) => (Color[])_faces[(int)face].Clone();
        public void Apply() { }
    }

    /// <summary>A plain render target: it holds pixels that Blit puts in, nothing is rendered.</summary>
    public class RenderTexture : Texture
    {
        internal Color32[] Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            Pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call builds a fresh texture, and format and readWrite are ignored; Unity hands out
        /// pooled textures, reusing one that was released with a matching description.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => temp.Release();
        /// <summary>
        /// Empty here, so the pixel array stays until the object is collected; in Unity, Release
        /// frees the texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Only a Texture2D of exactly the destination size is copied, pixel for pixel; any other
        /// source leaves dest unchanged, whereas Unity draws any texture scaled to fill dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source is Texture2D tex && tex.width == dest.width && tex.height == dest.height) dest.Pixels = tex.GetPixels32();
        }
    }

    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
        private readonly HashSet<Material> _instances = new HashSet<Material>();

        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material[] sharedMaterials { get => (Material[])_sharedMaterials.Clone(); set => _sharedMaterials = (Material[])value.Clone(); }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set { if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1]; _sharedMaterials[0] = value; }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                var m = sharedMaterial;
                if (m == null || _instances.Contains(m)) return m;
                var copy = new Material(m) { name = m.name + " (Instance)" };
                _instances.Add(copy);
                sharedMaterial = copy;
                return copy;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// Only slot 0 gets a per-renderer copy, made through material; the other slots return the
        /// shared materials themselves, while Unity's materials copies every slot.
        /// </summary>
        public Material[] materials { get => _sharedMaterials.Select((_, i) => { if (i == 0) return material; return _sharedMaterials[i]; }).ToArray(); set => sharedMaterials = value; }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        /// <summary>The world-space box around the mesh.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = BoundsMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var points = mesh.vertices.Select(m.MultiplyPoint).ToArray();
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var min = points.Aggregate(Vector3.Min);
                var max = points.Aggregate(Vector3.Max);
                return new Bounds((min + max) / 2f, max - min);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) _block.Clear(); else _block.CopyFrom(properties); }

        /// <summary>Every active probe whose box holds the renderer's centre, each with full weight.</summary>
        public void GetClosestReflectionProbes(List<ReflectionProbeBlendInfo> result)
        {
            result.Clear();
            var centre = bounds.center;
            foreach (ReflectionProbe probe in FindObjectsOfType(typeof(ReflectionProbe)))
            {
                var box = new Bounds(probe.transform.position + probe.center, probe.size);
                var min = box.min; var max = box.max;
                if (centre.x >= min.x && centre.x <= max.x && centre.y >= min.y && centre.y <= max.y && centre.z >= min.z && centre.z <= max.z)
                    result.Add(new ReflectionProbeBlendInfo { probe = probe, weight = 1f });
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public ReceiveGI receiveGI { get; set; } = ReceiveGI.LightProbes;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh BoundsMesh => sharedMesh;
        public void ResetBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// mesh reads and writes the shared mesh itself here; Unity's mesh getter makes a copy for
        /// this filter on first access.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    /// <summary>A plain camera: it holds its settings, nothing is rendered.</summary>
    public class Camera : Behaviour
    {
        public float aspect { get; set; } = 1f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public static Camera main => GameObject.Live.Where(g => !g.IsAsset && g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public LightmapBakeType lightmapBakeType { get; set; } = LightmapBakeType.Realtime;
    }

    public class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public class ReflectionProbe : Behaviour
    {
        public bool boxProjection { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(10, 10, 10);
        public int resolution { get; set; } = 128;
        public bool hdr { get; set; } = true;
        public Texture bakedTexture { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum ShaderPropertyType { Color = 0, Vector = 1, Float = 2, Range = 3, Texture = 4, Int = 5 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public struct ReflectionProbeBlendInfo
    {
        public ReflectionProbe probe;
        public float weight;
    }
}

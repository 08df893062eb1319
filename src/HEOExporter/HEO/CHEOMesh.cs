/*
 * Data model for mesh export: a texture reference, a material that gathers shader properties by
 * kind, the mesh itself and the renderers that place it. A CHEOMesh joins a vertex buffer with one
 * material per submesh and, when skinned, its bones; a CHEOMeshRenderer adds probe and lightmap
 * data, and its skinned subclass adds a bone list of its own.
 */
using System.Collections.Generic;
using System.Numerics;
using HEOExporter.Common;
using HEOExporter.HEOComponent;

namespace HEOExporter.HEO
{
    public enum EHEOTextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class CHEOTexture
    {
        /// <summary>
        /// A path to the texture asset, not its pixels.
        /// </summary>
        public string AssetPath { get; }
        public EHEOTextureWrapMode WrapMode { get; }

        public CHEOTexture(string assetPath, EHEOTextureWrapMode wrapMode)
        {
            AssetPath = assetPath;
            WrapMode = wrapMode;
        }
    }

    /// <summary>
    /// A material by name and shader name, with its shader properties by type, its textures by
    /// property name and its keywords.
    /// </summary>
    public class CHEOMaterial
    {
        public string Name { get; }
        public string ShaderName { get; }
        /// <summary>
        /// Each dictionary maps a shader property name to its value; nothing stops one name from
        /// appearing in more than one dictionary.
        /// </summary>
        public Dictionary<string, Vector4> ColorProperties { get; } = new Dictionary<string, Vector4>();
        public Dictionary<string, float> FloatProperties { get; } = new Dictionary<string, float>();
        public Dictionary<string, int> IntProperties { get; } = new Dictionary<string, int>();
        public Dictionary<string, Vector4> VectorProperties { get; } = new Dictionary<string, Vector4>();
        public Dictionary<string, Vector2> TexScaleProperties { get; } = new Dictionary<string, Vector2>();
        public Dictionary<string, Vector2> TexOffsetProperties { get; } = new Dictionary<string, Vector2>();
        public Dictionary<string, CHEOTexture> Textures { get; } = new Dictionary<string, CHEOTexture>();
        /// <summary>
        /// Maps a keyword to whether it is on, so a keyword can be kept as explicitly off rather
        /// than left out.
        /// </summary>
        public Dictionary<string, bool> ShaderKeywards { get; } = new Dictionary<string, bool>();

        public CHEOMaterial(string name, string shaderName)
        {
            Name = name;
            ShaderName = shaderName;
        }

        /// <summary>
        /// Every Add method assigns by key, so adding a name a second time replaces the first value
        /// instead of throwing as Dictionary.Add would.
        /// </summary>
        public void AddColorProperty(string name, Vector4 value) => ColorProperties[name] = value;
        public void AddFloatProperty(string name, float value) => FloatProperties[name] = value;
        public void AddIntProperty(string name, int value) => IntProperties[name] = value;
        public void AddVectorProperty(string name, Vector4 value) => VectorProperties[name] = value;
        public void AddTexScaleProperty(string name, Vector2 value) => TexScaleProperties[name] = value;
        public void AddTexOffseProperty(string name, Vector2 value) => TexOffsetProperties[name] = value;
        public void AddTexture(string name, CHEOTexture texture) => Textures[name] = texture;
        public void AddShaderKeyward(string keyward, bool enabled) => ShaderKeywards[keyward] = enabled;
    }

    /// <summary>
    /// A mesh with the materials of its submeshes (an empty slot is null) and, for a skinned mesh,
    /// its bones in the order the bone weights index them.
    /// </summary>
    public class CHEOMesh
    {
        public HELVertexBuffer VertexBuffer { get; }
        public bool UsesLightmap { get; }
        /// <summary>
        /// A vertex's bone index k selects Bones[k], so reordering this array reassigns every
        /// weight.
        /// </summary>
        public HELTransform[] Bones { get; }
        /// <summary>
        /// Entry i is the material of submesh i, whose triangles are VertexBuffer.Indices[i].
        /// </summary>
        public CHEOMaterial[] Materials { get; }
        public string Name { get; }
        /// <summary>
        /// The renderer component kept with the mesh; its m_HEOMeshRenderer or
        /// m_HEOSkinnedMeshRenderer holds a CHEOMesh in turn.
        /// </summary>
        public IHEORendererComponent Renderer { get; }

        public CHEOMesh(HELVertexBuffer vertexBuffer, bool usesLightmap, HELTransform[] bones, CHEOMaterial[] materials, string name,
            IHEORendererComponent renderer)
        {
            VertexBuffer = vertexBuffer;
            UsesLightmap = usesLightmap;
            Bones = bones;
            Materials = materials;
            Name = name;
            Renderer = renderer;
        }
    }

    public class CHEOMeshRenderer
    {
        public CHEOMesh Mesh { get; }
        /// <summary>
        /// Materials given to the renderer, kept apart from Mesh.Materials, so the two arrays can
        /// differ.
        /// </summary>
        public CHEOMaterial[] Materials { get; }
        public int ProbeInstanceID { get; }
        public int LightmapIndex { get; }
        public Vector4 LightmapScaleOffset { get; }

        public CHEOMeshRenderer(CHEOMesh mesh, CHEOMaterial[] materials, int probeInstanceID, int lightmapIndex, Vector4 lightmapScaleOffset)
        {
            Mesh = mesh;
            Materials = materials;
            ProbeInstanceID = probeInstanceID;
            LightmapIndex = lightmapIndex;
            LightmapScaleOffset = lightmapScaleOffset;
        }
    }

    public class CHEOSkinnedMeshRenderer : CHEOMeshRenderer
    {
        /// <summary>
        /// Kept beside Mesh.Bones; the constructor takes both without comparing them.
        /// </summary>
        public HELTransform[] Bones { get; }

        public CHEOSkinnedMeshRenderer(CHEOMesh mesh, CHEOMaterial[] materials, int probeInstanceID, int lightmapIndex,
            Vector4 lightmapScaleOffset, HELTransform[] bones)
            : base(mesh, materials, probeInstanceID, lightmapIndex, lightmapScaleOffset)
        {
            Bones = bones;
        }
    }
}

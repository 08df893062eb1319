/*
 * Exports a CHEOGameObject tree as one binary file plus image files beside it. Export flattens the
 * tree into a pre-order list, initializes every component, and hands the list to a Writer only if
 * no error has been recorded. The Writer's Collect pass builds shared mesh, material, texture and
 * probe tables, copying texture files into tex/ as it goes. The write pass then emits the header,
 * textures, probes, lightmaps, nodes, meshes, materials and bones, in that fixed order, into a
 * memory stream. Nodes point to meshes, meshes to materials and materials to textures by table
 * position, so every table is complete before any record that refers into it is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using HEOExporter.Common;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace HEOExporter
{
    /// <summary>
    /// Writes a node tree as a HEO file in the 390 layout. Textures and lightmaps are written as PNG
    /// files into tex/ beside it, and reflection probe faces into tex_reflection_cube/.
    /// </summary>
    public static class CHEOExporter
    {
        /// <summary>
        /// Both constants are written as plain ints into the header; FileVersion is written a
        /// second time after the lightmap block.
        /// </summary>
        private const int Version = 39;
        private const int FileVersion = 390;

        private class Node
        {
            public CHEOGameObject Object;
            /// <summary>
            /// Position of the parent in the flattened list, or -1 for the root; a parent always
            /// comes before its children.
            /// </summary>
            public int Parent;
            /// <summary>
            /// Position in the Writer's mesh table, set by Collect; stays -1 when the node has no
            /// renderer with a vertex buffer.
            /// </summary>
            public int Mesh = -1;
            /// <summary>
            /// Filled by Collect and read again by WriteNodes for probe and lightmap data, so it
            /// must be set before nodes are written.
            /// </summary>
            public CHEOMeshRenderer Renderer;
            /// <summary>
            /// The first component of type T on the object, or null when there is none; every
            /// optional per-node record relies on that null.
            /// </summary>
            public T Get<T>() => Object.GetHEOComponentList().OfType<T>().FirstOrDefault();
        }

        private class Mesh
        {
            public CHEOMeshRenderer Renderer;
            public IHEORendererComponent Component;
            /// <summary>
            /// One entry per material slot, each an index into the material table, or -1 for an
            /// empty slot.
            /// </summary>
            public int[] Materials;
        }

        private class Material
        {
            public CHEOMaterial Source;
            /// <summary>
            /// The UV scroller of the first node that uses this material and has one; later nodes
            /// do not replace it.
            /// </summary>
            public IHEOUVScrollerComponent Scroller;
        }

        /// <summary>
        /// Initializes every component of every node, then writes the file. Returns false, with the
        /// reasons in errors, when a component fails or the files cannot be written.
        /// </summary>
        public static bool Export(ref List<HELStatus> errors, ref List<HELStatus> warnings, ref List<HELStatus> infos, CHEOGameObject root, string path)
        {
            var nodes = new List<Node>();
            Flatten(root, -1, nodes);
            foreach (var node in nodes)
            {
                foreach (var component in node.Object.GetHEOComponentList())
                {
                    try
                    {
                        component.Initialize();
                    }
                    catch (Exception e)
                    {
                        // Errors are only gathered here, so every node and component is tried and
                        // the caller gets all failures at once.
                        errors.Add(new HELStatus(HELResult.InitializeFailed, node.Object.Name, component.GetType().Name, e.Message));
                    }
                }
            }
            // This also counts entries already in the caller's list, so an errors list that is not
            // empty on entry stops the export.
            if (errors.Count > 0) return false;

            try
            {
                // The texture and probe folders are created next to the target file, so a relative
                // path is made absolute first.
                var folder = Path.GetDirectoryName(Path.GetFullPath(path));
                var writer = new Writer(folder, warnings);
                var bytes = writer.Write(nodes);
                File.WriteAllBytes(path, bytes);
                infos.Add(new HELStatus(HELResult.Exported, root.Name,
                    $"{nodes.Count} nodes, {writer.MeshCount} meshes, {writer.MaterialCount} materials, {writer.TextureCount} textures", path));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                errors.Add(new HELStatus(HELResult.FileWriteFailed, root.Name, path, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Lists the nodes in pre-order, each with its parent's position in the list.
        /// </summary>
        private static void Flatten(CHEOGameObject obj, int parent, List<Node> nodes)
        {
            var index = nodes.Count;
            nodes.Add(new Node { Object = obj, Parent = parent });
            // Recursing before moving to the next sibling gives pre-order, e.g. root A with
            // children B (child C) and D yields A, B, C, D with parents -1, 0, 1, 0.
            foreach (var child in obj.GetChildObjectList()) Flatten(child, index, nodes);
        }

        /// <summary>
        /// Single-use builder: Write must be called once, since Collect appends to the tables and
        /// never clears them.
        /// </summary>
        private class Writer
        {
            private readonly string _folder;
            private readonly List<HELStatus> _warnings;
            private readonly List<Mesh> _meshes = new List<Mesh>();
            private readonly List<Material> _materials = new List<Material>();
            /// <summary>
            /// Order in this list is the texture index written into material records; _textureIndex
            /// maps a source asset path to that index.
            /// </summary>
            private readonly List<(string File, EHEOTextureWrapMode WrapMode)> _textures = new List<(string, EHEOTextureWrapMode)>();
            private readonly Dictionary<string, int> _textureIndex = new Dictionary<string, int>();
            private readonly List<IHEOReflectionProbeComponent> _probes = new List<IHEOReflectionProbeComponent>();
            /// <summary>
            /// Assigned in Write before any of the writing methods run; they all write through it.
            /// </summary>
            private BinaryWriter _w;

            public int MeshCount => _meshes.Count;
            public int MaterialCount => _materials.Count;
            public int TextureCount => _textures.Count;

            public Writer(string folder, List<HELStatus> warnings)
            {
                _folder = folder;
                _warnings = warnings;
            }

            public byte[] Write(List<Node> nodes)
            {
                // The folders must exist before Collect, which copies texture files into tex/
                // while building the tables.
                Directory.CreateDirectory(Path.Combine(_folder, "tex"));
                Directory.CreateDirectory(Path.Combine(_folder, "tex_reflection_cube"));
                Collect(nodes);

                var stream = new MemoryStream();
                _w = new BinaryWriter(stream);
                _w.Write(Encoding.ASCII.GetBytes("HEO\0"));
                _w.Write(Version);
                _w.Write(FileVersion);
                WriteTextures();
                WriteProbes();
                // The root is always first in the list, so the lightmap settings are read from the
                // root node only.
                WriteLightmaps(nodes[0].Get<IHEOLightmapComponent>());
                _w.Write(FileVersion);
                // Eight 32-bit zeros are written unconditionally between the lightmap block and
                // the node table.
                _w.Write(0); _w.Write(0); _w.Write(0); _w.Write(0);
                _w.Write(0); _w.Write(0); _w.Write(0); _w.Write(0);
                WriteNodes(nodes);
                WriteMeshes();
                WriteMaterials();
                WriteBones(nodes);
                return stream.ToArray();
            }

            /// <summary>
            /// Builds the mesh, material, texture and probe tables that the nodes point into.
            /// Materials that hold the same values are written once.
            /// </summary>
            private void Collect(List<Node> nodes)
            {
                var materialKeys = new List<string>();
                foreach (var node in nodes)
                {
                    var probe = node.Get<IHEOReflectionProbeComponent>();
                    if (probe != null) _probes.Add(probe);

                    var component = node.Get<IHEORendererComponent>();
                    // A skinned renderer is preferred over a plain one when the component holds
                    // both.
                    node.Renderer = component == null ? null : component.m_HEOSkinnedMeshRenderer ?? component.m_HEOMeshRenderer;
                    if (node.Renderer?.Mesh?.VertexBuffer == null) continue;

                    var mesh = node.Renderer.Mesh;
                    // Sized to cover both submeshes and material slots, e.g. 3 submeshes with 2
                    // materials gives 3 slots, the third left empty with a warning.
                    var materials = new int[Math.Max(mesh.VertexBuffer.SubMeshCount, mesh.Materials.Length)];
                    for (var i = 0; i < materials.Length; i++)
                    {
                        var source = i < mesh.Materials.Length ? mesh.Materials[i] : null;
                        if (source == null)
                        {
                            _warnings.Add(new HELStatus(HELResult.MaterialSlotEmpty, mesh.Name, i.ToString()));
                            materials[i] = -1;
                            continue;
                        }
                        // Two materials whose key strings match share one table entry, even when
                        // they come from different nodes.
                        var key = MaterialKey(source);
                        // materialKeys and _materials grow together, so a position in one is the
                        // same material's position in the other.
                        materials[i] = materialKeys.IndexOf(key);
                        if (materials[i] < 0)
                        {
                            materialKeys.Add(key);
                            _materials.Add(new Material { Source = source });
                            materials[i] = _materials.Count - 1;
                            // Texture files are copied only the first time a material key is seen;
                            // the null gloss slot of other shaders is skipped.
                            foreach (var slot in TextureSlots(source).Where(slot => slot != null)) AddTexture(source, slot);
                        }
                        _materials[materials[i]].Scroller ??= node.Get<IHEOUVScrollerComponent>();
                    }
                    node.Mesh = _meshes.Count;
                    _meshes.Add(new Mesh { Renderer = node.Renderer, Component = component, Materials = materials });
                }
            }

            private static string MaterialKey(CHEOMaterial m)
            {
                // Entries are sorted by key with ordinal comparison so the key does not depend on
                // dictionary order, e.g. {b=2, a=1} becomes "a=1;b=2".
                string Entries<T>(Dictionary<string, T> d) => string.Join(";", d.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
                return string.Join("|", m.Name, m.ShaderName, Entries(m.ColorProperties), Entries(m.FloatProperties), Entries(m.IntProperties),
                    Entries(m.VectorProperties), Entries(m.TexScaleProperties), Entries(m.TexOffsetProperties),
                    string.Join(";", m.Textures.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value.AssetPath + ":" + p.Value.WrapMode)),
                    Entries(m.ShaderKeywards));
            }

            private void AddTexture(CHEOMaterial material, string slot)
            {
                // A slot with no texture does nothing, and a path already copied is not copied
                // again, so materials sharing an image share one index.
                if (!material.Textures.TryGetValue(slot, out var texture) || _textureIndex.ContainsKey(texture.AssetPath)) return;
                // A missing file is only warned about; TextureIndex later finds no entry for it
                // and writes -1.
                if (string.IsNullOrEmpty(texture.AssetPath) || !File.Exists(texture.AssetPath))
                {
                    _warnings.Add(new HELStatus(HELResult.TextureNotFound, material.Name, slot, texture.AssetPath));
                    return;
                }
                var name = Path.GetFileNameWithoutExtension(texture.AssetPath);
                var file = name + ".png";
                // Picks the first free output name, e.g. a second "rock" becomes rock_1.png and a
                // third rock_2.png; the copy keeps its source bytes whatever the extension.
                for (var n = 1; _textures.Any(t => t.File == file); n++) file = $"{name}_{n}.png";
                File.Copy(texture.AssetPath, Path.Combine(_folder, "tex", file), true);
                _textureIndex[texture.AssetPath] = _textures.Count;
                _textures.Add((file, texture.WrapMode));
            }

            private int TextureIndex(CHEOMaterial material, string slot) =>
                slot != null && material.Textures.TryGetValue(slot, out var t) && _textureIndex.TryGetValue(t.AssetPath ?? "", out var i) ? i : -1;

            private void WriteTextures()
            {
                _w.Write(_textures.Count);
                foreach (var (file, wrapMode) in _textures)
                {
                    Str(file);
                    // Clamp is written as 1 and every other wrap mode as 0, followed by an int
                    // zero.
                    _w.Write(wrapMode == EHEOTextureWrapMode.Clamp ? 1 : 0);
                    _w.Write(0);
                }
            }

            private void WriteProbes()
            {
                _w.Write(_probes.Count);
                for (var i = 0; i < _probes.Count; i++)
                {
                    var probe = _probes[i];
                    // The folder name is the probe's position in the table, and the same name is
                    // written into the file so the faces can be found again.
                    var dir = "probe_" + i;
                    _w.Write(probe.m_UseBoxProjection ? 1 : 0);
                    V3(probe.m_Center);
                    V3(probe.m_Size);
                    _w.Write(probe.m_MipmapCount);
                    _w.Write(probe.m_InstanceID);
                    Str(dir);
                    var faces = probe.GetPNGBinaryList();
                    var faceFolder = Path.Combine(_folder, "tex_reflection_cube", dir);
                    Directory.CreateDirectory(faceFolder);
                    // Faces are numbered in the order GetPNGBinaryList returns them, e.g.
                    // reflection_cube_0.png to reflection_cube_5.png for six faces.
                    for (var f = 0; f < faces.Count; f++) File.WriteAllBytes(Path.Combine(faceFolder, $"reflection_cube_{f}.png"), faces[f]);
                }
            }

            private void WriteLightmaps(IHEOLightmapComponent lightmap)
            {
                // Without a lightmap component the block is still written: count 0, RGBM encoding
                // and no directional flag.
                var count = lightmap?.m_NumOfLightmap ?? 0;
                _w.Write(count);
                for (var i = 0; i < count; i++)
                {
                    var file = $"lightmap_{i}.png";
                    File.WriteAllBytes(Path.Combine(_folder, "tex", file), lightmap.GetPNGBinary(i));
                    Str(file);
                    // Each lightmap's file name is followed by its own index; the count is written
                    // again after the flags.
                    _w.Write(i);
                }
                _w.Write((int)(lightmap?.m_LightMapEncoding ?? LightMapEncodeType.RGBM));
                _w.Write(lightmap?.m_UseDirectionlLight == true ? 1 : 0);
                _w.Write(count);
            }

            private void WriteNodes(List<Node> nodes)
            {
                _w.Write(nodes.Count);
                foreach (var node in nodes)
                {
                    var t = node.Object.Transform;
                    Str(node.Object.Name);
                    V3(t.LocalPosition);
                    // The rotation is written as X, Y, Z, W.
                    _w.Write(t.LocalRotation.X); _w.Write(t.LocalRotation.Y); _w.Write(t.LocalRotation.Z); _w.Write(t.LocalRotation.W);
                    V3(t.LocalScale);
                    _w.Write(node.Parent);
                    _w.Write(node.Mesh);
                    WriteCollider(node.Get<IHEOColliderComponent>());

                    var rotate = node.Get<IHEORotateAnimationComponent>();
                    _w.Write(rotate != null ? 1 : 0);
                    if (rotate != null) V3(rotate.m_RotatePerSec);
                    // An int zero always follows the rotate block.
                    _w.Write(0);

                    var renderer = node.Renderer;
                    // The probe is written by its position in the probe table, found through its
                    // instance ID; FindIndex gives -1 if that probe is not in the exported tree.
                    _w.Write(renderer == null || renderer.ProbeInstanceID == -1 ? -1 : _probes.FindIndex(p => p.m_InstanceID == renderer.ProbeInstanceID));
                    _w.Write(renderer?.LightmapIndex ?? -1);
                    // Without a renderer, scale (1,1) and offset (0,0) are written.
                    V4(renderer?.LightmapScaleOffset ?? new Vector4(1, 1, 0, 0));
                    // The nullable cast makes a missing component write 0 instead of throwing.
                    _w.Write((int?)node.Get<IHEOReflectionProbeDetectTypeComponent>()?.m_ObjectType ?? 0);
                    var shadow = node.Get<IHEOShadowComponent>();
                    _w.Write(shadow?.m_IsShadowCaster == true ? 1 : 0);
                    _w.Write(shadow?.m_IsShadowReceiver == true ? 1 : 0);
                    _w.Write(0);
                    _w.Write(node.Get<IHEOAlphaAnimationComponent>()?.m_Enabled == true ? 1 : 0);
                }
            }

            /// <summary>
            /// One collider record per node, from the first shape that is set: box, sphere, mesh,
            /// then capsule, which goes out as the VRM shape with its axis counted from 1.
            /// </summary>
            private void WriteCollider(IHEOColliderComponent c)
            {
                // Only the first set shape is written, in this order of precedence; a mesh
                // collider counts only when it has a vertex buffer.
                var shape = c == null ? EHEOColliderShape.None
                    : c.m_HEOBoxCollider != null ? EHEOColliderShape.Box
                    : c.m_HEOSphereCollider != null ? EHEOColliderShape.Sphere
                    : c.m_HEOMeshCollider?.VertexBuffer != null ? EHEOColliderShape.Mesh
                    : c.m_HEOCapsuleCollider != null ? EHEOColliderShape.VRM
                    : EHEOColliderShape.None;
                _w.Write((int)shape);
                if (shape == EHEOColliderShape.None) return;

                _w.Write((int)c.m_ColliderType);
                _w.Write((int)c.m_ColliderTarget);
                // Mesh colliders carry no physics fields, so their record is shorter than the
                // others.
                if (shape != EHEOColliderShape.Mesh)
                {
                    _w.Write(c.m_UsePhysics ? 1 : 0);
                    _w.Write(c.m_Fixed ? 1 : 0);
                    _w.Write(c.m_EnableBody ? 1 : 0);
                    _w.Write(c.m_Mass);
                    _w.Write(c.m_Restitution);
                }
                _w.Write(c.m_AllowCrossOver ? 1 : 0);
                _w.Write(c.m_CrossOverRate);
                _w.Write(c.m_ExtrudeSpeed);
                _w.Write((int)c.m_GroundingDetection);
                switch (shape)
                {
                    case EHEOColliderShape.Box:
                        V3(c.m_HEOBoxCollider.Center);
                        V3(c.m_HEOBoxCollider.Size);
                        break;
                    case EHEOColliderShape.Sphere:
                        V3(c.m_HEOSphereCollider.Center);
                        _w.Write(c.m_HEOSphereCollider.Radius);
                        break;
                    case EHEOColliderShape.VRM:
                        V3(c.m_HEOCapsuleCollider.Center);
                        _w.Write(c.m_HEOCapsuleCollider.Radius);
                        _w.Write(c.m_HEOCapsuleCollider.Height);
                        // Written as a float, e.g. Direction 0 goes out as 1.0f and 2 as 3.0f.
                        _w.Write((float)(c.m_HEOCapsuleCollider.Direction + 1));
                        break;
                    case EHEOColliderShape.Mesh:
                        WriteColliderMesh(c.m_HEOMeshCollider.VertexBuffer);
                        break;
                }
            }

            private void WriteColliderMesh(HELVertexBuffer vb)
            {
                var (min, max) = Bounds(vb.Positions);
                // Centre and size come from the vertex bounds, e.g. min (-1,0,0) and max (3,2,0)
                // give centre (1,1,0) and size (4,2,0).
                V3((min + max) / 2);
                V3(max - min);
                _w.Write(0);
                // Normals or tangents are written only when there is exactly one per vertex.
                var normals = vb.Normals.Count == vb.Positions.Count;
                var tangents = vb.Tangents.Count == vb.Positions.Count;
                _w.Write(vb.Positions.Count);
                // Six flag bytes in the same order as mesh records use; only the normal and
                // tangent flags can be set, because only those streams are written.
                _w.Write(new byte[] { (byte)(normals ? 1 : 0), (byte)(tangents ? 1 : 0), 0, 0, 0, 0 });
                for (var i = 0; i < vb.Positions.Count; i++)
                {
                    V3(vb.Positions[i]);
                    if (normals) V3(vb.Normals[i]);
                    // The tangent's W component is dropped.
                    if (tangents) V3(new Vector3(vb.Tangents[i].X, vb.Tangents[i].Y, vb.Tangents[i].Z));
                }
                V3(min);
                V3(max);
                _w.Write(vb.Indices.Count);
                foreach (var indices in vb.Indices)
                {
                    _w.Write(indices.Length);
                    Indices(indices, vb.Positions.Count);
                }
            }

            private void WriteMeshes()
            {
                _w.Write(_meshes.Count);
                foreach (var mesh in _meshes)
                {
                    var vb = mesh.Renderer.Mesh.VertexBuffer;
                    var n = vb.Positions.Count;
                    bool normals = vb.Normals.Count == n, tangents = vb.Tangents.Count == n, uv0 = vb.TexCoords0.Count == n,
                        uv1 = vb.TexCoords1.Count == n, colors = vb.Colors.Count == n, weights = vb.BoneWeights.Count == n;
                    _w.Write(n);
                    _w.Write(new[] { normals, tangents, uv0, uv1, colors, weights }.Select(f => (byte)(f ? 1 : 0)).ToArray());
                    for (var i = 0; i < n; i++)
                    {
                        V3(vb.Positions[i]);
                        if (normals) V3(vb.Normals[i]);
                        if (tangents) V3(new Vector3(vb.Tangents[i].X, vb.Tangents[i].Y, vb.Tangents[i].Z));
                        // V is flipped, e.g. a V of 0.25 is written as 0.75; U is unchanged.
                        if (uv0) { _w.Write(vb.TexCoords0[i].X); _w.Write(1 - vb.TexCoords0[i].Y); }
                        if (uv1) { _w.Write(vb.TexCoords1[i].X); _w.Write(1 - vb.TexCoords1[i].Y); }
                        // The four channels go out as one raw array in R, G, B, A order.
                        if (colors) _w.Write(new[] { vb.Colors[i].R, vb.Colors[i].G, vb.Colors[i].B, vb.Colors[i].A });
                        if (weights)
                        {
                            var w = vb.BoneWeights[i];
                            // Bone indices are narrowed to 16 bits; the four weights follow as
                            // floats.
                            _w.Write((short)w.BoneIndices.X); _w.Write((short)w.BoneIndices.Y); _w.Write((short)w.BoneIndices.Z); _w.Write((short)w.BoneIndices.W);
                            V4(w.Weights);
                        }
                    }
                    var (min, max) = Bounds(vb.Positions);
                    V3(min);
                    V3(max);
                    _w.Write(vb.Indices.Count);
                    for (var s = 0; s < vb.Indices.Count; s++)
                    {
                        // Submeshes beyond the slot array get -1, the same value as an empty slot.
                        _w.Write(s < mesh.Materials.Length ? mesh.Materials[s] : -1);
                        _w.Write(vb.Indices[s].Length);
                        Indices(vb.Indices[s], n);
                    }
                    _w.Write(vb.BlendShapeCount);
                    for (var b = 0; b < vb.BlendShapeCount; b++)
                    {
                        Str(vb.BlendShapeNames[b]);
                        var deltas = new Vector3[n];
                        // Only frame 0 of each blend shape is read, and only its position deltas
                        // are kept; one delta per vertex is written.
                        mesh.Component.GetBlendShapeFrameVertices(b, 0, deltas, new Vector3[n], new Vector3[n]);
                        foreach (var d in deltas) V3(d);
                    }
                }
            }

            /// <summary>
            /// These numbers are the shader IDs written into each material record.
            /// </summary>
            private enum Shader { Standard = 0, MToon = 1, UTS = 2, WaterPlane = 3, Unlit = 5, Fur = 6, Autodesk = 7, UnlitWF = 8 }

            private Shader ShaderOf(CHEOMaterial m)
            {
                switch (m.ShaderName)
                {
                    case "Standard":
                    // This shader is written as Standard but gets its own flag byte in
                    // WriteMaterials.
                    case "UnlitWF/WF_FakeFur_Transparent": return Shader.Standard;
                    case "VRM/MToon": return Shader.MToon;
                    case "UnityChanToonShader/Toon_DoubleShadeWithFeather": return Shader.UTS;
                    case "ALVERIX/WaterPanel": return Shader.WaterPlane;
                    case "ALVERIX/Fur": return Shader.Fur;
                    case "Autodesk Interactive": return Shader.Autodesk;
                    case "UnlitWF/WF_UnToon_Opaque": return Shader.UnlitWF;
                }
                // Prefix rules run only after the exact names fail to match; anything left adds a
                // warning and falls back to Standard.
                if (m.ShaderName.StartsWith("Unlit/") || m.ShaderName.StartsWith("ALVERIX/VketChanDoubleSided")) return Shader.Unlit;
                // Called once in Collect and twice more per material in WriteMaterials, so an
                // unknown shader adds several warnings for the same material.
                _warnings.Add(new HELStatus(HELResult.UnknownShader, m.Name, m.ShaderName));
                return Shader.Standard;
            }

            private IEnumerable<string> TextureSlots(CHEOMaterial m)
            {
                var shader = ShaderOf(m);
                // Six slots in fixed positions: main, normal (noise for Fur), emission, gloss
                // (null except for Standard and Autodesk), sphere and rim.
                return new[] { "_MainTex", shader == Shader.Fur ? "_NoiseTex" : "_BumpMap", "_EmissionMap", GlossMap(shader), "_SphereAdd", "_RimTexture" };
            }

            private static string GlossMap(Shader shader) =>
                shader == Shader.Standard ? "_MetallicGlossMap" : shader == Shader.Autodesk ? "_SpecGlossMap" : null;

            /// <summary>
            /// The blend mode (0 opaque, 1 cutout, 2 fade, 3 transparent): the material's _Mode, or
            /// for the unlit shaders the mode that their name stands for.
            /// </summary>
            private static int BlendMode(CHEOMaterial m)
            {
                // A _Mode float is truncated to int.
                if (m.FloatProperties.TryGetValue("_Mode", out var mode)) return (int)mode;
                // Used only when _Mode is absent, e.g. "Unlit/Transparent Cutout" gives 1,
                // "Unlit/Transparent" gives 3 and "Unlit/Color" gives 0.
                if (m.ShaderName.EndsWith("Cutout") || m.ShaderName.EndsWith("Cutoff")) return 1;
                return m.ShaderName.EndsWith("Transparent") ? 3 : 0;
            }

            private void WriteMaterials()
            {
                _w.Write(_materials.Count);
                foreach (var entry in _materials)
                {
                    var m = entry.Source;
                    var shader = ShaderOf(m);
                    // A float property wins over an int property of the same name; the fallback
                    // applies only when neither exists.
                    float F(string name, float fallback = 0) => m.FloatProperties.TryGetValue(name, out var v) ? v : m.IntProperties.TryGetValue(name, out var i) ? i : fallback;
                    Vector4 C(string name, Vector4 fallback) => m.ColorProperties.TryGetValue(name, out var v) ? v : fallback;
                    Vector2 Scale(string name) => m.TexScaleProperties.TryGetValue(name, out var v) ? v : Vector2.One;
                    Vector2 Offset(string name) => m.TexOffsetProperties.TryGetValue(name, out var v) ? v : Vector2.Zero;
                    var slots = TextureSlots(m).ToArray();

                    Str(m.Name);
                    _w.Write((int)shader);
                    _w.Write(BlendMode(m));
                    _w.Write(F("_Cutoff", 0.5f));
                    // Culling flag: 1 when _CullMode is non-zero or the shader is the double-sided
                    // one.
                    _w.Write((byte)(F("_CullMode") != 0 || m.ShaderName.StartsWith("ALVERIX/VketChanDoubleSided") ? 1 : 0));
                    _w.Write((byte)0);
                    _w.Write((byte)(m.ShaderName == "UnlitWF/WF_FakeFur_Transparent" || m.ShaderName == "Unlit/Color" ? 1 : 0));
                    V4(C(shader == Shader.UTS ? "_BaseColor" : "_Color", Vector4.One));
                    // Falls back to _Emission, and to zero when neither is set.
                    V4(C("_EmissionColor", C("_Emission", Vector4.Zero)));
                    _w.Write(TextureIndex(m, slots[0]));
                    _w.Write(TextureIndex(m, slots[1]));
                    _w.Write(TextureIndex(m, slots[2]));
                    var glossMap = TextureIndex(m, slots[3]);
                    // The record length varies by shader: the gloss index exists only for Standard
                    // and Autodesk, and MToon adds sphere, rim and a -1.
                    if (shader == Shader.Standard || shader == Shader.Autodesk) _w.Write(glossMap);
                    if (shader == Shader.MToon)
                    {
                        _w.Write(TextureIndex(m, slots[4]));
                        _w.Write(TextureIndex(m, slots[5]));
                        _w.Write(-1);
                    }
                    // Scale and offset for the main and normal slots, with defaults (1,1) and
                    // (0,0).
                    V2(Scale(slots[0])); V2(Offset(slots[0]));
                    V2(Scale(slots[1])); V2(Offset(slots[1]));

                    var scroller = entry.Scroller;
                    _w.Write(scroller != null ? 1 : 0);
                    if (scroller != null)
                    {
                        _w.Write(scroller.m_WaitTime);
                        _w.Write(scroller.m_ScrollTime);
                        _w.Write(scroller.m_StepUVList.Count);
                        foreach (var uv in scroller.m_StepUVList) V2(uv);
                    }

                    switch (shader)
                    {
                        case Shader.Standard:
                        case Shader.Autodesk:
                            _w.Write(F("_Metallic"));
                            // With a gloss map present, _GlossMapScale is written instead of
                            // _Glossiness.
                            _w.Write(glossMap != -1 ? F("_GlossMapScale") : F("_Glossiness"));
                            break;
                        case Shader.MToon:
                            _w.Write(F("_ShadeShift")); _w.Write(F("_ShadeToony"));
                            V4(C("_RimColor", Vector4.Zero));
                            _w.Write(F("_RimLightingMix")); _w.Write(F("_RimFresnelPower")); _w.Write(F("_RimLift"));
                            _w.Write((int)F("_OutlineWidthMode"));
                            V4(C("_OutlineColor", Vector4.Zero));
                            _w.Write(F("_OutlineWidth"));
                            var scroll = F("_UvAnimScrollX") != 0 || F("_UvAnimScrollY") != 0;
                            _w.Write(scroll ? 1 : 0);
                            if (scroll)
                            {
                                // Two float zeros and an int zero come before the scroll speeds.
                                _w.Write(0f); _w.Write(0f); _w.Write(0);
                                _w.Write(F("_UvAnimScrollX")); _w.Write(F("_UvAnimScrollY"));
                            }
                            break;
                        case Shader.UTS:
                            V4(C("_1st_ShadeColor", Vector4.Zero)); _w.Write(F("_BaseColor_Step")); _w.Write(F("_BaseShade_Feather"));
                            V4(C("_2nd_ShadeColor", Vector4.Zero)); _w.Write(F("_ShadeColor_Step")); _w.Write(F("_1st2nd_Shades_Feather"));
                            _w.Write(F("_Outline_Width")); V4(C("_Outline_Color", Vector4.Zero));
                            break;
                        case Shader.WaterPlane:
                            V4(C("_AddColor", Vector4.Zero)); V4(C("_SpecuColor", Vector4.Zero));
                            foreach (var name in new[] { "_SpecPower", "_WaveMagX", "_WaveMagY", "_WaveSpeed", "_WaveSize" }) _w.Write(F(name));
                            break;
                        case Shader.Fur:
                            _w.Write(F("_FurLength"));
                            // The layer count is truncated to int.
                            _w.Write((int)F("_NumofLayer"));
                            break;
                    }
                }
            }

            /// <summary>
            /// The bones of the skinned meshes, each by its node's name and position in the node
            /// list. A bone outside the exported tree is reported and left out.
            /// </summary>
            private void WriteBones(List<Node> nodes)
            {
                var bones = new List<(string Name, int Index)>();
                foreach (var mesh in _meshes)
                {
                    if (!(mesh.Renderer is CHEOSkinnedMeshRenderer skinned)) continue;
                    for (var i = 0; i < skinned.Bones.Length; i++)
                    {
                        // Bones are matched to nodes by transform instance ID; a null bone or one
                        // outside the tree gives -1 and a warning.
                        var index = skinned.Bones[i] == null ? -1 : nodes.FindIndex(n => n.Object.Transform.InstanceID == skinned.Bones[i].InstanceID);
                        if (index < 0)
                        {
                            _warnings.Add(new HELStatus(HELResult.BoneNotExported, mesh.Renderer.Mesh.Name, i.ToString()));
                            continue;
                        }
                        // A bone shared by several meshes is listed once, at its first occurrence.
                        if (!bones.Any(b => b.Index == index)) bones.Add((nodes[index].Object.Name, index));
                    }
                }
                _w.Write(bones.Count);
                foreach (var (name, index) in bones)
                {
                    Str(name);
                    _w.Write(index);
                }
            }

            private static (Vector3, Vector3) Bounds(List<Vector3> points) =>
                points.Count == 0 ? (Vector3.Zero, Vector3.Zero) : (points.Aggregate(Vector3.Min), points.Aggregate(Vector3.Max));

            private void Indices(int[] indices, int vertexCount)
            {
                foreach (var i in indices)
                {
                    // 16-bit indices when every index of a mesh with up to 65536 vertices fits,
                    // i.e. at most 65535; larger meshes use 32-bit indices.
                    if (vertexCount <= 65536) _w.Write((ushort)i);
                    else _w.Write(i);
                }
            }

            private void Str(string s)
            {
                // UTF-8 bytes followed by a zero byte; null is written as just the terminator.
                _w.Write(Encoding.UTF8.GetBytes(s ?? ""));
                _w.Write((byte)0);
            }

            /// <summary>
            /// BinaryWriter writes each float as 4 little-endian bytes, in component order.
            /// </summary>
            private void V2(Vector2 v) { _w.Write(v.X); _w.Write(v.Y); }
            private void V3(Vector3 v) { _w.Write(v.X); _w.Write(v.Y); _w.Write(v.Z); }
            private void V4(Vector4 v) { _w.Write(v.X); _w.Write(v.Y); _w.Write(v.Z); _w.Write(v.W); }
        }
    }
}

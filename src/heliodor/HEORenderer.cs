/*
 * Turns a GameObject's Unity renderer into the exporter's renderer objects. Initialize prefers a
 * SkinnedMeshRenderer and otherwise uses a MeshRenderer with a MeshFilter. Either way it converts
 * the shared materials with CreateHEOMaterialList and the shared mesh with CreateVertexBuffer,
 * picks a reflection probe with GetClosestReflectionProbeID, and stores the result in one of the
 * two interface properties. The mesh it used is kept so GetBlendShapeFrameVertices can later read
 * blend-shape deltas from it, which makes Initialize a prerequisite for that call. Unity math
 * types are copied field by field into System.Numerics types throughout.
 */
using System.Collections.Generic;
using System.Numerics;
using HEOExporter.Common;
using HEOExporter.HEO;
using UnityEngine;
using UnityEngine.Rendering;
using HEOExporter.HEOComponent;
using UnityEditor;

namespace heliodor
{
    public class HEORenderer : IHEORendererComponent
    {
        // Interface Member
        public CHEOMeshRenderer m_HEOMeshRenderer { get; set; } = null;
        public CHEOSkinnedMeshRenderer m_HEOSkinnedMeshRenderer { get; set; } = null;

        // Self
        private readonly GameObject m_GameObject = null;
        /// <summary>
        /// Holds the shared mesh of whichever renderer Initialize used; it is null before
        /// Initialize runs or when nothing was converted.
        /// </summary>
        private Mesh m_Mesh = null;
        //----------

        public HEORenderer(GameObject gameObject)
        {
            m_GameObject = gameObject;
        }

        public void Initialize()
        {
            // A SkinnedMeshRenderer takes precedence even when it is disabled: in that case the
            // method returns without looking at any MeshRenderer on the same object.
            if (m_GameObject.GetComponent<SkinnedMeshRenderer>() != null)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = m_GameObject.GetComponent<SkinnedMeshRenderer>();
                if (!skinnedMeshRenderer.enabled) return;

                Transform[] transforms = skinnedMeshRenderer.bones;
                // There is one entry per bone slot. A null bone leaves its slot null, so positions
                // still line up with the bone indices stored in the vertex bone weights.
                HELTransform[] helBoneList = new HELTransform[transforms.Length];
                for (int n = 0; n < transforms.Length; n++)
                {
                    Transform trans = transforms[n];
                    if (trans != null)
                    {
                        // Values are local, relative to each bone's parent, as they stand at the
                        // moment Initialize runs.
                        helBoneList[n] = new HELTransform(new System.Numerics.Vector3(trans.localPosition.x, trans.localPosition.y, trans.localPosition.z),
                            new System.Numerics.Quaternion(trans.localRotation.x, trans.localRotation.y, trans.localRotation.z, trans.localRotation.w),
                            new System.Numerics.Vector3(trans.localScale.x, trans.localScale.y, trans.localScale.z),
                            trans.gameObject.GetInstanceID());
                    }
                }

                Material[] materials = skinnedMeshRenderer.sharedMaterials;
                // The array is sized to the material slots before it is filled, so a null material
                // leaves its slot null and slot n still matches submesh n.
                CHEOMaterial[] heoMaterialList = new CHEOMaterial[materials.Length];
                CreateHEOMaterialList(materials, ref heoMaterialList);

                int reflectionProbeID = GetClosestReflectionProbeID(skinnedMeshRenderer);

                m_Mesh = skinnedMeshRenderer.sharedMesh;
                HELVertexBuffer helVertexBuffer = CreateVertexBuffer(m_Mesh);

                // The flag is true whenever a lightmap is assigned, since lightmapIndex -1 means
                // none.
                CHEOMesh heoMesh = new CHEOMesh(helVertexBuffer, skinnedMeshRenderer.lightmapIndex != -1, helBoneList, heoMaterialList, m_GameObject.name, this);
                CHEOSkinnedMeshRenderer heoSkinnedMeshRenderer = new CHEOSkinnedMeshRenderer(heoMesh, heoMaterialList, reflectionProbeID, skinnedMeshRenderer.lightmapIndex,
                    new System.Numerics.Vector4(skinnedMeshRenderer.lightmapScaleOffset.x, skinnedMeshRenderer.lightmapScaleOffset.y, skinnedMeshRenderer.lightmapScaleOffset.z, skinnedMeshRenderer.lightmapScaleOffset.w), helBoneList);

                m_HEOSkinnedMeshRenderer = heoSkinnedMeshRenderer;
            }
            else
            {
                MeshRenderer meshRenderer = m_GameObject.GetComponent<MeshRenderer>();
                if (meshRenderer == null) return;
                if (!meshRenderer.enabled) return;
                MeshFilter meshFilter = m_GameObject.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    Material[] materials = meshRenderer.sharedMaterials;
                    CHEOMaterial[] heoMaterialList = new CHEOMaterial[materials.Length];
                    CreateHEOMaterialList(materials, ref heoMaterialList);

                    int reflectionProbeID = GetClosestReflectionProbeID(meshRenderer);

                    m_Mesh = meshFilter.sharedMesh;
                    HELVertexBuffer helVertexBuffer = CreateVertexBuffer(m_Mesh);

                    // A mesh without skinning gets an empty bone array rather than null.
                    CHEOMesh heoMesh = new CHEOMesh(helVertexBuffer, meshRenderer.lightmapIndex != -1, new HELTransform[0], heoMaterialList, m_GameObject.name, this);
                    CHEOMeshRenderer heoMeshRenderer = new CHEOMeshRenderer(heoMesh, heoMaterialList, reflectionProbeID, meshRenderer.lightmapIndex,
                                    new System.Numerics.Vector4(meshRenderer.lightmapScaleOffset.x, meshRenderer.lightmapScaleOffset.y, meshRenderer.lightmapScaleOffset.z, meshRenderer.lightmapScaleOffset.w));

                    m_HEOMeshRenderer = heoMeshRenderer;
                }
            }
        }

        /// <summary>
        /// Needs m_Mesh from Initialize. The caller's three arrays set the lengths of the Unity
        /// arrays that the mesh fills, so the caller must size them to the mesh's vertex count.
        /// Results are copied back into the caller's arrays in place.
        /// </summary>
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, System.Numerics.Vector3[] deltaVertices, System.Numerics.Vector3[] deltaNormals, System.Numerics.Vector3[] deltaTangents)
        {
            UnityEngine.Vector3[] _deltaVertices = new UnityEngine.Vector3[deltaVertices.Length];
            UnityEngine.Vector3[] _deltaNormals = new UnityEngine.Vector3[deltaNormals.Length];
            UnityEngine.Vector3[] _deltaTangents = new UnityEngine.Vector3[deltaTangents.Length];

            m_Mesh.GetBlendShapeFrameVertices(shapeIndex, frameIndex, _deltaVertices, _deltaNormals, _deltaTangents);

            for (int n = 0; n < _deltaVertices.Length; n++)
            {
                UnityEngine.Vector3 _vec = _deltaVertices[n];
                deltaVertices[n] = new System.Numerics.Vector3(_vec.x, _vec.y, _vec.z);
            }
            for (int n = 0; n < _deltaNormals.Length; n++)
            {
                UnityEngine.Vector3 _vec = _deltaNormals[n];
                deltaNormals[n] = new System.Numerics.Vector3(_vec.x, _vec.y, _vec.z);
            }
            for (int n = 0; n < _deltaTangents.Length; n++)
            {
                UnityEngine.Vector3 _vec = _deltaTangents[n];
                deltaTangents[n] = new System.Numerics.Vector3(_vec.x, _vec.y, _vec.z);
            }
        }

        // Static functions
        public static HELVertexBuffer CreateVertexBuffer(Mesh mesh)
        {
            // Unityメッシュから頂点バッファを作成
            // 頂点
            List<System.Numerics.Vector3> vertices = new List<System.Numerics.Vector3>();
            List<System.Numerics.Vector3> normals = new List<System.Numerics.Vector3>();
            List<System.Numerics.Vector4> tangents = new List<System.Numerics.Vector4>();
            List<System.Numerics.Vector2> texCoords1ch = new List<System.Numerics.Vector2>();
            List<System.Numerics.Vector2> texCoords2ch = new List<System.Numerics.Vector2>();
            List<HELColor> colors = new List<HELColor>();
            List<HELBoneWeight> boneWeights = new List<HELBoneWeight>();
            // A null mesh yields null, which Initialize passes on unchanged when it builds the
            // mesh object.
            if (mesh == null)
            {
                return null;
            }
            else
            {
                // Unityのメッシュから頂点情報を取得
                if (mesh.vertices != null)
                {
                    // Each attribute list stays empty when the mesh lacks that attribute, so lists
                    // can differ in length. For example, a mesh with positions and normals but no
                    // UVs gives two full lists and two empty UV lists.
                    foreach (UnityEngine.Vector3 v in mesh.vertices)
                    {
                        vertices.Add(new System.Numerics.Vector3(v.x, v.y, v.z));
                    }
                }
                if (mesh.normals != null)
                {
                    foreach (UnityEngine.Vector3 v in mesh.normals)
                    {
                        normals.Add(new System.Numerics.Vector3(v.x, v.y, v.z));
                    }
                }
                if (mesh.tangents != null)
                {
                    foreach (UnityEngine.Vector4 v in mesh.tangents)
                    {
                        tangents.Add(new System.Numerics.Vector4(v.x, v.y, v.z, v.w));
                    }
                }
                if (mesh.uv != null)
                {
                    foreach (UnityEngine.Vector2 v in mesh.uv)
                    {
                        texCoords1ch.Add(new System.Numerics.Vector2(v.x, v.y));
                    }
                }
                if (mesh.uv2 != null)
                {
                    foreach (UnityEngine.Vector2 v in mesh.uv2)
                    {
                        texCoords2ch.Add(new System.Numerics.Vector2(v.x, v.y));
                    }
                }
                if (mesh.colors32 != null)
                {
                    foreach (Color32 color in mesh.colors32)
                    {
                        // Colours are kept as 0–255 bytes from colors32, not as 0–1 floats.
                        colors.Add(new HELColor(color.r, color.g, color.b, color.a));
                    }
                }
                if (mesh.boneWeights != null)
                {
                    foreach (UnityEngine.BoneWeight b in mesh.boneWeights)
                    {
                        // Bone indices are stored as floats beside their weights. A vertex bound
                        // 60/40 to bones 3 and 7 becomes (3,7,0,0) and (0.6,0.4,0,0).
                        System.Numerics.Vector4 bi = new System.Numerics.Vector4(b.boneIndex0, b.boneIndex1, b.boneIndex2, b.boneIndex3);
                        System.Numerics.Vector4 bw = new System.Numerics.Vector4(b.weight0, b.weight1, b.weight2, b.weight3);
                        boneWeights.Add(new HELBoneWeight(bi, bw));
                    }
                }

                // インデックス情報取得
                int submeshCount = 0;
                List<int[]> indices = new List<int[]>();
                // Index arrays are stored per submesh in submesh order; a mesh with no submeshes
                // gives count 0 and an empty list.
                if (mesh.subMeshCount > 0)
                {
                    submeshCount = mesh.subMeshCount;
                    for (int n = 0; n < submeshCount; n++)
                    {
                        indices.Add(mesh.GetIndices(n));
                    }
                }


                // BlendShapes取得
                int blendShapeCount = 0;
                int vertexCount = 0;
                List<string> blendShapeNames = new List<string>();
                // vertexCount is filled only when blend shapes exist and stays 0 otherwise. Names
                // are kept in shape index order, matching the shapeIndex that
                // GetBlendShapeFrameVertices takes.
                if (mesh.blendShapeCount > 0)
                {
                    blendShapeCount = mesh.blendShapeCount;
                    vertexCount = mesh.vertexCount;

                    blendShapeNames = new List<string>();
                    for (int n = 0; n < blendShapeCount; n++)
                    {
                        blendShapeNames.Add(mesh.GetBlendShapeName(n));
                    }
                }


                // 取得した情報から頂点バッファ作成
                HELVertexBuffer helVertexBuffer = new HELVertexBuffer(vertices, normals, tangents,
                    texCoords1ch, texCoords2ch, colors, boneWeights, submeshCount, indices, blendShapeCount, vertexCount, blendShapeNames);

                return helVertexBuffer;
            }
        }

        /// <summary>
        /// Fills the caller's pre-sized array slot by slot, and leaves untouched any slot whose
        /// material is null.
        /// </summary>
        public static void CreateHEOMaterialList(Material[] materialList, ref CHEOMaterial[] heoMaterialList)
        {
            for (int n = 0; n < materialList.Length; n++)
            {
                Material unityMaterial = materialList[n];
                if (unityMaterial == null) continue;
                CHEOMaterial material = new CHEOMaterial(unityMaterial.name, unityMaterial.shader.name);
                // Walks the shader's property list, so each property the shader declares is
                // exported with the material's current value for that name.
                for (int pNum = 0; pNum < unityMaterial.shader.GetPropertyCount(); pNum++)
                {
                    string pName = unityMaterial.shader.GetPropertyName(pNum);
                    ShaderPropertyType pType = unityMaterial.shader.GetPropertyType(pNum);
                    switch (pType)
                    {
                        case ShaderPropertyType.Color:
                            Color unityColor = unityMaterial.GetColor(pName);
                            material.AddColorProperty(pName, new System.Numerics.Vector4(unityColor.r, unityColor.g, unityColor.b, unityColor.a));
                            break;
                        case ShaderPropertyType.Float:
                            material.AddFloatProperty(pName, unityMaterial.GetFloat(pName));
                            break;
                        // Range properties are exported as plain floats, the same as Float.
                        case ShaderPropertyType.Range:
                            material.AddFloatProperty(pName, unityMaterial.GetFloat(pName));
                            break;
                        case ShaderPropertyType.Texture:
                            var unityTexture = unityMaterial.GetTexture(pName);
                            // An empty texture slot adds nothing: no scale, offset or texture
                            // entry.
                            if (unityTexture)
                            {
                                var unityTexScale = unityMaterial.GetTextureScale(pName);
                                material.AddTexScaleProperty(pName, new System.Numerics.Vector2(unityTexScale.x, unityTexScale.y));
                                var unityTexOffse = unityMaterial.GetTextureOffset(pName);
                                material.AddTexOffseProperty(pName, new System.Numerics.Vector2(unityTexOffse.x, unityTexOffse.y));

                                // The texture is referenced by its project asset path. Any wrap
                                // mode other than Clamp, Mirror included, is exported as Repeat.
                                string sTexPath = AssetDatabase.GetAssetPath(unityTexture);
                                EHEOTextureWrapMode wrapMode = unityTexture.wrapMode == TextureWrapMode.Clamp ? EHEOTextureWrapMode.Clamp : EHEOTextureWrapMode.Repeat;
                                material.AddTexture(pName, new CHEOTexture(sTexPath, wrapMode));
                            }
                            break;
                        case ShaderPropertyType.Vector:
                            UnityEngine.Vector4 unityVector = unityMaterial.GetVector(pName);
                            material.AddVectorProperty(pName, new System.Numerics.Vector4(unityVector.x, unityVector.y, unityVector.z, unityVector.w));
                            break;
                        // Int and any other property type are read with GetInt.
                        default:
                            material.AddIntProperty(pName, unityMaterial.GetInt(pName));
                            break;
                    }
                }
                // Set ShaderKyeward
                foreach (string unityShaderKeyward in unityMaterial.shaderKeywords)
                {
                    // Each keyword in the material's keyword list is stored together with its
                    // current enabled state.
                    material.AddShaderKeyward(unityShaderKeyward, unityMaterial.IsKeywordEnabled(unityShaderKeyward));
                }

                heoMaterialList[n] = material;
            }
        }

        /// <summary>
        /// Picks the active, enabled probe with the highest weight, counting negative weights as 0.
        /// Ties go to the later entry because of the &gt;= comparison. For example, with A at 0.3,
        /// B at 0.7 but disabled, and C at 0.3, C is chosen. Returns that probe's instance ID, or
        /// -1 when no active probe is listed.
        /// </summary>
        private static int GetClosestReflectionProbeID(Renderer renderer)
        {
            List<UnityEngine.Rendering.ReflectionProbeBlendInfo> blendInfos = new List<UnityEngine.Rendering.ReflectionProbeBlendInfo>();
            renderer.GetClosestReflectionProbes(blendInfos);
            int retID = -1;
            float probeWeight = 0.0f;
            ReflectionProbe probe = null;
            for (int n = 0; n < blendInfos.Count; n++)
            {
                float weight = Mathf.Max(blendInfos[n].weight, 0.0f);
                if (weight >= probeWeight && blendInfos[n].probe.isActiveAndEnabled)
                {
                    probeWeight = weight;
                    probe = blendInfos[n].probe;
                }
            }
            if (probe != null)
            {
                retID = probe.GetInstanceID();
            }

            return retID;
        }
    }
}

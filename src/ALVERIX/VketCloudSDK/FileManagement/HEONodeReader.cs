/*
 * Builds Unity GameObject hierarchies for previewing a model, either from a binary node stream or
 * from the JSON chunk of a VRM file. The binary path calls Read to create one GameObject per node
 * with colliders, rotation animation and shadow settings. It then calls Setup to parent the
 * objects and attach meshes and materials, and SetupLightMap and SetupProbe apply baked lighting
 * afterwards. The JSON path calls ReadJson to collect nodes, parents, skins and humanoid bones,
 * then SetupJson to parent the objects, attach renderers, bind skinned meshes and build a humanoid
 * Avatar. Both paths share the parallel lists _nodes and _goes, and Dispose destroys the
 * GameObjects and collider meshes they hold.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HEOExporter.HEOComponent;
using heliodor;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using HideFlags = UnityEngine.HideFlags;
using Matrix4x4 = UnityEngine.Matrix4x4;
using ReflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage;
using Vector3 = UnityEngine.Vector3;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Owns the GameObjects it creates. Index i of _nodes describes the GameObject at index i of
    /// _goes, and parent, skin and bone indices all refer to those positions.
    /// </summary>
    [System.Serializable]
    public class HEONodeReader : System.IDisposable
    {
        /// <summary>
        /// Humanoid settings read from the VRM extension. It stays null when the JSON has no
        /// humanoid bone list, and SetAvatar then does nothing.
        /// </summary>
        public class HumanBoneData
        {
            public float ArmStretch;
            public float FeetSpacing;
            public float LegStretch;
            public float LowerArmTwist;
            public float UpperArmTwist;
            public float LowerLegTwist;
            public float UpperLegTwist;
            public bool HasTranslationDoF;
            /// <summary>
            /// Maps a camelCase bone name to the index of its node in _goes; when a name repeats,
            /// the first mapping is kept.
            /// </summary>
            public Dictionary<string, int> BoneName2Index = new();
        }

        /// <summary>
        /// Per-node data filled by Read or ReadJson; both replace the list rather than append to
        /// it.
        /// </summary>
        private List<NodeData> _nodes;

        /// <summary>
        /// GameObjects created while reading, kept in the same order as _nodes so both lists share
        /// an index.
        /// </summary>
        private List<GameObject> _goes;

        private HumanBoneData _humanBoneData;

        /// <summary>
        /// Skin index to the node indices of its joints, in file order. That order becomes
        /// SkinnedMeshRenderer.bones, whose positions the mesh bone weights refer to.
        /// </summary>
        private Dictionary<int, List<int>> _bones;
        /// <summary>
        /// Skin index to the node named as that skin's skeleton root; skins without a skeleton
        /// entry have no key here.
        /// </summary>
        private Dictionary<int, int> _skinRoot;

        /// <summary>
        /// Each comparison against this type decides whether an optional field is present in the
        /// stream, so it must match the data or every later read shifts.
        /// </summary>
        private readonly HEOObjectPreviewType _type;
        private readonly HideFlags _hideFlags;
        /// <summary>
        /// When false, colliders are still read from the stream to keep it aligned, but the created
        /// component is destroyed.
        /// </summary>
        private readonly bool _useCollider;

        public HEONodeReader(HEOObjectPreviewType type, HideFlags hideFlags, bool useCollider = false)
        {
            _type = type;
            _hideFlags = hideFlags;
            _useCollider = useCollider;
        }

        /// <summary>
        /// Parents and poses the GameObjects made by Read, so Read must run first. Nodes with a
        /// mesh get a MeshFilter, materials and probe settings. Root nodes go under rootParent,
        /// which also receives the HEOSelectingObject holding path.
        /// </summary>
        public void Setup(HEOMeshReader meshes, HEOMaterialReader materials, GameObject rootParent, string path)
        {
            var selectingObject = rootParent.AddComponent<HEOSelectingObject>();
            selectingObject.HEOPath = path;

            for (int i = 0; i < _nodes.Count; i++)
            {
                NodeData data = _nodes[i];
                var go = _goes[i];
                go.hideFlags = _hideFlags;

                // Because Read already created every GameObject, a parent index may point ahead of
                // the current node as well as behind it.
                if (data.ParentNodeIndex != -1)
                {
                    var parentGo = _goes[data.ParentNodeIndex];
                    go.transform.SetParent(parentGo.transform);
                }
                else
                {
                    go.transform.SetParent(rootParent.transform);
                }

                // The local pose is set after SetParent, so the stored values end up relative to
                // the new parent whatever SetParent did to the world position.
                go.transform.SetLocalPositionAndRotation(data.LocalPosition, data.LocalRotation);
                go.transform.localScale = data.LocalScale;

                if (data.MeshIndex != -1)
                {
                    var mesh = meshes.GetMesh(data.MeshIndex);

                    var materialList = meshes.GetMaterialList(data.MeshIndex);
                    // Material slots holding -1 are dropped, so the renderer gets only the
                    // resolved materials, in slot order.
                    var materialEnumerator = materialList.Where(index => index != -1);
                    var ml = new List<Material>();
                    foreach (var index in materialEnumerator)
                    {
                        var m = materials.GetMaterial(index);
                        // UV scrolling is attached per material index to this node's GameObject.
                        materials.TryAddUVScroll(index,go);
                        ml.Add(m);
                    }

                    var mf = go.AddComponent<MeshFilter>();
                    mf.sharedMesh = mesh;
                    // Read may already have added a MeshRenderer for shadow settings; it is reused
                    // so those settings survive.
                    var mr = !go.TryGetComponent<MeshRenderer>(out var comp) ? go.AddComponent<MeshRenderer>() : comp;

                    mr.sharedMaterials = ml.ToArray();

                    if (data.AlphaAnimation)
                    {
                        go.AddComponent<AlphaAnimationPreview>();
                    }

                    // A probe type of 1 turns on blending for both light and reflection probes;
                    // any other value, including 0, turns both off.
                    mr.lightProbeUsage = data.ReflectionProbeType == 1
                        ? UnityEngine.Rendering.LightProbeUsage.BlendProbes
                        : UnityEngine.Rendering.LightProbeUsage.Off;
                    mr.reflectionProbeUsage = data.ReflectionProbeType == 1
                        ? UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes
                        : UnityEngine.Rendering.ReflectionProbeUsage.Off;
                }
            }
        }

        /// <summary>
        /// Reads the node count, then each node in order: name, transform, parent and mesh indices,
        /// collider block, rotation animation, lighting data and version-dependent flags. Every
        /// field must be consumed even when unused, because the next node begins right where this
        /// one ends. Each node's GameObject is created here, unparented, with its collider,
        /// animation and optional MeshRenderer.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            _nodes = new List<NodeData>();
            _goes = new List<GameObject>();

            var nodeCount = reader.ReadInt32();
            for (int i = 0; i < nodeCount; i++)
            {
                var go = new GameObject { hideFlags = _hideFlags };
                _goes.Add(go);

                // Stream position at the start of the name, used as the base for the transform
                // offsets below.
                long dataOffset = reader.BaseStream.Position;
                var data = new NodeData
                {
                    Name = StreamHelper.ReadNullTerminatedString(reader),
                    LocalPosition = StreamHelper.ReadVector3(reader),
                    LocalRotation = StreamHelper.ReadQuaternion(reader),
                    LocalScale = StreamHelper.ReadVector3(reader),
                    ParentNodeIndex = reader.ReadInt32(),
                    MeshIndex = reader.ReadInt32(),
                    Collider = new NodeData.NodeCollider(),
                    Animation = new NodeData.NodeAnimation(),
                    LightMap = new NodeData.LightMapData()
                };

                // The offset moves past the name's characters and its terminating byte, landing on
                // the position floats. For a node starting at byte 100 named Cube, position lies
                // at 105, rotation at 117 after three floats, and scale at 133 after three plus
                // four floats.
                dataOffset += data.Name.Length + 1;
                data.LocalPositionDataOffset = dataOffset;
                data.LocalRotationDataOffset = dataOffset + sizeof(float) * 3;
                data.LocalScaleDataOffset = dataOffset + sizeof(float) * 7;

                go.name = data.Name;

                // The shape decides which fields follow; a shape matching none of the branches
                // reads nothing more for the collider.
                var colliderShape = (EHEOColliderShape)reader.ReadInt32();
                data.Collider.ColliderShape = colliderShape;

                if (colliderShape == EHEOColliderShape.Box)
                {
                    var collider = go.AddComponent<BoxCollider>();
                    data.Collider.ColliderType = (EHEOColliderType)reader.ReadInt32();
                    data.Collider.ColliderTarget = (EHEOColliderTarget)reader.ReadInt32();
                    data.Collider.UsePhysic = reader.ReadInt32() == 1;
                    data.Collider.Fixed = reader.ReadInt32() == 1;
                    data.Collider.EnableBody = reader.ReadInt32() == 1;
                    data.Collider.Mass = reader.ReadSingle();
                    data.Collider.Restitution = reader.ReadSingle();
                    // Streams at or above this type carry four extra values after restitution;
                    // they are read and discarded only to keep the stream aligned.
                    if (_type >= HEOObjectPreviewType.COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS)
                    {
                        reader.ReadInt32();
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadInt32();
                    }

                    data.Collider.Center = StreamHelper.ReadVector3(reader);
                    data.Collider.Size = StreamHelper.ReadVector3(reader);
                    collider.center = data.Collider.Center;
                    collider.size = data.Collider.Size;
                }
                else if (colliderShape == EHEOColliderShape.Sphere)
                {
                    var collider = go.AddComponent<SphereCollider>();
                    data.Collider.ColliderType = (EHEOColliderType)reader.ReadInt32();
                    data.Collider.ColliderTarget = (EHEOColliderTarget)reader.ReadInt32();
                    data.Collider.UsePhysic = reader.ReadInt32() == 1;
                    data.Collider.Fixed = reader.ReadInt32() == 1;
                    data.Collider.EnableBody = reader.ReadInt32() == 1;
                    data.Collider.Mass = reader.ReadSingle();
                    data.Collider.Restitution = reader.ReadSingle();
                    if (_type >= HEOObjectPreviewType.COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS)
                    {
                        reader.ReadInt32();
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadInt32();
                    }

                    data.Collider.Center = StreamHelper.ReadVector3(reader);
                    data.Collider.Radius = reader.ReadSingle();
                    collider.center = data.Collider.Center;
                    collider.radius = data.Collider.Radius;
                }
                else if (colliderShape == EHEOColliderShape.Mesh)
                {
                    var collider = go.AddComponent<MeshCollider>();
                    data.Collider.ColliderType = (EHEOColliderType)reader.ReadInt32();
                    data.Collider.ColliderTarget = (EHEOColliderTarget)reader.ReadInt32();

                    if (_type >= HEOObjectPreviewType.COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS)
                    {
                        reader.ReadInt32();
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadInt32();
                    }

                    // The mesh collider block still stores a center and size, which are skipped
                    // before the flag and mesh data.
                    StreamHelper.ReadVector3(reader); // center
                    StreamHelper.ReadVector3(reader); // size

                    data.Collider.MeshFlag = reader.ReadInt32();
                    data.Collider.ColliderMesh = BinaryHelper.ReadMesh(reader);
                    collider.sharedMesh = data.Collider.ColliderMesh;
                }
                else if (colliderShape == EHEOColliderShape.VRMRoot)
                {
                    // VRMの場合はCapsuleColliderを作る
                    data.Collider.ColliderType = (EHEOColliderType)reader.ReadInt32();
                    data.Collider.ColliderTarget = (EHEOColliderTarget)reader.ReadInt32();
                    data.Collider.UsePhysic = reader.ReadInt32() == 1;
                    data.Collider.Fixed = reader.ReadInt32() == 1;
                    data.Collider.EnableBody = reader.ReadInt32() == 1;
                    data.Collider.Mass = reader.ReadSingle();
                    data.Collider.Restitution = reader.ReadSingle();
                    if (_type >= HEOObjectPreviewType.COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS)
                    {
                        reader.ReadInt32();
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadInt32();
                    }

                    data.Collider.Center = StreamHelper.ReadVector3(reader);
                    data.Collider.Radius = reader.ReadSingle();
                    data.Collider.Height = reader.ReadSingle();

                    //1:x 2:y 3:z のfloat値
                    var capsuleDirection = reader.ReadSingle() - 1;
                    data.Collider.CapsuleDirection = (int)capsuleDirection;

                    // The component is added only after every capsule field has been read.
                    var collider = go.AddComponent<CapsuleCollider>();

                    collider.center = data.Collider.Center;
                    collider.radius = data.Collider.Radius;
                    collider.height = data.Collider.Height;
                    collider.direction = data.Collider.CapsuleDirection;
                }
                else if (colliderShape == EHEOColliderShape.VRM)
                {
                    // VRMの場合はCapsuleColliderを作る
                    data.Collider.ColliderType = (EHEOColliderType)reader.ReadInt32();
                    data.Collider.ColliderTarget = (EHEOColliderTarget)reader.ReadInt32();
                    data.Collider.UsePhysic = reader.ReadInt32() == 1;
                    data.Collider.Fixed = reader.ReadInt32() == 1;
                    data.Collider.EnableBody = reader.ReadInt32() == 1;
                    data.Collider.Mass = reader.ReadSingle();
                    data.Collider.Restitution = reader.ReadSingle();
                    if (_type >= HEOObjectPreviewType.COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS)
                    {
                        reader.ReadInt32();
                        reader.ReadSingle();
                        reader.ReadSingle();
                        reader.ReadInt32();
                    }

                    data.Collider.Center = StreamHelper.ReadVector3(reader);
                    data.Collider.Radius = reader.ReadSingle();
                    data.Collider.Height = reader.ReadSingle();

                    //1:x 2:y 3:z のfloat値
                    var capsuleDirection = reader.ReadSingle() - 1;
                    data.Collider.CapsuleDirection = (int)capsuleDirection;

                    var collider = go.AddComponent<CapsuleCollider>();

                    collider.center = data.Collider.Center;
                    collider.radius = data.Collider.Radius;
                    collider.height = data.Collider.Height;
                    collider.direction = data.Collider.CapsuleDirection;
                }

                // Each branch adds at most one collider, so removing the first Collider found
                // removes the one just added; the parsed collider data stays in NodeData.
                if (!_useCollider)
                {
                    if (go.TryGetComponent<Collider>(out var c))
                    {
                        Object.DestroyImmediate(c);
                    }
                }

                var enableAnimation = reader.ReadInt32() == 1;
                if (enableAnimation)
                {
                    var rotatePerSec = StreamHelper.ReadVector3(reader);
                    data.Animation.RotatePerSec = rotatePerSec;
                    var heoAnimation = go.AddComponent<HEOAnimation>();
                    // HEOAnimation takes a System.Numerics vector, so the Unity vector is copied
                    // component by component.
                    heoAnimation.m_RotatePerSec = new System.Numerics.Vector3(rotatePerSec.x, rotatePerSec.y, rotatePerSec.z);
                }

                // An unused integer precedes the lighting fields.
                reader.ReadInt32();
                // This value is stored as the node's reflection probe index, which SetupProbe
                // tests against -1.
                var heliodorIndex = reader.ReadInt32();
                var lightmapIndex = reader.ReadInt32();
                var lightmapScaleOffset = BinaryHelper.ReadVector4(reader);
                var probeUsage = reader.ReadInt32();
                data.ReflectionProbeIndex = heliodorIndex;
                data.LightMap.LightMapIndex = lightmapIndex;
                data.LightMap.LightMapTileScale = lightmapScaleOffset;
                data.ReflectionProbeType = probeUsage;

                // Because && short-circuits, streams below the required type consume no bytes here
                // and the flag reads as false; the same holds for the flags that follow.
                var castShadowInV33 = (_type >= HEOObjectPreviewType.VKET_MODEL_EXPORTER_SHADOW) &&
                                      reader.ReadInt32() == 1;
                var receiveShadow = (_type >= HEOObjectPreviewType.VKET_MODEL_EXPORTER_SHADOW) &&
                                    reader.ReadInt32() == 1;
                var lightProbeInV34 = (_type >= HEOObjectPreviewType.VKET_MODEL_EXPORTER_SHADOW_AND_LIGHTPROBE) &&
                                      reader.ReadInt32() == 1;

                data.AlphaAnimation = (_type >= HEOObjectPreviewType.VKET_MODEL_EXPORTER_ALPHA_ANIM) && reader.ReadInt32() == 1;

                // The light probe flag only decides whether a renderer is created here; probe
                // usage itself is set later in Setup from ReflectionProbeType.
                if (castShadowInV33 || receiveShadow || lightProbeInV34)
                {
                    var meshRenderer = go.AddComponent<MeshRenderer>();
                    meshRenderer.receiveShadows = receiveShadow;
                    meshRenderer.shadowCastingMode = castShadowInV33 ? ShadowCastingMode.On : ShadowCastingMode.Off;
                }

                _nodes.Add(data);
            }
        }

        /// <summary>
        /// Destroys each node's collider mesh and then every GameObject created by reading. The
        /// lists are cleared, so a second call finds nothing to destroy, and a call before any read
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_nodes is not null)
            {
                foreach (var node in _nodes)
                {
                    node.Dispose();
                }

                foreach (var go in _goes)
                {
                    Object.DestroyImmediate(go);
                }

                _goes.Clear();
                _nodes.Clear();
            }
        }

        /// <summary>
        /// Marks each node whose lightmap index is not -1 as static and points its MeshRenderer at
        /// that lightmap with the stored scale and offset; nodes holding -1 are left as they are.
        /// </summary>
        public void SetupLightMap(HEOLightMapReader mapReader)
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                NodeData data = _nodes[i];
                var go = _goes[i];
                if (data.LightMap.LightMapIndex != -1)
                {
                    var mr = go.GetComponent<MeshRenderer>();
                    go.isStatic = true;
                    mr.receiveGI = ReceiveGI.Lightmaps;
                    mr.lightmapIndex = data.LightMap.LightMapIndex;
                    mr.lightmapScaleOffset = data.LightMap.LightMapTileScale;
                }
            }
        }

        /// <summary>
        /// Reparents every reflection probe GameObject under the first node, so at least one node
        /// must exist. Then each node with a reflection probe index and a MeshRenderer is made
        /// static and takes global illumination from light probes; nodes without a renderer are
        /// skipped.
        /// </summary>
        public void SetupProbe(HEOProbeInfoReader probes)
        {
            var parentObj = _goes[0];
            foreach (var go in probes.ReflectionProbes)
            {
                go.transform.SetParent(parentObj.transform);
            }

            for (int i = 0; i < _nodes.Count; i++)
            {
                NodeData data = _nodes[i];
                var go = _goes[i];
                if (data.ReflectionProbeIndex != -1)
                {
                    if (!go.TryGetComponent<MeshRenderer>(out var mr))
                    {
                        continue;
                    }

                    go.isStatic = true;
                    mr.receiveGI = ReceiveGI.LightProbes;
                }
            }
        }

        //jsonからStreamのようなノード情報を読み取る
        public void ReadJson(VRMParserCore core)
        {
            // Reads the glTF nodes array into _nodes and _goes, derives each node's parent from
            // the children lists, then reads skins and humanoid data. When the JSON has no skins
            // array, the method returns before ReadHumanoid, so humanoid data is not read for such
            // a file.
            var json = core.GetJSONChunk();
            var datas = new List<NodeData>();
            var gos = new List<GameObject>();
            var parents = new Dictionary<int, int>();
            _bones = new Dictionary<int, List<int>>();

            // The new lists are assigned before they are filled, so _nodes and _goes are replaced
            // even if parsing stops partway.
            _nodes = datas;
            _goes = gos;
            _skinRoot = new Dictionary<int, int>();

            //nodesを解析する
            var nodeCounter = 0;
            var nodeTokens = json.GetProperty("nodes") as JArray;
            foreach (var nodeToken in nodeTokens)
            {
                var go = new GameObject { hideFlags = _hideFlags };
                var node = nodeToken.ToObject<NodeVRM>();
                gos.Add(go);

                // Every node starts as a root; the parent pass below overwrites this for nodes
                // that another node lists as a child.
                var data = new NodeData
                {
                    Name = node.name,
                    LocalPosition = node.Translation,
                    LocalRotation = node.Rotation,
                    LocalScale = node.Scale,
                    MeshIndex = node.mesh,
                    SkinIndex = node.skin,
                    ParentNodeIndex = -1,
                };

                // 左右非対称なモデルで仰け反ったためZのみ反転
                data.LocalPosition.z *= -1;
                // The rotation is mirrored the same way, as the vertices are: x and y change sign.
                data.LocalRotation.x *= -1;
                data.LocalRotation.y *= -1;

                foreach (var childIndex in node.children)
                {
                    // A child listed under several nodes keeps the first parent met in file order.
                    if (!parents.ContainsKey(childIndex))
                    {
                        parents.Add(childIndex, nodeCounter);
                    }
                }

                nodeCounter++;
                datas.Add(data);
            }

            //親子情報を設定する
            var keys = new List<int>(parents.Keys);
            foreach (var key in keys)
            {
                var parent = parents[key];
                var data = _nodes[key];
                // NodeData is a class, so setting the field on the list element changes the stored
                // node.
                data.ParentNodeIndex = parent;
            }

            //先にSkin情報を見る
            var skins = json.GetProperty("skins");

            if (skins is not JArray skinArray)
                return;

            //ボーン情報を解析する
            var skinCount = 0;
            foreach (var skinToken in skinArray)
            {
                var boneList = new List<int>();
                // Skin keys follow array position, matching the skin index each node refers to.
                _bones.Add(skinCount, boneList);

                var joints = skinToken["joints"] as JArray;
                foreach (var joint in joints)
                {
                    boneList.Add(joint.Value<int>());
                }

                var skeleton = skinToken["skeleton"];
                if (skeleton is not null)
                {
                    var root = skeleton.Value<int>();
                    _skinRoot.Add(skinCount, root);
                }

                skinCount++;


            }

            ReadHumanoid(json);

        }

        /// <summary>
        /// Walks extensions, VRM, humanoid and humanBones; a missing level returns early and leaves
        /// _humanBoneData unset. The settings values are read as they are, and each bone entry maps
        /// a bone name to a node index.
        /// </summary>
        private void ReadHumanoid(JSONChunk json)
        {
            var extensions = json.GetProperty("extensions");

            if (extensions == null) return;

            var VRM = extensions["VRM"];

            if (VRM == null) return;

            var humanoid = VRM["humanoid"];

            if (humanoid == null) return;

            if (humanoid["humanBones"] is not JArray humanBones)
                return;

            _humanBoneData = new HumanBoneData
            {
                ArmStretch = humanoid["armStretch"].Value<float>(),
                FeetSpacing = humanoid["feetSpacing"].Value<float>(),
                LegStretch = humanoid["legStretch"].Value<float>(),
                LowerArmTwist = humanoid["lowerArmTwist"].Value<float>(),
                LowerLegTwist = humanoid["lowerLegTwist"].Value<float>(),
                UpperArmTwist = humanoid["upperArmTwist"].Value<float>(),
                UpperLegTwist = humanoid["upperLegTwist"].Value<float>(),
                HasTranslationDoF = humanoid["hasTranslationDoF"].Value<bool>()
            };

            foreach (var humanBone in humanBones)
            {
                var boneName = humanBone["bone"].Value<string>();
                var node = humanBone["node"].Value<int>();

                if (!_humanBoneData.BoneName2Index.ContainsKey(boneName))
                {
                    _humanBoneData.BoneName2Index.Add(boneName, node);
                }
            }

        }

        //jsonからUnityのGameObjectを生成して組み立てる
        public void SetupJson(GameObject parentObject, HEOMeshReader meshes, HEOMaterialReader materials)
        {
            // Must follow ReadJson. Each node is parented, named and posed in list order, and mesh
            // nodes get a renderer. Only after the whole hierarchy exists are skinned meshes bound
            // and the avatar built, because both read the final transforms.
            for (int i = 0; i < _nodes.Count; i++)
            {
                var data = _nodes[i];
                var go = _goes[i];
                var parentIndex = data.ParentNodeIndex;

                if (parentIndex == -1)
                {
                    go.transform.SetParent(parentObject.transform);
                }
                else
                {
                    var parentGo = _goes[parentIndex];
                    go.transform.SetParent(parentGo.transform);
                }

                go.name = data.Name;
                go.transform.localScale = data.LocalScale;
                go.transform.SetLocalPositionAndRotation(data.LocalPosition,data.LocalRotation);

                if (data.MeshIndex != -1)
                {
                    CreateRenderer(data.MeshIndex, go, meshes, materials);
                }
            }

            SetRenderer(parentObject);

            SetAvatar(parentObject);
        }

        /// <summary>
        /// Adds an Animator to srcGo and gives it a humanoid Avatar built from the humanoid
        /// settings, the bone map and the current pose of every transform under srcGo.
        /// </summary>
        private void SetAvatar(GameObject srcGo)
        {
            //humanoidでないならanimatorを割り当てる必要がない
            if (_humanBoneData is null) return;

            var animator = srcGo.AddComponent<Animator>();

            var humanDescription = new HumanDescription
            {
                armStretch = _humanBoneData.ArmStretch,
                feetSpacing = _humanBoneData.FeetSpacing,
                legStretch = _humanBoneData.LegStretch,
                lowerArmTwist = _humanBoneData.LowerArmTwist,
                lowerLegTwist = _humanBoneData.LowerLegTwist,
                upperArmTwist = _humanBoneData.UpperArmTwist,
                upperLegTwist = _humanBoneData.UpperLegTwist,
                hasTranslationDoF = _humanBoneData.HasTranslationDoF
            };

            var skeleton = new List<SkeletonBone>();
            var humanBones = new List<HumanBone>();

            foreach (var boneMap in _humanBoneData.BoneName2Index)
            {
                var vrmName = boneMap.Key;

                // Only the first character is raised, so a camelCase name such as leftHand matches
                // the enum member LeftHand; names that still fail to parse are skipped.
                var arr = vrmName.ToCharArray();
                arr[0] = char.ToUpper(arr[0]);

                vrmName = new string(arr);

                var transform = _goes[boneMap.Value].transform;

                if (System.Enum.TryParse<HumanBodyBones>(vrmName, out var bone))
                {
                    try
                    {
                        var boneName = bone.ToString();

                        // boneName is the transform's name, which AvatarBuilder matches against
                        // the skeleton entries built below; humanName uses the
                        // HumanBone2String.Map entry when there is one, else the enum name.
                        var hb = new HumanBone
                        {
                            boneName = transform.name,
                            humanName = HumanBone2String.Map.ContainsKey(boneName) ? HumanBone2String.Map[boneName] : boneName,
                            limit = new HumanLimit()
                        };

                        hb.limit.useDefaultValues = true;

                        humanBones.Add(hb);
                    }
                    catch (KeyNotFoundException e)
                    {
                        // Logs the bone name before rethrowing the exception.
                        Debug.LogError($"{vrmName} is not found in HumanBone2String.Map");
                        throw e;
                    }
                }
            }

            //AvatarはTransformのみ必要な設定
            foreach (var t in srcGo.GetComponentsInChildren<Transform>())
            {
                // Every transform under srcGo, including srcGo itself, enters the skeleton with
                // its current local pose, which becomes the avatar's reference pose.
                var sb = new SkeletonBone
                {
                    name = t.name,
                    position = t.transform.localPosition,
                    rotation = t.transform.localRotation,
                    scale = t.transform.localScale,
                };

                skeleton.Add(sb);
            }

            humanDescription.human = humanBones.ToArray();
            humanDescription.skeleton = skeleton.ToArray();

            var avatar = AvatarBuilder.BuildHumanAvatar(srcGo, humanDescription);
            avatar.name = srcGo.name;
            animator.avatar = avatar;
        }

        /// <summary>
        /// Binds each SkinnedMeshRenderer under parentObject to the skin its node names: it sets
        /// the root bone, fills bones in joint order and writes bind poses computed from the
        /// current pose.
        /// </summary>
        private void SetRenderer(GameObject parentObject)
        {
            var renderers = parentObject.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var skinnedMeshRenderer in renderers)
            {
                // Each renderer takes the skin that its own node names.
                var skin = _nodes[_goes.IndexOf(skinnedMeshRenderer.gameObject)].SkinIndex;

                //まずスキンメッシュのルートボーンを設定する
                if (_skinRoot.TryGetValue(skin, out var index))
                {
                    skinnedMeshRenderer.rootBone = _goes[index].transform;
                }
                else
                {
                    // Skins without a skeleton entry use the parent object as root bone.
                    skinnedMeshRenderer.rootBone = parentObject.transform;
                }

                //それぞれのボーンの構成を取得する
                if (!_bones.TryGetValue(skin, out var bones)) continue;

                // Meshes without bone weights get a root bone but no bones or bind poses.
                var boneWeights = skinnedMeshRenderer.sharedMesh.boneWeights;
                if (boneWeights == null || boneWeights.Length == 0) continue;

                var components = new List<Transform>();
                var bindposes = new List<Matrix4x4>();

                //ワールド空間行列をローカルに変換してボーンに適用する
                foreach (var b in bones)
                {
                    var t = _goes[b].transform;
                    // The bind pose maps the renderer's space into the bone's space at the current
                    // pose, so that pose becomes the rest pose. For example, with the renderer at
                    // the origin and an unrotated bone at world (0, 1, 0), the bind pose
                    // translates by (0, -1, 0).
                    var bindPose = t.worldToLocalMatrix * skinnedMeshRenderer.transform.localToWorldMatrix;

                    components.Add(t);
                    bindposes.Add(bindPose);
                }

                //ボーン情報を設定して更新させる
                skinnedMeshRenderer.bones = components.ToArray();
                var sharedMesh = skinnedMeshRenderer.sharedMesh;
                // Bind poses are written to the shared mesh, so every renderer using this mesh
                // sees them.
                sharedMesh.bindposes = bindposes.ToArray();
            }
        }

        /// <summary>
        /// Chooses the renderer from the mesh itself. Any bone weights mean a SkinnedMeshRenderer
        /// with recomputed bounds; otherwise the node gets a MeshFilter and a MeshRenderer. A null
        /// mesh adds nothing.
        /// </summary>
        private void CreateRenderer(int meshIndex, GameObject go, HEOMeshReader meshes, HEOMaterialReader materials)
        {
            var mesh = meshes.GetMesh(meshIndex);

            if (mesh == null) return;

            //マテリアル情報を取得
            Material[] GetMaterials() => meshes.GetMaterialList(meshIndex).Select(x => materials.GetMaterial(x)).ToArray();

            var enableSkinnedMesh = mesh.boneWeights.Length != 0;

            if (enableSkinnedMesh)
            {
                var mr = go.AddComponent<SkinnedMeshRenderer>();
                mr.sharedMesh = mesh;
                mr.ResetBounds();
                mr.sharedMaterials = GetMaterials();
            }
            else
            {
                var mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = mesh;

                var mr = go.AddComponent<MeshRenderer>();

                mr.sharedMaterials = GetMaterials();
            }
        }

        /// <summary>
        /// A null array gives zero; otherwise the first three entries are read as x, y and z.
        /// </summary>
        private static Vector3 JArrayToVector3(JArray jarr)
        {
            if (jarr is null) return Vector3.zero;

            var x = jarr[0].Value<float>();
            var y = jarr[1].Value<float>();
            var z = jarr[2].Value<float>();

            return new Vector3(x, y, z);
        }

        private static Vector3 JArrayToPosition(JArray jarr)
        {
            return JArrayToVector3(jarr);
        }

        private static Vector3 JArrayToScale(JArray jarr)
        {
            // A missing scale falls back to one rather than zero, so the object keeps its size.
            if (jarr is null) return Vector3.one;

            return JArrayToVector3(jarr);
        }

        private static UnityEngine.Vector4 JArrayToVector4(JArray jarr)
        {
            var x = jarr[0].Value<float>();
            var y = jarr[1].Value<float>();
            var z = jarr[2].Value<float>();
            var w = jarr[3].Value<float>();

            return new UnityEngine.Vector4(x, y, z, w);
        }

        private static Quaternion JArrayToQuaternion(JArray jarr)
        {
            // A missing rotation falls back to identity; entries are read in x, y, z, w order.
            if (jarr is null) return Quaternion.identity;

            var x = jarr[0].Value<float>();
            var y = jarr[1].Value<float>();
            var z = jarr[2].Value<float>();
            var w = jarr[3].Value<float>();

            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Returns defaultValue, -1 unless given, when the property is absent.
        /// </summary>
        private static int TryGetJsonInt(JToken token, string propertyName, int defaultValue = -1)
        {
            var value = token[propertyName];
            if (value is null)
            {
                return defaultValue;
            }

            return value.Value<int>();
        }
        
        
        /// <summary>
        /// Per-node record shared by the binary and JSON paths. Fields a path does not read keep
        /// their defaults: SkinIndex stays 0 in the binary path, and Collider stays null in the
        /// JSON path.
        /// </summary>
        private class NodeData
        {
            public string Name;
            
            public class NodeAnimation
            {
                public Vector3 RotatePerSec;
            }


            public Vector3 LocalPosition;

            public Quaternion LocalRotation;

            public Vector3 LocalScale;

            /// <summary>
            /// -1 means the node has no mesh.
            /// </summary>
            public int MeshIndex;

            /// <summary>
            /// -1 marks a root node, parented to the object given to Setup or SetupJson.
            /// </summary>
            public int ParentNodeIndex;

            public NodeCollider Collider;

            public NodeAnimation Animation;

            public int SkinIndex;

            /// <summary>
            /// Stream position of the position floats, found in Read; the rotation and scale
            /// offsets follow it.
            /// </summary>
            public long LocalPositionDataOffset;

            public long LocalRotationDataOffset;

            public long LocalScaleDataOffset;

            public bool AlphaAnimation;

            /// <summary>
            /// Only the collider mesh is destroyed here; the GameObject is destroyed by the
            /// reader's Dispose.
            /// </summary>
            public void Dispose()
            {
                if (Collider is not null)
                {
                    Object.DestroyImmediate(Collider.ColliderMesh);
                }
            }
            
            /// <summary>
            /// 1 turns on light and reflection probe blending in Setup; other values turn both off.
            /// </summary>
            public int ReflectionProbeType;

            /// <summary>
            /// -1 means no probe; Read overwrites this default with the value from the stream.
            /// </summary>
            public int ReflectionProbeIndex = -1;

            //ライトマップ
            public class LightMapData
            {
                /// <summary>
                /// -1 means no lightmap, and SetupLightMap skips the node.
                /// </summary>
                public int LightMapIndex = -1;

                /// <summary>
                /// Scale and offset passed to MeshRenderer.lightmapScaleOffset.
                /// </summary>
                public UnityEngine.Vector4 LightMapTileScale;
            }

            public LightMapData LightMap;

            public class NodeCollider
            {
                public EHEOColliderShape ColliderShape;

                public EHEOColliderType ColliderType;

                public EHEOColliderTarget ColliderTarget;

                public bool UsePhysic;

                public bool Fixed;

                public bool EnableBody;

                public float Mass;

                public float Restitution;

                public UnityEngine.Vector3 Center;

                public UnityEngine.Vector3 Size;

                public float Radius;

                public float Height;

                /// <summary>
                /// Unity capsule axis index: 0 for X, 1 for Y, 2 for Z.
                /// </summary>
                public int CapsuleDirection;

                public int MeshFlag;

                /// <summary>
                /// Created only for mesh colliders and destroyed by NodeData.Dispose.
                /// </summary>
                public Mesh ColliderMesh;
            }
        }
    }
}

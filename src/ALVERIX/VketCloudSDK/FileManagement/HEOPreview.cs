/*
 * Loads a model file into a preview hierarchy under a given GameObject and keeps the readers that
 * built it, so the model can be summarised or its objects destroyed later. ReadHEOFile reads the
 * first four bytes to pick a format. HEO files are parsed section by section by LoadHEO, and glTF
 * binaries go straight to LoadVRMType. HLTF and HRM files are first decoded in memory by
 * HLTFLoader and then handed to the same glTF path. _hideFlags, set by CreateParentObject or the
 * HideFlags property, is passed to the node reader, so it must be set before a load to take
 * effect.
 */
using ALVERIX.VketCloudSDK.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [Serializable]
    public class HEOPreview
    {
        /// <summary>
        /// Readers from the last load. A glTF load sets only the texture, material, mesh and node
        /// readers, so the probe and light-map readers keep whatever an earlier HEO load left.
        /// </summary>
        private HEOTextureListReader _heoTextureListReader;
        private HEOProbeInfoReader _probeInfoReader;
        private HEOLightMapReader _lightMapReader;
        private HEONodeReader _nodeReader;
        private HEOMeshReader _meshReader;
        private HEOMaterialReader _materialReader;
        private GameObject _parentObject;
        private HideFlags _hideFlags;
        /// <summary>
        /// Reaches only the HEO node reader; the glTF path always passes false.
        /// </summary>
        private readonly bool _useCollider;

        /// <summary>
        /// Assigned only by the glTF path; an HEO load leaves it unchanged.
        /// </summary>
        private VRMParserCore _core = null;

        public HideFlags HideFlags
        {
            get => _hideFlags;
            set => _hideFlags = value;
        }

        public VRMParserCore VRMCore
        {
            get => _core;
        }

        public HEOPreview()
        {
            _useCollider = false;
        }

        public HEOPreview(bool useCollider)
        {
            _useCollider = useCollider;
        }

        /// <summary>
        /// Places the new object at the parent's origin with zero rotation and unit scale. The
        /// flags are also stored, so nodes created by a later load get the same flags. This object
        /// is the root that AllowUpdateWhenOffScreen searches.
        /// </summary>
        public GameObject CreateParentObject(Transform parent, string parentName, HideFlags hideFlags = UnityEngine.HideFlags.HideAndDontSave)
        {
            _parentObject = new GameObject(parentName);
            _parentObject.transform.SetParent(parent);
            _parentObject.transform.localPosition = Vector3.zero;
            _parentObject.transform.localEulerAngles = Vector3.zero;
            _parentObject.transform.localScale = Vector3.one;
            _parentObject.hideFlags = hideFlags;
            _hideFlags = hideFlags;

            return _parentObject;
        }

        public bool ReadHEOGUID(GameObject parentObject, string guid)
        {
            // An unknown GUID resolves to an empty path, which the FileStream in ReadHEOFile
            // rejects by throwing.
            var path = AssetDatabase.GUIDToAssetPath(guid);
            return ReadHEOFile(parentObject, path);
        }

        public bool ReadHEOFile(GameObject parentObject, string path)
        {
            // Textures and probe faces are looked up relative to the model file's folder.
            var srcPath = Path.GetDirectoryName(path);
            using (var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read)))
            {
                var headerChar = reader.ReadChars(4);
                var headerString = new string(headerChar);
                var previewType = HEOObjectPreviewType.Unsupport;
                var verRaw = 0;
                if (headerString == "HEO\0")
                {
                    // The integer after the HEO header is cast straight to the enum. Any value
                    // that is not one of the listed HEO cases falls through to the error branch.
                    verRaw = reader.ReadInt32();
                    // Read only to move past it; its value is not used.
                    var version = reader.ReadInt32();
                    previewType = (HEOObjectPreviewType) verRaw;
                }
                else if (headerString == s_vrm)
                {
                    previewType = HEOObjectPreviewType.glTF;
                }
                else if (headerString == s_hltf)
                {
                    previewType = HEOObjectPreviewType.HLTF;
                }
                else if (headerString == s_hrm)
                {
                    previewType = HEOObjectPreviewType.HRM;
                }

                switch (previewType)
                {
                    case HEOObjectPreviewType.HEO_320:
                    case HEOObjectPreviewType.HEO_330:
                    case HEOObjectPreviewType.HEO_340:
                    case HEOObjectPreviewType.HEO_350:
                    case HEOObjectPreviewType.HEO_370:
                    case HEOObjectPreviewType.HEO_390:
                        LoadHEO(reader, srcPath, parentObject, previewType, path);
                        break;
                    case HEOObjectPreviewType.glTF:
                        LoadVRMType(reader, parentObject);
                        break;
                    case HEOObjectPreviewType.HLTF:
                    case HEOObjectPreviewType.HRM:
                        // Only this path reports a load failure as false; the other paths either
                        // return true or throw.
                        if (!LoadHLTFType(reader, parentObject)) return false;
                        break;
                    case HEOObjectPreviewType.Unsupport:
                    default:

                        var context = TranslationDatabase.GetTranslation("HEO_SUPPORT_TYPE");

                        // Builds a format tag from the header, with NUL shown as '_', followed by
                        // verRaw and a literal 0. Header "HEO\0" with verRaw 36 gives "HEO_360".
                        // For any other unknown header verRaw is still 0, so "ABCD" gives
                        // "ABCD00".
                        var message = string.Format(context, string.Format("{0}{1}0", headerString.Replace('\0', '_'),verRaw));

                        Debug.LogError(message);

                        return false;
                }
            }

            // GetComponentsInChildren includes the parent itself, so the root and every descendant
            // are tagged EditorOnly, a tag Unity leaves out of player builds.
            var transforms = parentObject.GetComponentsInChildren<Transform>();
            foreach (var f in transforms)
            {
                f.gameObject.tag = "EditorOnly";
            }

            return true;
        }

        /// <summary>
        /// Returns an empty dictionary when nothing has been loaded. Vertices and triangles are
        /// summed over all meshes, and each triangle takes three indices, so 36 indices give 12
        /// triangles.
        /// </summary>
        public Dictionary<string, string> GetModelProperties()
        {
            var dic = new Dictionary<string, string>();
            if (_meshReader != null)
            {
                var meshCount = _meshReader.Meshes.Count;
                dic.Add("MeshCount", meshCount.ToString());

                var verCount = 0;
                var triCount = 0;
                foreach (var f in _meshReader.Meshes)
                {
                    verCount += f.vertexCount;
                    triCount += f.triangles.Length / 3;
                }

                dic.Add("VertexCount", verCount.ToString());
                dic.Add("TriangleCount", triCount.ToString());
            }

            if (_materialReader != null)
            {
                // The counter advances only for listed materials, so the keys have no gaps:
                // entries A, null, B give Material_0 and Material_1.
                var matCounter = 0;
                foreach (var f in _materialReader.Materials)
                {
                    // A skipped material holds its place as null and is not listed.
                    if (f == null) continue;
                    var name = f.name;
                    var shaderName = f.shader.name;
                    dic.Add($"Material_{matCounter++}", name + "(" + shaderName + ")");
                }
            }

            return dic;
        }

        /// <summary>
        /// Every reader is null-checked, so this can run before any load, or after a glTF load that
        /// never created probe or light-map readers.
        /// </summary>
        public void Dispose()
        {
            _heoTextureListReader?.Dispose();
            _probeInfoReader?.Dispose();
            _lightMapReader?.Dispose();
            _materialReader?.Dispose();
            _nodeReader?.Dispose();
            _meshReader?.Dispose();
            _materialReader?.Dispose();
        }

        public void AllowUpdateWhenOffScreen()
        {
            // Searches the object made by CreateParentObject, not the object passed to a load, so
            // CreateParentObject has to have run first.
            var smrs = _parentObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var f in smrs) f.updateWhenOffscreen = true;
        }

        private bool LoadHLTFType(BinaryReader reader, GameObject parentObject)
        {
            // The loader rebuilds the whole file as a glTF binary in memory; if that fails, no
            // objects are built.
            var hltfLoader = new HLTFLoader(reader);
            if (!hltfLoader.ReadJson()) return false;
            try
            {
                // The rebuilt bytes are read through a new stream, so the glTF path sees them from
                // offset zero, just as it sees a plain file. Exceptions from that load are logged
                // and returned as false here, unlike the plain glTF path in ReadHEOFile.
                using (var memoryStream = new MemoryStream(hltfLoader.GetData()))
                {
                    using (var memoryReader = new BinaryReader(memoryStream))
                    {
                        LoadVRMType(memoryReader, parentObject);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return false;
            }
        }

        private void LoadVRMType(BinaryReader reader, GameObject parentObject)
        {
            // Rewinds because ReadHEOFile has already consumed the four header bytes, and the
            // parser needs the stream from its start.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            var core = new VRMParserCore(reader.BaseStream);
            _core = core;
            // The JSON chunk is deserialized into the typed glTF classes for the texture list; the
            // other readers query the parser directly.
            var glTFRootStruct = JsonConvert.DeserializeObject<VRMChunk>(core.GetJSONChunk().JSONText);

            _heoTextureListReader = new HEOTextureListReader(HEOObjectPreviewType.glTF);
            _heoTextureListReader.ReadVRM(glTFRootStruct, core);
            _materialReader = new HEOMaterialReader(HEOObjectPreviewType.glTF);

            // When the material chunk yields MToon properties, materials are built from them.
            // Otherwise the plain glTF materials are read and then linked to the texture list.
            if (_materialReader.TryReadChunk(core, out var mToonProperties))
            {
                _materialReader.SetMToonMaterial(mToonProperties, _heoTextureListReader);
            }
            else
            {
                _materialReader.ReadVRM(core);
                _materialReader.Setup(_heoTextureListReader);
            }

            _meshReader = new HEOMeshReader(HEOObjectPreviewType.glTF);
            _meshReader.ReadVRM(core);
            // The order matters: textures before materials, and meshes and materials before the
            // node reader builds the hierarchy that uses them.
            _nodeReader = new HEONodeReader(HEOObjectPreviewType.glTF, _hideFlags, false);
            _nodeReader.ReadJson(core);
            _nodeReader.SetupJson(parentObject, _meshReader, _materialReader);
        }

        private void OutputJson(JSONChunk chunk)
        {
            var jsonText = chunk.JSONText;
            var path = Path.Combine("D:\\", "VRM.json");
            var json = JObject.Parse(jsonText);
            File.WriteAllText(path, json.ToString());
        }

        /// <summary>
        /// The calls follow the file layout: textures, probes, light maps, a light-map count, an
        /// extra block from HEO_390 on, nodes, meshes, materials, then an optional bone table.
        /// Moving any read shifts every later one.
        /// </summary>
        private void LoadHEO(BinaryReader reader, string srcPath, GameObject parentObject, HEOObjectPreviewType type, string path)
        {
            _heoTextureListReader = new HEOTextureListReader(type);
            _heoTextureListReader.Read(reader, srcPath);
            _probeInfoReader = new HEOProbeInfoReader(type);
            _probeInfoReader.Read(reader, parentObject, srcPath);
            _lightMapReader = new HEOLightMapReader(type);
            _lightMapReader.Read(reader, srcPath);

            // Read to advance the stream; the count itself is not used here.
            var lightMapCount = reader.ReadInt32();
            // The >= test relies on the numeric order of the HEO enum members.
            if (type >= HEOObjectPreviewType.HEO_390)
            {
                var version = reader.ReadInt32();
                BinaryHelper.ReadVector4Int(reader); //偏移
                BinaryHelper.ReadVector4Int(reader); //回転
            }

            _nodeReader = new HEONodeReader(type, _hideFlags, _useCollider);
            _nodeReader.Read(reader);
            _meshReader = new HEOMeshReader(type);
            _meshReader.Read(reader);
            _materialReader = new HEOMaterialReader(type);
            _materialReader.Read(reader);

            var boneTableReader = new HEOBoneTableReader();
            // Read only from HEO_350 on, and only if bytes remain, so a file that ends right after
            // the materials is still accepted.
            if (type >= HEOObjectPreviewType.HEO_350 && reader.BaseStream.Position < reader.BaseStream.Length)
            {
                boneTableReader.Read(reader);
            }

            // Linking waits until every section is read: materials need the texture list, and
            // nodes need meshes, materials, light maps and probes.
            _materialReader.Setup(_heoTextureListReader);
            _nodeReader.Setup(_meshReader, _materialReader, parentObject, path);
            _nodeReader.SetupLightMap(_lightMapReader);
            _nodeReader.SetupProbe(_probeInfoReader);
        }

        /// <summary>
        /// Compared against the first four characters of a file, so each of these strings is
        /// exactly four characters long.
        /// </summary>
        public static readonly string s_hltf = "HLTF";
        public static readonly string s_vrm = "glTF";
        public static readonly string s_hrm = "HRM.";
    }
}

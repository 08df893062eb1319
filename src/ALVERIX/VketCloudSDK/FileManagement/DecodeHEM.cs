/*
 * Reads a binary animation file into Unity AnimationClips and, for editor preview, plays them on a
 * model through a generated controller. GetAnimationClips checks the header, then for each clip
 * GetClipInfo parses raw keyframes into an HEMFieldInfo, and GetClip turns that into curves. When
 * an Animator is given, humanoid bone keys are first merged into the per-path position and
 * rotation lists, using paths relative to that animator. A DecodeHEM instance snapshots the local
 * transforms under its root when built, CreateAnimator attaches the clips and a chained
 * controller, and Dispose destroys the controller and writes the snapshot back.
 */
using HEOExporter.HEOComponent;
using ALVERIX.VketCloudSDK.VketHEMPreview;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEditor;
using UnityEditor.Animations;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class DecodeHEM : System.IDisposable
    {
        public const string FILE_PATH = "E:\\WorkSpaceSSD\\VketCloudSDK\\Assets\\sample_heo\\HumanoidDefault.hem";
        public const string HEAD_FLAG = "HEM";
        /// <summary>
        /// Appended to by every CreateAnimator call, so calling it twice holds both sets of clips.
        /// </summary>
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();
        public List<AnimationClip> Clips => _clips;
        /// <summary>
        /// Either an Animator found under the object passed to CreateAnimator or one added there;
        /// null until that call.
        /// </summary>
        private Animator _createdAnim;

        public Animator SrcAnimator => _createdAnim;
        private AnimatorController _animCtrl;
        private readonly GameObject _root;
        /// <summary>
        /// Local position, rotation and scale of each transform under the root at construction,
        /// read back by Dispose.
        /// </summary>
        private readonly Dictionary<Transform, TransformValue> _transformValues = new Dictionary<Transform, TransformValue>();

        public DecodeHEM(GameObject go)
        {
            _root = go;
            // Both here and in Dispose, GetComponentsInChildren without includeInactive skips
            // inactive objects and includes the root itself. A transform seen by Dispose but not
            // here has no entry, so the hierarchy and its active state must match between the two
            // calls.
            foreach (var tr in go.GetComponentsInChildren<Transform>())
            {
                _transformValues.Add(tr, new TransformValue()
                {
                    Position = tr.localPosition,
                    Rotation = tr.localRotation,
                    Scale = tr.localScale
                });
            }
        }

        /// <summary>
        /// Reuses the first Animator found under go, or adds one to go's first child, so go must
        /// have at least one child when it has no Animator.
        /// </summary>
        public void CreateAnimator(GameObject go, string filePath)
        {
            _createdAnim = go.GetComponentInChildren<Animator>();
            if (!_createdAnim)
            {
                _createdAnim = go.transform.GetChild(0).gameObject.AddComponent<Animator>();
            }

            // Clips are built against this animator so bone paths, humanoid merging and
            // blend-shape targets resolve relative to it.
            var clips = GetAnimationClips(filePath, _createdAnim);
            _clips.AddRange(clips);
            _animCtrl = new AnimatorController() { name = "Play Controller" };
            _animCtrl.AddLayer("BaseLayer");
            var layer = _animCtrl.layers[0];
            AnimatorState previousState = null;
            // One state per clip in file order, each with a transition to the next, so clips play
            // as a chain; the last state has no outgoing transition.
            foreach (var motion in clips)
            {
                var stateMachine = layer.stateMachine;
                var state = stateMachine.AddState(motion.name);
                state.motion = motion;
                if (previousState != null)
                {
                    previousState.AddTransition(state);
                }
                previousState = state;
            }

            _createdAnim.runtimeAnimatorController = _animCtrl;
        }

        /// <summary>
        /// With anim null, no bone keys are merged, no humanoid conversion runs and blend-shape
        /// curves bind to the root path.
        /// </summary>
        public static List<AnimationClip> GetAnimationClips(string path, Animator anim = null)
        {
            // The using declaration closes the reader and its stream on every return path;
            // BinaryReader reads little-endian values and decodes chars as UTF-8 by default.
            using var sr = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            var clips = new List<AnimationClip>();
            //安全确认
            if (sr.ReadNullTerminatedString() != HEAD_FLAG)
            {
                // A wrong header gives an empty list, not an exception.
                return clips;
            }

            sr.ReadInt32(); //版本信息

            // Clips follow the file's order, which CreateAnimator keeps as state order.
            var clipCount = sr.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                var clipInfo = GetClipInfo(sr);
                var clip = GetClip(clipInfo, anim);
                clips.Add(clip);
            }

            return clips;
        }

        /// <summary>
        /// Record layout: name, bone tracks, blend-shape tracks, then three optional path-keyed
        /// sections for position, rotation and scale. Each track is a count followed by time/value
        /// pairs.
        /// </summary>
        private static HEMFieldInfo GetClipInfo(BinaryReader sr)
        {
            var hemInfo = new HEMFieldInfo()
            {
                Name = sr.ReadNullTerminatedString()
            };
            var boneCount = sr.ReadInt32();
            for (int i = 0; i < boneCount; i++)
            {
                // The bone id is cast from a raw int to HumanBodyBones with no range check.
                var bone = new HumaoidBodyBoneData()
                {
                    BodyBones = (HumanBodyBones)sr.ReadInt32()
                };

                var posCount = sr.ReadInt32();
                for (int j = 0; j < posCount; j++)
                {
                    var time = sr.ReadSingle();
                    var pos = sr.ReadVector3();
                    // Times are dictionary keys, so a repeated time within one track throws
                    // ArgumentException.
                    bone.Positions.Add(time, pos);
                }

                var rotCount = sr.ReadInt32();
                for (int j = 0; j < rotCount; j++)
                {
                    var time = sr.ReadSingle();
                    var q = sr.ReadQuaternion();
                    bone.Rotations.Add(time, q);
                }

                hemInfo.Bones.Add(bone);
            }

            var shapeCount = sr.ReadInt32();
            for (int i = 0; i < shapeCount; i++)
            {
                var data = new BlendShapeListData();
                data.Name = sr.ReadNullTerminatedString();
                var keyCount = sr.ReadInt32();
                for (int j = 0; j < keyCount; j++)
                {
                    var time = sr.ReadSingle();
                    // Stored weights are multiplied by 100, for example 0.25 becomes 25, matching
                    // Unity's 0 to 100 blend-shape weight scale.
                    var value = sr.ReadSingle() * 100.0f;
                    data.BlendShapeValues.Add(time, value);
                }

                hemInfo.ShapeList.Add(data);
            }

            // TryReadInt32 yields 0 when no count can be read, so a file ending after the
            // blend-shape section parses with empty position, rotation and scale lists.
            var pCount = sr.TryReadInt32();
            for (int i = 0; i < pCount; i++)
            {
                var data = new GenericVector3Data();
                // The name is used later as the curve's transform path relative to the animator.
                data.Name = sr.ReadNullTerminatedString();
                var keyCount = sr.ReadInt32();
                for (int j = 0; j < keyCount; j++)
                {
                    var time = sr.ReadSingle();
                    var value = sr.ReadVector3();
                    data.Vector3Data.Add(time, value);
                }

                hemInfo.PositionData.Add(data);
            }

            var rCount = sr.TryReadInt32();
            for (int i = 0; i < rCount; i++)
            {
                var data = new GenericQuaternionData();
                data.Name = sr.ReadNullTerminatedString();
                var keyCount = sr.ReadInt32();
                for (int j = 0; j < keyCount; j++)
                {
                    var time = sr.ReadSingle();
                    var value = sr.ReadQuaternion();
                    data.QuaternionData.Add(time, value);
                }

                hemInfo.RotationData.Add(data);
            }

            var sCount = sr.TryReadInt32();
            for (int i = 0; i < sCount; i++)
            {
                var data = new GenericVector3Data();
                data.Name = sr.ReadNullTerminatedString();
                var keyCount = sr.ReadInt32();
                for (int j = 0; j < keyCount; j++)
                {
                    var time = sr.ReadSingle();
                    var value = sr.ReadVector3();
                    data.Vector3Data.Add(time, value);
                }

                hemInfo.ScaleData.Add(data);
            }

            return hemInfo;
        }

        private static AnimationClip GetClip(HEMFieldInfo info, Animator anim)
        {
            var clip = new AnimationClip() { name = info.Name };
            //先绑骨架
            if (anim != null)
            {
                var boneName2HumanBone = new Dictionary<string, HumanBodyBones>();
                // Adds the humanoid bone keys into info.PositionData and info.RotationData, so
                // SetDefaultPosition and SetDefaultRotate below emit them with the generic tracks.
                SetBindValue(info, anim, ref boneName2HumanBone);
            }

            //绑blend
            SetBlendShape(info, clip, anim);
            //绑定 BodyBone
            SetDefaultPosition(info, clip);

            SetDefaultRotate(info, clip);

            SetDefaultScale(info, clip);

            // Conversion runs only for a humanoid avatar; generic or missing avatars keep the
            // Transform curves as built.
            if (anim != null && anim.avatar != null && anim.avatar.isHuman)
            {
                clip = HumanoidHelper.Convert(anim.gameObject, clip);
            }

            // Blend-shape curves are set again on the clip held after the conversion, so the
            // returned clip carries them whether or not the conversion replaced it.
            SetBlendShape(info, clip, anim);

            return clip;
        }

        private static void SetBindValue(HEMFieldInfo info, Animator anim, ref Dictionary<string, HumanBodyBones> boneName2Humanbone)
        {
            foreach (var bone in info.Bones)
            {
                var bodyType = bone.BodyBones;
                var boneTransform = anim.GetBoneTransform(bodyType);
                // Bones the avatar does not map are skipped and their keys dropped.
                if (boneTransform == null)
                    continue;
                var bonePath = GetRelativePath(anim, boneTransform);
                // Add throws if two bone ids resolve to the same path.
                boneName2Humanbone.Add(bonePath, bodyType);
                var v3 = GetVector3Position(bonePath, info.PositionData);
                foreach (var kvp in bone.Positions)
                {
                    // A generic key already at the same time takes precedence over the bone key.
                    if (!v3.Vector3Data.ContainsKey(kvp.Key))
                    {
                        // The key is offset by the bone's rest position and then rotated by its
                        // rest rotation. With identity rotation, a rest position of (0,1,0) and a
                        // key of (0,0.1,0), the stored value is (0,1.1,0).
                        var vec = boneTransform.localRotation * (kvp.Value + boneTransform.localPosition);
                        v3.Vector3Data.Add(kvp.Key, vec);
                    }
                }

                var q = GetQuaternionData(bonePath, info.RotationData);
                foreach (var t in bone.Rotations)
                {
                    if (!q.QuaternionData.ContainsKey(t.Key))
                    {
                        // The key rotation is composed after the bone's rest rotation, so a key of
                        // identity stores the rest rotation itself.
                        var local = boneTransform.localRotation * t.Value;
                        q.QuaternionData.Add(t.Key, local);
                    }
                }
            }
        }

        /// <summary>
        /// The file names the shape only, so each curve is set on the first skinned mesh under the
        /// animator whose mesh has that shape; with no such mesh or no animator, on the root.
        /// </summary>
        private static void SetBlendShape(HEMFieldInfo info, AnimationClip clip, Animator anim)
        {
            foreach (var shape in info.ShapeList)
            {
                // Unity addresses a SkinnedMeshRenderer blend-shape weight by the property name
                // "blendShape." followed by the shape name.
                string fieldName = BLEND_SHAPE_TYPE + shape.Name;
                var weightCurve = new AnimationCurve();
                foreach (var kvp in shape.BlendShapeValues)
                {
                    weightCurve.AddKey(kvp.Key, kvp.Value);
                }

                // Inactive renderers are searched too, and the first match in hierarchy order
                // wins.
                var renderer = anim == null ? null : System.Array.Find(anim.GetComponentsInChildren<SkinnedMeshRenderer>(true), r => r.sharedMesh != null && r.sharedMesh.GetBlendShapeIndex(shape.Name) >= 0);
                // An empty path binds the curve to the animator's own object, or with no animator
                // to the clip's root.
                clip.SetCurve(renderer == null ? "" : GetRelativePath(anim, renderer.transform), typeof(SkinnedMeshRenderer), fieldName, weightCurve);
            }
        }

        /// <summary>
        /// Unity's serialized property names that curve bindings target; each axis is bound as the
        /// name plus ".x", ".y", ".z" or ".w".
        /// </summary>
        const string BLEND_SHAPE_TYPE = "blendShape.";
        const string POSITION_TYPE = "m_LocalPosition";
        const string ROTATE_TYPE = "m_LocalRotation";
        const string SCALE_TYPE = "m_LocalScale";

        /// <summary>
        /// One curve per axis; AddKey inserts keys in time order, so dictionary enumeration order
        /// does not affect the curve.
        /// </summary>
        private static void SetDefaultPosition(HEMFieldInfo info, AnimationClip clip)
        {
            foreach (var pos in info.PositionData)
            {
                var bonePath = pos.Name;
                var xPos = new AnimationCurve();
                var yPos = new AnimationCurve();
                var zPos = new AnimationCurve();
                foreach (var kv in pos.Vector3Data)
                {
                    xPos.AddKey(kv.Key, kv.Value.x);
                    yPos.AddKey(kv.Key, kv.Value.y);
                    zPos.AddKey(kv.Key, kv.Value.z);
                }

                clip.SetCurve(bonePath, typeof(Transform), POSITION_TYPE + ".x", xPos);
                clip.SetCurve(bonePath, typeof(Transform), POSITION_TYPE + ".y", yPos);
                clip.SetCurve(bonePath, typeof(Transform), POSITION_TYPE + ".z", zPos);
            }
        }

        private static void SetDefaultRotate(HEMFieldInfo info, AnimationClip clip)
        {
            // Quaternion components are keyed as four independent curves, the raw form Unity
            // stores for m_LocalRotation.
            foreach (var rot in info.RotationData)
            {
                var bonePath = rot.Name;
                var xRot = new AnimationCurve();
                var yRot = new AnimationCurve();
                var zRot = new AnimationCurve();
                var wRot = new AnimationCurve();
                foreach (var kv in rot.QuaternionData)
                {
                    xRot.AddKey(kv.Key, kv.Value.x);
                    yRot.AddKey(kv.Key, kv.Value.y);
                    zRot.AddKey(kv.Key, kv.Value.z);
                    wRot.AddKey(kv.Key, kv.Value.w);
                }

                clip.SetCurve(bonePath, typeof(Transform), ROTATE_TYPE + ".x", xRot);
                clip.SetCurve(bonePath, typeof(Transform), ROTATE_TYPE + ".y", yRot);
                clip.SetCurve(bonePath, typeof(Transform), ROTATE_TYPE + ".z", zRot);
                clip.SetCurve(bonePath, typeof(Transform), ROTATE_TYPE + ".w", wRot);
            }
        }

        private static void SetDefaultScale(HEMFieldInfo info, AnimationClip clip)
        {
            // Same per-axis layout as position, written to m_LocalScale.
            foreach (var scale in info.ScaleData)
            {
                var bonePath = scale.Name;
                var xScale = new AnimationCurve();
                var yScale = new AnimationCurve();
                var zScale = new AnimationCurve();
                foreach (var kv in scale.Vector3Data)
                {
                    xScale.AddKey(kv.Key, kv.Value.x);
                    yScale.AddKey(kv.Key, kv.Value.y);
                    zScale.AddKey(kv.Key, kv.Value.z);
                }

                clip.SetCurve(bonePath, typeof(Transform), SCALE_TYPE + ".x", xScale);
                clip.SetCurve(bonePath, typeof(Transform), SCALE_TYPE + ".y", yScale);
                clip.SetCurve(bonePath, typeof(Transform), SCALE_TYPE + ".z", zScale);
            }
        }

        /// <summary>
        /// Builds a slash-separated path by walking parents up to the animator. For an animator on
        /// R with child Hips/Spine, passing Spine gives "Hips/Spine"; passing R's own transform
        /// gives "".
        /// </summary>
        static string GetRelativePath(Animator anim, Transform child)
        {
            Transform checker = child;
            string path = "";
            while (checker != anim.transform)
            {
                if (path == "")
                {
                    path = checker.name;
                }
                else
                {
                    path = checker.name + "/" + path;
                }

                checker = checker.parent;
            }

            return path;
        }

        /// <summary>
        /// Find-or-create; a created entry is appended to the caller's list, which mutates the
        /// HEMFieldInfo passed in.
        /// </summary>
        static GenericVector3Data GetVector3Position(string name, List<GenericVector3Data> v3Datas)
        {
            var v = v3Datas.Find(v => v.Name == name);
            if (v == null)
            {
                v = new GenericVector3Data() { Name = name };
                v3Datas.Add(v);
            }

            return v;
        }

        /// <summary>
        /// Same find-or-create rule as GetVector3Position, for rotation tracks.
        /// </summary>
        static GenericQuaternionData GetQuaternionData(string name, List<GenericQuaternionData> quatDatas)
        {
            var v = quatDatas.Find(q => q.Name == name);
            if (v == null)
            {
                v = new GenericQuaternionData() { Name = name };
                quatDatas.Add(v);
            }

            return v;
        }

        public void Dispose()
        {
            // The controller exists only after CreateAnimator; Unity's object truthiness skips
            // destroyed or unset references.
            if (_animCtrl) Object.DestroyImmediate(_animCtrl);

            //Transform復元
            if (_root)
            {
                // The indexer has no fallback, so any transform added or activated under the root
                // since construction makes this lookup throw.
                foreach (var trans in _root.GetComponentsInChildren<Transform>())
                {
                    var transformValue = _transformValues[trans];
                    trans.localPosition = transformValue.Position;
                    trans.localRotation = transformValue.Rotation;
                    trans.localScale = transformValue.Scale;
                }
            }
        }

        private struct TransformValue
        {
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }
    }

    /// <summary>
    /// Parsed contents of one clip before curve building; the three generic lists are keyed by
    /// transform path.
    /// </summary>
    public class HEMFieldInfo
    {
        public string Name;
        public List<HumaoidBodyBoneData> Bones = new List<HumaoidBodyBoneData>();
        public List<BlendShapeListData> ShapeList = new List<BlendShapeListData>();

        public List<GenericVector3Data> PositionData = new List<GenericVector3Data>();
        public List<GenericQuaternionData> RotationData = new List<GenericQuaternionData>();
        public List<GenericVector3Data> ScaleData = new List<GenericVector3Data>();
    }

    /// <summary>
    /// Keys for one humanoid bone: time mapped to local position or rotation.
    /// </summary>
    public class HumaoidBodyBoneData
    {
        public HumanBodyBones BodyBones;
        public Dictionary<float, Vector3> Positions = new Dictionary<float, Vector3>();
        public Dictionary<float, Quaternion> Rotations = new Dictionary<float, Quaternion>();
    }

    public class BlendShapeListData
    {
        public string Name;
        /// <summary>
        /// Time mapped to weight, already scaled by 100 in GetClipInfo.
        /// </summary>
        public Dictionary<float, float> BlendShapeValues = new Dictionary<float, float>();
    }

    public class GenericVector3Data
    {
        public string Name;
        public Dictionary<float, Vector3> Vector3Data = new Dictionary<float, Vector3>();
    }

    public class GenericQuaternionData
    {
        public string Name;
        public Dictionary<float, Quaternion> QuaternionData = new Dictionary<float, Quaternion>();
    }

    /// <summary>
    /// The FileStream overloads read with BitConverter in host byte order, while the BinaryReader
    /// overloads use BinaryReader's little-endian reads.
    /// </summary>
    public static class StreamHelper
    {
        public static float ReadSingle(this FileStream fs)
        {
            byte[] temp = new byte[4];
            fs.Read(temp, 0, temp.Length);
            return System.BitConverter.ToSingle(temp, 0);
        }

        public static int ReadInt32(this FileStream fs)
        {
            byte[] temp = new byte[4];
            fs.Read(temp, 0, temp.Length);
            return System.BitConverter.ToInt32(temp, 0);
        }

        public static Vector3 ReadVector3(this FileStream fs)
        {
            var x = ReadSingle(fs);
            var y = ReadSingle(fs);
            var z = ReadSingle(fs);
            return new Vector3(x, y, z);
        }

        public static Vector3 ReadVector3(this BinaryReader reader)
        {
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();
            var z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        public static Quaternion ReadQuaternion(this BinaryReader reader)
        {
            var x = reader.ReadSingle();
            var y = reader.ReadSingle();
            var z = reader.ReadSingle();
            var w = reader.ReadSingle();
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// The number of bytes consumed per char depends on the reader's encoding; reading stops at
        /// the first NUL char, which is not included.
        /// </summary>
        public static string ReadNullTerminatedString(this BinaryReader reader)
        {
            var sb = new StringBuilder();
            char c;
            // ReadChar throws at end of stream, so a missing terminator ends in an exception
            // rather than a partial string.
            while ((c = reader.ReadChar()) != 0)
            {
                sb.Append(c);
            }

            return sb.ToString();
        }

        public static int TryReadInt32(this BinaryReader reader)
        {
            // Any exception, including end of stream, is reported as a count of 0.
            try { return reader.ReadInt32(); }
            catch (System.Exception) { return 0; }
        }
    }
}

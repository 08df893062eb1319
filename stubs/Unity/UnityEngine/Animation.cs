// Stand-in for Unity's API (clips, curves, legacy animation, animator and avatars), written from
// the project's call sites. Humanoid posing is the engine's: HumanPoseHandler keeps the pose it is
// handed, HumanTrait knows the bones but no muscles, and Animator.Update moves no bones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;

namespace UnityEngine
{
    public enum WeightedMode { None = 0, In = 1, Out = 2, Both = 3 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent, inWeight, outWeight;
        public WeightedMode weightedMode;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            inWeight = outWeight = 1f / 3f;
            weightedMode = WeightedMode.None;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> _keys = new List<Keyframe>();
        private List<(AnimationUtility.TangentMode Left, AnimationUtility.TangentMode Right)> _modes = new List<(AnimationUtility.TangentMode, AnimationUtility.TangentMode)>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>A copy of the keys, in time order.</summary>
        public Keyframe[] keys
        {
            get => _keys.ToArray();
            set
            {
                _keys = value.OrderBy(k => k.time).ToList();
                _modes = _keys.Select(_ => (AnimationUtility.TangentMode.Free, AnimationUtility.TangentMode.Free)).ToList();
            }
        }

        public int length => _keys.Count;

        /// <summary>Adds a key with smooth tangents; -1 when a key already stands at that time.</summary>
        public int AddKey(float time, float value)
        {
            var index = AddKey(new Keyframe(time, value));
            if (index < 0) return index;
            var k = _keys[index];
            if (index > 0 && index < _keys.Count - 1)
            {
                var prev = _keys[index - 1];
                var next = _keys[index + 1];
                k.inTangent = k.outTangent = (next.value - prev.value) / (next.time - prev.time);
            }
            _keys[index] = k;
            return index;
        }

        public int AddKey(Keyframe key)
        {
            if (_keys.Any(k => k.time == key.time)) return -1;
            var index = _keys.FindIndex(k => k.time > key.time);
            if (index < 0) index = _keys.Count;
            _keys.Insert(index, key);
            _modes.Insert(index, (AnimationUtility.TangentMode.Free, AnimationUtility.TangentMode.Free));
            UpdateLinearTangents();
            return index;
        }

        internal void SetTangentMode(int index, bool left, AnimationUtility.TangentMode mode)
        {
            var m = _modes[index];
            _modes[index] = left ? (mode, m.Right) : (m.Left, mode);
            UpdateLinearTangents();
        }

        private void UpdateLinearTangents()
        {
            for (var i = 0; i < _keys.Count; i++)
            {
                var k = _keys[i];
                if (_modes[i].Left == AnimationUtility.TangentMode.Linear && i > 0)
                    k.inTangent = (k.value - _keys[i - 1].value) / (k.time - _keys[i - 1].time);
                if (_modes[i].Right == AnimationUtility.TangentMode.Linear && i < _keys.Count - 1)
                    k.outTangent = (_keys[i + 1].value - k.value) / (_keys[i + 1].time - k.time);
                _keys[i] = k;
            }
        }

        /// <summary>Hermite interpolation between the keys around time; held flat outside them.</summary>
        public float Evaluate(float time)
        {
            if (_keys.Count == 0) return 0;
            if (time <= _keys[0].time) return _keys[0].value;
            if (time >= _keys[^1].time) return _keys[^1].value;
            var i = _keys.FindIndex(k => k.time > time) - 1;
            Keyframe a = _keys[i], b = _keys[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            // Weights and weightedMode are never read here, so every segment is a plain cubic
            // Hermite from the two tangents, unlike Unity, which bends a segment by the inWeight
            // and outWeight of a weighted key.
            var dt = b.time - a.time;
            var s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

        internal AnimationCurve Copy() => new AnimationCurve { _keys = _keys.ToList(), _modes = _modes.ToList() };
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        internal List<(EditorCurveBinding Binding, AnimationCurve Curve)> Curves = new List<(EditorCurveBinding, AnimationCurve)>();

        public bool legacy { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }

        /// <summary>The time of the last key over all curves.</summary>
        public float length => Curves.Where(c => c.Curve.length > 0).Select(c => c.Curve.keys[^1].time).DefaultIfEmpty(0f).Max();

        /// <summary>Sets a float curve; the engine stores Transform properties under their serialized names.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (type == typeof(Transform) && propertyName.StartsWith("local"))
                propertyName = "m_L" + propertyName.Substring(1);
            SetBinding(EditorCurveBinding.FloatCurve(relativePath, type, propertyName), curve);
        }

        internal void SetBinding(EditorCurveBinding binding, AnimationCurve curve)
        {
            var index = Curves.FindIndex(c => c.Binding.Equals(binding));
            if (curve == null)
            {
                if (index >= 0) Curves.RemoveAt(index);
                return;
            }
            if (index >= 0) Curves[index] = (binding, curve.Copy());
            else Curves.Add((binding, curve.Copy()));
        }

        internal void CopyFrom(AnimationClip source)
        {
            legacy = source.legacy;
            frameRate = source.frameRate;
            wrapMode = source.wrapMode;
            Curves = source.Curves.Select(c => (c.Binding, c.Curve.Copy())).ToList();
        }

        internal override Object CloneObject()
        {
            var copy = (AnimationClip)base.CloneObject();
            copy.CopyFrom(this);
            return copy;
        }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
    }

    /// <summary>The legacy animation component: a default clip and a list of named states.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        internal List<AnimationState> States = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState { clip = clip, name = newName });
        }

        public void RemoveClip(AnimationClip clip) => States.RemoveAll(s => s.clip == clip);
        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);
        public IEnumerator GetEnumerator() => States.ToList().GetEnumerator();

        internal override Object CloneObject()
        {
            var copy = (Animation)base.CloneObject();
            copy.States = States.Select(s => new AnimationState { clip = s.clip, name = s.name }).ToList();
            return copy;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips => new AnimationClip[0];
        internal virtual bool IKPass => false;
    }

    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<object, float> _ikWeights = new Dictionary<object, float>();
        private int _stateHash;

        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Fixed at 1 in this stub, unlike Unity, which gives a humanoid avatar's own scale and 1
        /// only for a generic rig.
        /// </summary>
        public float humanScale => 1f;

        /// <summary>The transform named by the avatar's human description for this bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.isHuman || humanBoneId < 0 || humanBoneId >= HumanBodyBones.LastBone) return null;
            var humanName = HumanTrait.BoneName[(int)humanBoneId];
            var boneName = avatar.humanDescription.human?.Where(h => h.humanName == humanName).Select(h => h.boneName).FirstOrDefault();
            if (boneName == null) return null;
            return gameObject.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == boneName);
        }

        /// <summary>
        /// The layer index is ignored and the hash is whatever Play last stored, unlike Unity,
        /// which keeps a current state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { fullPathHash = _stateHash };
        /// <summary>
        /// Only the hash is kept and layer and normalizedTime are dropped, unlike Unity, which
        /// starts the state on that layer at that normalized time.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) => _stateHash = stateNameHash;

        /// <summary>Runs the IK pass of the scripts beside it; the pose itself is left as it is.</summary>
        public void Update(float deltaTime)
        {
            if (runtimeAnimatorController == null || !runtimeAnimatorController.IKPass) return;
            foreach (var script in GetComponents<MonoBehaviour>()) script.Invoke("OnAnimatorIK");
        }

        /// <summary>
        /// These weights are stored but nothing reads them, so no limb moves, unlike Unity, which
        /// pulls each goal toward its IK target by these weights during the IK pass.
        /// </summary>
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => _ikWeights[(goal, "position")] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => _ikWeights[(goal, "rotation")] = value;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => _ikWeights[hint] = value;
    }

    public class Avatar : Object
    {
        public bool isHuman { get; internal set; }
        public HumanDescription humanDescription { get; internal set; }
    }

    public static class AvatarBuilder
    {
        /// <summary>
        /// Nothing in the description is checked and the avatar is always human, unlike Unity,
        /// which validates the bone mapping and reports a failed build through the avatar's
        /// isValid.
        /// </summary>
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) =>
            new Avatar { isHuman = true, humanDescription = humanDescription, name = go.name };
    }

    public struct HumanLimit
    {
        public bool useDefaultValues;
    }

    public struct HumanBone
    {
        public string boneName;
        public string humanName;
        public HumanLimit limit;
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist, lowerArmTwist, upperLegTwist, lowerLegTwist, armStretch, legStretch, feetSpacing;
        public bool hasTranslationDoF;
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    public struct HumanPose
    {
        public Vector3 bodyPosition;
        public Quaternion bodyRotation;
        public float[] muscles;
    }

    /// <summary>Keeps the pose it is handed; solving a pose from the bones is the engine's work.</summary>
    public class HumanPoseHandler : IDisposable
    {
        private HumanPose _pose = new HumanPose { bodyRotation = Quaternion.identity, muscles = new float[HumanTrait.MuscleCount] };

        public HumanPoseHandler(Avatar avatar, Transform root) { }
        public void GetHumanPose(ref HumanPose humanPose) => humanPose = _pose;
        public void SetHumanPose(ref HumanPose humanPose) => _pose = humanPose;
        public void Dispose() { }
    }

    /// <summary>The human bones in HumanBodyBones order, finger names spelt with spaces; no muscles.</summary>
    public static class HumanTrait
    {
        public static int BoneCount => (int)HumanBodyBones.LastBone;

        public static string[] BoneName => Enumerable.Range(0, BoneCount).Select(i =>
        {
            var name = ((HumanBodyBones)i).ToString();
            if (i < (int)HumanBodyBones.LeftThumbProximal || i > (int)HumanBodyBones.RightLittleDistal) return name;
            return string.Concat(name.Select((c, j) => j > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
        }).ToArray();

        public static int MuscleCount => 0;
        public static string[] MuscleName => new string[0];
        public static int MuscleFromBone(int i, int dofIndex) => -1;
    }
}

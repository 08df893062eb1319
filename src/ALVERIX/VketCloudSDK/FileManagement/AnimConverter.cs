/*
 * Converts a humanoid AnimationClip made of muscle and root curves into a legacy clip of per-bone
 * Transform curves by replaying it on a real avatar. Muscle and root curves are first gathered
 * into one time-keyed record per bone group, and these records are merged into a single timeline.
 * At each time on that timeline the muscles are pushed through a HumanPoseHandler, and the local
 * Euler angles of each bone are sampled, along with a root position and rotation for the hips. The
 * samples are regrouped by transform path, written as localEuler or localPosition curves, saved as
 * an .anim asset, and then unwrapped so that neighbouring keys differ by less than 300 degrees.
 * Init must run before Convert, because Convert relies on the Animator, pose handler, pose and
 * output clip that Init creates from the assigned humanoid object and source clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HEOExporter;
using UnityEditor;
using UnityEngine;
using Newtonsoft.Json;
using UnityEditor.Animations;
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Local

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Holds the inputs set through the write-only properties and all working state for one
    /// conversion. Convert adds to _motionPerFrame, _allMotions and AllFramePoseStructure without
    /// clearing them. A second run on the same instance therefore meets times that are already
    /// present, and AllFramePoseStructure.Add throws on them.
    /// </summary>
    public class AnimConverter
    {
        /// <summary>
        /// Static lookup tables that tie each humanoid muscle curve to its index in
        /// HumanPose.muscles and to the component of Motion.KeyFrameMotion that carries it while
        /// keys are merged.
        /// </summary>
        public static class KeyFrame
        {
            /// <summary>
            /// Names which of the x, y and z fields of a KeyFrameMotion holds a muscle's value.
            /// Because every muscle in a bone group shares one record per time, the muscles of a
            /// group are spread over different members here.
            /// </summary>
            public enum XYZKeyFrame{XPose,YPose,ZPose};

            /// <summary>
            /// Keyed by the muscle curve's property name in the source clip. Item1 is the muscle
            /// index, Item2 the size of the group that index belongs to, and Item3 the component
            /// its value is stored in. For example, "Spine Front-Back" is (0,3,XPose): muscle 0
            /// opens a three-muscle group 0..2 that Convert treats as one Spine record, with this
            /// muscle in x, index 1 in y and index 2 in z. GetMuscleNum reads Item2 only for
            /// group-start indices. Convert indexes this dictionary directly with any muscle
            /// binding that passes its filter, so such a name must be a key here or a
            /// KeyNotFoundException is thrown.
            /// </summary>
            public static Dictionary<string, (int, int, XYZKeyFrame)> BoneMapping = new Dictionary<string, (int, int,XYZKeyFrame)>{
                //Params
                { "Spine Front-Back",(0,3,XYZKeyFrame.XPose)},
                { "Spine Left-Right",(1,3,XYZKeyFrame.YPose)},
                { "Spine Twist Left-Right",(2,3,XYZKeyFrame.ZPose)},
                { "Chest Front-Back",(3,3,XYZKeyFrame.XPose)},
                { "Chest Left-Right",(4,3,XYZKeyFrame.YPose)},
                { "Chest Twist Left-Right",(5,3,XYZKeyFrame.ZPose)},
                { "UpperChest Front-Back",(6,3,XYZKeyFrame.XPose)},
                { "UpperChest Left-Right",(7,3,XYZKeyFrame.YPose)},
                { "UpperChest Twist Left-Right",(8,3,XYZKeyFrame.ZPose)},
                { "Neck Nod Down-Up",(9,3,XYZKeyFrame.ZPose)},
                { "Neck Tilt Left-Right",(10,3,XYZKeyFrame.YPose)},
                { "Neck Turn Left-Right",(11,3,XYZKeyFrame.XPose)},
                { "Head Nod Down-Up",(12,3,XYZKeyFrame.ZPose)},
                { "Head Tilt Left-Right",(13,3,XYZKeyFrame.YPose)},
                { "Head Turn Left-Right",(14,3,XYZKeyFrame.XPose)},
                { "Left Eye Down-Up",(15,2,XYZKeyFrame.XPose)},
                { "Left Eye In-Out",(16,2,XYZKeyFrame.YPose)},
                { "Right Eye Down-Up",(17,2,XYZKeyFrame.XPose)},
                { "Right Eye In-Out",(18,2,XYZKeyFrame.YPose)},
                { "Jaw Close",(19,2,XYZKeyFrame.XPose)},
                { "Jaw Left-Right",(20,2,XYZKeyFrame.YPose)},
                { "Left Upper Leg Front-Back",(21,3,XYZKeyFrame.ZPose)},
                { "Left Upper Leg In-Out",(22,3,XYZKeyFrame.YPose)},
                { "Left Upper Leg Twist In-Out",(23,3,XYZKeyFrame.XPose)},
                { "Left Lower Leg Stretch",(24,2,XYZKeyFrame.ZPose)},
                { "Left Lower Leg Twist In-Out",(25,2,XYZKeyFrame.XPose)},
                { "Left Foot Up-Down",(26,2,XYZKeyFrame.ZPose)},
                { "Left Foot Twist In-Out",(27,2,XYZKeyFrame.YPose)},
                { "Left Toes Up-Down",(28,1,XYZKeyFrame.ZPose)},
                { "Right Upper Leg Front-Back",(29,3,XYZKeyFrame.ZPose)},
                { "Right Upper Leg In-Out",(30,3,XYZKeyFrame.YPose)},
                { "Right Upper Leg Twist In-Out",(31,3,XYZKeyFrame.XPose)},
                { "Right Lower Leg Stretch",(32,2,XYZKeyFrame.ZPose)},
                { "Right Lower Leg Twist In-Out",(33,2,XYZKeyFrame.XPose)},
                { "Right Foot Up-Down",(34,2,XYZKeyFrame.ZPose)},
                { "Right Foot Twist In-Out",(35,2,XYZKeyFrame.YPose)},
                { "Right Toes Up-Down",(36,1,XYZKeyFrame.ZPose)},
                { "Left Shoulder Down-Up",(37,2,XYZKeyFrame.ZPose)},
                { "Left Shoulder Front-Back",(38,2,XYZKeyFrame.YPose)},
                { "Left Arm Down-Up",(39,3,XYZKeyFrame.ZPose)},
                { "Left Arm Front-Back",(40,3,XYZKeyFrame.YPose)},
                { "Left Arm Twist In-Out",(41,3,XYZKeyFrame.XPose)},
                { "Left Forearm Stretch",(42,2,XYZKeyFrame.ZPose)},
                { "Left Forearm Twist In-Out",(43,2,XYZKeyFrame.XPose)},
                { "Left Hand Down-Up",(44,2,XYZKeyFrame.ZPose)},
                { "Left Hand In-Out",(45,2,XYZKeyFrame.YPose)},
                { "Right Shoulder Down-Up",(46,2,XYZKeyFrame.ZPose)},
                { "Right Shoulder Front-Back",(47,2,XYZKeyFrame.YPose)},
                { "Right Arm Down-Up",(48,3,XYZKeyFrame.ZPose)},
                { "Right Arm Front-Back",(49,3,XYZKeyFrame.YPose)},
                { "Right Arm Twist In-Out",(50,3,XYZKeyFrame.XPose)},
                { "Right Forearm Stretch",(51,2,XYZKeyFrame.ZPose)},
                { "Right Forearm Twist In-Out",(52,2,XYZKeyFrame.XPose)},
                { "Right Hand Down-Up",(53,2,XYZKeyFrame.ZPose)},
                { "Right Hand In-Out",(54,2,XYZKeyFrame.YPose)},
                { "LeftHand.Thumb.1 Stretched",(55,2,XYZKeyFrame.ZPose)},
                { "LeftHand.Thumb.Spread",(56,2,XYZKeyFrame.YPose)},
                { "LeftHand.Thumb.2 Stretched",(57,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Thumb.3 Stretched",(58,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Index.1 Stretched",(59,2,XYZKeyFrame.ZPose)},
                { "LeftHand.Index.Spread",(60,2,XYZKeyFrame.YPose)},
                { "LeftHand.Index.2 Stretched",(61,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Index.3 Stretched",(62,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Middle.1 Stretched",(63,2,XYZKeyFrame.ZPose)},
                { "LeftHand.Middle.Spread",(64,2,XYZKeyFrame.YPose)},
                { "LeftHand.Middle.2 Stretched",(65,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Middle.3 Stretched",(66,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Ring.1 Stretched",(67,2,XYZKeyFrame.ZPose)},
                { "LeftHand.Ring.Spread",(68,2,XYZKeyFrame.YPose)},
                { "LeftHand.Ring.2 Stretched",(69,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Ring.3 Stretched",(70,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Little.1 Stretched",(71,2,XYZKeyFrame.ZPose)},
                { "LeftHand.Little.Spread",(72,2,XYZKeyFrame.YPose)},
                { "LeftHand.Little.2 Stretched",(73,1,XYZKeyFrame.ZPose)},
                { "LeftHand.Little.3 Stretched",(74,1,XYZKeyFrame.ZPose)},
                { "RightHand.Thumb.1 Stretched",(75,2,XYZKeyFrame.ZPose)},
                { "RightHand.Thumb.Spread",(76,2,XYZKeyFrame.YPose)},
                { "RightHand.Thumb.2 Stretched",(77,1,XYZKeyFrame.YPose)},
                { "RightHand.Thumb.3 Stretched",(78,1,XYZKeyFrame.ZPose)},
                { "RightHand.Index.1 Stretched",(79,2,XYZKeyFrame.ZPose)},
                { "RightHand.Index.Spread",(80,2,XYZKeyFrame.YPose)},
                { "RightHand.Index.2 Stretched",(81,1,XYZKeyFrame.ZPose)},
                { "RightHand.Index.3 Stretched",(82,1,XYZKeyFrame.ZPose)},
                { "RightHand.Middle.1 Stretched",(83,2,XYZKeyFrame.ZPose)},
                { "RightHand.Middle.Spread",(84,2,XYZKeyFrame.YPose)},
                { "RightHand.Middle.2 Stretched",(85,1,XYZKeyFrame.ZPose)},
                { "RightHand.Middle.3 Stretched",(86,1,XYZKeyFrame.ZPose)},
                { "RightHand.Ring.1 Stretched",(87,2,XYZKeyFrame.ZPose)},
                { "RightHand.Ring.Spread",(88,2,XYZKeyFrame.YPose)},
                { "RightHand.Ring.2 Stretched",(89,1,XYZKeyFrame.ZPose)},
                { "RightHand.Ring.3 Stretched",(90,1,XYZKeyFrame.ZPose)},
                { "RightHand.Little.1 Stretched",(91,2,XYZKeyFrame.ZPose)},
                { "RightHand.Little.Spread",(92,2,XYZKeyFrame.YPose)},
                { "RightHand.Little.2 Stretched",(93,1,XYZKeyFrame.ZPose)},
                { "RightHand.Little.3 Stretched",(94,1,XYZKeyFrame.ZPose)},
                //Others
                { "RootQ",(95,1,XYZKeyFrame.XPose)}
            };

            /// <summary>
            /// Per muscle index, the component Convert reads back when it sets
            /// _humanPose.muscles[i] in its first sampling step. BoneMapping.Item3 decides where a
            /// keyed value is written, and this table decides where it is read, so edits to one
            /// table need the matching edit in the other. When the component read here is null at a
            /// time, Convert falls back to evaluating that muscle's own curve, found through
            /// BoneMapping.Item1.
            /// </summary>
            public static Dictionary<int, XYZKeyFrame> XYZKeyFramesIndexer = new Dictionary<int, XYZKeyFrame>
            {
                [0] = XYZKeyFrame.XPose,
                [1] = XYZKeyFrame.YPose,
                [2] = XYZKeyFrame.ZPose,
                [3] = XYZKeyFrame.XPose,
                [4] = XYZKeyFrame.YPose,
                [5] = XYZKeyFrame.ZPose,
                [6] = XYZKeyFrame.XPose,
                [7] = XYZKeyFrame.YPose,
                [8] = XYZKeyFrame.ZPose,
                [9] = XYZKeyFrame.ZPose,
                [10] = XYZKeyFrame.YPose,
                [11] = XYZKeyFrame.XPose,
                [12] = XYZKeyFrame.ZPose,
                [13] = XYZKeyFrame.YPose,
                [14] = XYZKeyFrame.XPose,
                [15] = XYZKeyFrame.XPose,
                [16] = XYZKeyFrame.YPose,
                [17] = XYZKeyFrame.XPose,
                [18] = XYZKeyFrame.YPose,
                [19] = XYZKeyFrame.XPose,
                [20] = XYZKeyFrame.YPose,
                [21] = XYZKeyFrame.ZPose,
                [22] = XYZKeyFrame.YPose,
                [23] = XYZKeyFrame.XPose,
                [24] = XYZKeyFrame.ZPose,
                [25] = XYZKeyFrame.XPose,
                [26] = XYZKeyFrame.ZPose,
                [27] = XYZKeyFrame.YPose,
                [28] = XYZKeyFrame.ZPose,
                [29] = XYZKeyFrame.ZPose,
                [30] = XYZKeyFrame.YPose,
                [31] = XYZKeyFrame.XPose,
                [32] = XYZKeyFrame.ZPose,
                [33] = XYZKeyFrame.XPose,
                [34] = XYZKeyFrame.ZPose,
                [35] = XYZKeyFrame.YPose,//35
                [36] = XYZKeyFrame.ZPose,
                [37] = XYZKeyFrame.ZPose,
                [38] = XYZKeyFrame.YPose,
                [39] = XYZKeyFrame.ZPose,
                [40] = XYZKeyFrame.YPose,
                [41] = XYZKeyFrame.XPose, 
                [42] = XYZKeyFrame.ZPose,
                [43] = XYZKeyFrame.XPose,
                [44] = XYZKeyFrame.ZPose,
                [45] = XYZKeyFrame.YPose,
                [46] = XYZKeyFrame.ZPose,
                [47] = XYZKeyFrame.YPose,
                [48] = XYZKeyFrame.ZPose,
                [49] = XYZKeyFrame.YPose,
                [50] = XYZKeyFrame.XPose,
                [51] = XYZKeyFrame.ZPose,
                [52] = XYZKeyFrame.XPose,
                [53] = XYZKeyFrame.ZPose, 
                [54] = XYZKeyFrame.YPose,
                [55] = XYZKeyFrame.ZPose,
                [56] = XYZKeyFrame.YPose,
                [57] = XYZKeyFrame.ZPose,
                [58] = XYZKeyFrame.ZPose,
                [59] = XYZKeyFrame.ZPose,
                [60] = XYZKeyFrame.YPose,
                [61] = XYZKeyFrame.ZPose,
                [62] = XYZKeyFrame.ZPose,
                [63] = XYZKeyFrame.ZPose,
                [64] = XYZKeyFrame.YPose,
                [65] = XYZKeyFrame.ZPose,
                [66] = XYZKeyFrame.ZPose,
                [67] = XYZKeyFrame.ZPose,
                [68] = XYZKeyFrame.YPose,
                [69] = XYZKeyFrame.ZPose,
                [70] = XYZKeyFrame.ZPose,
                [71] = XYZKeyFrame.ZPose,
                [72] = XYZKeyFrame.YPose,
                [73] = XYZKeyFrame.ZPose,
                [74] = XYZKeyFrame.ZPose,
                [75] = XYZKeyFrame.ZPose,
                [76] = XYZKeyFrame.YPose,
                [77] = XYZKeyFrame.ZPose,
                [78] = XYZKeyFrame.ZPose,
                [79] = XYZKeyFrame.ZPose,
                [80] = XYZKeyFrame.YPose,//80
                [81] = XYZKeyFrame.ZPose,
                [82] = XYZKeyFrame.ZPose,
                [83] = XYZKeyFrame.ZPose,
                [84] = XYZKeyFrame.YPose,
                [85] = XYZKeyFrame.ZPose,
                [86] = XYZKeyFrame.ZPose,
                [87] = XYZKeyFrame.ZPose,
                [88] = XYZKeyFrame.YPose,
                [89] = XYZKeyFrame.ZPose,
                [90] = XYZKeyFrame.ZPose,
                [91] = XYZKeyFrame.ZPose,
                [92] = XYZKeyFrame.YPose,
                [93] = XYZKeyFrame.ZPose,
                [94] = XYZKeyFrame.ZPose,
                [95] = XYZKeyFrame.ZPose
            };
        }
        /// <summary>
        /// One animated target: either a bone group built from muscle curves, or the RootQ or RootT
        /// curves. It stores every keyed time of that target in a single sorted map.
        /// </summary>
        private class Motion
        {
            /// <summary>
            /// Merged key at one time. Each muscle or root component keyed at that time fills its
            /// own field, so up to four source curves can share one record.
            /// </summary>
            public class KeyFrameMotion
            {
                /// <summary>
                /// Set to the key's time when the key is gathered; the time-0 padding entries keep
                /// the default 0. The sampling steps look records up by their dictionary key, and
                /// only the regrouped records built near the end of Convert have this field read,
                /// as the output key time.
                /// </summary>
                public float time;
                /// <summary>
                /// Null means that no curve for this component had a key at this time. In that case
                /// the sampling steps evaluate the source curve instead, while a keyed 0 stays
                /// distinct from a missing value.
                /// </summary>
                public float? x;
                public float? y;
                public float? z;
                /// <summary>
                /// Filled only for the RootQ record, from the RootQ.w curve.
                /// </summary>
                public float? w;
                public string property = "";
            }

            /// <summary>
            /// Bone whose local rotation is sampled. Root records never assign it, so they keep the
            /// enum's default value, Hips, and the sampling step reads the hips transform for them.
            /// </summary>
            public HumanBodyBones bone;
            /// <summary>
            /// Transform path built by GetBonePathAndHumanBodyBone for a muscle group, or the
            /// literal "RootQ" or "RootT" for a root record. It doubles as the key under which
            /// samples are stored in AllFramePoseStructure.
            /// </summary>
            public string property;
            /// <summary>
            /// Binding path of the root curves as read from the source clip. Muscle-group records
            /// leave it null.
            /// </summary>
            public string path;
            /// <summary>
            /// First muscle index of the group. Step 1 of the sampling sets muscles from here up to
            /// GetMuscleNum(muscleIdx) entries. Root records keep 0.
            /// </summary>
            public int muscleIdx;
            /// <summary>
            /// Time to merged key, in ascending time order. Keys from different curves land in the
            /// same entry only when their float times are exactly equal.
            /// </summary>
            public SortedDictionary<float,KeyFrameMotion> motion = new SortedDictionary<float, KeyFrameMotion>();
        }

        /// <summary>
        /// Filled in this order: the root records first, then one record per group whose bone the
        /// avatar maps, in ascending muscle index. Each time list in _allMotions keeps this order,
        /// and the root sampling pass depends on it.
        /// </summary>
        private readonly List<Motion> _motionPerFrame = new List<Motion>();
        /// <summary>
        /// キーフレームの時間(float:KeyFrameTime), 動きをまとめたリスト(List<Motion> => int:MusclesNum, Motion:motion{bone, property, keyframe, value})
        /// </summary>
        private readonly SortedDictionary<float, List<Motion>> _allMotions = new SortedDictionary<float, List<Motion>>();
        /// <summary>
        /// Time to transform path (or RootQ/RootT, or the hips path with "Position" appended) to
        /// the vectors sampled at that time. A list can gain several entries at one time, but only
        /// its first entry is used when the curves are built.
        /// </summary>
        private readonly SortedDictionary<float, Dictionary<string, List<Vector3>>> AllFramePoseStructure = new SortedDictionary<float, Dictionary<string, List<Vector3>>>();
        
        /// <summary>
        /// When set, its name becomes the first segment of every generated transform path,
        /// including the hips path used for root curves.
        /// </summary>
        private Transform _root;

        /// <summary>
        /// Write-only input; null leaves paths starting at the hips bone's name.
        /// </summary>
        public Transform ROOT {
            set => _root = value;
        }

        /// <summary>
        /// Humanoid whose Animator and bones are posed while sampling; Init moves it to the world
        /// origin.
        /// </summary>
        private GameObject _humanoidObj;

        /// <summary>
        /// Write-only input that Init reads to find the Animator.
        /// </summary>
        public GameObject HUMANOIDOBJ
        {
            set => _humanoidObj = value;
        }
        /// <summary>
        /// Source clip. Its curve bindings drive the whole conversion, and its frame rate is copied
        /// to the output clip.
        /// </summary>
        private AnimationClip _targetAnimation;

        /// <summary>
        /// Write-only input read by Init and Convert.
        /// </summary>
        public AnimationClip TARGETANIMATION
        {
            set => _targetAnimation = value;
        }
        /// <summary>
        /// File name of the saved asset, without the .anim extension that SaveAsset appends.
        /// </summary>
        private string _convertedAnimationName;

        /// <summary>
        /// Write-only input used only by SaveAsset.
        /// </summary>
        public string CONVERTEDANIMATIONNAME
        {
            set => _convertedAnimationName = value;
        }
        /// <summary>
        /// Folder for the saved clip; SaveAsset combines it as AssetPath/name.anim, so it has to be
        /// a folder that AssetDatabase.CreateAsset accepts.
        /// </summary>
        public string AssetPath = "";

        private Animator _anim;
        /// <summary>
        /// Moves the avatar to match _humanPose on each SetHumanPose call; created by Init from the
        /// avatar and the Animator's transform.
        /// </summary>
        private HumanPoseHandler _handler;
        /// <summary>
        /// One pose struct reused for every sampled time. Muscles that are not written at a time
        /// keep the value they were last given, which is 0 from ForceInitialPose if no time has
        /// written them yet.
        /// </summary>
        private HumanPose _humanPose;
        /// <summary>
        /// Output clip created by Init and filled and saved by Convert.
        /// </summary>
        private AnimationClip _convertedAnimation;
        /// <summary>
        /// Scratch holder for the last path and bone returned by GetBonePathAndHumanBodyBone.
        /// </summary>
        private (string, HumanBodyBones?) _pathAndHumanBodyBone;
        private Vector3 prePosition = Vector3.zero;
        private float prePositionW = 0f;
        /// <summary>
        /// Counter reused by several progress bars and reset to 0 between some of the stages.
        /// </summary>
        private int progress = 0;
        /// <summary>
        /// Group size shared between the gathering loop and the first sampling step; each loop
        /// overwrites it before use, so the value only matters within the current iteration.
        /// </summary>
        private int muscleNum = 0;

        /// <summary>
        /// Runs the conversion in five stages: gather root keys, gather muscle keys per bone group,
        /// merge all records onto one timeline, pose the avatar and sample bone rotations at each
        /// time, then build, save and unwrap the output curves. It finishes by resetting the avatar
        /// to the neutral pose.
        /// </summary>
        private void Convert()
        {
            // Reused across all loops below; each key and each regrouped sample gets a fresh
            // instance before being stored, so entries never share this object.
            var keyFrameMotion = new Motion.KeyFrameMotion();
            var binds = AnimationUtility.GetCurveBindings(_targetAnimation);
            // End time used as the closing key for groups without any muscle curve. It is taken
            // over every binding, including blend shape and transform curves.
            var TotalKeyFrameTime = GetLongestKeyFrameTime(binds);

            //ルート情報の取得
            for (var i = 0; i < binds.Length; i++)
            {
                // Only root bindings start a record here; every other binding is skipped by this
                // loop.
                if (!binds[i].propertyName.Contains("RootQ") &&
                    !binds[i].propertyName.Contains("RootT")) continue;
                // The property is first set from the binding name with its component suffix
                // stripped, then replaced below by the plain "RootQ" or "RootT".
                var motion = new Motion
                {
                    property = binds[i].propertyName.Replace(".w", "").Replace(".x", "").Replace(".y", "").Replace(".z", ""),
                    path = binds[i].path
                };
                // The 4 or 3 component bindings of a root curve are read as binds[i] to binds[i +
                // componentCount - 1]. This relies on them being adjacent in the binding array;
                // each binding's own name still decides which field its keys fill.
                var componentCount = 0;
                if (binds[i].propertyName.Contains("RootQ"))
                {
                    motion.property = "RootQ";
                    componentCount = 4;
                }else if (binds[i].propertyName.Contains("RootT"))
                {
                    motion.property = "RootT";
                    componentCount = 3;
                }
                // Merges all components of this root curve into the same time-keyed record.
                for (var j = 0; j < componentCount; j++)
                {
                    var curve = AnimationUtility.GetEditorCurve(_targetAnimation, binds[i + j]);

                    // Each source key becomes, or extends, the record at its time. For example,
                    // RootQ.x keyed at 0.5 and RootQ.y keyed at 0.5 end up as one record at 0.5
                    // with both x and y set.
                    for (var k = 0; k < curve.keys.Length; k++)
                    {
                        keyFrameMotion = new Motion.KeyFrameMotion();
                        // Selects the record field by component name; a name matching none of
                        // these leaves every field null.
                        if (binds[i + j].propertyName.Contains("RootQ.x") ||
                            binds[i + j].propertyName.Contains("RootT.x")) keyFrameMotion.x = curve.keys[k].value;
                        else if (binds[i + j].propertyName.Contains("RootQ.y") ||
                                 binds[i + j].propertyName.Contains("RootT.y")) keyFrameMotion.y = curve.keys[k].value;
                        else if (binds[i + j].propertyName.Contains("RootQ.z") ||
                                 binds[i + j].propertyName.Contains("RootT.z")) keyFrameMotion.z = curve.keys[k].value;
                        else if (binds[i + j].propertyName.Contains("RootQ.w")) keyFrameMotion.w = curve.keys[k].value;

                        //0フレームが最初のキーフレームじゃないとき
                        if (curve.keys[0].time != 0)
                        {
                            // Padding for a curve whose first key is later than 0. The first key's
                            // value is copied into a record at time 0, so the component holds that
                            // value back to the start of the clip. For example, with keys at 0.5
                            // (value 2) and 1.0 (value 4), entries at 0, 0.5 and 1.0 get 2, 2 and
                            // 4.
                            keyFrameMotion.time = 0;
                            if (motion.motion.Keys.Contains(0))
                            {
                                if (binds[i + j].propertyName.Contains("RootQ.x") ||
                                    binds[i + j].propertyName.Contains("RootT.x")) motion.motion[0].x = curve.keys[0].value;
                                else if (binds[i + j].propertyName.Contains("RootQ.y") ||
                                         binds[i + j].propertyName.Contains("RootT.y")) motion.motion[0].y = curve.keys[0].value;
                                else if (binds[i + j].propertyName.Contains("RootQ.z") ||
                                         binds[i + j].propertyName.Contains("RootT.z")) motion.motion[0].z = curve.keys[0].value;
                                else if (binds[i + j].propertyName.Contains("RootQ.w")) motion.motion[0].w = curve.keys[0].value;
                            }
                            else
                            {
                                // A new record is stored here instead of keyFrameMotion, because
                                // keyFrameMotion may still be added again below under the key's
                                // own time.
                                motion.motion.Add(0, new Motion.KeyFrameMotion { x = keyFrameMotion.x, y = keyFrameMotion.y, z = keyFrameMotion.z, w = keyFrameMotion.w });
                            }
                        }

                        // An existing record at exactly this float time is extended; otherwise
                        // this key's new record is inserted.
                        if (motion.motion.Keys.Contains(curve.keys[k].time))
                        {
                            if (binds[i + j].propertyName.Contains("RootQ.x") ||
                                binds[i + j].propertyName.Contains("RootT.x")) motion.motion[curve.keys[k].time].x = curve.keys[k].value;
                            else if (binds[i + j].propertyName.Contains("RootQ.y") ||
                                     binds[i + j].propertyName.Contains("RootT.y")) motion.motion[curve.keys[k].time].y = curve.keys[k].value;
                            else if (binds[i + j].propertyName.Contains("RootQ.z") ||
                                     binds[i + j].propertyName.Contains("RootT.z")) motion.motion[curve.keys[k].time].z = curve.keys[k].value;
                            else if (binds[i + j].propertyName.Contains("RootQ.w")) motion.motion[curve.keys[k].time].w = curve.keys[k].value;
                        }
                        else
                        {
                            keyFrameMotion.time = curve.keys[k].time;
                            motion.motion.Add(curve.keys[k].time, keyFrameMotion);
                        }
                    }
                }
                // Moves past the component bindings just consumed, so the outer loop's i++ lands
                // on the first binding after this root curve.
                i += componentCount - 1;
                _motionPerFrame.Add(motion);
            }

            // Unity's humanoid pose has 95 muscles, indices 0..94. The loop advances by each
            // group's size rather than by 1, so Muscle only takes the group-start values that
            // GetHumanBone and GetMuscleNum know.
            var MusclesNum = 95;
            for (var Muscle = 0; Muscle < MusclesNum;)
            {
                // There are 54 group starts, so the fraction runs from 0/55 up to 53/55 and stays
                // below 1.
                EditorUtility.DisplayProgressBar("Loading Animation", "Progress", progress / 55f);

                progress++;
                // Maps the group start to its bone, for example 0 to Spine and 57 to
                // LeftThumbIntermediate, and reads the group size, 3 and 1 respectively.
                var HumanBone = GetHumanBone(Muscle);
                muscleNum = GetMuscleNum(Muscle);
                // A group whose bone the avatar does not map (an optional bone such as the upper
                // chest, the eyes or the jaw) has no path or transform to pose; it is skipped.
                if (!_anim.GetBoneTransform(HumanBone)) { Muscle += muscleNum; continue; }

                // Stays false when no muscle curve of this group exists in the clip; such groups
                // are then pinned to zero further down.
                var HasMotion = false;
                var motion = new Motion();

                //骨情報を取得
                for (var i = 0; i < binds.Length; i++)
                {
                    // Skips root, hand and foot IK curves, plain Transform curves and blend
                    // shapes. Everything that passes is looked up directly in BoneMapping on the
                    // next line.
                    if (binds[i].propertyName.Contains("HandQ") ||
                        binds[i].propertyName.Contains("FootQ") ||
                        binds[i].propertyName.Contains("FootT") ||
                        binds[i].propertyName.Contains("RootT") ||
                        binds[i].propertyName.Contains("RootQ") ||
                        binds[i].propertyName.Contains("HandT") ||
                        binds[i].propertyName.Contains("m_LocalRotation") ||
                        binds[i].propertyName.Contains("m_LocalPosition") ||
                        binds[i].propertyName.Contains("m_LocalScale") ||
                        binds[i].propertyName.Contains("blendShape")) continue;

                    // Keeps only muscles inside this group's index range [Muscle, Muscle +
                    // muscleNum). For example, with Muscle = 21 and muscleNum = 3, only the Left
                    // Upper Leg muscles 21, 22 and 23 are merged here.
                    if(KeyFrame.BoneMapping[binds[i].propertyName].Item1 < Muscle || KeyFrame.BoneMapping[binds[i].propertyName].Item1 >= Muscle + muscleNum) continue;
                    HasMotion = true;
                    // All muscles of the group write into the same motion.motion. A muscle keyed
                    // at a time that the others lack yields a record with only its own field set,
                    // which step 1 completes by curve evaluation.
                    var curve = AnimationUtility.GetEditorCurve(_targetAnimation, binds[i]);

                    for (var k = 0; k < curve.keys.Length; k++)
                    {
                        keyFrameMotion = new Motion.KeyFrameMotion();
                        // The field is chosen by BoneMapping.Item3, so each muscle of the group
                        // writes a different member of the shared record.
                        switch (KeyFrame.BoneMapping[binds[i].propertyName].Item3)
                        {
                            case KeyFrame.XYZKeyFrame.XPose: keyFrameMotion.x = curve.keys[k].value; break;
                            case KeyFrame.XYZKeyFrame.YPose: keyFrameMotion.y = curve.keys[k].value; break;
                            case KeyFrame.XYZKeyFrame.ZPose: keyFrameMotion.z = curve.keys[k].value; break;
                        }
                        motion.muscleIdx = Muscle;

                        //0フレームが最初のキーフレームじゃないとき
                        if (curve.keys[0].time != 0)
                        {
                            // Same time-0 padding as for the root curves: the first key's value is
                            // also stored at time 0 for this muscle's field.
                            keyFrameMotion.time = 0;
                            if (motion.motion.Keys.Contains(0))
                            {
                                switch (KeyFrame.BoneMapping[binds[i].propertyName].Item3)
                                {
                                    case KeyFrame.XYZKeyFrame.XPose: motion.motion[0].x = curve.keys[0].value; break;
                                    case KeyFrame.XYZKeyFrame.YPose: motion.motion[0].y = curve.keys[0].value; break;
                                    case KeyFrame.XYZKeyFrame.ZPose: motion.motion[0].z = curve.keys[0].value; break;
                                }
                            }
                            else
                            {
                                motion.motion.Add(0, new Motion.KeyFrameMotion { x = keyFrameMotion.x, y = keyFrameMotion.y, z = keyFrameMotion.z, w = keyFrameMotion.w });
                            }
                        }

                        // Merges into the record at this exact time; when the record already
                        // exists, only this muscle's field and the time are updated.
                        if (motion.motion.Keys.Contains(curve.keys[k].time))
                        {
                            switch (KeyFrame.BoneMapping[binds[i].propertyName].Item3)
                            {
                                case KeyFrame.XYZKeyFrame.XPose:
                                    motion.motion[curve.keys[k].time].x = curve.keys[k].value;
                                    motion.motion[curve.keys[k].time].time = curve.keys[k].time;
                                    break;
                                case KeyFrame.XYZKeyFrame.YPose:
                                    motion.motion[curve.keys[k].time].y = curve.keys[k].value;
                                    motion.motion[curve.keys[k].time].time = curve.keys[k].time;
                                    break;
                                case KeyFrame.XYZKeyFrame.ZPose:
                                    motion.motion[curve.keys[k].time].z = curve.keys[k].value;
                                    motion.motion[curve.keys[k].time].time = curve.keys[k].time;
                                    break;
                            }
                        }
                        else
                        {
                            keyFrameMotion.time = curve.keys[k].time;
                            motion.motion.Add(curve.keys[k].time, keyFrameMotion);
                        }
                    }
                    
                    // The path and bone depend only on the group's bone, so repeating this for
                    // every matching binding gives the same result each time.
                    _pathAndHumanBodyBone = GetBonePathAndHumanBodyBone(HumanBone.ToString(), _anim);
                    motion.property = _pathAndHumanBodyBone.Item1;
                    motion.bone = (HumanBodyBones)_pathAndHumanBodyBone.Item2;
                }
                
                //なかったときは追加(0 と 最後だけ)
                if (!HasMotion)
                {
                    // A group with no muscle curves gets keys at 0 and at TotalKeyFrameTime with
                    // every field 0. Step 1 then drives its muscles to 0 at those two times. Both
                    // entries reference the same record object.
                    _pathAndHumanBodyBone = GetBonePathAndHumanBodyBone(HumanBone.ToString(), _anim);
                    var tmpKeyFrameMotion = new Motion.KeyFrameMotion
                    {
                        x = 0, y = 0, z = 0, time = 0
                    };
                    motion.muscleIdx = Muscle;
                    //なぜか二重に登録しないと配列の数が変わることがあるのでいったん二重に登録する
                    if (motion.motion.ContainsKey(0)) motion.motion[0] = tmpKeyFrameMotion;
                    else motion.motion.Add(0, tmpKeyFrameMotion);
                    // When TotalKeyFrameTime is 0, this replaces the time-0 entry just stored,
                    // leaving that group with one key.
                    if (motion.motion.ContainsKey(TotalKeyFrameTime)) motion.motion[TotalKeyFrameTime] = tmpKeyFrameMotion;
                    else motion.motion.Add(TotalKeyFrameTime, tmpKeyFrameMotion);
                    
                    motion.property = _pathAndHumanBodyBone.Item1;
                    motion.bone = (HumanBodyBones)_pathAndHumanBodyBone.Item2;
                }
                // Added even when HasMotion is false, so every group whose bone the avatar maps
                // has a record.
                _motionPerFrame.Add(motion);
                Muscle += muscleNum;
            }
            

            //Rootの動きを登録
            foreach (var motion in _motionPerFrame)
            {
                // Builds the timeline: each time lists the records with a key at that time, in
                // _motionPerFrame order. A record appears only at its own key times.
                foreach (var keyFrame in motion.motion.Keys)
                {
                    if(_allMotions.ContainsKey(keyFrame)) _allMotions[keyFrame].Add(motion);
                    else _allMotions.Add(keyFrame, new List<Motion> { motion });
                }
            }

            //タイムフレームごとに筋肉を操作し、骨を得る
            foreach (var allMotion in _allMotions)
            {
                //1. そのキーフレームで変化するボーンを柔軟に筋肉へ変換する
                foreach (var motion in allMotion.Value)
                {
                    // Root records carry no muscles; they are handled in the root sampling pass
                    // below.
                    if (motion.property.Contains("RootT") ||
                        motion.property.Contains("RootQ")) continue;
                    
                    // Takes the size of this record's group from its first muscle index.
                    muscleNum = GetMuscleNum(motion.muscleIdx);
                    for (var i = motion.muscleIdx; i < motion.muscleIdx + muscleNum; i++)
                    {
                        // The axis comes from XYZKeyFramesIndexer, so each muscle i reads the
                        // field assigned to it there.
                        switch (KeyFrame.XYZKeyFramesIndexer[i])
                        {
                            case KeyFrame.XYZKeyFrame.XPose:
                                // When this group has no value on this axis at this time, the
                                // muscle is set from its own binding, evaluated at this time.
                                if (motion.motion[allMotion.Key].x.HasValue)
                                    _humanPose.muscles[i] = (float)motion.motion[allMotion.Key].x;
                                else
                                {
                                    // Scans every binding and evaluates each one whose BoneMapping
                                    // index equals i. If the clip has no curve for muscle i,
                                    // nothing is written and the muscle keeps its value from an
                                    // earlier time.
                                    foreach (var bind in binds)
                                    {
                                        if (KeyFrame.BoneMapping.TryGetValue(bind.propertyName, out var mapping) && mapping.Item1 == i)
                                            _humanPose.muscles[i] = AnimationUtility.GetEditorCurve(_targetAnimation, bind).Evaluate(allMotion.Key);
                                    }
                                }

                                break;
                            // Same rule as the x branch, applied to the y field.
                            case KeyFrame.XYZKeyFrame.YPose:
                                if (motion.motion[allMotion.Key].y.HasValue)
                                    _humanPose.muscles[i] = (float)motion.motion[allMotion.Key].y;
                                else
                                {
                                    foreach (var bind in binds)
                                    {
                                        if (KeyFrame.BoneMapping.TryGetValue(bind.propertyName, out var mapping) && mapping.Item1 == i)
                                            _humanPose.muscles[i] = AnimationUtility.GetEditorCurve(_targetAnimation, bind).Evaluate(allMotion.Key);
                                    }
                                }
                                break;
                            // Same rule as the x branch, applied to the z field.
                            case KeyFrame.XYZKeyFrame.ZPose:
                                if (motion.motion[allMotion.Key].z.HasValue)
                                    _humanPose.muscles[i] = (float)motion.motion[allMotion.Key].z;
                                else
                                {
                                    foreach (var bind in binds)
                                    {
                                        if (KeyFrame.BoneMapping.TryGetValue(bind.propertyName, out var mapping) && mapping.Item1 == i)
                                            _humanPose.muscles[i] = AnimationUtility.GetEditorCurve(_targetAnimation, bind).Evaluate(allMotion.Key);
                                    }
                                }
                                break;
                        }
                    }
                }
                // Applies every muscle at once. Groups with no record at this time are posed from
                // whatever values the shared _humanPose already holds.
                _handler.SetHumanPose(ref _humanPose);

                // Progress counter reused for the per-time sampling bar.
                progress = 0;
                //2. ボーンの座標から筋肉量を返す
                var pointsPerKeyframe = new Dictionary<string ,List<Vector3>>();
                // Reads the posed bone of each record at this time and stores its local Euler
                // angles under the record's property.
                foreach (var motion in allMotion.Value)
                {
                    EditorUtility.DisplayProgressBar("Reconstruct Animation Structure","Progress", progress / (float)allMotion.Value.Count);
                    progress++;
                    // Root records have bone Hips by default, so they sample the hips under the
                    // keys "RootQ" and "RootT". Those keys are dropped again before curves are
                    // written.
                    var transform = _anim.GetBoneTransform(motion.bone).transform;
                    // Unity reports eulerAngles in the range 0 to 360. The unwrapping pass after
                    // saving reconnects values that cross that boundary.
                    var euler = transform.localRotation.eulerAngles;
                    if (pointsPerKeyframe.ContainsKey(motion.property)) pointsPerKeyframe[motion.property].Add(new Vector3(euler.x, euler.y, euler.z));
                    else pointsPerKeyframe.Add(motion.property, new List<Vector3>() { new Vector3(euler.x, euler.y, euler.z) });
                }
                
                //2.ボーンの座標から筋肉量を返す(Root回転用)
                var rotation = Quaternion.identity;
                // Rotation and position start at identity and zero for each time. They are filled
                // only by a RootQ or RootT record present at this time.
                Vector3 position = Vector3.zero;
                // Stay true until a root component has a keyed value at this time. Unkeyed root
                // values are recorded only at time 0.
                bool positionZero = true,rotationZero = true;
                var rootCurve = new AnimationCurve();
                // Component scratch values are shared by the RootQ and RootT branches and persist
                // across passes of the loop below.
                var w = 0f;
                var fx = 0f;
                var fy = 0f;
                var fz = 0f;
                
                // The hips block at the end of this loop body runs once per record in the list,
                // not once per time, so entries are appended on each pass. Only the first entry of
                // each list reaches the output. Because root records come first in every list
                // where they are keyed, the earliest pass after a root record is read decides the
                // stored root value.
                foreach (var motion in allMotion.Value)
                {
                    // Fills fx, fy, fz and w from the keyed fields, or evaluates the matching
                    // RootQ component curve at this time when a field is null.
                    if (motion.property.Contains("RootQ"))
                    {
                        if (motion.motion[allMotion.Key].x.HasValue)
                        {
                            fx = (float)motion.motion[allMotion.Key].x;
                            prePosition.x = fx;
                            // Any keyed component marks the rotation as present at this time.
                            rotationZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootQ.x"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fx = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        if (motion.motion[allMotion.Key].y.HasValue)
                        {
                            fy = (float)motion.motion[allMotion.Key].y;
                            prePosition.y = fy;
                            rotationZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootQ.y"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fy = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        if (motion.motion[allMotion.Key].z.HasValue)
                        {
                            fz = (float)motion.motion[allMotion.Key].z;
                            prePosition.z = fz;
                            rotationZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootQ.z"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fz = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        if (motion.motion[allMotion.Key].w.HasValue)
                        {
                            w = (float)motion.motion[allMotion.Key].w;
                            prePositionW = w;
                            rotationZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootQ.w"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    w = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        // Built directly from the four components as keyed or evaluated; it is not
                        // normalised here.
                        rotation = new Quaternion(fx,fy,fz,w);
                    }
                    // Same pattern for root translation; it overwrites the shared fx, fy and fz
                    // with the RootT values.
                    if (motion.property.Contains("RootT"))
                    {
                        if (motion.motion[allMotion.Key].x.HasValue)
                        {
                            positionZero = false;
                            fx = (float)motion.motion[allMotion.Key].x;
                            prePosition.x = fx;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootT.x"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fx = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        if (motion.motion[allMotion.Key].y.HasValue)
                        {
                            fy = (float)motion.motion[allMotion.Key].y;
                            prePosition.y = fy;
                            positionZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootT.y"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fy = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        if (motion.motion[allMotion.Key].z.HasValue)
                        {
                            fz = (float)motion.motion[allMotion.Key].z;
                            prePosition.z = fz;
                            positionZero = false;
                        }
                        else
                        {
                            foreach (var bind in binds)
                            {
                                if (bind.propertyName.Contains("RootT.z"))
                                {
                                    rootCurve = AnimationUtility.GetEditorCurve(_targetAnimation, bind);
                                    fz = rootCurve.Evaluate(allMotion.Key);
                                }
                            }
                        }
                        // Root translation for this time, still in the clip's own units.
                        position = new Vector3(fx, fy, fz);
                    }
                
                    // Re-reads the hips after SetHumanPose, so the root rotation is combined with
                    // the hips' posed world rotation.
                    var hips = _anim.GetBoneTransform(HumanBodyBones.Hips);
                    // Scales the root translation by the Animator's humanScale; for example RootT
                    // (0, 1, 0) with humanScale 0.9 gives (0, 0.9, 0).
                    var totPosition = _anim.humanScale * position;
                    // The root rotation is applied on top of the hips rotation, then converted to
                    // Euler angles.
                    var totRotation = (rotation * hips.transform.rotation).eulerAngles;
                    // Brings each angle into the range -180..180; for example x = 270 becomes -90.
                    // The unwrapping pass later evens out jumps at the ±180 boundary.
                    if (totRotation.x >= 180f) totRotation.x -= 360;
                    else if (totRotation.x <= -180f) totRotation.x += 360;
                    if (totRotation.y >= 180f) totRotation.y -= 360;
                    else if (totRotation.y <= -180f) totRotation.y += 360;
                    if (totRotation.z >= 180f) totRotation.z -= 360;
                    else if (totRotation.z <= -180f) totRotation.z += 360;
                    // The hips curves are written under the hips name, prefixed with _root's name
                    // when it is set. This matches the start of every bone path from
                    // GetBonePathAndHumanBodyBone.
                    var rootPath = _anim.GetBoneTransform(HumanBodyBones.Hips).name;
                    if (_root != null) rootPath = _root.name + "/" + _anim.GetBoneTransform(HumanBodyBones.Hips).name;
                    // Position is recorded at every time where RootT is keyed. When it is not
                    // keyed, position is recorded only at time 0, so the hips position curve still
                    // has a starting key. The "Position" suffix routes this entry to localPosition
                    // in SetAnimationCurve.
                    if (!positionZero)
                    {
                        if (pointsPerKeyframe.ContainsKey(rootPath + "Position")) pointsPerKeyframe[rootPath + "Position"].Add(
                            new Vector3(
                                totPosition.x,
                                totPosition.y,
                                totPosition.z));
                        else pointsPerKeyframe.Add(rootPath + "Position",
                            new List<Vector3>()
                            {
                                new Vector3(
                                    totPosition.x,
                                    totPosition.y,
                                    totPosition.z)
                            });
                    }else if(positionZero && allMotion.Key == 0)
                    {
                        if (pointsPerKeyframe.ContainsKey(rootPath + "Position")) pointsPerKeyframe[rootPath + "Position"].Add(
                            new Vector3(
                                totPosition.x,
                                totPosition.y,
                                totPosition.z));
                        else pointsPerKeyframe.Add(rootPath + "Position",
                            new List<Vector3>()
                            {
                                new Vector3(
                                    totPosition.x,
                                    totPosition.y,
                                    totPosition.z)
                            });
                    }
                    // Same rule for the hips rotation, stored under the bare hips path and written
                    // as localEuler.
                    if (!rotationZero)
                    {
                        if (pointsPerKeyframe.ContainsKey(rootPath))
                        {
                            pointsPerKeyframe[rootPath].Add(new Vector3(
                                totRotation.x,
                                totRotation.y,
                                totRotation.z));
                        }
                        else
                        {
                            pointsPerKeyframe.Add(rootPath,
                                new List<Vector3>()
                                {
                                    new Vector3(
                                        totRotation.x,
                                        totRotation.y,
                                        totRotation.z)
                                });
                        }
                    }else if(rotationZero && allMotion.Key == 0)
                    {
                        if (pointsPerKeyframe.ContainsKey(rootPath))
                        {
                            pointsPerKeyframe[rootPath].Add(new Vector3(
                                totRotation.x,
                                totRotation.y,
                                totRotation.z));
                        }
                        else
                        {
                            pointsPerKeyframe.Add(rootPath,
                                new List<Vector3>()
                                {
                                    new Vector3(
                                        totRotation.x,
                                        totRotation.y,
                                        totRotation.z)
                                });
                        }
                    }
                }
                // Each timeline time is added once; a repeated time, as on a second run of
                // Convert, makes Add throw.
                AllFramePoseStructure.Add(allMotion.Key, pointsPerKeyframe);
            }
            
            //mapを変換
            var allFramePoseOrdered = new Dictionary<string,List<Motion.KeyFrameMotion>>();
            // Pivots time → path into path → list of keys. Only the first sampled vector at each
            // time is used, and a path gets keys only at the times where it was sampled.
            foreach (var framePose in AllFramePoseStructure)
            {
                foreach (var pair in framePose.Value)
                {
                    keyFrameMotion = new Motion.KeyFrameMotion
                    {
                        time = framePose.Key,
                        x = pair.Value[0].x,
                        y = pair.Value[0].y,
                        z = pair.Value[0].z
                    };
                    if (allFramePoseOrdered.ContainsKey(pair.Key)) allFramePoseOrdered[pair.Key].Add(keyFrameMotion);
                    else allFramePoseOrdered.Add(pair.Key,new List<Motion.KeyFrameMotion>(){keyFrameMotion});
                }
            }
            
            //3. Motion3のリストから読み込む
            progress = 0;
            // Reassigned for every path; the same xCurve variable is reused by the unwrapping pass
            // further down.
            var xCurve = new AnimationCurve();
            var yCurve = new AnimationCurve();
            var zCurve = new AnimationCurve();
            foreach (var pair in allFramePoseOrdered)
            {
                // Drops the samples stored under "RootQ" and "RootT" by the root records; the hips
                // rotation and position entries built from them are kept.
                if (pair.Key.Contains("blendShape") || //triggersに戻す タイプ(float)
                    pair.Key.Contains("RootT") || //position
                    pair.Key.Contains("RootQ")) //rotation
                {
                    continue;
                }
                
                progress++;
                // Advanced once per written path, while the divisor is the key count of that path.
                EditorUtility.DisplayProgressBar("Reconstruct Animation Structure","Progress", progress / (float)pair.Value.Count);
                // New Keyframe structs start with zero value and zero tangents, so only time and
                // value are set from the samples.
                var x = new Keyframe[pair.Value.Count];
                var y = new Keyframe[pair.Value.Count];
                var z = new Keyframe[pair.Value.Count];
                var i = 0;
                foreach (var v in pair.Value)
                {
                    x[i].time = v.time;
                    y[i].time = v.time;
                    z[i].time = v.time;
                    // A null component leaves the key value at 0.
                    if (v.x != null) x[i].value = (float)v.x;
                    if (v.y != null) y[i].value = (float)v.y;
                    if (v.z != null) z[i].value = (float)v.z;
                    i++;
                }
                xCurve = new AnimationCurve(x);
                yCurve = new AnimationCurve(y);
                zCurve = new AnimationCurve(z);
                // Creates three curves per path, either rotation or position, according to whether
                // the key contains "Position".
                SetAnimationCurve(_convertedAnimation, pair.Key, xCurve, yCurve, zCurve);
            }
            // The clip is saved to disk before the unwrapping pass below, which then edits the
            // same clip object in memory.
            SaveAsset(_convertedAnimation);
            //回転を+-180以内に変換する
            binds = AnimationUtility.GetCurveBindings(_convertedAnimation);
            // Runs over every binding of the output clip, including localPosition curves, so
            // positions that jump by more than 300 between keys are also shifted by 360.
            for (var i = 0; i < binds.Length; i++)
            {
                var curve = AnimationUtility.GetEditorCurve(_convertedAnimation, binds[i]);
                var newKeys = new Keyframe[curve.keys.Length];
                var j = 0;
                // Each key is compared with the previous adjusted key, starting with the first
                // key's value. This assumes every output curve has at least one key, which holds
                // because each written path has at least one sample.
                var pre = curve.keys[0].value;
                foreach (var key in curve.keys)
                {
                    newKeys[j].time = key.time;
                    // Shifts a key by one turn when it leaps by more than 300 from the previous
                    // key. For example, 359 followed by 1 gives 1 < 59, so 1 becomes 361; 10
                    // followed by 355 gives 355 > 310, so 355 becomes -5. Only one 360 shift is
                    // applied per key.
                    if (key.value > pre + 300) //300度以上違ったら
                    {
                        newKeys[j].value = key.value - 360;
                        pre = newKeys[j].value;
                    }
                    else if (key.value < pre - 300) //-300度以上違ったら
                    {
                        newKeys[j].value = key.value + 360;
                        pre = newKeys[j].value;
                    }
                    else
                    {
                        newKeys[j].value = key.value;
                        pre = key.value;
                    }
                    j++;
                }
                // The rebuilt keys keep only time and value; their tangents are zero.
                xCurve = new AnimationCurve(newKeys);
                // Replaces the curve on the same path and property with the unwrapped version.
                _convertedAnimation.SetCurve(binds[i].path, typeof(Transform), binds[i].propertyName, xCurve);
            }
            
            // Leaves the avatar in the neutral pose with identity root rotation after sampling.
            ForceInitialPose();
        }

        
        /// <summary>
        /// Prepares the Animator, pose handler, pose and output clip that Convert uses, then resets
        /// the avatar. It returns true when it completes and throws on failure, after logging and
        /// showing a dialog.
        /// </summary>
        private bool Init()
        {
            try
            {
                // A humanoid object without an Animator is turned into an exception so that it
                // takes the same logging and dialog path as a null object.
                _anim = _humanoidObj.GetComponent<Animator>();
                if (_anim == null)
                {
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // The dialog asks for a Humanoid object with an Animator component attached. The
                // exception is then rethrown to the caller.
                EditorUtility.DisplayDialog("Error Log", "Animatorコンポーネントが付随されたHumanoidオブジェクトを指定してください", "OK");
                throw;
            }
            // Places the avatar at the world origin before any pose is sampled.
            _humanoidObj.transform.position = Vector3.zero;
            
            // Binds pose reads and writes to this avatar's hierarchy, starting from the Animator's
            // transform.
            _handler = new HumanPoseHandler(_anim.avatar, _anim.transform);
            // Fills _humanPose, including its muscle array. ForceInitialPose and Convert index
            // that array, so this call has to come before them.
            _handler.GetHumanPose(ref _humanPose);
            // The output is a legacy clip that plays at the source clip's frame rate.
            _convertedAnimation = new AnimationClip
            {
                legacy = true,
                frameRate = _targetAnimation.frameRate
            };
            
            // Starts sampling from a zeroed pose, so muscles that are never keyed begin at 0.
            ForceInitialPose();

            return true;
        }
        
        /// <summary>
        /// Returns the latest last-key time over all given bindings, or 0 when there are none. It
        /// reads keys[Length - 1], so each curve needs at least one key.
        /// </summary>
        private float GetLongestKeyFrameTime(EditorCurveBinding[] binds)
        {
            var value = 0f;
            foreach (var binding in binds)
            {
                var curve = AnimationUtility.GetEditorCurve(_targetAnimation, binding);
                // AnimationCurve keys are kept sorted by time, so the last key is the curve's end.
                if (value < curve.keys[curve.keys.Length - 1].time) value =  curve.keys[curve.keys.Length - 1].time;
            }

            return value;
        }

        /// <summary>
        /// Sets the Animator's rotation to identity and all 95 muscles to 0, then applies them.
        /// Init and Convert both depend on this to start and finish from the same neutral pose.
        /// </summary>
        private void ForceInitialPose()
        {
            _anim.transform.rotation = Quaternion.identity;
            for (var i = 0; i < _humanPose.muscles.Length; i ++) _humanPose.muscles[i] = 0f;
            _handler.SetHumanPose(ref _humanPose);
        }

        /// <summary>
        /// Creates the asset at AssetPath/_convertedAnimationName.anim, then saves and marks it
        /// dirty.
        /// </summary>
        private void SaveAsset<T>(T asset)
        {
            try
            {
                // CreateAsset throws for a path it does not accept, such as a folder outside
                // Assets, or when the asset already exists as an asset.
                AssetDatabase.CreateAsset(asset as UnityEngine.Object, $"{AssetPath}/{_convertedAnimationName}.anim");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Debug.Log("Error");
                // The dialog asks the user to pick a save folder under Assets; the exception is
                // rethrown after it closes.
                EditorUtility.DisplayDialog("Error Log", "セーブフォルダにはAsset以下のフォルダを指定してください", "OK");
                throw;
            }
            // Saving happens right after creation, so later curve edits to the clip are not
            // written by this call.
            AssetDatabase.SaveAssets();
            EditorUtility.SetDirty(asset as UnityEngine.Object);
        }

        /// <summary>
        /// Writes three Transform curves at the given path. A path containing "Position" is written
        /// as localPosition, after that text is removed; any other path is written as localEuler. A
        /// bone path that happens to contain "Position" would also take the position branch.
        /// </summary>
        private void SetAnimationCurve(AnimationClip clip, string path, AnimationCurve curveX, AnimationCurve curveY, AnimationCurve curveZ)
        {
            if (!path.Contains("Position"))
            {
                clip.SetCurve(path, typeof(Transform), "localEuler.x", curveX);
                clip.SetCurve(path, typeof(Transform), "localEuler.y", curveY);
                clip.SetCurve(path, typeof(Transform), "localEuler.z", curveZ);
                
            }
            else
            {
                // Removes every occurrence of "Position", which for the hips entry leaves the
                // plain hips path.
                path = path.Replace("Position","");
                clip.SetCurve(path, typeof(Transform), "localPosition.x", curveX);
                clip.SetCurve(path, typeof(Transform), "localPosition.y", curveY);
                clip.SetCurve(path, typeof(Transform), "localPosition.z", curveZ);
            }
        }

        /// <summary>
        /// Builds the slash-separated transform path for the bone named by propertyName, from the
        /// hips downward, and returns it with the matching bone. The path is built from Animator
        /// bone names, which assumes those transforms form a chain of direct parent and child.
        /// Optional torso and shoulder bones are inserted only when the avatar maps them. When no
        /// branch matches, the bone comes back null.
        /// </summary>
        private (string, HumanBodyBones?) GetBonePathAndHumanBodyBone(string propertyName, Animator anim)
        {
            var chestPath = "";
            var upperChestPath = "";
            var neckPath = "";
            var rightShoulderPath = "";
            var leftShoulderPath = "";
            var rightToesPath = "";
            var leftToesPath = "";

            // Optional bones contribute their name plus a slash only when mapped, so an avatar
            // without an upper chest gets paths like Hips/Spine/Chest/Neck. The existence checks
            // use _anim while names come from anim; Convert passes _anim for both.
            if(_anim.GetBoneTransform(HumanBodyBones.Chest)) chestPath = anim.GetBoneTransform(HumanBodyBones.Chest).name + "/";
            if(_anim.GetBoneTransform(HumanBodyBones.UpperChest)) upperChestPath = anim.GetBoneTransform(HumanBodyBones.UpperChest).name + "/";
            if(_anim.GetBoneTransform(HumanBodyBones.Neck)) neckPath = anim.GetBoneTransform(HumanBodyBones.Neck).name + "/";
            if(_anim.GetBoneTransform(HumanBodyBones.RightShoulder)) rightShoulderPath = anim.GetBoneTransform(HumanBodyBones.RightShoulder).name + "/";
            if(_anim.GetBoneTransform(HumanBodyBones.LeftShoulder)) leftShoulderPath = anim.GetBoneTransform(HumanBodyBones.LeftShoulder).name + "/";
            // Toe names carry no trailing slash because they close the path in the toe branches.
            if(_anim.GetBoneTransform(HumanBodyBones.RightToes)) rightToesPath = anim.GetBoneTransform(HumanBodyBones.RightToes).name;
            if(_anim.GetBoneTransform(HumanBodyBones.LeftToes)) leftToesPath = anim.GetBoneTransform(HumanBodyBones.LeftToes).name;
            
            (string, HumanBodyBones?) pathAndHumanBodyBone = ("", null);
            // _root's name, when set, becomes the first segment of the path.
            if (_root != null) pathAndHumanBodyBone.Item1 = _root.transform.name + "/";
            // The branch order matters, because Contains is used. Spine is tested first, and
            // UpperChest comes before Chest because "UpperChest" also contains "Chest".
            if (propertyName.Contains("Spine"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.Spine);
                return pathAndHumanBodyBone;
            }

            // Chest appears only when mapped; for example, Hips/Spine/UpperChest when the avatar
            // has no chest bone.
            if (propertyName.Contains("UpperChest"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{anim.GetBoneTransform(HumanBodyBones.UpperChest).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.UpperChest);
                return pathAndHumanBodyBone;
            }

            // The chest name is read directly here; only mapped bones reach this point, because
            // Convert skips groups whose bone is missing.
            if (propertyName.Contains("Chest"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Chest).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.Chest);
                return pathAndHumanBodyBone;
            }

            // Neck sits below the optional chest and upper chest segments.
            if (propertyName.Contains("Neck"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{anim.GetBoneTransform(HumanBodyBones.Neck).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.Neck);
                return pathAndHumanBodyBone;
            }

            // Head follows neck when mapped; otherwise it hangs directly below the chest segments.
            if (propertyName.Contains("Head"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{neckPath}{anim.GetBoneTransform(HumanBodyBones.Head).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.Head);
                return pathAndHumanBodyBone;
            }

            // The bone name is parsed back into the enum, which covers LeftEye, RightEye and Jaw;
            // each hangs directly under Head.
            if (propertyName.Contains("Eye") || propertyName.Contains("Jaw"))
            {
                var bone = (HumanBodyBones)Enum.Parse(typeof(HumanBodyBones), propertyName);
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{neckPath}{anim.GetBoneTransform(HumanBodyBones.Head).name}" +
                                              $"/{anim.GetBoneTransform(bone).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", bone);
                return pathAndHumanBodyBone;
            }

            // Shoulders hang directly under the chest segments.
            if (propertyName.Contains("RightShoulder"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{anim.GetBoneTransform(HumanBodyBones.RightShoulder).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightShoulder);
                return pathAndHumanBodyBone;
            }

            // The upper arm follows the optional shoulder segment, so an avatar without shoulders
            // gets Hips/Spine/.../RightUpperArm.
            if (propertyName.Contains("RightUpperArm"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightUpperArm);
                return pathAndHumanBodyBone;
            }

            // The lower arm extends the upper-arm chain by one segment.
            if (propertyName.Contains("RightLowerArm"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightLowerArm);
                return pathAndHumanBodyBone;
            }

            // RightHand is tested after the arm bones; finger names such as RightThumbProximal do
            // not contain "RightHand", so they continue to their own branches.
            if (propertyName.Contains("RightHand"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightHand);
                return pathAndHumanBodyBone;
            }

            // Left side mirrors the right-arm branches, using leftShoulderPath.
            if (propertyName.Contains("LeftShoulder"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{anim.GetBoneTransform(HumanBodyBones.LeftShoulder).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftShoulder);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftUpperArm"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftUpperArm);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftLowerArm"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftLowerArm);
                return pathAndHumanBodyBone;
            }

            // Left hand is the parent segment for all left finger paths below.
            if (propertyName.Contains("LeftHand"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftHand);
                return pathAndHumanBodyBone;
            }

            // Legs hang directly under the hips, with no spine segments.
            if (propertyName.Contains("LeftUpperLeg"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftUpperLeg);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftLowerLeg"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftLowerLeg);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftFoot"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftFoot).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftFoot);
                return pathAndHumanBodyBone;
            }

            // The toe name ends the path; a mapped toe is guaranteed here because Convert skips
            // unmapped groups.
            if (propertyName.Contains("LeftToes"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftFoot).name}" +
                                              $"/{leftToesPath}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftToes);
                return pathAndHumanBodyBone;
            }

            // Right leg branches mirror the left ones.
            if (propertyName.Contains("RightUpperLeg"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightUpperLeg).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightUpperLeg);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightLowerLeg"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerLeg).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightLowerLeg);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightFoot"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightFoot).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightFoot);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightToes"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightUpperLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerLeg).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightFoot).name}" +
                                              $"/{rightToesPath}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightToes);
                return pathAndHumanBodyBone;
            }

            // Finger paths extend the full arm chain through the hand, one segment per joint from
            // proximal to distal.
            if (propertyName.Contains("LeftThumbProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftThumbProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftThumbIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftThumbIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftThumbDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftThumbDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftThumbDistal);

                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftIndexProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftIndexProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftIndexIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftIndexIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftIndexDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftIndexDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftIndexDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftMiddleProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftMiddleProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftMiddleIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftMiddleIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftMiddleDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftMiddleDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftMiddleDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftRingProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftRingProximal);

                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftRingIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftRingIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftRingDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftRingDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftRingDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftLittleProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftLittleProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftLittleIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftLittleIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("LeftLittleDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{leftShoulderPath}{anim.GetBoneTransform(HumanBodyBones.LeftUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.LeftLittleDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.LeftLittleDistal);
                return pathAndHumanBodyBone;
            }

            // Right finger paths mirror the left ones, built along the right arm.
            if (propertyName.Contains("RightThumbProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightThumbProximal);

                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightThumbIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightThumbIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightThumbDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightThumbDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightThumbDistal);

                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightIndexProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightIndexProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightIndexIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightIndexIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightIndexDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightIndexDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightIndexDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightMiddleProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightMiddleProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightMiddleIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightMiddleIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightMiddleDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightMiddleDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightMiddleDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightRingProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightRingProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightRingIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightRingIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightRingDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightRingDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightRingDistal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightLittleProximal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleProximal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightLittleProximal);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightLittleIntermediate"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleIntermediate).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightLittleIntermediate);
                return pathAndHumanBodyBone;
            }

            if (propertyName.Contains("RightLittleDistal"))
            {
                pathAndHumanBodyBone.Item1 += $"{anim.GetBoneTransform(HumanBodyBones.Hips).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.Spine).name}" +
                                              $"/{chestPath}{upperChestPath}{rightShoulderPath}{anim.GetBoneTransform(HumanBodyBones.RightUpperArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLowerArm).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightHand).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleProximal).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleIntermediate).name}" +
                                              $"/{anim.GetBoneTransform(HumanBodyBones.RightLittleDistal).name}";
                pathAndHumanBodyBone = ($"{pathAndHumanBodyBone.Item1}", HumanBodyBones.RightLittleDistal);
                return pathAndHumanBodyBone;
            }
            // Reached only for a name matching no branch; the returned null bone would fail the
            // HumanBodyBones cast in Convert.
            return pathAndHumanBodyBone;
        }

        /// <summary>
        /// Maps a group's first muscle index to its bone, following the group starts in
        /// KeyFrame.BoneMapping. For example, 24 maps to LeftLowerLeg, whose group covers muscles
        /// 24 and 25.
        /// </summary>
        private HumanBodyBones GetHumanBone(int muscleIdx)
        {
            switch (muscleIdx)
            {
                case 0 : return HumanBodyBones.Spine;
                case 3 : return HumanBodyBones.Chest;
                case 6 : return HumanBodyBones.UpperChest;
                case 9 : return HumanBodyBones.Neck;
                case 12 : return HumanBodyBones.Head;
                case 15 : return HumanBodyBones.LeftEye;
                case 17 : return HumanBodyBones.RightEye;
                case 19 : return HumanBodyBones.Jaw;
                case 21 : return HumanBodyBones.LeftUpperLeg;
                case 24 : return HumanBodyBones.LeftLowerLeg;
                case 26 : return HumanBodyBones.LeftFoot;
                case 28 : return HumanBodyBones.LeftToes;
                case 29 : return HumanBodyBones.RightUpperLeg;
                case 32 : return HumanBodyBones.RightLowerLeg;
                case 34 : return HumanBodyBones.RightFoot;
                case 36 : return HumanBodyBones.RightToes;
                case 37 : return HumanBodyBones.LeftShoulder;
                case 39 : return HumanBodyBones.LeftUpperArm;
                case 42 : return HumanBodyBones.LeftLowerArm;
                case 44 : return HumanBodyBones.LeftHand;
                case 46 : return HumanBodyBones.RightShoulder;
                case 48 : return HumanBodyBones.RightUpperArm;
                case 51 : return HumanBodyBones.RightLowerArm;
                case 53 : return HumanBodyBones.RightHand;
                case 55 : return HumanBodyBones.LeftThumbProximal;
                case 57 : return HumanBodyBones.LeftThumbIntermediate;
                case 58 : return HumanBodyBones.LeftThumbDistal;
                case 59 : return HumanBodyBones.LeftIndexProximal;
                case 61 : return HumanBodyBones.LeftIndexIntermediate;
                case 62 : return HumanBodyBones.LeftIndexDistal;
                case 63 : return HumanBodyBones.LeftMiddleProximal;
                case 65 : return HumanBodyBones.LeftMiddleIntermediate;
                case 66 : return HumanBodyBones.LeftMiddleDistal;
                case 67 : return HumanBodyBones.LeftRingProximal;
                case 69 : return HumanBodyBones.LeftRingIntermediate;
                case 70 : return HumanBodyBones.LeftRingDistal;
                case 71 : return HumanBodyBones.LeftLittleProximal;
                case 73 : return HumanBodyBones.LeftLittleIntermediate;
                case 74 : return HumanBodyBones.LeftLittleDistal;
                case 75 : return HumanBodyBones.RightThumbProximal;
                case 77 : return HumanBodyBones.RightThumbIntermediate;
                case 78 : return HumanBodyBones.RightThumbDistal;
                case 79 : return HumanBodyBones.RightIndexProximal;
                case 81 : return HumanBodyBones.RightIndexIntermediate;
                case 82 : return HumanBodyBones.RightIndexDistal;
                case 83 : return HumanBodyBones.RightMiddleProximal;
                case 85 : return HumanBodyBones.RightMiddleIntermediate;
                case 86 : return HumanBodyBones.RightMiddleDistal;
                case 87 : return HumanBodyBones.RightRingProximal;
                case 89 : return HumanBodyBones.RightRingIntermediate;
                case 90 : return HumanBodyBones.RightRingDistal;
                case 91 : return HumanBodyBones.RightLittleProximal;
                case 93 : return HumanBodyBones.RightLittleIntermediate;
                case 94 : return HumanBodyBones.RightLittleDistal;
                // Any index that is not a group start, including the members inside a group, falls
                // back to Hips.
                default : return HumanBodyBones.Hips;
            }
        }

        /// <summary>
        /// Returns Item2 of the BoneMapping entry whose muscle index equals mIdx. Since every index
        /// appears once, table order does not change the result; for example, 39 gives 3 and 57
        /// gives 1.
        /// </summary>
        private int GetMuscleNum(int mIdx)
        {
            foreach (var data in KeyFrame.BoneMapping)
            {
                if (mIdx == data.Value.Item1) return data.Value.Item2;
            }
            // An index not present in BoneMapping gives 0; Convert only asks for group starts,
            // which are all present.
            return 0;
        }
    }
}

/*
 * Bakes humanoid muscle-driven animation clips into legacy clips made of per-bone Transform and
 * blend-shape curves, by playing each clip on an avatar and reading back the posed bones.
 * ConvertAnimation drives the work, one clip at a time. Init wires a temporary AnimatorController
 * holding the clip onto a shared instance of HumanoidObj. Convert then splits the clip's bindings
 * into blend-shape, IK and FK groups, EvaluateCurve samples the animator once per frame, and the
 * samples become linear-keyed curves. The instance, animator, IK helper and controller path are
 * fields shared by these steps, so Init must run before Convert for each clip. All the stepwise
 * methods are coroutines that report through the editor progress bar and return results as their
 * last yielded value.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEditor.Animations;
using UnityEngine;
using UnityEngine.Profiling;
using System;
using System.Linq;
using System.Collections;
using ALVERIX.VketCloudSDK.Core;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Callers set HumanoidObj, Root, TargetAnimations and EnableIKs before driving
    /// ConvertAnimation as a coroutine.
    /// </summary>
    [ExecuteInEditMode]
    public class HEMAnimationConverter
    {
        public EditorWindow Window;
        public string AssetPath = "";
        /// <summary>
        /// This is the progress-bar title, rewritten for each clip with its name and 1-based
        /// position, e.g. "(2/5)".
        /// </summary>
        public string Title = string.Empty;
        /// <summary>
        /// Binding paths are computed relative to Root's parent, so they begin with Root's own
        /// name.
        /// </summary>
        public Transform Root;
        /// <summary>
        /// This is either a prefab asset, which gets instantiated, or a scene object, which is
        /// animated in place; its name is stripped from computed paths.
        /// </summary>
        public GameObject HumanoidObj;
        public AnimationClip[] TargetAnimations;
        /// <summary>
        /// Entry i holds [hand IK, foot IK] for clip i, so the list must be at least as long as
        /// TargetAnimations and each entry must have two elements.
        /// </summary>
        public List<bool[]> EnableIKs;
        public bool EnableIK = false;

        /// <summary>
        /// Its length (3) is also the offset where rotation components start in the combined
        /// seven-slot arrays.
        /// </summary>
        public string[] PropXYZ = new string[]{
            ".x", ".y", ".z"
        };

        /// <summary>
        /// A suffix's index here is the component index used with localRotation[i] and in the IK
        /// slot arithmetic.
        /// </summary>
        public string[] PropXYZW = new string[]{
            ".x", ".y", ".z", ".w"
        };

        /// <summary>
        /// These are the prefixes of the IK curve property names; GetIKCurves treats "Root" as the
        /// Hips bone.
        /// </summary>
        public string[] IKNames = new string[]{
            "Root",
            nameof(HumanBodyBones.LeftHand),
            nameof(HumanBodyBones.LeftFoot),
            nameof(HumanBodyBones.RightHand),
            nameof(HumanBodyBones.RightFoot)
        };

        /// <summary>
        /// Init writes this controller asset and both cleanup paths delete it.
        /// </summary>
        private const string ANIMATION_CONTROLLER_PATH = "Assets/test.controller";
        /// <summary>
        /// It is created by the first Init and reused for every later clip.
        /// </summary>
        private GameObject _humanoidInstance;
        private Animator _anim;
        private HumanPoseHandler _handler;
        private HumanPose _humanPose;
        private AnimationClip _convertedAnimation;
        private IKSetter _ikSetter;

        /// <summary>
        /// Coroutine: yields null for each skipped clip, yields each per-clip enumerator, and
        /// finally yields the list of converted clips. Init cleans up and rethrows its exceptions,
        /// so a failure ends the whole loop.
        /// </summary>
        public IEnumerator ConvertAnimation()
        {
            var clips = new List<AnimationClip>();
            for (int i = 0; i < TargetAnimations.Length; i++)
            {
                var clip = TargetAnimations[i];
                if(clip == null){ yield return null; continue; }
                // Init either returns true or throws.
                if (!Init(clip, EnableIKs[i][0], EnableIKs[i][1])) { yield return null; continue; }

                Title = string.Format("HEMAnimationConverter Convert {0} ({1}/{2})", clip.name, i + 1, TargetAnimations.Length);
                // task.Current is read after yielding, which relies on the runner driving the
                // nested enumerator to its end so that Current holds the clip it last yielded.
                var task = Convert(clip);
                yield return task;
                if (task.Current != null)
                    clips.Add(task.Current as AnimationClip);
            }
            // Runs only after every clip, so the instance and the temporary controller are shared
            // across clips. When HumanoidObj is not a prefab asset, the instance is the scene
            // object itself and is kept.
            if (_humanoidInstance != HumanoidObj) GameObject.DestroyImmediate(_humanoidInstance);
            AssetDatabase.DeleteAsset(ANIMATION_CONTROLLER_PATH);
            yield return clips;
        }

        /// <summary>
        /// Prepares the shared instance and a controller holding only this clip, and sets the IK
        /// weights. It then places the instance at the origin and resets it to the rest pose.
        /// </summary>
        private bool Init(AnimationClip clip, bool handIK, bool footIK)
        {
            if (_humanoidInstance == null)
            {
                if (PrefabUtility.IsPartOfPrefabAsset(HumanoidObj))
                {
                    _humanoidInstance = PrefabUtility.InstantiatePrefab(HumanoidObj) as GameObject;
                }
                else
                {
                    _humanoidInstance = HumanoidObj;
                }

                // An IKSetter is added when none exists; its hand and foot weights are set per
                // clip below.
                if (!_humanoidInstance.TryGetComponent(out _ikSetter))
                {
                    _ikSetter = _humanoidInstance.AddComponent<IKSetter>();
                }
            }

            try
            {
                if (!_humanoidInstance.TryGetComponent<Animator>(out _anim))
                    throw new Exception(TranslationDatabase.GetTranslation("HEMAnimationConverter_SelectAnimationWarning"));
                const int layerIdx = 0;
                // The controller is created at the same fixed path for every clip.
                var controller = AnimatorController.CreateAnimatorControllerAtPath(ANIMATION_CONTROLLER_PATH);
                // layers returns a copy, so the edited array must be assigned back for the IK pass
                // flag to take effect.
                var layer = controller.layers;
                layer[layerIdx].iKPass = true;
                controller.layers = layer;

                // AddMotion puts the clip into a state on layer 0, which EvaluateCurve replays
                // through the animator's current state.
                var state = controller.AddMotion(clip);

                _ikSetter.HandWeight = handIK ? 1 : 0;
                _ikSetter.FootWeight = footIK ? 1 : 0;
                _anim.runtimeAnimatorController = controller;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                EditorUtility.DisplayDialog(TranslationDatabase.GetTranslation("HEMAnimationConverter_WindowTitle"), e.Message, "OK");
                if (_humanoidInstance != HumanoidObj) GameObject.DestroyImmediate(_humanoidInstance);
                AssetDatabase.DeleteAsset(ANIMATION_CONTROLLER_PATH);
                throw;
            }

            // Placing the instance at the origin keeps the world-space hip position sampled later
            // free of the object's scene offset.
            _humanoidInstance.transform.position = Vector3.zero;

            _handler = new HumanPoseHandler(_anim.avatar, _anim.transform);
            _handler.GetHumanPose(ref _humanPose);
            _convertedAnimation = new AnimationClip
            {
                legacy = true,
                frameRate = clip.frameRate
            };

            ForceTPose();

            return true;
        }

        /// <summary>
        /// Restores the rest pose stored in the avatar's skeleton description, matching skeleton
        /// entries to humanoid bones by transform name. Only Hips also gets its position reset. It
        /// runs at setup and again after sampling.
        /// </summary>
        private void ForceTPose()
        {
            if (!_humanoidInstance) return;
            if (!_anim) return;
            if (!_anim.avatar) return;
            var skeltons = _anim.avatar?.humanDescription.skeleton;
            foreach (var skl in skeltons)
            {
                foreach (HumanBodyBones hBone in Enum.GetValues(typeof(HumanBodyBones)))
                {
                    // LastBone marks the end of the enum and is not a real bone.
                    if (hBone == HumanBodyBones.LastBone) continue;
                    Transform bone = _anim.GetBoneTransform(hBone);
                    if (bone == null) continue;
                    if (skl.name == bone.name)
                    {
                        if (hBone == HumanBodyBones.Hips)
                            bone.localPosition = skl.position;
                        bone.localRotation = skl.rotation;
                        // The search for this skeleton entry stops at the first bone with the same
                        // name.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the clip's bindings, samples the posed avatar per frame, then transposes the
        /// per-frame value arrays into one curve per property. It yields a new legacy clip named
        /// after the source.
        /// </summary>
        private IEnumerator Convert(AnimationClip srcClip)
        {
            EditorUtility.DisplayProgressBar(Title, "Start Initialize", 0f);
            var binds = AnimationUtility.GetCurveBindings(srcClip);
            // Seven slots: indices 0-2 are position x/y/z and 3-6 are rotation x/y/z/w.
            var propTR = PropXYZ.Concat(PropXYZW).ToArray();
            var muscleCurves = new Dictionary<string, AnimationCurve[]>();
            var boneCurves = new Dictionary<string, AnimationCurve[]>();
            var HipCurves = new Dictionary<string, AnimationCurve[]>();
            // Humanoid names in the avatar's own mapping order; a position in this array indexes
            // humanDescription.human.
            var boneMap = _anim.avatar.humanDescription.human.Select(human => human.humanName).ToArray();

            // Each extractor trims the bindings it consumes from binds; GetFKCurves finds the
            // muscle bindings that are left by name.
            var bsCurves = GetBlendShapeCurves(ref binds, srcClip);
            var ikCurves = GetIKCurves(ref binds, srcClip, boneMap, propTR);
            var fkCurves = GetFKCurves(ref binds, srcClip, boneMap);

            var task = EvaluateCurve(binds, srcClip, fkCurves, ikCurves, bsCurves, propTR);

            yield return task;

            var posePerFrame = task.Current as Dictionary<float, PoseInfo[]>;
            // Every frame's array has the same length and order (hips, then bones, then blend
            // shapes), so slot i is the same property in every frame.
            var crvsNum = posePerFrame.Values.First().Length;
            var cnvAnimCrvsInfo = new (string, Type, string, AnimationCurve)[crvsNum];
            int f = 0;
            foreach (var time in posePerFrame.Keys)
            {
                var curProgress = f / (float)posePerFrame.Keys.Count;
                for (int i = 0; i < crvsNum; i++)
                {
                    var crvInfo = posePerFrame[time][i];
                    EditorUtility.DisplayProgressBar(Title,
                        $"Create Animation Curve at {f} frame. {crvInfo.Path.Split('/').Last()}.{crvInfo.Property}",
                        curProgress);
                    // Frame 0 is sampled at time 0, and it creates the curve that later frames add
                    // keys to.
                    if (time == 0)
                    {
                        cnvAnimCrvsInfo[i] = (crvInfo.Path, crvInfo.Type, crvInfo.Property, new AnimationCurve());
                    }

                    int keyIdx = cnvAnimCrvsInfo[i].Item4.AddKey(time, crvInfo.Value);
                    // Linear tangents on both sides make the curve interpolate straight between
                    // the baked samples.
                    AnimationUtility.SetKeyLeftTangentMode(cnvAnimCrvsInfo[i].Item4, keyIdx,
                        AnimationUtility.TangentMode.Linear);
                    AnimationUtility.SetKeyRightTangentMode(cnvAnimCrvsInfo[i].Item4, keyIdx,
                        AnimationUtility.TangentMode.Linear);
                }

                f++;
            }

            f = 0;
            var newClip = new AnimationClip
            {
                name = srcClip.name,
                legacy = true,
                frameRate = srcClip.frameRate
            };
            foreach (var (path, type, property, curve) in cnvAnimCrvsInfo)
            {
                EditorUtility.DisplayProgressBar(Title,
                    "Save Curve " + path.Split('/').Last() + "." + property,
                    (float)f / cnvAnimCrvsInfo.Length);
                newClip.SetCurve(path, type, property, curve);
                f++;
            }

            yield return newClip;
        }

        /// <summary>
        /// Samples the animator once per frame and returns a map from sample time to every value
        /// read at that time. The hip contributes position and rotation, and other mapped bones
        /// contribute only local rotation. Blend shapes are evaluated directly from their source
        /// curves.
        /// </summary>
        private IEnumerator EvaluateCurve(EditorCurveBinding[] binds, AnimationClip clip,
            Dictionary<string, MuscleCurve> fkCurves, Dictionary<string, MuscleCurve> ikCurves,
            Dictionary<string, MuscleCurve> bsCurves, string[] propTR)
        {
            var frameRate = clip.frameRate;
            // For example, 1 s at 30 fps gives 30, so the loop takes 31 samples at 0, 1/30, ..., 1
            // s; a 1.01 s clip gives 31 and a last sample time of 1.033 s.
            var frames = Mathf.CeilToInt(clip.length * frameRate);
            var skeltons = _anim.avatar.humanDescription.skeleton.Select(skl => skl.name);
            var posePerFrame = new Dictionary<float, PoseInfo[]>();
            for (int f = 0; f <= frames; f++)
            {
                EditorUtility.DisplayProgressBar(Title, $"Evaluate Curve at {f:d3} frame",
                    ((float)f) / frames);
                var time = f / frameRate;
                var normalizedTime = time / clip.length;
                // Replays layer 0's current state at the normalized time; frame 15 of a 1 s, 30
                // fps clip gives 0.5.
                _anim.Play(_anim.GetCurrentAnimatorStateInfo(0).fullPathHash, 0, normalizedTime);
                // Sampling is done by seeking with Play and then forcing an Update that does not
                // advance past the seeked time. A zero-length clip makes normalizedTime NaN.
                _anim.Update(0);

                // The bones are read only after this yield, once the runner resumes the coroutine.
                yield return null;
                var hipBone = _anim.GetBoneTransform(HumanBodyBones.Hips);
                var hipPath = GetAnimationBonePath(hipBone);
                var poses = GetCurrentPose(hipPath, hipBone, propTR);
                // The loop starts at 1 because index 0 is Hips, already added with position and
                // rotation. HumanTrait's bone order follows HumanBodyBones, so j serves as both
                // indexes.
                for (var j = 1; j < HumanTrait.BoneCount; j++)
                {
                    var bone = _anim.GetBoneTransform((HumanBodyBones)j);
                    if (bone == null) continue;
                    var fkKey = HumanTrait.BoneName[j];
                    if (!fkCurves.ContainsKey(fkKey))
                    {
                        Debug.Log("FKCurves has no " + fkKey);
                        continue;
                    }

                    // A bone whose path already has poses, such as the hips, is skipped so that no
                    // property is keyed twice in one frame.
                    var hasPoseKey = false;
                    foreach (var pose in poses)
                    {
                        hasPoseKey = pose.Path == fkCurves[fkKey].Path;
                        if (hasPoseKey)
                        {
                            break;
                        }
                    }

                    if (hasPoseKey) continue;
                    // Only the path comes from fkCurves; the rotation is read from the bone as
                    // posed by the animator, not from the stored muscle curves.
                    var path = fkCurves[fkKey].Path;
                    for (var propIdx = 0; propIdx < PropXYZW.Length; propIdx++)
                    {
                        var value = bone.localRotation[propIdx];
                        var name = $"localRotation{PropXYZW[propIdx]}";
                        var pose = new PoseInfo(name, path, typeof(Transform), value);
                        poses.Add(pose);
                    }
                }

                var splitter = new[] { "]." };
                foreach (var boneName in bsCurves.Keys)
                {
                    // Keys look like "[path].property", so splitting on "]." leaves the property,
                    // e.g. "[Body].blendShape.Smile" gives "blendShape.Smile".
                    var name = boneName.Split(splitter, StringSplitOptions.None)[1];
                    for (int propIdx = 0; propIdx < bsCurves[boneName].Curves.Length; propIdx++)
                    {
                        var value = bsCurves[boneName].Curves[propIdx].Evaluate(time);
                        var pose = new PoseInfo(name, bsCurves[boneName].Path, bsCurves[boneName].Type, value);
                        poses.Add(pose);
                    }
                }

                // Each frame has a distinct time, so Add never meets a duplicate key.
                posePerFrame.Add(time, poses.ToArray());
            }

            // Leaves the instance in its rest pose once sampling is done.
            ForceTPose();
            yield return posePerFrame;
        }


        /// <summary>
        /// Builds one PoseInfo per entry of props. Slots below PropXYZ.Length read the world
        /// position and later slots read the world rotation, both stored under
        /// localPosition/localRotation names.
        /// </summary>
        private List<PoseInfo> GetCurrentPose(string path, Transform trans, string[] props)
        {
            var poses = new List<PoseInfo>();
            for (var i = 0; i < props.Length; i++)
            {
                float value;
                string name;
                if (i < PropXYZ.Length)
                {
                    value = trans.position[i];
                    name = $"localPosition{props[i]}";
                }
                else
                {
                    var idx = i - PropXYZ.Length;
                    value = trans.rotation[idx];
                    name = $"localRotation{props[i]}";
                }
            
                var pose = new PoseInfo(name, path, typeof(Transform), value);
                poses.Add(pose);
            }

            return poses;
        }


        /// <summary>
        /// Moves every SkinnedMeshRenderer binding (blend-shape weight) out of binds into a map
        /// keyed "[path].property", with one curve per entry.
        /// </summary>
        private Dictionary<string, MuscleCurve> GetBlendShapeCurves(ref EditorCurveBinding[] binds, AnimationClip clip)
        {
            var removeIdxs = new List<int>();
            var srcBinds = new List<EditorCurveBinding>(binds);
            var bsCurves = new Dictionary<string, MuscleCurve>();
            for (int i = 0; i < binds.Length; i++)
            {
                EditorUtility.DisplayProgressBar(Title, "Search BlendShape Curve", ((float)(i) / ((float)binds.Length)));
                if (binds[i].type != typeof(SkinnedMeshRenderer)) continue;
                    var key = $"[{binds[i].path}].{binds[i].propertyName}";
                bsCurves.Add(key, new MuscleCurve(binds[i].path, binds[i].type, new AnimationCurve[] { AnimationUtility.GetEditorCurve(clip, binds[i]) }));
                removeIdxs.Add(i);
            }

            // The list is rebuilt from the untouched copy, so removal by index is not shifted by
            // earlier removals.
            binds = srcBinds.Where((crv, idx) => !removeIdxs.Contains(idx)).ToArray();
            return bsCurves;
        }

        /// <summary>
        /// Adds one entry per human bone the avatar maps, keyed by HumanTrait bone name. Each entry
        /// holds the bone's animation path and three curves, one per muscle axis.
        /// </summary>
        private Dictionary<string, MuscleCurve> GetFKCurves(ref EditorCurveBinding[] binds, AnimationClip clip, string[] boneMaps)
        {
            var fkCurves = new Dictionary<string, MuscleCurve>();
            for (int boneIdx = 0; boneIdx < HumanTrait.BoneCount; boneIdx++)
            {
                EditorUtility.DisplayProgressBar(Title, "Search FK Curve " + HumanTrait.BoneName[boneIdx], ((float)(boneIdx) / ((float)HumanTrait.BoneCount)));
                var uniBoneIdx = GetHumanBoneIndex(boneMaps, boneIdx);
                if (uniBoneIdx == -1)
                {
                    Debug.Log("No mapped bone: " + HumanTrait.BoneName[boneIdx]);
                    continue;
                }

                var unityName = _anim.avatar.humanDescription.human[uniBoneIdx].boneName;
                var path = GetAnimationBonePath(_anim.GetBoneTransform((HumanBodyBones)boneIdx));
                for (int axisIdx = 0; axisIdx < PropXYZ.Length; axisIdx++)
                {
                    // Gives -1 when the bone has no muscle on this axis or the clip does not animate
                    // it; that axis then gets an empty curve. The binding is found by the muscle's
                    // name, whose finger names read "Left Thumb 1 Stretched" where the binding reads
                    // "LeftHand.Thumb.1 Stretched".
                    var muscleIdx = HumanTrait.MuscleFromBone(boneIdx, axisIdx);
                    var bindIdx = muscleIdx == -1 ? -1 : Array.FindIndex(binds, b => b.propertyName.Replace("Hand.", " ").Replace('.', ' ') == HumanTrait.MuscleName[muscleIdx]);
                    if (!fkCurves.ContainsKey(HumanTrait.BoneName[boneIdx]))
                    {
                        // The entry is created only on axis 0, so its type comes from the binding
                        // matched there; it is null when that axis has no muscle or binding.
                        Type tempType = bindIdx == -1 ? null : binds[bindIdx].type;
                        fkCurves.Add(HumanTrait.BoneName[boneIdx], new MuscleCurve(path, tempType, new AnimationCurve[PropXYZ.Length]));
                    }

                    if (bindIdx == -1)
                    {
                        fkCurves[HumanTrait.BoneName[boneIdx]].Curves[axisIdx] = new AnimationCurve();
                    }
                    else
                    {
                        fkCurves[HumanTrait.BoneName[boneIdx]].Curves[axisIdx] = AnimationUtility.GetEditorCurve(clip, binds[bindIdx]);
                    }
                }
            }

            return fkCurves;
        }

        /// <summary>
        /// Returns where bone i's name sits in the avatar's mapping array, or -1 when the avatar
        /// does not map it; the result is not a HumanBodyBones value.
        /// </summary>
        private int GetHumanBoneIndex(string[] boneMaps, int i)
        {
            return Array.IndexOf(boneMaps, HumanTrait.BoneName[i]);
        }

        /// <summary>
        /// Collects root and IK goal curves, such as "RootT.x" or "LeftHandQ.w", into seven-slot
        /// MuscleCurves keyed by the bone's transform name, and removes them from binds.
        /// </summary>
        private Dictionary<string, MuscleCurve> GetIKCurves(ref EditorCurveBinding[] binds, AnimationClip clip, string[] boneMap, string[] TRProps)
        {
            var srcBinds = new List<EditorCurveBinding>(binds);
            var ikCurves = new Dictionary<string, MuscleCurve>();
            var hipHumanName = HumanBodyBones.Hips.ToString();
            var removeIdxs = new List<int>();
            for (int binIdx = 0; binIdx < binds.Length; binIdx++)
            {
                EditorUtility.DisplayProgressBar(Title, "Search IK Curve " + binds[binIdx].propertyName, ((float)(binIdx) / ((float)binds.Length)));
                // ⚠:propertyNameの末尾にuniIdxが付く前提があります。違う場合はRemoveIdx = 0になります。
                var uniIdxPos = binds[binIdx].propertyName.Length - 3;
                // Strips the three-character suffix and maps "Root" to "Hips": "RootT.x" gives
                // "Hips" and "LeftFootQ.w" gives "LeftFoot". Names that do not parse as
                // HumanBodyBones are skipped.
                var propName = binds[binIdx].propertyName.Substring(0, uniIdxPos).Replace(IKNames[0], hipHumanName);
                if (!Enum.TryParse<HumanBodyBones>(propName, out var humanBone)) continue;
                var uniBoneIdx = GetHumanBoneIndex(boneMap, (int)humanBone);
                if (uniBoneIdx == -1) 
                    continue;
                
                var humanName = _anim.avatar.humanDescription.human[uniBoneIdx].humanName;
                if (!IKNames.Contains(humanName.Replace(hipHumanName, IKNames[0]))) 
                    continue;
                
                var unityName = _anim.avatar.humanDescription.human[uniBoneIdx].boneName;
                if (ikCurves.ContainsKey(unityName)) 
                    continue;
                
                var path = GetAnimationBonePath(_anim.GetBoneTransform(humanBone));
                var mcrv = new MuscleCurve(path, binds[binIdx].type, new AnimationCurve[TRProps.Length]);
                var tempPropName = binds[binIdx].propertyName.Substring(0, uniIdxPos);
                // This loop consumes consecutive bindings sharing the prefix, so the seven T/Q
                // components of one goal must be adjacent in binds.
                for (int propIdx = 0; propIdx < mcrv.Curves.Length; propIdx++)
                {
                    if (!binds[binIdx].propertyName.Contains(tempPropName))
                    {
                        binIdx--;
                        break;
                    }

                    var tempProp = binds[binIdx].propertyName.Substring(uniIdxPos).Split('.');
                    var propArrayIndex = 0;
                    // "T" goes to slots 0-2 and anything else to 3-6: "T.y" maps to 1, and "Q.w"
                    // maps to 3+3 = 6.
                    if (tempProp[0] != "T") propArrayIndex = PropXYZ.Length;
                    propArrayIndex += Array.IndexOf(PropXYZW, "." + tempProp[1]);
                    mcrv.Curves[propArrayIndex] = AnimationUtility.GetEditorCurve(clip, binds[binIdx]);
                    removeIdxs.Add(binIdx);
                    binIdx++;
                }
                // After seven components binIdx points past the group, and stepping back lets the
                // outer increment land on the next binding. A group that ends early has its last
                // binding revisited once, which the ContainsKey check skips.
                binIdx--;

                ikCurves.Add(unityName, mcrv);
                // There are only five goal names, so the scan stops once all are found.
                if (ikCurves.Count >= IKNames.Length)
                {
                    break;
                }
            }

            binds = srcBinds.Where((crv, idx) => !removeIdxs.Contains(idx)).ToArray();
            return ikCurves;
        }

        /// <summary>
        /// With Root "Armature" under the instance, a bone path reads "Armature/Hips/..."; every
        /// "HumanoidObj-name/" segment is removed, and a null Root passes null as the base.
        /// </summary>
        private string GetAnimationBonePath(Transform bone)
        {
            var start = Root == null ? Root : Root.parent;
            var path = AnimationUtility.CalculateTransformPath(bone, start);
            return path.Replace(HumanoidObj.name + "/", "");
        }
    }
}

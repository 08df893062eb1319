/*
 * Gathers a Unity object's humanoid bone mapping and animation clips into the HEM clip structures
 * an HEO exporter consumes. The constructor flattens the HEO object tree and the Unity GameObject
 * tree depth-first, parent before children, into two lists. Initialize pairs the lists by index to
 * map each humanoid bone to its HEO object. It then takes clips from a legacy Animation component
 * or else from the Animator's controller, and copies each clip's curves keyframe by keyframe into
 * CHEMClip objects.
 */
using HEMExporter.HEM;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using System.Collections.Generic;
using System.Numerics;
using UnityEditor;
using UnityEngine;
using Vector3 = System.Numerics.Vector3;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class HEOAnimator : IHEOAnimatorComponent
    {
        public List<IHEMClip> hemClipList { get; set; }
        public Dictionary<HEOHumanBodyBones, CHEOGameObject> heoBoneList { get; set; }
        public Dictionary<string, (int, bool)> heoNonHumanBoneList { get; set; }
        public Dictionary<int, List<(Vector3, float)>> heoColliderGroups { get; set; }
        public bool hasSpringBone { get; set; }
        public float stiffnessForce { get; set; }
        public float gravityPower { get; set; }
        public float dragForce { get; set; }
        public float hitRadius { get; set; }
        public bool isHuman { get; set; }

        public CHEOGameObject heoGameObject { get; set; } = null;
        private readonly GameObject gameObject = null;
        /// <summary>
        /// Filled in the same traversal order as m_GameObjectList; index j must name the same node
        /// in both, which holds only when the two trees share a shape.
        /// </summary>
        private readonly List<CHEOGameObject> m_HEOGameObjectList = new List<CHEOGameObject>();
        private readonly List<GameObject> m_GameObjectList = new List<GameObject>();

        public HEOAnimator(CHEOGameObject heoGameObject_, GameObject gameObject_)
        {
            heoGameObject = heoGameObject_;
            gameObject = gameObject_;

            if (heoGameObject != null)
            {
                FindHEOGameObject(heoGameObject);
            }
            if (gameObject != null)
            {
                FindGameObject(gameObject);
            }
        }

        /// <summary>
        /// Adds a node and then its children recursively, so the list is in depth-first pre-order.
        /// </summary>
        private void FindHEOGameObject(CHEOGameObject heoGameObject)
        {
            m_HEOGameObjectList.Add(heoGameObject);
            for (int i = 0; i < heoGameObject.GetChildObjectList().Count; i++)
            {
                FindHEOGameObject(heoGameObject.GetChildObjectList()[i]);
            }
        }

        /// <summary>
        /// Same pre-order walk over Unity children, keeping indexes aligned with
        /// m_HEOGameObjectList.
        /// </summary>
        private void FindGameObject(GameObject gameObject)
        {
            m_GameObjectList.Add(gameObject);
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                FindGameObject(gameObject.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Resets both output collections, so repeated calls rebuild them rather than append.
        /// </summary>
        public void Initialize()
        {
            hemClipList = new List<IHEMClip>();
            heoBoneList = new Dictionary<HEOHumanBodyBones, CHEOGameObject>();

            // Requires the gameObject given to the constructor; the Animator is looked up on that
            // object only, not its children.
            Animator animator = gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                // Covers HumanBodyBones values from 0 up to, but not including, LastBone. Bones
                // the avatar lacks are skipped.
                for (int i = 0; i < (int)HumanBodyBones.LastBone; i++)
                {
                    Transform tr = animator.GetBoneTransform((HumanBodyBones)i);
                    if (tr == null)
                    {
                        continue;
                    }

                    // A linear scan finds the Unity object's index, and that index selects the HEO
                    // object.
                    for (int j = 0; j < m_GameObjectList.Count; j++)
                    {
                        if (m_GameObjectList[j] == tr.gameObject)
                        {
                            heoBoneList.Add((HEOHumanBodyBones)i, m_HEOGameObjectList[j]);
                        }
                    }
                }
            }

            List<AnimationClip> animationClips = new List<AnimationClip>();
            // A legacy Animation component takes precedence; the Animator's controller is
            // consulted only when it is absent.
            Animation animation = gameObject.GetComponent<Animation>();
            if (animation != null)
            {
                foreach (AnimationState state in animation)
                {
                    animationClips.Add(state.clip);
                }
            }
            else
            {
                RuntimeAnimatorController runtimeAnimatorController = animator.runtimeAnimatorController;
                if (runtimeAnimatorController == null)
                {
                    Debug.Log("animator.runtimeAnimatorController is null");
                    // Returns before any clip conversion, though the bone mapping above has
                    // already been filled.
                    return;
                }

                // The controller lists a clip once per state that uses it; each clip is taken once.
                foreach (AnimationClip animationClip in runtimeAnimatorController.animationClips)
                {
                    if (!animationClips.Contains(animationClip)) animationClips.Add(animationClip);
                }
            }

            foreach (var item in animationClips)
            {
                ConvertToHEMClip(item);
            }
        }

        private void ConvertToHEMClip(AnimationClip clip)
        {
            List<CHEMCurveBinding> bindings = new List<CHEMCurveBinding>();
            Dictionary<CHEMCurveBinding, CHEMCurve> propertyValueMappings = new Dictionary<CHEMCurveBinding, CHEMCurve>();

            // GetCurveBindings returns float curves only; object-reference curves are not copied.
            EditorCurveBinding[] curveBindings = AnimationUtility.GetCurveBindings(clip);
            foreach (EditorCurveBinding binding in curveBindings)
            {
                // The constructor takes the property name first and the path second.
                CHEMCurveBinding tmpBinding = new CHEMCurveBinding(binding.propertyName, binding.path);
                bindings.Add(tmpBinding);

                AnimationCurve curve = AnimationUtility.GetEditorCurve(clip, binding);

                List<CHEMKeyframe> keyframes = new List<CHEMKeyframe>();
                foreach (Keyframe keyframe in curve.keys)
                {
                    // Copies tangents, weights, time, value and weighted mode, so the curve shape
                    // is kept exactly.
                    CHEMKeyframe tmpKeyframe = new CHEMKeyframe(
                        keyframe.inTangent,
                        keyframe.inWeight,
                        keyframe.outTangent,
                        keyframe.outWeight,
                        keyframe.time,
                        keyframe.value,
                        keyframe.weightedMode
                    );
                    keyframes.Add(tmpKeyframe);
                }

                CHEMCurve chemCurve = new CHEMCurve(keyframes);
                propertyValueMappings.Add(tmpBinding, chemCurve);
            }

            // Bindings keep Unity's binding order, and each maps to its copied curve.
            CHEMClip hemClip = new CHEMClip(clip.name, bindings, propertyValueMappings);
            hemClipList.Add(hemClip);
        }

        /// <summary>
        /// Forwards the interface call so callers holding an IHEOComponent run the same
        /// initialization.
        /// </summary>
        void IHEOComponent.Initialize()
        {
            Initialize();
        }
    }
}

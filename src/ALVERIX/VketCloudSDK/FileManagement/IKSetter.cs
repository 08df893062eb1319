/*
 * Sets inverse kinematics weights on the GameObject's Animator during each IK pass, in edit mode
 * as well as play mode. HandWeight drives both hands' position, rotation and elbow hint weights,
 * and FootWeight does the same for the feet and knees.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [ExecuteInEditMode]
    public class IKSetter : MonoBehaviour
    {
        private Animator _animator;
        public float HandWeight = 1;
        public float FootWeight = 1;

        private void Awake()
        {
            // The Animator is cached once here; OnAnimatorIK uses it on every IK pass.
            TryGetComponent(out _animator);
        }

        /// <summary>
        /// Unity calls this only for Animator layers that have IK Pass enabled.
        /// </summary>
        private void OnAnimatorIK()
        {
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, HandWeight);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, HandWeight);
            _animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, HandWeight);

            _animator.SetIKPositionWeight(AvatarIKGoal.RightHand, HandWeight);
            _animator.SetIKRotationWeight(AvatarIKGoal.RightHand, HandWeight);
            _animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, HandWeight);

            _animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, FootWeight);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, FootWeight);
            _animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee, FootWeight);

            _animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, FootWeight);
            _animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, FootWeight);
            _animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee, FootWeight);
        }
    }
}

/*
 * Spins its object step by step and can restore the pose it had before spinning began. The first
 * Draw records that pose, and ResetRotation does nothing until then.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class ScenePreviewRotation : MonoBehaviour
    {
        private Quaternion? _initialRotation;

        public void Draw(Vector3 rotation)
        {
            if (!_initialRotation.HasValue)
            {
                Initialize();
            }

            // rotation is in degrees per second: (0, 90, 0) over a 0.02 s frame turns 1.8°, and
            // left-multiplying applies it about world axes.
            var targetRotation = Quaternion.Euler(rotation * Time.deltaTime) * gameObject.transform.rotation;
            gameObject.transform.rotation = targetRotation;
        }

        private void Initialize()
        {
            _initialRotation = gameObject.transform.rotation;
        }
        
        public void ResetRotation()
        {
            if (!_initialRotation.HasValue) return;
            gameObject.transform.rotation = _initialRotation.Value;
        }

        /// <summary>
        /// Removes only this component; the GameObject stays.
        /// </summary>
        public void DestroySelf()
        {
            DestroyImmediate(this);
        }
    }
}

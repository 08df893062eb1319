/*
 * Spins its game object every frame at RotatePerSec, in degrees per second per Euler axis, and
 * offers that rate to the exporter as a System.Numerics vector through m_RotatePerSec.
 */
using HEOExporter.HEOComponent;
using Newtonsoft.Json;
using UnityEngine;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node Rotate Animation")]
    public class HEOAnimation : MonoBehaviour, IHEORotateAnimationComponent
    {
        [UnityEngine.HideInInspector] [SerializeField]
        private Vector3 _m_rotatePerSec;
        
        [UnityEngine.HideInInspector , JsonIgnore]
        public bool ScenePreview = false;
        [UnityEngine.HideInInspector,JsonIgnore] public Vector3 SourceRotation;

        [UnityEngine.HideInInspector,SerializeField] public Vector3 RotatePerSec;
        public System.Numerics.Vector3 m_RotatePerSec
        {
            get => new System.Numerics.Vector3(RotatePerSec.x,RotatePerSec.y,RotatePerSec.z);
            set => RotatePerSec = new UnityEngine.Vector3(value.X, value.Y, value.Z);
        }

        private void Update()
        {
             // Multiplying the frame's Euler step on the left turns the object about world axes;
             // RotatePerSec (0, 90, 0) over a 0.02 s frame turns it 1.8 degrees about world Y.
             gameObject.transform.rotation =Quaternion.Euler(RotatePerSec * Time.deltaTime) * gameObject.transform.rotation ;
        }

        private void Reset()
        {
            // When getLogin returns false the component deletes itself at once.
            if (!ALVERIX.VketCloudSDK.Core.LoginManager.getLogin()) DestroyImmediate(this);
        }

        public void Initialize()
        {
        }
    }
}

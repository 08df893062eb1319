/*
 * Holds a collider node's export settings (type, target, physics flags, mass, restitution,
 * cross-over, extrusion and grounding) in hidden serialized fields, each mirrored through an m_
 * property of IHEOColliderComponent. Initialize reads the Unity box, sphere, mesh and capsule
 * colliders on the same object and builds the matching HEO collider for each one found, converting
 * UnityEngine vectors into System.Numerics vectors. A collider kind absent from the object leaves
 * its HEO property as it was, which is null unless it was set earlier.
 */
using UnityEngine;
using HEOExporter.Common;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace heliodor
{
    [AddComponentMenu("VKC Node/VKC Node Collider")]
    public class HEOCollider : MonoBehaviour, IHEOColliderComponent
    {
        [HideInInspector] public EHEOColliderType colliderType = EHEOColliderType.Enter;
        /// <summary>
        /// The default target combines World and Avatar with a bitwise OR, so the enum is used as a
        /// set of flags.
        /// </summary>
        [HideInInspector]
        public EHEOColliderTarget colliderTarget = (EHEOColliderTarget.World | EHEOColliderTarget.Avatar);
        [HideInInspector]
        public bool usePhysics = false; // Default false
        [HideInInspector]
        public bool Fixed = false;
        [HideInInspector]
        public bool EnableBody = true;
        [HideInInspector]
        public float mass = 1; // Default value 0~1
        [HideInInspector]
        public float restitution = 1; // Default value 0~1
        [HideInInspector]
        public bool AllowCrossOver = false;
        /// <summary>
        /// Range only limits inspector editing; a value stored through m_CrossOverRate is not
        /// clamped to 0..1.
        /// </summary>
        [HideInInspector]
        [Range(0f, 1f)]
        public float CrossOverRate = 0.75f;
        [HideInInspector]
        public float ExtrudeSpeed = 1; // Default value 0~1
        [HideInInspector]
        public EHEOGroundingDetectionMode GroundingDetection = EHEOGroundingDetectionMode.Normal;
        /// <summary>
        /// This property and the m_ properties below read and write their backing fields directly,
        /// without validation, so the exporter and the serialized inspector data share one stored
        /// value.
        /// </summary>
        public EHEOColliderType m_ColliderType
        {
            get
            {
                return colliderType;
            }
            set
            {
                colliderType = value;
            }
        }
        public EHEOColliderTarget m_ColliderTarget
        {
            get
            {
                return colliderTarget;
            }
            set
            {
                colliderTarget = value;
            }
        }
        public bool m_UsePhysics
        {
            get
            {
                return usePhysics;
            }
            set
            {
                usePhysics = value;
            }
        }
        public bool m_Fixed
        {
            get => Fixed;
            set => Fixed = value;
        }

        public bool m_EnableBody
        {
            get => EnableBody;
            set => EnableBody = value;
        }

        public float m_Mass
        {
            get
            {
                return mass;
            }
            set
            {
                mass = value;
            }
        }
        public float m_Restitution
        {
            get
            {
                return restitution;
            }
            set
            {
                restitution = value;
            }
        }
        public bool m_AllowCrossOver
        {
            get
            {
                return AllowCrossOver;
            }
            set
            {
                AllowCrossOver = value;
            }
        }

        public float m_CrossOverRate
        {
            get
            {
                return CrossOverRate;
            }
            set
            {
                CrossOverRate = value;
            }
        }

        public float m_ExtrudeSpeed
        {
            get
            {
                return ExtrudeSpeed;
            }

            set
            {
                ExtrudeSpeed = value;
            }
        }

        public EHEOGroundingDetectionMode m_GroundingDetection
        {
            get
            {
                return GroundingDetection;
            }
            set
            {
                GroundingDetection = value;
            }
        }
        
        /// <summary>
        /// These four are assigned only by Initialize, one for each Unity collider kind found on
        /// the object.
        /// </summary>
        public CHEOBoxCollider m_HEOBoxCollider { get; set; } = null;
        public CHEOSphereCollider m_HEOSphereCollider { get; set; } = null;
        public CHEOMeshCollider m_HEOMeshCollider { get; set; } = null;
        public CHEOCapsuleCollider m_HEOCapsuleCollider { get; set; } = null;
        public void Initialize()
        {
            // GetComponent returns a single component of each type, so at most one collider of
            // each kind is exported per object.
            BoxCollider boxcollider = gameObject.GetComponent<BoxCollider>();
            SphereCollider spherecollider = gameObject.GetComponent<SphereCollider>();
            MeshCollider meshcollider = gameObject.GetComponent<MeshCollider>();
            CapsuleCollider capsulecollider = gameObject.GetComponent<CapsuleCollider>();
            // A Unity object converts to false when it is null or destroyed, so this branch runs
            // only when a BoxCollider exists.
            if (boxcollider){
                Vector3 center = boxcollider.center;
                Vector3 size = boxcollider.size;
                // Disabled colliders are still exported; their enabled state travels as the first
                // argument.
                m_HEOBoxCollider = new CHEOBoxCollider(boxcollider.enabled,  new System.Numerics.Vector3(center.x, center.y, center.z),new System.Numerics.Vector3(size.x, size.y, size.z));
            }

            if (spherecollider){
                Vector3 center = spherecollider.center;
                float radius =spherecollider.radius;
                m_HEOSphereCollider = new CHEOSphereCollider(spherecollider.enabled, new System.Numerics.Vector3(center.x, center.y, center.z), radius);
            }

            if (meshcollider){
                // Geometry comes from sharedMesh, the asset mesh rather than a per-instance copy,
                // converted by HEORenderer.CreateVertexBuffer.
                HELVertexBuffer meshBuffer = HEORenderer.CreateVertexBuffer(meshcollider.sharedMesh);
                m_HEOMeshCollider = new CHEOMeshCollider(meshcollider.enabled, meshBuffer);
            }

            if(capsulecollider){
             Vector3 center = capsulecollider.center;
             float radius = capsulecollider.radius;
             float height = capsulecollider.height;
             // Unity's capsule direction is an axis index: 0 for X, 1 for Y, 2 for Z.
             int direction = capsulecollider.direction;
            m_HEOCapsuleCollider = new CHEOCapsuleCollider(capsulecollider.enabled, 
                new System.Numerics.Vector3(center.x, center.y, center.z), 
                radius,height,direction);
            }
        }
    }
}

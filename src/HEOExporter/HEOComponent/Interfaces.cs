/*
 * Contracts between the scene-side components and the exporter. Each component is an IHEOComponent
 * whose Initialize gathers its data, and each sub-interface exposes the values of one feature:
 * colliders, renderers, probes, lightmaps, shadows, UV scrolling, rotation, alpha, mirrors, LOD,
 * probe detection, blend-shape names, Draco settings and the animator. A CHEOGameObject stores
 * them only as IHEOComponent, so a reader has to test which sub-interface a component implements
 * to reach its data.
 */
using System.Collections.Generic;
using System.Numerics;
using HEOExporter.HEO;

namespace HEOExporter.HEOComponent
{
    /// <summary>
    /// A component that a node carries into the export. Initialize gathers its data from the scene
    /// and runs before anything is read from it.
    /// </summary>
    public interface IHEOComponent
    {
        void Initialize();
    }

    public interface IHEOColliderComponent : IHEOComponent
    {
        EHEOColliderType m_ColliderType { get; set; }
        /// <summary>
        /// A flags value: World is 1 and Avatar is 2, so 3 targets both.
        /// </summary>
        EHEOColliderTarget m_ColliderTarget { get; set; }
        bool m_UsePhysics { get; set; }
        bool m_Fixed { get; set; }
        bool m_EnableBody { get; set; }
        float m_Mass { get; set; }
        float m_Restitution { get; set; }
        bool m_AllowCrossOver { get; set; }
        float m_CrossOverRate { get; set; }
        float m_ExtrudeSpeed { get; set; }
        EHEOGroundingDetectionMode m_GroundingDetection { get; set; }
        /// <summary>
        /// One slot per shape; the interface does not tie which slot is filled to m_ColliderType,
        /// whose values are Enter, Box and Sphere.
        /// </summary>
        CHEOBoxCollider m_HEOBoxCollider { get; set; }
        CHEOSphereCollider m_HEOSphereCollider { get; set; }
        CHEOMeshCollider m_HEOMeshCollider { get; set; }
        CHEOCapsuleCollider m_HEOCapsuleCollider { get; set; }
    }

    public interface IHEORendererComponent : IHEOComponent
    {
        /// <summary>
        /// Because CHEOSkinnedMeshRenderer derives from CHEOMeshRenderer, both slots carry mesh,
        /// materials, probe and lightmap data; only the skinned one adds bones.
        /// </summary>
        CHEOMeshRenderer m_HEOMeshRenderer { get; set; }
        CHEOSkinnedMeshRenderer m_HEOSkinnedMeshRenderer { get; set; }
        /// <summary>
        /// Writes one frame of one blend shape into arrays the caller allocates, the deltas of
        /// positions, normals and tangents; shapeIndex ranges over the mesh's BlendShapeCount.
        /// </summary>
        void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents);
    }

    public interface IHEOReflectionProbeComponent : IHEOComponent
    {
        int m_InstanceID { get; set; }
        bool m_UseBoxProjection { get; set; }
        Vector3 m_Center { get; set; }
        Vector3 m_Size { get; set; }
        int m_MipmapCount { get; set; }
        /// <summary>
        /// Returns the probe's images as PNG bytes, one image per list entry.
        /// </summary>
        List<byte[]> GetPNGBinaryList();
    }

    public interface IHEOLightmapComponent : IHEOComponent
    {
        int m_NumOfLightmap { get; set; }
        bool m_UseDirectionlLight { get; set; }
        LightMapEncodeType m_LightMapEncoding { get; set; }
        /// <summary>
        /// Encodes one of the m_NumOfLightmap lightmaps, chosen by lightmapIndex, as PNG bytes.
        /// </summary>
        byte[] GetPNGBinary(int lightmapIndex);
    }

    public interface IHEOShadowComponent : IHEOComponent
    {
        bool m_IsShadowCaster { get; set; }
        bool m_IsShadowReceiver { get; set; }
    }

    public interface IHEOUVScrollerComponent : IHEOComponent
    {
        float m_WaitTime { get; set; }
        float m_ScrollTime { get; set; }
        List<Vector2> m_StepUVList { get; set; }
    }

    public interface IHEORotateAnimationComponent : IHEOComponent
    {
        Vector3 m_RotatePerSec { get; set; }
    }

    public interface IHEOAlphaAnimationComponent : IHEOComponent
    {
        bool m_Enabled { get; set; }
    }

    public interface IHEOMirrorComponent : IHEOComponent
    {
        bool m_EnableMirror { get; set; }
    }

    public interface IHEOLODLevelComponent : IHEOComponent
    {
        LODLevel m_ExportLODLevel { get; set; }
    }

    public interface IHEOReflectionProbeDetectTypeComponent : IHEOComponent
    {
        EHEOReflectionProbeDetectType m_ObjectType { get; set; }
    }

    public interface IHEOInfoComponent : IHEOComponent
    {
        /// <summary>
        /// Pairs of blend-shape names, each a SrcName with its DestName.
        /// </summary>
        List<HEOBlendShapeTransName> m_BlendShapeTransNameTable { get; set; }
    }

    public interface IHEODracoComponent : IHEOComponent
    {
        bool Enabled { get; set; }
        int PositionQuantization { get; set; }
        int NormalQuantization { get; set; }
        int TexCoordQuantization { get; set; }
        int ColorQuantization { get; set; }
    }

    /// <summary>
    /// Neither this nor the next interface adds members; a component of either kind is recognized
    /// by its type alone, with Initialize as its only call.
    /// </summary>
    public interface IHEOCylinderColliderComponent : IHEOComponent
    {
    }

    public interface IHEOMeshColliderComponent : IHEOComponent
    {
    }
}

namespace HEOExporter.HEOComponent
{
    /// <summary>
    /// The human bones in the engine's order, 0 to 54.
    /// </summary>
    public enum HEOHumanBodyBones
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
        /// <summary>
        /// UpperChest comes last, at 54, after the 30 finger bones at 24 to 53, so the values do
        /// not follow the body from hips to head.
        /// </summary>
        UpperChest,
    }

    /// <summary>
    /// The root's animation: its clips, and the nodes that stand for the human bones.
    /// </summary>
    public interface IHEOAnimatorComponent : IHEOComponent
    {
        /// <summary>
        /// Clips are of type IHEMClip from the HEMExporter.HEM namespace.
        /// </summary>
        List<HEMExporter.HEM.IHEMClip> hemClipList { get; set; }
        /// <summary>
        /// Keys are human bones, values the nodes of the export tree that stand for them.
        /// </summary>
        Dictionary<HEOHumanBodyBones, CHEOGameObject> heoBoneList { get; set; }
        Dictionary<string, (int, bool)> heoNonHumanBoneList { get; set; }
        Dictionary<int, List<(Vector3, float)>> heoColliderGroups { get; set; }
        bool hasSpringBone { get; set; }
        bool isHuman { get; set; }
        float stiffnessForce { get; set; }
        float gravityPower { get; set; }
        float dragForce { get; set; }
        float hitRadius { get; set; }
        /// <summary>
        /// A node of the export tree held by the component, while nodes hold components in turn, so
        /// the two can refer to each other.
        /// </summary>
        CHEOGameObject heoGameObject { get; set; }
    }
}

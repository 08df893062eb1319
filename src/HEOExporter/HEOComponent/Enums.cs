namespace HEOExporter.HEOComponent
{
    public enum EHEOColliderType
    {
        Enter,
        Box,
        Sphere,
    }

    [System.Flags]
    public enum EHEOColliderTarget
    {
        World = 1,
        Avatar = 2,
    }

    /// <summary>
    /// The shape written before each node's collider record; None has no record.
    /// </summary>
    public enum EHEOColliderShape
    {
        None,
        Box,
        Sphere,
        Mesh,
        VRMRoot,
        VRM,
    }

    public enum EHEOGroundingDetectionMode
    {
        Normal,
    }

    /// <summary>
    /// Written as the node's probe usage, where 1 blends the reflection probes.
    /// </summary>
    public enum EHEOReflectionProbeDetectType
    {
        Default = 1,
    }

    public enum LODLevel
    {
        Level_Auto,
    }

    public enum LightMapEncodeType
    {
        RGBM,
        AbsMul,
    }

    public class HEOBlendShapeTransName
    {
        public string SrcName;
        public string DestName;
    }
}

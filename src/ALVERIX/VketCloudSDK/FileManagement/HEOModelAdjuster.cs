using heliodor;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Values match the glTF accessor component type codes.
    /// </summary>
    public enum WebComponentType
    {
        Byte = 5120,
        UnsignedByte = 5121,
        Short = 5122,
        UnsignedShort = 5123,
        UnsignedInt = 5125,
        Float = 5126
    }

    public enum HEOObjectPreviewType
    {
        Unsupport = 0,
        glTF = 1,
        HLTF = 2,
        HRM = 3,

        /// <summary>
        /// The numbers follow the version in each member name, for example HEO_320 is 32.
        /// </summary>
        HEO_320 = 32,
        HEO_330 = 33,
        HEO_340 = 34,
        HEO_350 = 35,
        HEO_370 = 37,
        HEO_390 = 39,

        /// <summary>
        /// The first versions that carry each optional field. The version where a field first
        /// appeared is known only for the shadow flags; the others are placed at the newest
        /// versions, and every field is present in HEO_390.
        /// </summary>
        VKET_MODEL_EXPORTER_SHADOW = HEO_330,
        VKET_MODEL_EXPORTER_SHADOW_AND_LIGHTPROBE = HEO_340,
        COMPATIBLE_COLLIDER_INT32_TYPE_4_BITS = HEO_370,
        VKET_MODEL_EXPORTER_ALPHA_ANIM = HEO_390,
        Vket = HEO_390,
    }

    /// <summary>
    /// Implementations must change only the Transform.
    /// </summary>
    public interface ITransformAdjust
    {
        /// <summary>
        /// ここでTransform以外は弄らないでください。
        /// </summary>
        void AdjustTransform(HEORedire dire);
    }
}

/*
 * Skin record in which inverseBindMatrices and skeleton hold -1 when unset.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Skin chunk data.
    public class SkinChunk
    {
        public int[] joints;
        public int inverseBindMatrices = -1;
        public int skeleton = -1;
    }
}

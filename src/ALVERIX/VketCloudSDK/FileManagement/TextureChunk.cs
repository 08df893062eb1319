/*
 * Texture record holding sampler and source as integers, both 0 when unset.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class TextureChunk
    {
        public int sampler;
        public int source;
    }
}

/*
 * Texture sampler record whose filter and wrap fields are plain ints; the FilterMode and WrapMode
 * enums name the numeric codes, so (Sampler.WrapMode)10497 is Repeat.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class Sampler
    {
        public enum FilterMode
        {
            Nearest = 9728,
            Linear = 9729,
            NearestMipmapNearest = 9984,
            LinearMipmapNearest = 9985,
            NearestMipmapLinear = 9986,
            LinearMipmapLinear = 9987
        }

        public enum WrapMode
        {
            ClampToEdge = 33071,
            MirroredRepeat = 33648,
            Repeat = 10497
        }

        public int magFilter;
        public int minFilter;
        public int wrapS;
        public int wrapT;
    }
}

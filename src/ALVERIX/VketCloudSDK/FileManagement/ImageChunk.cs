/*
 * Image entry of a glTF-style model: a bufferView number, a MIME type and a name.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class ImageChunk
    {
        public int bufferView;
        public string mimeType;
        public string name;
    }
}

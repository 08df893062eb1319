/*
 * Holds a material's RenderType tag, which is Opaque unless set otherwise.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class TagMap
    {
        public string RenderType = "Opaque";
    }
}

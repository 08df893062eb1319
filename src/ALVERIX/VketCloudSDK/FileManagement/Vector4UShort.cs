/*
 * Four unsigned 16-bit components grouped as a plain mutable value type.
 */
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public struct Vector4UShort
    {
        public ushort x;
        public ushort y;
        public ushort z;
        public ushort w;
    }
}

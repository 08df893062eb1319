namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Scene chunk data.
    public class SceneChunk
    {
        /// <summary>
        /// Indices into the top-level nodes list.
        /// </summary>
        public int[] nodes;
    }
}

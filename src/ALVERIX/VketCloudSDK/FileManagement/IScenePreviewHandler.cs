namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// A component that owns a preview drawn in the scene, so that scene saves can redraw it and
    /// ScenePreviewPreserver can tear it down and build it again.
    /// </summary>
    public interface IScenePreviewHandler
    {
        /// <summary>
        /// True while the preview exists; read by ScenePreviewPreserver before it tears previews down.
        /// </summary>
        bool Drawing { get; }

        void ForceDrawScenePreview();

        void DestroyScenePreview();

        void CreateScenePreviewIfNeeded();
    }
}

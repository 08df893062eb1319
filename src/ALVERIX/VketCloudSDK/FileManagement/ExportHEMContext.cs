/*
 * Holds the objects one HEM export works on and undoes the full-frame preparation afterwards.
 * HEMExportInitializer fills it through Initialize and SetFullFrameClip, and Cleanup puts the
 * source clip back into the Animation component, then deletes the full-frame clip asset and its
 * folder.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class ExportHEMContext
    {
        /// <summary>
        /// Must match the folder name AnimationClipProcessor saves full-frame clips under.
        /// </summary>
        private const string s_replottedClipDirectoryName = "allframe";

        public GameObject GameObject { get; private set; }

        public Animator Animator { get; private set; }
        public Animation SourceAnimation { get; private set; }
        public AnimationClip SourceClip { get; private set; }
        public AnimationClip FullFrameClip { get; private set; }

        public RuntimeAnimatorController SourceAnimatorController { get; private set; }

        public ExportHEMContext()
        {
        }

        public void Initialize(GameObject gameObject, Animator animator, Animation sourceAnimation, AnimationClip sourceClip)
        {
            GameObject = gameObject;
            Animator = animator;
            SourceAnimation = sourceAnimation;
            SourceClip = sourceClip;
        }
        public void SetFullFrameClip(AnimationClip clip) => FullFrameClip = clip;

        public void Cleanup()
        {
            // The source clip is swapped back before the full-frame asset is deleted, so the
            // Animation component is not left pointing at a removed clip.
            if (SourceAnimation != null && FullFrameClip != null && SourceClip != null)
            {
                AnimationClipProcessor.ReplaceAnimationClip(SourceAnimation, FullFrameClip, SourceClip);
            }
            else if (Animator != null && SourceAnimatorController != null)
            {
                Animator.runtimeAnimatorController = SourceAnimatorController;
            }

            // Example: a clip at Assets/Anims/allframe/Walk.anim is deleted, its folder
            // Assets/Anims/allframe is taken one level up to Assets/Anims, and
            // Assets/Anims/allframe is then deleted as a folder.
            if (FullFrameClip != null)
            {
                // フルフレームアニメーションを生成する関係でアセットとして実態を生成するため削除する
                var assetDeletePath = UnityEditor.AssetDatabase.GetAssetPath(FullFrameClip);

                // 空じゃないかチェックしない場合は空のディレクトリを削除しようとしてエラーを吐く
                if (!string.IsNullOrEmpty(assetDeletePath)) UnityEditor.AssetDatabase.DeleteAsset(assetDeletePath);

                // Assetパスからディレクトリパスを取得
                var clipDirectoryPath = HEMExportPathUtils.GetDirectoryPathWithAlternativeSeparator(assetDeletePath);

                // Assetディレクトリパスからフルフレームディレクトリパスに差し替え
                var dirPath = HEMExportPathUtils.GetDirectoryPathWithAlternativeSeparator(clipDirectoryPath) + "/" + s_replottedClipDirectoryName;

                // フルフレームアニメーション格納用のディレクトリを削除する
                if (UnityEditor.AssetDatabase.IsValidFolder(dirPath)) UnityEditor.AssetDatabase.DeleteAsset(dirPath);
            }
        }
    }
}

/*
 * Prepares a HEM export of the selected GameObject and fills an ExportHEMContext for it.
 * TryInitialize checks the Animator's avatar, requires an Animation component with a default clip,
 * records these in the context and, when asked, replaces that clip with a full-frame copy. It
 * returns false at the first failed check, leaving the context created but not initialized.
 */
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HEMExportInitializer
    {
        public static bool TryInitialize(out ExportHEMContext context, bool plotAllFrame)
        {
            context = new ExportHEMContext();
            GameObject gameObject = Selection.activeGameObject;

            // A GameObject without an Animator passes this check, with animator left null.
            if (!IsValidAnimator(gameObject, out Animator animator)) return false;

            // 設定されているアニメーション名を持つアニメーションクリップを取得
            if (!TryGetAnimation(gameObject, out Animation sourceAnimation)) return false;

            // Animationコンポーネントに対応しているAnimationClipを取得する
            if (!TryGetAnimationClip(sourceAnimation, out AnimationClip sourceClip)) return false;

            // EXPORT用変数初期
            context.Initialize(gameObject, animator, sourceAnimation, sourceClip);

            // プロット点打刻
            if (plotAllFrame)
            {
                // The full-frame copy is stored in the context before the swap, so Cleanup can
                // later swap the source clip back and delete the copy.
                var newClip = AnimationClipProcessor.ReplotAllFrame(sourceClip);
                context.SetFullFrameClip(newClip);
                AnimationClipProcessor.ReplaceAnimationClip(context.SourceAnimation, context.SourceClip, context.FullFrameClip);
            }

            return true;
        }

        private static bool IsValidAnimator(GameObject gameObject, out Animator animator)
        {
            // Rejects an Animator with no avatar, or one whose avatar is rigged as Generic; any
            // other rig type passes.
            if (gameObject.TryGetComponent(out animator))
            {
                if (animator.avatar == null)
                {
                    Debug.LogWarning(TranslationDatabase.GetTranslation("HEMExportInitializer_NoAvatarInAnimator"));
                    return false;
                }

                ModelImporterAnimationType avatarType = GetAnimationType(animator.avatar);
                bool isGeneric = avatarType == ModelImporterAnimationType.Generic;

                if (isGeneric)
                {
                    Debug.LogWarning(TranslationDatabase.GetTranslation("HEMExportInitializer_InvalidAvatar"));
                    return false;
                }
            }

            return true;
        }
        private static ModelImporterAnimationType GetAnimationType(Avatar avatar)
        {
            var path = AssetDatabase.GetAssetPath(avatar);
            ModelImporter importer = AssetImporter.GetAtPath(path) as ModelImporter;
            // Reads the rig type from the avatar's model importer; an avatar that does not come
            // from a model asset has none, and is Human when it is a human avatar.
            return importer != null ? importer.animationType : avatar.isHuman ? ModelImporterAnimationType.Human : ModelImporterAnimationType.Generic;
        }
        private static bool TryGetAnimation(GameObject gameObject, out Animation anim)
        {
            if (!gameObject.TryGetComponent<Animation>(out anim))
            {
                Debug.LogWarning("No Animation component found.");
                return false;
            }

            return true;
        }

        private static bool TryGetAnimationClip(Animation anim, out AnimationClip clip)
        {
            // Only the Animation component's default clip is used, not the other clips in its
            // list.
            clip = anim.clip;
            if (clip == null)
            {
                Debug.LogWarning("No AnimationClip found in Animation component.");
                return false;
            }

            return true;
        }
    }
}

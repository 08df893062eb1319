using ALVERIX.VketCloudSDK.Core;
using ALVERIX.VketCloudSDK.FileManagement;
using System;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK
{
    /// <summary>
    /// Requests that editor code raises and other editor code answers. The requests are plain
    /// delegate fields, so the code that needs a component can raise them directly.
    /// </summary>
    public static class EventBridge
    {
        /// <summary>A rotate animation is needed on the object, turning by the given degrees per second.</summary>
        public static Action<GameObject, Vector3> OnNeedHEOAnimation;

        /// <summary>An alpha animation is needed on the object.</summary>
        public static Action<GameObject> OnNeedAlphaAnimation;

        /// <summary>The object stands for the model file at the given path.</summary>
        public static Action<GameObject, string> OnNeedSelectingObject;

        /// <summary>A UV scroller with the material's scroll values is needed on the object.</summary>
        public static Action<GameObject, MaterialData> OnNeedScroller;

        /// <summary>
        /// Asks the user what to do with an asset whose file name has characters that are not
        /// allowed: rename it, leave it, or rename it and the rest of the batch without asking.
        /// </summary>
        public static ProhibitedAsestNameAction InvokeDetectedProhibitedAssetName(string fileName)
        {
            var answer = EditorUtility.DisplayDialogComplex(
                TranslationDatabase.GetTranslation("AssetNameValidator_Title"),
                string.Format(TranslationDatabase.GetTranslation("AssetNameValidator_ProhibitedName"), fileName),
                TranslationDatabase.GetTranslation("AssetNameValidator_Rename"),
                TranslationDatabase.GetTranslation("AssetNameValidator_Cancel"),
                TranslationDatabase.GetTranslation("AssetNameValidator_RenameAll"));
            switch (answer)
            {
                case 0:
                    return ProhibitedAsestNameAction.ManuallyRename;
                case 2:
                    return ProhibitedAsestNameAction.CorrectlyNameForcingly;
                default:
                    return ProhibitedAsestNameAction.Cancel;
            }
        }
    }
}

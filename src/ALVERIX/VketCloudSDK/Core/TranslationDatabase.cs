/*
 * A single static table maps each key to its English text, and GetTranslation is the only lookup
 * over it. Some texts are composite format strings with a {0} placeholder, which callers fill with
 * string.Format, as EventBridge does with the file name when it reports a prohibited asset name.
 */
using System.Collections.Generic;

namespace ALVERIX.VketCloudSDK.Core
{
    /// <summary>
    /// The texts that the editor shows, by key. A key that the table does not hold comes back as
    /// it is.
    /// </summary>
    public static class TranslationDatabase
    {
        /// <summary>
        /// Built once, when the class is first used. Keys match exactly and case-sensitively, and
        /// each must be unique: the collection initializer calls Add, so a repeated key throws
        /// while the type initializes and every later use of the class then fails.
        /// </summary>
        private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>
        {
            { "HEO_SUPPORT_TYPE", "This model type is not supported: {0}" },
            { "HEO_EXPORT_SUCCESS", "The HEO file was exported." },
            { "HEO_EXPORT_FAIL", "The HEO file could not be exported. See the console for details." },
            { "HEO_EXPORT_CLOSE", "Close" },
            { "HEM_EXPORT_SUCCESS", "The HEM file was exported." },
            { "HEM_EXPORT_FAIL", "The HEM file could not be exported. See the console for details." },
            { "HEM_EXPORT_CLOSE", "Close" },
            { "HEMExportInitializer_NoAvatarInAnimator", "The Animator has no Avatar." },
            { "HEMExportInitializer_InvalidAvatar", "The Avatar must not be Generic." },
            { "HEMAnimationConverter_WindowTitle", "HEM Animation Converter" },
            { "HEMAnimationConverter_SelectAnimationWarning", "The model has no Animator." },
            { "HEMAnimationConverter_SavePathWarning", "The animation could not be saved there." },
            { "AlphaAnimationPreview_Worning_NotColor", "The material has no _Color property, so its alpha cannot be previewed." },
            { "AssetNameValidator_Title", "File name" },
            { "AssetNameValidator_InputNewFileName", "Enter a new file name" },
            { "AssetNameValidator_ProhibitedName", "\"{0}\" has characters other than a-z, A-Z, 0-9, -, _, ., ( ) and space. Rename it?" },
            { "AssetNameValidator_Rename", "Rename" },
            { "AssetNameValidator_Cancel", "Cancel" },
            { "AssetNameValidator_RenameAll", "Rename all" },
            { "DebugLogSystem_CrunchCompression", "Crunch compressed textures are not converted." },
            { "Dialog_ConvertTexture", "Convert the imported images to PNG?\\nThe original files are deleted." },
            { "Exported", "Exported" },
            { "InitializeFailed", "A component could not be prepared for the export" },
            { "FileWriteFailed", "The file could not be written" },
            { "MaterialSlotEmpty", "A submesh has no material" },
            { "TextureNotFound", "A texture file was not found" },
            { "UnknownShader", "The shader is not supported; the material is written as Standard" },
            { "BoneNotExported", "A bone is outside the exported objects" },
            { "NoAnimator", "The object has no animation to export" },
            { "TrackNotExported", "This animated property cannot be written" },
            { "HEOMirror_Error_MissingQuad", "The mirror needs a Renderer (a Quad) on the same object." },
        };

        /// <summary>
        /// A missing key returns the key itself, so "Foo" comes back as "Foo", and string.Format on
        /// a key without braces leaves it unchanged; a null key makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetTranslation(string key) => s_texts.TryGetValue(key, out var text) ? text : key;
    }
}

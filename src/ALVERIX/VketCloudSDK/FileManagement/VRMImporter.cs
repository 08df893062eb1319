/*
 * Imports .vrm files as a placeholder text asset whose text is "VRM", with an icon from the SDK
 * icon folder; the file's bytes are not parsed.
 */
using ALVERIX.VketCloudSDK.Core;
using UnityEditor.AssetImporters;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Changing this version number makes Unity reimport every .vrm asset.
    /// </summary>
    [ScriptedImporter(2, "vrm", AllowCaching = true)]
    public class VRMImporter : ScriptedImporter
    {
        private static readonly string ICON_NAME = "ico_vrm.png";

        public override void OnImportAsset(AssetImportContext ctx)
        {
            var subAsset = new TextAsset("VRM");
            var icon = (Texture2D) AssetDatabase.LoadAssetAtPath(PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));
            ctx.AddObjectToAsset("HEM", subAsset, icon);
            ctx.SetMainObject(subAsset);
            // Together with the icon dependency below, this reimports the asset when either file
            // changes.
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }
    }
}

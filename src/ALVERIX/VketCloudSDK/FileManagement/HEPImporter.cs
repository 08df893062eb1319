/*
 * Imports .hep files as a placeholder TextAsset with the text "HEP" and a custom icon, without
 * reading the file's contents. The asset is reimported when the file or the icon changes.
 */
using UnityEditor;
using UnityEditor.AssetImporters;
using UnityEngine;
using ALVERIX.VketCloudSDK.Core;

namespace ALVERIX.VketCloudSDK.FileManagement {
    [ScriptedImporter(2, "hep", AllowCaching = true)]
    public class HEPImporter : ScriptedImporter {
        private static readonly string ICON_NAME = "ico_hep.png";

        public override void OnImportAsset(AssetImportContext ctx) {
            var subAsset = new TextAsset("HEP");
            var texture = (Texture2D)AssetDatabase.LoadAssetAtPath(
                PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));
            ctx.AddObjectToAsset("HEM", subAsset, texture);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }
    }
}

using ALVERIX.VketCloudSDK.Core;
using UnityEditor.AssetImporters;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Raising this version number makes Unity re-import every .hltf file.
    /// </summary>
    [ScriptedImporter(1, "hltf", AllowCaching = true)]
    public class HLTFImporter : ScriptedImporter
    {
        private static readonly string ICON_NAME = "ico_hltf.png";

        public override void OnImportAsset(AssetImportContext ctx)
        {
            string text = "HLTF";
            var ta = new TextAsset(text);
            var icon = (Texture2D) AssetDatabase.LoadAssetAtPath(PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));
            // Keep this identifier unchanged so existing references to the sub-asset keep
            // resolving.
            ctx.AddObjectToAsset("HLTF", ta, icon);
            ctx.SetMainObject(ta);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }
    }
}

/*
 * Makes .hrm files appear in the editor as a text asset containing only "HRM", displayed with an
 * icon loaded from the SDK icon folder, without reading the file's data.
 */
using ALVERIX.VketCloudSDK.Core;
using UnityEditor.AssetImporters;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Changing this importer version number makes Unity reimport every existing .hrm asset.
    /// </summary>
    [ScriptedImporter(1, "hrm", AllowCaching = true)]
    public class HRMImporter : ScriptedImporter
    {
        private static readonly string ICON_NAME = "ico_hrm.png";

        public override void OnImportAsset(AssetImportContext ctx)
        {
            var subAsset = new TextAsset("HRM");
            var icon = (Texture2D) AssetDatabase.LoadAssetAtPath(PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));
            ctx.AddObjectToAsset("HRM", subAsset, icon);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }
    }
}

/*
 * Registers an importer for .vrma files that stores a placeholder TextAsset, with a custom icon,
 * as the main asset, without reading the file's content. The source file and the icon are both
 * declared dependencies, so changing either one reimports.
 */
using UnityEditor.AssetImporters;
using UnityEngine;
using ALVERIX.VketCloudSDK.Core;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [ScriptedImporter(1, "vrma", AllowCaching = true)]
    public class VRMAImporter : ScriptedImporter
    {
		private static readonly string ICON_NAME = "ico_vrma.png";

		public override void OnImportAsset(AssetImportContext ctx)
		{
			const string NAME = "VRMA";
            var subAsset = new TextAsset("VRMA");
            var icon = UnityEditor.AssetDatabase.LoadAssetAtPath(PathManager.GetIconFolderPath + ICON_NAME, typeof(Texture2D)) as Texture2D;

			ctx.AddObjectToAsset(NAME, subAsset, icon);

			ctx.SetMainObject(subAsset);

			ctx.DependsOnSourceAsset(ctx.assetPath);
			ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
		}
    }
}

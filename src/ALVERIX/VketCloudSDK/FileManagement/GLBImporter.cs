/*
 * Imports .glb files as a placeholder TextAsset whose text is just "GLB", shown with a custom
 * icon, without parsing the model.
 */
using UnityEditor;
using UnityEditor.AssetImporters;
using UnityEngine;
using ALVERIX.VketCloudSDK.Core;

namespace ALVERIX.VketCloudSDK.FileManagement {
    [ScriptedImporter(2, "glb", AllowCaching = true)]
    public class GLBImporter : ScriptedImporter {
        public const string IconName = "ico_glb.png";

        public override void OnImportAsset(AssetImportContext ctx) {
            var subAsset = new TextAsset("GLB");
            var texture = (Texture2D)AssetDatabase.LoadAssetAtPath(
                PathManager.GetIconFolderPath + IconName,
                typeof(Texture2D));
            ctx.AddObjectToAsset("GLB", subAsset, texture);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            // Making the icon a dependency marks the cached import stale when the icon file is
            // replaced, so the thumbnail is rebuilt.
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + IconName);
        }
    }
}

/*
 * Imports .heo files as a TextAsset holding model properties read from the file. The reader loads
 * the model under a temporary Root GameObject, and the properties are written one per line. The
 * temporary object is then destroyed before the text is returned.
 */
using System.Text;
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEditor.AssetImporters;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement {
    [ScriptedImporter(3, "heo", AllowCaching = true)]
    public class HEOImporter : ScriptedImporter {
        public string path;
        private static readonly string ICON_NAME = "ico_heo.png";

        public override void OnImportAsset(AssetImportContext ctx) {
            var subAsset = new TextAsset(WriteHEOInfomation(ctx.assetPath));
            var texture = (Texture2D)AssetDatabase.LoadAssetAtPath(
                PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));

            ctx.AddObjectToAsset("HEO", subAsset, texture);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }

        private string WriteHEOInfomation(string assetPath) {
            var heoPreview = new HEOPreview();
            var root = new GameObject("Root");
            // On a failed read, the temporary object is removed at once and the asset text is
            // empty rather than a bare header.
            if (!heoPreview.ReadHEOFile(root, assetPath)) {
                Object.DestroyImmediate(root);

                return string.Empty;
            }
            
            var properties = heoPreview.GetModelProperties();
            var stringBuilder = new StringBuilder("HEO Information:\n");
            foreach (var pair in properties) {
                stringBuilder.Append(pair.Key + ": " + pair.Value + "\n");
            }

            // DestroyImmediate is needed because deferred Destroy is not allowed in edit mode;
            // without it, each import would leave a stray Root object.
            Object.DestroyImmediate(root);

            return stringBuilder.ToString();
        }
    }
}

/*
 * Imports .hem files as a TextAsset that lists each animation clip decoded from the file with its
 * length, so the Inspector shows a text summary. The source file and the icon are both
 * dependencies, so cached results are rebuilt when either changes.
 */
using System.Text;
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEditor.AssetImporters;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement {
    [ScriptedImporter(3, "hem", AllowCaching = true)]
    public class HEMImporter : ScriptedImporter {
        public string path;

        private static readonly string ICON_NAME = "ico_hem.png";

        public override void OnImportAsset(AssetImportContext ctx) {
            var subAsset = new TextAsset(GetHEMInfo(ctx.assetPath));
            var texture = (Texture2D)AssetDatabase.LoadAssetAtPath(
                PathManager.GetIconFolderPath + ICON_NAME,
                typeof(Texture2D));

            ctx.AddObjectToAsset("HEM", subAsset, texture);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }

        private string GetHEMInfo(string path) {
            var animationClips = DecodeHEM.GetAnimationClips(path, null);
            var builder = new StringBuilder("HEM Information\n");

            foreach (var animationClip in animationClips) {
                // Each clip adds one "name: length" line; for example, a 1.5-second clip named
                // Walk gives "Walk: 1.5". With no clips, only the header line remains.
                builder.Append($"{animationClip.name}: {animationClip.length}\n");
            }

            return builder.ToString();
        }
    }
}

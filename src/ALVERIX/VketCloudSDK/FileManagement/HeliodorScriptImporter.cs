/*
 * Imports .hs files as a TextAsset holding the file's text, shown with a custom icon, and adds an
 * Assets/Create menu entry that makes a new script from a template. The import registers
 * dependencies on both the source path and the icon path, so a change to either triggers a
 * reimport.
 */
using System.IO;
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEditor.AssetImporters;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [ScriptedImporter(2, "hs", AllowCaching = true)]
    public class HeliodorScriptImporter : ScriptedImporter
    {
        private static readonly string ICON_NAME = "ico_hs.png";
        
        public override void OnImportAsset(AssetImportContext ctx)
        {
            var source = File.ReadAllText(ctx.assetPath); 
            var subAsset = new TextAsset(source);
            // If no texture is found at the icon path, the load returns null and the asset is
            // added without an icon.
            var icon = (Texture2D) AssetDatabase.LoadAssetAtPath(PathManager.GetIconFolderPath + ICON_NAME, typeof(Texture2D));
            ctx.AddObjectToAsset("HeliodorScript", subAsset, icon);
            ctx.SetMainObject(subAsset);
            ctx.DependsOnSourceAsset(ctx.assetPath);
            ctx.DependsOnSourceAsset(PathManager.GetIconFolderPath + ICON_NAME);
        }
        
        private static void CreateAtPath(string path, string newName)
        {
            // Any exception from the template copy, not only a missing file, ends in the same
            // warning.
            try
            {
                 ProjectWindowUtil.CreateScriptAssetFromTemplateFile(
                    Path.Combine(PathManager.GetTemplateFolderPath, path), newName);
            }
            catch
            {
                Debug.LogWarning(
                    "Template file could not be found.  Please ensure that the template file is in the correct directory.");
            }
        }

        [MenuItem("Assets/Create/HeliScript", false, 82)]
        public static void CreateHeliodorScriptFromTemplate()
        {
            // The template name is combined with PathManager's template folder, and Unity then
            // lets the user rename NewComponent.hs in the Project window.
            CreateAtPath("HeliodorScript.hs.txt", "NewComponent.hs");
        }
    }
}

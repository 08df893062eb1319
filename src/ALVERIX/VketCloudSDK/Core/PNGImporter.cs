using ALVERIX.VketCloudSDK.FileManagement;
using UnityEditor.AssetImporters;

namespace ALVERIX.VketCloudSDK.Core
{
    /// <summary>
    /// Imports a PNG whose header was replaced (see PNGFormatChecker) as a texture, with the PNG
    /// header restored. PNGPostprocessor assigns it to such files as their importer override.
    /// </summary>
    public class PNGImporter : ScriptedImporter
    {
        public override void OnImportAsset(AssetImportContext ctx)
        {
            var texture = BinaryHelper.GetTexture(ctx.assetPath);
            ctx.AddObjectToAsset("main", texture);
            ctx.SetMainObject(texture);
        }
    }
}

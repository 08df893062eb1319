using System;
using UnityEditor;

namespace ALVERIX.VketCloudSDK.Core
{
    /// <summary>
    /// インポートしたPNGが対象のフォーマットであるかを判定し、判定結果に基づいてImporterを代替する処理のクラス
    /// </summary>
    public class PNGPostprocessor : AssetPostprocessor
    {
        /// <summary>
        /// 処理順序
        /// </summary>
        public override int GetPostprocessOrder()
        {
            return 0;
        }

        /// <summary>
        /// アセットのインポート前に呼ばれる処理
        /// </summary>
        private void OnPreprocessAsset()
        {
            if (!assetPath.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // A PNG that already has an importer override is left alone, which also avoids
            // re-checking the file on every reimport.
            if (AssetDatabase.GetImporterOverride(assetPath)!=null)
            {
                return;
            }
            // The file header is read before import; only the custom signature answers true.
            if (!PNGFormatChecker.IsHETWithRelativePath(assetPath))
            {
                return;
            }
            // Only files with the custom signature are routed to PNGImporter; plain PNGs use the
            // default texture importer.
            AssetDatabase.SetImporterOverride<PNGImporter>(assetPath);
        }
    }
}

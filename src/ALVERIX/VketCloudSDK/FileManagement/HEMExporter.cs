/*
 * Entry points for exporting a GameObject to a HEM file through a save dialog. Export works on the
 * selected object, prepares it through HEMExportInitializer and calls Cleanup on both the cancel
 * and the export path. ExportPublic exports a given object without that preparation and returns
 * the chosen path.
 */
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HEMExporter
    {
        /// <summary>
        /// HEMファイルをエクスポートする
        /// </summary>
        /// <param name="plotAllFrame">フルフレームでアニメーションを書き出し（ vket avatarに登録するアバター/衣装のアニメーションは必ずフルフレームアニメーションにすること ）</param>
        public static void Export(bool plotAllFrame = true)
        {
            ExportHEMContext context;

            if (!HEMExportInitializer.TryInitialize(out context, plotAllFrame)) return;

            // エクスポート先のファイルを選択するためのダイアログを表示
            string fileName = EditorUtility.SaveFilePanel("Save HEM", Application.dataPath, context.GameObject.name + "_" + context.SourceClip.name + ".hem", "hem");

            // A cancelled dialog returns an empty path; the context is still cleaned up so the
            // full-frame swap is undone.
            if (string.IsNullOrEmpty(fileName))
            {
                context.Cleanup();
                return;
            }

            // HEOGameObjectを構築
            var rootHEOGameObject = HEOGameObjectBuilder.Build(context.GameObject);

            // HEMエクスポート処理
            HEMExportProcessor.Export(fileName, rootHEOGameObject);

            context.Cleanup();
        }

        //. ポップアップを表示せず、エクスポートする
        public static string ExportPublic(GameObject gameObject)
        {
            // エクスポート先のファイルを選択するためのダイアログを表示
            string fileName = EditorUtility.SaveFilePanel("Save HEM", "", gameObject.name + ".hem", "hem");

            // Returns null when the dialog is cancelled, otherwise the chosen file path.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // HEOGameObjectを構築
            var rootHEOGameObject = HEOGameObjectBuilder.Build(gameObject);

            // HEMエクスポート処理
            HEMExportProcessor.Export(fileName, rootHEOGameObject);
            return fileName;
        }

    }
}

/*
 * Writes a HEM file from a built HEO object tree and reports the outcome. Export runs the HEM
 * exporter, which fills error, warning and log lists; on success HandlePostExport imports the
 * output folder when it lies inside the project's Assets folder. ShowStatusDialog then logs every
 * collected entry and shows a success or failure dialog.
 */
using ALVERIX.VketCloudSDK.Core;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HEMExportProcessor
    {
        public static void Export(string fileName, global::HEOExporter.HEO.CHEOGameObject rootHEOGameObject)
        {
            List<global::HEOExporter.Common.HELStatus> ErrorList = new List<global::HEOExporter.Common.HELStatus>();
            List<global::HEOExporter.Common.HELStatus> WarnList = new List<global::HEOExporter.Common.HELStatus>();
            List<global::HEOExporter.Common.HELStatus> LogList = new List<global::HEOExporter.Common.HELStatus>();

            bool isSuccess = global::HEMExporter.CHEMExporter.Export(ref ErrorList, ref WarnList, ref LogList, rootHEOGameObject, fileName);

            if (isSuccess)
            {
                HandlePostExport(fileName);
            }

            ShowStatusDialog(ErrorList, WarnList, LogList, isSuccess);
        }
        private static void HandlePostExport(string fileName)
        {
            string directoryName = Path.GetDirectoryName(fileName);
            // Example: with the project at /proj, a file written to /proj/Assets/Out/a.hem gives
            // Assets/Out; a folder outside Assets gives null and nothing is imported.
            var relativePath = HEMExportPathUtils.AbsoluteToRelativePath(directoryName);

            // ディレクトリパスが空文字列の場合は何もしない
            if (!string.IsNullOrEmpty(relativePath))
            {
                AssetDatabase.ImportAsset(relativePath);
                AssetDatabase.Refresh();
            }
        }

        private static void ShowStatusDialog(List<global::HEOExporter.Common.HELStatus> ErrorList, List<global::HEOExporter.Common.HELStatus> WarnList, List<global::HEOExporter.Common.HELStatus> LogList, bool isSuccess)
        {
            var translationKey = isSuccess ? "HEM_EXPORT_SUCCESS" : "HEM_EXPORT_FAIL";
            string title = TranslationDatabase.GetTranslation(translationKey);

            LogStatus(ErrorList, Debug.LogError);
            LogStatus(WarnList, Debug.LogWarning);
            LogStatus(LogList, Debug.Log);

            // The translated success or failure text is shown as the dialog message under the
            // fixed VketCloudSDK title.
            EditorUtility.DisplayDialog("VketCloudSDK", title, TranslationDatabase.GetTranslation("HEM_EXPORT_CLOSE"));
        }

        private static void LogStatus(IEnumerable<global::HEOExporter.Common.HELStatus> statusList, System.Action<string> logAction)
        {
            foreach (var status in statusList)
            {
                // Each entry is logged as its translated result and name on one line, then its
                // param and original values on the next two lines.
                string resultStr = TranslationDatabase.GetTranslation(status.result.ToString());
                logAction?.Invoke($"{resultStr}: {status.name}\n{status.param}\n{status.original}");
            }
        }
    }
}

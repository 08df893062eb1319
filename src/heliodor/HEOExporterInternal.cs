/*
 * Exports a GameObject: builds the root export object from it with the Draco settings, then runs
 * the exporter to write fileName. Every error, warning and log entry is copied to the Unity
 * console before the success flag is returned with the file name.
 */
using System.Threading.Tasks;
using UnityEngine;
using HELMediator.HELComponentModule;
using HEOExporter;
using HEOExporter.HEO;

namespace heliodor
{
    /// <summary>
    /// HEOエクスポーター 内部実装
    /// </summary>
    public static class HEOExporterInternal
    {
        /// <summary>
        /// HIO/HIEファイルを作成する
        /// </summary>
        /// <param name="target">出力対象GameObject</param>
        /// <param name="fileName">出力ファイル名</param>
        /// <param name="settings">設定</param>
        /// <returns>実処理結果</returns>
        public static async Task<(bool, string)> Export(GameObject target, string fileName, HEODracoSettings settings)
        {
            // The inner await finishes building the root object before the export starts, and the
            // export settings are passed as null.
            var hieExportResult = await CHEOExporter.Export
                    (
                        await HELRootHEOGameObject.Create
                        (
                            target,
                            settings,
                            (HEOExportSettings)null
                        ),
                        fileName
                    );

            foreach (var error in hieExportResult.ErrorList)
            {
                Debug.LogError($"[{error.result}]: {error.name}, {error.param}, {error.original}");
            }

            foreach (var warn in hieExportResult.WarnList)
            {
                Debug.LogWarning($"[{warn.result}]: {warn.name}, {warn.param}, {warn.original}");
            }

            foreach (var log in hieExportResult.LogList)
            {
                Debug.Log($"[{log.result}]: {log.name}, {log.param}, {log.original}");
            }

            // fileName is returned exactly as passed in, and errors are logged rather than thrown.
            return (hieExportResult.Success, fileName);
        }
    }
}

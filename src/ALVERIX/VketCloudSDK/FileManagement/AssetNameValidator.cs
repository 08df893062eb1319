/*
 * Checks the names of imported and moved assets under Assets/ and asks the user to rename any
 * whose name has characters outside a fixed set. OnPostprocessAllAssets only gathers GUIDs into
 * guidList and queues PerformAssetNamesValidation on delayCall, so renaming runs after the import
 * pass. That method checks each GUID, empties the list, resets isSpeedMode and queues a refresh if
 * anything was renamed.
 */
using ALVERIX.VketCloudSDK.Core;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// ファイル名に関わるバリデーションを行うクラス
    /// </summary>
    public class AssetNameValidator : AssetPostprocessor
    {
        private static readonly string[] ignoreFolders = new[]
        {
            "Assets/TextMesh Pro",
            "Assets/ImportedAssets",
        };

        /// <summary>
        /// Each asset's GUID is kept once, even when the asset is both imported and moved in one
        /// batch.
        /// </summary>
        private static readonly List<string> guidList = new List<string>();

        private static bool isSpeedMode;

        /// <summary>
        /// 処理順序
        /// </summary>
        public override int GetPostprocessOrder() => 0;

        /// <summary>
        /// アセットのインポート後に呼ばれる処理
        /// </summary>
        private static void OnPostprocessAllAssets(string[] importedAssetPaths, string[] deletedAssetPaths, string[] movedAssetPaths, string[] movedFromAssetPaths)
        {
            foreach (var path in importedAssetPaths)
            {
                var guid = AssetDatabase.AssetPathToGUID(path);
                if (!guidList.Contains(guid))
                {
                    guidList.Add(guid);
                }
            }

            foreach (var path in movedAssetPaths)
            {
                var guid = AssetDatabase.AssetPathToGUID(path);
                if (!guidList.Contains(guid))
                {
                    guidList.Add(guid);
                }
            }

            // Every batch queues another call, and a call that runs after the list was emptied
            // renames nothing.
            EditorApplication.delayCall += PerformAssetNamesValidation;
        }

        /// <summary>
        /// アセットファイル名に対してバリデーションを実施する
        /// </summary>
        private static void PerformAssetNamesValidation()
        {
            var isDetected = false;
            foreach (var guid in guidList)
            {
                // A refresh follows when any asset in the list was renamed.
                isDetected |= ValidationPath(guid);
            }
            guidList.Clear();

            if (isSpeedMode)
            {
                // Forced renaming lasts for one pass only, so the next pass asks the user again.
                isSpeedMode = false;
            }

            if (isDetected)
            {
                EditorApplication.delayCall += AssetDatabase.Refresh;
            }
        }

        private static bool ValidationPath(string guid)
        {
            var path = AssetDatabase.GUIDToAssetPath(guid);
            // The trailing slash is kept, so "Assets/Tex/a b.png" gives "Assets/Tex/". A path with
            // no slash, or the empty path returned for a GUID no longer in the database, gives ""
            // and is skipped below.
            var folderPath = path.Substring(0, path.LastIndexOf('/') + 1);

            // "Assets/"で始まるハズなので、それ以外のフォルダはスルーする(ぬるぽ対策必須)
            if (!folderPath.StartsWith("Assets/"))
            {
                return false;
            }

            var fileName = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            // インポートしたアセットはスルー
            if (ignoreFolders.Any(ignoreFolder => folderPath.StartsWith(ignoreFolder)))
            {
                return false;
            }

            // 許可された文字列のみで構成されている
            if (Validation(fileName))
            {
                return false;
            }

            // 許可された文字列以外を含んでいる
            while (!Validation(fileName))
            {
                // Until the user picks forced renaming, every invalid name first raises the
                // EventBridge dialog. ManuallyRename, and any value not listed, fall through to
                // the save panel, while Cancel leaves this asset unchanged.
                if (!isSpeedMode)
                {
                    switch (EventBridge.InvokeDetectedProhibitedAssetName(fileName))
                    {
                        case ProhibitedAsestNameAction.ManuallyRename:
                            break;
                        case ProhibitedAsestNameAction.Cancel:
                            return false;
                        case ProhibitedAsestNameAction.CorrectlyNameForcingly:
                            isSpeedMode = true;
                            break;
                    }
                }

                var newFileName = string.Empty;
                // The panel repeats while the answer is empty, unchanged, or names an existing
                // asset with the same folder and extension. The outer loop then rechecks the
                // characters, so an answer like "my tex#" only brings the panel up again.
                while (string.IsNullOrEmpty(newFileName) || newFileName == fileName || AssetDatabase.LoadAssetAtPath(folderPath + newFileName + extension, typeof(Object)) != null)
                {
                    // The panel opens on the asset's folder, and only the file-name part of the
                    // returned path is used, so picking another folder does not move the asset.
                    var newPath = EditorUtility.SaveFilePanel(TranslationDatabase.GetTranslation("AssetNameValidator_InputNewFileName"), folderPath, fileName, "");
                    if (string.IsNullOrEmpty(newPath))
                    {
                        return false;
                    }

                    newFileName = Path.GetFileName(newPath);
                }

                fileName = newFileName;
            }

            // RenameAsset takes the name without extension and keeps the asset in its folder;
            // returning true makes the pass queue a refresh.
            AssetDatabase.RenameAsset(path, fileName);
            return true;
        }

        /// <summary>
        /// 正規表現を使用してインポートされたアセットを検証する
        /// </summary>
        private static bool Validation(string fileName)
            => !Regex.IsMatch(fileName, "[^a-zA-Z0-9-_.() ]");
    }
}

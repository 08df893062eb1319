/*
 * Provides editor helpers for asset files: finding a prefab instance's source asset path, saving
 * an asset with a free numbered name, copying an Animator avatar between objects, and decorating
 * file names. SaveAsset calls AddIncrementNum when the requested name is already taken. Everything
 * goes through Unity's AssetDatabase and the file system.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ALVERIX.VketCloudSDK.Core;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class AssetUtility
    {
        public static string GetPrefabPath(GameObject obj)
        {

            var source = PrefabUtility.GetCorrespondingObjectFromOriginalSource(obj);
            // An object with no prefab source yields an empty string.
            string path = "";
            if (source != null)
                path = AssetDatabase.GetAssetPath(source);
            return path;
        }


        public static T SaveAsset<T>(T asset, string folderPath, string name, string windowTitle = "")
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new Exception("File name is not defined.");
                }

                //保存先ディレクトリが無ければ作成
                string dir = Path.Combine(folderPath, typeof(T).Name);
                // The subfolder is named after T, so an AnimationClip lands in
                // folderPath/AnimationClip.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                //重複を避ける
                string path = Path.Combine(dir, name);
                var filePaths = Directory.GetFiles(dir);
                // Path.Combine joins as Directory.GetFiles does, so an existing file is matched on
                // any platform.
                if (filePaths.Contains(path + ".anim")) path = Path.Combine(dir, AddIncrementNum(dir, name, "anim"));

                // The .anim extension is used for any T, matching the duplicate check above.
                AssetDatabase.CreateAsset((asset as UnityEngine.Object), path + ".anim");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Debug.LogError("Error");
                EditorUtility.DisplayDialog(windowTitle, TranslationDatabase.GetTranslation("HEMAnimationConverter_SavePathWarning"), "OK");
                // After logging and showing the dialog, the exception is rethrown so the caller
                // still sees the failure.
                throw;
            }
            // Saving and marking dirty happen only when creation succeeded.
            AssetDatabase.SaveAssets();
            EditorUtility.SetDirty(asset as UnityEngine.Object);

            return asset;
        }

        public static bool CopyAvatar(GameObject source, GameObject target)
        {
            bool isSucceed = false;
            Animator targetAnimator;
            // The target gains an Animator even when the source has none, and the method then
            // returns false.
            if (!target.TryGetComponent(out targetAnimator))
            {
                targetAnimator = target.AddComponent<Animator>();
            }

            if (source.TryGetComponent(out Animator sourceAnimator))
            {
                targetAnimator.avatar = sourceAnimator.avatar;
                isSucceed = true;
            }
            return isSucceed;
        }

        public static string AddPrefixSuffix(string fileName, string prefix = "", string suffix = "", string splitter = "_")
        {
            string result = fileName;
            // A null or empty name becomes "FileName"; for example ("Walk","Hem","Loop") gives
            // "Hem_Walk_Loop".
            if (string.IsNullOrEmpty(fileName)) result = "FileName";
            if (!string.IsNullOrEmpty(prefix)) result = prefix + splitter + result;
            if (!string.IsNullOrEmpty(suffix)) result += splitter + suffix;
            return result;
        }


        public static string AddIncrementNum(string path, string fileName, string ext)
        {
            var di = new DirectoryInfo(path);
            string pattern = @"(?i)_(\d{3})\." + ext + "$";

            // The ??? wildcard matches any three characters, and the regex keeps only three-digit
            // suffixes; with no match the maximum defaults to 0.
            int maxIncNum = di.GetFiles($"{fileName}_???.{ext}")
                .Select(fi => Regex.Match(fi.Name, pattern))
                .Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value))
                .DefaultIfEmpty(0)
                .Max();

            // With Walk_001.anim and Walk_004.anim present this returns "Walk_005", and with none
            // it returns "Walk_001"; the caller appends the extension.
            return string.Format($"{fileName}_{maxIncNum + 1:d3}");
        }

    }

}

using System.IO;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// Path helpers that return forward slashes, the separator used for asset paths.
    /// </summary>
    public static class HEMExportPathUtils
    {
        /// <summary>
        /// 代替の ディレクトリパスを取得（ファイルパスから取得すると区切り文字がバックスラッシュ表記になる、VketCloudSDKAssetLoader にてエラーとなるため差し替えを行っている）
        /// </summary>
        /// <param name="path"></param>
        public static string GetDirectoryPathWithAlternativeSeparator(string path)
        {
            // e.g. "Assets\Anim\a.anim" on Windows gives "Assets/Anim".
            return Path.GetDirectoryName(path).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// 絶対パスから相対パスを取得する
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <returns>そのファイルが Assets から始まるパスならそのファイルパスの文字列、始まらないなら null</returns>
        public static string AbsoluteToRelativePath(string absolutePath)
        {
            // Null and empty input both give null.
            if (string.IsNullOrEmpty(absolutePath)) return null;

            var parentPath = GetPathWithAlternativeSeparator(Directory.GetCurrentDirectory() + "/Assets");
            var childPath = GetPathWithAlternativeSeparator(absolutePath);

            // The folder itself or a path below it; a sibling such as "Assets2/x" does not match.
            if (childPath == parentPath || childPath.StartsWith(parentPath + "/"))
            {
                return "Assets" + childPath.Substring(parentPath.Length);
            }
            else
            {
                return null;
            }
        }
        private static string GetPathWithAlternativeSeparator(string path)
        {
            return path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

    }
}

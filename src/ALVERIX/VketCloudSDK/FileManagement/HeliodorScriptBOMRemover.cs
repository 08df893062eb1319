/*
 * Strips the leading three bytes held in s_bom from HeliScript .hs files after Unity imports them.
 * Unity calls OnPostprocessAllAssets with the imported paths. Each path is filtered by extension,
 * then by reading its first bytes, and the files that match are rewritten in place without the
 * marker.
 */
using System.IO;
using System.Linq;
using UnityEditor;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    internal class HeliodorScriptBOMRemover : AssetPostprocessor
    {
        private static readonly byte[] s_bom = { 0xEF, 0xBB, 0xBF };

        private static void OnPostprocessAllAssets(
            string[] importedAssets,
            string[] deletedAssets,
            string[] movedAssets,
            string[] movedFromAssetPaths)
        {
            // ToList runs every HasBOM check, closing each read stream, before any Remove reopens
            // a file for writing.
            importedAssets
                .Where(x => IsHeliscript(x))
                .Where(x => HasBOM(x))
                .ToList()
                .ForEach(x => Remove(x));
        }

        private static bool HasBOM(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // A file shorter than the marker cannot start with it; this check also keeps Read
                // from filling only part of the buffer.
                if (file.Length < s_bom.Length) return false;

                var bytes = new byte[s_bom.Length];
                file.Read(bytes, 0, s_bom.Length);

                return s_bom.SequenceEqual(bytes);
            }
        }

        private static bool IsHeliscript(string path)
        {
            // The match is case-sensitive, so a file ending in .HS is not processed.
            return path.EndsWith(".hs");
        }

        private static void Remove(string path)
        {
            var source = File.ReadAllBytes(path);

            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                // Writes everything after the first s_bom.Length bytes. FileMode.Create truncates
                // the file first, which is why the whole content was read into memory beforehand.
                file.Write(source, s_bom.Length, source.Length - s_bom.Length);
            }
        }
    }
}

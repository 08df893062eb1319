/*
 * Reads the lightmap section: an int count, then per entry a null-terminated path relative to
 * srcPath/tex, which is loaded with BinaryHelper.GetTexture into a LightmapData and followed by
 * four skipped bytes. Two trailing ints close the section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [System.Serializable]
    public class HEOLightMapReader:System.IDisposable
    {
        [SerializeField] private List<LightmapData> _lightMap;
        private readonly HEOObjectPreviewType _type;


        public HEOLightMapReader(HEOObjectPreviewType type)
        {
            _type = type;
        }

        //<summary>
        // テクスチャの参照情報を取得する
        //</summary>
        public void Read(BinaryReader reader,string srcPath)
        {
            _lightMap = new List<LightmapData>();
            // Resolved to a full path so it can be compared with each texture's full path.
            var texDir = Path.GetFullPath(Path.Combine(srcPath, "tex"));
            var lightMapCount = reader.ReadInt32();
            for (var idx = 0; idx < lightMapCount; idx++)
            {
                var lightmap = new LightmapData();

                var path = StreamHelper.ReadNullTerminatedString(reader);
                var texPath = Path.GetFullPath(Path.Combine(texDir, path));
                if (!IsInsideFolder(texPath, texDir))
                {
                    throw new InvalidDataException($"Lightmap texture path is outside the texture folder: {path}");
                }
                var tex = BinaryHelper.GetTexture(texPath);
                lightmap.lightmapColor = tex;

                // Four bytes follow each path and are skipped to keep the stream position in step.
                reader.ReadBytes(4);
                _lightMap.Add(lightmap);
            }

            var lightMapTexModeCount = reader.ReadInt32();
            var lightMapTexModeIndex = reader.ReadInt32();
        }

        /// <summary>
        /// Appends a separator unless one is already present, so a sibling folder such as tex2 is
        /// not counted as inside tex. The ordinal comparison is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string fullPath, string folder)
        {
            var prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                         folder.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? folder
                : folder + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.Ordinal);
        }

        public void Dispose()
        {
           
        }
    }
}

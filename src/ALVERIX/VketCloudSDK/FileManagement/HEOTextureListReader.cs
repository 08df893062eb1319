/*
 * Builds an indexed list of textures, either from an HEO texture section by loading each named
 * file from a tex folder, or from the images embedded in a glTF binary. Materials fetch textures
 * by index through GetTexture, so the list order must match the indices in the file. Dispose
 * destroys every texture in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class HEOTextureListReader : IDisposable
    {
        private readonly HEOObjectPreviewType _type;
        private List<Texture2D> _textures;

        private string _textureFolder;

        public HEOTextureListReader(HEOObjectPreviewType type)
        {
            _type = type;
        }

        public IEnumerable<Texture2D> Textures
        {
            get => _textures;
        }

        /// <summary>
        /// Each entry is a NUL-terminated file name, a wrap int (1 means Clamp, any other value
        /// means Repeat) and four skipped bytes.
        /// </summary>
        public void Read(BinaryReader reader, string srcPath)
        {
            _textures = new List<Texture2D>();
            _textureFolder = Path.Combine(srcPath, "tex");

            var texCount = reader.ReadInt32();
            for (int i = 0; i < texCount; i++)
            {
                var name = StreamHelper.ReadNullTerminatedString(reader);
                var path = Path.Combine(_textureFolder, name);

                // The 1x1 placeholder is used when the file is missing, so later textures keep
                // their indices.
                var tex = new Texture2D(1, 1);

                if (File.Exists(path))
                {
                    tex = BinaryHelper.GetTexture(path);
                }
                _textures.Add(tex);

                var wrapType = reader.ReadInt32();
                tex.wrapMode = wrapType == 1 ? TextureWrapMode.Clamp : TextureWrapMode.Repeat;
                reader.ReadBytes(4);
            }
        }

        public void Dispose()
        {
            if (_textures != null)
            {
                foreach (var f in _textures)
                {
                    UnityEngine.Object.DestroyImmediate(f);
                }

                _textures.Clear();
            }
        }

        /// <summary>
        /// Out-of-range indices, including -1, return null instead of throwing. The list must first
        /// be filled by Read or by one of the ReadVRM overloads.
        /// </summary>
        public Texture2D GetTexture(int index)
        {
            if (index < 0 || index >= _textures.Count) return null;
            else return _textures[index];
        }

        /// <summary>
        /// Reads images straight from the JSON, using each entry's bufferView and its optional
        /// name. A file with no images array leaves the list empty.
        /// </summary>
        public void ReadVRM(VRMParserCore core)
        {
            _textures = new List<Texture2D>();
            var jsonChunk = core.GetJSONChunk();
            var rawImages = jsonChunk.GetProperty("images") as JArray;
            if (rawImages == null) return;

            foreach (JToken raw in rawImages)
            {
                var bufferIndex = raw["bufferView"].Value<int>();
                var bytes = BinaryHelper.GetBytesWithBufferView(core, bufferIndex);

                // LoadImage replaces the 2x2 placeholder size with the size of the decoded image.
                var tex = new Texture2D(2, 2)
                {
                    name = raw["name"]?.Value<string>()
                };

                tex.LoadImage(bytes);
                tex.Apply();
                _textures.Add(tex);
            }
        }

        /// <summary>
        /// Decodes every image first, then adds one entry per glTF texture through its source
        /// index, so list indices match the texture indices that materials use. A source outside
        /// the image range gives a null entry, which keeps later indices aligned: with two images,
        /// sources 1, 5, 0 give image 1, null, image 0.
        /// </summary>
        public void ReadVRM(VRMChunk vrmChunk, VRMParserCore core)
        {
            _textures = new List<Texture2D>();
            var textures = new List<Texture2D>();
            foreach (var image in vrmChunk.images)
            {
                var bufferView = vrmChunk.bufferViews[image.bufferView];
                var bytes = BinaryHelper.GetBytesWithBufferView(core, bufferView);

                var tex = new Texture2D(2, 2)
                {
                    name = image.name
                };

                tex.LoadImage(bytes);
                tex.Apply();

                textures.Add(tex);
            }

            foreach (var textureChunk in vrmChunk.textures)
            {
                var index = textureChunk.source;
                Texture2D texture = null;
                if (index >= 0 && index < textures.Count)
                {
                    texture = textures[index];
                }

                _textures.Add(texture);
            }
        }
    }
}

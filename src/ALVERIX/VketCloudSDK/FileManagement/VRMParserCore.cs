/*
 * Parses a binary container made of a 12-byte header followed by a run of chunks, keeping every
 * chunk in file order in a list. Either constructor reads the whole input at once, and the getters
 * then work on that list. GetThumbnailInfo follows the JSON chunk's images and bufferViews entries
 * to cut a thumbnail out of a binary chunk and decode it into a texture.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class VRMParserCore
    {
        private readonly List<Chunk> chunks = new List<Chunk>();
        private const uint MAGIC = 0x46546c67U;
        private const string THUMBNAIL_NAME = "Thumbnail";

        /// <summary>
        /// Returns null when the chunk at that index is of another type; an index beyond the list
        /// throws.
        /// </summary>
        public T GetChunk<T>(int index) where T : Chunk
        {
            return chunks[index] as T;
        }

        public VRMParserCore(string path)
        {
            using (var fileStream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    Parse(reader);
                }
            }
        }
        /// <summary>
        /// Disposing the BinaryReader also closes the given stream, so the caller cannot reuse it
        /// afterwards.
        /// </summary>
        public VRMParserCore(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                Parse(reader);
            }
        }

        private void Parse(BinaryReader reader)
        {
            // A wrong magic number or an unsupported version only logs a warning and leaves the
            // chunk list empty, so later lookups return null.
            var magic = reader.ReadUInt32();
            if (magic != MAGIC)
            {
                Debug.LogWarning($"Not a VRM File!");
                return;
            }

            var VRMVersion = reader.ReadUInt32();
            if (VRMVersion > 2)
            {
                Debug.LogWarning($"VRM File Version ({VRMVersion}) too early to handle!");
                return;
            }

            // The header's total length is compared with the absolute stream position, so the
            // stream must start at the header. Each pass consumes one whole chunk through
            // Chunk.Generate.
            var length = reader.ReadUInt32();
            while (reader.BaseStream.Position < length)
            {
                var chunk = Chunk.Generate(reader);
                chunks.Add(chunk);
            }
        }

        /// <summary>
        /// Returns the first JSON chunk in file order, or null when there is none.
        /// </summary>
        public JSONChunk GetJSONChunk()
        {
            foreach(var chunk in chunks)
            {
                if(chunk is JSONChunk json)
                {
                    return json;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null, usually after a warning, when any link in the images, bufferViews and
        /// buffer chain is missing or the bytes do not decode as an image.
        /// </summary>
        public Texture2D GetThumbnailInfo()
        {
            var chunk = GetJSONChunk();
            if (chunk != null)
            {
                var token = chunk.GetProperty("images");
                // Stays -1 unless the first image named Thumbnail has an integer bufferView. The
                // loop stops at that first name match either way.
                int imgIndex = -1;
                if (token is JArray images)
                {
                    for (int i = 0; i < images.Count; i++)
                    {
                        JToken imageToken = token[i];
                        if (imageToken is JObject ThumbnailCandidate)
                        {
                            if (ThumbnailCandidate.TryGetValue("name", out var nameJToken))
                            {
                                if (nameJToken.Type == JTokenType.String && nameJToken.Value<string>() == THUMBNAIL_NAME)
                                {
                                    if (ThumbnailCandidate.TryGetValue("bufferView", out var valueJToken))
                                    {
                                        if (valueJToken.Type == JTokenType.Integer)
                                        {
                                            imgIndex = valueJToken.Value<int>();
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }

                if (imgIndex >= 0)
                {
                    token = chunk.GetProperty("bufferViews");
                    if (token is JArray bufferViews)
                    {
                        if (imgIndex < bufferViews.Count)
                        {
                            var bufferView = bufferViews[imgIndex];
                            var bufferIndex = bufferView?["buffer"]?.Value<int>();
                            var byteOffset = bufferView?["byteOffset"]?.Value<int>();
                            var byteLength = bufferView?["byteLength"]?.Value<int>();

                            // byteOffset falls back to 0 when absent, but byteLength is required
                            // to continue.
                            if (byteLength != null)
                            {
                                var binaryChunkIndex = bufferIndex.Value;
                                var binaryOffset = byteOffset ?? 0;
                                var binaryLength = byteLength.Value;

                                // Buffer index N maps to chunk N + 1, so the first chunk is taken
                                // to be the JSON one. A view with buffer 0, byteOffset 100 and
                                // byteLength 50 copies bytes 100 to 149 of chunk 1.
                                var bufferChunk = chunks[binaryChunkIndex + 1];

                                if(bufferChunk is BinaryChunk binaryChunk)
                                {
                                    var originalImageData = binaryChunk.binaryData;
                                    byte[] ImageData = new byte[binaryLength];
                                    System.Array.Copy(originalImageData, binaryOffset, ImageData, 0, binaryLength);
                                    // The 2 x 2 size is a placeholder. LoadImage resizes the
                                    // texture to the decoded image, and returns false for data it
                                    // cannot decode.
                                    Texture2D tex = new Texture2D(2, 2);

                                    if (tex.LoadImage(ImageData))
                                    {
                                        return tex;
                                    }
                                    else
                                    {
                                        Debug.LogWarning("Image not readable");
                                        return null;
                                    }
                                }
                            }

                        }
                        else
                        {
                            Debug.LogWarning($"Array index out of bounds ({imgIndex}/{bufferViews.Count})");
                        }

                    }
                    else
                    {
                        Debug.LogWarning($"bufferViews corrupted");
                    }
                }
            }
            return null;
        }
    }
}

/*
 * Decodes a chunk body as text and parses it as JSON, and the top level must be an object.
 * GetProperty then walks that object along a dotted path of property names.
 */
using System.IO;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class JSONChunk : Chunk
    {
        public string JSONText { get; private set; } = "";
        private JObject JsonObject;
        public JSONChunk(BinaryReader reader, uint length) : base(reader, length) { }

        internal override void ReadData(byte[] BinaryData)
        {
            using (var stream = new MemoryStream(BinaryData))
            using (var sr = new StreamReader(stream))
            {
                JSONText = sr.ReadToEnd();
            }

            // This runs inside the base constructor, so a top-level array or scalar makes the
            // exception escape Chunk.Generate.
            var parsed = JsonConvert.DeserializeObject(JSONText);
            if(parsed is JObject o)
            {
                JsonObject = o;
            }
            else
            {
                throw new System.Exception("Json parsing failed");
            }
        }
        /// <summary>
        /// Each dot-separated segment is looked up as a property of the current object, so "a.b"
        /// returns the value under b inside a. A missing name, or a step that lands on a non-object
        /// such as an array, returns null. Indexed paths like "images.0" therefore yield null.
        /// </summary>
        public JToken GetProperty(string path)
        {
            var jPathArray = path.Split(".".ToCharArray());
            var currentObject = JsonObject as JToken;
            for (int i = 0; i < jPathArray.Length; ++i)
            {
                if (currentObject is JObject jObject)
                {
                    if (jObject.TryGetValue(jPathArray[i], out var value))
                    {
                        if (value != null)
                        {
                            currentObject = value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return currentObject;
        }
    }
}

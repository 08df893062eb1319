/*
 * Serializable material record with alpha settings, free-form extensions and a nested
 * metallic-roughness block; both nested objects start non-null.
 */
using System.Collections.Generic;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class MaterialChunk
    {
        public class PbrMetallicRoughness
        {
            public float[] baseColorFactor;
            /// <summary>
            /// Untyped map that starts empty, so an untextured material writes an empty object.
            /// </summary>
            public Dictionary<string, object> baseColorTexture = new Dictionary<string, object>();
            public float metallicFactor;
            /// <summary>
            /// -1 marks no texture, and ShouldSerializemetallicRoughnessTexture drops the field for
            /// any negative value.
            /// </summary>
            public int metallicRoughnessTexture = -1;
            public float roughnessFactor;

            public bool ShouldSerializemetallicRoughnessTexture()
            {
                return metallicRoughnessTexture >= 0;
            }
        }

        public float alphaCutoff;
        public string alphaMode;
        public bool doubleSided;
        public Dictionary<string, object> extensions = new Dictionary<string, object>();
        public string name;
        public PbrMetallicRoughness pbrMetallicRoughness = new PbrMetallicRoughness();
    }
}

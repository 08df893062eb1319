/*
 * Applies one VRM material-property record to a Unity Material. SetMaterial copies the name and
 * render queue, then floats, keywords, texture slots and vectors in that order, skipping each
 * group whose dictionary is null. Last, tagMap's RenderType may overwrite the blend state and
 * render queue. Texture slots pick from the caller's textures array, and each vector entry is
 * routed by whether the shader declares that name as a texture, color or vector property. The
 * shader must already be set on mat, because the vector step queries it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class MaterialPropertiesVRM
    {
        public string name;
        public int renderQueue;
        public string shader;

        public Dictionary<string, float> floatProperties = new Dictionary<string, float>();
        public Dictionary<string, bool> keywordMap = new Dictionary<string, bool>();
        public TagMap tagMap = new TagMap();
        public Dictionary<string, int> textureProperties = new Dictionary<string, int>();
        public Dictionary<string, float[]> vectorProperties = new Dictionary<string, float[]>();

        /// <summary>
        /// Each integer in textureProperties indexes textures; -1 is skipped, and any other value
        /// must be in range.
        /// </summary>
        public void SetMaterial(Material mat, Texture[] textures)
        {
            mat.name = name;
            // This queue value is overwritten by SetRenderMode when tagMap is non-null and its
            // RenderType is one of the four handled strings.
            mat.renderQueue = renderQueue;

            if (floatProperties != null)
                foreach (var (key, value) in floatProperties)
                    mat.SetFloat(key, value);
            if (keywordMap != null)
                foreach (var (key, value) in keywordMap)
                {
                    if (value)
                        mat.EnableKeyword(key);
                    else
                        mat.DisableKeyword(key);
                }
            if (textureProperties != null)
                foreach (var (key, value) in textureProperties)
                    if (value != -1)
                        mat.SetTexture(key, textures[value]);
            if (vectorProperties != null)
            {
                // Built once per call: the texture property names, plus a name-to-type map over
                // all shader properties, so each vector entry is classified without rescanning the
                // shader.
                var texturePropertyNames = mat.GetTexturePropertyNames().ToList();
                var propCount = ShaderUtil.GetPropertyCount(mat.shader);
                var propIndices = Enumerable.Range(0, propCount);
                var shaderPropertyLookup = propIndices.ToDictionary(x => ShaderUtil.GetPropertyName(mat.shader, x), x => ShaderUtil.GetPropertyType(mat.shader, x));

                foreach (var kv in vectorProperties)
                {
                    var propertyName = kv.Key;

                    // Names that the material lacks are skipped rather than set. Every value array
                    // used below must hold at least four floats.
                    if (!mat.HasProperty(propertyName))
                        continue;
                    if (texturePropertyNames.Contains(propertyName))
                    {
                        propertyName += "_ST";
                        // For a texture name, the four floats go to its <name>_ST tiling/offset
                        // vector with the halves swapped: [0.1, 0.2, 2, 3] becomes (2, 3, 0.1,
                        // 0.2), so elements 2 and 3 become tiling and 0 and 1 become offset.
                        mat.SetVector(propertyName, new Vector4(kv.Value[2], kv.Value[3], kv.Value[0], kv.Value[1]));
                    }
                    else if (shaderPropertyLookup.ContainsKey(propertyName))
                    {
                        if (!shaderPropertyLookup.TryGetValue(propertyName, out var propertyType))
                            continue;

                        // Only Color and Vector properties receive the value; float, range and
                        // texture types found in the lookup are left untouched.
                        switch (propertyType)
                        {
                            case ShaderUtil.ShaderPropertyType.Color:
                            case ShaderUtil.ShaderPropertyType.Vector:
                                mat.SetVector(propertyName, new Vector4(kv.Value[0], kv.Value[1], kv.Value[2], kv.Value[3]));
                                break;
                        }
                    }
                }
            }

            // With a null tagMap, the blend state left by the float and keyword steps stays in
            // place.
            if (tagMap != null)
                SetRenderMode(mat);
        }

        private void SetRenderMode(Material mat)
        {
            // An unrecognised RenderType matches no case and changes nothing. Cutout and
            // TransparentCutout produce identical settings.
            switch (tagMap.RenderType)
            {
                case "Opaque":
                    mat.SetOverrideTag("RenderType", "Opaque");
                    mat.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                    mat.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.Zero);
                    mat.SetInt("_ZWrite", 1);
                    mat.DisableKeyword("_ALPHATEST_ON");
                    mat.DisableKeyword("_ALPHABLEND_ON");
                    mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    mat.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Geometry;
                    break;
                case "Cutout":
                    mat.SetOverrideTag("RenderType", "TransparentCutout");
                    mat.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                    mat.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.Zero);
                    mat.SetInt("_ZWrite", 1);
                    mat.EnableKeyword("_ALPHATEST_ON");
                    mat.DisableKeyword("_ALPHABLEND_ON");
                    mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    mat.renderQueue = (int) UnityEngine.Rendering.RenderQueue.AlphaTest;
                    break;
                // Transparent is the only mode here that blends by source alpha, turns depth
                // writes off and uses the Transparent queue.
                case "Transparent":
                    mat.SetOverrideTag("RenderType", "Transparent");
                    mat.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
                    mat.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    mat.SetInt("_ZWrite", 0);
                    mat.DisableKeyword("_ALPHATEST_ON");
                    mat.EnableKeyword("_ALPHABLEND_ON");
                    mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    mat.renderQueue = (int) UnityEngine.Rendering.RenderQueue.Transparent;
                    break;
                case "TransparentCutout":
                    mat.SetOverrideTag("RenderType", "TransparentCutout");
                    mat.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                    mat.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.Zero);
                    mat.SetInt("_ZWrite", 1);
                    mat.EnableKeyword("_ALPHATEST_ON");
                    mat.DisableKeyword("_ALPHABLEND_ON");
                    mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    mat.renderQueue = (int) UnityEngine.Rendering.RenderQueue.AlphaTest;
                    break;
            }
        }
    }
}

/*
 * Collects scene lightmap data for export and turns each lightmap into PNG bytes. Initialize must
 * run before GetPNGBinary, because it sets m_LightMapEncoding, which decides whether the pixels
 * are rewritten. Initialize also counts the lightmaps and detects a realtime directional light.
 * GetPNGBinary copies a lightmap's color texture through a temporary render texture into a
 * readable texture, converts it if needed, encodes it and destroys the copy. The UnityEditor calls
 * make this editor-only code.
 */
using UnityEditor;
using UnityEngine;
using HEOExporter.HEOComponent;
using HEOExporter.HEO;

namespace heliodor
{
    public class HEOLightmap : IHEOLightmapComponent
    {
        #region IHEOLightmapComponent methodes

        public int m_NumOfLightmap { get; set; } = 0;
        public bool m_UseDirectionlLight { get; set; } = false;

        public LightMapEncodeType m_LightMapEncoding { get; set; } = LightMapEncodeType.RGBM;
        public void Initialize()
        {
            // lightmap情報の格納
            m_NumOfLightmap = LightmapSettings.lightmaps.Length;
            

            // ライトの情報の格納
            var lights = Object.FindObjectsOfType(typeof(Light)) as Light[];
            // The loop stops at the first active directional light baked as Realtime; Mixed or
            // Baked directional lights leave m_UseDirectionlLight false.
            foreach (var light in lights)
            {
                if (m_UseDirectionlLight)
                {
                    break;
                }
                // 無効ならパス
                if (!light.isActiveAndEnabled || light.type != LightType.Directional)
                { continue; }

                if (light.lightmapBakeType == LightmapBakeType.Realtime)
                {
                    m_UseDirectionlLight = true;
                }
            }
            
            // Only an Android build target selects AbsMul; every other target uses RGBM.
            if (EditorUserBuildSettings.activeBuildTarget == BuildTarget.Android)
            {
                m_LightMapEncoding = LightMapEncodeType.AbsMul;
            }
            else
            {
                m_LightMapEncoding = LightMapEncodeType.RGBM;
            }
        }

        #endregion

        public byte[] GetPNGBinary(int lightmapIndex)
        {
            // lightmapIndex must lie in 0..m_NumOfLightmap-1, or the array access throws.
            var lightmapData = LightmapSettings.lightmaps[lightmapIndex];
            var srcTex = lightmapData.lightmapColor;

            var readableTexture = CreateReadableTexture2D(srcTex, m_LightMapEncoding);
            var pngBytes = readableTexture.EncodeToPNG();
            Object.DestroyImmediate(readableTexture);

            return pngBytes;
        }

        private static Texture2D CreateReadableTexture2D(Texture2D texture2d, LightMapEncodeType encodeType)
        {
            // Blitting into a linear temporary render texture lets ReadPixels read back a texture
            // that the CPU could not read directly.
            var rt = RenderTexture.GetTemporary(
                            texture2d.width,
                            texture2d.height,
                            0,
                            RenderTextureFormat.Default,
                            RenderTextureReadWrite.Linear);
            Graphics.Blit(texture2d, rt);
            // The previously active render texture is saved and restored before returning, so the
            // caller's rendering state is unchanged.
            var previousRenderTexture = RenderTexture.active;
            RenderTexture.active = rt;
            
			var readableTexture = new Texture2D(texture2d.width, texture2d.height);
			readableTexture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);


            Color32[] pixels = readableTexture.GetPixels32();
            if(encodeType == LightMapEncodeType.AbsMul)
            {
                // AbsMul blends each channel toward white by how far alpha is below 255, then
                // makes the pixel opaque; r 100 with a 55 gives 100 + 155*200/255 = 221. The
                // result never exceeds 255, so the byte cast cannot wrap.
                for (int i = 0; i < pixels.Length; i++)
                {
                    //※ RGBM形式のlightmapにはrgb(黒色の背景)が入っているので、ブレンドします。退避型かつブレンド系Shaderは黒色で演算されてしまいます。
                    pixels[i].r = (byte)(pixels[i].r + (255 - pixels[i].r) * (255 - pixels[i].a) / 255);
                    pixels[i].g = (byte)(pixels[i].g + (255 - pixels[i].g) * (255 - pixels[i].a) / 255);
                    pixels[i].b = (byte)(pixels[i].b + (255 - pixels[i].b) * (255 - pixels[i].a) / 255);
                    pixels[i].a = 255;
                }
            }

			readableTexture.SetPixels32(pixels);
			// Apply uploads the edited pixels so that EncodeToPNG sees them.
			readableTexture.Apply();
            
            RenderTexture.active = previousRenderTexture;
            RenderTexture.ReleaseTemporary(rt);
            return readableTexture;
        }
    }
}

/*
 * Wraps a Unity ReflectionProbe for export. Initialize copies the probe's instance ID, box
 * projection flag, center and size, computes a mip count from its resolution, and throws when the
 * probe has HDR enabled. With a null probe, Initialize keeps the defaults. GetPNGBinaryList needs
 * a non-null probe whose baked texture is a Cubemap, and it turns each face into a PNG with its
 * rows flipped vertically.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace heliodor
{
    public class HEOReflectionProbe : IHEOReflectionProbeComponent
    {
        public int m_InstanceID { get; set; } = -1;
        public bool m_UseBoxProjection { get; set; } = false;
        public System.Numerics.Vector3 m_Center { get; set; } = new System.Numerics.Vector3(0.0f, 0.0f, 0.0f); // Default value
        public System.Numerics.Vector3 m_Size { get; set; } = new System.Numerics.Vector3(1.0f, 1.0f, 1.0f); // Default value
        public int m_MipmapCount { get; set; } = 1; //デフォルトのMipmap数は1となる。
        private readonly ReflectionProbe m_ReflectionProbe = null;

        public HEOReflectionProbe(ReflectionProbe reflectionProbe)
        {
            m_ReflectionProbe = reflectionProbe;
        }

        public void Initialize()
        {
            if (m_ReflectionProbe != null){
                m_InstanceID = m_ReflectionProbe.GetInstanceID ();
                m_UseBoxProjection = m_ReflectionProbe.boxProjection;
                m_Center =  new System.Numerics.Vector3(m_ReflectionProbe.center.x, m_ReflectionProbe.center.y, m_ReflectionProbe.center.z);
                m_Size =  new System.Numerics.Vector3(m_ReflectionProbe.size.x, m_ReflectionProbe.size.y, m_ReflectionProbe.size.z);

                //APIで計算された値だと、Level0のCubeMapが大きすぎる気がするので計算し直し
                int mipmapCountCalc = 1;
                int resolution = m_ReflectionProbe.resolution;
                // The mip count is one plus the number of halvings down to 1: resolution 128
                // halves seven times, giving 8, and resolution 1 gives 1.
                while(resolution > 1)
                {
                    resolution /= 2;
                    mipmapCountCalc += 1;
                }
                m_MipmapCount = mipmapCountCalc;


                //ReflectionProbe のデータは まずHDRのデータとなるので、Jpgで格納しようとすると暗くなる（exposure?が原因？）
                if (m_ReflectionProbe.hdr) throw new Exception("HDR Error: リフレクションプローブ (" + m_ReflectionProbe.name + ")のHDRにチェックが入っています。CubeMapが暗くなる恐れがあるのでHDRのチェックを外しリフレクションプローブのベイクをやり直してください。");
            }
        }
        public List<byte[]> GetPNGBinaryList()
        {
            var pngList = new List<byte[]>();

            // The as cast yields null when the baked texture is not a Cubemap.
            var cubemap = m_ReflectionProbe.bakedTexture as Cubemap;
            uint resolution = (uint)m_ReflectionProbe.resolution;

            // Faces are read in CubemapFace order: PositiveX, NegativeX, PositiveY, NegativeY,
            // PositiveZ, NegativeZ.
            for (int faceIdx = 0; faceIdx < 6; faceIdx++)
            {
                var pixels = cubemap.GetPixels((CubemapFace)faceIdx);

                // An empty face is logged and skipped, so the list can hold fewer than six entries
                // and later faces shift to lower indices.
                if (pixels == null || pixels.Length == 0)
                {
                    Debug.Log ("colors empty");
                }else{
                    //Y軸だけ反転する。
                    //cubemapのデータは一次元配列に扱われるため、2次配列のデータをぶち込む
                    Color[] flippedPixels = new Color[pixels.Length];
                    for (int pixel_y = 0; pixel_y < resolution; pixel_y++) {
                        for (int pixel_x = 0; pixel_x < resolution; pixel_x++) {
                            // Row y moves to row resolution-1-y; with resolution 4, the pixel at
                            // index 1 (x 1, y 0) lands at index 3*4+1 = 13.
                            flippedPixels [(resolution - pixel_y - 1) * resolution + pixel_x] = pixels [pixel_y * resolution + pixel_x];
                        }
                    }
                    var readableTexture = new Texture2D((int)resolution, (int)resolution);
                    readableTexture.SetPixels(flippedPixels);
                    readableTexture.Apply();

                    var pngBytes = readableTexture.EncodeToPNG();
                    // Each face's temporary texture is destroyed once it has been encoded.
                    UnityEngine.Object.DestroyImmediate(readableTexture);
                    pngList.Add(pngBytes);
                }
            }

            return pngList;
        }
    }
}

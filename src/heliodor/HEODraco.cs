/*
 * Holds Draco mesh-compression settings on a GameObject: an enable flag and quantization bit
 * counts for positions, normals, texture coordinates and vertex colors. The IHEODracoComponent
 * properties read and write the public fields, so inspector edits and interface access see the
 * same values. Initialize hands the component to HELDracoProvider.Provide and throws if that call
 * returns false.
 */
using System;
using HELMediator.ProvideModule;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;
using UnityEngine;

namespace heliodor
{
    /// <summary>
    /// Draco圧縮設定
    /// </summary>
    [AddComponentMenu("VKC Node/VKC Node Draco")]
    public class HEODraco : MonoBehaviour, IHEODracoComponent
    {
        #region IHEODracoComponent

        /// <summary>
        /// Enabled reads false until this field is set.
        /// </summary>
        public bool EnabledDraco = false;

        public bool Enabled
        {
            get
            {
                return EnabledDraco;
            }
            set
            {
                EnabledDraco = value;
            }
        }

        /// <summary>
        /// Each value is a bit count per quantized value: n bits give 2^n levels, so the default of
        /// 14 for positions gives 16384 steps per axis across the mesh bounds.
        /// </summary>
        public int PositionQuantization
        {
            get
            {
                return DracoPositionQuantization;
            }
            set
            {
                DracoPositionQuantization = value;
            }
        }

        /// <summary>
        /// Range(1, 32) on the backing fields limits inspector input only, so values set through
        /// these setters are not clamped.
        /// </summary>
        public int NormalQuantization
        {
            get
            {
                return DracoNormalQuantization;
            }
            set
            {
                DracoNormalQuantization = value;
            }
        }

        public int TexCoordQuantization
        {
            get
            {
                return DracoTexCoordQuantization;
            }
            set
            {
                DracoTexCoordQuantization = value;
            }
        }

        public int ColorQuantization
        {
            get
            {
                return DracoColorQuantization;
            }
            set
            {
                DracoColorQuantization = value;
            }
        }

        #endregion

        public void Initialize()
        {
            // Provide receives this component through its interface, and a false result makes the
            // caller throw instead of returning.
            if (!HELDracoProvider.Provide(this))
            {
                throw new Exception("[Error] HEODraco - Failed to initialize.");
            }
        }


        /// <summary>
        /// Dracoメッシュ圧縮に於ける座標の量子化ビット数
        /// </summary>
        [Range(1, 32)]
        public int DracoPositionQuantization = 14;

        /// <summary>
        /// Dracoメッシュ圧縮に於ける法線ベクトルの量子化ビット数
        /// </summary>
        [Range(1, 32)]
        public int DracoNormalQuantization = 10;

        /// <summary>
        /// Dracoメッシュ圧縮に於けるUV座標の量子化ビット数
        /// </summary>
        [Range(1, 32)]
        public int DracoTexCoordQuantization = 12;

        /// <summary>
        /// Dracoメッシュ圧縮に於ける頂点カラーの量子化ビット数
        /// </summary>
        [Range(1, 32)]
        public int DracoColorQuantization = 8;

        /// <summary>
        /// 内部情報ストレージ
        /// </summary>
        public CHEOInternalDataStorage InternalDataStorage
        {
            get;
            set;
        } = new CHEOInternalDataStorage();

    }
}

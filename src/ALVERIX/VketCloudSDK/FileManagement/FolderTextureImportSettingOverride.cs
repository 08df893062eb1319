/*
 * Lets a settings asset force chosen texture import options on the textures in its own folder.
 * Each option is an OverrideField pairing a doOverride flag with a value, so options left off keep
 * whatever the importer already had. FolderTextireImportSettingOverrideProcessor builds a
 * folder-to-asset map the first time a texture is preprocessed, then applies the matching asset's
 * fields before each texture import. After that it marks every texture readable, and it also marks
 * .fbx models readable.
 */
using ALVERIX.VketCloudSDK.Core;
using System;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// 指定したフォルダ以下にある文字画像のインポートセッティングを強制変更するスクリプタブルオブジェクト。
    /// </summary>
    public class FolderTextureImportSettingOverride : ScriptableObject
    {
        /// <summary>
        /// テクスチャの種類。Defaultだとsafeモード有効でバイナリにしたイメージをインポート失敗させる。Singleで回避
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureImporterType textureType = new OverrideFieldTextureImporterType();

        /// <summary>
        /// テクスチャの形状。2D、CubeMaps
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureImporterShape textureShape = new OverrideFieldTextureImporterShape();

        /// <summary>
        /// sRGB (Color Texture) 有効にすると色空間をリニアに変換するらしい
        /// </summary>
        [OverrideField]
        public OverrideFieldBool sRGBTexture = new OverrideFieldBool();

        /// <summary>
        /// DesignでいうテクスチャタブのAlpha Sourceに対応
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureImporterAlphaSourcel alphaSource = new OverrideFieldTextureImporterAlphaSourcel();


        /// <summary>
        /// Designでいうテクスチャタブのbypass sRGB sampling。
        /// JPEG2000 と HDR テクスチャの Alpha Is Transparency はアルファ値をラインプロファイルにする仕様らしい。
        /// 強制上書きするときは、フォーマットによっては正しく機能しないから注意。
        /// </summary>
        [OverrideField]
        public OverrideFieldBool alphaIsTransparency = new OverrideFieldBool();

        /// <summary>
        /// Read/Write Enabled インポートしたものをビルドしたアセットからコードで編集可能にするかどうか。
        /// 無効>有効だと、メモリに静的テクスチャ用と書き込み用で2つ分のデータを展開するらしいので重いらしい。
        /// </summary>
        [OverrideField]
        public OverrideFieldBool readWriteEnabled = new OverrideFieldBool();

        /// <summary>
        /// Streaming Mip Maps
        /// </summary>
        [OverrideField]
        public OverrideFieldBool streamingMipmaps = new OverrideFieldBool();

        /// <summary>
        /// Generate Mip Maps ミップマップの生成。大きいサイズや重要なサイズのテクスチャはオフにすると、メモリ負荷を抑えられるらしい。
        /// </summary>
        [OverrideField]
        public OverrideFieldBool generateMipMaps = new OverrideFieldBool();

        /// <summary>
        /// Border Mip Maps
        /// </summary>
        [OverrideField]
        public OverrideFieldBool borderMipMap = new OverrideFieldBool();


        /// <summary>
        /// Mip Map Filtering
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureImporterMipFilter mipMapFiltering = new OverrideFieldTextureImporterMipFilter();


        /// <summary>
        /// Mip Maps Preeserve Coverage
        /// </summary>
        [OverrideField]
        public OverrideFieldBool mipMapsPreserveCoverage = new OverrideFieldBool();

        /// <summary>
        /// Fadeout Mip Maps
        /// </summary>
        [OverrideField]
        public OverrideFieldBool fadeoutMipMaps = new OverrideFieldBool();

        /// <summary>
        /// フェードアウトさせるミップマップ範囲の許容下限値。Designのテクスチャタブのことだと思う。
        /// </summary>
        [OverrideField]
        public OverrideFieldInt fadeRangeMin = new OverrideFieldInt();

        /// <summary>
        /// フェードアウトさせるミップマップ範囲の許容上限値。Designのテクスチャタブのことだと思う。
        /// </summary>
        [OverrideField]
        public OverrideFieldInt fadeRangeMax = new OverrideFieldInt();

        /// <summary>
        /// DesignでいうテクスチャタブのWrap Mode。U,V,Wへの共通の上書き設定。
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureWrapMode wrapMode = new OverrideFieldTextureWrapMode();

        /// <summary>
        /// テクスチャ空間に投影するマッピング方法、もしくはUV方向の幅が1以上のときレンダリング時にUV方向にどのように拡張するか。
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureWrapMode wrapModeU = new OverrideFieldTextureWrapMode();

        /// <summary>
        /// テクスチャ空間に投影するマッピング方法、もしくはUV方向の高さが1以上のときレンダリング時にUV方向にどのように拡張するか。
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureWrapMode wrapModeV = new OverrideFieldTextureWrapMode();

        /// <summary>
        /// テクスチャ空間に投影するマッピング方法、もしくはUV方向の奥行が1以上のときレンダリング時にUV方向にどのように拡張するか。
        /// </summary>
        [OverrideField]
        public OverrideFieldTextureWrapMode wrapModeW = new OverrideFieldTextureWrapMode();


        /// <summary>
        /// Designタブの一番上のFilter Mode。
        /// テクスチャの外側で色を探る際に、テクスチャの端っこにある色からグラデーションで足りない部分を補完するみたいな時のやり方。
        /// </summary>
        [OverrideField]
        public OverrideFieldFilterMode filterMode = new OverrideFieldFilterMode();

        /// <summary>
        /// Designタブの下のAnisotropic Level。テクスチャが斜めに見えた時に色が見づらくならないようにする機能。重い。なしだと1。
        /// </summary>
        [OverrideField]
        public OverrideFieldInt anisoLevel = new OverrideFieldInt();

        /// <summary>
        /// Holds one overridable importer option. A new field starts with doOverride false, so a
        /// freshly created settings asset changes nothing until a flag is turned on.
        /// </summary>
        [Serializable]
        public class OverrideField<T>
        {
            public bool doOverride = false;
            public T value;

            /// <summary>
            /// Returns value only when doOverride is set, and otherwise returns the importer's
            /// current value that was passed in, so assigning the result back does nothing for
            /// disabled fields. For example, generateMipMaps with doOverride true and value false
            /// turns mipmaps off.
            /// </summary>
            public T Apply(T source)
            {
                if (doOverride)
                {
                    return value;
                }
                else
                {
                    return source;
                }
            }
        }

        /// <summary>
        /// These closed, non-generic [Serializable] subclasses, one per value type, are the
        /// declared types of the option fields above.
        /// </summary>
        [Serializable] public class OverrideFieldTextureImporterType : OverrideField<TextureImporterType> { }
        [Serializable] public class OverrideFieldTextureImporterShape : OverrideField<TextureImporterShape> { }
        [Serializable] public class OverrideFieldBool : OverrideField<bool> { }
        [Serializable] public class OverrideFieldInt : OverrideField<int> { }
        [Serializable] public class OverrideFieldTextureImporterAlphaSourcel : OverrideField<TextureImporterAlphaSource> { }
        [Serializable] public class OverrideFieldTextureImporterMipFilter : OverrideField<TextureImporterMipFilter> { }
        [Serializable] public class OverrideFieldTextureWrapMode : OverrideField<TextureWrapMode> { }
        [Serializable] public class OverrideFieldWrapMode : OverrideField<WrapMode> { }
        [Serializable] public class OverrideFieldFilterMode : OverrideField<FilterMode> { }
    }

    /// <summary>
    /// FolderTextureImportSettingOverrideに格納されたフォルダのパスとオーバーライドデータを次のインポートから適用するクラス
    /// </summary>
    public class FolderTextireImportSettingOverrideProcessor : AssetPostprocessor
    {
        /// <summary>
        /// パスとオーバーライドの集合。
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, FolderTextureImportSettingOverride> settings;

        /// <summary>
        /// 処理順序。
        /// </summary>
        public override int GetPostprocessOrder() => 100;

        /// <summary>
        /// Keyed by the folder that holds each settings asset, so a setting covers textures
        /// directly in that folder only, not subfolders. Of two settings assets in one folder, the
        /// last found is used.
        /// </summary>
        private void LoadSettings()
        {
            // The map is rebuilt from scratch on each call. OnPreprocessTexture calls this only
            // while settings is null, so settings assets added or moved later are not seen until
            // settings is set back to null.
            settings = new System.Collections.Generic.Dictionary<string, FolderTextureImportSettingOverride>();
            // The type filter searches the whole project, so a settings asset takes effect
            // wherever it is placed.
            var guids = AssetDatabase.FindAssets("t:FolderTextureImportSettingOverride");
            foreach (var guid in guids)
            {
                var path = AssetDatabase.GUIDToAssetPath(guid);
                var setting = AssetDatabase.LoadAssetAtPath<FolderTextureImportSettingOverride>(path);

                // The key here and the lookup in OnPreprocessTexture both use
                // Path.GetDirectoryName, so their separators match. For example,
                // "Assets/UI/Font/Override.asset" is keyed by "Assets/UI/Font", which matches
                // "Assets/UI/Font/A.png" but not "Assets/UI/Font/Sub/B.png".
                var directory = System.IO.Path.GetDirectoryName(path);
                settings[directory] = setting;
            }
        }

        /// <summary>
        /// テクスチャのインポート直前の処理
        /// </summary>
        private void OnPreprocessTexture()
        {

            // The map is loaded lazily on the first texture; it is static, so every processor
            // instance shares it.
            if (settings == null)
            {
                LoadSettings();
            }

            // A texture whose folder has no settings asset gets no overrides but still goes
            // through the readable step below.
            if (settings.TryGetValue(System.IO.Path.GetDirectoryName(assetPath), out var setting))
            {
                // Inside OnPreprocessTexture, assetImporter is the importer of the texture being
                // preprocessed, which is why the cast to TextureImporter is made here.
                Apply((TextureImporter)assetImporter, setting);
            }

            // This runs after Apply, so every texture is imported readable whatever
            // readWriteEnabled says; TextureConverter's GetPixels call needs a readable source.
            var importer = AssetImporter.GetAtPath(assetPath) as TextureImporter;
            importer.isReadable = true;
        }

        /// <summary>
        /// fbxインポート直前の処理
        /// </summary>
        private void OnPreprocessModel()
        {
            // Only the .fbx extension is marked readable, matched case-insensitively through
            // ToLower; other model formats keep their setting.
            if (assetPath.ToLower().EndsWith(".fbx"))
            {
                var modelImporter = (ModelImporter)assetImporter;
                modelImporter.isReadable = true;
            }
        }

        /// <summary>
        /// Each line reads the importer's current value, passes it through the matching
        /// OverrideField and writes the result back, so only enabled fields change anything.
        /// </summary>
        private void Apply(TextureImporter assetImporter, FolderTextureImportSettingOverride setting)
        {
            assetImporter.textureType = setting.textureType.Apply(assetImporter.textureType);
            assetImporter.textureShape = setting.textureShape.Apply(assetImporter.textureShape);

            assetImporter.sRGBTexture = setting.sRGBTexture.Apply(assetImporter.sRGBTexture);

            assetImporter.alphaSource = setting.alphaSource.Apply(assetImporter.alphaSource);
            assetImporter.alphaIsTransparency = setting.alphaIsTransparency.Apply(assetImporter.alphaIsTransparency);


            assetImporter.isReadable = setting.readWriteEnabled.Apply(assetImporter.isReadable);
            assetImporter.streamingMipmaps = setting.streamingMipmaps.Apply(assetImporter.streamingMipmaps);
            assetImporter.mipmapEnabled = setting.generateMipMaps.Apply(assetImporter.mipmapEnabled);
            assetImporter.borderMipmap = setting.borderMipMap.Apply(assetImporter.borderMipmap);
            assetImporter.mipmapFilter = setting.mipMapFiltering.Apply(assetImporter.mipmapFilter);
            assetImporter.mipMapsPreserveCoverage = setting.mipMapsPreserveCoverage.Apply(assetImporter.mipMapsPreserveCoverage);
            assetImporter.fadeout = setting.fadeoutMipMaps.Apply(assetImporter.fadeout);
            // fadeRangeMin and fadeRangeMax set the mip levels where the fade starts and ends; for
            // example, 1 and 3 fade out between mip 1 and mip 3.
            assetImporter.mipmapFadeDistanceStart = setting.fadeRangeMin.Apply(assetImporter.mipmapFadeDistanceStart);
            assetImporter.mipmapFadeDistanceEnd = setting.fadeRangeMax.Apply(assetImporter.mipmapFadeDistanceEnd);
            // Setting wrapMode sets U, V and W together, so it goes first, and the per-axis
            // overrides below replace it only on axes whose flag is on. For example, wrapMode
            // Clamp with only wrapModeU set to Repeat leaves U on Repeat and V and W on Clamp.
            assetImporter.wrapMode = setting.wrapMode.Apply(assetImporter.wrapMode);
            assetImporter.wrapModeU = setting.wrapModeU.Apply(assetImporter.wrapModeU);
            assetImporter.wrapModeV = setting.wrapModeV.Apply(assetImporter.wrapModeV);
            assetImporter.wrapModeW = setting.wrapModeW.Apply(assetImporter.wrapModeW);


            // anisoLevel is passed through as a plain int, with no range check here.
            assetImporter.filterMode = setting.filterMode.Apply(assetImporter.filterMode);
            assetImporter.anisoLevel = setting.anisoLevel.Apply(assetImporter.anisoLevel);

        }


    }
}

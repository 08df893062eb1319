/*
 * Converts newly imported or moved non-PNG textures under Assets/ into PNG copies and swaps the
 * copies in. OnPostprocessAllAssets picks files by extension, asks the user once per batch, and
 * writes a .png beside each source through Convert. Follow-up work is queued on delayCall:
 * OnDidConvert copies each source's importer settings onto its PNG, repoints texture slots in
 * materials from the same batch, and queues deletion of the converted sources. srcTexturePaths and
 * destTexturePaths are parallel arrays, and an empty destination marks a source that was skipped.
 */
using ALVERIX.VketCloudSDK.Core;
using ALVERIX.VketCloudSDK.FileManagement;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// インポートした画像形式のファイルをpngに変換し元に戻す処理を行うクラス
    /// </summary>
    class TextureConverter : AssetPostprocessor
    {
        /// <summary>
        /// Extensions are matched against Path.GetExtension exactly, so case counts: "a.JPG" gives
        /// ".JPG", which is not listed, so that file is left alone. .png is absent, so the PNGs
        /// written here do not start another conversion.
        /// </summary>
        private static readonly string[] Extensions =
        {
            ".jpg",
            ".jpeg",
            ".tif",
            ".tiff",
            ".tga",
            ".bmp",
            ".psd",
            ".gif",
            ".hdr"
        };

        /// <summary>
        /// These are the texture property names checked on each material. A slot whose name is not
        /// listed keeps its reference to the source texture.
        /// </summary>
        private static readonly string[] NameIds =
        {
            "_MainTex",
            "_BaseColorMap",
            "_MetallicGlossMap",
            "_SpecGlossMap",
            "_MaskMap",

            "_BumpMap",
            "_NormalMap",

            "_ParallaxMap",
            "_HeightMap",

            "_OcclusionMap",

            "_DetailMask",
            "_DetailAlbedoMap",
            "_DetailNormalMap",

            "_EmissionMap",
            "_EmissiveColorMap",
            "_SpecGlossMap",

            "_OutlineWidthTexture",
            "_ReceiveShadowTexture",
            "_RimTexture",
            "_ShadeTexture",
            "_ShadingGradeTexture",
            "_SphereAdd",
            "_UvAnimMaskTexture",
            "_NoiseTex",
        };

        /// <summary>
        /// 処理順序
        /// </summary>
        public override int GetPostprocessOrder()
        {
            return 0;
        }
        /// <summary>
        /// アセットのインポート後に呼ばれる処理
        /// </summary>
        private static void OnPostprocessAllAssets(string[] importedAssetPaths, string[] deletedAssetPaths, string[] movedAssetPaths, string[] movedFromAssetPaths)
        {
            // Nothing is converted while entering play mode or compiling, and assets imported at
            // those times are not revisited by this class.
            if (EditorApplication.isPlayingOrWillChangePlaymode || EditorApplication.isCompiling)
            {
                return;
            }

            // Union also drops paths that appear in both arrays, so each file is handled once.
            var importedOrMovedPaths = importedAssetPaths.Union(movedAssetPaths);

            // 変換対象のテクスチャのパスを抽出
            var srcTexturePaths = importedOrMovedPaths.Where(x => ShouldConvert(x)).ToArray();
            if (!srcTexturePaths.Any()) return;

            var text = TranslationDatabase.GetTranslation("Dialog_ConvertTexture");
            // Turns escape sequences stored in the translation, such as \n, into real characters
            // for the dialog.
            text = Regex.Unescape(text);
            if (EditorUtility.DisplayDialog("VketCloudSDK", text, "OK", "Cancel"))
            {
                // Only materials imported or moved in the same batch are updated; materials
                // elsewhere that use a converted texture are left as they are.
                var materialPaths = importedOrMovedPaths
                    .Where(x => Path.GetExtension(x) == ".mat")
                    .ToArray();

                // 元ファイルの情報は保管して、置き変えたものを削除しないように処理
                var destTexturePaths = srcTexturePaths.Select((path, index) =>
                {
                    // ToArray forces the lazy Select, so the conversions run here, in order, one
                    // per index.
                    ShowProgressBarIfNeeded(index, srcTexturePaths.Length);
                    return Convert(path);

                }).ToArray();
                // Deferring this makes the settings copy and the material edits happen after the
                // current postprocess callback returns.
                EditorApplication.delayCall += () =>
                {
                    OnDidConvert(materialPaths, srcTexturePaths, destTexturePaths);
                };
            }
        }

        /// <summary>
        /// ProgressBarを表示する必要がある場合はProgressBarを表示する
        /// </summary>
        private static void ShowProgressBarIfNeeded(int index, int length)
        {
            // Progress counts from 1: index 0 of 4 shows "1 / 4" at 0.25. Only index 3 clears the
            // bar, just before the last file converts.
            int current = index + 1;
            string info = $"{current} / {length}";
            float progress = (float)current / length;

            if (current != length)
            {
                EditorUtility.DisplayProgressBar("Converting", info, progress);
                return;
            }

            EditorUtility.ClearProgressBar();
        }

        /// <summary>
        /// アセットの変換処理が実行された際に変換したアセット群へ新規アセットのインポート設定を適用し
        /// 変換前アセットと置換前のアセットを削除する
        /// </summary>
        /// <param name="materialPaths">変換処理が実行されたマテリアルアセットの配列</param>
        /// <param name="srcTexturePaths">変換前のアセットの配列</param>
        /// <param name="destTexturePaths">変換後のアセットの配列</param>
        private static void OnDidConvert(string[] materialPaths, string[] srcTexturePaths, string[] destTexturePaths)
        {
            // Import設定をCopy
            CopyImportSettings(srcTexturePaths, destTexturePaths);

            // マテリアルのテクスチャ値を置き換え
            ReplaceTextures(materialPaths, srcTexturePaths, destTexturePaths);

            EditorApplication.delayCall += () =>
            {
                // Queued again so that sources are deleted only after the settings copy and the
                // material repointing above. A source whose destination is empty, such as a
                // crunched texture, is kept.
                srcTexturePaths.Where((x, index) => !String.IsNullOrEmpty(destTexturePaths[index])).ToList().ForEach(x => AssetDatabase.DeleteAsset(x));
            };
        }

        /// <summary>
        /// 指定したパスのアセットを変換対象とすうるかを拡張子を参照し判定を行う
        /// </summary>
        /// <param name="path">判定対象のパス</param>
        /// <returns>変換対象とすうるか</returns>
        private static bool ShouldConvert(string path)
        {
            if (!path.StartsWith("Assets/"))
            {
                return false;
            }
            return Extensions.Contains(Path.GetExtension(path));
        }

        /// <summary>
        /// 指定したパスのテクスチャアセットをPNGに変換
        /// </summary>
        /// <param name="path">変換するテクスチャのパス</param>
        private static string Convert(string path)
        {
            TextureImporter texImp = AssetImporter.GetAtPath(path) as TextureImporter;

            // クランチ圧縮有効化されているファイルはスルー
            if (texImp.crunchedCompression)
            {
                // A crunch-compressed source is skipped with a logged error, and the empty result
                // makes every later step treat it as not converted.
                string text = TranslationDatabase.GetTranslation("DebugLogSystem_CrunchCompression");
                Debug.LogError(path + " : " + text);
                return string.Empty;
            }

            var src = AssetDatabase.LoadAssetAtPath<Texture2D>(path);
            // The pixels are copied into a new texture of the same size, and that texture, not the
            // imported asset, is encoded to PNG.
            var texture = new Texture2D(src.width, src.height);
            texture.SetPixels(src.GetPixels());

            var bytes = texture.EncodeToPNG();
            // "Assets/T/a.jpg" becomes "Assets/T/a.png", and WriteAllBytes overwrites any file
            // already at that path.
            var newPath = Path.ChangeExtension(path, ".png");
            // The temporary texture is not needed once it is encoded; DestroyImmediate frees it in
            // edit mode, where Destroy is not allowed.
            UnityEngine.Object.DestroyImmediate(texture);

            File.WriteAllBytes(newPath, bytes);

            // Importing now makes a TextureImporter exist for the new path before
            // CopyImportSettings asks for it.
            AssetDatabase.ImportAsset(newPath);

            return newPath;
        }

        /// <summary>
        /// 指定したパスのテクスチャへ対象のパスのテクスチャのインポート設定を反映するメソッド
        /// </summary>
        /// <param name="srcTexturePaths">変換前テクスチャ</param>
        /// <param name="destTexturePaths">変換後テクスチャ</param>
        private static void CopyImportSettings(string[] srcTexturePaths, string[] destTexturePaths)
        {
            // Both arrays must be non-null and equal in length, because index i in one matches
            // index i in the other.
            if (srcTexturePaths == null || destTexturePaths == null)
            {
                throw new ArgumentException();
            }

            if (srcTexturePaths.Length != destTexturePaths.Length)
            {
                throw new ArgumentException();
            }

            Enumerable.Range(0, srcTexturePaths.Length).ToList().ForEach(index =>
            {
                if (String.IsNullOrEmpty(destTexturePaths[index]))
                {
                    return;
                }
                CopyImportSettings(srcTexturePaths[index], destTexturePaths[index]);
            });
        }

        /// <summary>
        /// 指定したパスのテクスチャへ対象のパスのテクスチャのインポート設定を反映するメソッド
        /// </summary>
        /// <param name="srcTexturePath">変換前テクスチャ</param>
        /// <param name="destTexturePath">変換後テクスチャ</param>
        private static void CopyImportSettings(string srcTexturePath, string destTexturePath)
        {
            var src = AssetImporter.GetAtPath(srcTexturePath) as TextureImporter;
            var dest = AssetImporter.GetAtPath(destTexturePath) as TextureImporter;

            // Both paths must resolve to texture importers, so a deleted or non-texture asset
            // throws here.
            if (src == null)
            {
                throw new ArgumentException();
            }

            if (dest == null)
            {
                throw new ArgumentException();
            }

            var importerSettings = new TextureImporterSettings();
            // ReadTextureSettings fills the object with the source's general import options;
            // platform overrides are read separately below.
            src.ReadTextureSettings(importerSettings);

            var defaultPlatformSettings = src.GetDefaultPlatformTextureSettings();
            // Only the default, Standalone and Android platform entries are copied, so other
            // platforms set on the source are not carried over.
            var standalonePlatformSettings = src.GetPlatformTextureSettings("Standalone");
            var androidPlatformSettings = src.GetPlatformTextureSettings("Android");

            dest.SetTextureSettings(importerSettings);
            dest.SetPlatformTextureSettings(defaultPlatformSettings);
            dest.SetPlatformTextureSettings(standalonePlatformSettings);
            dest.SetPlatformTextureSettings(androidPlatformSettings);
            // SaveAndReimport stores the copied settings for the PNG and imports it again with
            // them.
            dest.SaveAndReimport();
        }

        /// <summary>
        /// 複数のマテリアルのテクスチャ置き換え処理を行うメソッド
        /// </summary>
        /// <param name="materialPaths">置き換え処理を行うマテリアルのアセットパスの配列</param>
        /// <param name="srcTexturePaths">変換前のテクスチャのアセットパスの配列</param>
        /// <param name="destTexturePaths">変換後のテクスチャのアセットパスの配列</param>
        private static void ReplaceTextures(string[] materialPaths, string[] srcTexturePaths, string[] destTexturePaths)
        {
            if (materialPaths == null || !materialPaths.Any())
            {
                return;
            }

            materialPaths.ToList().ForEach(materialPath =>
            {
                ReplaceTextures(materialPath, srcTexturePaths, destTexturePaths);
            });
        }

        /// <summary>
        /// 各マテリアルに対してテクスチャを置き換えるメソッド
        /// </summary>
        /// <param name="materialPath">置き換え処理を行うマテリアルのアセットパス</param>
        /// <param name="srcTexturePaths">変換前のテクスチャのアセットパスの配列</param>
        /// <param name="destTexturePaths">変換後のテクスチャのアセットパスの配列</param>
        private static void ReplaceTextures(string materialPath, string[] srcTexturePaths, string[] destTexturePaths)
        {
            var material = AssetDatabase.LoadAssetAtPath<Material>(materialPath);
            if (material == null)
            {
                return;
            }

            NameIds.ToList().ForEach(nameId =>
            {
                ReplaceTextures(material, nameId, srcTexturePaths, destTexturePaths);
            });
        }

        /// <summary>
        /// マテリアル内のテクスチャで置き換え処理が必要なものに対してテクスチャを登録するメソッド
        /// </summary>
        /// <param name="material">置き換え対象のマテリアル</param>
        /// <param name="nameId">置き換え対象のマテリアル内のテクスチャフィールドのシリアライズされたフィールド名</param>
        /// <param name="srcTexturePaths">変換前のテクスチャのアセットパスの配列</param>
        /// <param name="destTexturePaths">変換後のテクスチャのアセットパスの配列</param>
        private static void ReplaceTextures(Material material, string nameId, string[] srcTexturePaths, string[] destTexturePaths)
        {
            // Shaders differ, so a property is touched only when this material's shader declares
            // it.
            if (!material.HasProperty(nameId))
            {
                return;
            }

            var src = material.GetTexture(nameId);
            if (src == null)
            {
                return;
            }

            var srcAssetPath = AssetDatabase.GetAssetPath(src);
            // The match depends on the arrays being parallel: if "Assets/a.jpg" is
            // srcTexturePaths[2], then destTexturePaths[2] holds "Assets/a.png" or is empty.
            var index = srcTexturePaths.ToList().IndexOf(srcAssetPath);
            if (index == -1)
            {
                return;
            }

            var path = destTexturePaths[index];

            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            var tex = AssetDatabase.LoadAssetAtPath<Texture>(path);

            // The material now points at the PNG imported by Convert, so deleting the source later
            // leaves this slot filled.
            material.SetTexture(nameId, tex);

        }

    }
}

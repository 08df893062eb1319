/*
 * Converts HEM animation files into standalone animation clip assets for a model prefab, as an
 * editor coroutine that yields between steps to update a progress bar. Convert2Anim decodes each
 * HEM onto one working instance of the prefab through GetClips and collects the clips in a
 * temporary animator controller. It then exports the instance as a temporary binary FBX through
 * ExportBinaryFBX, reimports it with the requested animation type, and copies each animation clip
 * in it to the output folder with the given prefix and suffix. The instance, controller and FBX
 * are removed at the end, and also when the export returns no result.
 */
using ALVERIX.VketCloudSDK.Core;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.Animations;
using UnityEngine;


namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class HEMConverter
    {
        /// <summary>
        /// HEMのアニメーションクリップをコンバートする
        /// </summary>
        public static IEnumerator Convert2Anim(List<TextAsset> targetHems, GameObject ModelPrefab, ModelImporterAnimationType animationType, string outputFolder, string prefix, string suffix)
        {
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }

            // Every HEM is decoded onto this single instance, which is also the object exported to
            // FBX.
            GameObject legacyInstance = UnityEngine.Object.Instantiate(ModelPrefab);

            // The controller and FBX are named after the prefab in the output folder; both are
            // working files deleted at the end.
            string animCtrlPath = outputFolder + "/" + ModelPrefab.name + ".controller";
            AnimatorController animCtrl = AnimatorController.CreateAnimatorControllerAtPath(animCtrlPath);

            // アニメーションを集めて、AnimControllerに追加
            for (int i = 0; i < targetHems.Count; i++)
            {
                string hemPath = AssetDatabase.GetAssetPath(targetHems[i]);
                List<AnimationClip> legacyClips = GetClips(legacyInstance, hemPath);

                for (int j = 0; j < legacyClips.Count; j++)
                {
                    // 一つしかクリップが無い場合はHEMの名前でアニメーション名を上書き
                    if (legacyClips.Count == 1)
                    {
                        // A HEM that yields a single clip names it after the file, e.g. walk.hem
                        // gives a clip named walk.
                        legacyClips[j].name = Path.GetFileNameWithoutExtension(hemPath);
                    }

                    animCtrl.AddMotion(legacyClips[j]);
                    // Progress uses the current HEM's clip count for every HEM; example: two HEMs
                    // of three clips each give (1*3 + 2 + 1) / (2*3) = 1 on the last clip.
                    EditorUtility.DisplayProgressBar("HEM Animation Converter", "Found Clip: " + legacyClips[j].name, (float)(i * legacyClips.Count + j + 1) / (targetHems.Count * legacyClips.Count));
                    yield return null;
                }
            }

            Animator animator = legacyInstance.GetComponent<Animator>();
            // The collected clips are attached to the instance through this controller before it
            // is exported.
            animator.runtimeAnimatorController = animCtrl;

            // 一時保存用にFBXをエクスポート
            string exportFBX = outputFolder + "/" + ModelPrefab.name + ".fbx";
            string result = string.Empty;
            // The export runs once; a failure, thrown or shown by an empty result, is handled after
            // the wait.
            yield return new WaitUntil(() =>
            {
                EditorUtility.DisplayProgressBar("HEM Animation Converter", "Export fbx: " + ModelPrefab.name, 1);
                try
                {
                    //新しいFBX Exporterでのインスタンス変更不具合に対応するために一度にExportを行う #issue 164
                    result = ExportBinaryFBX(exportFBX, legacyInstance);

                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    EditorUtility.DisplayProgressBar("HEM Animation Converter", "Failed to Export fbx: " + ModelPrefab.name + ", " + ex.Message, 1);

                    return true;
                }
                finally
                {
                    EditorUtility.ClearProgressBar();
                }

                return true;
            });

            // After a failed export the working instance, controller and any FBX are removed and
            // the conversion stops.
            if (string.IsNullOrEmpty(result))
            {
                UnityEngine.Object.DestroyImmediate(legacyInstance);
                AssetDatabase.DeleteAsset(animCtrlPath);
                AssetDatabase.DeleteAsset(exportFBX);
                yield break;
            }

            // FBXをAnimationTypeをImportSettingsで変更する
            ModelImporter importer = AssetImporter.GetAtPath(exportFBX) as ModelImporter;
            // The animation type is set on the importer here and applied by the reimport below.
            importer.animationType = animationType;

            yield return new WaitUntil(() =>
            {
                EditorUtility.DisplayProgressBar("HEM Animation Converter", "Change fbx type: " + ModelPrefab.name, 1);

                importer.SaveAndReimport();
                // The wait repeats SaveAndReimport until the importer reports the requested
                // animation type.
                return importer.animationType == animationType;
            });

            UnityEngine.Object[] assets = AssetDatabase.LoadAllAssetRepresentationsAtPath(exportFBX);

            // FBX内からアニメーションクリップのみ保存する
            for (int i = 0; i < assets.Count(); i++)
            {
                // Only objects of exactly the AnimationClip type are saved; everything else in the
                // FBX is skipped.
                if (assets[i].GetType() != typeof(AnimationClip))
                {
                    continue;
                }

                yield return new WaitUntil(() =>
                {
                    EditorUtility.DisplayProgressBar("HEM Animation Converter", "Save animation clip: " + assets[i].name, (float)i / assets.Count());
                    AnimationClip copyClip = new AnimationClip();
                    // Each clip is copied into a new standalone clip, because the FBX it was
                    // loaded from is deleted at the end of the conversion.
                    EditorUtility.CopySerialized(assets[i], copyClip);
                    var name = AssetUtility.AddPrefixSuffix(assets[i].name, prefix, suffix);
                    AssetUtility.SaveAsset(copyClip, outputFolder, name);

                    return true;
                });
            }

            UnityEngine.Object.DestroyImmediate(legacyInstance);

            // 作業用として作成したファイルを削除
            AssetDatabase.DeleteAsset(animCtrlPath);
            AssetDatabase.DeleteAsset(exportFBX);

            // Refresh makes the editor pick up the saved clips and the removal of the working
            // files.
            AssetDatabase.Refresh();
        }

        /// <summary>
        /// Decodes one HEM file onto chara and returns the clips the decoder produced.
        /// </summary>
        internal static List<AnimationClip> GetClips(GameObject chara, string hemPath)
        {
            DecodeHEM decodeHem = new DecodeHEM(chara);

            // ゲームオブジェクトにアニメーターを追加してアバターマスクを適用
            decodeHem.CreateAnimator(chara, hemPath);

            return decodeHem.Clips;
        }

        /// <summary>
        /// シングルオブジェクトをバイナリでFBX化する
        /// UnityEditor.Formats.Fbx.Exporter.ModelExporter.ExportObject
        /// を同梱時は直接参照で使用可能だが、マーケットプレイス配布のSDK等、システム側にExporter.dllが配置されていない状態での動作を許容するためリフレクションで実行する。
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="singleObject"></param>
        /// <returns></returns>
        private static string ExportBinaryFBX(string filePath, UnityEngine.Object singleObject)
        {
            //. ExportObjectメソッドの引数に IExportOptionsを含んでいるため処理内で参照している

            var types = AppDomain.CurrentDomain.GetAssemblies().First(x => x.FullName == "Unity.Formats.Fbx.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null").GetTypes();
            // ExportObject and the options types are not public, so they are reached by name
            // through reflection; each First call throws if the assembly or type is not found.
            var exportOptionsInterface = types.First(x => x.Name == "IExportOptions");
            var exportOptionType = types.First(x => x.Name == "ExportOptionsSettingsSerializeBase");

            var opMethod = typeof(UnityEditor.Formats.Fbx.Exporter.ModelExporter).GetProperty("DefaultOptions", BindingFlags.Static | BindingFlags.NonPublic).GetGetMethod(true);
            var defaultOption = opMethod.Invoke(null, null);
            var formatField = exportOptionType.GetField("exportFormat", BindingFlags.Instance | BindingFlags.NonPublic);
            // The exporter's default options object is switched to binary output before it is
            // passed to ExportObject.
            formatField.SetValue(defaultOption, UnityEditor.Formats.Fbx.Exporter.ExportFormat.Binary);

            //. Vket SDK （Unity 2022.3） に含まれているExporterはPackage Managerからのインストールではないため、バージョンが大きく異なる
            var method = typeof(UnityEditor.Formats.Fbx.Exporter.ModelExporter)
                .GetMethod("ExportObject",
                    BindingFlags.Static | BindingFlags.NonPublic,
                    Type.DefaultBinder,
                    new Type[] { typeof(string), typeof(UnityEngine.Object), exportOptionsInterface },
                    null);

            // Returns ExportObject's result, or null when it is not a string; Convert2Anim treats
            // null or empty as a failed export.
            return method.Invoke(null, new object[] { filePath, singleObject, defaultOption }) as string;
        }
    }

}

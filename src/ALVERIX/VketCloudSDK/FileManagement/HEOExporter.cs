/*
 * Turns the selected GameObject and its hierarchy into an HEO object tree and writes it to a .heo
 * file the user picks. Export asks for the path and builds the tree through FindNode. It adds a
 * lightmap component to the root, plus an animator component when the root has an Animator, then
 * calls the exporter library with lists that it fills with errors, warnings and infos. All three
 * lists are logged whether the export succeeds or fails, and a dialog reports the outcome. On
 * success, empty texture folders beside the file are removed and the output folder is imported
 * into the asset database.
 */
using UnityEditor;
using UnityEngine;
using ALVERIX.VketCloudSDK.Core;
using HEOExporter.Common;
using System.IO;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HEOExporter
    {
        /// <summary>
        /// Returns the chosen path, or null when no GameObject is selected or the save dialog is
        /// cancelled; the path is returned even when the export itself fails.
        /// </summary>
        public static string Export()
        {
            // The selection must be a GameObject; with nothing or a non-GameObject selected there
            // is nothing to export.
            var gameObject = Selection.activeObject as GameObject;
            if (gameObject == null) { return null; }
            var path = EditorUtility.SaveFilePanel("Save HEO", "", gameObject.name + ".heo", "heo");
            if (string.IsNullOrEmpty(path)) { return null; }
            // FindNode also adds HEOCollider components to scene objects that carry certain
            // colliders, so exporting changes the scene.
            var heoGameObject = FindNode(gameObject);

            {
                // HEOLightmap : Lightmapが設定されていない場合でも設定処理を行いたいので
                heliodor.HEOLightmap heoLightmap = new heliodor.HEOLightmap();
                heliodor.CHEOGameObjectHelper.AddHEOComponentSafe(heoGameObject, heoLightmap);
            }

            // Only the root object's Animator is checked here; children are not.
            if (gameObject.GetComponent<Animator>() != null)
            {
                HEOAnimator animator = new HEOAnimator(heoGameObject, gameObject);
                heliodor.CHEOGameObjectHelper.AddHEOComponentSafe(heoGameObject, animator);
            }
            var errors = new System.Collections.Generic.List<HELStatus>();
            var warnings = new System.Collections.Generic.List<HELStatus>();
            var infos = new System.Collections.Generic.List<HELStatus>();
            // The lists are passed by ref and filled by the exporter; only the Boolean result
            // decides which branch runs.
            if (!global::HEOExporter.CHEOExporter.Export(ref errors, ref warnings, ref infos, heoGameObject, path))
            {
                foreach (var error in errors)
                {
                    Debug.LogErrorFormat("[{0}]: {1}, {2}, {3}", error.result, error.name, error.param, error.original);
                }
                foreach (var warning in warnings)
                {
                    Debug.LogWarningFormat("[{0}]: {1}, {2}, {3}", warning.result, warning.name, warning.param, warning.original);
                }
                foreach (var info in infos)
                {
                    Debug.LogFormat("[{0}]: {1}, {2}, {3}", info.result, info.name, info.param, info.original);
                }
                // On failure no folders are tidied and nothing is imported.
                EditorUtility.DisplayDialog("VketCloudSDK", TranslationDatabase.GetTranslation("HEO_EXPORT_FAIL"), TranslationDatabase.GetTranslation("HEO_EXPORT_CLOSE"));
            }
            else
            {
                foreach (var error in errors)
                {
                    Debug.LogErrorFormat("[{0}]: {1}, {2}, {3}", error.result, error.name, error.param, error.original);
                }
                foreach (var warning in warnings)
                {
                    Debug.LogWarningFormat("[{0}]: {1}, {2}, {3}", warning.result, warning.name, warning.param, warning.original);
                }
                foreach (var info in infos)
                {
                    Debug.LogFormat("[{0}]: {1}, {2}, {3}", info.result, info.name, info.param, info.original);
                }
                // The output folder is converted to an Assets-relative path for ImportAsset;
                // AbsoluteToRelativePath gives null for a folder outside this project's Assets.
                var assetDirAbsolutePath = Path.GetDirectoryName(path);
                var assetDirPath = AbsoluteToRelativePath(assetDirAbsolutePath);

                // GetFiles counts only files directly inside, so a folder holding only subfolders
                // also counts as empty; Directory.Delete without recursion then throws, and the
                // catch below logs it so the import and the success dialog still run.
                var texDir = Path.GetDirectoryName(path) + "/tex";
                var texSampleDir = Path.GetDirectoryName(path) + "/tex_sample";
                var texRefCubeDir = Path.GetDirectoryName(path) + "/tex_reflection_cube";
                try
                {
                    // 空フォルダを出力後に削除する
                    if (Directory.Exists(texDir))
                    {
                        if (Directory.GetFiles(texDir).Length == 0)
                        {
                            Directory.Delete(texDir);
                        }
                    }
                    if (Directory.Exists(texSampleDir))
                    {
                        if (Directory.GetFiles(texSampleDir).Length == 0)
                        {
                            Directory.Delete(texSampleDir);
                        }
                    }
                    if (Directory.Exists(texRefCubeDir))
                    {
                        if (Directory.GetFiles(texRefCubeDir).Length == 0)
                        {
                            Directory.Delete(texRefCubeDir);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(ex);
                }

                // Refresh follows so the new files show up in the Project window.
                AssetDatabase.ImportAsset(assetDirPath);
                AssetDatabase.Refresh();

                EditorUtility.DisplayDialog("VketCloudSDK", TranslationDatabase.GetTranslation("HEO_EXPORT_SUCCESS"), TranslationDatabase.GetTranslation("HEO_EXPORT_CLOSE"));
            }
            return path;
        }

        /// <summary>
        /// Maps an absolute folder to a path starting with Assets by stripping the project path,
        /// taking the current directory as the project root. With the current directory C:\Proj,
        /// C:\Proj\Assets\Out becomes Assets/Out, and C:\Proj\Assets itself becomes Assets.
        /// </summary>
        static string AbsoluteToRelativePath(string absolutePath)
        {
            if (string.IsNullOrEmpty(absolutePath))
                return null;

            // プロジェクトのルートフォルダ
            string projectPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            // StartsWith is ordinal on case here, so a path differing only in letter case is
            // treated as outside the project. The folder itself or a path below it; a sibling such
            // as "Assets2" does not match.
            if (absolutePath == projectPath || absolutePath.StartsWith(projectPath + Path.DirectorySeparatorChar))
            {
                // フルパスからプロジェクトパス部分を差し引いて相対パスに
                return "Assets" + absolutePath.Substring(projectPath.Length).Replace('\\', '/');
            }
            // Null or empty input, and any path outside Assets, give null.
            return null;
        }

        // -----------------------------
        /// <summary>
        /// 選択されたオブジェクトの階層を再帰的に見てCHEOGameObjectに入れていく処理
        /// </summary>
        public static CHEOGameObject FindNode(GameObject gameObject)
        {
            // Each node takes the object's local position, rotation and scale, copied into
            // System.Numerics types, so a node's transform is relative to its parent node; the
            // instance ID is stored with it.
            var transform = gameObject.transform;
            var cheoGameObject = new CHEOGameObject(
                new HELTransform(
                    new System.Numerics.Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z),
                    new System.Numerics.Quaternion(transform.localRotation.x, transform.localRotation.y, transform.localRotation.z, transform.localRotation.w),
                    new System.Numerics.Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z),
                    gameObject.GetInstanceID()
                ),
                gameObject.activeInHierarchy,
                gameObject.name
            );

            // A matching collider without an HEOCollider gets one added to the scene GameObject
            // itself, and these additions run before the component scan below.
            var boxCollider = gameObject.GetComponent<BoxCollider>();
            var heoCollider = gameObject.GetComponent<heliodor.HEOCollider>();

            if (boxCollider != null && heoCollider == null)
            {
                var collider = gameObject.AddComponent<heliodor.HEOCollider>();
                collider.colliderType = EHEOColliderType.Box;
            }

            var heoMeshCollider = gameObject.GetComponent<heliodor.HEOMeshCollider>();
            if (heoMeshCollider != null && heoCollider == null)
            {
                var collider = gameObject.AddComponent<heliodor.HEOCollider>();
                collider.colliderType = EHEOColliderType.Box;
            }

            var heoCylinderCollider = gameObject.GetComponent<heliodor.HEOCylinderCollider>();
            if (heoCylinderCollider != null && heoCollider == null)
            {
                var collider = gameObject.AddComponent<heliodor.HEOCollider>();
                collider.colliderType = EHEOColliderType.Box;
            }

            var sphereCollider = gameObject.GetComponent<SphereCollider>();
            if (sphereCollider != null && heoCollider == null)
            {
                var collider = gameObject.AddComponent<heliodor.HEOCollider>();
                collider.colliderType = EHEOColliderType.Sphere;
            }

            // HEOコンポーネント
            var heoComponents = gameObject.GetComponents(typeof(IHEOComponent));
            foreach (var heoComponent in heoComponents)
            {
                heliodor.CHEOGameObjectHelper.AddHEOComponentSafe(cheoGameObject, (IHEOComponent)heoComponent);
            }

            var skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
            var meshRenderer = gameObject.GetComponent<MeshRenderer>();
            // A skinned or plain mesh renderer leads to one HEORenderer, built from the whole
            // GameObject.
            if (skinnedMeshRenderer != null || meshRenderer != null)
            {
                IHEORendererComponent heoRenderer = new heliodor.HEORenderer(gameObject);
                heliodor.CHEOGameObjectHelper.AddHEOComponentSafe(cheoGameObject, heoRenderer);
            }

            var reflectionProbe = gameObject.GetComponent<ReflectionProbe>();
            if (reflectionProbe != null)
            {
                IHEOReflectionProbeComponent heoReflectionProbe = new heliodor.HEOReflectionProbe(reflectionProbe);
                heliodor.CHEOGameObjectHelper.AddHEOComponentSafe(cheoGameObject, heoReflectionProbe);
            }

            // Children recurse depth-first in transform order, so the tree keeps the sibling order
            // of the hierarchy.
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var childGameObject = FindNode(gameObject.transform.GetChild(i).gameObject);
                cheoGameObject.AddChildObject(childGameObject);
            }

            return cheoGameObject;
        }
    }
}

/*
 * Keeps scene previews across an operation that tears them down. PreserveScenePreview records
 * which handlers are drawing in all loaded scenes, and DestroyScenePreview removes the preview of
 * every handler, drawing or not. CreateScenePreviewFromCache then rebuilds only the recorded ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class ScenePreviewPreserver
    {
        private IScenePreviewHandler[] _scenePreviews;
        
        public void PreserveScenePreview()
        {
            _scenePreviews = CollectScenePreviewHandlers()
                .Where(x => x.Drawing)
                .ToArray();
        }

        public void DestroyScenePreview()
        {
            var targets = CollectScenePreviewHandlers();
            foreach (var target in targets)
            {
                target.DestroyScenePreview();
            }
        }

        /// <summary>
        /// PreserveScenePreview must run first; until it does the array is null and this loop
        /// throws.
        /// </summary>
        public void CreateScenePreviewFromCache()
        {
            foreach (var scenePreview in _scenePreviews)
            {
                scenePreview.CreateScenePreviewIfNeeded();
            }
        }

        /// <summary>
        /// Covers every loaded scene and is lazy, so each call scans again.
        /// </summary>
        private IEnumerable<IScenePreviewHandler> CollectScenePreviewHandlers()
        {
            return Enumerable
                .Range(0, SceneManager.sceneCount)
                .Select(x => SceneManager.GetSceneAt(x))
                .SelectMany(x => x.GetRootGameObjects())
                .SelectMany(x => x.GetComponentsInChildren<IScenePreviewHandler>());
        }
    }
}

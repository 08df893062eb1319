/*
 * Whenever the editor saves a scene, every IScenePreviewHandler component under that scene's
 * active root hierarchies is made to redraw its preview at once.
 */
using System.Linq;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    internal static class ScenePreviewInvoker
    {
        /// <summary>
        /// Runs each time the editor loads scripts, so the save hook is attached again after every
        /// script reload.
        /// </summary>
        [InitializeOnLoadMethod]
        private static void Register()
        {
            EditorSceneManager.sceneSaved += Invoke;
        }
        
        private static void Invoke(Scene scene)
        {
            var targets = scene.GetRootGameObjects()
                .SelectMany(x => x.GetComponentsInChildren<IScenePreviewHandler>());

            foreach (var target in targets)
            {
                target.ForceDrawScenePreview();
            }
        }
    }
}

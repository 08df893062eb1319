/*
 * Inspector for the .hs importer that draws only the Apply and Revert buttons and nothing else.
 */
using UnityEditor;
using UnityEditor.AssetImporters;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [CustomEditor(typeof(HeliodorScriptImporter))]
    public class HeliodorScriptImporterEditor : ScriptedImporterEditor
    {
        public override void OnInspectorGUI()
        {
            ApplyRevertGUI();
        }
    }
}

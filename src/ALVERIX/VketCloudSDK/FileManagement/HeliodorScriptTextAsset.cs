/*
 * Stores a reference to a .hs script as a serialized path plus copies of its text and raw bytes.
 * The property drawer shows an object field. Picking a .hs file stores its path and reads the
 * file, while clearing the field or picking any other file resets all three fields to empty.
 * Implicit conversions carry the text to and from TextAsset.
 */
using System.IO;
using System.Text;
using UnityEditor;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement {
    [System.Serializable]
    public class HeliodorScriptTextAsset {
        public const string Extension = ".hs";

        [SerializeField]
        private string path;

        [SerializeField]
        private string textString;

        [SerializeField]
        private string byteString;

        public string text => textString;

        /// <summary>
        /// The bytes are re-encoded from byteString on each access, so they are produced fresh on
        /// every read.
        /// </summary>
        public byte[] bytes => Encoding.UTF8.GetBytes(byteString);

        public static implicit operator TextAsset(HeliodorScriptTextAsset textAsset) {
            return new TextAsset(textAsset.textString);
        }

        public static implicit operator HeliodorScriptTextAsset(TextAsset textAsset) {
            // Only the text is copied; path and byteString stay unset.
            return new HeliodorScriptTextAsset { textString = textAsset.text };
        }
    }


    [CustomPropertyDrawer(typeof(HeliodorScriptTextAsset))]
    public class HeliodorScriptInspectorEditor : PropertyDrawer {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
            var path = property.FindPropertyRelative("path").stringValue;
            var oldAsset = AssetDatabase.LoadAssetAtPath(path, typeof(Object));
            var newAsset = EditorGUI.ObjectField(position, label, oldAsset, typeof(Object), false);
            var newPath = AssetDatabase.GetAssetPath(newAsset);
            var extension = Path.GetExtension(newPath);


            if ((newAsset == null) || (extension != HeliodorScriptTextAsset.Extension)) {
                property.Set("path", "");
                property.Set("textString", "");
                property.Set("byteString", "");
            }
            else {
                var pathProperty = property.FindPropertyRelative("path");
                // The path is trimmed to start at "Assets", the project-relative form that
                // LoadAssetAtPath reads back on the next redraw.
                property.Set("path", newPath.Substring(newPath.IndexOf("Assets", System.StringComparison.Ordinal)));
                property.Set("textString", File.ReadAllText(pathProperty.stringValue));
                property.Set("byteString", Encoding.UTF8.GetString(File.ReadAllBytes(pathProperty.stringValue)));
            }
        }
    }
}

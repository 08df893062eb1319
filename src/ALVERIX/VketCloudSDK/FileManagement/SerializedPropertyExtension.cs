/*
 * Sets a named child string of a SerializedProperty; a name that matches no child gives null, and
 * the assignment then throws.
 */
using UnityEditor;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class SerializedPropertyExtension
    {
        public static void Set(this SerializedProperty property, string name, string value)
        {
            var prop = property.FindPropertyRelative(name);
            prop.stringValue = value;
        }
    }
}

/*
 * ScriptableObject that holds one text string, set through its constructor.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class HEOScriptObject : ScriptableObject
    {
        public string Text;

        public HEOScriptObject(string text)
        {
            Text = text;
        }
    }
}

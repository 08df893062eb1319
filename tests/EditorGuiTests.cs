/*
 * Drives IMGUI editor code without a window by putting a fake drag-and-drop event in Event.current
 * and then calling the drawing code directly. One test checks the script field drawer's serialized
 * path and text fields. The other checks DragAndDropAreaUtility's filtering of drops by position
 * and type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALVERIX.VketCloudSDK.FileManagement;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class EditorGuiTests
{
    /// <summary>
    /// Holder gives the drawer a real serialized "script" property to write into.
    /// </summary>
    public class Holder : ScriptableObject
    {
        public HeliodorScriptTextAsset script = new HeliodorScriptTextAsset();
    }

    /// <summary>The current event: a drop of the objects at the mouse position.</summary>
    private static void Drop(Vector2 mouse, params Object[] objects)
    {
        DragAndDrop.objectReferences = objects;
        Event.current = new Event { type = EventType.DragPerform, mousePosition = mouse };
    }

    [Fact]
    public void ScriptFieldTakesAPickedScriptAndClearsOnAnyOtherAsset()
    {
        var project = new TestProject();
        project.Write("Assets/Door.hs", Encoding.ASCII.GetBytes("component Door {}\n"));
        project.Write("Assets/model.hep", new byte[] { 1 });
        // A UTF-8 script with non-ASCII characters checks that the raw bytes are kept as they are.
        var gate = Encoding.UTF8.GetBytes("// 門 é\n");
        project.Write("Assets/Gate.hs", gate);
        var holder = ScriptableObject.CreateInstance<Holder>();
        var property = new SerializedObject(holder).FindProperty("script");
        string[] Pick(string path)
        {
            Drop(new Vector2(5, 5), AssetDatabase.LoadAssetAtPath(path, typeof(Object)));
            new HeliodorScriptInspectorEditor().OnGUI(new Rect(0, 0, 200, 20), property, new GUIContent("Script"));
            return new[] { "path", "textString", "byteString" }.Select(n => property.FindPropertyRelative(n).stringValue).ToArray();
        }

        Assert.Equal(new[] { "Assets/Door.hs", "component Door {}\n", "component Door {}\n" }, Pick("Assets/Door.hs"));
        Pick("Assets/Gate.hs");
        Assert.Equal(gate, holder.script.bytes);
        // Dropping a non-script asset clears all three fields to empty strings.
        Assert.Equal(new[] { "", "", "" }, Pick("Assets/model.hep"));
    }

    [Fact]
    public void DropAreaAddsOnlyDropsOfItsTypeOverIt()
    {
        var materials = new List<Material>();
        var dropped = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };

        // A drop at (10, 80) falls outside the area, and the later texture drop has the wrong
        // type, so neither adds anything.
        Drop(new Vector2(10, 80), dropped);
        Assert.False(DragAndDropAreaUtility.GetObjects(materials));
        Drop(new Vector2(10, 10), new Texture2D(1, 1));
        Assert.False(DragAndDropAreaUtility.GetObjects(materials));
        Drop(new Vector2(10, 10), dropped);
        Assert.True(DragAndDropAreaUtility.GetObjects(materials));

        Assert.Equal(dropped, materials);
    }
}

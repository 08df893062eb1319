using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

public static class DragAndDropAreaUtility
{
    /// <summary>
    /// Gets a list of objects for a given type, that we are able to drag into a certain drag and drop area
    /// </summary>
    /// <typeparam name="T">The type of object that using as target</typeparam>
    /// <param name="targetList">Reference of the list</param>
    /// <param name="areaTitle">Title name showing for making the drop area visible for the user</param>
    /// <param name="widthMin">Width size for the drop area</param>
    /// <param name="height">Height size for the drop area</param>
    /// <param name="image">Icon shown in the area</param>
    /// <param name="bg">Background shown into the area</param>
    /// <returns>True if new objects were dropped and added to the list, otherwise false</returns>
    public static bool GetObjects<T>(List<T> targetList, string areaTitle = "Drag & Drop", float widthMin = 0f, float height = 50f, Texture image = null, Texture2D bg = null) where T : Object
    {
        var draggableObjects = GetObjects<T>(areaTitle, widthMin, height, image, bg);
        if (draggableObjects == null) return false;

        // Mixed drags can pass the first-object check, so anything not of type T is dropped here.
        var draggableObjectsFiltered = draggableObjects.OfType<T>().ToList();

        if (draggableObjectsFiltered.Count == 0) return false;

        targetList.AddRange(draggableObjectsFiltered);
        return true;
    }

    /// <summary>
    /// Draws the area and reports a drop. Returns null except on a DragPerform over the area whose
    /// first dragged object is exactly T; then it returns all dragged objects, unfiltered.
    /// </summary>
    private static Object[] GetObjects<T>(string areaTitle = "Drag & Drop", float widthMin = 0f, float height = 50f, Texture image = null, Texture2D bg = null) where T : Object
    {
        using (new EditorGUILayout.VerticalScope(GUILayout.Height(height))) 
        {
            // A copy of the shared EditorStyles instance, so these settings and the background do
            // not reach other users of centeredGreyMiniLabel.
            var _style = new GUIStyle(EditorStyles.centeredGreyMiniLabel);
            _style.imagePosition = ImagePosition.ImageAbove;
            _style.alignment = TextAnchor.MiddleCenter;
            _style.stretchHeight = true;
            _style.normal.background = bg;

            var rect = GUILayoutUtility.GetRect(widthMin, height, _style);
            GUI.Box(rect, new GUIContent($"{areaTitle}\nDrag & Drop here", image), _style);

            // Leaving here ends the vertical scope first, so layout stays balanced even when the
            // mouse is outside.
            if (!rect.Contains(Event.current.mousePosition)) return null;
        }

        var evtType = Event.current.type;
        if(evtType != EventType.DragUpdated && evtType != EventType.DragPerform) return null;
        
        // Only the first object is checked, and by exact type, so a subclass of T is rejected;
        // later objects are not checked here.
        if (DragAndDrop.objectReferences.Length == 0 || DragAndDrop.objectReferences[0].GetType() != typeof(T))
        {
            DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
            return null;
        }

        DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
        // DragUpdated only sets the cursor; the objects are handed over on DragPerform alone.
        if(evtType != EventType.DragPerform) return null;
        
        DragAndDrop.AcceptDrag();
        // Consumes the event so no other control also handles this drop.
        Event.current.Use();

        return DragAndDrop.objectReferences;
    }
    
    /// <summary>
    /// Gets a list of objects for a given type, that we are able to drag into a certain area entered as a parameter
    /// </summary>
    /// <typeparam name="T">The type of object that using as target</typeparam>
    /// <param name="areaRect">Area to set as drag and drop and rect area</param>
    /// <param name="targetList">Receives the dropped objects of the given type</param>
    /// <returns>True if new objects were dropped, otherwise false</returns>
    public static bool GetObjects<T>(Rect areaRect, out List<T> targetList) where T : Object
    {
        // Always assigned, so callers get an empty list rather than null when nothing is dropped.
        targetList = new List<T>();

        var draggableObjects = GetObjects<T>(areaRect);
        if (draggableObjects == null) return false;

        var draggableObjectsFiltered = draggableObjects.OfType<T>().ToList();

        if (draggableObjectsFiltered.Count == 0) return false;
        
        targetList.AddRange(draggableObjectsFiltered);
        return true;
    }

    private static Object[] GetObjects<T>(Rect areaRect) where T : Object
    {
        // Same check as the layout version, but on a caller-supplied rect, so it can watch any
        // screen area without drawing.
        if (!areaRect.Contains(Event.current.mousePosition)) return null;
        
        var evtType = Event.current.type;
        if(evtType != EventType.DragUpdated && evtType != EventType.DragPerform) return null;
        
        // A drag with no objects is not rejected; it shows Copy and on DragPerform returns the
        // empty array, which the caller turns into false.
        if (DragAndDrop.objectReferences != null && DragAndDrop.objectReferences.Length > 0)
        {
            if (DragAndDrop.objectReferences[0].GetType() != typeof(T))
            {
                DragAndDrop.visualMode = DragAndDropVisualMode.Rejected;
                return null;
            }
            
            GUI.backgroundColor = Color.white;
        }

        DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
        if(evtType != EventType.DragPerform) return null;
        
        DragAndDrop.AcceptDrag();
        Event.current.Use();
        
        return DragAndDrop.objectReferences;
    }
}

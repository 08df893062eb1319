// Stand-in for Unity's API (editor utilities, dialogs, selection, animation utilities, scene
// hooks), written from the project's call sites. A dialog prints its question and reads the answer
// as a line from standard input, so that a run can answer it and a test can feed it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItemAttribute : Attribute
    {
        public string menuItem { get; }
        public MenuItemAttribute(string itemName, bool isValidateFunction = false, int priority = 1000) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        public CustomEditor(Type inspectedType) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomPropertyDrawer : Attribute
    {
        public CustomPropertyDrawer(Type type) { }
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Run once by the editor after the current work, such as an import, is done.</summary>
        public static CallbackFunction delayCall;

        public static bool isPlayingOrWillChangePlaymode => Application.isPlaying;
        public static bool isCompiling => false;
    }

    public static class EditorUtility
    {
        private static string Ask(string question)
        {
            Console.WriteLine(question);
            return Console.ReadLine()?.Trim();
        }

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            if (string.IsNullOrEmpty(cancel))
            {
                Console.WriteLine($"[{title}] {message} [{ok}]");
                return true;
            }
            var answer = Ask($"[{title}] {message} [{ok}/{cancel}]");
            return string.Equals(answer, ok, StringComparison.OrdinalIgnoreCase) || answer == "y" || answer == "yes";
        }

        /// <summary>0 for ok, 1 for cancel, 2 for alt, by label or by number; no answer is cancel.</summary>
        public static int DisplayDialogComplex(string title, string message, string ok, string cancel, string alt)
        {
            var answer = Ask($"[{title}] {message} [0:{ok}/1:{cancel}/2:{alt}]");
            var labels = new[] { ok, cancel, alt };
            var index = Array.FindIndex(labels, l => string.Equals(l, answer, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) return index;
            return int.TryParse(answer, out var n) && n >= 0 && n <= 2 ? n : 1;
        }

        /// <summary>The path typed as the answer; an empty answer cancels and gives "".</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            Ask($"[{title}] {Path.Combine(directory ?? "", defaultName ?? "")} ({extension})") ?? "";

        public static void DisplayProgressBar(string title, string info, float progress) { }
        public static void ClearProgressBar() { }
        public static void SetDirty(Object target) { }

        public static void CopySerialized(Object source, Object dest)
        {
            if (source is AnimationClip from && dest is AnimationClip to) to.CopyFrom(from);
            dest.name = source.name;
        }
    }

    public static class Selection
    {
        public static Object activeObject { get; set; }
        public static GameObject activeGameObject { get => activeObject as GameObject; set => activeObject = value; }
    }

    public struct EditorCurveBinding : IEquatable<EditorCurveBinding>
    {
        public string path;
        public Type type;
        public string propertyName;

        public static EditorCurveBinding FloatCurve(string inPath, Type inType, string inPropertyName) =>
            new EditorCurveBinding { path = inPath ?? "", type = inType, propertyName = inPropertyName };

        public bool Equals(EditorCurveBinding o) => path == o.path && type == o.type && propertyName == o.propertyName;
        public override bool Equals(object o) => o is EditorCurveBinding b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(path, type, propertyName);
    }

    public static class AnimationUtility
    {
        public enum TangentMode { Free = 0, Auto = 1, Linear = 2, Constant = 3, ClampedAuto = 4 }

        public static EditorCurveBinding[] GetCurveBindings(AnimationClip clip) => clip.Curves.Select(c => c.Binding).ToArray();

        public static AnimationCurve GetEditorCurve(AnimationClip clip, EditorCurveBinding binding) =>
            clip.Curves.Where(c => c.Binding.Equals(binding)).Select(c => c.Curve.Copy()).FirstOrDefault();

        public static void SetEditorCurve(AnimationClip clip, EditorCurveBinding binding, AnimationCurve curve) => clip.SetBinding(binding, curve);

        public static void SetKeyLeftTangentMode(AnimationCurve curve, int index, TangentMode tangentMode) => curve.SetTangentMode(index, true, tangentMode);
        public static void SetKeyRightTangentMode(AnimationCurve curve, int index, TangentMode tangentMode) => curve.SetTangentMode(index, false, tangentMode);

        public static AnimationClip[] GetAnimationClips(GameObject gameObject)
        {
            var animation = gameObject.GetComponent<Animation>();
            if (animation != null) return animation.States.Select(s => s.clip).ToArray();
            return gameObject.GetComponent<Animator>()?.runtimeAnimatorController?.animationClips ?? new AnimationClip[0];
        }

        public static void SetAnimationClips(Animation animation, AnimationClip[] clips) =>
            animation.States = clips.Select(c => new AnimationState { clip = c, name = c.name }).ToList();

        /// <summary>The names from below root down to target, joined by '/'.</summary>
        public static string CalculateTransformPath(Transform targetTransform, Transform root)
        {
            var names = new System.Collections.Generic.List<string>();
            for (var t = targetTransform; t != null && t != root; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }
    }

    public static class PrefabUtility
    {
        public static Object GetCorrespondingObjectFromOriginalSource(Object componentOrGameObject) => null;
        public static bool IsPartOfPrefabAsset(Object componentOrGameObject) => componentOrGameObject is GameObject g && g.IsAsset;

        public static Object InstantiatePrefab(Object assetComponentOrGameObject)
        {
            var copy = Object.Instantiate(assetComponentOrGameObject);
            copy.name = assetComponentOrGameObject.name;
            return copy;
        }
    }

    public static class ProjectWindowUtil
    {
        /// <summary>Creates the file from the template in the Assets folder, naming the script after the file.</summary>
        public static void CreateScriptAssetFromTemplateFile(string templatePath, string defaultNewFileName)
        {
            var text = File.ReadAllText(templatePath).Replace("#SCRIPTNAME#", Path.GetFileNameWithoutExtension(defaultNewFileName));
            var path = "Assets/" + defaultNewFileName;
            File.WriteAllText(path, text);
            AssetDatabase.ImportAsset(path);
        }
    }

    public static class ShaderUtil
    {
        public enum ShaderPropertyType { Color = 0, Vector = 1, Float = 2, Range = 3, TexEnv = 4 }

        public static int GetPropertyCount(Shader s) => s.GetPropertyCount();
        public static string GetPropertyName(Shader s, int propertyIdx) => s.GetPropertyName(propertyIdx);
        public static ShaderPropertyType GetPropertyType(Shader s, int propertyIdx) => (ShaderPropertyType)(int)s.GetPropertyType(propertyIdx);
    }

    public enum BuildTarget { StandaloneWindows64 = 19, Android = 13, WebGL = 20 }

    public static class EditorUserBuildSettings
    {
        public static BuildTarget activeBuildTarget { get; set; } = BuildTarget.StandaloneWindows64;
    }

    public class EditorWindow : ScriptableObject { }

    /// <summary>A plain scene view: one camera that the host may place, nothing is drawn.</summary>
    public class SceneView : ScriptableObject
    {
        private static Camera s_camera;

        public static event Action<SceneView> beforeSceneGui;

        public static Camera[] GetAllSceneCameras()
        {
            if (s_camera == null)
            {
                var go = new GameObject("SceneCamera") { hideFlags = HideFlags.HideAndDontSave, IsAsset = true };
                s_camera = go.AddComponent<Camera>();
            }
            return new[] { s_camera };
        }
    }
}

namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        public delegate void SceneSavedCallback(Scene scene);

        public static event SceneSavedCallback sceneSaved;

        public static bool SaveScene(Scene scene)
        {
            sceneSaved?.Invoke(scene);
            return true;
        }
    }
}

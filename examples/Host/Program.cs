// The host example: it plays the editor's part for the editor code, on a project folder.
//   Host <unity-project-folder> <command> ...
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Host
{
    private static bool s_loaded;

    private static Assembly Project => typeof(ALVERIX.VketCloudSDK.FileManagement.PathManager).Assembly;

    public static int Main(string[] args) => Run(args);

    public static int Run(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Host <unity-project-folder> <command> ...\n" +
                                    "  import <Assets/...> ...\n" +
                                    "  menu \"<menu path>\"\n" +
                                    "  export-heo <Assets/model> <out.heo>\n" +
                                    "  export-hem <Assets/model> <Assets/anim.hem> <out.hem>\n" +
                                    "  play <Assets/model> <frames>\n" +
                                    "  save-scene <Assets/model>\n" +
                                    "  hem2anim <Assets/model> <outputFolder> <prefix> <suffix> <Assets/a.hem> ...\n" +
                                    "  bake <Assets/model> <Assets/clip.anim> ...");
            return 2;
        }
        Directory.SetCurrentDirectory(args[0]);
        Load();
        var rest = args.Skip(2).ToArray();
        switch (args[1])
        {
            case "import": Import(rest); break;
            case "menu": Menu(rest[0]); break;
            case "export-heo": ExportHeo(rest[0], rest[1]); break;
            case "export-hem": ExportHem(rest[0], rest[1], rest[2]); break;
            case "play": Play(rest[0], int.Parse(rest[1])); break;
            case "save-scene": SaveScene(rest[0]); break;
            case "hem2anim": Hem2Anim(rest[0], rest[1], rest[2], rest[3], rest.Skip(4).ToArray()); break;
            case "bake": Bake(rest[0], rest.Skip(1).ToArray()); break;
            default: Console.Error.WriteLine($"unknown command: {args[1]}"); return 2;
        }
        return 0;
    }

    /// <summary>Runs the [InitializeOnLoadMethod]s once, as the editor does when it loads the code.</summary>
    private static void Load()
    {
        if (s_loaded) return;
        s_loaded = true;
        foreach (var method in Methods<InitializeOnLoadMethodAttribute>()) method.Invoke(null, null);
    }

    private static MethodInfo[] Methods<T>() where T : Attribute =>
        Project.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(m => m.IsDefined(typeof(T))).ToArray();

    /// <summary>The work the editor does after a command: the queued delay calls, then saving the assets.</summary>
    private static void Settle()
    {
        while (EditorApplication.delayCall != null)
        {
            var calls = EditorApplication.delayCall;
            EditorApplication.delayCall = null;
            calls();
        }
        AssetDatabase.SaveAssets();
    }

    private static void Import(string[] paths)
    {
        AssetDatabase.StartAssetEditing();
        foreach (var path in paths) AssetDatabase.ImportAsset(path);
        AssetDatabase.StopAssetEditing();
        Settle();
        foreach (var path in paths) Console.WriteLine($"{path}: {(File.Exists(path) ? Describe(AssetDatabase.LoadAssetAtPath(path, typeof(Object))) : "(removed)")}");
    }

    private static string Describe(Object asset)
    {
        if (asset == null) return "(no asset)";
        var icon = AssetPreview.GetMiniThumbnail(asset);
        var text = asset switch
        {
            TextAsset t => "TextAsset\n" + t.text,
            Texture2D t => $"Texture2D {t.width}x{t.height}",
            _ => asset.GetType().Name
        };
        return icon == null ? text : $"{text}\n(icon {icon.name} {icon.width}x{icon.height})";
    }

    /// <summary>Loads a model through the preview reader as the open scene (the user's scene); its top object.</summary>
    private static GameObject LoadScene(string path)
    {
        var top = new GameObject(Path.GetFileNameWithoutExtension(path));
        if (!new ALVERIX.VketCloudSDK.FileManagement.HEOPreview(true).ReadHEOFile(top, path)) throw new InvalidDataException($"cannot read {path}");
        return top;
    }

    /// <summary>Textures in the scene that are not assets are saved as PNG assets beside the model, as the user's project has them.</summary>
    private static void SaveTextures(GameObject top, string model)
    {
        var folder = Path.Combine(Path.GetDirectoryName(model), Path.GetFileNameWithoutExtension(model) + "_textures");
        var saved = new Dictionary<Texture2D, Texture2D>();
        foreach (var material in top.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Where(m => m != null))
        {
            foreach (var property in material.GetTexturePropertyNames())
            {
                if (!(material.GetTexture(property) is Texture2D texture) || AssetDatabase.GetAssetPath(texture) != "") continue;
                // A texture in several slots is saved once; saving it again would re-import it
                // and leave the earlier slots with an object that is no longer the asset.
                if (!saved.TryGetValue(texture, out var asset))
                {
                    Directory.CreateDirectory(folder);
                    var path = Path.Combine(folder, texture.name + ".png").Replace('\\', '/');
                    File.WriteAllBytes(path, texture.EncodeToPNG());
                    AssetDatabase.ImportAsset(path);
                    saved[texture] = asset = AssetDatabase.LoadAssetAtPath<Texture2D>(path);
                    asset.wrapMode = texture.wrapMode;
                }
                material.SetTexture(property, asset);
            }
        }
    }

    /// <summary>Runs an editor action whose save dialog is answered with the given path.</summary>
    private static T Answering<T>(string answer, Func<T> action)
    {
        var input = Console.In;
        Console.SetIn(new StringReader(answer + "\n"));
        try
        {
            return action();
        }
        finally
        {
            Console.SetIn(input);
        }
    }

    /// <summary>Exports the model's root as a .heo: the model is the open scene, its root is selected.</summary>
    private static void ExportHeo(string model, string output)
    {
        var top = LoadScene(model);
        SaveTextures(top, model);
        Selection.activeObject = Root(top);
        var path = Answering(Path.GetFullPath(output), ALVERIX.VketCloudSDK.FileManagement.HEOExporter.Export);
        Settle();
        Console.WriteLine(path == null ? "cancelled" : $"exported {path}");
    }

    /// <summary>The model's root: the one object under the top, or the top itself.</summary>
    private static GameObject Root(GameObject top) => top.transform.childCount == 1 ? top.transform.GetChild(0).gameObject : top;

    /// <summary>
    /// Exports the root's animation as a .hem: the first clip of anim.hem is saved as a clip asset
    /// and put on an Animation component on the root (the user's part), the root is selected.
    /// </summary>
    private static void ExportHem(string model, string hem, string output)
    {
        var root = Root(LoadScene(model));
        var clip = ALVERIX.VketCloudSDK.FileManagement.DecodeHEM.GetAnimationClips(hem).First();
        clip.legacy = true;
        AssetDatabase.CreateAsset(clip, Path.Combine(Path.GetDirectoryName(hem), clip.name + ".anim").Replace('\\', '/'));
        var animation = root.AddComponent<Animation>();
        animation.AddClip(clip, clip.name);
        animation.clip = clip;
        Selection.activeObject = root;
        Answering(Path.GetFullPath(output), () => { ALVERIX.VketCloudSDK.FileManagement.HEMExporter.Export(); return 0; });
        Settle();
        Console.WriteLine(File.Exists(output) ? $"exported {Path.GetFullPath(output)}" : "nothing exported");
        Console.WriteLine($"animation clip: {AssetDatabase.GetAssetPath(animation.clip)}");
    }

    private static void Menu(string path)
    {
        var item = Methods<MenuItemAttribute>().FirstOrDefault(m => m.GetCustomAttribute<MenuItemAttribute>().menuItem == path);
        if (item == null) throw new ArgumentException($"no menu item \"{path}\"");
        item.Invoke(null, null);
        Settle();
    }

    /// <summary>
    /// Drives an editor coroutine to its end as the editor does: each yielded instruction or nested
    /// coroutine runs until it is done. The coroutine's last yielded value.
    /// </summary>
    private static object Drive(IEnumerator routine)
    {
        while (routine.MoveNext())
            if (routine.Current is IEnumerator inner) Drive(inner);
        return routine.Current;
    }

    /// <summary>
    /// Converts .hem files to .anim clips on the model, whose root carries an Animator as an
    /// imported model's does; lists the files in the output folder afterwards.
    /// </summary>
    private static void Hem2Anim(string model, string outputFolder, string prefix, string suffix, string[] hems)
    {
        var root = Root(LoadScene(model));
        if (root.GetComponent<Animator>() == null) root.AddComponent<Animator>();
        foreach (var hem in hems) AssetDatabase.ImportAsset(hem);
        var assets = hems.Select(AssetDatabase.LoadAssetAtPath<TextAsset>).ToList();
        Drive(ALVERIX.VketCloudSDK.FileManagement.HEMConverter.Convert2Anim(assets, root, ModelImporterAnimationType.Generic, outputFolder, prefix, suffix));
        Settle();
        foreach (var file in Directory.GetFiles(outputFolder, "*", SearchOption.AllDirectories).OrderBy(f => f)) Console.WriteLine(file.Replace('\\', '/'));
    }

    /// <summary>
    /// Bakes humanoid clips on the model into transform clips, with the converter's fields set as
    /// its window sets them; prints each clip's curves and their key counts.
    /// </summary>
    private static void Bake(string model, string[] clips)
    {
        var top = LoadScene(model);
        var converter = new ALVERIX.VketCloudSDK.FileManagement.HEMAnimationConverter
        {
            Root = top.transform,
            HumanoidObj = top,
            TargetAnimations = clips.Select(AssetDatabase.LoadAssetAtPath<AnimationClip>).ToArray(),
            EnableIKs = clips.Select(_ => new[] { false, false }).ToList(),
        };
        var baked = (List<AnimationClip>)Drive(converter.ConvertAnimation());
        Settle();
        foreach (var clip in baked)
        {
            Console.WriteLine($"{clip.name}: {clip.length} s, legacy {clip.legacy}");
            foreach (var binding in AnimationUtility.GetCurveBindings(clip))
                Console.WriteLine($"  {binding.path} {binding.propertyName}: {AnimationUtility.GetEditorCurve(clip, binding).length} keys");
        }
        Console.WriteLine(File.Exists("Assets/test.controller") ? "temporary controller left" : "temporary controller removed");
    }

    /// <summary>
    /// The user's scene for play and save-scene: a main camera and the model, with a mirror on its
    /// first mesh when it has none (the user adds one), as the editor holds them in edit mode.
    /// </summary>
    private static GameObject[] UserScene(string path)
    {
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 1, -10);
        var top = LoadScene(path);
        if (top.GetComponentInChildren<heliodor.HEOMirror>() == null)
            top.GetComponentsInChildren<MeshRenderer>().FirstOrDefault(r => r.GetComponent<MeshFilter>() != null)?.gameObject.AddComponent<heliodor.HEOMirror>();
        // The editor sends Reset to a component added in edit mode; the stand-in's AddComponent does
        // not (the rotate animation's Reset is the sign-in gate), so the alpha previews that the
        // reader added get it here: it sets up their material.
        Send(top.GetComponentsInChildren<ALVERIX.VketCloudSDK.FileManagement.AlphaAnimationPreview>(), "Reset");
        return new[] { camera, top };
    }

    /// <summary>Sends a message to every live, enabled script that declares it, as the engine does.</summary>
    private static void Send(MonoBehaviour[] scripts, string message)
    {
        foreach (var script in scripts.Where(s => s && s.isActiveAndEnabled))
            script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(script, null);
    }

    /// <summary>
    /// Plays the scene: Start on its scripts, Update once per frame of a fixed Time.deltaTime, then
    /// OnDestroy as play ends; prints what each step changed.
    /// </summary>
    private static void Play(string path, int frames)
    {
        var scene = UserScene(path);
        var scripts = scene.SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>()).ToArray();
        var state = Snapshot(scene);
        Application.isPlaying = true;
        Time.deltaTime = 0.02f;
        try
        {
            Send(scripts, "Start");
            state = Report("Start", scene, state);
            for (var i = 0; i < frames; i++) Send(scripts, "Update");
            state = Report($"{frames} frames of {Time.deltaTime} s", scene, state);
            Send(scripts, "OnDestroy");
            Report("OnDestroy", scene, state);
        }
        finally
        {
            Application.isPlaying = false;
            foreach (var go in scene) Object.DestroyImmediate(go);
        }
    }

    /// <summary>Saves the scene (EditorSceneManager.sceneSaved is raised) and prints what changed.</summary>
    private static void SaveScene(string path)
    {
        var scene = UserScene(path);
        try
        {
            var state = Snapshot(scene);
            EditorSceneManager.SaveScene(SceneManager.GetActiveScene());
            Report("saved", scene, state);
        }
        finally
        {
            foreach (var go in scene) Object.DestroyImmediate(go);
        }
    }

    /// <summary>Each object's components and transform, its materials' _MainTex offset and colour, and its property block.</summary>
    private static Dictionary<string, string> Snapshot(GameObject[] scene)
    {
        var state = new Dictionary<string, string>();
        void Add(Transform t, string path)
        {
            state[path] = string.Join(", ", t.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name));
            state[path + " position"] = t.localPosition.ToString();
            state[path + " rotation"] = t.localEulerAngles.ToString();
            state[path + " scale"] = t.localScale.ToString();
            var renderer = t.GetComponent<Renderer>();
            if (renderer != null)
            {
                var materials = renderer.sharedMaterials;
                for (var i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null) continue;
                    state[$"{path} material {i}"] = materials[i].name;
                    if (materials[i].HasProperty("_MainTex")) state[$"{path} material {i} _MainTex offset"] = materials[i].GetTextureOffset("_MainTex").ToString();
                    if (materials[i].HasProperty("_Color")) state[$"{path} material {i} _Color"] = materials[i].color.ToString();
                }
                var block = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(block);
                var texture = block.GetTexture("_MainTex");
                state[path + " block _MainTex"] = texture == null ? "none" : $"{texture.GetType().Name} {texture.width}x{texture.height}, _MainTex_ST {block.GetVector("_MainTex_ST")}";
            }
            foreach (Transform child in t) Add(child, path + "/" + child.name);
        }
        foreach (var go in scene) Add(go.transform, go.name);
        return state;
    }

    /// <summary>Prints the entries that came, went or changed since the last snapshot; the new snapshot.</summary>
    private static Dictionary<string, string> Report(string step, GameObject[] scene, Dictionary<string, string> before)
    {
        var after = Snapshot(scene);
        Console.WriteLine(step + ":");
        foreach (var pair in after)
        {
            if (!before.TryGetValue(pair.Key, out var old)) Console.WriteLine($"  + {pair.Key}: {pair.Value}");
            else if (old != pair.Value) Console.WriteLine($"  {pair.Key}: {old} -> {pair.Value}");
        }
        foreach (var key in before.Keys.Where(k => !after.ContainsKey(k))) Console.WriteLine($"  - {key}");
        return after;
    }
}

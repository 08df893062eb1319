// The host example: it plays the editor's part for the editor code, on a project folder.
//   Host <unity-project-folder> <command> ...
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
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
                                    "  export-hem <Assets/model> <Assets/anim.hem> <out.hem>");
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
        foreach (var path in paths) Console.WriteLine($"{path}: {Describe(AssetDatabase.LoadAssetAtPath(path, typeof(Object)))}");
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
        foreach (var material in top.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Where(m => m != null))
        {
            foreach (var property in material.GetTexturePropertyNames())
            {
                if (!(material.GetTexture(property) is Texture2D texture) || AssetDatabase.GetAssetPath(texture) != "") continue;
                Directory.CreateDirectory(folder);
                var path = Path.Combine(folder, texture.name + ".png").Replace('\\', '/');
                File.WriteAllBytes(path, texture.EncodeToPNG());
                AssetDatabase.ImportAsset(path);
                var asset = AssetDatabase.LoadAssetAtPath<Texture2D>(path);
                asset.wrapMode = texture.wrapMode;
                material.SetTexture(property, asset);
            }
        }
    }

    /// <summary>Runs an editor action whose save dialog is answered with the given path.</summary>
    private static T Answering<T>(string answer, Func<T> action)
    {
        var input = Console.In;
        Console.SetIn(new StringReader(answer + "\n" + ""));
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
}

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
                                    "  menu \"<menu path>\"");
            return 2;
        }
        Directory.SetCurrentDirectory(args[0]);
        Load();
        var rest = args.Skip(2).ToArray();
        switch (args[1])
        {
            case "import": Import(rest); break;
            case "menu": Menu(rest[0]); break;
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

    private static void Menu(string path)
    {
        var item = Methods<MenuItemAttribute>().FirstOrDefault(m => m.GetCustomAttribute<MenuItemAttribute>().menuItem == path);
        if (item == null) throw new ArgumentException($"no menu item \"{path}\"");
        item.Invoke(null, null);
        Settle();
    }
}

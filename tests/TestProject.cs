using System;
using System.IO;
using System.Linq;
using ALVERIX.VketCloudSDK.FileManagement;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh project folder for a test, and the host run on it with its output captured.</summary>
public class TestProject
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N"));

    public TestProject()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "Assets"));
        Directory.SetCurrentDirectory(Folder);
        // The folder override processor caches its settings per editor session; each project starts anew.
        ALVERIX.VketCloudSDK.FileManagement.FolderTextireImportSettingOverrideProcessor.settings = null;
    }

    public string File(string path) => Path.Combine(Folder, path);

    public void Write(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(File(path)));
        System.IO.File.WriteAllBytes(File(path), bytes);
    }

    /// <summary>Runs the host with the given answers on standard input; its standard output.</summary>
    public string HostAnswering(string input, params string[] args)
    {
        var output = new StringWriter();
        var (oldOut, oldIn) = (Console.Out, Console.In);
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        try
        {
            Assert.Equal(0, global::Host.Run(new[] { Folder }.Concat(args).ToArray()));
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }
        return output.ToString();
    }

    public string Host(params string[] args) => HostAnswering("", args);

    /// <summary>Runs an editor action whose dialogs read the given answers.</summary>
    public static T Answering<T>(string input, Func<T> action)
    {
        var oldIn = Console.In;
        Console.SetIn(new StringReader(input));
        try
        {
            return action();
        }
        finally
        {
            Console.SetIn(oldIn);
        }
    }

    /// <summary>Reads a model with its colliders under a new object, as the preview does.</summary>
    public static GameObject Load(string path, out HEOPreview preview)
    {
        var parent = new GameObject(Path.GetFileNameWithoutExtension(path));
        preview = new HEOPreview(true);
        Assert.True(preview.ReadHEOFile(parent, path));
        return parent;
    }

    /// <summary>A private field's value, for what a reader keeps but does not show.</summary>
    public static object Field(object obj, string name) =>
        obj.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(obj);
}

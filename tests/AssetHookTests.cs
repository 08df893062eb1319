/*
 * Tests the editor's import hooks by writing files into a new TestProject, running the host's
 * "import" command and then checking the files on disk, the importer settings and the printed
 * output. HostAnswering feeds scripted dialog answers, one per line, so a test can accept, cancel
 * or rename. The BMP and TGA builders encode the same 2x2 picture, Four, so each converted PNG can
 * be compared pixel by pixel with it. The JPEG builder makes one flat colour, which can only be
 * checked within a range. Later tests cover folder overrides, model readability, header-tagged
 * PNGs, name checks and the EventBridge requests that add HEO components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVERIX.VketCloudSDK;
using ALVERIX.VketCloudSDK.Core;
using ALVERIX.VketCloudSDK.FileManagement;
using heliodor;
using UnityEditor;
using UnityEngine;
using Xunit;

public class AssetHookTests
{
    /// <summary>
    /// Both questions are matched as substrings of the host output. NameQuestion is only a fragment
    /// of the prompt, so splitting the output on it counts how many times the prompt appeared.
    /// </summary>
    private const string ConvertQuestion = "Convert the imported images to PNG?";
    private const string NameQuestion = "has characters other than";

    // Bottom row first, as Texture2D keeps them: red, green / blue, white.
    private static readonly Color32[] Four =
    {
        new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(255, 255, 255, 255)
    };

    /// <summary>
    /// LoadImage resizes the 1x1 texture to the decoded image's size, so the result has one entry
    /// per pixel of the image. The assert fails the test when the bytes don't decode.
    /// </summary>
    private static Color32[] Pixels(byte[] image)
    {
        var texture = new Texture2D(1, 1);
        Assert.True(texture.LoadImage(image));
        return texture.GetPixels32();
    }

    /// <summary>A 2x2 24-bit BMP of Four, rows bottom-up and padded to four bytes.</summary>
    private static byte[] Bmp()
    {
        // Each row is two pixels in B,G,R order (6 bytes) plus two zero bytes, which pads it to 8,
        // a multiple of four as BMP rows require. Four's first pair is the bottom row, and BMP
        // stores that row first. rows.Length is 16.
        var rows = new[] { Four.Take(2), Four.Skip(2) }.SelectMany(r => r.SelectMany(p => new[] { p.b, p.g, p.r }).Concat(new byte[2])).ToArray();
        var header = new List<byte> { (byte)'B', (byte)'M' };
        // BMP header fields as 4-byte ints: file size 54 + 16 = 70, reserved 0, pixel data offset
        // 54 (the 14-byte file header plus the 40-byte info header), info header size 40, width 2,
        // height 2. A positive height means the rows are stored bottom-up.
        foreach (var v in new[] { 54 + rows.Length, 0, 54, 40, 2, 2 }) header.AddRange(BitConverter.GetBytes(v));
        // Colour planes, which must be 1, followed by 24 bits per pixel.
        header.AddRange(BitConverter.GetBytes((short)1));
        header.AddRange(BitConverter.GetBytes((short)24));
        // Compression 0 (none), image data size 16, two resolution fields, then zero palette and
        // important-colour counts.
        foreach (var v in new[] { 0, rows.Length, 2835, 2835, 0, 0 }) header.AddRange(BitConverter.GetBytes(v));
        return header.Concat(rows).ToArray();
    }

    /// <summary>A 2x2 uncompressed 32-bit TGA of Four, bottom-left origin.</summary>
    private static byte[] Tga() =>
        new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 2, 0, 32, 8 }.Concat(Four.SelectMany(p => new[] { p.b, p.g, p.r, p.a })).ToArray();

    /// <summary>
    /// Eight by eight pixels of one colour, encoded at quality 100. JPEG is lossy, so the decoded
    /// pixels are only close to (r, g, b) and not equal to it.
    /// </summary>
    private static byte[] Jpg(byte r, byte g, byte b)
    {
        var stream = new MemoryStream();
        var data = Enumerable.Repeat(new[] { r, g, b }, 64).SelectMany(p => p).ToArray();
        new StbImageWriteSharp.ImageWriter().WriteJpg(data, 8, 8, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 100);
        return stream.ToArray();
    }

    private static TextureImporter Importer(string path) => (TextureImporter)AssetImporter.GetAtPath(path);

    [Fact]
    public void ImagesBecomePngsWithTheirSettingsAndTheMaterialFollows()
    {
        var project = new TestProject();
        var jpg = Jpg(200, 100, 50);
        project.Write("Assets/a.jpg", jpg);
        project.Write("Assets/b.tga", Tga());
        project.Write("Assets/c.bmp", Bmp());
        // These settings are set on the TGA before conversion so the test can check that they
        // carry over to b.png.
        Importer("Assets/b.tga").anisoLevel = 7;
        Importer("Assets/b.tga").wrapMode = TextureWrapMode.Clamp;
        var material = new Material(Shader.Find("Standard"));
        // The material points at c.bmp, so the conversion has to rewrite this reference to the new
        // PNG.
        material.SetTexture("_MainTex", AssetDatabase.LoadAssetAtPath<Texture>("Assets/c.bmp"));
        AssetDatabase.CreateAsset(material, "Assets/m.mat");

        // "OK" answers the conversion question for all three images in the batch.
        var output = project.HostAnswering("OK\n", "import", "Assets/a.jpg", "Assets/b.tga", "Assets/c.bmp", "Assets/m.mat");

        Assert.Contains(ConvertQuestion, output);
        // The expected sum is 200 + 100 + 50 = 350, and the ±5 range absorbs the JPEG loss.
        Assert.All(Pixels(File.ReadAllBytes(project.File("Assets/a.png"))), p => Assert.InRange(p.r + p.g + p.b, 345, 355));
        // The PNG must hold exactly what the JPEG decodes to, so no second lossy step is allowed.
        Assert.Equal(Pixels(jpg), Pixels(File.ReadAllBytes(project.File("Assets/a.png"))));
        Assert.Equal(Four, Pixels(File.ReadAllBytes(project.File("Assets/b.png"))));
        Assert.Equal(Four, Pixels(File.ReadAllBytes(project.File("Assets/c.png"))));
        // The anisotropic level is read from the new importer, while the wrap mode is read from
        // the loaded texture.
        Assert.Equal((7, TextureWrapMode.Clamp), (Importer("Assets/b.png").anisoLevel, AssetDatabase.LoadAssetAtPath<Texture>("Assets/b.png").wrapMode));
        Assert.Contains("\"_MainTex\": \"Assets/c.png\"", File.ReadAllText(project.File("Assets/m.mat")));
        // The sorted listing shows that the source images are gone and only the PNGs and the
        // material remain.
        Assert.Equal(new[] { "a.png", "b.png", "c.png", "m.mat" }, Directory.GetFiles(project.File("Assets")).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void CancelLeavesTheImagesAsTheyAre()
    {
        var project = new TestProject();
        project.Write("Assets/c.bmp", Bmp());

        Assert.Contains(ConvertQuestion, project.HostAnswering("Cancel\n", "import", "Assets/c.bmp"));

        // The BMP is the only file left in the folder, so no PNG was written.
        Assert.Equal(new[] { "c.bmp" }, Directory.GetFiles(project.File("Assets")).Select(Path.GetFileName));
    }

    [Fact]
    public void UpperCaseImageExtensionIsNotConverted()
    {
        var project = new TestProject();
        project.Write("Assets/C.BMP", Bmp());

        // The conversion only reacts to lower-case extensions, so "C.BMP" raises no question and
        // produces no PNG.
        Assert.DoesNotContain(ConvertQuestion, project.Host("import", "Assets/C.BMP"));
        Assert.False(File.Exists(project.File("Assets/C.png")));
    }

    [Fact]
    public void FolderOverrideSetsTheEnabledFieldsOfTexturesInItsFolder()
    {
        var project = new TestProject();
        var setting = ScriptableObject.CreateInstance<FolderTextureImportSettingOverride>();
        // The Clamp value is expected on both wrapModeU and wrapModeV of the importer.
        setting.wrapMode.doOverride = true;
        setting.wrapMode.value = TextureWrapMode.Clamp;
        setting.anisoLevel.doOverride = true;
        setting.anisoLevel.value = 9;
        setting.readWriteEnabled.doOverride = true;
        // This field's doOverride stays false, so the importer keeps its Bilinear filter and Point
        // is ignored.
        setting.filterMode.value = FilterMode.Point;
        AssetDatabase.CreateAsset(setting, "Assets/Tex/Override.asset");
        project.Write("Assets/Tex/a.png", Models.Png(2, 2, 1, 2, 3));
        project.Write("Assets/b.png", Models.Png(2, 2, 1, 2, 3));

        project.Host("import", "Assets/Tex/a.png", "Assets/b.png");

        var a = Importer("Assets/Tex/a.png");
        Assert.Equal((TextureWrapMode.Clamp, TextureWrapMode.Clamp, 9, FilterMode.Bilinear, true), (a.wrapModeU, a.wrapModeV, a.anisoLevel, a.filterMode, a.isReadable));
        var b = Importer("Assets/b.png");
        // b.png sits outside Assets/Tex, so it keeps Repeat and aniso level 1; the override only
        // reaches its own folder.
        Assert.Equal((TextureWrapMode.Repeat, 1, true), (b.wrapModeU, b.anisoLevel, b.isReadable));
    }

    [Fact]
    public void FbxModelIsMadeReadableWhateverTheExtensionCase()
    {
        var project = new TestProject();
        // The file holds a JSON model description rather than FBX data, and its upper-case
        // extension must still be recognised.
        project.Write("Assets/m.FBX", System.Text.Encoding.UTF8.GetBytes("{\"type\":\"Model\",\"name\":\"m\",\"clips\":[]}"));

        Assert.Contains("Assets/m.FBX: GameObject", project.Host("import", "Assets/m.FBX"));

        Assert.True(((ModelImporter)AssetImporter.GetAtPath("Assets/m.FBX")).isReadable);
    }

    [Fact]
    public void HetPngImportsThroughItsOwnImporterWithTheHeaderRestored()
    {
        var project = new TestProject();
        var png = Models.Png(2, 1, 10, 20, 30);
        "HET\0\0\0\0\0"u8.ToArray().CopyTo(png, 0);
        project.Write("Assets/h.PNG", png);
        // The same bytes are placed under Packages with a lower-case extension, so both the folder
        // and the extension case are covered.
        project.Write("Packages/com.example/h.png", png);

        var output = project.Host("import", "Assets/h.PNG", "Packages/com.example/h.png");

        Assert.Contains("Assets/h.PNG: Texture2D 2x1", output);
        Assert.Contains("Packages/com.example/h.png: Texture2D 2x1", output);
        Assert.Equal(typeof(PNGImporter), AssetDatabase.GetImporterOverride("Assets/h.PNG"));
        // The first pixel has the colour given to Models.Png, which shows that the image decoded
        // correctly after the header was restored.
        Assert.Equal(new Color32(10, 20, 30, 255), AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/h.PNG").GetPixels32()[0]);
    }

    [Fact]
    public void PlainPngAndOtherHeadersKeepTheDefaultImport()
    {
        var project = new TestProject();
        project.Write("Assets/p.png", Models.Png(1, 1, 1, 2, 3));
        // JPEG bytes under a .png name still go through the default import.
        project.Write("Assets/j.png", Jpg(1, 2, 3));
        var errors = new List<string>();
        // The callback records every log message, of any type, so the final assert requires the
        // import to log nothing at all.
        Application.LogCallback log = (text, _, type) => errors.Add(text);
        Application.logMessageReceived += log;

        var output = project.Host("import", "Assets/p.png", "Assets/j.png");

        Application.logMessageReceived -= log;
        Assert.Contains("Assets/p.png: Texture2D 1x1", output);
        Assert.Contains("Assets/j.png: Texture2D 8x8", output);
        Assert.Null(AssetDatabase.GetImporterOverride("Assets/p.png"));
        Assert.Null(AssetDatabase.GetImporterOverride("Assets/j.png"));
        Assert.Empty(errors);
    }

    [Fact]
    public void ProhibitedNameIsRenamedToTheNameGivenAndValidNamesPass()
    {
        var project = new TestProject();
        project.Write("Assets/Tex/bad name!.png", Models.Png(1, 1, 1, 2, 3));
        project.Write("Assets/Tex/good (1).png", Models.Png(1, 1, 1, 2, 3));

        // "Rename" answers the question for the one bad name, and the next line gives the new path
        // without an extension; the .png extension is kept.
        var output = project.HostAnswering("Rename\nAssets/Tex/fine_name\n", "import", "Assets/Tex/bad name!.png", "Assets/Tex/good (1).png");

        // Splitting on NameQuestion gives one more part than there are prompts, so exactly one
        // prompt appeared. "good (1)" passes, which shows that spaces and parentheses are allowed.
        Assert.Single(output.Split(NameQuestion).Skip(1));
        Assert.Contains("\"bad name!\" " + NameQuestion, output);
        Assert.Equal(new[] { "fine_name.png", "good (1).png" }, Directory.GetFiles(project.File("Assets/Tex")).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void CancelLeavesTheProhibitedName()
    {
        var project = new TestProject();
        project.Write("Assets/bad name!.png", Models.Png(1, 1, 1, 2, 3));

        Assert.Contains(NameQuestion, project.HostAnswering("Cancel\n", "import", "Assets/bad name!.png"));

        Assert.True(File.Exists(project.File("Assets/bad name!.png")));
    }

    [Fact]
    public void RenameAllAsksOnceForTheBatch()
    {
        var project = new TestProject();
        project.Write("Assets/a!b.png", Models.Png(1, 1, 1, 2, 3));
        project.Write("Assets/c!d.png", Models.Png(1, 1, 1, 2, 3));

        // "Rename all" is answered once, then one new path is given per offending file, in the
        // order the files were passed.
        var output = project.HostAnswering("Rename all\nAssets/ab\nAssets/cd\n", "import", "Assets/a!b.png", "Assets/c!d.png");

        Assert.Single(output.Split(NameQuestion).Skip(1));
        Assert.Equal(new[] { "ab.png", "cd.png" }, Directory.GetFiles(project.File("Assets")).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void IgnoredFoldersAreNotChecked()
    {
        var project = new TestProject();
        project.Write("Assets/ImportedAssets/bad name!.png", Models.Png(1, 1, 1, 2, 3));

        // Files under Assets/ImportedAssets skip the name check entirely.
        Assert.DoesNotContain(NameQuestion, project.Host("import", "Assets/ImportedAssets/bad name!.png"));
    }

    [Fact]
    public void RequestsAddTheirComponentsWithTheValues()
    {
        new TestProject().Host("import");
        var go = new GameObject("go");
        var data = new MaterialData { WaitTime = 2, ScrollTime = 0.5f, StepUVList = new List<Vector2> { new Vector2(0.25f, 0) } };

        EventBridge.OnNeedHEOAnimation(go, new Vector3(0, 90, 0));
        EventBridge.OnNeedAlphaAnimation(go);
        EventBridge.OnNeedSelectingObject(go, "Assets/m.heo");
        EventBridge.OnNeedScroller(go, data);

        Assert.Equal(new Vector3(0, 90, 0), go.GetComponent<HEOAnimation>().RotatePerSec);
        Assert.NotNull(go.GetComponent<HEOAlphaAnimation>());
        Assert.Equal("Assets/m.heo", go.GetComponent<HEOSelectingObject>().HEOPath);
        var scroller = go.GetComponent<HEOUVScroller>();
        Assert.Equal((2f, 0.5f), (scroller.WaitTime, scroller.ScrollTime));
        // The scroller keeps the very list instance from MaterialData instead of a copy.
        Assert.Same(data.StepUVList, scroller.StepUVList);
    }

    [Fact]
    public void TheSelectingObjectWritesTheRedirectsRotationInItsOwnSpace()
    {
        var project = new TestProject();
        project.Host("import");
        // A 40-byte .heo of zeros gives AdjustTransform a file to write into.
        project.Write("Assets/m.heo", new byte[40]);
        var go = new GameObject("go");
        EventBridge.OnNeedSelectingObject(go, "Assets/m.heo");
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
        var redire = new GameObject("node").AddComponent<HEORedire>();
        redire.transform.SetParent(go.transform);
        redire.transform.localRotation = Quaternion.Euler(30, 0, 0);

        go.GetComponent<HEOSelectingObject>().AdjustTransform(redire);

        var bytes = File.ReadAllBytes(project.File("Assets/m.heo"));
        // The four quaternion components x, y, z, w are read as floats at byte offsets 12, 16, 20
        // and 24, to 5 decimals. They must equal the node's local rotation, not its world
        // rotation, even though the parent is turned 90° about Y.
        Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.Equal(redire.transform.localRotation[i], BitConverter.ToSingle(bytes, 12 + 4 * i), 5));
    }
}

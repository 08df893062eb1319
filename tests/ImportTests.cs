/*
 * Drives the host's import and menu commands on a fresh temporary project and checks the text
 * printed for each asset: the clip list of an animation file, the text of a script, the type name
 * of the placeholder formats, and a new script made from the menu template. The last test checks
 * that import rewrites script files in place without a leading UTF-8 byte order mark, while other
 * files keep theirs. Each test builds its own TestProject, which also makes that folder the
 * current directory, so all paths here are relative to it.
 */
using System.IO;
using System.Text;
using Xunit;

public class ImportTests
{
    [Fact]
    public void HemSummaryListsEachClipWithItsLength()
    {
        var project = new TestProject();
        // Walk's only track ends at a key whose first value is 1.5, and Run's only track ends at
        // one whose first value is 0.25; these are the lengths the summary is expected to print.
        project.Write("Assets/anim.hem", Hem.Write(
            new Hem.Clip { Name = "Walk", Positions = { ["Body"] = new[] { (0f, 0f, 0f, 0f), (1.5f, 1f, 0f, 0f) } } },
            new Hem.Clip { Name = "Run", Rotations = { ["Body/Arm"] = new[] { (0f, 0f, 0f, 0f, 1f), (0.25f, 0f, 1f, 0f, 0f) } } }));
        // A file with a different magic and no clips still imports as a text asset, with the
        // heading and nothing after it.
        project.Write("Assets/other.hem", Encoding.ASCII.GetBytes("HEO\0\0\0\0\0"));

        var output = project.Host("import", "Assets/anim.hem", "Assets/other.hem");

        Assert.Contains("Assets/anim.hem: TextAsset\nHEM Information\nWalk: 1.5\nRun: 0.25\n\n(icon ico_hem", output);
        Assert.Contains("Assets/other.hem: TextAsset\nHEM Information\n\n", output);
    }

    [Fact]
    public void ScriptImportsAsItsText()
    {
        var project = new TestProject();
        project.Write("Assets/a.hs", Encoding.UTF8.GetBytes("component A {}\n"));

        Assert.Contains("Assets/a.hs: TextAsset\ncomponent A {}\n\n(icon ico_hs 16x16)", project.Host("import", "Assets/a.hs"));
    }

    [Theory]
    [InlineData("glb", "GLB"), InlineData("hep", "HEP"), InlineData("vrm", "VRM"), InlineData("vrma", "VRMA"), InlineData("hltf", "HLTF"), InlineData("hrm", "HRM")]
    public void PlaceholderImportersGiveTheTypeNameAndIcon(string extension, string type)
    {
        var project = new TestProject();
        project.Write("Assets/model." + extension, new byte[] { 1, 2, 3 });

        Assert.Contains($"Assets/model.{extension}: TextAsset\n{type}\n(icon ico_{extension} 16x16)", project.Host("import", "Assets/model." + extension));
    }

    [Fact]
    public void MenuCreatesAScriptFromTheTemplate()
    {
        var project = new TestProject();

        project.Host("menu", "Assets/Create/HeliScript");

        var text = File.ReadAllText(project.File("Assets/NewComponent.hs"));
        Assert.StartsWith("component NewComponent\n{\n    public NewComponent()", text);
    }

    [Fact]
    public void ImportStripsTheByteOrderMarkFromScriptsOnly()
    {
        var project = new TestProject();
        // The three files are a script that starts with the full mark, a script holding only the
        // mark's first byte and not at its start, and a non-script file that starts with the mark.
        project.Write("Assets/bom.hs", new byte[] { 0xEF, 0xBB, 0xBF, (byte)'x' });
        project.Write("Assets/plain.hs", new byte[] { (byte)'y', 0xEF });
        project.Write("Assets/bom.txt", new byte[] { 0xEF, 0xBB, 0xBF, (byte)'z' });

        project.Host("import", "Assets/bom.hs", "Assets/plain.hs", "Assets/bom.txt");

        // Only the script that starts with the whole three-byte mark is expected to lose it.
        Assert.Equal(new[] { (byte)'x' }, File.ReadAllBytes(project.File("Assets/bom.hs")));
        Assert.Equal(new[] { (byte)'y', (byte)0xEF }, File.ReadAllBytes(project.File("Assets/plain.hs")));
        // The .txt file keeps all four bytes, mark included.
        Assert.Equal(4, File.ReadAllBytes(project.File("Assets/bom.txt")).Length);
    }
}

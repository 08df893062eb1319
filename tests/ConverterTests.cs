/*
 * Tests hem2anim, which turns .hem animation files read against a model into .anim assets named
 * prefix_name_suffix under an AnimationClip folder. It also tests the humanoid bake command and
 * the AssetUtility naming helpers. The expected curves come from DecodeHEM reading the same files,
 * so the converter is checked against the decoder directly. Hem.Write builds the input files by
 * hand.
 */
using System.IO;
using System.Linq;
using ALVERIX.VketCloudSDK.FileManagement;
using UnityEditor;
using UnityEngine;
using Xunit;

public class ConverterTests
{
    /// <summary>
    /// One clip that moves "Child" on local Y from 0 at time 0 to height at 0.5 s, with one
    /// position track of two keys.
    /// </summary>
    private static Hem.Clip Raise(string name, float height) =>
        new Hem.Clip { Name = name, Positions = { ["Child"] = new[] { (0f, 0f, 0f, 0f), (0.5f, 0f, height, 0f) } } };

    [Fact]
    public void HemFilesBecomeNamedAnimClips()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        project.Write("Assets/a.hem", Hem.Write(Raise("Jump", 1), Raise("Sit", -1)));
        project.Write("Assets/b.hem", Hem.Write(Raise("Wave", 2), Raise("Bow", 3)));
        project.Write("Assets/c.hem", Hem.Write(Raise("Only", 4)));

        var output = project.Host("hem2anim", "Assets/model.heo", "Assets/Out/New", "pre", "suf", "Assets/a.hem", "Assets/b.hem", "Assets/c.hem");

        // The multi-clip files give one .anim per clip, named after the clip. The single-clip
        // c.hem gives one file named after the file, "c". The listing is in name order.
        var files = new[] { "Bow", "Jump", "Sit", "Wave", "c" }.Select(n => $"Assets/Out/New/AnimationClip/pre_{n}_suf.anim").ToArray();
        Assert.Equal(string.Join("\n", files) + "\n", output);
        var decoded = new[] { "a", "b", "c" }.SelectMany(f => DecodeHEM.GetAnimationClips($"Assets/{f}.hem")).ToArray();
        var binding = EditorCurveBinding.FloatCurve("Child", typeof(Transform), "m_LocalPosition.y");
        // The decoded clips in order are Jump, Sit (a), Wave, Bow (b) and Only (c), so indices 3,
        // 0, 1, 2, 4 line them up with Bow, Jump, Sit, Wave, c.
        foreach (var (file, clip) in files.Zip(new[] { decoded[3], decoded[0], decoded[1], decoded[2], decoded[4] }))
        {
            var keys = AnimationUtility.GetEditorCurve(AssetDatabase.LoadAssetAtPath<AnimationClip>(file), binding).keys;
            // Only key time and value are compared; tangents are not.
            Assert.Equal(AnimationUtility.GetEditorCurve(clip, binding).keys.Select(k => (k.time, k.value)), keys.Select(k => (k.time, k.value)));
        }
    }

    [Fact]
    public void AClipNamedAsAnExistingFileTakesTheNextNumber()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        project.Write("Assets/c.hem", Hem.Write(Raise("Only", 4)));
        project.Write("Assets/Out/AnimationClip/pre_c_suf.anim", new byte[] { 1 });

        var output = project.Host("hem2anim", "Assets/model.heo", "Assets/Out", "pre", "suf", "Assets/c.hem");

        // The output lists the existing name and then the numbered one, and the existing file
        // keeps its single byte untouched.
        Assert.Equal("Assets/Out/AnimationClip/pre_c_suf.anim\nAssets/Out/AnimationClip/pre_c_suf_001.anim\n", output);
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(project.File("Assets/Out/AnimationClip/pre_c_suf.anim")));
    }

    [Fact]
    public void HumanoidClipsBakeToATransformCurveSetPerBone()
    {
        var project = new TestProject();
        project.Write("Assets/human.vrm", Models.HumanoidVrm());
        var clip = new AnimationClip { frameRate = 10 };
        // Constant root curves on Animator give a humanoid clip that stands still for one second.
        foreach (var (property, value) in new[] { ("RootT.x", 0f), ("RootT.y", 1f), ("RootT.z", 0f), ("RootQ.x", 0f), ("RootQ.y", 0f), ("RootQ.z", 0f), ("RootQ.w", 1f) })
            AnimationUtility.SetEditorCurve(clip, EditorCurveBinding.FloatCurve("", typeof(Animator), property), new AnimationCurve(new Keyframe(0, value), new Keyframe(1, value)));
        AssetDatabase.CreateAsset(clip, "Assets/idle.anim");
        // Counts scene roots named "human", so the test can show that the baked model is left in
        // the scene.
        int Humans() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Count(g => g.name == "human");
        var humans = Humans();

        var output = project.Host("bake", "Assets/human.vrm", "Assets/idle.anim");

        var lines = output.Split('\n');
        Assert.Equal("idle: 1 s, legacy True", lines[0]);
        var curves = lines.Skip(1).Where(l => l.StartsWith("  ")).ToArray();
        // At frame rate 10 over 1 s, the keys fall at 0, 0.1 … 1.0, which makes 11 keys per curve.
        Assert.All(curves, c => Assert.EndsWith(": 11 keys", c));
        // The thumb is found through the finger's human name ("Left Thumb Proximal").
        Assert.Equal(new[] { ("Hips", 7), ("Hips/Spine", 4), ("Hips/Spine/Head", 4), ("Hips/Thumb", 4) },
            curves.GroupBy(c => c.Trim().Split(' ')[0]).Select(g => (g.Key, g.Count())));
        Assert.Contains("temporary controller removed", output);
        // The model given is the user's own scene object, not a prefab: it stays in the scene.
        Assert.Equal(humans + 1, Humans());
    }

    [Fact]
    public void SavedNamesTakeAffixesAndTheNextFreeNumber()
    {
        var project = new TestProject();
        project.Write("Assets/walk_001.anim", new byte[0]);
        project.Write("Assets/walk_004.anim", new byte[0]);
        project.Write("Assets/walk_x.anim", new byte[0]);

        // walk_001 and walk_004 exist, so the next number is 005, one past the highest. walk_x has
        // no number and is ignored, and "run" has no files, so it starts at 001.
        Assert.Equal("walk_005", AssetUtility.AddIncrementNum(project.File("Assets"), "walk", "anim"));
        Assert.Equal("run_001", AssetUtility.AddIncrementNum(project.File("Assets"), "run", "anim"));
        // An empty name becomes "FileName" before the affixes are added, and with no affixes a
        // name comes back unchanged.
        Assert.Equal("pre_FileName_suf", AssetUtility.AddPrefixSuffix("", "pre", "suf"));
        Assert.Equal("Walk", AssetUtility.AddPrefixSuffix("Walk"));
    }
}

/*
 * Tests for exporting and decoding HEM animation files. Each test builds a clip, a model or a
 * file, runs one exporter, decoder or helper, and then checks the written files or the decoded
 * curves. Round-trip tests export through the host command and read the result back. One test
 * reads the raw bytes of a written file through a non-public DecodeHEM method. Most tests start
 * with a new TestProject and pass file paths relative to Assets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVERIX.VketCloudSDK.FileManagement;
using UnityEditor;
using UnityEngine;
using Xunit;

public class AnimationExportTests
{
    /// <summary>
    /// Three position keys on the empty (root) path and two rotation keys on Child. The first tuple
    /// element is the key time, followed by x, y, z for positions and x, y, z, w for rotations.
    /// </summary>
    private static byte[] Wave() => Hem.Write(new Hem.Clip
    {
        Name = "Wave",
        Positions = { [""] = new[] { (0f, 1f, 2f, 3f), (0.5f, 1f, 3f, 3f), (1f, 1f, 2f, 3f) } },
        Rotations = { ["Child"] = new[] { (0f, 0f, 0f, 0.7071068f, 0.7071068f), (1f, 0f, 0f, 0f, 1f) } }
    });

    [Fact]
    public void ExportedHemReadsBackWithTheSameKeys()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        project.Write("Assets/wave.hem", Wave());

        // Runs the export-hem command with the model, the source file and the destination file;
        // its console output is kept for the next check.
        var output = project.Host("export-hem", "Assets/model.heo", "Assets/wave.hem", "Assets/copy.hem");

        Assert.Contains("animation clip: Assets/Wave.anim", output);
        // ReplotAllFrame writes into Assets/allframe (see the replot test), so this checks that
        // exporting leaves no such folder behind.
        Assert.False(Directory.Exists(project.File("Assets/allframe")));
        Assert.Contains("Assets/copy.hem: TextAsset\nHEM Information\nWave: 1\n", project.Host("import", "Assets/copy.hem"));
        var source = DecodeHEM.GetAnimationClips("Assets/wave.hem").Single();
        var exported = DecodeHEM.GetAnimationClips("Assets/copy.hem").Single();
        // 7 is the three m_LocalPosition components on the root path plus the four m_LocalRotation
        // components on Child.
        Assert.Equal(7, AnimationUtility.GetCurveBindings(source).Length);
        foreach (var binding in AnimationUtility.GetCurveBindings(source))
        {
            // Each source key only has to appear somewhere in the exported curve within 1e-4 in
            // time and value, so extra exported keys do not fail the test.
            var keys = AnimationUtility.GetEditorCurve(exported, binding).keys;
            foreach (var key in AnimationUtility.GetEditorCurve(source, binding).keys)
                Assert.Contains(keys, k => System.Math.Abs(k.time - key.time) < 1e-4 && System.Math.Abs(k.value - key.value) < 1e-4);
        }
    }

    [Fact]
    public void HumanBoneKeysAreStoredAgainstTheRestPoseThatDecodingAddsBack()
    {
        var project = new TestProject();
        project.Write("Assets/human.vrm", Models.HumanoidVrm());
        var top = TestProject.Load("Assets/human.vrm", out _);
        var spine = top.transform.Find("Hips/Spine");
        // A 30° rest rotation on Spine makes the stored key differ from the clip's key, so the
        // rest-pose handling shows up in the data.
        spine.localRotation = Quaternion.Euler(0, 0, 30);
        var (position, rotation) = (new Vector3(0.1f, 0.3f, 0), Quaternion.Euler(20, 0, 0));
        var clip = new AnimationClip { name = "Nod", legacy = true };
        for (var i = 0; i < 4; i++)
        {
            // position has three components, so on the last pass (i is 3) only rotation w is set.
            if (i < 3) clip.SetCurve("Hips/Spine", typeof(Transform), "m_LocalPosition." + "xyz"[i], new AnimationCurve(new Keyframe(0, position[i])));
            clip.SetCurve("Hips/Spine", typeof(Transform), "m_LocalRotation." + "xyzw"[i], new AnimationCurve(new Keyframe(0, rotation[i])));
        }
        top.AddComponent<Animation>().AddClip(clip, clip.name);

        // The nod.hem path plus a newline is passed to Answering together with the export call.
        TestProject.Answering(project.File("Assets/nod.hem") + "\n", () => ALVERIX.VketCloudSDK.FileManagement.HEMExporter.ExportPublic(top));

        using var reader = new BinaryReader(File.OpenRead(project.File("Assets/nod.hem")));
        // Skips a null-terminated string and two Int32 values so the reader sits where GetClipInfo
        // starts.
        reader.ReadNullTerminatedString();
        reader.ReadInt32();
        reader.ReadInt32();
        // GetClipInfo is static and non-public, so it is reached through reflection.
        var info = (HEMFieldInfo)typeof(DecodeHEM).GetMethod("GetClipInfo", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { reader });
        var bone = info.Bones.Single();
        // Spine keys go into one human-bone entry, leaving the generic position and rotation lists
        // empty.
        Assert.Equal((HumanBodyBones.Spine, 0, 0), (bone.BodyBones, info.PositionData.Count, info.RotationData.Count));
        // The stored position plus the rest localPosition, rotated by the rest rotation, gives the
        // clip's position back, so stored = R⁻¹·position − p.
        Assert.True(Vector3.Distance(position, spine.localRotation * (bone.Positions[0] + spine.localPosition)) < 1e-5);
        // Likewise the rest rotation times the stored rotation gives the clip's rotation back.
        Assert.True(spine.localRotation * bone.Rotations[0] == rotation);
    }

    [Fact]
    public void WithoutAnAnimationComponentNothingIsWritten()
    {
        var project = new TestProject();
        Selection.activeObject = new GameObject("Still");
        var warnings = new List<string>();
        // Collects only Warning messages; other log types are ignored.
        Application.LogCallback log = (text, _, type) => { if (type == LogType.Warning) warnings.Add(text); };
        Application.logMessageReceived += log;

        TestProject.Answering(project.File("Assets/still.hem") + "\n", () => { ALVERIX.VketCloudSDK.FileManagement.HEMExporter.Export(); return 0; });

        // Unsubscribing before the asserts removes the handler even if an assertion fails.
        Application.logMessageReceived -= log;
        Assert.Equal(new[] { "No Animation component found." }, warnings);
        Assert.False(File.Exists(project.File("Assets/still.hem")));
    }

    [Fact]
    public void DecodedClipsPlayOnTheModelAndDisposeRestoresIt()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        project.Write("Assets/wave.hem", Wave());
        var root = TestProject.Load("Assets/model.heo", out _).transform.Find("Root");
        var child = root.Find("Child");
        var pose = (child.localPosition, child.localRotation, root.localPosition);

        var decode = new DecodeHEM(root.gameObject);
        decode.CreateAnimator(root.gameObject, "Assets/wave.hem");
        (child.localPosition, child.localRotation, root.localPosition) = (Vector3.one, Quaternion.identity, Vector3.zero);
        // Reads the clips before Dispose runs.
        var clips = root.GetComponentInChildren<Animator>().runtimeAnimatorController.animationClips;
        decode.Dispose();

        Assert.Equal(new[] { "Wave" }, clips.Select(c => c.name));
        Assert.Equal(pose, (child.localPosition, child.localRotation, root.localPosition));
    }

    [Fact]
    public void DecodedBlendShapeKeysGoToTheSkinnedMeshWithThatShape()
    {
        var project = new TestProject();
        // The shape weight 0.5 at time 2 is expected back as 50 on the curve, a scale of 100.
        project.Write("Assets/smile.hem", Hem.Write(new Hem.Clip { Name = "Smile", Shapes = { ["Smile"] = new[] { (0f, 0f), (2f, 0.5f) } } }));
        var root = new GameObject("Root");
        var face = new GameObject("Face");
        face.transform.SetParent(root.transform);
        var mesh = new Mesh { vertices = new Vector3[1] };
        mesh.AddBlendShapeFrame("Smile", 100, new Vector3[1], null, null);
        face.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;

        // The Animator sits on Root, and the expected binding path is Face, the child whose
        // SkinnedMeshRenderer mesh has the Smile shape.
        var clip = DecodeHEM.GetAnimationClips("Assets/smile.hem", root.AddComponent<Animator>()).Single();

        var curve = AnimationUtility.GetEditorCurve(clip, EditorCurveBinding.FloatCurve("Face", typeof(SkinnedMeshRenderer), "blendShape.Smile"));
        // With curve?., a missing curve fails the assert instead of throwing.
        Assert.Equal(new[] { (0f, 0f), (2f, 50f) }, curve?.keys.Select(k => (k.time, k.value)));
    }

    [Fact]
    public void ReplotKeysEveryFrameUpToTheEnd()
    {
        var project = new TestProject();
        // At 10 fps, the range 0 to 1 holds 11 frames: 0, 0.1, …, 1.0.
        var clip = new AnimationClip { frameRate = 10 };
        // The key at 0.05 falls between frames; the one at 1 keeps its tangents.
        clip.SetCurve("", typeof(Transform), "m_LocalPosition.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.05f, 0.1f), new Keyframe(1, 2, 5, 5)));
        AssetDatabase.CreateAsset(clip, "Assets/slide.anim");

        var keys = AnimationUtility.GetEditorCurve(AnimationClipProcessor.ReplotAllFrame(clip), AnimationUtility.GetCurveBindings(clip)[0]).keys;

        // The off-frame key at 0.05 does not show up as its own key time; only the frame times
        // remain.
        Assert.Equal(Enumerable.Range(0, 11).Select(i => i / 10f), keys.Select(k => k.time));
        // The last key keeps value 2 and the in-tangent 5 it was given.
        Assert.Equal((2f, 5f), (keys.Last().value, keys.Last().inTangent));
        // The replotted clip is saved under Assets/allframe with the original file name.
        Assert.True(File.Exists(project.File("Assets/allframe/slide.anim")));
    }

    [Fact]
    public void ReplacingAClipKeepsItsPlace()
    {
        var animation = new GameObject("Dancer").AddComponent<Animation>();
        var clips = new[] { "A", "B", "C" }.Select(n => new AnimationClip { name = n }).ToArray();
        foreach (var clip in clips) animation.AddClip(clip, clip.name);
        var replacement = new AnimationClip { name = "B" };

        AnimationClipProcessor.ReplaceAnimationClip(animation, clips[1], replacement);

        // The replacement takes index 1, B's former slot, between A and C.
        Assert.Equal(new[] { clips[0], replacement, clips[2] }, AnimationUtility.GetAnimationClips(animation.gameObject));
    }

    [Fact]
    public void OnlyPathsUnderAssetsBecomeAssetPaths()
    {
        // The instance is created only for its side effects and is not kept.
        new TestProject();

        // An absolute path under the current directory's Assets folder becomes "Assets/Anim".
        Assert.Equal("Assets/Anim", HEMExportPathUtils.AbsoluteToRelativePath(Directory.GetCurrentDirectory() + "/Assets/Anim"));
        // The temp directory lies outside the project, so the result is null.
        Assert.Null(HEMExportPathUtils.AbsoluteToRelativePath(Path.GetTempPath()));
    }
}

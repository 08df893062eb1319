/*
 * Covers scene previews: the host's play and save-scene commands on a HEO model, and the preview
 * components driven directly. Send calls a script's message methods by reflection, which also
 * reaches private ones. Time.deltaTime is set by hand to fix each step. Mirror builds an object
 * with a 2 by 1 mesh and a HEOMirror, and the mirror tests count ScenePreviewTag components to see
 * how many preview cameras exist. The other tests cover the alpha fade, the UV scroller's timing,
 * and the rotation, billboard and text planes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ALVERIX.VketCloudSDK.Core;
using ALVERIX.VketCloudSDK.FileManagement;
using heliodor;
using UnityEditor;
using UnityEngine;
using Xunit;

public class ScenePreviewTests
{
    /// <summary>Calls a message method of a script as the engine does.</summary>
    private static void Send(MonoBehaviour script, string message) =>
        script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(script, null);

    /// <summary>A mirror on a 2 by 1 mesh.</summary>
    private static HEOMirror Mirror(string name)
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        // Three vertices spanning x from 0 to 2 and y from 0 to 1 give the 2 by 1 extent.
        go.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(2, 0, 0), new Vector3(2, 1, 0) } };
        return go.AddComponent<HEOMirror>();
    }

    [Fact]
    public void PlayTurnsScrollsFadesAndMirrorsTheModel()
    {
        var project = new TestProject();
        // alpha marks Child for fading, and a wait of 0.15 gives its material a scroller that
        // steps by 0.25 along u.
        Models.WriteHeo(project, "Assets/model.heo", alpha: true, scrollWait: 0.15f);

        // The output lists changes at setup, after ten frames and at OnDestroy, so each part is
        // cut out before it is checked.
        var output = project.Host("play", "Assets/model.heo", "10");

        var start = output.Substring(0, output.IndexOf("10 frames"));
        Assert.Contains("  + model/Root/Child/MirrorCamera: Camera, ScenePreviewTag\n", start);
        Assert.Contains("  model/Root/Child block _MainTex: none -> RenderTexture 512x512, _MainTex_ST (-1.00, 1.00, 1.00, 0.00)\n", start);
        // Only y changes, matching Root's rotate record of (0, 90, 0).
        Assert.Contains("  model/Root rotation: (0.00, 0.00, 0.00) -> (0.00, 18.00, 0.00)\n", output);
        Assert.Contains("  model/Root/Child material 0 _MainTex offset: (0.00, 0.00) -> (0.25, 0.00)\n", output);
        // Only alpha falls; the colour channels stay 1.
        Assert.Contains("  model/Root/Child material 0 _Color: RGBA(1.000, 1.000, 1.000, 1.000) -> RGBA(1.000, 1.000, 1.000, 0.872)\n", output);
        var end = output.Substring(output.IndexOf("OnDestroy:"));
        // At the end, the mirror camera is removed and the texture block is cleared back to none.
        Assert.Contains("  - model/Root/Child/MirrorCamera\n", end);
        Assert.Contains(" -> none\n", end);
    }

    [Fact]
    public void AlphaPreviewFadesItsCopyAndLeavesTheOtherMaterials()
    {
        new TestProject();
        var renderer = new GameObject("Fade", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        renderer.transform.position = new Vector3(0, 0, 2);
        // One material stays unsaved, and the other is saved as an asset; only the unsaved one is
        // expected to fade.
        var shared = new Material(Shader.Find("Standard")) { color = Color.white };
        AssetDatabase.CreateAsset(shared, "Assets/shared.mat");
        renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { color = Color.white }, shared };
        var preview = renderer.gameObject.AddComponent<AlphaAnimationPreview>();
        // The preview is given a camera at the origin, 2 units from the renderer.
        preview.SrcCamera = new GameObject("Eye", typeof(Camera)).GetComponent<Camera>();

        Send(preview, "Reset");
        Send(preview, "Update");

        // The unsaved material drops to 0.4 alpha, while the asset keeps 1.
        Assert.Equal((0.4f, 1f), (renderer.sharedMaterials[0].color.a, shared.color.a));
        Send(preview, "OnDestroy");
    }

    [Fact]
    public void MirrorWithoutARendererLogsTheMissingQuadError()
    {
        var errors = new List<string>();
        Application.LogCallback log = (text, _, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;

        // The HEOMirror sits on an object with no mesh filter or renderer.
        Send(new GameObject("NoQuad").AddComponent<HEOMirror>(), "Start");

        Application.logMessageReceived -= log;
        // Exactly one error is logged, and it is the translated missing-quad message.
        Assert.Equal(new[] { TranslationDatabase.GetTranslation("HEOMirror_Error_MissingQuad") }, errors);
    }

    [Fact]
    public void MirrorPreviewKeepsOneCameraPerRenderer()
    {
        var mirror = Mirror("Mirror");
        var preview = new ScenePreviewMirror();

        // The mirror is passed once as its object and once as the component, and a second
        // ScenePreviewMirror is tried too. None of these calls may add a second tagged camera.
        preview.CreatePreview(null, mirror.gameObject);
        preview.CreatePreview(null, mirror);
        new ScenePreviewMirror().CreatePreview(null, mirror.gameObject);

        Assert.Single(mirror.GetComponentsInChildren<ScenePreviewTag>());
    }

    [Fact]
    public void SavingTheSceneDrawsEveryMirror()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");

        var output = project.Host("save-scene", "Assets/model.heo");

        Assert.Contains("saved:\n  model/Root/Child block _MainTex: none -> RenderTexture 512x512", output);
        Assert.Contains("  + model/Root/Child/MirrorCamera: Camera, ScenePreviewTag\n", output);
    }

    [Fact]
    public void PreserverRebuildsOnlyTheMirrorsThatWereDrawing()
    {
        var (drawing, idle) = (Mirror("Drawing"), Mirror("Idle"));
        // Only the first mirror starts drawing before the preserver takes its snapshot.
        drawing.CreateScenePreviewIfNeeded();
        var preserver = new ScenePreviewPreserver();

        // Caching, destroying and rebuilding must happen in this order, because the rebuild works
        // from what was cached.
        preserver.PreserveScenePreview();
        preserver.DestroyScenePreview();
        Assert.Empty(drawing.GetComponentsInChildren<ScenePreviewTag>());
        preserver.CreateScenePreviewFromCache();

        Assert.Equal((true, 1, false, 0), (drawing.Drawing, drawing.GetComponentsInChildren<ScenePreviewTag>().Length, idle.Drawing, idle.GetComponentsInChildren<ScenePreviewTag>().Length));
    }

    [Fact]
    public void ScrollerStepsAfterEachWaitCarryingTheLeftoverTime()
    {
        var scroller = new GameObject("Scroll", typeof(MeshRenderer)).AddComponent<HEOUVScroller>();
        var renderer = scroller.GetComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard"));
        // Worked trace with steps of 0.375 and a wait of 0.5. 0.375 gives no step. 0.75 gives a
        // step to (0.25, 0), leaving 0.25. 0.625 gives a step to (0.25, 0.5), leaving 0.125. 0.5
        // gives a step that wraps to the first entry, reaching (0.5, 0.5).
        scroller.WaitTime = 0.5f;
        scroller.StepUVList = new List<Vector2> { new Vector2(0.25f, 0), new Vector2(0, 0.5f) };
        Time.deltaTime = 0.375f;

        Send(scroller, "Start");
        // The query is lazy, so the four Updates run only when Assert.Equal enumerates it.
        var offsets = Enumerable.Range(0, 4).Select(_ => { Send(scroller, "Update"); return renderer.sharedMaterial.GetTextureOffset("_MainTex"); });

        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0.25f, 0), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f) }, offsets);
    }

    [Fact]
    public void PreviewComponentsDrawOnTheirObject()
    {
        // Half a second at 90 degrees per second gives the 45 degrees checked below.
        Time.deltaTime = 0.5f;
        var rotation = new GameObject("Rotation").AddComponent<ScenePreviewRotation>();
        rotation.Draw(new Vector3(0, 90, 0));
        Assert.Equal(45f, rotation.transform.eulerAngles.y, 3);
        rotation.ResetRotation();
        Assert.Equal(Vector3.zero, rotation.transform.eulerAngles);

        var texture = new Texture2D(4, 4);
        var plane = new GameObject("Plane", typeof(MeshRenderer)).AddComponent<ScenePreviewPlane>();
        plane.Draw(new ScenePreviewPlane.Data(texture, true, true, 0.5f, false));
        var material = plane.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(("Hidden/VketCloudBillboard", (Texture)texture, 3000, 2f), (material.shader.name, material.GetTexture("_MainTex"), material.renderQueue, material.GetFloat("_CullMode")));

        var text = new GameObject("Text").AddComponent<ScenePreviewTextPlane>();
        text.Draw(new ScenePreviewTextPlane.Data("AB", new Color(1, 0, 0), 128, 0, 0, false, TextAnchor.MiddleCenter, new Vector2(1024, 512)));
        var mesh = text.GetComponent<MeshFilter>().sharedMesh;
        // The two-character text is expected to give eight vertices in the requested red.
        Assert.Equal((8, new Color(1, 0, 0), new Vector3(0.5f, 1, 1)), (mesh.vertexCount, mesh.colors[0], text.transform.localScale));
    }
}

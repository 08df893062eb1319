/*
 * Tests the HEO exporter by exporting models, reading the files back through TestProject.Load and
 * comparing the results. The round-trip theory checks transforms, colliders, textures and the
 * printed model summary for a .heo and a .glb source. The other tests cover the save dialog,
 * component settings and error reporting. Some read private reader fields through
 * TestProject.Field, so those fields' names are part of the test.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ALVERIX.VketCloudSDK.FileManagement;
using heliodor;
using HEOExporter.Common;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class ExportTests
{
    [Theory]
    [InlineData("Assets/model.heo", "Root", "Material_0: Brick(Standard)")]
    [InlineData("Assets/tri.glb", "Tri", "Material_0: Green(Unlit/Texture)")]
    public void ExportedModelReadsBackTheSame(string model, string root, string material)
    {
        var project = new TestProject();
        // The brick texture is also the normal map: a texture in two slots is exported once.
        Models.WriteHeo(project, "Assets/model.heo", normalMap: true);
        project.Write("Assets/tri.glb", Models.Glb());

        Assert.Contains("exported", project.Host("export-heo", model, "Assets/out/copy.heo"));

        var before = TestProject.Load(model, out var original).transform.Find(root);
        // The summary expected from the import command is built from the source model's
        // properties.
        var summary = "HEO Information:\n" + string.Concat(original.GetModelProperties().Select(p => $"{p.Key}: {p.Value}\n"));
        Assert.Contains(material, summary);
        Assert.Contains("Assets/out/copy.heo: TextAsset\n" + summary, project.Host("import", "Assets/out/copy.heo"));
        var after = TestProject.Load("Assets/out/copy.heo", out _).transform.Find(root);
        var pairs = before.GetComponentsInChildren<Transform>().Zip(after.GetComponentsInChildren<Transform>());
        // Transforms are paired in GetComponentsInChildren order and compared on name and local
        // position, rotation and scale.
        Assert.All(pairs, p => Assert.Equal((p.First.name, p.First.localPosition, p.First.localRotation, p.First.localScale), (p.Second.name, p.Second.localPosition, p.Second.localRotation, p.Second.localScale)));
        Assert.Equal(before.GetComponent<BoxCollider>()?.size, after.GetComponent<BoxCollider>()?.size);
        Color32[] Pixels(Transform t) => ((Texture2D)t.GetComponentInChildren<MeshFilter>().GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex")).GetPixels32();
        Assert.Equal(Pixels(before), Pixels(after));
        // Only one texture file may be written, even though the brick texture fills two slots.
        Assert.Single(Directory.GetFiles(project.File("Assets/out/tex")));
        Assert.False(Directory.Exists(project.File("Assets/out/tex_reflection_cube")));
    }

    [Fact]
    public void CancellingTheSaveDialogWritesNothing()
    {
        var project = new TestProject();
        Selection.activeObject = new GameObject("Box");

        // An empty answer cancels the save dialog. Export then returns null, and no file is
        // created anywhere under Assets.
        Assert.Null(TestProject.Answering("\n", global::ALVERIX.VketCloudSDK.FileManagement.HEOExporter.Export));
        Assert.Empty(Directory.GetFiles(project.File("Assets"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void ComponentSettingsReachTheFile()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        var root = TestProject.Load("Assets/model.heo", out _).transform.Find("Root").gameObject;
        var collider = root.AddComponent<HEOCollider>();
        (collider.colliderType, collider.mass, collider.usePhysics) = (HEOExporter.HEOComponent.EHEOColliderType.Sphere, 3f, true);
        var child = root.transform.Find("Child").gameObject;
        child.AddComponent<MeshCollider>().sharedMesh = child.GetComponent<MeshFilter>().sharedMesh;
        var shadow = child.AddComponent<HEOShadow>();
        (shadow.IsShadowCaster, shadow.IsShadowReceiver) = (true, true);
        child.AddComponent<HEOAlphaAnimation>().Enable = true;
        var scroller = child.AddComponent<HEOUVScroller>();
        (scroller.WaitTime, scroller.StepUVList) = (2f, new List<Vector2> { new Vector2(0.25f, 0) });
        child.AddComponent<HEOObjectType>();
        // These marker components are only added, and the assertions below don't look at them.
        foreach (var marker in new[] { typeof(HEOMirror), typeof(HEOLODLevel), typeof(HEOInfo), typeof(HEODraco), typeof(HEOMeshCollider) }) child.AddComponent(marker);
        Selection.activeObject = root;

        TestProject.Answering(project.File("Assets/out/model.heo") + "\n", global::ALVERIX.VketCloudSDK.FileManagement.HEOExporter.Export);

        var readBack = TestProject.Load("Assets/out/model.heo", out var preview).transform.Find("Root");
        // The collider settings are not rebuilt as components, so they are read from the reader's
        // private node list; node 0 is the root.
        var nodes = (IList)TestProject.Field(TestProject.Field(preview, "_nodeReader"), "_nodes");
        var rootCollider = TestProject.Field(nodes[0], "Collider");
        Assert.Equal((HEOExporter.HEOComponent.EHEOColliderType.Sphere, 3f, true), (TestProject.Field(rootCollider, "ColliderType"), TestProject.Field(rootCollider, "Mass"), TestProject.Field(rootCollider, "UsePhysic")));
        Assert.Equal(90, readBack.GetComponent<HEOAnimation>().RotatePerSec.y);
        var renderer = readBack.Find("Child").GetComponent<MeshRenderer>();
        Assert.Equal((ShadowCastingMode.On, true, ReflectionProbeUsage.BlendProbes), (renderer.shadowCastingMode, renderer.receiveShadows, renderer.reflectionProbeUsage));
        Assert.NotNull(renderer.GetComponent<AlphaAnimationPreview>());
        var readScroller = renderer.GetComponent<HEOUVScroller>();
        Assert.Equal((2f, new Vector2(0.25f, 0)), (readScroller.WaitTime, readScroller.StepUVList.Single()));
        // The mesh collider is exported with the Child mesh, which has 4 vertices.
        Assert.Equal(4, renderer.GetComponent<MeshCollider>().sharedMesh.vertexCount);
    }

    [Fact]
    public void TheSignInGateRemovesTheRotateAnimationAddedInTheEditor()
    {
        var go = new GameObject("Spinner");
        var animation = go.AddComponent<HEOAnimation>();

        // Reset is called through reflection, as the editor calls it when the component is added.
        // The component then removes itself.
        typeof(HEOAnimation).GetMethod("Reset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(animation, null);

        Assert.Null(go.GetComponent<HEOAnimation>());
    }

    [Fact]
    public void AFailedWriteIsReportedAndReturnsFalse()
    {
        var project = new TestProject();
        // "Assets/file" is a file, so no path under it can be written and the export must fail.
        project.Write("Assets/file", new byte[1]);
        List<HELStatus> errors = new List<HELStatus>(), warnings = new List<HELStatus>(), infos = new List<HELStatus>();

        var root = global::ALVERIX.VketCloudSDK.FileManagement.HEOExporter.FindNode(new GameObject("Box"));

        Assert.False(global::HEOExporter.CHEOExporter.Export(ref errors, ref warnings, ref infos, root, project.File("Assets/file/box.heo")));
        // The failure is reported once as FileWriteFailed, under the node's name, and no info is
        // added.
        Assert.Equal((HELResult.FileWriteFailed, "Box"), (errors.Single().result, errors.Single().name));
        Assert.Empty(infos);
    }

    [Fact]
    public void AMeshOfMoreThan65535VerticesReadsBack()
    {
        var project = new TestProject();
        var root = new GameObject("Big");
        // With 70000 vertices, indices above 65535 need UInt32; the triangle uses the last index,
        // 69999.
        var mesh = new Mesh { indexFormat = IndexFormat.UInt32 };
        mesh.SetVertices(Enumerable.Range(0, 70000).Select(i => new Vector3(i, 0, 0)).ToList());
        mesh.SetIndices(new[] { 0, 1, 69999 }, MeshTopology.Triangles, 0);
        root.AddComponent<MeshFilter>().sharedMesh = mesh;
        root.AddComponent<MeshRenderer>();
        List<HELStatus> errors = new List<HELStatus>(), warnings = new List<HELStatus>(), infos = new List<HELStatus>();

        Assert.True(global::HEOExporter.CHEOExporter.Export(ref errors, ref warnings, ref infos, global::ALVERIX.VketCloudSDK.FileManagement.HEOExporter.FindNode(root), project.File("Assets/big.heo")));

        var readBack = TestProject.Load("Assets/big.heo", out _).transform.Find("Big").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { 0, 1, 69999 }, readBack.triangles);
    }

    [Fact]
    public void AnEmptyMaterialSlotAndABoneOutsideTheTreeAreReported()
    {
        var project = new TestProject();
        var root = new GameObject("Body");
        var outside = new GameObject("Elsewhere");
        var renderer = root.AddComponent<SkinnedMeshRenderer>();
        var mesh = new Mesh();
        mesh.SetVertices(new List<Vector3> { Vector3.zero, Vector3.right, Vector3.up });
        mesh.SetIndices(new[] { 0, 1, 2 }, MeshTopology.Triangles, 0);
        mesh.boneWeights = new[] { new BoneWeight { weight0 = 1 }, new BoneWeight { boneIndex0 = 1, weight0 = 1 }, new BoneWeight { weight0 = 1 } };
        (renderer.sharedMesh, renderer.sharedMaterials, renderer.bones) = (mesh, new Material[] { null }, new[] { root.transform, outside.transform });
        List<HELStatus> errors = new List<HELStatus>(), warnings = new List<HELStatus>(), infos = new List<HELStatus>();

        Assert.True(global::HEOExporter.CHEOExporter.Export(ref errors, ref warnings, ref infos, global::ALVERIX.VketCloudSDK.FileManagement.HEOExporter.FindNode(root), project.File("Assets/body.heo")));

        // Warning params give the empty slot's index, "0", and the index in bones of the bone
        // outside the tree, "1".
        Assert.Equal(new[] { (HELResult.MaterialSlotEmpty, "Body", "0"), (HELResult.BoneNotExported, "Body", "1") }, warnings.Select(w => (w.result, w.name, w.param)));
        var readBack = TestProject.Load("Assets/body.heo", out var preview).transform.Find("Body");
        Assert.Empty(readBack.GetComponent<MeshRenderer>().sharedMaterials);
    }
}

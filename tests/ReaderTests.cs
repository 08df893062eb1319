using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALVERIX.VketCloudSDK.FileManagement;
using heliodor;
using UnityEngine;
using Xunit;

public class ReaderTests
{
    [Fact]
    public void HeoSummaryCountsMeshesAndMaterials()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");

        var output = project.Host("import", "Assets/model.heo");

        Assert.Contains("Assets/model.heo: TextAsset\nHEO Information:\nMeshCount: 1\nVertexCount: 4\nTriangleCount: 2\nMaterial_0: Brick(Standard)\n", output);
    }

    [Fact]
    public void ReadsAHeoFileIntoATree()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo");
        var parent = new GameObject("Parent");

        Assert.True(new HEOPreview(true).ReadHEOFile(parent, "Assets/model.heo"));

        var root = parent.transform.Find("Root");
        Assert.Equal(new Vector3(1, 2, 3), root.localPosition);
        var box = root.GetComponent<BoxCollider>();
        Assert.Equal((new Vector3(0, 0.5f, 0), new Vector3(1, 2, 3)), (box.center, box.size));
        Assert.Equal(new Vector3(0, 90, 0), root.GetComponent<HEOAnimation>().RotatePerSec);
        var child = root.Find("Child");
        Assert.Equal(new Vector3(2, 2, 2), child.localScale);
        Assert.Equal(4, child.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        var material = child.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(("Brick", "Standard", 0.6f), (material.name, material.shader.name, material.GetFloat("_Glossiness")));
        var texture = (Texture2D)material.GetTexture("_MainTex");
        Assert.Equal((2, 2, (byte)200), (texture.width, texture.height, texture.GetPixels32()[0].r));
    }

    [Fact]
    public void EachMaterialGetsItsOwnShaderAndNames()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/uts.heo", shader: 2);
        Models.WriteHeo(project, "Assets/fur.heo", shader: 6);
        Models.WriteHeo(project, "Assets/glass.heo", shader: 5, blend: 2, cull: true);
        Models.WriteHeo(project, "Assets/model.heo", normalMap: true);
        Material Read(string path) => TestProject.Load(path, out _).transform.Find("Root/Child").GetComponent<MeshRenderer>().sharedMaterial;

        var (_, _, glass, brick) = (Read("Assets/uts.heo"), Read("Assets/fur.heo"), Read("Assets/glass.heo"), Read("Assets/model.heo"));

        Assert.Equal(("ALVERIX/VketChanDoubleSidedTransparent", Color.white), (glass.shader.name, brick.GetColor("_Color")));
        Assert.Equal((brick.GetTexture("_MainTex"), true), (brick.GetTexture("_BumpMap"), brick.IsKeywordEnabled("_NORMALMAP")));
    }

    [Theory]
    [InlineData("tri.glb"), InlineData("tri.hltf"), InlineData("tri.hrm")]
    public void ReadsGltfAndItsEncryptedForms(string file)
    {
        var project = new TestProject();
        project.Write("Assets/tri.glb", Models.Glb());
        project.Write("Assets/tri.hltf", Models.Hltf("HLTF"));
        project.Write("Assets/tri.hrm", Models.Hltf("HRM."));
        var parent = new GameObject("Parent");
        var preview = new HEOPreview();

        Assert.True(preview.ReadHEOFile(parent, "Assets/" + file));

        var node = parent.transform.Find("Tri");
        Assert.Equal(new Vector3(0, 1, 0), node.localPosition);
        Assert.Equal(3, node.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        var texture = (Texture2D)node.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex");
        Assert.Equal(200, texture.GetPixels32()[0].g);
        Assert.Equal("Green(Unlit/Texture)", preview.GetModelProperties()["Material_0"]);
    }

    [Fact]
    public void AGltfMaterialNeedsNoMetallicRoughnessBlock()
    {
        var project = new TestProject();
        project.Write("Assets/plain.glb", Models.Glb(material: "{\"name\":\"Plain\"}"));

        TestProject.Load("Assets/plain.glb", out var preview);

        Assert.Equal("Plain(Unlit/Texture)", preview.GetModelProperties()["Material_0"]);
    }

    [Theory]
    [InlineData("HEO\0", 36, "HEO_360")]
    [InlineData("ABCD", 39, "ABCD00")]
    public void RejectsAnUnknownHeaderOrVersionWithAnError(string magic, int version, string shown)
    {
        var project = new TestProject();
        project.Write("Assets/bad.heo", Encoding.ASCII.GetBytes(magic).Concat(System.BitConverter.GetBytes(version)).Concat(new byte[8]).ToArray());
        var errors = new List<string>();
        Application.LogCallback log = (text, _, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            Assert.Contains("Assets/bad.heo: TextAsset\n\n(icon", project.Host("import", "Assets/bad.heo"));
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        Assert.Contains($"This model type is not supported: {shown}", errors);
    }

    [Fact]
    public void TheBoneTableIsOptional()
    {
        var project = new TestProject();
        Models.WriteHeo(project, "Assets/model.heo", boneTable: false);

        Assert.True(new HEOPreview().ReadHEOFile(new GameObject(), "Assets/model.heo"));
    }
}

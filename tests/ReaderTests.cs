/*
 * Reads hand-built model files through HEOPreview and the host's import command, and checks the
 * resulting scene tree, components, meshes, materials and summary. HEO files come from
 * Models.WriteHeo and its switches, glTF binaries from Models.Glb, and their encrypted HLTF and
 * HRM forms from Models.Hltf. Several tests go through TestProject.Load, which reads the model
 * under a new parent named after the file, so nodes are found by paths such as Root/Child. Unknown
 * headers are expected to log an error and leave the import summary empty.
 */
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
        // The default file has one quad: four vertices and six indices, which make two triangles.
        // It also has one material, Brick, with shader id 0 (Standard).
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

        // True is the same argument TestProject.Load passes; the box collider checked below is
        // expected when reading with it.
        Assert.True(new HEOPreview(true).ReadHEOFile(parent, "Assets/model.heo"));

        var root = parent.transform.Find("Root");
        Assert.Equal(new Vector3(1, 2, 3), root.localPosition);
        var box = root.GetComponent<BoxCollider>();
        // The centre and size are the (0, 0.5, 0) and (1, 2, 3) that WriteHeo writes into Root's
        // collider record.
        Assert.Equal((new Vector3(0, 0.5f, 0), new Vector3(1, 2, 3)), (box.center, box.size));
        Assert.Equal(new Vector3(0, 90, 0), root.GetComponent<HEOAnimation>().RotatePerSec);
        var child = root.Find("Child");
        Assert.Equal(new Vector3(2, 2, 2), child.localScale);
        Assert.Equal(4, child.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        var material = child.GetComponent<MeshRenderer>().sharedMaterial;
        // Glossiness 0.6 is the second of the two floats that WriteHeo writes only for shader 0.
        Assert.Equal(("Brick", "Standard", 0.6f), (material.name, material.shader.name, material.GetFloat("_Glossiness")));
        var texture = (Texture2D)material.GetTexture("_MainTex");
        // 200 is the red of the 2 by 2 brick.png that WriteHeo puts under tex/ beside the model.
        Assert.Equal((2, 2, (byte)200), (texture.width, texture.height, texture.GetPixels32()[0].r));
    }

    [Fact]
    public void AMissingTextureASkippedMaterialAndTheUVsOfAColliderMeshKeepWhatFollowsInPlace()
    {
        var project = new TestProject();
        // Each switch inserts bytes ahead of later data: an extra texture entry, a collider mesh
        // with UVs on Child, and a material ahead of Brick. The checks below show the reader still
        // lands on the right fields after them.
        Models.WriteHeo(project, "Assets/model.heo", missingTexture: true, colliderUVs: true, emptyMaterial: true);

        var child = TestProject.Load("Assets/model.heo", out var preview).transform.Find("Root/Child");

        // The collider mesh is the one triangle written with its UVs.
        Assert.Equal(new[] { 0, 1, 2 }, child.GetComponent<MeshCollider>().sharedMesh.triangles);
        Assert.Equal(4, child.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // Brick's texture index becomes 1 when the missing texture is listed first, so this still
        // finds brick.png.
        Assert.Equal(200, ((Texture2D)child.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex")).GetPixels32()[0].r);
        // The material written ahead of Brick takes no slot in the summary, so Brick stays
        // Material_0.
        Assert.Equal("Brick(Standard)", preview.GetModelProperties()["Material_0"]);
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

        // The UTS and Fur files are only read. This shows that their extra float blocks, 17 and 2
        // values long, parse; their materials are not checked.
        var (_, _, glass, brick) = (Read("Assets/uts.heo"), Read("Assets/fur.heo"), Read("Assets/glass.heo"), Read("Assets/model.heo"));

        // Shader 5 with blend 2 and the cull flag is expected to give the double-sided transparent
        // shader.
        Assert.Equal(("ALVERIX/VketChanDoubleSidedTransparent", Color.white), (glass.shader.name, brick.GetColor("_Color")));
        // normalMap writes 0 as the normal-map index, the same texture as the main one. So
        // _BumpMap must equal _MainTex, and the normal-map keyword must be on.
        Assert.Equal((brick.GetTexture("_MainTex"), true), (brick.GetTexture("_BumpMap"), brick.IsKeywordEnabled("_NORMALMAP")));
    }

    [Theory]
    [InlineData("tri.glb"), InlineData("tri.hltf"), InlineData("tri.hrm"), InlineData("bare.glb"), InlineData("named.hltf"), InlineData("vrm.glb")]
    public void ReadsGltfAndItsEncryptedForms(string file)
    {
        var project = new TestProject();
        // The HLTF and HRM forms differ only in the four-character title that Hltf writes before
        // its header.
        project.Write("Assets/tri.glb", Models.Glb());
        project.Write("Assets/tri.hltf", Models.Hltf("HLTF"));
        project.Write("Assets/tri.hrm", Models.Hltf("HRM."));
        // Without the optional zero byte offsets; with a name outside ASCII in the encrypted JSON; with material values in a blend shape.
        project.Write("Assets/bare.glb", Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(Models.Glb()).Replace("\"byteOffset\":0,", new string(' ', 15))));
        project.Write("Assets/named.hltf", Models.Hltf("HLTF", Models.Glb(extra: ",\"extras\":{\"author\":\"Zoë\"}")));
        project.Write("Assets/vrm.glb", Models.Glb(extra: ",\"extensions\":{\"VRM\":{\"blendShapeMaster\":{\"blendShapeGroups\":[{\"name\":\"Blush\"," +
            "\"materialValues\":[{\"materialName\":\"Green\",\"propertyName\":\"_Color\",\"targetValue\":[1,0.5,0.5,1]}]}]}}}"));
        var parent = new GameObject("Parent");
        var preview = new HEOPreview();

        // Every form must yield the same node, mesh, texture and material summary.
        Assert.True(preview.ReadHEOFile(parent, "Assets/" + file));

        var node = parent.transform.Find("Tri");
        Assert.Equal(new Vector3(0, 1, 0), node.localPosition);
        Assert.Equal(3, node.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        var texture = (Texture2D)node.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_MainTex");
        // 200 is the green of the 2 by 2 image that Glb embeds.
        Assert.Equal(200, texture.GetPixels32()[0].g);
        Assert.Equal("Green(Unlit/Texture)", preview.GetModelProperties()["Material_0"]);
    }

    [Fact]
    public void ReadsVertexColoursOfThreeBytesFromAStridedView()
    {
        var project = new TestProject();
        // Three RGB byte triples, each padded to four bytes by the stride of 4. Component type
        // 5121 is glTF's unsigned byte, so 255 reads as 1. This becomes accessor 4, the first
        // extra one, backed by view 5 after the image.
        var colours = (new byte[] { 255, 0, 0, 0, 0, 255, 0, 0, 0, 0, 255, 0 }, 5121, "VEC3", 4);
        project.Write("Assets/tri.glb", Models.Glb(meshes: "[{\"primitives\":[{\"attributes\":{\"POSITION\":0,\"NORMAL\":1,\"COLOR_0\":4},\"indices\":3}]}]", more: colours));

        var mesh = TestProject.Load("Assets/tri.glb", out _).transform.Find("Tri").GetComponent<MeshFilter>().sharedMesh;

        // The file gives no alpha, and each colour is expected to carry alpha 1.
        Assert.Equal(new[] { new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1) }, mesh.colors);
    }

    [Fact]
    public void EachSkinnedMeshTakesTheSkinItsNodeNames()
    {
        var project = new TestProject();
        // All joint indices are zero, and each vertex has weight 1 on its first joint. So every
        // vertex follows the single joint of whichever skin its node names.
        var joints = (new byte[12], 5121, "VEC4", 0);
        var weights = (new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 }.SelectMany(System.BitConverter.GetBytes).ToArray(), 5126, "VEC4", 0);
        // Node A names skin 1 and node B names skin 0, the reverse of the node order. Skin 0's
        // only joint is BoneB (node 3), and skin 1's is BoneA (node 2).
        project.Write("Assets/two.glb", Models.Glb(
            "[{\"name\":\"A\",\"mesh\":0,\"skin\":1},{\"name\":\"B\",\"mesh\":0,\"skin\":0},{\"name\":\"BoneA\"},{\"name\":\"BoneB\"}]",
            ",\"skins\":[{\"joints\":[3]},{\"joints\":[2]}]",
            meshes: "[{\"primitives\":[{\"attributes\":{\"POSITION\":0,\"NORMAL\":1,\"JOINTS_0\":4,\"WEIGHTS_0\":5},\"indices\":3}]}]", more: new[] { joints, weights }));

        var top = TestProject.Load("Assets/two.glb", out _).transform;

        Assert.Equal("BoneA", top.Find("A").GetComponent<SkinnedMeshRenderer>().bones.Single().name);
        Assert.Equal("BoneB", top.Find("B").GetComponent<SkinnedMeshRenderer>().bones.Single().name);
    }

    [Fact]
    public void MorphTargetsOfPrimitivesWithTheirOwnVerticesMakeOneBlendShape()
    {
        var project = new TestProject();
        byte[] Floats(params float[] v) => v.SelectMany(System.BitConverter.GetBytes).ToArray();
        string Primitive(int position, int target) =>
            $"{{\"attributes\":{{\"POSITION\":{position},\"NORMAL\":1}},\"indices\":3,\"targets\":[{{\"POSITION\":{target}}}],\"extras\":{{\"targetNames\":[\"Smile\"]}}}}";
        // The first primitive uses positions 0 with target accessor 5, whose y values are all 1.
        // The second uses accessor 4 with target 6, whose y values are all 2.
        project.Write("Assets/tri.glb", Models.Glb(meshes: $"[{{\"primitives\":[{Primitive(0, 5)},{Primitive(4, 6)}]}}]",
            more: new[] { (Floats(0, 0, 0, 2, 0, 0, 0, 2, 0), 5126, "VEC3", 0), (Floats(0, 1, 0, 0, 1, 0, 0, 1, 0), 5126, "VEC3", 0), (Floats(0, 2, 0, 0, 2, 0, 0, 2, 0), 5126, "VEC3", 0) }));

        var mesh = TestProject.Load("Assets/tri.glb", out _).transform.Find("Tri").GetComponent<MeshFilter>().sharedMesh;

        var (vertices, normals) = (new Vector3[6], new Vector3[6]);
        // The two primitives of three vertices each are joined, so the frame has six deltas.
        mesh.GetBlendShapeFrameVertices(mesh.GetBlendShapeIndex("Smile"), 0, vertices, normals, new Vector3[6]);
        Assert.Equal(1, mesh.blendShapeCount);
        // The first three deltas come from the first primitive's target, and the last three from
        // the second's.
        Assert.Equal(new[] { 1f, 1, 1, 2, 2, 2 }, vertices.Select(v => v.y));
        // The targets give only positions, so every normal delta is expected to be zero.
        Assert.All(normals, n => Assert.Equal(Vector3.zero, n));
    }

    [Fact]
    public void ARotatedGltfNodeIsMirroredAsItsVerticesAre()
    {
        var project = new TestProject();
        // The rotation is a quarter turn about y, with the translation (0, 1, 0).
        project.Write("Assets/tri.glb", Models.Glb("[{\"name\":\"Tri\",\"mesh\":0,\"translation\":[0,1,0],\"rotation\":[0,0.7071068,0,0.7071068]}]"));

        var node = TestProject.Load("Assets/tri.glb", out _).transform.Find("Tri");

        // The vertex (1, 0, 0) turned a quarter about y lies at (0, 1, -1) in the file, at (0, 1, 1) once z is mirrored.
        var vertex = node.localPosition + node.localRotation * node.GetComponent<MeshFilter>().sharedMesh.vertices[1];
        Assert.True(vertex == new Vector3(0, 1, 1), vertex.ToString());
    }

    [Fact]
    public void AGltfMaterialNeedsNoMetallicRoughnessBlock()
    {
        var project = new TestProject();
        // The material has a name and nothing else.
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
        // The file has a four-byte magic, a version int and eight zero bytes. One case has a known
        // magic with another version; the other has an unknown magic. shown is the name each is
        // expected to print.
        project.Write("Assets/bad.heo", Encoding.ASCII.GetBytes(magic).Concat(System.BitConverter.GetBytes(version)).Concat(new byte[8]).ToArray());
        var errors = new List<string>();
        // Errors are collected through the log callback. It is removed in finally, so that later
        // tests don't receive it.
        Application.LogCallback log = (text, _, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            // Nothing is expected between the type line and the icon, since no summary is written.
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
        // Without the bone table, the file ends right after the material's float block.
        Models.WriteHeo(project, "Assets/model.heo", boneTable: false);

        Assert.True(new HEOPreview().ReadHEOFile(new GameObject(), "Assets/model.heo"));
    }
}

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

/// <summary>Small model files written by hand: a HEO_390 file and a glTF binary with its HLTF/HRM forms.</summary>
public static class Models
{
    private class Writer : BinaryWriter
    {
        public Writer() : base(new MemoryStream()) { }
        public Writer I(params int[] v) { foreach (var x in v) Write(x); return this; }
        public Writer F(params float[] v) { foreach (var x in v) Write(x); return this; }
        public Writer S(string s) { Write(Encoding.UTF8.GetBytes(s)); Write((byte)0); return this; }
        public Writer B(params byte[] v) { Write(v); return this; }
        public byte[] Bytes => ((MemoryStream)BaseStream).ToArray();
    }

    /// <summary>A PNG of one colour, w by h.</summary>
    public static byte[] Png(int w, int h, byte r, byte g, byte b, byte a = 255)
    {
        var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            for (var y = 0; y < h; y++) { z.WriteByte(0); for (var x = 0; x < w; x++) z.Write(new[] { r, g, b, a }); }
        byte[] Chunk(string type, byte[] data)
        {
            var t = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            return BigEndian(data.Length).Concat(t).Concat(BigEndian((int)Crc(t))).ToArray();
        }
        var ihdr = BigEndian(w).Concat(BigEndian(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray();
        return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }
            .Concat(Chunk("IHDR", ihdr)).Concat(Chunk("IDAT", raw.ToArray())).Concat(Chunk("IEND", new byte[0])).ToArray();
    }

    private static byte[] BigEndian(int v) => BitConverter.GetBytes(v).Reverse().ToArray();

    private static uint Crc(byte[] data)
    {
        var c = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }

    /// <summary>
    /// Root (box collider, rotate animation) with a child "Child" holding a textured quad; the
    /// texture tex/brick.png is written beside it. version is the number after the magic; alpha
    /// flags Child for alpha animation; a scrollWait over 0 gives the material a UV scroller that
    /// steps by (0.25, 0) after each wait. shader, blend and cull are the material's ids and flag
    /// (0 Standard, 2 UTS, 5 Unlit, 6 Fur; the values of any but Standard are zero); normalMap
    /// makes brick.png its normal map too. missingTexture lists a texture file that is not there
    /// before brick.png; colliderUVs gives Child a mesh collider of one triangle with UVs;
    /// emptyMaterial puts a material of the skipped type Empty0 before Brick.
    /// </summary>
    public static void WriteHeo(TestProject project, string path, int version = 39, bool boneTable = true, bool alpha = false, float scrollWait = 0,
        int shader = 0, int blend = 0, bool cull = false, bool normalMap = false, bool missingTexture = false, bool colliderUVs = false,
        bool emptyMaterial = false)
    {
        var w = new Writer();
        w.B((byte)'H', (byte)'E', (byte)'O', 0).I(version, 0);
        w.I(missingTexture ? 2 : 1);
        if (missingTexture) w.S("gone.png").I(0, 0);
        w.S("brick.png").I(1, 0);                      // textures
        w.I(0);                                        // probes
        w.I(0).I(0, 0);                                // lightmaps
        w.I(0).I(390).I(0, 0, 0, 0).I(0, 0, 0, 0);
        w.I(2);
        w.S("Root").F(1, 2, 3).F(0, 0, 0, 1).F(1, 1, 1).I(-1, -1);
        w.I(1).I(1, 3, 1, 0, 1).F(2.5f, 0.5f).I(0).F(0.75f, 1).I(0).F(0, 0.5f, 0).F(1, 2, 3);
        w.I(1).F(0, 90, 0).I(0).I(-1, -1).F(1, 1, 0, 0).I(1).I(1, 1, 0, 0);
        w.S("Child").F(0, 1, 0).F(0, 0, 0.7071068f, 0.7071068f).F(2, 2, 2).I(0, 0);
        if (colliderUVs)
        {
            w.I(3).I(0, 0).I(0).F(0, 0).I(0).F(0, 0, 0).F(1, 1, 0).I(0).I(3).B(0, 0, 1, 0, 0, 0);
            foreach (var (x, y) in new[] { (0, 0), (1, 0), (1, 1) }) w.F(x, y, 0).F(x, 1 - y);
            w.F(0, 0, 0).F(1, 1, 0).I(1).I(3).Write(new byte[] { 0, 0, 1, 0, 2, 0 });
        }
        else w.I(0);
        w.I(0).I(0).I(-1, -1).F(1, 1, 0, 0).I(0).I(0, 0, 0, alpha ? 1 : 0);
        w.I(1).I(4).B(1, 0, 1, 0, 0, 0);
        foreach (var (x, y) in new[] { (0, 0), (1, 0), (1, 1), (0, 1) }) w.F(x, y, 0).F(0, 0, -1).F(x, 1 - y);
        w.F(0, 0, 0).F(1, 1, 0).I(1).I(emptyMaterial ? 1 : 0).I(6);
        foreach (var i in new ushort[] { 0, 1, 2, 0, 2, 3 }) w.Write(i);
        w.I(0);
        w.I(emptyMaterial ? 2 : 1);
        if (emptyMaterial) w.S("Empty").I(4, 0).F(0).B(0, 0, 0).F(1, 1, 1, 1).F(0, 0, 0, 0).I(-1, -1, -1).F(1, 1).F(0, 0).F(1, 1).F(0, 0).I(0);
        w.S("Brick").I(shader, blend).F(0.5f).B((byte)(cull ? 1 : 0), 0, 0).F(1, 1, 1, 1).F(0, 0, 0, 0).I(missingTexture ? 1 : 0, normalMap ? 0 : -1, -1);
        if (shader == 0) w.I(-1);
        w.F(1, 1).F(0, 0).F(1, 1).F(0, 0);
        if (scrollWait > 0) w.I(1).F(scrollWait, 0).I(1).F(0.25f, 0); else w.I(0);
        w.F(shader == 0 ? new[] { 0.2f, 0.6f } : new float[shader == 2 ? 17 : shader == 6 ? 2 : 0]);
        if (boneTable) w.I(1).S("Root").I(0);
        project.Write(path, w.Bytes);
        project.Write(Path.Combine(Path.GetDirectoryName(path), "tex/brick.png"), Png(2, 2, 200, 50, 50));
    }

    private const string TriNode = "[{\"name\":\"Tri\",\"mesh\":0,\"translation\":[0,1,0],\"rotation\":[0,0,0,1]}]";

    /// <summary>
    /// A humanoid VRM: Hips, Spine, Head and a thumb bone under Hips, with the triangle on "Body".
    /// </summary>
    public static byte[] HumanoidVrm() => Glb(
        "[" + string.Join(",", new[] { ("Hips", "[0,1,0]", "[1,3]"), ("Spine", "[0,0.2,0]", "[2]"), ("Head", "[0,0.5,0]", "[]"), ("Thumb", "[0.3,0,0]", "[]") }
            .Select(n => $"{{\"name\":\"{n.Item1}\",\"translation\":{n.Item2},\"rotation\":[0,0,0,1],\"children\":{n.Item3}}}")) +
        ",{\"name\":\"Body\",\"mesh\":0,\"rotation\":[0,0,0,1]}]",
        ",\"skins\":[{\"joints\":[0,1,2,3]}],\"extensions\":{\"VRM\":{\"humanoid\":{\"armStretch\":0.05,\"feetSpacing\":0,\"legStretch\":0.05," +
        "\"lowerArmTwist\":0.5,\"lowerLegTwist\":0.5,\"upperArmTwist\":0.5,\"upperLegTwist\":0.5,\"hasTranslationDoF\":false,\"humanBones\":[" +
        "{\"bone\":\"hips\",\"node\":0},{\"bone\":\"spine\",\"node\":1},{\"bone\":\"head\",\"node\":2},{\"bone\":\"leftThumbProximal\",\"node\":3}]}}}");

    private const string GreenMaterial = "{\"name\":\"Green\",\"pbrMetallicRoughness\":{\"baseColorFactor\":[1,1,1,1],\"baseColorTexture\":{\"index\":0}}}";

    private const string TriMesh = "[{\"name\":\"TriMesh\",\"primitives\":[{\"attributes\":{\"POSITION\":0,\"NORMAL\":1,\"TEXCOORD_0\":2},\"indices\":3,\"material\":0}]}]";

    /// <summary>
    /// A glTF binary: node "Tri" with a three-vertex mesh and the material "Green" (or the given one) with a 2x2 texture.
    /// Each of more adds a view (with its byteStride when over 0) and a three-element accessor, from index 4 on.
    /// </summary>
    public static byte[] Glb(string nodes = TriNode, string extra = "", string material = GreenMaterial, string meshes = TriMesh, params (byte[] Data, int Type, string Shape, int Stride)[] more)
    {
        var views = new MemoryStream();
        var offsets = new System.Collections.Generic.List<(int Offset, int Length, int Stride)>();
        void View(byte[] d, int stride = 0) { offsets.Add(((int)views.Length, d.Length, stride)); views.Write(d); while (views.Length % 4 != 0) views.WriteByte(0); }
        byte[] Floats(params float[] v) => v.SelectMany(BitConverter.GetBytes).ToArray();
        View(Floats(0, 0, 0, 1, 0, 0, 0, 1, 0));
        View(Floats(0, 0, 1, 0, 0, 1, 0, 0, 1));
        View(Floats(0, 0, 1, 0, 0, 1));
        View(new ushort[] { 0, 1, 2 }.SelectMany(BitConverter.GetBytes).ToArray());
        View(Png(2, 2, 10, 200, 10));
        foreach (var m in more) View(m.Data, m.Stride);
        var json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}]," +
                   "\"nodes\":" + nodes + "," +
                   "\"meshes\":" + meshes + "," +
                   "\"materials\":[" + material + "]," +
                   "\"textures\":[{\"source\":0}],\"images\":[{\"bufferView\":4,\"mimeType\":\"image/png\",\"name\":\"green\"}]," +
                   "\"accessors\":[" + string.Join(",", new[] { (0, 5126, "VEC3"), (1, 5126, "VEC3"), (2, 5126, "VEC2"), (3, 5123, "SCALAR") }.Concat(more.Select((m, i) => (i + 5, m.Type, m.Shape)))
                       .Select(a => $"{{\"bufferView\":{a.Item1},\"byteOffset\":0,\"componentType\":{a.Item2},\"count\":3,\"type\":\"{a.Item3}\"}}")) + "]," +
                   "\"bufferViews\":[" + string.Join(",", offsets.Select(o => $"{{\"buffer\":0,\"byteOffset\":{o.Offset},\"byteLength\":{o.Length}" + (o.Stride > 0 ? $",\"byteStride\":{o.Stride}}}" : "}"))) + "]," +
                   $"\"buffers\":[{{\"byteLength\":{views.Length}}}]" + extra + "}";
        var js = Encoding.UTF8.GetBytes(json);
        js = js.Concat(Enumerable.Repeat((byte)' ', -js.Length & 3)).ToArray();
        var bin = views.ToArray();
        var w = new Writer();
        w.B(Encoding.ASCII.GetBytes("glTF")).I(2, 12 + 8 + js.Length + 8 + bin.Length);
        w.I(js.Length).B(Encoding.ASCII.GetBytes("JSON")).B(js).I(bin.Length).B(Encoding.ASCII.GetBytes("BIN\0")).B(bin);
        return w.Bytes;
    }

    /// <summary>The glTF binary (by default Glb()) in the encrypted layout under the given title, with the keys that HLTFLoader holds.</summary>
    public static byte[] Hltf(string title, byte[] glb = null)
    {
        glb ??= Glb();
        var jsonLength = BitConverter.ToInt32(glb, 12);
        byte[] key = Encoding.ASCII.GetBytes("<DECRYPTION_KEY>"), jsonKey = Encoding.ASCII.GetBytes("<JSON_KEY>");
        for (var i = 0; i < 4; i++) glb[i] ^= key[i];
        for (var i = 0; i < jsonLength; i++) glb[20 + i] ^= jsonKey[i % jsonKey.Length];
        var w = new Writer();
        w.B(Encoding.ASCII.GetBytes(title)).I(28, glb.Length, 3, 0, jsonLength, 48).B(glb);
        return w.Bytes;
    }
}

/*
 * Extension helpers that turn binary data into Unity types and back. BinaryReader extensions read
 * fixed sequences of floats, bytes and shorts into vectors, colours, bone weights and whole
 * meshes. The mesh readers consume a vertex block and then a sub-mesh index block in strict order,
 * and the overload that also returns material indices reads a blend-shape block after them. A
 * second group works on a VRMParserCore: it looks up accessors and buffer views in the JSON chunk
 * and copies the matching bytes out of a binary chunk, and the byte[] extensions then decode those
 * bytes into lists of vectors, UVs, colours and integers. Small converters map float arrays to
 * vectors and back, and BinaryWriter extensions write vectors and quaternions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class BinaryHelper
    {
        /// <summary>
        /// Eight-byte header that HeadExchange writes over the start of an image buffer.
        /// </summary>
        private static readonly byte[] PNG_HEAD = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Overwrites the first eight bytes of the array in place with PNG_HEAD and leaves the rest
        /// untouched. An array shorter than eight bytes throws IndexOutOfRangeException after its
        /// leading bytes have already been replaced.
        /// </summary>
        public static void HeadExchange(this byte[] bytes)
        {
            for (var i = 0; i < PNG_HEAD.Length; i++)
            {
                bytes[i] = PNG_HEAD[i];
            }
        }

        /// <summary>
        /// Reads two little-endian floats, x then y, advancing the stream eight bytes.
        /// </summary>
        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector2(x, y);
        }

        /// <summary>
        /// Reads four floats in x, y, z, w order, 16 bytes in all.
        /// </summary>
        public static Vector4 ReadVector4(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            float w = reader.ReadSingle();

            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Reads four single bytes in r, g, b, a order, so each channel stays in 0..255.
        /// </summary>
        public static Color32 ReadColor32(this BinaryReader reader)
        {
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();
            byte a = reader.ReadByte();
            return new Color32(r, g, b, a);
        }

        /// <summary>
        /// Float counterpart of ReadColor32: four floats in r, g, b, a order, used as they are with
        /// no scaling.
        /// </summary>
        public static Color ReadColor(this BinaryReader reader)
        {
            var r = reader.ReadSingle();
            var g = reader.ReadSingle();
            var b = reader.ReadSingle();
            var a = reader.ReadSingle();
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Reads four 16-bit bone indices followed by four float weights, 24 bytes in total, and
        /// widens the indices into BoneWeight's int fields. The order of the object initializer is
        /// the read order, so reordering its lines changes the layout it expects.
        /// </summary>
        public static BoneWeight ReadBoneWeight(this BinaryReader reader)
        {
            var boneWeight = new BoneWeight
            {
                boneIndex0 = reader.ReadInt16(),
                boneIndex1 = reader.ReadInt16(),
                boneIndex2 = reader.ReadInt16(),
                boneIndex3 = reader.ReadInt16(),
                weight0 = reader.ReadSingle(),
                weight1 = reader.ReadSingle(),
                weight2 = reader.ReadSingle(),
                weight3 = reader.ReadSingle()
            };
            return boneWeight;
        }

        /// <summary>
        /// Loads an image file into a new texture named after the file without its extension. The
        /// whole file is read into memory and its header is replaced by HeadExchange.
        /// Texture2D.LoadImage then decodes the buffer and resizes the 1x1 placeholder to the image
        /// size. A missing file throws from the FileStream constructor.
        /// </summary>
        public static Texture2D GetTexture(string filePath)
        {
            var texture = new Texture2D(1, 1)
            {
                name = Path.GetFileNameWithoutExtension(filePath)
            };
            //ファイルストリームを開く
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                //ファイルを読み込む
                var bin = new byte[fs.Length];
                fs.Read(bin, 0, bin.Length);
                // Runs before LoadImage so the decoder sees the replaced header at the start of
                // the buffer.
                HeadExchange(bin);
                texture.LoadImage(bin);
            }

            return texture;
        }

        /// <summary>
        /// Reads a mesh laid out as an int vertex count and six byte flags (1 means present) for
        /// normals, tangents, uv0, uv1, colours and bone weights. Then, per vertex, it reads the
        /// present attributes in that same order. Only positions and normals are assigned to the
        /// mesh; the other attributes are read to keep the stream position in step.
        /// </summary>
        public static Mesh ReadMesh(this BinaryReader reader)
        {
            var mesh = new Mesh();
            var vertexCount = reader.ReadInt32();
            // Any flag value other than 1, including 2 or 255, counts as absent.
            var normalsFlag = reader.ReadByte() == 1;
            var tangentFlag = reader.ReadByte() == 1;
            var uv0Flag = reader.ReadByte() == 1;
            var uv1Flag = reader.ReadByte() == 1;
            var colorFlag = reader.ReadByte() == 1;
            var boneWeightFlag = reader.ReadByte() == 1;

            var vertices = new List<Vector3>();
            var normalsList = new List<Vector3>();
            var tangents = new List<Vector4>();

            // Attributes are interleaved per vertex, so the order of these reads must match the
            // stored layout; skipping a read for a present flag would shift every later value.
            for (var v = 0; v < vertexCount; v++)
            {
                vertices.Add(reader.ReadVector3());

                if (normalsFlag)
                {
                    normalsList.Add(reader.ReadVector3());
                }

                if (tangentFlag)
                {
                    tangents.Add(reader.ReadVector3());
                }

                if (uv0Flag)
                {
                    reader.ReadVector2();
                }

                if (uv1Flag)
                {
                    reader.ReadVector2();
                }

                if (colorFlag)
                {
                    reader.ReadColor32();
                }

                if (boneWeightFlag)
                {
                    reader.ReadBoneWeight();
                }
            }

            // Two Vector3 values follow the vertex block; they are consumed so the sub-mesh count
            // is read from the right position.
            reader.ReadVector3();
            reader.ReadVector3();

            // Above 65535 vertices the mesh switches to 32-bit indices: for example, 70000
            // vertices gives UInt32 and 1000 gives UInt16.
            mesh.indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.SetVertices(vertices);

            if (normalsFlag)
            {
                mesh.SetNormals(normalsList);
            }
            else
            {
                // Without stored normals, Unity computes them from the mesh geometry.
                mesh.RecalculateNormals();
            }

            // Index width in the stream depends only on the vertex count: 16-bit values for up to
            // 65536 vertices and 32-bit otherwise. A mesh with 40000 vertices therefore stores
            // each index in two bytes.
            var useShortIndex = vertices.Count <= 65536;
            // Each sub-mesh block is an int index count followed by that many indices, assigned to
            // sub-mesh s as a triangle list.
            var subCount = reader.ReadInt32();
            mesh.subMeshCount = subCount;
            for (var s = 0; s < subCount; s++)
            {
                var triangleIndices = new List<int>();
                var triangleCount = reader.ReadInt32();
                for (var t = 0; t < triangleCount; t++)
                {
                    int value;
                    if (useShortIndex)
                    {
                        value = reader.ReadUInt16();
                    }
                    else
                    {
                        value = reader.ReadInt32();
                    }

                    triangleIndices.Add(value);
                }

                mesh.SetIndices(triangleIndices, MeshTopology.Triangles, s);
            }


            return mesh;
        }

        /// <summary>
        /// Reads four 32-bit ints and stores them as float components, so 3 becomes 3.0f; very
        /// large ints lose precision in that conversion.
        /// </summary>
        public static Vector4 ReadVector4Int(this BinaryReader reader)
        {
            int x = reader.ReadInt32();
            int y = reader.ReadInt32();
            int z = reader.ReadInt32();
            int w = reader.ReadInt32();

            return new Vector4(x,y, z, w);
        }


        /// <summary>
        /// Versioned mesh reader with the same header and vertex layout as ReadMesh, except that it
        /// keeps tangents, both UV sets and colours. It reads a material index before each
        /// sub-mesh's indices and finishes by consuming the blend-shape block. materialIndexs
        /// receives one entry per sub-mesh in sub-mesh order, so entry s belongs to sub-mesh s.
        /// </summary>
        public static Mesh ReadMesh(this BinaryReader reader, out List<int> materialIndexs, HEOObjectPreviewType version)
        {
            var mesh = new Mesh();
            materialIndexs = new List<int>();
            var vertexCount = reader.ReadInt32();
            var normalsFlag = reader.ReadByte() == 1;
            var tangentFlag = reader.ReadByte() == 1;
            var uv0Flag = reader.ReadByte() == 1;
            var uv1Flag = reader.ReadByte() == 1;
            var colorFlag = reader.ReadByte() == 1;
            var boneWeightFlag = reader.ReadByte() == 1;

            var vertices = new List<Vector3>();

            var normalsList = new List<Vector3>();
            var tangents = new List<Vector4>();

            var uvList = new List<Vector2>();
            var uv2List = new List<Vector2>();
            var colors = new List<Color>();
            var boneWeights = new List<BoneWeight>();

            for (var v = 0; v < vertexCount; v++)
            {
                vertices.Add(reader.ReadVector3());

                if (normalsFlag)
                {
                    normalsList.Add(reader.ReadVector3());
                }

                if (tangentFlag)
                {
                    tangents.Add(reader.ReadVector3());
                }

                if (uv0Flag)
                {
                    var vector2 = ReadVector2(reader);
                    
                    // V is flipped so that 0 maps to 1: for example, 0.2 becomes 0.8.
                    vector2.y = 1.0f - vector2.y;
                       
                    uvList.Add(vector2);
                }

                if (uv1Flag)
                {
                    var vector2 = ReadVector2(reader);
                    vector2.y = 1.0f - vector2.y;
                    uv2List.Add(vector2);
                    
                }

                if (colorFlag)
                {
                    // Color32 values are added to a List<Color> through Unity's implicit
                    // conversion, which scales 0..255 to 0..1, so 255 becomes 1.
                    colors.Add(reader.ReadColor32());
                }

                if (boneWeightFlag)
                {
                    // Bone weights are read only to advance the stream.
                    reader.ReadBoneWeight();
                }
            }

            reader.ReadVector3();
            reader.ReadVector3();

            mesh.indexFormat = vertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.SetVertices(vertices);
            // Each attribute list is empty when its flag is off, so each Set call receives either
            // one entry per vertex or none.
            mesh.SetNormals(normalsList);

            mesh.SetTangents(tangents.ToArray());
            mesh.SetUVs(0, uvList);
            mesh.SetUVs(1, uv2List);
            mesh.SetColors(colors);

            var useShortIndex = vertices.Count <= 65536;
            var subCount = reader.ReadInt32();
            mesh.subMeshCount = subCount;
            for (var s = 0; s < subCount; s++)
            {
                var triangleIndices = new List<int>();
                // In this layout each sub-mesh block starts with an int material index, then the
                // int index count and the indices.
                var index = reader.ReadInt32();
                materialIndexs.Add(index);
                var triangleCount = reader.ReadInt32();
                for (var t = 0; t < triangleCount; t++)
                {
                    int value;
                    if (useShortIndex)
                    {
                        value = reader.ReadUInt16();
                    }
                    else
                    {
                        value = reader.ReadInt32();
                    }

                    triangleIndices.Add(value);
                }

                mesh.SetIndices(triangleIndices, MeshTopology.Triangles, s);
            }
            
            
            // Must come after the sub-meshes, because the blend-shape block follows them in the
            // stream and ReadBlendShape relies on mesh.vertexCount having been set by SetVertices.
            ReadBlendShape(reader,mesh);


            return mesh;
        }

        /// <summary>
        /// Reads an int shape count, then per shape a null-terminated name and one Vector3 per mesh
        /// vertex. The name is logged and the per-vertex values are discarded, so nothing is added
        /// to the mesh. The mesh must already hold its vertices, because vertexCount decides how
        /// many values are skipped.
        /// </summary>
        private static void ReadBlendShape(BinaryReader reader, Mesh mesh)
        {
            var blendShapeCount = reader.ReadInt32();
            for (var b = 0; b < blendShapeCount; b++)
            {
                var name = StreamHelper.ReadNullTerminatedString(reader);
                
                Debug.Log(name);
            

                for (var i = 0; i < mesh.vertexCount; i++)
                {
                    reader.ReadVector3();
                }
            }
        }

        /// <summary>
        /// Resolves an accessor index to its bytes and discards the element type and component
        /// type.
        /// </summary>
        public static byte[] GetBytesByAccessors(this VRMParserCore core, int index)
        {
            var accessor = core.GetAccessor(index);
            return core.GetBytesByAccessors(accessor, out _, out _);
        }

        /// <summary>
        /// Same lookup as the overload above, but it also returns the accessor's type string and
        /// component type.
        /// </summary>
        public static byte[] GetBytesByAccessors(this VRMParserCore core, int index, out string type,
            out WebComponentType componentType)
        {
            var accessor = core.GetAccessor(index);
            return core.GetBytesByAccessors(accessor, out type, out componentType);
        }

        /// <summary>
        /// Takes the element at index from the JSON chunk's accessors array and deserializes it
        /// into Accessors by round-tripping through its JSON text. An index past the end of the
        /// array throws from the JArray indexer.
        /// </summary>
        public static Accessors GetAccessor(this VRMParserCore core, int index)
        {
            var json = core.GetJSONChunk();
            var accessors = json.GetProperty("accessors") as Newtonsoft.Json.Linq.JArray;
            var accessor = accessors[index];

            return JsonConvert.DeserializeObject<Accessors>(accessor.ToString());
        }

        /// <summary>
        /// Copies an accessor's elements out of the binary chunk into a tightly packed array.
        /// Element size is component count times component size: VEC3 with Float is 3 * 4 = 12
        /// bytes, so count 100 gives 1200 bytes. Element i is read at bufferView.byteOffset +
        /// accessor.byteOffset + i * byteStride. With no byteStride the stride equals the element
        /// size; with a stride of 16, the 4 bytes after each 12-byte element are left out.
        /// </summary>
        public static byte[] GetBytesByAccessors(this VRMParserCore core, Accessors accessor, out string type,
            out WebComponentType compType)
        {
            var json = core.GetJSONChunk();

            var bufferViewIndex = accessor.bufferView;
            var byteOffset = accessor.byteOffset;
            // Starts as the element count and becomes the byte length once multiplied by
            // elementLength below.
            var byteLength = accessor.count;
            type = accessor.type;
            compType = (WebComponentType)accessor.componentType;
            // An unrecognised type or component type gives 0 here, which yields an empty array.
            var elementLength = TypeLength(type) * ComponentTypeLength(compType);
            byteLength *= elementLength;
            var bufferView = (json.GetProperty("bufferViews") as Newtonsoft.Json.Linq.JArray)[bufferViewIndex];
            var bufferByteOffset = bufferView["byteOffset"]?.Value<int>() ?? 0;
            var byteStride = bufferView["byteStride"]?.Value<int>() ?? elementLength;
            var bufferIndex = bufferView["buffer"].Value<int>();
            // Binary chunks are looked up at the buffer index plus one.
            var binaryChunk = core.GetChunk<BinaryChunk>(bufferIndex + 1);
            var binaryData = binaryChunk.binaryData;
            var offset = bufferByteOffset + byteOffset;


            var ret = new byte[byteLength];
            for (var i = 0; i < accessor.count; i++)
            {
                Array.Copy(binaryData, offset + i * byteStride, ret, i * elementLength, elementLength);
            }
            return ret;
        }

        /// <summary>
        /// Copies a whole buffer view: byteLength bytes from byteOffset (0 when absent) in the
        /// chunk at buffer + 1, ignoring any byteStride.
        /// </summary>
        public static byte[] GetBytesWithBufferView(this VRMParserCore core, int index)
        {
            var json = core.GetJSONChunk();

            var bufferView = (json.GetProperty("bufferViews") as Newtonsoft.Json.Linq.JArray)[index];
            var byteOffset = bufferView["byteOffset"]?.Value<int>() ?? 0;
            var buffer = bufferView["buffer"].Value<int>();
            var byteLength = bufferView["byteLength"].Value<int>();

            var binaryChunk = core.GetChunk<BinaryChunk>(buffer + 1);
            var binaryData = binaryChunk.binaryData;

            var ret = new byte[byteLength];
            Array.Copy(binaryData, byteOffset, ret, 0, byteLength);
            return ret;
        }

        /// <summary>
        /// Same copy as the index overload, but it takes an already deserialized BufferView, so the
        /// JSON chunk is not consulted.
        /// </summary>
        public static byte[] GetBytesWithBufferView(this VRMParserCore core, BufferView bufferView)
        {
            var byteOffset = bufferView.byteOffset;
            var buffer = bufferView.buffer;
            var byteLength = bufferView.byteLength;

            var binaryChunk = core.GetChunk<BinaryChunk>(buffer + 1);
            var binaryData = binaryChunk.binaryData;

            var ret = new byte[byteLength];
            Array.Copy(binaryData, byteOffset, ret, 0, byteLength);
            return ret;
        }

        /// <summary>
        /// Number of components per element for an accessor type string; MAT2 counts as 4, MAT3 as
        /// 9 and MAT4 as 16. Matching is exact and case-sensitive, and anything else returns 0.
        /// </summary>
        private static int TypeLength(string type)
        {
            switch (type)
            {
                case "SCALAR":
                    return 1;
                case "VEC2":
                    return 2;
                case "VEC3":
                    return 3;
                case "VEC4":
                    return 4;
                case "MAT2":
                    return 4;
                case "MAT3":
                    return 9;
                case "MAT4":
                    return 16;
            }

            return 0;
        }

        /// <summary>
        /// Size in bytes of one component; component types not listed here return 0.
        /// </summary>
        private static int ComponentTypeLength(WebComponentType type)
        {
            switch (type)
            {
                case WebComponentType.Byte:
                case WebComponentType.UnsignedByte:
                    return 1;
                case WebComponentType.Short:
                case WebComponentType.UnsignedShort:
                    return 2;
                case WebComponentType.UnsignedInt:
                case WebComponentType.Float:
                    return 4;
            }

            return 0;
        }

        /// <summary>
        /// Decodes bytes.Length / 12 vectors with ReadVector3, so a trailing group of fewer than 12
        /// bytes is never read. Each z is negated, mirroring the point across the XY plane: (1, 2,
        /// 3) becomes (1, 2, -3).
        /// </summary>
        public static List<Vector3> ToVector3List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(float) * 3);
            var ret = new List<Vector3>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var v3 = bReader.ReadVector3();
                        v3.z *= -1;
                        ret.Add(v3);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds colours from accessor bytes, where size is the component count (3 or 4). Integer
        /// data is normalised by the type's maximum, so UnsignedByte 128 gives 128 / 255 ≈ 0.502,
        /// while float data is used as stored. With three components alpha is 1. Component types
        /// other than UnsignedShort, UnsignedByte and Float throw.
        /// </summary>
        public static List<Color> ToColors(this byte[] bytes, WebComponentType type, string accessorType)
        {
            var size = TypeLength(accessorType);
            if (type == WebComponentType.UnsignedShort || type == WebComponentType.UnsignedByte)
            {
                // Both integer types are first widened to UInt16 values so one loop serves either;
                // each byte becomes one value.
                var uint16s = type == WebComponentType.UnsignedShort ? bytes.ToUInt16List() : bytes.Select(b => (UInt16)b).ToList();
                var max = type == WebComponentType.UnsignedShort ? 65535f : 255f;
                var colors = new List<Color>();
                for (var i = 0; i < uint16s.Count; i += size)
                {
                    var rx = uint16s[i] / max;
                    var ry = uint16s[i + 1] / max;
                    var rz = uint16s[i + 2] / max;
                    
                    var rw = size == 4 ? uint16s[i + 3] / max : 1f;
                   
                    colors.Add(new Color(rx, ry, rz,rw));
                }

                return colors;
            }

            if (type == WebComponentType.Float)
            {
                var colors = new List<Color>();
                // Steps by size * 4 bytes, which is 12 bytes per colour for VEC3 and 16 for VEC4.
                for (var i = 0; i < bytes.Length; i += size * sizeof(float))
                {
                    var rx = BitConverter.ToSingle(bytes, i);
                    var ry = BitConverter.ToSingle(bytes, i + 4);
                    var rz = BitConverter.ToSingle(bytes, i + 8);
                    var rw = size == 4 ? BitConverter.ToSingle(bytes, i + 12) : 1f;
                    colors.Add(new Color(rx, ry, rz, rw));
                }

                return colors;
            }

            throw new Exception($"Invalid color type:{type}");
        }

        /// <summary>
        /// Decodes bytes.Length / 8 float pairs as stored; unlike ToUVList, y is not flipped.
        /// </summary>
        public static List<Vector2> ToVector2List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(float) * 2);
            var ret = new List<Vector2>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var x = bReader.ReadSingle();
                        var y = bReader.ReadSingle();
                        ret.Add(new Vector2(x, y));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Like ToVector2List but stores 1 - v as the second component: (0.3, 0.25) becomes (0.3,
        /// 0.75).
        /// </summary>
        public static List<Vector2> ToUVList(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(float) * 2);
            var uv = new List<Vector2>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var x = bReader.ReadSingle();
                        var y = 1.0f - bReader.ReadSingle();
                        uv.Add(new Vector2(x, y));
                    }
                }
            }

            return uv;
        }

        /// <summary>
        /// Decodes bytes.Length / 16 vectors through ReadVector4 and ignores a partial trailing
        /// group.
        /// </summary>
        public static List<Vector4> ToVector4List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(float) * 4);
            var vector4s = new List<Vector4>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var vector4 = bReader.ReadVector4();
                        vector4s.Add(vector4);
                    }
                }
            }

            return vector4s;
        }

        /// <summary>
        /// Reads bytes.Length / 4 little-endian 32-bit signed ints.
        /// </summary>
        public static List<int> ToInt32List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(int));
            var values = new List<int>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        values.Add(bReader.ReadInt32());
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Reads unsigned 32-bit values and casts each to int for the returned list.
        /// </summary>
        public static List<int> ToUInt32List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(int));
            var values = new List<int>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        values.Add((int)bReader.ReadUInt32());
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Reads bytes.Length / 2 unsigned shorts; an odd final byte is ignored.
        /// </summary>
        public static List<UInt16> ToUInt16List(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(UInt16));
            var uint16s = new List<UInt16>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        uint16s.Add(bReader.ReadUInt16());
                    }
                }
            }

            return uint16s;
        }

        /// <summary>
        /// Groups unsigned shorts four at a time into Vector4UShort, using 8 bytes per entry.
        /// </summary>
        public static List<Vector4UShort> ToVector4UShort(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(UInt16)*4);
            var uint16s = new List<Vector4UShort>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var value = new Vector4UShort()
                        {
                            x = bReader.ReadUInt16(),
                            y = bReader.ReadUInt16(),
                            z = bReader.ReadUInt16(),
                            w = bReader.ReadUInt16(),
                        };
                        uint16s.Add(value);
                    }
                }
            }

            return uint16s;
        }
        
        /// <summary>
        /// Same shape as ToVector4UShort, but it reads one byte per component (4 bytes per entry)
        /// and widens each byte into the ushort fields.
        /// </summary>
        public static List<Vector4UShort> ToVector4UByte(this byte[] bytes)
        {
            var count = bytes.Length / (sizeof(byte)*4);
            var uint16s = new List<Vector4UShort>();
            using (var ms = new MemoryStream(bytes))
            {
                using (var bReader = new BinaryReader(ms))
                {
                    for (var i = 0; i < count; ++i)
                    {
                        var value = new Vector4UShort()
                        {
                            x = bReader.ReadByte(),
                            y = bReader.ReadByte(),
                            z = bReader.ReadByte(),
                            w = bReader.ReadByte(),
                        };
                        uint16s.Add(value);
                    }
                }
            }

            return uint16s;
        }

        /// <summary>
        /// Converts each JSON token with Value&lt;T&gt;; a token that cannot convert to T throws.
        /// </summary>
        public static T[] ConvertToArray<T>(this Newtonsoft.Json.Linq.JArray arr)
        {
            return arr.Select(x => x.Value<T>()).ToArray();
        }

        /// <summary>
        /// Uses the first three floats. A shorter array throws IndexOutOfRangeException, and extra
        /// elements are ignored.
        /// </summary>
        public static Vector3 ToVector3(this float[] floats)
        {
            return new Vector3(floats[0], floats[1], floats[2]);
        }

        public static Vector4 ToVector4(this float[] floats)
        {
            return new Vector4(floats[0], floats[1], floats[2], floats[3]);
        }

        /// <summary>
        /// Maps the array directly to x, y, z, w with no normalisation.
        /// </summary>
        public static Quaternion ToQuaternion(this float[] floats)
        {
            return new Quaternion(floats[0], floats[1], floats[2], floats[3]);
        }

        /// <summary>
        /// These overloads flatten values to arrays in component order, the reverse of the float[]
        /// converters above.
        /// </summary>
        public static float[] ToArray(this Vector2 vector)
        {
            return new[] { vector.x, vector.y };
        }

        public static float[] ToArray(this Color color) => new[] { color.r, color.g, color.b, color.a };
        public static float[] ToArray(this Vector4 vector) => new[] { vector.x, vector.y, vector.z, vector.w };

        public static float[] ToArray(this Quaternion quat) => new[] { quat.x, quat.y, quat.z, quat.w };
        public static float[] ToArray(this Vector3 vector) => new[] { vector.x, vector.y, vector.z };

        /// <summary>
        /// Writes x, y and z as floats and returns the writer so calls can be chained.
        /// </summary>
        public static BinaryWriter WriteVector3(this BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
            return writer;
        }

        /// <summary>
        /// Writes x, y, z and w in that order, matching ToQuaternion's element order.
        /// </summary>
        public static BinaryWriter WriteQuaternion(this BinaryWriter writer, Quaternion q)
        {
            writer.Write(q.x);
            writer.Write(q.y);
            writer.Write(q.z);
            writer.Write(q.w);
            return writer;
        }
    }
}

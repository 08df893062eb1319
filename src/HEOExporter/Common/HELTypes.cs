/*
 * Plain data carriers that move a scene object's local transform, 8-bit vertex colors, four-bone
 * skin weights and a mesh's vertex streams into the export. Each is filled once through its
 * constructor; the transform and the buffer expose read-only properties, while the two structs
 * keep public fields. The vertex buffer stores the very lists it is handed, not copies, so later
 * changes to those lists show through it.
 */
using System.Collections.Generic;
using System.Numerics;

namespace HEOExporter.Common
{
    /// <summary>
    /// A node's or bone's local transform, with the instance id of the scene object it came from.
    /// </summary>
    public class HELTransform
    {
        public Vector3 LocalPosition { get; }
        public Quaternion LocalRotation { get; }
        public Vector3 LocalScale { get; }
        public int InstanceID { get; }

        public HELTransform(Vector3 localPosition, Quaternion localRotation, Vector3 localScale, int instanceID)
        {
            LocalPosition = localPosition;
            LocalRotation = localRotation;
            LocalScale = localScale;
            InstanceID = instanceID;
        }
    }

    /// <summary>
    /// A color as four bytes, each 0 to 255, in red, green, blue, alpha order.
    /// </summary>
    public struct HELColor
    {
        public byte R, G, B, A;

        public HELColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    /// <summary>
    /// Up to four bone influences for one vertex: component k of BoneIndices, held as a float,
    /// pairs with component k of Weights. For example, indices (2, 5, 0, 0) with weights (0.7, 0.3,
    /// 0, 0) mean 70% from bone 2 of the mesh's Bones and 30% from bone 5.
    /// </summary>
    public struct HELBoneWeight
    {
        public Vector4 BoneIndices;
        public Vector4 Weights;

        public HELBoneWeight(Vector4 boneIndices, Vector4 weights)
        {
            BoneIndices = boneIndices;
            Weights = weights;
        }
    }

    /// <summary>
    /// A mesh's vertex streams; Indices[i] holds the triangles of submesh i. Streams the mesh does
    /// not have are empty lists.
    /// </summary>
    public class HELVertexBuffer
    {
        public List<Vector3> Positions { get; }
        public List<Vector3> Normals { get; }
        public List<Vector4> Tangents { get; }
        public List<Vector2> TexCoords0 { get; }
        public List<Vector2> TexCoords1 { get; }
        public List<HELColor> Colors { get; }
        public List<HELBoneWeight> BoneWeights { get; }
        public int SubMeshCount { get; }
        public List<int[]> Indices { get; }
        public int BlendShapeCount { get; }
        public int VertexCount { get; }
        public List<string> BlendShapeNames { get; }

        public HELVertexBuffer(List<Vector3> positions, List<Vector3> normals, List<Vector4> tangents, List<Vector2> texCoords0,
            List<Vector2> texCoords1, List<HELColor> colors, List<HELBoneWeight> boneWeights, int subMeshCount, List<int[]> indices,
            int blendShapeCount, int vertexCount, List<string> blendShapeNames)
        {
            Positions = positions;
            Normals = normals;
            Tangents = tangents;
            TexCoords0 = texCoords0;
            TexCoords1 = texCoords1;
            Colors = colors;
            BoneWeights = boneWeights;
            SubMeshCount = subMeshCount;
            Indices = indices;
            BlendShapeCount = blendShapeCount;
            VertexCount = vertexCount;
            BlendShapeNames = blendShapeNames;
        }
    }
}

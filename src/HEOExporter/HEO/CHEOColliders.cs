/*
 * Read-only descriptions of the four collider shapes a node can export, each filled once by its
 * constructor with an enabled flag and the numbers that size it.
 */
using System.Numerics;
using HEOExporter.Common;

namespace HEOExporter.HEO
{
    public class CHEOBoxCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public Vector3 Size { get; }

        public CHEOBoxCollider(bool enabled, Vector3 center, Vector3 size)
        {
            Enabled = enabled;
            Center = center;
            Size = size;
        }
    }

    public class CHEOSphereCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public float Radius { get; }

        public CHEOSphereCollider(bool enabled, Vector3 center, float radius)
        {
            Enabled = enabled;
            Center = center;
            Radius = radius;
        }
    }

    /// <summary>
    /// Unlike the other shapes, its geometry is a whole vertex buffer, so its triangles come from
    /// the buffer's per-submesh Indices.
    /// </summary>
    public class CHEOMeshCollider
    {
        public bool Enabled { get; }
        public HELVertexBuffer VertexBuffer { get; }

        public CHEOMeshCollider(bool enabled, HELVertexBuffer vertexBuffer)
        {
            Enabled = enabled;
            VertexBuffer = vertexBuffer;
        }
    }

    /// <summary>
    /// Direction is the capsule's axis: 0 for X, 1 for Y, 2 for Z.
    /// </summary>
    public class CHEOCapsuleCollider
    {
        public bool Enabled { get; }
        public Vector3 Center { get; }
        public float Radius { get; }
        public float Height { get; }
        /// <summary>
        /// For example, 1 sets the capsule's axis to Y, the direction in which its Height runs.
        /// </summary>
        public int Direction { get; }

        public CHEOCapsuleCollider(bool enabled, Vector3 center, float radius, float height, int direction)
        {
            Enabled = enabled;
            Center = center;
            Radius = radius;
            Height = height;
            Direction = direction;
        }
    }
}

/*
 * Defines two node shapes: NodeChunk, whose default values are trimmed from output by
 * ShouldSerialize methods, and NodeVRM, a plain serializable form. Both store transforms as float
 * arrays and expose Unity Vector3 and Quaternion views that are built on each access. The views
 * index the arrays directly, so an array shorter than 3 elements (4 for rotation) throws.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Node chunk data.
    public class NodeChunk
    {
        public int mesh = -1;
        public string name;
        /// <summary>
        /// JsonIgnore keeps these computed views from appearing as extra keys next to the arrays.
        /// </summary>
        [JsonIgnore] public Vector3 Translation => new Vector3(translation[0], translation[1], translation[2]);
        [JsonIgnore] public Quaternion Rotation => new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
        [JsonIgnore] public Vector3 Scale => new Vector3(scale[0], scale[1], scale[2]);
        public float[] translation = new float[3];
        /// <summary>
        /// Defaults to all zeros rather than the identity (0,0,0,1), so an unset rotation is still
        /// serialized, because element 3 is not 1, and Rotation yields a zero quaternion.
        /// </summary>
        public float[] rotation = new float[4];
        public float[] scale = new float[3] {1, 1, 1};
        public int skin = -1;
        public int[] children = new int[0];

        public bool ShouldSerializemesh()
        {
            return mesh != -1;
        }

        public bool ShouldSerializeskin()
        {
            return skin != -1;
        }

        /// <summary>
        /// Expects a non-null array; only an empty one is skipped.
        /// </summary>
        public bool ShouldSerializechildren()
        {
            return children.Length != 0;
        }

        /// <summary>
        /// Each transform array is omitted only when it equals its identity exactly: translation
        /// (0,0,0), rotation (0,0,0,1), scale (1,1,1). A single differing element, such as scale
        /// [1,1,2], writes the whole array.
        /// </summary>
        public bool ShouldSerializetranslation()
        {
            return translation[0] != 0 || translation[1] != 0 || translation[2] != 0;
        }

        public bool ShouldSerializerotation()
        {
            return rotation[0] != 0 || rotation[1] != 0 || rotation[2] != 0 || rotation[3] != 1;
        }

        public bool ShouldSerializescale()
        {
            return scale[0] != 1 || scale[1] != 1 || scale[2] != 1;
        }
    }

    [Serializable]
    public class NodeVRM
    {
        /// <summary>
        /// Same defaults as NodeChunk, and rotation here also starts as four zeros rather than the
        /// identity.
        /// </summary>
        public int mesh = -1;
        public string name = "";
        public float[] rotation = new float[4];
        public float[] scale = new float[] {1, 1, 1};
        public float[] translation = new float[] {0, 0, 0};
        public int skin = -1;
        public int[] children = new int[0];
        public Vector3 Translation => new Vector3(translation[0], translation[1], translation[2]);
        public Quaternion Rotation => new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
        public Vector3 Scale => new Vector3(scale[0], scale[1], scale[2]);
    }
}

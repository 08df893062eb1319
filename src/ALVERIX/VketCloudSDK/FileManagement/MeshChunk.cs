/*
 * Serializable mesh record holding a name, optional extras with blend-shape names, and a list of
 * primitives whose attributes, indices, material and morph targets are stored as integers.
 * Optional members are left out of the output by ShouldSerialize methods while they still hold
 * their unset value.
 */
using System.Collections.Generic;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// Mesh chunk data.
    public class MeshChunk
    {
        /// Extras store for meta data.
        public class Extras
        {
            public string[] targetNames; // Blendshape names
        }

        public class Primitives
        {
            public class Attributes
            {
                public int POSITION;
                public int NORMAL;
                /// <summary>
                /// The two texture-coordinate sets default to -1 and are written only when set; the
                /// other attributes have no such test and are always written, 0 included.
                /// </summary>
                public int TEXCOORD_0 = -1;
                public int TEXCOORD_1 = -1;
                public int JOINTS_0;
                public int WEIGHTS_0;

                public bool ShouldSerializeTEXCOORD_0()
                {
                    return TEXCOORD_0 != -1;
                }

                public bool ShouldSerializeTEXCOORD_1()
                {
                    return TEXCOORD_1 != -1;
                }
            }

            public class TargetData
            {
                /// <summary>
                /// -1 means the target has no normal deltas.
                /// </summary>
                public int NORMAL = -1;
                public int POSITION;
            }

            public Attributes attributes;
            public int indices;
            public int material;
            public int mode;
            public TargetData[] targets;
            public Extras extras;
        }

        public Extras extras;
        public string name;
        public List<Primitives> primitives = new List<Primitives>();

        /// <summary>
        /// The mesh-level extras is omitted when null; Primitives.extras has no such method.
        /// </summary>
        public bool ShouldSerializeextras()
        {
            return extras != null;
        }
    }
}

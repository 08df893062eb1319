/*
 * Plain data classes describe a model's VRM extension block: secondary-animation bone and collider
 * groups, a humanoid bone map, blend-shape presets, first-person settings and per-material
 * properties, all reached through the single VRM field. Members are public fields, so a JSON
 * serializer maps them by name. Several ShouldSerialize<field> methods follow the Json.NET
 * convention and leave a field out of the output when they return false. Collections that are
 * initialized here start empty rather than null, while the others stay null until filled.
 */
using System.Collections.Generic;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class Extensions
    {
        public class SecondaryAnimation
        {
            public class BoneGroup
            {
                public int[] bones;
                public int center;
                public int[] colliderGroups;
                public string comment;
                public float dragForce;
                public Vector3Json gravityDir;
                public float gravityPower;
                public float hitRadius;
                public float stiffiness;
            }

            public class ColliderGroup
            {
                public class Collider
                {
                    public Vector3Json offset;
                    public float radius;
                }

                public List<Collider> colliders;
            }

            /// <summary>
            /// Neither list in SecondaryAnimation is pre-created, unlike the humanoid bones and
            /// blend-shape groups, so readers must allow for null here.
            /// </summary>
            public List<BoneGroup> boneGroups;

            public List<ColliderGroup> colliderGroups;
        }

        public class Humanoid
        {
            public class HumanBone
            {
                public string bone;
                public int node;
                public bool useDefaultValues;
            }

            public float armStretch;
            public float feetSpacing;
            public bool hasTranslationDoF;
            /// <summary>
            /// Starting as an empty list means bones can be added without a null check, and a
            /// humanoid with no bones still writes an empty array.
            /// </summary>
            public List<HumanBone> humanBones = new List<HumanBone>();
            public float legStretch;
            public float lowerArmTwist;
            public float lowerLegTwist;
            public float upperArmTwist;
            public float upperLegTwist;
        }

        public class BlendShapeMaster
        {
            public class BlendShapeGroup
            {
                public class Bind
                {
                    /// <summary>
                    /// Returns false for the -1 default, so a Bind whose mesh was never set is
                    /// written without a mesh key; ShouldSerializeindex treats index the same way.
                    /// </summary>
                    public bool ShouldSerializemesh()
                    {
                        return mesh != -1;
                    }

                    public bool ShouldSerializeindex()
                    {
                        return index != -1;
                    }

                    public int mesh = -1;
                    public int index = -1;
                    /// <summary>
                    /// weight has no ShouldSerialize method, so it is always written, and it holds
                    /// 100 when never set.
                    /// </summary>
                    public float weight = 100f;
                }

                public class MaterialValue
                {
                    public int material;
                    public string propertyName;
                    public float[] targetValue;
                }

                public List<Bind> binds;
                public bool isBinary;
                public string name;
                public string presetName;
                public List<MaterialValue> materialValues;

                /// <summary>
                /// The property pattern is false for a null list as well as an empty one, so binds
                /// is omitted in both cases; materialValues below uses the same test.
                /// </summary>
                public bool ShouldSerializebinds()
                {
                    return binds is {Count: > 0};
                }

                public bool ShouldSerializematerialValues()
                {
                    return materialValues is {Count: > 0};
                }
            }

            public List<BlendShapeGroup> blendShapeGroups = new List<BlendShapeGroup>();
        }

        public class FirstPerson
        {
            public class LookAt
            {
                public float[] curve;
                public float xRange;
                public float yRange;
            }

            public class MeshAnnotation
            {
                public int mesh;
                public string firstPersonFlag;
            }

            public int firstPersonBone;
            public Vector3Json firstPersonBoneOffset;
            public LookAt lookAtHorizontalInner;
            public LookAt lookAtHorizontalOuter;
            public LookAt lookAtVerticalDown;
            public LookAt lookAtVerticalUp;
            public string lookAtTypeName;
            public List<MeshAnnotation> meshAnnotations;
        }

        public class MaterialProperty
        {
            public string name;
            public int renderQueue;
            public string shader;

            /// <summary>
            /// Each dictionary starts empty, so a material with no entries of a kind writes an
            /// empty object instead of null.
            /// </summary>
            public Dictionary<string, float> floatProperties = new Dictionary<string, float>();
            public Dictionary<string, bool> keywordMap = new Dictionary<string, bool>();
            public Dictionary<string, string> tagMap = new Dictionary<string, string>();
            public Dictionary<string, int> textureProperties = new Dictionary<string, int>();
            public Dictionary<string, float[]> vectorProperties = new Dictionary<string, float[]>();
        }

        public class VRMChunk
        {
            public string specVersion;
            public string exporterVersion;
            /// <summary>
            /// meta is untyped, so its keys and values pass through in whatever form the
            /// deserializer produced.
            /// </summary>
            public Dictionary<string, object> meta;
            public BlendShapeMaster blendShapeMaster = new BlendShapeMaster();
            public FirstPerson firstPerson = null; // Use ShouldSerialize to skip if not present
            public Humanoid humanoid = new Humanoid();
            public List<MaterialProperty> materialProperties = new List<MaterialProperty>();

            /// <summary>
            /// Together with the null default above, a model with no first-person data writes no
            /// firstPerson key at all.
            /// </summary>
            public bool ShouldSerializefirstPerson()
            {
                return firstPerson != null;
            }
        }

        /// <summary>
        /// The member name VRM becomes the JSON key, and its type is the nested
        /// Extensions.VRMChunk, not the top-level VRMChunk class of the same namespace.
        /// </summary>
        public VRMChunk VRM = new VRMChunk();
    }
}

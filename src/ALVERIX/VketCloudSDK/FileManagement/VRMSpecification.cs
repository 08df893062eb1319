/*
 * Plain classes whose public fields share the names of glTF JSON properties, so Json.NET can read
 * and write them field by field. Json.NET calls each ShouldSerialize method by naming convention,
 * which leaves optional fields out of the output when they hold no value.
 */
using System;
using System.Collections.Generic;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    /// <summary>
    /// bufferView, byteOffset and count locate elements inside a buffer view; type and
    /// componentType describe the shape and storage of each element.
    /// </summary>
    public class Accessors
    {
        public int bufferView;
        public int byteOffset;
        public int componentType;
        public int count;
        public string type;

        public float[] max;
        public float[] min;
        public string name;
        public int[] sparse;

        public bool ShouldSerializemax()
        {
            return max != null;
        }

        public bool ShouldSerializemin()
        {
            return min != null;
        }

        public bool ShouldSerializesparse()
        {
            return sparse != null;
        }

        public bool ShouldSerializename()
        {
            return name != null;
        }
    }

    public class AnimationChunk
    {
        public string name;
        public List<Channel> channels;
        public List<Sampler> samplers;

        public class Sampler
        {
            public string input;
            public string interpolation;
            public string output;
        }

        public class Target
        {
            public int node;
            public string path;
        }

        public class Channel
        {
            public string sampler;
            public Target target;
        }
    }

    public class Asset
    {
        public string generator;
        public string version;
    }

    public class AttributeChunk
    {
        public int NORMAL;
        public int POSITION;
        /// <summary>
        /// Json.NET leaves a field at its initial value when the JSON lacks it, so -1 marks an
        /// attribute the primitive does not have. NORMAL and POSITION have no such default and read
        /// as 0 when absent.
        /// </summary>
        public int COLOR_0 = -1;
        public int JOINTS_0 = -1;
        public int TEXCOORD_0 = -1;
        public int TEXCOORD_1 = -1;
        public int TEXCOORD_2 = -1;
        public int TEXCOORD_3 = -1;
        public int TEXCOORD_4 = -1;
        public int TEXCOORD_5 = -1;
        public int TEXCOORD_6 = -1;
        public int TEXCOORD_7 = -1;
        public int WEIGHTS_0 = -1;
    }

    public class PrimitiveChunk
    {
        public AttributeChunk attributes;
        public int indices;
        public int material;
    }

    public class Buffer
    {
        public int byteLength;
        public string uri;

        /// <summary>
        /// Omitting uri marks a buffer whose bytes sit in the binary chunk of a glTF binary file.
        /// </summary>
        public bool ShouldSerializeuri()
        {
            return !string.IsNullOrEmpty(uri);
        }
    }

    public class Extention
    {
        public string name;
    }

    /// <summary>
    /// byteOffset and byteLength select a byte range of the buffer at index buffer.
    /// </summary>
    public class BufferView
    {
        public int buffer;
        public int byteLength;
        public int byteOffset;
        public int target;
    }
}

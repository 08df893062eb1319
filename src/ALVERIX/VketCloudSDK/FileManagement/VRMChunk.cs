/*
 * Root record of a glTF-style model with VRM extensions. Every top-level list starts empty, and
 * extensions holds an Extensions object whose VRM member carries the avatar data. Only animations
 * has a ShouldSerialize method, so it alone is dropped when empty, while the other lists are
 * written even with no entries.
 */
using System.Collections.Generic;

// VRM chunk data.
namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class VRMChunk
    {
        public List<Accessors> accessors = new List<Accessors>();
        public List<AnimationChunk> animations = new List<AnimationChunk>();
        public Asset asset = new Asset();
        public List<Buffer> buffers = new List<Buffer>();
        public List<BufferView> bufferViews = new List<BufferView>();
        public Extensions extensions = new Extensions();
        public string[] extensionsUsed = new string[0];

        public List<ImageChunk> images = new List<ImageChunk>();
        public List<MaterialChunk> materials = new List<MaterialChunk>();
        public List<MeshChunk> meshes = new List<MeshChunk>();
        public List<NodeChunk> nodes = new List<NodeChunk>();
        public List<Sampler> samplers = new List<Sampler>();
        public int scene;
        public List<SceneChunk> scenes = new List<SceneChunk>();
        public List<SkinChunk> skins = new List<SkinChunk>();
        public List<TextureChunk> textures = new List<TextureChunk>();

        public bool ShouldSerializeanimations()
        {
            return animations.Count > 0;
        }
    }
}

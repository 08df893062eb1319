/*
 * Reads a bone table section: an int count, then per bone a null-terminated name and an int index,
 * collected into a private list.
 */
using System.Collections.Generic;
using System.IO;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    [System.Serializable]
    public class HEOBoneTableReader
    {
        public class HEOBone
        {
            public string BoneName;
            public int BoneIndex;
        }

        //<summary>
        //Read bone list from bone table section
        //</summary>
        public void Read(BinaryReader reader)
        {
            var boneCount = reader.ReadInt32();
            for (var idx = 0; idx < boneCount; idx++)
            {
                var bone = new HEOBone()
                {
                    BoneName = StreamHelper.ReadNullTerminatedString(reader),
                    BoneIndex = reader.ReadInt32()
                };
                _bones.Add(bone);
            }
        }

        /// <summary>
        /// Read appends to this list, so calling it twice keeps the bones from both reads.
        /// </summary>
        private readonly List<HEOBone> _bones = new List<HEOBone>();
    }
}

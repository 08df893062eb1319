/*
 * Reads one chunk from a binary stream. Generate takes an 8-byte header and picks the subclass by
 * its type code. The constructor then reads the body bytes and passes them to the subclass's
 * ReadData, before the derived constructor body runs.
 */
using System.IO;
using System;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public abstract class Chunk
    {
        private const uint TYPE_JSON = 0x4E4F534A;
        private const uint TYPE_BIN = 0x004E4942;

        abstract internal void ReadData(byte[] BinaryData);

        virtual public bool ReadSucceed { get; internal set; }
        internal byte[] BaseBinaryData { get; private set; }

        internal Chunk(BinaryReader reader, uint length)
        {
            ReadSucceed = true;
            BaseBinaryData = reader.ReadBytes((int)length);
            ReadData(BaseBinaryData);
        }

        /// <summary>
        /// Length and type are read as little-endian 32-bit values. An unrecognised type code
        /// throws, so parsing stops at the first unknown chunk.
        /// </summary>
        public static Chunk Generate(BinaryReader reader)
        {
            var length = reader.ReadUInt32();
            var ChunkType = reader.ReadUInt32();
            switch (ChunkType)
            {
                case TYPE_JSON:
                    return new JSONChunk(reader, length);
                case TYPE_BIN:
                    return new BinaryChunk(reader, length);
                default:
                    throw new System.Exception($"No such chunk type {ChunkType}");
            }
        }
    }
}

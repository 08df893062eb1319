/*
 * Keeps the raw body bytes of a binary chunk exactly as the base constructor read them.
 */
using System.IO;
namespace ALVERIX.VketCloudSDK.FileManagement
{
	public class BinaryChunk : Chunk
	{
        public byte[] binaryData { get; private set; }

		public BinaryChunk(BinaryReader reader, uint length) : base(reader, length) {}

		internal override void ReadData(byte[] BinaryData) {
            binaryData = BinaryData;
		}
    }
}

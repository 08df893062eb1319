/*
 * Turns an HLTF or HRM file into an ordinary glTF binary held in memory. ReadJson checks the
 * header and restores the glTF magic and the JSON chunk by XOR with fixed keys. Every other byte
 * is copied unchanged into a MemoryStream, and GetData returns the result. ReadJson has to run
 * before GetData, because GetData reads the stream that ReadJson fills.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public class HLTFLoader : IDisposable
    {
        /// <summary>暗号解読用キー</summary>
        private static readonly char[] s_decryptionKey = "<DECRYPTION_KEY>".ToCharArray();

        private static readonly char[] s_jsonKeyBase = "<JSON_KEY>".ToCharArray();

        /// <summary>
        /// glTFのジェイソンを開始する前のマジックナンバー
        /// </summary>
        private static readonly string s_glTF = "glTF";

        private BinaryReader _reader;

        private string _title;
        private uint _hltfMetaSize;
        private uint _jsonOffset;
        private uint _gltfLength;
        private uint _version;
        private uint _compressFormat;
        private uint _jsonSize;
        private BinaryWriter _writer;

        public HLTFLoader(BinaryReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Any exception, such as reading past the end of a truncated file, is logged and returned
        /// as false.
        /// </summary>
        public bool ReadJson()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        _writer = writer;
                        // Rewinds because the caller has already read the first four bytes to
                        // detect the format.
                        _reader.BaseStream.Seek(0, SeekOrigin.Begin);
                        if (!LoadBaseData()) return false;
                        var encryption = _reader.ReadChars(4);
                        // Each of the four magic bytes is XORed with the key character at the
                        // index Array.IndexOf finds for it, and only the result "glTF" is
                        // accepted.
                        var valid = new string(encryption.Select(h => (char) (h ^ s_decryptionKey[Array.IndexOf(encryption, h)])).ToArray());
                        if (valid != s_glTF) return false;
                        _writer.Write(valid.ToCharArray());

                        // glTF開始前までをコピーする
                        for (int i = 0; i < _jsonOffset - _hltfMetaSize - 4; i++)
                        {
                            // The count places the end of the copy at _jsonOffset. LoadBaseData
                            // reads 28 bytes and the magic adds 4, so with a meta size of 28 and
                            // an offset of 48, the copy runs from 32 to 48 and moves 16 bytes.
                            _writer.Write(_reader.ReadByte());
                        }

                        if (!DecryptJson()) return false;

                        // Everything after the JSON chunk is copied unchanged.
                        while (_reader.BaseStream.Position < _reader.BaseStream.Length)
                        {
                            _writer.Write(_reader.ReadByte());
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the bytes of the MemoryStream that ReadJson wrote into.
        /// </summary>
        public byte[] GetData()
        {
            var stream = _writer.BaseStream as MemoryStream;
            if (stream != null)
            {
                return stream.ToArray();
            }

            return new byte[0];
        }

        /// <summary>
        /// The header is a four-character title followed by six uints. Only version 3 is accepted;
        /// the title, length and compress format are stored but not checked.
        /// </summary>
        private bool LoadBaseData()
        {
            _title = new string(_reader.ReadChars(4));
            _hltfMetaSize = _reader.ReadUInt32();
            _gltfLength = _reader.ReadUInt32();
            _version = _reader.ReadUInt32();
            if (_version != 3) return false;
            _compressFormat = _reader.ReadUInt32();
            _jsonSize = _reader.ReadUInt32();
            _jsonOffset = _reader.ReadUInt32();
            return true;
        }

        private bool DecryptJson()
        {
            // The key repeats across the JSON: byte i is XORed with key character i modulo the key
            // length.
            for (int i = 0; i < _jsonSize; i++)
            {
                var c = _reader.ReadByte();
                var value = (byte) (c ^ s_jsonKeyBase[i % s_jsonKeyBase.Length]);
                _writer.Write(value);
            }

            return true;
        }

        public void Dispose()
        {
            _writer?.Dispose();
        }
    }
}

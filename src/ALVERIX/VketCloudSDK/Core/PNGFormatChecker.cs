using System;
using System.IO;

namespace ALVERIX.VketCloudSDK.Core
{
    /// <summary>
    /// アセット形式のバリデーションをサポートするユーティリティクラス
    /// </summary>
    public static class PNGFormatChecker
    {
        /// <summary>
        /// PNGのヘッダ
        /// </summary>
        private static readonly byte[] PngSignature = { 0x89, (byte)'P', (byte)'N', (byte)'G' };

        /// <summary>
        /// HETPNGのヘッダ
        /// </summary>
        private static readonly byte[] HetSignature = { (byte)'H', (byte)'E', (byte)'T' };

        /// <summary>
        /// 指定した相対パスのファイルがHETPNGであるか判定するメソッド
        /// </summary>
        /// <param name="relativePath">PNGファイルのパス</param>
        /// <returns>HETPNGであるかどうかのboolean値</returns>
        public static bool IsHETWithRelativePath(string relativePath)
        {
            // The path is relative to the project folder; GetFullPath resolves it under Assets and
            // under a package folder alike.
            return IsHETWithAbsolutePath(Path.GetFullPath(relativePath));
        }

        /// <summary>
        /// 指定した絶対パスのファイルがHETPNGであるか判定するメソッド
        /// </summary>
        /// <param name="absolutePath">PNGファイルのパス</param>
        /// <returns>HETPNGであるかどうかのboolean値</returns>
        public static bool IsHETWithAbsolutePath(string absolutePath)
        {
            // 判定メソッドの定義
            bool IsDefaultPng(byte[] bytes)
            {
                // Matches only the first four bytes of the standard PNG signature.
                return bytes.Length >= PngSignature.Length && bytes[0] == PngSignature[0] && bytes[1] == PngSignature[1] && bytes[2] == PngSignature[2] && bytes[3] == PngSignature[3];
            }
            bool IsHetPng(byte[] bytes)
            {
                return bytes.Length >= HetSignature.Length && bytes[0] == HetSignature[0] && bytes[1] == HetSignature[1] && bytes[2] == HetSignature[2];
            }

            // シグネチャの取得と判定処理
            using (var fs = new FileStream(absolutePath, FileMode.Open, FileAccess.Read))
            {
                var signature = new byte[4];
                // A file shorter than four bytes is no HET PNG.
                if (fs.Read(signature, 0, signature.Length) != signature.Length)
                {
                    return false;
                }

                if (IsDefaultPng(signature))
                {
                    return false;
                }

                if (IsHetPng(signature))
                {
                    return true;
                }

                // Any other header, such as a JPEG named .png, is no HET PNG either; the default
                // importer takes the file.
                return false;
            }
        }
    }
}

/*
 * Provides string helpers: an MD5 hex digest, and a pair that round-trips text through UTF-16
 * bytes, BZip2 and Base64. Compress and DeCompress must both use Encoding.Unicode, or decoded text
 * comes back garbled. No state is shared; each call builds its own streams.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace Secure_zip
{
    public class Secure_zip
    {
        public static string GetMD5(string str)
        {
            // Encoding.Default varies by runtime, so the digest of non-ASCII input can differ
            // between platforms.
            var bytes = Encoding.Default.GetBytes(str);
            bytes = new MD5CryptoServiceProvider().ComputeHash(bytes);
            var hex = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                // Format "x" gives one digit below 16, so padding turns 10 into "0a" and keeps the
                // 16-byte hash at 32 characters.
                hex += bytes[i].ToString("x").PadLeft(2, '0');
            }
            return hex;
        }

        public static string Compress(string uncompressedString)
        {

            byte[] UncompressedContent = Encoding.Unicode.GetBytes(uncompressedString);

            MemoryStream mMemory = new MemoryStream();

            Stream CompressedStream = new BZip2OutputStream(mMemory);

            CompressedStream.Write(UncompressedContent, 0, UncompressedContent.Length);

            // Close flushes the final BZip2 block into mMemory, so it must run before ToArray.
            CompressedStream.Close();

            byte[] mByteArray = mMemory.ToArray();

            return Convert.ToBase64String(mByteArray, 0, mByteArray.Length);
        }

        public static string DeCompress(string compressedString)
        {
            StringBuilder builder = new StringBuilder();
            int totalLength = 0;
            int bytesRead;
            // Input that is not Base64 throws FormatException here.
            byte[] compressedBytes = Convert.FromBase64String(compressedString);
            byte[] buffer = new byte[4096];
            Decoder decoder = Encoding.Unicode.GetDecoder();
            // Sized for the worst case of one 4096-byte read, so GetChars never overflows the
            // char buffer.
            char[] chars = new char[Encoding.Unicode.GetMaxCharCount(buffer.Length)];
            Stream decompressStream = new BZip2InputStream(new MemoryStream(compressedBytes));
            while (true)
            {
                bytesRead = decompressStream.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    totalLength += bytesRead;
                    // The stateful decoder carries a half character left by an odd-length read
                    // into the next call.
                    int charCount = decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                    builder.Append(chars, 0, charCount);
                }
                else
                {
                    break;
                }
            }
            decompressStream.Close();
            return builder.ToString();
        }
    }
}

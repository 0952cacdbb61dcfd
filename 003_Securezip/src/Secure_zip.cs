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
            // Encoding.Default depends on the machine's code page, so the same string can hash
            // differently on another system.
            var X = Encoding.Default.GetBytes(str);
            X = new MD5CryptoServiceProvider().ComputeHash(X);
            var X2 = "";
            for (int i = 0; i < X.Length; i++)
            {
                // Pads each byte to two hex digits, giving 32 characters.
                X2 += X[i].ToString("x").PadLeft(2, '0');
            }
            return X2;
        }

        public static string Compress(string uncompressedString)
        {

            // UTF-16 bytes; DeCompress must decode with the same encoding.
            byte[] UncompressedContent = Encoding.Unicode.GetBytes(uncompressedString);

            MemoryStream mMemory = new MemoryStream();

            Stream CompressedStream = new BZip2OutputStream(mMemory);

            CompressedStream.Write(UncompressedContent, 0, UncompressedContent.Length);

            // Close flushes the last BZip2 block and the stream trailer; ToArray before this would
            // return incomplete data.
            CompressedStream.Close();

            byte[] mByteArray = mMemory.ToArray();

            return Convert.ToBase64String(mByteArray, 0, mByteArray.Length);
        }

        public static string DeCompress(string compressedString)
        {
            StringBuilder builder = new StringBuilder();
            int totalLength = 0;
            int bytesRead;
            byte[] compressBeforeByte = Convert.FromBase64String(compressedString);
            byte[] writeData = new byte[4096];
            // One Decoder kept across reads carries a UTF-16 code unit split between two chunks
            // into the next call.
            Decoder decoder = Encoding.Unicode.GetDecoder();
            // Sized for the worst case of one 4096-byte read, so GetChars never overflows the
            // buffer.
            char[] chars = new char[Encoding.Unicode.GetMaxCharCount(writeData.Length)];
            Stream s2 = new BZip2InputStream(new MemoryStream(compressBeforeByte));
            while (true)
            {
                bytesRead = s2.Read(writeData, 0, writeData.Length);
                if (bytesRead > 0)
                {
                    totalLength += bytesRead;
                    int charCount = decoder.GetChars(writeData, 0, bytesRead, chars, 0);
                    builder.Append(chars, 0, charCount);
                }
                else
                {
                    break;
                }
            }
            s2.Close();
            return builder.ToString();
        }
    }
}

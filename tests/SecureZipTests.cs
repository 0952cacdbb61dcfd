/*
 * Checks the Secure_zip helpers: Compress then DeCompress gives back mixed Latin and Chinese text,
 * GetMD5 returns a lower-case hex digest, and DeCompress throws both on non-base64 text and on
 * base64 bytes that are not a BZip2 stream.
 */
using System;
using Xunit;
using Zip = Secure_zip.Secure_zip;

namespace Tests
{
    public class SecureZipTests
    {
        [Fact]
        public void CompressThenDeCompressGivesTheTextBack()
        {
            string text = "admin 进销存高级版 2026-12-14";
            Assert.Equal(text, Zip.DeCompress(Zip.Compress(text)));
        }

        [Fact]
        public void GetMD5IsTheLowerCaseHexDigest()
        {
            Assert.Equal("21232f297a57a5a743894a0e4a801fc3", Zip.GetMD5("admin"));
        }

        [Fact]
        public void DeCompressOfTextThatIsNotBZip2Throws()
        {
            Assert.ThrowsAny<Exception>(() => Zip.DeCompress("not a dongle"));
            Assert.ThrowsAny<Exception>(() => Zip.DeCompress(Convert.ToBase64String(new byte[] { 1, 2, 3, 4 })));
        }
    }
}

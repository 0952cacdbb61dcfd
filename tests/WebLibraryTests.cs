using Xunit;
using 进销存高级版;

namespace Tests
{
    public class WebLibraryTests
    {
        [Fact]
        public void GetpystringGivesUpperCaseInitialsAndKeepsOtherCharacters()
        {
            Assert.Equal("JXCabc", PinYin2.getpystring("进销存abc"));
            Assert.Equal("CKGL-1", PinYin2.getpystring("仓库管理-1"));
        }

        [Fact]
        public void VerifyCodeHasTheRequestedLengthAndItsImageIsABitmap()
        {
            VryImgGen vig = new VryImgGen();
            vig.FontSize = 30;
            vig.Padding = 0;
            string code = vig.CreateVerifyCode(4, 0);
            Assert.Equal(4, code.Length);
            using (System.Drawing.Bitmap image = vig.CreateImage(code))
            {
                Assert.True(image.Width >= 4 * 30 && image.Height >= 30);
            }
        }
    }
}

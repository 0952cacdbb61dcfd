/*
 * Produces a captcha image. It generates a four-character code and stores its upper-case form in
 * Session["VerifyCode"] for later comparison. It then renders the code to a bitmap and streams it
 * to the client as a GIF.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;

namespace 进销存高级版
{
    public class vryImg : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            // Unbuffered, no-store output makes every request fetch a freshly generated code
            // rather than a cached image.
            Page.Response.Buffer = false;
            Page.Response.Cache.SetNoStore();

            //实例化验证码生成类
            VryImgGen vig = new VryImgGen();
            //验证码图片中字符的大小
            vig.FontSize = 30;
            //验证码图片的四周边距
            vig.Padding = 0;

            //随机生成4位验证码字符串
            string Code = vig.CreateVerifyCode(4, 0);
            //将验证码字符串保存到Session供验证时使用
            Session["VerifyCode"] = Code.ToUpper();

            //生成验证码图片对象
            Bitmap image = vig.CreateImage(Code);

            //需要使用文件流来缓存图片数据，当然也可以直接输出到Response
            //但是，那样的话，输出之后，对图片将无法再进行加工，例如加水印...
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            image.Save(ms, ImageFormat.Gif);

            // Clearing drops anything already queued, so the body holds only the image bytes.
            Response.Clear();
            Response.ContentType = "image/Gif";
            Response.BinaryWrite(ms.GetBuffer());

            //释放资源空间
            image.Dispose();
            ms.Dispose();
            ms.Close();
            Response.End();
        }
    }
}

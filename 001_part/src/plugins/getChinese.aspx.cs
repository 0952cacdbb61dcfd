/*
 * Converts the letter query text with PinYin2.getpystring and writes the result as plain text; an
 * empty or missing value produces no output from this handler.
 */
using System;
using System.Web;
using System.Web.UI;

namespace 进销存高级版.plugins
{
    public class getChinese : System.Web.UI.Page
    {
        #region 页面加载
        protected void Page_Load(object sender, EventArgs e)
        {
            //由于部分地址中含有# 号，导致数据丢失，故采用反编码后获取数据
            String _Chinese = Server.HtmlDecode(Request.QueryString["letter"]); 
            if (!String.IsNullOrEmpty(_Chinese))
            {
                Response.ContentType = "text/plain";
                Response.AddHeader("X-Content-Type-Options", "nosniff");
                Response.Write(PinYin2.getpystring(_Chinese));
                Response.End();
            }
        }
        #endregion
    }
}

/*
 * Checks a dongle string passed in the query and answers with a JavaScript snippet. It
 * decompresses the string, requires a marker in the result, and compares a two-character version
 * taken near the marker with the "version" cookie. If every check passes, it writes the remaining
 * text into the #dog field; each failure writes an alert and ends the response.
 */
using System;
using System.Web;
using System.Web.UI;
namespace 进销存高级版.plugins
{
	public class getdog : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			string dogStr = Request.QueryString["dogStr"];
			if (string.IsNullOrEmpty(dogStr))
			{
				Response.Write("");
				Response.End();
				return;
			}
			string dogStr2 = string.Empty;
			// URL query decoding turns a literal '+' into a space, so spaces are turned back into
			// '+' before decompressing.
			dogStr = dogStr.Replace(" ", "+");
			try
			{
                dogStr2 = Secure_zip.Secure_zip.DeCompress(dogStr);
			}
			catch (Exception)
			{
				Response.Write("window.top.Dialog.alert('加密狗错误1!');");
				Response.End();
			}
			//检测标识是否存在
			if (dogStr2.IndexOf("jalvovik") == -1)
			{
				Response.Write("window.top.Dialog.alert('加密狗错误2!');");
				Response.End();
			}
			HttpCookie cookie = Request.Cookies["version"];
			if (cookie == null)
			{
				Response.Write("window.top.Dialog.alert('获取程序版本错误,请重新登录!');");
				Response.End();
			}
			// The version is the two characters that start four positions after the start of the
			// marker.
			string version = dogStr2.Substring(dogStr2.IndexOf("jalvovik") + 4, 2);
			if (version != cookie.Values["version"])
			{
				Response.Write("window.top.Dialog.alert('加密狗对应的版本错误<br>这个是" + version + "版本的加密狗!');");
				Response.End();
			}
			// Removes the marker together with the version, so only the rest of the text reaches
			// #dog.
			dogStr2 = dogStr2.Replace("jalvovik" + version, "");
			Response.Write("$('#dog').val('" + dogStr2 + "')");
			Response.End();
		}
	}
}

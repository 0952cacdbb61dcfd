/*
 * Runs the main frame page. It disables caching and answers a "keepConnection" request with the
 * server time. On first load it shows the company title, the announcements from config, and the
 * signed-in user's name.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版
{
    public partial class main : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);//禁止服务器端的缓存

            // Nothing returns here, so the page keeps rendering after the login alert is
            // registered.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
            }

            string type = Request.QueryString["type"];
            // Response.End stops the page before any config or user work, so the reply body is
            // only the current server time.
            if (type == "keepConnection")
            {
                Response.Write(DateTime.Now);
                Response.End();
                return;
            }

            if (!IsPostBack)
            {
                loadConfig();

                ll.Text = "<div style=\"position:absolute;right:4px;bottom:4px;bottom:3px\\9;color:White;width:auto;font-size:11px;z-index:90\">Copyright ©  <a href=\"http://www.vendor.example\" target=\"_blank\" class=\"copyrightlink\">示例公司</a></div>";
                if (Session["login"] != null)
                {
                    LoginUser user = new LoginUser();
                    // The new LoginUser is replaced at once by the session object.
                    user = (LoginUser)Session["login"];
                    l_user_msg.Text = user.Username;
                    // The "(正式用户)" marker is appended only when test is false.
                    if (!user.test)
                    {
                        l_user_msg.Text += "(正式用户)";
                    }
                }
            }
        }

        private void loadConfig()
        {
            DataTable config = conn.ExDataTable("select * from config");
            // This expects config to hold at least one row, because there is no row-count check.
            l_title.Text = config.Rows[0]["公司名称"].ToString();
            if ((bool)config.Rows[0]["滚动公告"])
            {
                l_post1.Text = config.Rows[0]["滚动公告内容"].ToString();
            }
            if ((bool)config.Rows[0]["弹出公告"])
            {
                string s = config.Rows[0]["弹出公告内容"].ToString().Replace("'", "\\'");//单引号转义
                s = s.Replace("\r", "");//去掉回车
                s = s.Replace("\n", "");//去掉换行
                // The cleaned text becomes a single-quoted JavaScript argument to showPost, which
                // is why the quotes and line breaks were handled above.
                l_post2.Text = "showPost('" + s + "')";
            }
        }
    }
}

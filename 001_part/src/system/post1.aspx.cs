/*
 * Edits the scrolling notice text kept in config. A first load fills the text area from 滚动公告内容.
 * With type=edit the editStr value is decoded, written into every config row, and answered with
 * only the alert script. Both paths need a login and the 系统参数设置-修改 right.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.system
{
    public class post1 : Page
    {
        protected HtmlForm form1;
        protected HtmlTextArea content;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "系统参数设置-修改");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            string type = Request.QueryString["type"];
            if (type == "edit")
            {
                // QueryString values are already decoded once, so this decodes a second time; a
                // "+" that survives the first pass becomes a space.
                string str = Server.UrlDecode(Request.QueryString["editStr"]);
                Response.Write(edit(str));
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                DataTable dt = conn.ExDataTable("select 滚动公告内容 from config");
                if (dt.Rows.Count > 0)
                {
                    content.Value = dt.Rows[0][0].ToString();
                }
            }
        }

        private string edit(string s)
        {
            // Null text is saved as empty and quotes are doubled. Without a where clause every
            // config row receives the text.
            string sql = "update config set 滚动公告内容='" + (s ?? "").Replace("'", "''") + "'";
            int result = conn.ExecuteSQL(sql);
            if (result > 0)
            {
                string msg = msgbox.show("修改成功!");
                conn.WriteLog((LoginUser)Session["login"], "修改滚动公告内容成功!");
                return msg;
            }
            else
            {
                string msg = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改滚动公告内容失败");
                return msg;
            }
        }
    }
}

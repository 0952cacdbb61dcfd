/*
 * Lets a logged-in user change their own password. Button1_Click compares the old-password field
 * with the password held in the session's LoginUser and checks that the two new entries match. It
 * then updates the users row for the session account and, on success, stores the new password back
 * into the session. Each outcome is shown as a registered message script and is logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using 进销存高级版;
namespace 进销存高级版.system
{
    public partial class editPwd : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            // A missing session only queues the login alert here and the page still renders, so
            // Button1_Click checks the session again.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            LoginUser user = new LoginUser();
            user = (LoginUser)Session["login"];
            if (user == null)
            {
                return;
            }
            if (tb_old.Text != user.Password)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("原密码输入错误！"), true);
                return;
            }
            if (tb_new.Text != tb_verify.Text)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("两次密码不一样！"), true);
                return;
            }
            // Single quotes are doubled so a quote in the password or account name stays inside
            // the SQL string literal, and a null Username becomes an empty account name.
            String sql = "update users set 密码='" + tb_new.Text.Replace("'", "''") + "' where 账号='" + (user.Username ?? "").Replace("'", "''") + "'";

            int rowcount = conn.ExecuteSQL(sql);
            if (rowcount > 0)
            {
                // Updating the session copy keeps the next old-password check in step with the
                // stored row.
                user.Password = tb_new.Text;
                Session["login"] = user;
                String msg = "";
                msg += msgbox.show("修改密码成功！");
                conn.WriteLog((LoginUser)Session["login"], "修改密码成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
            }
            else
            {
                String msg = "";
                msg += msgbox.show("修改密码失败！");
                conn.WriteLog((LoginUser)Session["login"], "修改密码失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
            }
        }
    }
}

/*
 * Adds a print template for one bill type. Page_Load checks login and the "模板管理-添加" permission.
 * Button1_Click repeats that check and calls add. add validates the name and inserts the row, and
 * when the new template is marked default it clears the default flag on every other template of
 * that type.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace 进销存高级版.reports
{
    public partial class addTemplate : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool havepower = power.get(((LoginUser)Session["login"]).UserID, "模板管理-添加");
            if (!havepower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            
            string type = Request.QueryString["type"];
            string addStr = Server.HtmlDecode(Request.QueryString["addStr"]);
        }

        private void add()
        {
            string type = listType.SelectedValue;
            string name = templateName.Value;
            string moren = cb_default.Checked ? "1" : "0";
            // The content has its quotes doubled here. The name has its quotes doubled inside the
            // insert below.
            string content = templateContent.Value.Replace("'", "''");
            string typeSql = type.Replace("'", "''");

            // An empty name stops before anything is written.
            if (name == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("请填写模板名称"), true);
                return;
            }

            string sql = "insert into template (单据类型,模板名称,默认,模板内容) values ('{0}','{1}',{2},'{3}')";
            sql = string.Format(sql, new object[4] { typeSql, name.Replace("'", "''"), moren, content });
            int i = conn.ExecuteSQL(sql);
            string script = "";
            if (i > 0)
            {
                // Only a template saved as default triggers the clean-up of the other defaults.
                if (moren == "1")
                {
                    // The newest id for this type is taken to be the row just inserted. If it is
                    // 12, every other row of the type gets 默认=0, leaving 12 as the only default.
                    DataTable tempDT = conn.ExDataTable("select top 1 id from template where 单据类型='" + typeSql + "' order by id desc");
                    conn.ExecuteSQL("update template set 默认=0 where 单据类型='" + typeSql + "' and id<>" + tempDT.Rows[0][0]);
                }

                script += msgbox.show("添加模板成功!");
                // After success the page reloads addtemplate.aspx, giving an empty form.
                script += js.href("addtemplate.aspx");

                conn.WriteLog((LoginUser)Session["login"], "添加模板:" + name + " 成功!");

                ClientScript.RegisterStartupScript(this.GetType(), "", script, true);
            }
            else
            {
                script += msgbox.show("添加模板失败!");

                conn.WriteLog((LoginUser)Session["login"], "添加模板:" + name + " 失败!");

                ClientScript.RegisterStartupScript(this.GetType(), "", script, true);
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            // The early return in Page_Load does not stop this click event from firing, so login
            // and permission are checked again before add runs.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "模板管理-添加")) return;
            add();
        }
    }
}

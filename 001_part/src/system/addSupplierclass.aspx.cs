/*
 * Serves a form that inserts one row into the supplierclass table. Page_Load turns off caching
 * and, on each request, stops with a script alert when no user is in the session or the user lacks
 * the add permission for this category type. add_Click repeats both checks, requires a name and
 * fills a missing pinyin code. It then builds the insert with quotes doubled and reports success
 * or failure both to the browser and to the log.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace 进销存高级版.system
{
    public partial class addSupplierclass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            bool p_add = power.get((      (LoginUser)Session["login"]).UserID,"来往单位类别管理-添加"   );
            if (!p_add)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
        }

        /// <summary>
        /// Doubles each single quote, so a value like O'Neil becomes O''Neil inside the quoted SQL
        /// literal; null passes through as null.
        /// </summary>
        private static string sqlText(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // Returning from Page_Load does not stop the button event, so the login and permission
            // checks are repeated before writing.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "来往单位类别管理-添加"))
            {
                return;
            }
            if (tb_supplierclass.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("类别名称不能为空!!"), true);
                return;
            }
            string p = tb_py.Text;
            if (p == "")
            {
                p = PinYin2.getpystring(tb_supplierclass.Text);
            }
            int upid;
            // An empty or unparsable selection leaves upid at 0, and that 0 is written as the
            // parent.
            int.TryParse(DropDownList1.SelectedValue, out upid);
            string sql = "insert into supplierclass (全称,拼音码,编码,上级) values ('{0}','{1}','{2}',{3})";
            sql = string.Format(sql, sqlText(tb_supplierclass.Text), sqlText(p), sqlText(tb_code.Text), upid);
            int i = conn.ExecuteSQL(sql);
            if (i > 0)
            {
                string s = msgbox.show("添加成功!");
                s += js.frames_refresh();
                s += js.href("addsupplierclass.aspx");
                conn.WriteLog((LoginUser)Session["login"], "添加来往单位类别:" + tb_supplierclass.Text + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", s, true);
            }
            else
            {


                string err = msgbox.show("添加失败!");
                conn.WriteLog((LoginUser)Session["login"], "添加来往单位类别:" + tb_supplierclass.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", err, true);
            }
        }
    }
}

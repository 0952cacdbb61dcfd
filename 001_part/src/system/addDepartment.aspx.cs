/*
 * Adds a department row to the department table. Page_Load turns away requests that lack a Session
 * login or the 部门管理-添加 permission. On the first request it also fills DropDownList1 with existing
 * departments as parent choices. add_Click escapes each text box value with sqlstr and formats an
 * insert statement. It then reports the result through a registered client script and a
 * conn.WriteLog entry.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.system
{
    public partial class addDepartment : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response as not cacheable, so the login and permission checks below run
            // for each request rather than a stored copy being shown.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "部门管理-添加");
            if (!hasPower) { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true); return; }

           
            // Items are added only on the first request. On postbacks the list is restored from
            // view state, so adding them again would duplicate every entry.
            if (!IsPostBack)
            {
                DataTable dt = conn.ExDataTable("select id,全称 from department");
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                foreach (DataRow dr in dt.Rows)
                {
                    DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                }
            }

        }

        private static string sqlstr(string s)
        {
            // Doubles single quotes so the value fits inside a quoted SQL literal, e.g. O'Neil
            // becomes O''Neil. Null becomes an empty string.
            return s == null ? "" : s.Replace("'", "''");
        }

        protected void add_Click(object sender, EventArgs e)
        {
            if (tb_bm.Text == "") { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("部门名称不能为空!"), true); return; }
            string py = tb_py.Text;
            if (py == "") { py = PinYin2.getpystring(tb_bm.Text);  }

            string bmmc,bmbm, lxr, lxdh,cz, bz;
            bmmc = tb_bm.Text;bmbm = tb_code.Text; lxr = tb_fzr.Text; lxdh = tb_dh.Text;cz= tb_cz.Text; bz = tb_bz.Text;

            int sj;
            // If the value does not parse, sj is left at 0, the value of the blank first item. sj
            // goes into the statement unquoted, as a number for 上级.
            int.TryParse(DropDownList1.SelectedValue, out sj);

            string sql = "insert into department (全称,拼音码,编码,负责人,传真,电话号码,备注,上级) values ('{0}','{1}','{2}','{3}','{4}','{5}','{6}',{7})";
            // Arguments follow the column list, so 传真 gets cz and 电话号码 gets lxdh.
            sql = string.Format(sql,sqlstr(bmmc),sqlstr(py),sqlstr(bmbm),sqlstr(lxr),sqlstr(cz),sqlstr(lxdh),sqlstr(bz),sj);

            int iii = conn.ExecuteSQL(sql);
            if (iii > 0)
            {
                string cmd = msgbox.show("添加成功!");
                conn.WriteLog((LoginUser)Session["login"], "添加部门:" + bmmc + " 成功");
                cmd += js.frames_refresh();
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", cmd, true);
            }
            else
            {
                conn.WriteLog((LoginUser)Session["login"], "添加部门:" + bmmc + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("添加失败!"), true);
            
        }
        }
    }
}

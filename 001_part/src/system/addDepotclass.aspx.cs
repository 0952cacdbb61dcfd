/*
 * Adds a warehouse category row to depotclass, using the same flow as the department page.
 * Page_Load checks the Session login and the 仓库类别管理-添加 permission. On the first request it lists
 * existing categories in DropDownList1 as parent choices. add_Click repeats both checks and
 * inserts the escaped text with the chosen parent id. It then logs the outcome and registers a
 * message script.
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
    public partial class addDepotclass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-添加");
            if (!hasPower) { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true); return; }


            if (!IsPostBack)
            {
                DataTable dt = conn.ExDataTable("select id,全称 from depotclass");
                // Value 0 means no parent. add_Click writes it unquoted into 上级.
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                foreach (DataRow dr in dt.Rows)
                {
                    DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                }
            }
        }

        private static string sqlstr(string s)
        {
            return s == null ? "" : s.Replace("'", "''");
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // Returning early from Page_Load does not stop the click event from firing on a
            // postback. The login and permission checks are therefore repeated here, and the
            // handler quietly exits if either one fails.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-添加")) return;
            if (tb_depotclass.Text == "") { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("类别名称不能为空!!"), true); return; }
            string py = tb_py.Text;
            // With an empty 拼音码 box, the code is derived from the category name.
            if (py == "") { py = PinYin2.getpystring(tb_depotclass.Text); }
            int sj;
            // A selection that does not parse leaves sj at 0, the no-parent value.
            int.TryParse(DropDownList1.SelectedValue, out sj);
            string sql = "insert into depotclass (全称,拼音码,编码,上级) values ('{0}','{1}','{2}',{3})";
            sql = string.Format(sql, sqlstr(tb_depotclass.Text), sqlstr(py), sqlstr(tb_code.Text), sj);

            int iii =  conn.ExecuteSQL(sql);
            if (iii > 0)
            {
                string c = msgbox.show("添加成功!");
                conn.WriteLog((LoginUser)Session["login"], "添加仓库类别:" + tb_depotclass.Text + " 成功");
                // On success, the strings from js.frames_refresh and js.href are appended after
                // the message, so all three go out as one registered block.
                c += js.frames_refresh(); c += js.href("adddepotclass.aspx");
                ClientScript.RegisterClientScriptBlock(this.GetType(),"",c,true);
            }
            else
            {
                string c = msgbox.show("添加失败!");
                conn.WriteLog((LoginUser)Session["login"], "添加仓库类别:" + tb_depotclass.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", c, true);
            }
        }
    }
}

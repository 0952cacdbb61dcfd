/*
 * Edits one finance category. The first GET loads the record named by the "id" query value into
 * the text boxes, and fills the parent dropdown with the top-level categories. Save writes the
 * name, pinyin code, code and parent back to that id.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.account
{
    public partial class editaccountclass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool checkPower = power.get(((LoginUser)Session["login"]).UserID, "财务类别管理-修改");
            if (!checkPower)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            // The id is read again from the query on every request. A postback keeps the query
            // string, so add_Click sees the same id.
            ViewState["id"] = Request.QueryString["id"];
            if (!IsPostBack)
            {
                if (ViewState["id"] == null) { return; }
                int id;
                // An id that is not numeric becomes 0 and matches no record, so the text boxes
                // stay empty.
                int.TryParse(ViewState["id"].ToString(), out id);
                DataTable table = conn.ExDataTable("select * from accountclass where id=" + id);
                string parentClass = "";
                foreach (DataRow row in table.Rows)
                {
                    tb_accounttclass.Text = row["全称"].ToString();
                    tb_py.Text = row["拼音码"].ToString();
                    tb_code.Text = row["编码"].ToString();
                    parentClass = row["上级"].ToString();
                }
                table.Clear();
                // Only categories with 上级 0 are offered, so a category can only be placed under a
                // top-level category.
                table = conn.ExDataTable("select * from accountclass where 上级=0");
                foreach (DataRow row in table.Rows)
                {
                    DropDownList1.Items.Add(new ListItem(row["全称"].ToString(), row["id"].ToString()));
                }
                DropDownList1.SelectedValue=parentClass;
            }
        }
        protected void add_Click(object sender, EventArgs e)
        {
            // The check runs again here because Page_Load only registers an alert script and
            // returns, so the click handler would still run without it.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "财务类别管理-修改")) return;
            if (tb_accounttclass.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.show("类别名称不能为空!!"), true);
                return;
            }
            string py = tb_py.Text;
            // An empty pinyin field is filled from the category name with PinYin2.getpystring.
            if (py == "") { py = PinYin2.getpystring(tb_accounttclass.Text); }
            int id;
            int.TryParse(Convert.ToString(ViewState["id"]), out id);
            int parentId;
            int.TryParse(DropDownList1.SelectedValue, out parentId);
            string strSql = "update accountclass set 全称='{0}',拼音码='{1}',编码='{2}',上级={3} where id={4}";
            // Text values have their single quotes doubled, and the parent id and own id are
            // parsed as whole numbers before they are put into the SQL.
            strSql = string.Format(strSql, tb_accounttclass.Text.Replace("'", "''"), (py ?? "").Replace("'", "''"), tb_code.Text.Replace("'", "''"), parentId, id);
            int count = conn.ExecuteSQL(strSql);

            // An update that hits no rows, such as an id of 0, is reported as a failure.
            if (count > 0)
            {
                string str = msgbox.show("修改成功!");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改账务类别:" + tb_accounttclass.Text + " 成功");
                ClientScript.RegisterClientScriptBlock(GetType(), "", str, true);
            }
            else
            {
                string str = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改账务类别:" + tb_accounttclass.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(GetType(), "", str, true);
            }

        }
    }
}

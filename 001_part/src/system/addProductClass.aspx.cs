/*
 * Adds a product category under a chosen parent. The first GET checks login and the "产品类别管理-添加"
 * permission, then fills the parent list. add_Click repeats those checks on postback, validates
 * the name and fills in pinyin when it is blank. It then inserts the row and emits script that
 * shows the result, refreshes and reloads this page for the next entry.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;

namespace 进销存高级版.system
{
    public partial class addProductClass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //判断有登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "产品类别管理-添加");

            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            if (!IsPostBack)
            {
                DataTable dt = conn.ExDataTable("select id,全称 from productclass");

                // A blank entry with value "0" stands for top level, followed by every existing
                // category.
                DropDownList1.Items.Add(new ListItem(" ", "0"));
                foreach (DataRow dr in dt.Rows)
                {
                    DropDownList1.Items.Add(new ListItem(dr["全称"].ToString(), dr["id"].ToString()));
                }
            }
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // Page_Load's checks only register script and return, so the handler repeats them
            // before writing.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "产品类别管理-添加")) return;
            if (tb_productclass.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("类别名称不能为空!!"), true);
                return;
            }

            string py = tb_py.Text;
            if (py == "")
            {
                // A blank pinyin field is generated from the category name.
                py = PinYin2.getpystring(tb_productclass.Text);
            }
            int upID;
            // The parent id must parse as an integer because it goes unquoted into the insert.
            if (!int.TryParse(DropDownList1.SelectedValue, out upID))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("添加失败!"), true);
                return;
            }
            // Quotes in the text fields are doubled so each value stays inside its literal.
            string sql = string.Format("insert into productclass (全称,拼音码,编码,上级) values ('{0}','{1}','{2}',{3})", tb_productclass.Text.Replace("'", "''"), py.Replace("'", "''"), tb_code.Text.Replace("'", "''"), upID);
            int i = conn.ExecuteSQL(sql);
            if (i > 0)
            {
                string s = msgbox.show("添加成功!");
                s += js.frames_refresh();
                // The reload returns the form to its empty first-load state, with the new category
                // now in the parent list.
                s += js.href("addproductclass.aspx");
                conn.WriteLog((LoginUser)Session["login"], "添加产品类别:" + tb_productclass.Text + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", s, true);
            }
            else
            {
                string ss = msgbox.show("添加失败!");
                conn.WriteLog((LoginUser)Session["login"], "添加产品类别:" + tb_productclass.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", ss, true);
            }
        }
    }
}

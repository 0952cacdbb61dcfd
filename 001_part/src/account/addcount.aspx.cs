/*
 * Builds and handles a page for adding one finance entry. Page_Load checks the session login and
 * the "财务管理-添加" right, then fills dr_class with each top-level class followed by its direct
 * children, and fills dr_bank. add_Click checks both again and asks getBigClass whether the chosen
 * class falls under 收入类 or 支出类. It then signs the amount, inserts the row with 状态 0, and returns
 * client script that reports the result and reloads addaccount.aspx.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.account
{
    public class addcount : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected DropDownList dr_class;
        protected DropDownList dr_bank;
        protected TextBox tb_money;
        protected TextBox tb_remarks;
        protected Button add;

        protected void Page_Load(object sender, EventArgs e)
        {
            //判断是否登录
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                // Returning here leaves both dropdowns empty, so the form has nothing to pick.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-添加");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            DataTable dt1 = conn.ExDataTable("select * from accountclass where 上级=0");
            foreach (DataRow item1 in dt1.Rows)
            {

                dr_class.Items.Add(new ListItem(item1["全称"].ToString(), item1["id"].ToString()));
                // Children are added right after their parent, so each sub-class is listed under
                // its top-level class. Only one level below the top is loaded.
                loadUDr(item1["id"].ToString());
            }
            dt1.Clear();
            // Sorting by 默认 descending puts the default bank first, so it is the initial
            // selection.
            dt1 = conn.ExDataTable("select 全称,ID from bank order by 默认 desc");
            foreach (DataRow item2 in dt1.Rows)
            {
                dr_bank.Items.Add(new ListItem(item2["全称"].ToString(), item2["id"].ToString()));
            }
        }


        /// <summary>
        /// Adds the direct children of one class to dr_class, each prefixed with a tree glyph. The
        /// counter i is compared with the row count so only the last child gets └; for three
        /// children the prefixes are ├, ├, └.
        /// </summary>
        private void loadUDr(string uid)
        {
            DataTable dt1 = conn.ExDataTable("select * from accountclass where 上级=" + uid);
            int i = 1;
            string k = "";
            foreach (DataRow item1 in dt1.Rows)
            {
                if (i == dt1.Rows.Count)
                {
                    k = "└";
                }
                else
                {
                    k = "├";
                }
                dr_class.Items.Add(new ListItem(k + item1["全称"], item1["id"].ToString()));
                i++;
            }
        }

        protected void add_Click(object sender, EventArgs e)
        {
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "财务管理-添加")) return;
            // A top-level entry whose text is exactly 收入类 or 支出类 is refused silently, with no
            // message or insert.
            if (dr_class.SelectedItem.Text == "收入类" || dr_class.SelectedItem.Text == "支出类")
            {
                return;
            }
            LoginUser loginUser = (LoginUser)Session["login"];
            string big = getBigClass(dr_class.SelectedValue);
            string m = this.tb_money.Text;
            decimal money;
            if (!decimal.TryParse(m, out money))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("添加失败!") + js.href("addaccount.aspx"), true);
                return;
            }
            // Invariant culture keeps a dot as the decimal separator, so the number stays a valid
            // SQL literal whatever the server culture is.
            m = money.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (big == "支出类")
            {
                // Expense amounts are stored negative. For example, 150.5 under an expense class
                // becomes -150.5.
                m = (-money).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            string sqlStr = "insert into account (账务类别,银行账户,操作用户,备注,金额,状态,大类) values ({0},{1},'{2}','{3}',{4},{5},'{6}')";
            // Apostrophes in the remarks are doubled so the text stays inside its quoted literal.
            // The char '0' formats as 0 for 状态.
            sqlStr = string.Format(sqlStr, dr_class.SelectedValue, dr_bank.SelectedValue, loginUser.Username, tb_remarks.Text.Replace("'", "''"), m, '0', big);
            int r = conn.ExecuteSQL(sqlStr);


            if (r > 0)
            {
                string newId = "";


                DataTable dt1 = conn.ExDataTable("select 直接审核 from config");


                bool autoShenhe = false;


                if (dt1.Rows.Count > 0)
                {
                    // Without a config row, autoShenhe stays false and no auto audit is requested.
                    autoShenhe = (bool)dt1.Rows[0]["直接审核"];
                }
                dt1.Clear();


                // Takes the highest id in account as the id of the row just inserted.
                dt1 = conn.ExDataTable("select top 1 id from account order by id desc");
                if (dt1.Rows.Count > 0)
                {
                    newId = dt1.Rows[0][0].ToString();
                }
                string scStr = "";
                // When auto audit is on, the browser is sent a jQuery GET to account.aspx with
                // type=shenhe, auto=auto and the new id, run as script. This is sent before the
                // success alert and redirect.
                if (autoShenhe)
                {
                    scStr += "$.ajax({";
                    scStr += "type: 'GET',";
                    scStr += "url: 'account.aspx?type=shenhe&auto=auto&id='+" + newId + ",";
                    scStr += "cache: false,";
                    scStr += "dataType: 'script'";
                    scStr += "});";
                }


                scStr += msgbox.show("添加成功!");
                scStr += js.href("addaccount.aspx");
                scStr += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "添加账务成功!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", scStr, true);
            }
            else
            {
                string scStr = "";
                scStr += msgbox.show("添加失败!");
                scStr += js.href("addaccount.aspx");
                conn.WriteLog((LoginUser)Session["login"], "添加账务失败!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", scStr, true);
            }


        }

        /// <summary>
        /// Returns 收入类 when the class's 上级 is 1, and 支出类 for any other parent value, including 0
        /// for a top-level class. It returns an empty string for an empty id or an unknown id, and
        /// such an amount then keeps its sign.
        /// </summary>
        private string getBigClass(string smallclassID)
        {
            if (smallclassID == "")
            {
                return "";
            }

            DataTable dt1 = conn.ExDataTable("select 上级 from accountclass where id=" + smallclassID);
            if (dt1.Rows.Count > 0)
            {
                if (dt1.Rows[0][0].ToString() == "1")
                {
                    return "收入类";
                }
                else
                {
                    return "支出类";
                }
            }
            return "";

        }
    }
}

/*
 * Reads and saves the settings kept in the config table. A first GET fills the company name and
 * the flag check boxes from the first row. A request with type=edit takes a θ-separated string,
 * turns it into one update of every setting, and returns only the alert script. Both paths require
 * a login and the 系统参数设置-修改 right.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace 进销存高级版.system
{
    public class config : Page
    {
        protected HtmlForm form1;
        protected TextBox companyName;
        protected CheckBox cb_vry;
        protected CheckBox cb_post1;
        protected CheckBox cb_post2;
        protected CheckBox cb_trace1;
        protected CheckBox cb_trace2;
        protected CheckBox cb_depot;
        protected CheckBox cb_shenhe;
        protected CheckBox cb_print;
        protected CheckBox cb_recode;
        protected CheckBox cb_recode2;
        protected CheckBox cb_stock;
        protected CheckBox cb_account;
        protected CheckBox cb_credit;
        protected CheckBox cb_showStock;

        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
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
            // This branch runs before the form logic and ends the response, so only the script
            // text is returned.
            if (type == "edit")
            {
                string str = Request.QueryString["str"];
                Response.Write(edit(str));
                Response.End();
                return;
            }
            // The boxes are filled only on the first load so that a postback keeps the values the
            // user changed.
            if (!IsPostBack)
            {
                DataTable dt = conn.ExDataTable("select * from config");
                if (dt.Rows.Count > 0)
                {
                    companyName.Text = dt.Rows[0]["公司名称"].ToString();
                    // Each flag is cast straight to bool, so the columns must be bit values
                    // without nulls.
                    cb_vry.Checked = (bool)dt.Rows[0]["登录验证码"];
                    cb_post1.Checked = (bool)dt.Rows[0]["滚动公告"];
                    cb_post2.Checked = (bool)dt.Rows[0]["弹出公告"];
                    cb_trace1.Checked = (bool)dt.Rows[0]["价格跟踪"];
                    cb_trace2.Checked = (bool)dt.Rows[0]["折扣跟踪"];
                    cb_depot.Checked = (bool)dt.Rows[0]["仓库权限"];
                    cb_shenhe.Checked = (bool)dt.Rows[0]["直接审核"];
                    cb_print.Checked = (bool)dt.Rows[0]["直接打印"];
                    cb_stock.Checked = (bool)dt.Rows[0]["库存报警"];
                    cb_account.Checked = (bool)dt.Rows[0]["超期往来账报警"];
                    cb_credit.Checked = (bool)dt.Rows[0]["信用额度报警"];
                    cb_recode.Checked = (bool)dt.Rows[0]["允许条形码重复"];
                    cb_recode2.Checked = (bool)dt.Rows[0]["允许编码重复"];
                }
            }
        }

        private string edit(string addStr)
        {
            // Element 0 is the company name and elements 1 to 13 feed {1} to {13} in update order,
            // for example "Nameθtrueθfalse…". This order differs from the load order above: the
            // two 允许 flags come before the three alarms. Fewer than 14 parts throws when the
            // update is formatted.
            string[] arrStr = addStr.Split('θ');
            for (int i = 1; i < arrStr.Length; i++)
            {
                // Only the exact text "true" becomes 1; "True" or anything else becomes 0.
                arrStr[i] = (arrStr[i] == "true") ? "1" : "0";
            }
            // The update has no where clause, so it rewrites every row of config; result is
            // positive whenever the table has a row.
            string sql = "update config set 公司名称='{0}',登录验证码={1},滚动公告={2},弹出公告={3},价格跟踪={4},折扣跟踪={5},仓库权限={6},直接审核={7},直接打印={8},允许条形码重复={9},允许编码重复={10},库存报警={11},超期往来账报警={12},信用额度报警={13}";
            sql = string.Format(sql, arrStr[0].Replace("'", "''"), arrStr[1], arrStr[2], arrStr[3], arrStr[4], arrStr[5], arrStr[6], arrStr[7], arrStr[8], arrStr[9], arrStr[10], arrStr[11], arrStr[12], arrStr[13]);
            int result = conn.ExecuteSQL(sql);
            if (result > 0)
            {
                string msg = msgbox.show("修改成功!");
                conn.WriteLog((LoginUser)Session["login"], "修改系统设置成功!");
                return msg;
            }
            else
            {
                string msg = msgbox.show("修改失败!");
                conn.WriteLog((LoginUser)Session["login"], "修改系统设置失败");
                return msg;
            }
        }
    }
}

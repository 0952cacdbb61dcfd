/*
 * Adds one row to the bank table. Page_Load only checks that a login session exists and that the
 * user holds the 银行管理-添加 right. add_Click repeats both checks, validates the name and the amount,
 * and inserts the row. When the default box is ticked, it also clears 默认 on every other bank row.
 * Each outcome is reported by registering client script built from msgbox and js, and is written
 * to the log through conn.WriteLog.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace 进销存高级版.account
{
    public class addbank : Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected TextBox tb_bank;
        protected TextBox tb_money;
        protected TextBox tb_py;
        protected TextBox tb_code;
        protected CheckBox cb_moren;
        protected CheckBox cb_stop;
        protected TextBox tb_remarks;
        protected Button add;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Sends no-cache headers so browsers and proxies do not reuse this response.
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                // Without a session the alert is registered and Page_Load returns early, but the
                // controls still render and a click can still post back, so add_Click has to
                // repeat the same checks.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "银行管理-添加");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
        }

        protected void add_Click(object sender, EventArgs e)
        {
            // An early return in Page_Load does not stop the click event from running, so the
            // session and the right are checked again here. This path fails silently because
            // Page_Load has already registered the message.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "银行管理-添加"))
            {
                return;
            }
            // Only an exactly empty name is rejected; a name made only of spaces passes.
            if (tb_bank.Text == "")
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("银行名称不能为空!"), true);
                return;
            }
            double money;
            // Parses with the server's current culture; empty or non-numeric text such as "abc"
            // shows the format message and nothing is inserted.
            if (!double.TryParse(tb_money.Text, out money))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("金额格式不正确!"), true);
                return;
            }
            // Placeholders {3}, {4} and {5} are numeric and stay unquoted; the text fields go
            // between single quotes.
            string sql = "insert into bank (全称,拼音码,编码,金额,停用,默认,备注) values ('{0}','{1}','{2}',{3},{4},{5},'{6}')";
            // Single quotes in text are doubled so they stay inside their literals. The amount is
            // written with the invariant culture, so 1234.5 always appears as 1234.5 and never as
            // 1234,5. The two check boxes become 1 or 0.
            sql = string.Format(sql, tb_bank.Text.Replace("'", "''"), tb_py.Text.Replace("'", "''"), tb_code.Text.Replace("'", "''"), money.ToString(CultureInfo.InvariantCulture), (cb_stop.Checked) ? 1 : 0, (cb_moren.Checked) ? 1 : 0, tb_remarks.Text.Replace("'", "''"));
            int result = conn.ExecuteSQL(sql);
            if (result > 0)
            {
                if (cb_moren.Checked)
                {
                    // Treats the highest id as the row that was just inserted, which holds only
                    // while ids grow with each insert.
                    DataTable tabid = conn.ExDataTable("select top 1 id from bank order by id desc");
                    // Resets 默认 on every other row so that only the new row keeps the flag. For
                    // example, inserting id 7 as default clears the flag on ids 1 to 6.
                    conn.ExecuteSQL("update bank set 默认=0 where id<>" + tabid.Rows[0][0]);
                }
                string msg = msgbox.show("添加成功!");
                // Appends js.frames_refresh() to the alert so both run in the same script block.
                msg += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "添加银行:" + tb_bank.Text + " 成功");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
            }
            else
            {
                string msg = msgbox.show("添加失败!");
                msg += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "添加银行:" + tb_bank.Text + " 失败");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
            }
        }
    }
}

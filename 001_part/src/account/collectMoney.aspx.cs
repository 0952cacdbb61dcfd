/*
 * Records a payment against one expense record for a logged-in user who holds the 应收账务-收款
 * permission. On first load it fills the bank list and pre-fills the amount with 成交金额 minus 收款金额
 * for the listNum in the query string. On save it checks that balance again and then inserts an
 * account row. The listNum is carried from load to postback in the l_listNum literal, so the save
 * path reads it there and not from the query string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
namespace 进销存高级版.account
{
    public partial class collectMoney : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response as not cacheable, so the browser fetches the page again each time
            // instead of showing a stored copy.
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //判断是否登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //判断权限
            if (!power.get(((LoginUser)Session["login"]).UserID, "应收账务-收款"))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            string listNum = Request.QueryString["listNum"];
            if (!IsPostBack)
            {
                l_listNum.Text = listNum;
                DataTable dt = conn.ExDataTable("select id,全称 from bank order by 默认 desc");
                // When no bank exists, the alert and redirect script is registered but the method
                // keeps going, and the dropdown stays empty.
                if (dt.Rows.Count == 0)
                {
                    string msg = msgbox.show("请添加银行!");
                    msg += js.href("../account/bank.aspx");
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
                }
                foreach (DataRow dr1 in dt.Rows)
                {
                    dr_bank.Items.Add(new ListItem(dr1["全称"].ToString(), dr1["id"].ToString()));
                }
                dt.Clear();
                //取欠款金额
                dt = conn.ExDataTable("select 成交金额,收款金额 from expense where 单号='" + (listNum ?? "").Replace("'", "''") + "'");
                if (dt.Rows.Count > 0)
                {
                    // For example, 成交金额 1000 and 收款金额 300 give "700". That text goes into both the
                    // editable box and the hidden maxMoney field.
                    string str = ((double)dt.Rows[0]["成交金额"] - (double)dt.Rows[0]["收款金额"]).ToString();
                    tb_money.Text = str;
                    maxMoney.Value = str;
                }
                
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            // An early return in Page_Load does not stop ASP.NET from raising this click event, so
            // the session and permission are tested again here.
            if (Session["login"] == null || !power.get(((LoginUser)Session["login"]).UserID, "应收账务-收款")) return;
            //验证            
            if (tb_money.Text == "")
            {
                string js = msgbox.show("支付金额不能为空!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js, true);
                return;
            }
            double paid = 0;
            try
            {
                paid = Convert.ToDouble(tb_money.Text);
            }
            catch (Exception)
            {
                string js = msgbox.show("支付金额只能为数字!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js, true);
                return;
            }
            // The balance is read again from the database instead of from maxMoney or the text
            // box, so any payment recorded since the page loaded is counted. A missing row is
            // treated the same as an amount that is too large.
            DataTable debt = conn.ExDataTable("select 成交金额-收款金额 from expense where 单号=@listNum", new SqlParameter("@listNum", l_listNum.Text));
            if (debt.Rows.Count == 0 || paid > Convert.ToDouble(debt.Rows[0][0]))
            {
                string js = msgbox.show("支付金额不能超过欠款金额!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js, true);
                return;
            }
            // This check runs after the balance check. For example, -5 against a balance of 700
            // passes the first test and is rejected here.
            if (paid <= 0)
            {
                string js = msgbox.show("支付金额不能少于或等于0!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js, true);
                return;
            }
            //保存SQL
            string listNum = l_listNum.Text.Replace("'", "''");
            string SQL = "insert into account (大类,账务类别,银行账户,操作用户,操作时间,金额,备注,状态,单号,欠款) values ('{0}',{1},{2},'{3}','{4}',{5},'{6}',{7},'{8}',{9})";
            DateTime date = DateTime.Now;
            SQL = string.Format(SQL, "收入类", "8", dr_bank.SelectedValue, ((LoginUser)Session["login"]).Username, date, tb_money.Text, "收取欠款,对应单号:" + listNum, "0", listNum, "1");
            int count = conn.ExecuteSQL(SQL);
            if (count > 0)
            {
                // The same date value used in the insert is reused here, so the new row can be
                // found by 单号 plus 操作时间. Its id feeds the approval link below, and dt.Rows[0]
                // needs that lookup to return a row.
                SQL = "select id from account where 单号='" + listNum + "' and 操作时间='" + date + "'";
                DataTable dt = conn.ExDataTable(SQL);
                string msg = msgbox.show("<div style='padding:5px;'>收款单成功添加到财务管理。</div><div style='padding:5px;'>等待审核中...</div><div style='padding:5px;'><a href=\\\"javascript:void(0)\\\" onclick=\\\"window.top.shenhenow('" + dt.Rows[0][0] + "')\\\">点击立即审核</a></div>");
                msg += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "开收款单成功!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msg, true);
            }
            else
            {
                string js = msgbox.show("开收款单失败!");
                conn.WriteLog((LoginUser)Session["login"], "开收款单失败!");
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", js, true);
            }
        }
    }
}

/*
 * Serves the list page for expense records of 类型 2, which the permission and log texts call 采购退货.
 * Page_Load first checks the session and the 采购退货-查询 permission, then dispatches on the type query
 * value to one handler. That handler's string result is written to the response before
 * Response.End. The refresh branch turns query values into a SQL filter, which createTD pages and
 * renders as HTML rows with totals. shenhe, zuofei and hongchong move a record's 状态 between 0, 1,
 * 2 and 3; shenhe and hongchong change bank, account, stock and supplier rows inside one
 * transaction, in opposite directions. Small lookup helpers map ids to display names, or search
 * text to id lists.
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
using System.Xml.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace 进销存高级版.sell
{
    public partial class backfactory : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the response as not cacheable, so each request with the same query string
            // reaches the server and reflects the current state of the records.
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Without a login only the redirecting script is registered and the dispatcher below
            // is skipped. A logged-in user without the query permission is stopped the same way.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            else
            {
                bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "采购退货-查询");
                if (!hasPower)
                {
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                    return;
                }
            }



            // type selects the action. Every recognised branch writes its result and ends the
            // response, so only a request without a matching type goes on to render the page
            // itself.
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];//where 参数值,  //where 传递的参数名,
                string pagesize = Request.QueryString["pagesize"];  //pagesize 每页行数
                string page = Request.QueryString["page"]; //page 当前页数
                string startDate = Request.QueryString["startDate"];
                string endDate = Request.QueryString["endDate"];
                string dateType = Server.HtmlDecode(Request.QueryString["dateType"]);
                // Defaults give 15 rows per page and the first page when the client sends nothing.
                if (string.IsNullOrEmpty(pagesize)) pagesize = "15";
                if (string.IsNullOrEmpty(page)) page = "1";
                // Page numbers are 1-based, so a page of 0 is treated as the first page.
                if (page == "0") page = "1";
                string whereSql = "";
                // The date range is used only when dateType is a single word, because it is placed
                // in the SQL as a column name. Style 120 cut to char(10) compares yyyy-mm-dd text,
                // so both bounds are whole days and the end day is included. The clause ends in
                // "and", which each branch below completes with exactly one condition.
                if (startDate != "" && endDate != "" && isField(dateType))
                {
                    whereSql = " convert(char(10)," + dateType + ",120) >='" + safeSql(startDate) + "' and convert(char(10)," + dateType + ",120) <='" + safeSql(endDate) + "' and ";
                }
                // whereName id adds no real filter; 1=1 only completes the pending "and".
                if (whereName == "id") whereSql += " 1=1";
                else if (whereName == "商品名称" || whereName == "条形码" || whereName == "商品编码")
                {
                    // Product name, barcode and code are stored on the line items. getDetail
                    // therefore finds the sheet numbers whose lines match, and the record is
                    // filtered by 单号 IN that list.
                    string ids = getDetail(whereName, where);
                    whereSql += "单号 in (" + ids + ")";
                }
                else if (whereName == "支付银行")
                {
                    // An empty id list only comes from empty search text and means no filter. A
                    // search with no match returns -1, which keeps the IN list well formed. For
                    // example, a bank search matching ids 3 and 7 adds "支付银行 in (3,7)".
                    string bankIDs = getBankID(where);
                    if (bankIDs != "") whereSql += " 支付银行 in (" + bankIDs + ")";
                    else whereSql += " 1=1";

                }
                else if (whereName == "往来单位")
                {
                    // Same pattern as the bank search, using supplier names.
                    string supplierIDs = getSupplierID(where);
                    if (supplierIDs != "") whereSql += " 往来单位 in (" + supplierIDs + ")";
                    else whereSql += " 1=1";
                }
                else if (whereName == "制单人")
                {
                    // Matches on user account names and compares the resulting ids with 制单人.
                    string usersIDs = getUsersID(where);
                    if (usersIDs != "") whereSql += " 制单人 in (" + usersIDs + ")";
                    else whereSql += " 1=1";
                }
                else if (whereName == "出货仓库")
                {
                    // Same pattern, using warehouse names.
                    string depotIDs = getDepotID(where);
                    if (depotIDs != "") whereSql += " 出货仓库 in (" + depotIDs + ")";
                    else whereSql += " 1=1";
                }
                else if (whereName == "业务员")
                {
                    // 业务员 also holds a user id, so the same user-name lookup serves it.
                    string usersIDs = getUsersID(where);
                    if (usersIDs != "") whereSql += " 业务员 in (" + usersIDs + ")";
                    else whereSql += " 1=1";
                }
                else if (whereName == "状态")
                {
                    // 状态 is inserted without quotes, so it is compared only when the text parses
                    // as a whole number; otherwise the status filter is dropped.
                    if (isNumber(where)) whereSql += " 状态 =" + where;
                    else whereSql += " 1=1";
                }
                else whereSql += where != "" && isField(whereName) ? (whereName + " like '%" + safeSql(where) + "%'") : " 1=1";
                // Always added last, so the list and its per-condition totals only ever cover 类型 2
                // records.
                whereSql += " and 类型=2";
                // Pages the expense table by id with orderType true. Convert.ToInt32 needs
                // pagesize and page to be numeric text.
                Response.Write(createTD("expense", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, whereSql));
                Response.End();
            }
            else if (type == "getSelect")
            {
                // Returns the option list for the search-field selector; its values come back as
                // whereName on refresh.
                Response.Write(getSearchDr());
                Response.End();
            }
            else if (type == "shenhe")
            {
                // The id is passed on unchecked; each handler validates it with isNumber before it
                // goes into SQL.
                string id = Request.QueryString["id"];
                Response.Write(shenhe(id));
                Response.End();
            }
            else if (type == "zuofei")
            {
                string id = Request.QueryString["id"];
                Response.Write(zuofei(id));
                Response.End();
            }
            else if (type == "hongchong")
            {
                string id = Request.QueryString["id"];
                Response.Write(hongchong(id));
                Response.End();
            }
            else if (type == "detail")
            {
                string id = Request.QueryString["id"];
                Response.Write(loadDetail(id));
                Response.End();
            }
            else if (type == "delete")
            {
                // Takes no id: delete works on all records older than its cut-off.
                Response.Write(delete());
                Response.End();
            }
            else if (IsPostBack) return;
        }

        /// <summary>
        /// Returns an HTML table of the line items for the record with this id, or an empty string
        /// when the id is not numeric. Lines are tied to the record by 单据编号 = 单号. Each line is also
        /// joined to the unit of its product whose 换算比率 equals its 单位比率, so a line with no such
        /// unit row does not appear.
        /// </summary>
        private string loadDetail(string ID)
        {
            if (!isNumber(ID)) return "";
            DataTable dt = conn.ExDataTable("select a.*,c.单位名称 单位 from expenseDetail a,expense b,unit c where b.id=" + ID + " and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率");
            StringBuilder strb = new StringBuilder();
            strb.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            strb.Append("<thead>");
            strb.Append("<tr>");
            strb.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            strb.Append("商品编码");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("条形码");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("商品名称");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("单位");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("规格");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("退货单价");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("数量");
            strb.Append("</th>");
            strb.Append("<th tip=\"按百份比计算\">");
            strb.Append("折扣率");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("折后单价");
            strb.Append("</th>");
            strb.Append("<th>");
            strb.Append("小计");
            strb.Append("</th>");
            strb.Append("<th class=\"none\">");
            strb.Append("备注");
            strb.Append("</th>");
            strb.Append("</tr>");
            strb.Append("</thead>");
            strb.Append("<tbody>");
            // je sums 小计 for the footer, unboxing each value as double. A record with no lines
            // shows a total of 0.
            double je = 0;
            foreach (DataRow row in dt.Rows)
            {
                strb.Append("<tr class=\"Detail\">");
                strb.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                // Text columns are HTML-encoded; price, quantity, discount and subtotal are
                // appended as they come back.
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["商品编码"])));
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["条形码"])));
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["商品名称"])));
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["单位"])));
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["规格"])));
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(row["单价"]);
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(row["数量"]);
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(row["折扣率"]);
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(row["折后单价"]);
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(row["小计"]);
                strb.Append("</td>");
                strb.Append("<td>&nbsp;");
                strb.Append(HttpUtility.HtmlEncode(Convert.ToString(row["备注"])));
                strb.Append("</td>");
                strb.Append("</tr>");
                je += (double)row["小计"];
            }
            strb.Append("</tbody>");
            // Eight empty cells put 合计 under 折后单价 and the total under 小计. The trailing empty cell
            // keeps the footer at the header's eleven columns.
            strb.Append("<tfoot>");
            strb.Append("<tr>");
            strb.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("合计:");
            strb.Append("</td>");
            strb.Append("<td>&nbsp;");
            strb.Append(je);
            strb.Append("</td>");
            strb.Append("<td>");
            strb.Append("&nbsp;");
            strb.Append("</td>");
            strb.Append("</tr>");
            strb.Append("</tfoot>");
            strb.Append("</table>");
            return strb.ToString();


        }
        /// <summary>
        /// Approves a record that is still in 状态 0 and moves it to 1. It adds 收款金额 to the paying
        /// bank account and inserts a matching income row into account. It also takes the returned
        /// quantities out of warehouse stock and adds the unpaid part to the supplier's 累计应收款. The
        /// result is a message built by msgbox.show; refresh(); is appended on success unless the
        /// auto query value is "auto".
        /// </summary>
        private string shenhe(string id)
        {
            // Covers a session that expired between page load and this call. The failure is logged
            // under a placeholder user with UserID -1, since there is no logged-in user to record.
            if (Session["login"] == null)
            {
                string message = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser mLoginUser = new LoginUser();
                mLoginUser.IP = "未知";
                mLoginUser.Username = "未知";
                mLoginUser.UserID = "-1";
                conn.WriteLog(mLoginUser, "将ID:" + id + " 的采购退货单审核失败!登录超时或未登录!");
                return message;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "采购退货-审核");
            if (!hasPower) return msgbox.show("您没有这个权限!");
            // A non-numeric id is refused here because it is concatenated into every statement
            // below.
            if (!isNumber(id)) return msgbox.show("审核失败!");
            SqlConnection conn1 = conn.GetConnection();
            conn1.Open();

            SqlCommand comm1 = new SqlCommand();
            // A named transaction, rolled back by the same name in the catch. Every statement
            // issued through comm1 belongs to it.
            SqlTransaction tran = conn1.BeginTransaction("transaction");
            comm1.Connection = conn1;
            comm1.Transaction = tran;
            // The header is read through conn.ExDataTable rather than comm1, so the read is
            // outside the transaction. Rows[0] requires that a record with this id exists.
            string strSql = "select 单号,支付银行,收款金额,出货仓库,成交金额,往来单位 from expense where id=" + id;
            DataTable dtSp = conn.ExDataTable(strSql);
            string bankID = dtSp.Rows[0]["支付银行"].ToString();
            string cash = dtSp.Rows[0]["收款金额"].ToString();
            string sheetNo = dtSp.Rows[0]["单号"].ToString();
            string depotID = dtSp.Rows[0]["出货仓库"].ToString();
            string totalMoney = dtSp.Rows[0]["成交金额"].ToString();
            string supplierID = dtSp.Rows[0]["往来单位"].ToString();
            // 成交金额 minus 收款金额 is the part not settled in cash. For example, 500 and 300 give 200,
            // which the supplier update adds to 累计应收款.
            double totalSubCash = Convert.ToDouble(totalMoney) - Convert.ToDouble(cash);
            dtSp.Clear();
            strSql = "select 商品ID,单位比率,折后单价,数量 from expenseDetail where 单据编号='" + safeSql(sheetNo) + "'";
            dtSp = conn.ExDataTable(strSql);
            List<purchaseClass> pcClass = new List<purchaseClass>();
            // Each line's discounted price, quantity, unit ratio and product id are collected
            // here. The stock updates inside the transaction work from this list rather than
            // reading the lines again.
            foreach (DataRow row in dtSp.Rows)
            {
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(row["折后单价"]);
                pc.数量 = Convert.ToDouble(row["数量"]);
                pc.单位比率 = Convert.ToDouble(row["单位比率"]);
                pc.商品ID = row["商品ID"].ToString();
                pcClass.Add(pc);
                // Adds an empty stock row for any product this warehouse has never held, so the
                // later UPDATE on stock has a row to change. Both the count and the insert go
                // through conn, not comm1, so they are not part of the transaction.
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pc.商品ID + " and 仓库=" + depotID) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pc.商品ID + "," + depotID + ")");
                }
            }

            try
            {
                // The 状态=0 condition is the guard. A record that was already approved, voided or
                // reversed updates no rows, and the method returns before Commit, so nothing
                // written on comm1 is kept once the connection closes.
                strSql = "update expense set 状态=1 where 状态=0 and  id = " + id;
                comm1.CommandText = strSql;
                if (comm1.ExecuteNonQuery() == 0) return msgbox.show("已经审核过了!");
                //更新银行帐户余额
                strSql = string.Format("update bank set 金额=金额+({0}) where id={1}", cash, bankID);
                comm1.CommandText = strSql;
                comm1.ExecuteNonQuery();
                //写入账户信息表
                string userName = ((LoginUser)Session["login"]).Username;
                // Records the refund as an income row with 状态 1 tied to this sheet number;
                // hongchong later finds the row by that 单号.
                strSql = "insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('收入类',5,{0},'{1}',{2},'{3}',1,'{4}')";
                strSql = string.Format(strSql, bankID, safeSql(userName), cash, safeSql("采购退货,对应单号:" + sheetNo), safeSql(sheetNo));
                comm1.CommandText = strSql;
                comm1.ExecuteNonQuery();
                //更新库存数量
                foreach (purchaseClass pc in pcClass)
                {
                    // 数量 and 历史数量 fall by quantity times 单位比率, which converts to the base unit,
                    // while 历史金额 falls by 折后单价 × 数量. For example, 3 boxes at ratio 12 and price 10
                    // remove 36 units and 30 in value.
                    strSql = "update stock set 数量=数量-{0},历史数量=历史数量-{0},历史金额=历史金额-{1} where 商品ID={2} and 仓库={3}";
                    strSql = string.Format(strSql, pc.数量 * pc.单位比率, pc.单价 * pc.数量, pc.商品ID, depotID);
                    comm1.CommandText = strSql;
                    comm1.ExecuteNonQuery();
                }
                //更新往来单位往来金额
                if (totalSubCash != 0)
                {
                    strSql = "update supplier set 累计应收款=累计应收款+" + totalSubCash + " where id=" + supplierID;
                    comm1.CommandText = strSql;
                    comm1.ExecuteNonQuery();
                }
                // Commit comes only after all writes; an exception anywhere before it, or in
                // Commit itself, reaches the catch and the rollback.
                tran.Commit();

                // A caller passing auto=auto gets an empty string back, with no message and no
                // refresh script.
                string auto = Request.QueryString["auto"];
                string message = "";
                if (auto != "auto")
                {
                    message = msgbox.show("审核成功!");
                    message += "refresh();";
                }
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单审核成功!");
                return message;
            }
            catch (Exception)
            {
                // Undoes everything issued through comm1; the stock rows added outside the
                // transaction are not affected.
                tran.Rollback("transaction");
                string message = msgbox.show("审核失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单审核失败!");
                return message;
            }
            finally
            {
                // Runs after commit, after rollback and after the early return alike, so the
                // connection is always closed.
                conn1.Close();
            }
        }

        /// <summary>
        /// Reverses an approved record by moving 状态 from 1 to 3 and undoing each effect of shenhe.
        /// It takes 收款金额 back out of the bank account and marks the sheet's account rows 状态 3
        /// instead of deleting them. It also adds the quantities back to stock and subtracts the
        /// unpaid part from 累计应收款. The amounts are recomputed from the current header and lines
        /// using the same formulas as shenhe.
        /// </summary>
        private string hongchong(string id)
        {
            if (Session["login"] == null)
            {
                string message = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser mLoginUser = new LoginUser();
                mLoginUser.IP = "未知";
                mLoginUser.Username = "未知";
                mLoginUser.UserID = "-1";
                conn.WriteLog(mLoginUser, "将ID:" + id + " 的采购退货单红冲失败!登录超时或未登录!");
                return message;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "采购退货-红冲");
            if (!hasPower) return msgbox.show("您没有这个权限!");
            // As in shenhe, a non-numeric id is refused because it is concatenated into SQL.
            if (!isNumber(id)) return msgbox.show("红冲失败!");
            SqlConnection conn1 = conn.GetConnection();
            conn1.Open();
            SqlCommand comm1 = new SqlCommand();
            SqlTransaction tran = conn1.BeginTransaction("transaction");
            comm1.Connection = conn1;
            comm1.Transaction = tran;
            // The header is read outside the transaction, as in shenhe; Rows[0] requires that the
            // id exists.
            string strSql = "select 单号,支付银行,收款金额,出货仓库,成交金额,成交金额,往来单位 from expense where id=" + id;
            DataTable dtSp = conn.ExDataTable(strSql);
            string bankID = dtSp.Rows[0]["支付银行"].ToString();
            string cash = dtSp.Rows[0]["收款金额"].ToString();
            string sheetNo = dtSp.Rows[0]["单号"].ToString();
            string depotID = dtSp.Rows[0]["出货仓库"].ToString();
            string totalMoney = dtSp.Rows[0]["成交金额"].ToString();
            string supplierID = dtSp.Rows[0]["往来单位"].ToString();
            // Same difference as in shenhe; 500 and 300 give 200, which is subtracted from the
            // supplier below.
            double totalSubCash = Convert.ToDouble(totalMoney) - Convert.ToDouble(cash);
            dtSp.Clear();
            strSql = "select 商品ID,单位比率,折后单价,数量 from expenseDetail where 单据编号='" + safeSql(sheetNo) + "'";
            dtSp = conn.ExDataTable(strSql);
            List<purchaseClass> pcClass = new List<purchaseClass>();
            // Unlike shenhe, no stock rows are created here, because approval already added a row
            // for each product in this warehouse.
            foreach (DataRow row in dtSp.Rows)
            {
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(row["折后单价"]);
                pc.数量 = Convert.ToDouble(row["数量"]);
                pc.单位比率 = Convert.ToDouble(row["单位比率"]);
                pc.商品ID = row["商品ID"].ToString();
                pcClass.Add(pc);
            }

            try
            {
                // Only an approved record matches. A second call, or a call on an unapproved or
                // voided record, updates nothing and returns before Commit.
                strSql = "update expense set 状态=3 where 状态=1 and id = " + id;//只有已审核的单据才能红冲
                comm1.CommandText = strSql;
                if (comm1.ExecuteNonQuery() == 0) return msgbox.show("红冲失败!");
                //更新银行帐户余额
                strSql = string.Format("update bank set 金额=金额-({0}) where id={1}", cash, bankID);
                comm1.CommandText = strSql;
                comm1.ExecuteNonQuery();
                //更新账户信息表
                strSql = string.Format("update account set 状态=3 where 单号='" + safeSql(sheetNo) + "'");
                comm1.CommandText = strSql;
                comm1.ExecuteNonQuery();
                //更新库存数量
                foreach (purchaseClass pc in pcClass)
                {
                    // The same figures as approval with the signs flipped: 3 boxes at ratio 12 and
                    // price 10 add back 36 units and 30 in value.
                    strSql = "update stock set 数量=数量+{0},历史数量=历史数量+{0},历史金额=历史金额+{1} where 商品ID={2} and 仓库={3}";
                    strSql = string.Format(strSql, pc.数量 * pc.单位比率, pc.单价 * pc.数量, pc.商品ID, depotID);
                    comm1.CommandText = strSql;
                    comm1.ExecuteNonQuery();
                }
                //更新往来单位往来金额
                if (totalSubCash != 0)
                {
                    // Subtracts the same unpaid part that approval added, leaving 累计应收款 where it
                    // stood before approval when the amounts are unchanged.
                    strSql = "update supplier set 累计应收款=累计应收款-" + totalSubCash + " where id=" + supplierID;
                    comm1.CommandText = strSql;
                    comm1.ExecuteNonQuery();
                }
                // Commits all five kinds of change together; any failure before this point rolls
                // them all back in the catch.
                tran.Commit();
                string message = msgbox.show("红冲成功!");
                message += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单红冲成功!");
                return message;
            }
            catch (Exception)
            {
                tran.Rollback("transaction");
                string message = msgbox.show("红冲失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单红冲失败!");
                return message;
            }
            finally
            {
                conn1.Close();
            }

        }

        /// <summary>
        /// Voids an unapproved record by moving 状态 from 0 to 2 in a single statement. No bank,
        /// account, stock or supplier rows are touched, because those change only on approval.
        /// Success is judged by the affected-row count.
        /// </summary>
        private string zuofei(string id)
        {
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "采购退货-作废");
            if (!hasPower) return msgbox.show("您没有这个权限!");
            if (!isNumber(id)) return msgbox.show("作废失败!");
            // The 状态=0 condition means approved, reversed or already voided records are left as
            // they are and the count comes back 0.
            string strSql = "update expense set 状态=2 where 状态=0 and id = " + id;//只有未审核的单据才能作废
            int a = conn.ExecuteSQL(strSql);
            // The sheet number is read after the update only for the log text, in both the success
            // and the failure case.
            DataTable dt = conn.ExDataTable("select 单号 from expense where id=" + id);
            string sheetNo = dt.Rows[0][0].ToString();
            if (a > 0)
            {
                string message = msgbox.show("作废成功!");
                message += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单作废成功!");
                return message;
            }
            else
            {
                string message = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + sheetNo + " 的采购退货单作废失败!");
                return message;
            }
        }
        /// <summary>
        /// Builds the options for the search-field selector. It starts with three product-line
        /// fields, answered through getDetail, then adds every expense column marked visible in
        /// tableset in its 排序 order. The option value is the column name sent back as whereName;
        /// the label is its display name.
        /// </summary>
        private string getSearchDr()
        {
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='expense' and 是否显示=1 order by 排序");
            StringBuilder strOption = new StringBuilder();
            strOption.Append("<option value=\"商品名称\">商品名称</option>");
            strOption.Append("<option value=\"条形码\">条形码</option>");
            strOption.Append("<option value=\"商品编码\">编码</option>");
            foreach (DataRow row in dt.Rows)
            {
                strOption.Append("<option value=\"" + HttpUtility.HtmlEncode(Convert.ToString(row["字段名"])) + "\">" + HttpUtility.HtmlEncode(Convert.ToString(row["显示名"])) + "</option>");
            }
            return strOption.ToString();
        }

        /// <summary>
        /// Deletes every expense record whose 制单时间 is more than 90 days before now and reports how
        /// many went. The cut-off is placed into the SQL as the DateTime's default string form.
        /// </summary>
        private string delete()
        {
            string returnStr = "";
            DateTime deleteDate = DateTime.Now.AddDays(-90);
            string strSql = string.Format("delete from expense where 制单时间 <'" + deleteDate + "'");
            int a = conn.ExecuteSQL(strSql);
            // A positive count means rows were deleted and 0 means none were that old; any other
            // value takes the failure branch.
            if (a > 0)
            {
                returnStr = msgbox.show("删除成功!受影响数据" + a + "条。");
                returnStr += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "删除了" + a + "条90天前的产品入库数据!");
            }
            else if (a == 0)
            {
                returnStr = msgbox.show("没有超过90天的数据!");
                returnStr += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "尝试删除90天前的产品入库数据,但没有超过90天的数据!");
            }
            else
            {
                returnStr = msgbox.show("删除失败!");
                conn.WriteLog((LoginUser)Session["login"], "删除90天前的产品入库数据失败!");
            }
            return returnStr;
        }

        /// <summary>
        /// Renders one page of expense rows as HTML table rows, followed by three total rows and a
        /// &lt;RecordCount&gt; marker carrying the page count, all in one string. Columns come from
        /// the tableset configuration for expense with id put first. When the config row enables
        /// 仓库权限, the filter is narrowed to the warehouses the current user manages.
        /// </summary>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, Boolean orderType, string strWhere)
        {
            int pageCount;
            tableStr tableString = table.GetTable("expense", true, true);
            // id goes first, so position 0 feeds the expand icon and display columns start at
            // position 1. That is why the cell loop starts at ih = 1 and reads widthDt at ih - 1.
            tableString.DataStr = "id," + tableString.DataStr;
            bool noID = false;
            DataTable dt = conn.ExDataTable("select 仓库权限 from config");
            if (dt.Rows.Count > 0)
            {
                // The first config row's 仓库权限 value is unboxed as bool; with no config row the
                // warehouse filter is never applied.
                bool depotPower = (bool)dt.Rows[0][0];
                if (depotPower)
                {
                    dt.Clear();
                    // A user who manages no warehouse gets no extra condition. For example,
                    // managed warehouses 2 and 5 add "and 出货仓库 in (2,5)".
                    dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (dt.Rows.Count > 0)
                    {
                        StringBuilder depotIDs = new StringBuilder();
                        foreach (DataRow row in dt.Rows)
                        {
                            depotIDs.Append(row["仓库"] + ",");
                        }
                        // Drops the trailing comma left by the loop.
                        depotIDs.Remove(depotIDs.Length - 1, 1);
                        strWhere += " and 出货仓库 in (" + depotIDs + ") ";
                    }
                }
            }
            // 单号 is needed for the print button. When it is not a configured column it is fetched
            // anyway, and noID marks it as hidden.
            if (tableString.DataStr.IndexOf("单号") == -1)
            {
                tableString.DataStr += ",单号";
                noID = true;
            }
            // Returns the requested page and gives back the total page count through pageCount,
            // which is emitted at the end.
            DataTable dtGoods = page.pagination(tbName, tableString.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);
            StringBuilder strTable = new StringBuilder();
            string[] fieldStr = (tableString.DataStr).Split(',');
            int fieldCount = fieldStr.Length;
            strTable.Append(tableString.ThStr);
            // Drops the last five characters of the header, the closing row tag, so the 操作 column
            // can be added before the row is closed again.
            strTable.Remove(tableString.ThStr.Length - 5, 5);//去除thend
            strTable.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");
            int zt = 0;
            string zt1 = "";
            double jeHj = 0;
            double skjeHj = 0;
            string Id = "";
            string sheetNo = "";
            // Column widths come back in the same tableset order as the configured columns, so row
            // ih - 1 matches field ih.
            DataTable widthDt = conn.ExDataTable("select 显示宽度 from tableset where 表名='expense' and 是否显示=1 order by 排序 asc");
            if (dtGoods.Rows.Count > 0)
            {
                for (int i = 0; i < dtGoods.Rows.Count; i++)
                {
                    strTable.Append("<tr class='overRow'>");
                    Id = dtGoods.Rows[i]["id"].ToString();
                    strTable.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    strTable.Append("<img src=\"../images/plus.gif\" dataID=\"" + Id + "\" class=\"Imgdetail\"></img>");
                    strTable.Append("</td>");
                    // Cells are read by position ih, so the page result is expected to keep the
                    // column order of DataStr.
                    for (int ih = 1; ih < fieldCount; ih++)
                    {
                        sheetNo = dtGoods.Rows[i]["单号"].ToString();
                        // Skips the 单号 cell only when it was added just for printing; a configured
                        // 单号 column is shown as usual.
                        if (!noID || fieldStr[ih] != "单号")
                        {
                            strTable.Append("<td><div class=\"cutDiv\" style=\"width:" + widthDt.Rows[ih - 1][0] + "px\">");
                            if (fieldStr[ih] == "收款日期" || fieldStr[ih] == "制单时间")
                            {
                                // Date columns are cast to DateTime and shown as yyyy-MM-dd
                                // without the time.
                                strTable.Append(((DateTime)dtGoods.Rows[i][ih]).ToString("yyyy-MM-dd"));
                            }
                            else if (fieldStr[ih] == "往来单位")
                            {
                                // Ids in these columns are replaced by names, which costs one
                                // lookup query for each cell.
                                strTable.Append(HttpUtility.HtmlEncode(getSupplier(dtGoods.Rows[i][ih].ToString())));
                            }
                            else if (fieldStr[ih] == "支付银行")
                            {
                                strTable.Append(HttpUtility.HtmlEncode(getbankName(dtGoods.Rows[i][ih].ToString())));
                            }
                            else if (fieldStr[ih] == "制单人" || fieldStr[ih] == "业务员")
                            {
                                strTable.Append(HttpUtility.HtmlEncode(getUsersName(dtGoods.Rows[i][ih].ToString())));
                            }
                            else if (fieldStr[ih] == "成交金额" || fieldStr[ih] == "收款金额")
                            {
                                // A null amount shows as 0.00. A positive amount is shown in blue
                                // currency format and, on approved rows (状态 1) only, added to the
                                // page totals, matching the approved-only condition and overall
                                // totals.
                                if (dtGoods.Rows[i][ih].ToString() == "")
                                    strTable.Append("0.00");
                                else
                                {
                                    double je = (double)dtGoods.Rows[i][ih];
                                    if (je > 0)
                                    {
                                        strTable.Append("<font color=\"blue\">" + je.ToString("C") + "</font>");
                                        if ((int)dtGoods.Rows[i]["状态"] == 1)
                                        {
                                            if (fieldStr[ih] == "成交金额") jeHj += je;
                                            else if (fieldStr[ih] == "收款金额") skjeHj += je;
                                        }
                                    }
                                    else if (je == 0)
                                    {
                                        strTable.Append(Convert.ToDouble("0.00").ToString("C"));
                                    }
                                }
                            }
                            else if (fieldStr[ih] == "出货仓库")
                            {
                                strTable.Append(HttpUtility.HtmlEncode(getDepot(dtGoods.Rows[i][ih].ToString())));
                            }
                            else if (fieldStr[ih] == "补单")
                            {
                                // The 补单 value selects the image, so a value of 1 shows cb1.gif.
                                strTable.Append("<img src=\"../images/cb" + dtGoods.Rows[i][ih] + ".gif\"></img>");
                            }
                            else if (fieldStr[ih] == "状态")
                            {
                                // The status label becomes the image tip, and the status number
                                // picks the image _sh0 to _sh3.
                                zt = (int)dtGoods.Rows[i][ih];
                                if (zt == 0) zt1 = "未审核";
                                else if (zt == 1) zt1 = "已审核";
                                else if (zt == 2) zt1 = "已作废";
                                else if (zt == 3) zt1 = "已红冲";
                                strTable.Append("<img src=\"../images/_sh" + zt + ".gif\" tip=\"" + zt1 + "\"></img>");
                            }
                            else
                            {
                                strTable.Append(HttpUtility.HtmlEncode(Convert.ToString(dtGoods.Rows[i][ih])));
                            }
                            strTable.Append("</div></td>");
                        }
                    }
                    strTable.Append("<td>");
                    // Status 0 gets active shenhe and zuofei buttons and status 1 an active
                    // hongchong button; all other buttons are plain images without onclick. This
                    // mirrors the 状态 guards in those handlers.
                    if (zt == 0)
                    {
                        strTable.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + Id + ");\" class=\"imgButton\"></img>");
                        strTable.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + Id + ");\"  class=\"imgButton\"></img>");
                        strTable.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (zt == 1)
                    {
                        strTable.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strTable.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strTable.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + Id + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        strTable.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strTable.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strTable.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    // Every row gets a print button that is called with its sheet number.
                    strTable.Append("<img src=\"../images/print.gif\" onclick=\"goprint('" + sheetNo + "');\" class=\"imgButton\" tip=\"打印\"></img>");
                    strTable.Append("</td>");
                    strTable.Append("</tr>");
                    strTable.Append("\n\r");
                }
                // Page totals: 客户欠款金额 is 成交金额 minus 已收款金额, so 500 and 300 show 200.
                strTable.Append("<tr><td colspan=\"" + (fieldCount + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前页统计</label><label>成交金额：</label><label class=\"srmoney\">" + jeHj.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + skjeHj.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (jeHj - skjeHj).ToString("C") + "</label></div></td></tr>");
            }
            else
            {
                strTable.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // Keeps the following "and" valid even with no filter at all.
            if (strWhere == "") strWhere = "1=1";
            skjeHj = 0;
            jeHj = 0;
            // Sums every approved record that matches the filter, not only this page. SUM over no
            // rows gives null, which reads as "" and leaves the total at 0.
            dtGoods = conn.ExDataTable("select sum(成交金额),sum(收款金额) from expense where 状态=1 and " + strWhere);
            if (dtGoods.Rows.Count > 0)
            {
                if (dtGoods.Rows[0][0].ToString() != "")
                    jeHj = (double)dtGoods.Rows[0][0];
                if (dtGoods.Rows[0][1].ToString() != "")
                    skjeHj = (double)dtGoods.Rows[0][1];
            }
            strTable.Append("<tr><td colspan=\"" + (fieldCount + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前条件统计</label><label>成交金额：</label><label class=\"srmoney\">" + jeHj.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + skjeHj.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (jeHj - skjeHj).ToString("C") + "</label></div></td></tr>");

            skjeHj = 0;
            jeHj = 0;
            // Overall totals cover all approved 类型 2 records, ignoring the search filter and the
            // warehouse restriction.
            dtGoods = conn.ExDataTable("select sum(成交金额),sum(收款金额) from expense where 状态=1 and 类型=2 ");
            if (dtGoods.Rows.Count > 0)
            {
                if (dtGoods.Rows[0][0].ToString() != "")
                    jeHj = (double)dtGoods.Rows[0][0];
                if (dtGoods.Rows[0][1].ToString() != "")
                    skjeHj = (double)dtGoods.Rows[0][1];
            }
            if (dtGoods.Rows.Count > 0)
            {
                strTable.Append("<tr><td colspan=\"" + (fieldCount + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">所有数据统计</label><label>成交金额：</label><label class=\"srmoney\">" + jeHj.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + skjeHj.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (jeHj - skjeHj).ToString("C") + "</label></div></td></tr>");
            }
            dtGoods.Clear();
            // The page count follows the rows after a literal <RecordCount> marker.
            strTable.Append("<RecordCount>" + pageCount);
            return strTable.ToString();
        }

        /// <summary>
        /// Returns a warehouse's 全称 by id, or an empty string for an empty id or no matching row.
        /// </summary>
        private string getDepot(string ID)
        {
            if (ID == "") return "";
            DataTable dt1 = conn.ExDataTable("select 全称 from depot where id =" + ID);
            if (dt1.Rows.Count > 0)
            {
                return dt1.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Returns a supplier's 全称 by id, with the same empty-string results as getDepot.
        /// </summary>
        private string getSupplier(string ID)
        {
            if (ID == "") return "";
            DataTable dt1 = conn.ExDataTable("select 全称 from Supplier where id =" + ID);
            if (dt1.Rows.Count > 0)
            {
                return dt1.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns a bank account's 全称 by id, with the same empty-string results.
        /// </summary>
        private string getbankName(string ID)
        {
            if (ID == "") return "";
            DataTable dt1 = conn.ExDataTable("select 全称 from bank where id =" + ID);
            if (dt1.Rows.Count > 0)
            {
                return dt1.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Returns a user's 账号 by id, used for both 制单人 and 业务员.
        /// </summary>
        private string getUsersName(string ID)
        {
            if (ID == "") return "";
            DataTable dt1 = conn.ExDataTable("select 账号 from users where id =" + ID);
            if (dt1.Rows.Count > 0)
            {
                return dt1.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// Turns a bank-name fragment into an id list for an IN clause. It returns "" for empty
        /// text, "-1" when nothing matches, and otherwise a list such as "3,7".
        /// </summary>
        private string getBankID(string str)//查询银行账户编号
        {
            if (str == "") return "";
            DataTable dt = conn.ExDataTable("select id from bank where 全称 like '%" + safeSql(str) + "%'");
            StringBuilder ids = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                ids.Append(row["id"] + ",");
            }
            if (ids.Length > 0)
            {
                ids.Remove(ids.Length - 1, 1);
            }
            if (dt.Rows.Count == 0) return "-1";
            return ids.ToString();
        }
        /// <summary>
        /// Same contract as getBankID, matching on user account names.
        /// </summary>
        private string getUsersID(string str)//查询用户编号
        {
            if (str == "") return "";
            DataTable dt = conn.ExDataTable("select id from users where 账号 like '%" + safeSql(str) + "%'");
            StringBuilder ids = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                ids.Append(row["id"] + ",");
            }
            if (ids.Length > 0)
            {
                ids.Remove(ids.Length - 1, 1);
            }
            if (dt.Rows.Count == 0) return "-1";
            return ids.ToString();
        }
        /// <summary>
        /// Same contract as getBankID, matching on supplier full names.
        /// </summary>
        private string getSupplierID(string str)//查询往来单位编号
        {
            if (str == "") return "";
            DataTable dt = conn.ExDataTable("select id from supplier where 全称 like '%" + safeSql(str) + "%'");
            StringBuilder ids = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                ids.Append(row["id"] + ",");
            }
            if (ids.Length > 0)
            {
                ids.Remove(ids.Length - 1, 1);
            }
            if (dt.Rows.Count == 0) return "-1";
            return ids.ToString();
        }
        /// <summary>
        /// Same contract as getBankID, matching on warehouse full names.
        /// </summary>
        private string getDepotID(string str)//查询仓库编号
        {
            if (str == "") return "";
            DataTable dt = conn.ExDataTable("select id from depot where 全称 like '%" + safeSql(str) + "%'");
            StringBuilder ids = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                ids.Append(row["id"] + ",");
            }
            if (ids.Length > 0)
            {
                ids.Remove(ids.Length - 1, 1);
            }
            if (dt.Rows.Count == 0) return "-1";
            return ids.ToString();
        }
        /// <summary>
        /// whereName becomes the column name unquoted; Page_Load only passes one of the three fixed
        /// product field names. Each sheet number is quoted with its quotes doubled, giving a list
        /// such as 'A1','A2'. When nothing matches it returns '-1', so the IN list is never empty.
        /// </summary>
        private string getDetail(string whereName, string where)
        {
            string strSql = string.Format("select 单据编号 from expenseDetail where {0} like '%{1}%' ", whereName, safeSql(where));
            StringBuilder strb = new StringBuilder();
            DataTable dt = conn.ExDataTable(strSql);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    strb.Append("'" + safeSql(row["单据编号"].ToString()) + "',");
                }
                var str = strb.ToString().TrimEnd(',');
                return str;
            }
            return "'-1'";
        }

        /// <summary>
        /// Doubles each single quote so that a quote in the value is read as a character inside a
        /// '...' SQL literal; null is returned as null.
        /// </summary>
        private static string safeSql(string str)
        {
            if (str == null) return null;
            return str.Replace("'", "''");
        }

        /// <summary>
        /// True only for whole numbers in the long range, with an optional sign and surrounding
        /// whitespace; null, empty and decimal text give false.
        /// </summary>
        private static bool isNumber(string str)
        {
            long value;
            return long.TryParse(str, out value);
        }

        /// <summary>
        /// \w matches letters of any script, digits and underscores, so column names such as 制单时间
        /// pass while spaces, quotes, dots and empty text fail.
        /// </summary>
        private static bool isField(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^\w+$");
        }

    }
}

/*
 * Answers the list page's background requests for receipts rows with 类型=2, which the permissions
 * and log texts call 销售退货单. Page_Load checks the session login and the query permission, then
 * branches on the "type" query value. Each branch writes a text fragment and ends the response.
 * "refresh" builds a SQL filter from the search inputs and renders a paged HTML table through
 * createTD, and "detail" renders one slip's lines. "shenhe", "zuofei" and "hongchong" move a slip
 * from state 0 to 1, from 0 to 2 and from 1 to 3. Approval and reversal mirror each other over the
 * bank, account, stock and supplier tables inside one transaction, and small lookup helpers
 * translate between names and id lists.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;


namespace 进销存高级版.buy
{
    public partial class sellback1 : System.Web.UI.Page
    {
        /// <summary>
        /// Entry point for every request. It shows a login or permission alert and stops, or it
        /// handles a known "type" value by writing a fragment and ending the response. A missing or
        /// unknown type falls through, and the page renders normally.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off caching so each repeated refresh or action request reaches the server
            // instead of reusing an earlier answer.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            // The query permission gates every branch below. The approve, red-reverse and void
            // branches then check their own, narrower permission as well.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];

                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                string startDate = Request.QueryString["startDate"];
                string endDate = Request.QueryString["endDate"];
                // The date column name is HTML-decoded before use. It is only used in SQL after
                // isField accepts it.
                string dateType = Server.HtmlDecode(Request.QueryString["dateType"]);
                // Defaults: an empty page size becomes 15, and an empty or "0" page becomes 1.
                // Both values go through Convert.ToInt32 later, so a non-numeric value throws
                // there.
                if (string.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (string.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                if (page == "0")
                {
                    page = "1";
                }

                
                // The filter is built from fragments. The date fragment ends in " and ", so every
                // branch below must append exactly one condition. That is why the no-filter cases
                // append " 1=1" rather than nothing.
                string strWhere = "";
                // The date filter is added only when dateType is a plain identifier. Converting
                // with style 120 to char(10) gives a yyyy-mm-dd string, so the string comparison
                // makes both ends whole, inclusive days.
                if (startDate != "" && endDate != "" && isField(dateType))
                {
                    strWhere = " convert(char(10)," + dateType + ",120) >='" + sqlStr(startDate) + "' and convert(char(10)," + dateType + ",120) <='" + sqlStr(endDate) + "' and ";
                }
                // Choosing "id" as the search field means no value filter at all; the where value
                // is ignored.
                if (whereName == "id")
                {
                    strWhere += " 1=1";
                }
                else if (whereName == "商品名称"
                    || whereName == "条形码"
                    || whereName == "商品编码")
                {
                    // These three fields live on the detail rows, so the search goes through
                    // receiptsDetail and matches slips by number. getDetail returns '-1' when
                    // nothing matches, so the IN list is never empty.
                    string str = getDetail(whereName, where);
                    strWhere = strWhere + "单号 in ("+str+")";
                }
                else if (whereName == "支付银行")
                {
                    // getBankID returns "" only for an empty search value, which means no filter.
                    // A name that matches nothing yields "-1", so the IN list stays valid.
                    string bankIDs = getBankID(where);
                    if (bankIDs != "")
                    {
                        strWhere = strWhere + " 支付银行 in (" + bankIDs + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "往来单位")
                {
                    string supplierIDs = getSupplierID(where);
                    if (supplierIDs != "")
                    {
                        strWhere = strWhere + " 往来单位 in (" + supplierIDs + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "制单人")
                {
                    // The same pattern is used for user, supplier and depot names. Text is turned
                    // into an id list first, because these columns store ids and not names.
                    string usersIDs = getUsersID(where);
                    if (usersIDs != "")
                    {
                        strWhere = strWhere + " 制单人 in (" + usersIDs + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "入货仓库")
                {
                    string depotIDs = getDepotID(where);
                    if (depotIDs != "")
                    {
                        strWhere = strWhere + " 入货仓库 in (" + depotIDs + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "业务员")
                {
                    // 业务员 also holds user ids, so it reuses getUsersID, the same lookup used for
                    // 制单人.
                    string salerIDs = getUsersID(where);
                    if (salerIDs != "")
                    {
                        strWhere = strWhere + " 业务员 in (" + salerIDs + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "状态")
                {
                    int state;
                    // The state filter is applied only for an integer value. Any other text is
                    // ignored rather than put into SQL.
                    if (int.TryParse(where, out state))
                    {
                        strWhere = strWhere + " 状态 =" + state;
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (where != "" && isField(whereName))
                {
                    strWhere += whereName + " like '%" + sqlStr(where) + "%'";
                }
                else
                {
                    strWhere += " 1=1";
                }
                // Appended last so every search, including the " 1=1" cases, stays limited to 类型=2
                // rows.
                strWhere += " and 类型=2";
                // Sorts by id with orderType true, showing pages of pagesize rows. createTD adds
                // warehouse restrictions to this filter before paging.
                Response.Write(createTD("receipts", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, strWhere));

                // Ends the response here, so only the fragment is sent and not the page markup.
                Response.End();
            }
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            else if (type == "shenhe")
            {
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
                Response.Write(delete());
                Response.End();
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal. For example,
        /// O'Neil becomes O''Neil. Null is returned unchanged.
        /// </summary>
        private static string sqlStr(string str)
        {
            if (str == null)
            {
                return str;
            }
            return str.Replace("'", "''");
        }

        /// <summary>
        /// Accepts only non-empty strings made of letters, digits and underscores. Callers use it
        /// before putting a column name straight into SQL.
        /// </summary>
        private static bool isField(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            foreach (char ch in str)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the text parses as an Int32. The default integer style also accepts a leading
        /// sign and surrounding whitespace.
        /// </summary>
        private static bool isID(string str)
        {
            int n;
            return int.TryParse(str, out n);
        }

        /// <summary>
        /// Renders one slip's line items as an HTML table with a total row. Lines are joined to
        /// their slip by number (单号 to 单据编号). They are joined to unit by product and conversion
        /// ratio, so each line shows the unit name for its own ratio. A line with no matching unit
        /// row is dropped by the inner join.
        /// </summary>
        private string loadDetail(string ID)
        {

            if (ID == "")
            {
                return "";
            }
            if (!isID(ID))
            {
                return "";
            }
            DataTable tb = conn.ExDataTable("select a.*,c.单位名称 单位 from receiptsDetail a,receipts b,unit c where b.id="+ID+" and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率");
            StringBuilder sb = new StringBuilder();
            sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            sb.Append("<thead>");
            sb.Append("<tr>");
            
            sb.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            sb.Append("商品编码");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("条形码");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("商品名称");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("单位");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("规格");
            sb.Append("</th>");

            sb.Append("<th>");
            sb.Append("退货单价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("数量");
            sb.Append("</th>");
            // The tip attribute carries hover text saying the discount is a percentage value.
            sb.Append("<th tip=\"按百份比计算\">");
            sb.Append("折扣率");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("折后单价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("小计");
            sb.Append("</th>");
            sb.Append("<th class=\"none\">");
            sb.Append("备注");
            sb.Append("</th>");
            sb.Append("</tr>");
            sb.Append("</thead>");
            sb.Append("<tbody>");
            // Running total of the 小计 column, shown in the footer under that column.
            double heij = 0;
            foreach (DataRow dr in tb.Rows)
            {
                sb.Append("<tr class=\"Detail\">");
                sb.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                // Text columns are HTML-encoded. The numeric columns below are appended as their
                // raw values.
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["商品编码"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["条形码"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["商品名称"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["单位"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["规格"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["单价"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["数量"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["折扣率"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["折后单价"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["小计"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dr["备注"])));
                sb.Append("</td>");
                sb.Append("</tr>");
                // The cast unboxes directly, so 小计 must arrive as a double (SQL float) and not be
                // DBNull.
                heij += (double)dr["小计"];
            }
            sb.Append("</tbody>");
            // The footer has eight empty cells, then the label under 折后单价, the total under 小计 and
            // one empty cell under 备注, matching the eleven header columns.
            sb.Append("<tfoot>");
            sb.Append("<tr>");
            sb.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
            sb.Append("&nbsp;");
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");

            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");


            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");

            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");

            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");

            sb.Append("<td>");
            sb.Append("合计:");
            sb.Append("</td>");
            sb.Append("<td>&nbsp;");
            sb.Append(heij);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append("&nbsp;");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("</tfoot>");
            sb.Append("</table>");
            return sb.ToString();
        }
        /// <summary>
        /// Approves a slip. It checks login and permission, loads the slip header and lines, and
        /// makes sure a stock row exists for each product in the slip's warehouse. It then applies
        /// the state change, bank, account, stock and supplier updates in one transaction. The
        /// result is script text for the client, and each outcome is written to the log.
        /// </summary>
        private string shenhe(string id)
        {
            if (Session["login"] == null)
            {
                string r = msgbox.show("审核失败!<br>登录超时或未登录!");
                // With no session there is no user to log, so a placeholder user with id -1 is
                // recorded instead.
                LoginUser user = new LoginUser();
                user.IP = "未知";
                user.Username = "未知";
                user.UserID = "-1";
                conn.WriteLog(user, "将ID:" + id + " 的销售退货单审核失败!登录超时或未登录!");
                return r;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-审核");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            if (!isID(id))
            {
                return msgbox.show("审核失败!");
            }


            // The connection and named transaction are opened first. Only the updates run through
            // sqlComm, which is bound to this transaction.
            SqlConnection con = conn.GetConnection();
            con.Open();

            SqlCommand sqlComm = new SqlCommand();
            SqlTransaction ts = con.BeginTransaction("transaction");
            sqlComm.Connection = con;
            sqlComm.Transaction = ts;
            

            
            // Rows[0] assumes a slip with this id exists. isID has already ensured the id is
            // numeric.
            string sql = "select 单号,支付银行,付款金额,入货仓库,成交金额,往来单位 from receipts where id=" + id;
            DataTable dt = conn.ExDataTable(sql);
            string bankID = dt.Rows[0]["支付银行"].ToString();
            string jine = dt.Rows[0]["付款金额"].ToString();
            string danhao = dt.Rows[0]["单号"].ToString();
            string warehouse = dt.Rows[0]["入货仓库"].ToString();
            string chengjiaojine = dt.Rows[0]["成交金额"].ToString();
            string supplierID = dt.Rows[0]["往来单位"].ToString();
            // Outstanding amount equals the deal amount minus the paid amount. For example, 500
            // minus 200 gives 300, which is added to the supplier's 累计应付款 below. If the slip is
            // fully paid the result is 0 and the supplier is left alone.
            double heji = Convert.ToDouble(chengjiaojine) - Convert.ToDouble(jine);
            dt.Clear();
            sql = "select 商品ID,单位比率,折后单价,数量 from receiptsDetail where 单据编号='"+danhao+"'";
            dt = conn.ExDataTable(sql);
            List<purchaseClass> array=new List<purchaseClass>();
            foreach(DataRow dr in dt.Rows){
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(dr["折后单价"]);
                pc.数量 = Convert.ToDouble(dr["数量"]);
                pc.单位比率 = Convert.ToDouble(dr["单位比率"]);
                pc.商品ID = dr["商品ID"].ToString();
                array.Add(pc);
                // Creates a missing stock row for each product and warehouse pair. The later
                // "update stock" statements only change existing rows, so without this a new
                // product's quantity would be lost.
                int count = (int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pc.商品ID + " and 仓库="+warehouse);
                if (count == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pc.商品ID + "," + warehouse + ")");
                }
            }


            
            try
            {
                // The 状态=0 condition makes approval happen at most once. A second click, or a slip
                // voided meanwhile, updates no rows.
                sql = "update receipts set 状态=1 where 状态=0 and  id = " + id;
                sqlComm.CommandText = sql;
                if (sqlComm.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("已经审核过了!");
                }
                // The amount is wrapped in parentheses so a negative 付款金额 still gives valid SQL,
                // for example 金额-(-50).
                sql = string.Format("update bank set 金额=金额-({0}) where id={1}", jine, bankID);
                sqlComm.CommandText = sql;
                sqlComm.ExecuteNonQuery();

                string user = ((LoginUser)Session["login"]).Username;
                // Records a 支出类 ledger entry tied to the slip number, with the amount stored
                // negative: 200 is written as -200. hongchong later finds this entry by 单号.
                sql = "insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('支出类',4,{0},'{1}',{2},'{3}',1,'{4}')";
                sql = string.Format(sql , bankID,user,"-" + jine,"销售退货,对应单号:"+danhao,danhao);
                sqlComm.CommandText = sql;
                sqlComm.ExecuteNonQuery();

                foreach (purchaseClass pc in array)
                {
                    // Stock is kept in base units: 3 of a unit with ratio 12 adds 36. 历史金额 adds
                    // the discounted price times the entered quantity, for example 10 × 3 = 30.
                    sql = "update stock set 数量=数量+{0},历史数量=历史数量+{0},历史金额=历史金额+{1} where 商品ID={2} and 仓库={3}";
                    sql = string.Format(sql, pc.数量 * pc.单位比率, pc.单价 * pc.数量, pc.商品ID,warehouse);
                    sqlComm.CommandText = sql;
                    sqlComm.ExecuteNonQuery();
                }
                
                if (heji != 0)
                {
                    sql = "update supplier set 累计应付款=累计应付款+" + heji + " where id=" + supplierID;
                    sqlComm.CommandText = sql;
                    sqlComm.ExecuteNonQuery();
                }
                ts.Commit();
                // With auto=auto the caller gets an empty string, with no message box and no
                // refresh call. The log entry is still written.
                string auto = Request.QueryString["auto"];
                string res = "";
                if (auto != "auto")
                {
                    res = msgbox.show("审核成功!");
                    res += "refresh();";
                }
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单审核成功!");
                return res;
            }
            catch (Exception)
            {
                ts.Rollback("transaction");
                string r = msgbox.show("审核失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单审核失败!");
                return r;
            }
            finally
            {
                // Runs on every return path inside the try, including the already-approved return,
                // and closes the connection.
                con.Close();
            }
        }
        /// <summary>
        /// Red-reverses an approved slip. It reads the same header and lines as shenhe and undoes
        /// each of its effects in one transaction, marking the slip and its ledger entries with
        /// state 3 instead of deleting them.
        /// </summary>
        private string hongchong(string id)
        {
            if (Session["login"] == null)
            {
                string r = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser user = new LoginUser();
                user.IP = "未知";
                user.Username = "未知";
                user.UserID = "-1";
                conn.WriteLog(user, "将ID:" + id + " 的销售退货单红冲失败!登录超时或未登录!");
                return r;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-红冲");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            if (!isID(id))
            {
                return msgbox.show("红冲失败!");
            }


            SqlConnection con = conn.GetConnection();
            con.Open();

            SqlCommand sqlComm = new SqlCommand();
            SqlTransaction ts = con.BeginTransaction("transaction");
            sqlComm.Connection = con;
            sqlComm.Transaction = ts;



            string sql = "select 单号,支付银行,付款金额,入货仓库,成交金额,成交金额,往来单位 from receipts where id=" + id;
            DataTable dt = conn.ExDataTable(sql);
            string bankID = dt.Rows[0]["支付银行"].ToString();
            string jine = dt.Rows[0]["付款金额"].ToString();
            string danhao = dt.Rows[0]["单号"].ToString();
            string warehouse = dt.Rows[0]["入货仓库"].ToString();
            string chengjiaojine = dt.Rows[0]["成交金额"].ToString();
            string supplierID = dt.Rows[0]["往来单位"].ToString();
            // Same outstanding amount as in shenhe. The slip's amounts are not changed between
            // approval and reversal, so the same value is taken back off the supplier.
            double heji = Convert.ToDouble(chengjiaojine) - Convert.ToDouble(jine);
            dt.Clear();
            sql = "select 商品ID,单位比率,折后单价,数量 from receiptsDetail where 单据编号='" + danhao + "'";
            dt = conn.ExDataTable(sql);
            List<purchaseClass> array = new List<purchaseClass>();
            foreach (DataRow dr in dt.Rows)
            {
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(dr["折后单价"]);
                pc.数量 = Convert.ToDouble(dr["数量"]);
                pc.单位比率 = Convert.ToDouble(dr["单位比率"]);
                pc.商品ID = dr["商品ID"].ToString();
                array.Add(pc);
            }



            try
            {
                // Like shenhe, the 状态=1 condition reverses only an approved slip, and at most once.
                sql = "update receipts set 状态=3 where 状态=1 and id = " + id;
                sqlComm.CommandText = sql;
                if (sqlComm.ExecuteNonQuery() == 0)
                {
                    // Nothing has been changed yet, but the transaction is closed explicitly
                    // before returning.
                    ts.Rollback();
                    return msgbox.show("红冲失败!");
                }

                // Adds back the payment that approval took from the bank. The parentheses keep a
                // negative amount valid.
                sql = string.Format("update bank set 金额=金额+({0}) where id={1}", jine, bankID);
                sqlComm.CommandText = sql;
                sqlComm.ExecuteNonQuery();

                // Marks the ledger entries for this slip number with state 3 rather than removing
                // them, so they stay visible as reversed.
                sql = string.Format("update account set 状态=3 where 单号='" + danhao + "'" );
                sqlComm.CommandText = sql;
                sqlComm.ExecuteNonQuery();

                foreach (purchaseClass pc in array)
                {
                    // Subtracts the same base-unit quantity and amount that shenhe added, computed
                    // from the same detail rows.
                    sql = "update stock set 数量=数量-{0},历史数量=历史数量-{0},历史金额=历史金额-{1} where 商品ID={2} and 仓库={3}";
                    sql = string.Format(sql, pc.数量 * pc.单位比率, pc.单价 * pc.数量, pc.商品ID,warehouse);
                    sqlComm.CommandText = sql;
                    sqlComm.ExecuteNonQuery();
                }

                if (heji != 0)
                {
                    // Parentheses around heji make a negative outstanding amount subtract
                    // correctly, for example -(-40).
                    sql = "update supplier set 累计应付款=累计应付款-(" + heji + ") where id=" + supplierID;
                    sqlComm.CommandText = sql;
                    sqlComm.ExecuteNonQuery();
                }
                ts.Commit();
                
                string res = "";

                res = msgbox.show("红冲成功!");
                res += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单红冲成功!");
                return res;
            }
            catch (Exception)
            {
                ts.Rollback("transaction");
                string r = msgbox.show("红冲失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单红冲失败!");
                return r;
            }
            finally
            {
                con.Close();
            }
        }
        /// <summary>
        /// Voids an unapproved slip by setting 状态=2. This branch reads Session["login"] without a null check.
        /// </summary>
        private string zuofei(string id)
        {
            // Voiding is a single conditional update and needs no transaction, because a state-0
            // slip has not yet touched the bank, stock or supplier.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-作废");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            if (!isID(id))
            {
                return msgbox.show("作废失败!");
            }
            // The 状态=0 condition limits voiding to unapproved slips, and ret tells whether it
            // happened.
            string sql = "update receipts set 状态=2 where 状态=0 and id = " + id;
            int ret = conn.ExecuteSQL(sql);
            // The slip number is read after the update only to write the log. Rows[0] assumes the
            // id exists.
            DataTable dt = conn.ExDataTable("select 单号 from receipts where id="+id);
            string danhao = dt.Rows[0][0].ToString();
            if (ret > 0)
            {
                string r = msgbox.show("作废成功!");
                r += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单作废成功!");
                return r;
            }
            else
            {
                string r = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的销售退货单作废失败!");
                return r;
            }
        }
        /// <summary>
        /// Builds the options for the search-field dropdown. The first three are detail fields that
        /// Page_Load sends through getDetail. The rest are the visible receipts columns from
        /// tableset, in their configured order, with the column name as the value.
        /// </summary>
        private string getSearchDr()
        {
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='receipts' and 是否显示=1 order by 排序");
            StringBuilder sb = new StringBuilder();

            sb.Append("<option value=\"商品名称\">商品名称</option>");
            sb.Append("<option value=\"条形码\">条形码</option>");
            sb.Append("<option value=\"商品编码\">编码</option>");
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<option value=\"" + HttpUtility.HtmlEncode(Convert.ToString(dr["字段名"])) + "\">" + HttpUtility.HtmlEncode(Convert.ToString(dr["显示名"])) + "</option>");
            }
            return sb.ToString();

        }

        /// <summary>
        /// Deletes receipts rows created more than 90 days before now, of every 类型, and reports how
        /// many were removed. The statement touches only the receipts table.
        /// </summary>
        private string delete()
        {
            string re = "";
            // The cutoff goes into SQL through DateTime's default ToString, so the literal's
            // format follows the server's current culture.
            DateTime now = DateTime.Now.AddDays(-90);
            string sql = string.Format("delete from receipts where 制单时间 <'" + now + "'");
            // A positive count is success and zero means nothing was old enough. Any other value
            // from conn.ExecuteSQL is reported as a failure.
            int reint = conn.ExecuteSQL(sql);
            if (reint > 0)
            {
                re = msgbox.show("删除成功!受影响数据" + reint + "条。");
                re += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "删除了" + reint + "条90天前的产品入库数据!");
            }
            else if (reint == 0)
            {
                re = msgbox.show("没有超过90天的数据!");
                re += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "尝试删除90天前的产品入库数据,但没有超过90天的数据!");
            }
            else
            {
                re = msgbox.show("删除失败!");
                conn.WriteLog((LoginUser)Session["login"], "删除90天前的产品入库数据失败!");
            }
            return re;
        }

        /// <summary>
        /// Renders one page of slips as table rows: header, one row per slip with per-column
        /// formatting and action buttons, then three statistics rows. It ends with a
        /// "&lt;RecordCount&gt;" marker followed by the total row count. tbName, fldName, pageSize,
        /// pageIndex and orderType are passed straight to page.pagination.
        /// </summary>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int totalCout;
            tableStr ts = table.GetTable("receipts", true, true);
            
            // Puts id first in the selected columns, so column 0 is always id. The cell loop
            // therefore starts at j=1.
            ts.DataStr = "id," + ts.DataStr;

            bool isdanhao = false;
            // 单号 is always fetched because the print button needs it. When it is not a configured
            // column, isdanhao marks it so it is not drawn as a visible cell.
            if (ts.DataStr.IndexOf("单号") == -1)
            {
                ts.DataStr += ",单号";
                isdanhao = true;
            }

            // When the config flag 仓库权限 is on, rows are limited to warehouses the current user
            // manages. A user who manages none gets no extra filter.
            DataTable tbpower = conn.ExDataTable("select 仓库权限 from config");
            if (tbpower.Rows.Count > 0)
            {
                bool ion = (bool)tbpower.Rows[0][0];
                if (ion)
                {
                    tbpower.Clear();
                    tbpower = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (tbpower.Rows.Count > 0)
                    {
                        StringBuilder power = new StringBuilder();
                        foreach (DataRow dr in tbpower.Rows)
                        {
                            power.Append(dr["仓库"] + ",");
                        }
                        // Drops the trailing comma, so "3,5," becomes "3,5" for the IN list.
                        power.Remove(power.Length - 1, 1);
                        strWhere = strWhere + " and 入货仓库 in (" + power + ") ";
                    }
                }
            }

            DataTable dt = page.pagination(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out totalCout);

            StringBuilder sb = new StringBuilder();
            string str = ts.DataStr;
            string[] fldList = str.Split(',');
            int count = fldList.Length;

            // Removes ThStr's final five characters, the closing </tr>, so the operations header
            // cell joins the same header row.
            sb.Append(ts.ThStr);
            sb.Remove(ts.ThStr.Length - 5, 5);
            sb.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");
            int zhuangtai = 0;
            string zhuangtaistr = "";
            double danmoney = 0;
            double yumoney = 0;
            string danhao = "";
            // Display widths come in the same order as the configured columns, so cell j uses row
            // j-1, because column 0 is the id. The hidden 单号 column is skipped before this lookup.
            DataTable dt1 = conn.ExDataTable("select 显示宽度 from tableset where 表名='receipts' and 是否显示=1 order by 排序 asc");
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<tr class='overRow'>");
                    string ID = dt.Rows[i]["id"].ToString();
                    sb.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    sb.Append("<img src=\"../images/plus.gif\" dataID=\""+ID+"\" class=\"Imgdetail\"></img>");
                    sb.Append("</td>");
                    for (int j = 1; j < count; j++)
                    {
                        // danhao keeps the current row's number for the print button after the
                        // cell loop.
                        danhao = dt.Rows[i]["单号"].ToString();
                        if (isdanhao)
                        {
                            if (fldList[j] == "单号")
                            {
                                continue;
                            }
                        }
                        sb.Append("<td><div class=\"cutDiv\" style=\"width:" + dt1.Rows[j - 1][0] + "px\">");


                        if (fldList[j] == "付款日期" || fldList[j] == "制单时间")
                        {
                            // The cast requires these date columns to hold non-null DateTime
                            // values. Only the day part is shown.
                            sb.Append(((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd"));
                        }
                        else if (fldList[j] == "往来单位")
                        {
                            // Each id cell costs one lookup query to show a name instead of an id.
                            sb.Append(HttpUtility.HtmlEncode(getSupplier(dt.Rows[i][j].ToString())));
                        }
                        else if (fldList[j] == "支付银行")
                        {
                            sb.Append(HttpUtility.HtmlEncode(getbankName(dt.Rows[i][j].ToString())));
                        }
                        else if (fldList[j] == "制单人" || fldList[j] == "业务员")
                        {
                            sb.Append(HttpUtility.HtmlEncode(getUsersName(dt.Rows[i][j].ToString())));
                        }
                        else if (fldList[j] == "成交金额" || fldList[j] == "付款金额")
                        {
                            // An empty amount cell shows plain "0.00" without currency formatting.
                            if (dt.Rows[i][j].ToString() == "")
                            {
                                sb.Append("0.00");
                            }
                            else
                            {
                                double m = (double)dt.Rows[i][j];

                                // A positive amount is shown in blue as currency. It counts toward
                                // the page totals only on approved (状态=1) slips, and a negative
                                // amount leaves the cell empty.
                                if (m > 0)
                                {
                                    sb.Append("<font color=\"blue\">" + m.ToString("C") + "</font>");
                                    // Reads 状态 by name, so this column must be among the selected
                                    // columns.
                                    if ((int)dt.Rows[i]["状态"] == 1)
                                    {
                                        if (fldList[j] == "成交金额")
                                        {
                                            danmoney = danmoney + m;
                                        }
                                        else if (fldList[j] == "付款金额")
                                        {
                                            yumoney = yumoney + m;
                                        }
                                    }
                                }
                                else if (m == 0)
                                {
                                    sb.Append(Convert.ToDouble("0.00").ToString("C"));
                                }
                            }
                        }
                        else if (fldList[j] == "入货仓库")
                        {
                            sb.Append(HttpUtility.HtmlEncode(getDepot(dt.Rows[i][j].ToString())));
                        }
                        else if (fldList[j] == "补单")
                        {
                            // The 补单 value picks the image file cb<value>.gif.
                            sb.Append("<img src=\"../images/cb" + dt.Rows[i][j] + ".gif\"></img>");
                        }
                        else if (fldList[j] == "状态")
                        {
                            // zhuangtai is declared outside the row loop and is set only here. The
                            // action buttons after the loop depend on the 状态 column being present
                            // in each row.
                            zhuangtai = (int)dt.Rows[i][j];
                            if (zhuangtai == 0)
                            {
                                zhuangtaistr = "未审核";
                            }
                            else if (zhuangtai == 1)
                            {
                                zhuangtaistr = "已审核";
                            }
                            else if (zhuangtai == 2)
                            {
                                zhuangtaistr = "已作废";
                            }
                            else if (zhuangtai == 3)
                            {
                                zhuangtaistr = "已红冲";
                            }
                            sb.Append("<img src=\"../images/_sh" + zhuangtai + ".gif\" tip=\"" + zhuangtaistr + "\"></img>");
                        }
                        else
                        {
                            sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
                        }


                        sb.Append("</div></td>");
                    }
                    sb.Append("<td>");
                    // State 0 enables approve and void, state 1 enables only red-reverse, and
                    // states 2 and 3 show all three buttons greyed out. The greyed images carry no
                    // click handler.
                    if (zhuangtai == 0)
                    {
                        sb.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + ID + ");\" class=\"imgButton\"></img>");
                        sb.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + ID + ");\"  class=\"imgButton\"></img>");
                        sb.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (zhuangtai == 1)
                    {
                        sb.Append("<img src=\"../images/sh1c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh2c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + ID + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        sb.Append("<img src=\"../images/sh1c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh2c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    // The print button is added for every row whatever its state, passing the slip
                    // number.
                    sb.Append("<img src=\"../images/print.gif\" onclick=\"goprint('" + danhao + "');\" class=\"imgButton\" tip=\"打印\"></img>");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sb.Append("\n\r");
                }
                // Page statistics cover only approved, positive amounts on this page. The
                // outstanding amount is deal minus paid, for example 1000 - 600 = 400.
                sb.Append("<tr><td colspan=\"" + (count + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前页统计</label><label>成交金额：</label><label class=\"srmoney\">" + (danmoney).ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + (yumoney).ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (danmoney - yumoney).ToString("C") + "</label></div></td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            #region 统计
            // Page_Load always passes a non-empty filter, so this fallback only matters for other
            // callers.
            if (strWhere == "")
            {
                strWhere = "1=1";
            }
            yumoney = 0;
            danmoney = 0;
            // Sums over every page that matches the current filter, including the warehouse
            // restriction, counting approved slips only.
            string sql = "select sum(成交金额),sum(付款金额) from receipts where 状态=1 and " + strWhere;
            dt = conn.ExDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0].ToString() != "")
                {
                    danmoney = (double)dt.Rows[0][0];
                }
                if (dt.Rows[0][1].ToString() != "")
                {
                    yumoney = (double)dt.Rows[0][1];
                }
            }
            sb.Append("<tr><td colspan=\"" + (count + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前条件统计</label><label>成交金额：</label><label class=\"srmoney\">" + (danmoney).ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + (yumoney).ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (danmoney - yumoney).ToString("C") + "</label></div></td></tr>");
            yumoney = 0;
            danmoney = 0;
            // The all-data totals ignore the search and warehouse filters and keep only 类型=2 and
            // the approved state.
            sql = "select sum(成交金额),sum(付款金额) from receipts where 状态=1 and 类型=2 ";
            dt = conn.ExDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0].ToString() != "")
                {
                    danmoney = (double)dt.Rows[0][0];
                }
                if (dt.Rows[0][1].ToString() != "")
                {
                    yumoney = (double)dt.Rows[0][1];
                }
            }
            // An aggregate query without GROUP BY returns one row even when nothing matches. The
            // sums are then DBNull, which the empty-string checks turn into 0.
            if (dt.Rows.Count > 0)
            {
                sb.Append("<tr><td colspan=\"" + (count + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">所有数据统计</label><label>成交金额：</label><label class=\"srmoney\">" + (danmoney).ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + (yumoney).ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (danmoney - yumoney).ToString("C") + "</label></div></td></tr>");
            }
            dt.Clear();
            #endregion

            // The total matching row count from pagination follows the marker at the end of the
            // HTML.
            sb.Append("<RecordCount>" + totalCout);
            return sb.ToString();
        }

        /// <summary>
        /// Turns a warehouse id into its full name. It returns "" for an empty id or no match. The
        /// three lookups below work the same way on their own tables.
        /// </summary>
        private string getDepot(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from depot where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        private string getSupplier(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from Supplier where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        private string getbankName(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from bank where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        private string getUsersName(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 账号 from users where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Turns a partial bank name into a comma-separated id list such as "2,7". It returns ""
        /// for empty input, which means no filter, and "-1" when no row matches, so the caller's IN
        /// list is never empty.
        /// </summary>
        private string getBankID(string str)
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from bank where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same contract as getBankID, matching part of a user's 账号.
        /// </summary>
        private string getUsersID(string str)
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from users where 账号 like '%" + sqlStr(str) + "%'");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return sb.ToString();
        }
        /// <summary>
        /// Same contract as getBankID, matching part of a supplier's 全称.
        /// </summary>
        private string getSupplierID(string str)
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from supplier where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same contract as getBankID, matching part of a warehouse's 全称.
        /// </summary>
        private string getDepotID(string str)
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from depot where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Finds the slip numbers whose detail lines contain the search text in the given detail
        /// column. Page_Load calls it only with the three fixed detail field names. The numbers are
        /// quoted because 单据编号 is text, giving a list such as 'A1','A2', with '-1' when nothing
        /// matches.
        /// </summary>
        private string getDetail(string whereName, string where)
        {
            string sql = string.Format("select 单据编号 from receiptsDetail where {0} like '%{1}%' ",whereName,sqlStr(where));

            StringBuilder sb = new StringBuilder();
            DataTable dt = conn.ExDataTable(sql);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("'"+dr["单据编号"]+ "',");
                }
                return sb.ToString().TrimEnd(',');
            }
            else
            {
                return "'-1'";
            }

        }

    }
}

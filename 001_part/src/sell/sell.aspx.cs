/*
 * Serves the sales order list page: Page_Load checks the login and the "销售-查询" permission, then
 * dispatches on the type query parameter. The branches build a filtered, paged HTML table
 * (createTD), the search dropdown (getSearchDr) or a detail subtable (loadDetail), or change an
 * order (shenhe, zuofei, hongchong, delete). Each branch writes its output and ends the response.
 * The guarded UPDATEs allow only these moves in expense.状态: 0 to 1 (approve), 1 to 3 (red
 * reversal), 0 to 2 (void). shenhe and hongchong mirror each other on bank balance, account
 * record, stock and customer receivable. The search helpers turn names into id lists for IN
 * clauses, and sqlText, sqlId and sqlName shape user values before they are concatenated into SQL.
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
using System.Security.Cryptography;
namespace 进销存高级版.sell
{
    public partial class sell : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Stops the browser from reusing a cached response, so each script request for refresh
            // or detail fetches current data.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Every later branch casts Session["login"] to LoginUser, so returning here keeps
            // those casts from running without a login; the alert script is registered and the
            // empty page still renders.
            if (Session["login"] == null)//登录超时
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            // This only gates the page itself; shenhe, hongchong and zuofei each check their own
            // permission before changing data.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售-查询");//指定权限为 UserID 的用户是否具有“销售-查询”权限
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            // Only one branch runs because each ends with Response.End; when type is missing or
            // unknown, none match and the normal page markup is rendered.
            string type = Request.QueryString["type"];

            if (type == "refresh")
            {

                // where is the search text and whereName the column or search kind it applies to;
                // pagesize and page arrive as strings and are converted only when createTD is
                // called.
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                string startDate = Request.QueryString["startDate"];
                string endDate = Request.QueryString["endDate"];
                string dateType = Server.HtmlDecode(Request.QueryString["dateType"]);

                // Missing paging values fall back to 15 rows on page 1; a value that is not a
                // number makes Convert.ToInt32 throw further down.
                if (String.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";//默认15条数据每页
                }
                if (String.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                // Page 0 is treated as the first page, so the pager always gets a 1-based index.
                if (page == "0")
                {
                    page = "1";
                }

                // The filter is built as clauses joined by "and"; the date clause ends with " and
                // ", so every branch below must append a condition to keep the SQL complete.
                string strWhere = "";
                if (startDate != "" && endDate != "")
                {
                    // convert(char(10), column, 120) keeps the yyyy-mm-dd part of the chosen date
                    // column, so the range is compared as text and is inclusive at both ends;
                    // startDate and endDate must use the same yyyy-mm-dd form to compare
                    // correctly.
                    strWhere = " convert(char(10)," + sqlName(dateType) + ",120) >='" + sqlText(startDate) + "' and convert(char(10)," + sqlName(dateType) + ",120) <='" + sqlText(endDate) + "' and ";
                }
                // Choosing id as the search field means no text filter, only the date and type
                // conditions.
                if (whereName == "id")
                {
                    strWhere += " 1=1";
                }
                else if (whereName == "支付银行")
                {
                    // getBankID returns "" for empty search text, so no filter is added. It
                    // returns "-1" when no bank name matches, so "in (-1)" returns no rows rather
                    // than every row.
                    string bankStr = getBankID(where);
                    if (bankStr != "")
                    {
                        strWhere += " 支付银行 in (" + bankStr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "往来单位")
                {
                    // Same pattern as the bank search: the table stores the counterparty id, so
                    // the name text is first turned into a list of ids.
                    string supplierStr = getSupplierID(where);
                    if (supplierStr != "")
                    {
                        strWhere += " 往来单位 in (" + supplierStr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "制单人")
                {
                    // Both 制单人 and 业务员 store user ids, so both use getUsersID to match account
                    // names.
                    string userStr = getUsersID(where);
                    if (userStr != "")
                    {
                        strWhere += " 制单人 in (" + userStr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "出货仓库")
                {
                    string depotStr = getDepotID(where);
                    if (depotStr != "")
                    {
                        strWhere += " 出货仓库 in (" + depotStr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "业务员")
                {
                    string usersStr = getUsersID(where);
                    if (usersStr != "")
                    {
                        strWhere += " 业务员 in (" + usersStr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "商品名称" || whereName == "条形码" || whereName == "商品编码")
                {
                    // Product fields live in the detail table, so the order is matched by bill
                    // number. getDetail always returns at least '-1', so the IN list is never
                    // empty.
                    string detailSql = getDetail(whereName, where);
                    strWhere += "单号 in (" + detailSql + ")";
                }
                else if (whereName == "状态")
                {
                    // sqlId turns a non-numeric status into -1, which matches no state, so a bad
                    // status value gives an empty list.
                    strWhere += " 状态 =" + sqlId(where) + "";
                }
                else if (where != "")
                {
                    // Any other configured column is matched as a substring; sqlName brackets the
                    // column name and sqlText doubles quotes in the text.
                    strWhere += sqlName(whereName) + " like '%" + sqlText(where) + "%'";
                }
                else
                {
                    strWhere += " 1=1";
                }
                // Appended after every branch, so all list queries and the condition totals only
                // see rows with 类型=1.
                strWhere += " and 类型=1";
                // Pages the expense table by id, with orderType set to true; createTD appends the
                // warehouse restriction and the totals rows.
                Response.Write(createTD("expense", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, strWhere));
                Response.End();

            }
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            else if (type == "shenhe")
            {
                // Each action passes its id through sqlId first because the methods splice it
                // straight into SQL; non-numeric input becomes -1 and matches no order.
                string id = sqlId(Request.QueryString["id"]);
                Response.Write(shenhe(id));
                Response.End();
            }
            else if (type == "zuofei")
            {
                string id = sqlId(Request.QueryString["id"]);
                Response.Write(zuofei(id));
                Response.End();
            }
            else if (type == "hongchong")
            {
                string id = sqlId(Request.QueryString["id"]);
                Response.Write(hongchong(id));
                Response.End();
            }
            else if (type == "detail")
            {
                string id = sqlId(Request.QueryString["id"]);
                Response.Write(loadDetail(id));
                Response.End();
            }
            else if (type == "delete")
            {
                // delete takes no id: it removes every sales record older than 90 days in one
                // statement.
                Response.Write(delete());
                Response.End();
            }


            if (IsPostBack)
            {
                return;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil; null is returned unchanged.
        /// </summary>
        private string sqlText(string s)//转义SQL字符串中的单引号
        {
            return s == null ? s : s.Replace("'", "''");
        }

        /// <summary>
        /// Returns the input unchanged when it is empty or parses as a long, otherwise "-1". For
        /// example "12" stays "12" and "12 or 1=1" becomes "-1". Callers must treat an empty result
        /// themselves.
        /// </summary>
        private string sqlId(string s)//只允许数字ID
        {
            long n;
            if (String.IsNullOrEmpty(s) || long.TryParse(s, out n))
            {
                return s;
            }
            return "-1";
        }

        /// <summary>
        /// Wraps a column name in brackets and doubles any closing bracket, e.g. a]b becomes
        /// [a]]b]; null or empty names pass through.
        /// </summary>
        private string sqlName(string s)//字段名加方括号
        {
            if (String.IsNullOrEmpty(s))
            {
                return s;
            }
            return "[" + s.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Finds the bill numbers of detail lines whose chosen column contains the text and returns
        /// them quoted and comma-joined, e.g. 'X1','X2'. With no match it returns '-1', so the
        /// caller's IN clause still parses but matches nothing. whereName is only ever one of the
        /// three fixed product fields checked in Page_Load.
        /// </summary>
        private String getDetail(String whereName, String where)
        {
            String sql = String.Format("select 单据编号 from expenseDetail where {0} like '%{1}%' ",whereName,sqlText(where));
            StringBuilder sb = new StringBuilder();
            DataTable dt = conn.ExDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("'" + dr["单据编号"] + "',");
                }
                return sb.ToString().TrimEnd(',');
            }
            return "'-1'";
        }

        /// <summary>
        /// Builds the expandable detail table for one order as an HTML fragment. An empty id
        /// returns an empty string. Text columns are HTML-encoded and numeric columns are written
        /// as stored. The footer shows the sum of the 小计 column.
        /// </summary>
        private String loadDetail(String ID)
        {
            if (ID == "")
                return "";

            // Links lines to the order by bill number and to unit by product and by 单位比率 = 换算比率 to
            // get the unit name; a line with no matching unit row is left out of the table and the
            // total.
            string sql = "select a.*,c.单位名称 单位 from expenseDetail a,expense b,unit c where b.id=" + ID + " and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率";
            DataTable dt = conn.ExDataTable(sql);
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
            sb.Append("销售单价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("数量");
            sb.Append("</th>");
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
            // Running total of 小计 for the footer; the cast needs the column to come back as
            // double, so a null 小计 throws.
            double hj = 0;
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<tr class=\"Detail\">");
                sb.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["商品编码"])));
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["条形码"])));
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["商品名称"])));
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["单位"])));
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["规格"])));
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + dr["单价"]);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + dr["数量"]);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + dr["折扣率"]);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + dr["折后单价"]);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + dr["小计"]);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append("&nbsp;" + HttpUtility.HtmlEncode(Convert.ToString(dr["备注"])));
                sb.Append("</td>");
                sb.Append("</tr>");
                hj += (double)dr["小计"];
            }

            // The footer has the same eleven cells as the header, with 合计 under 折后单价 so the total
            // lines up under 小计.
            sb.Append("</tbody>");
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
            sb.Append("<td>");
            sb.Append("&nbsp;" + hj);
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
        /// Approves an unapproved sale. It first reads the order header and lines, makes sure a
        /// stock row exists for each product in the warehouse and updates the customer's price
        /// history. Then, on one transaction, it sets the state from 0 to 1 and adds the received
        /// amount to the bank. It also writes an income account record, subtracts stock and adds
        /// the unpaid part to the customer's receivable.
        /// </summary>
        private string shenhe(string id)
        {
            string sql;
            // The logged-out case is logged under a placeholder user with UserID -1, because the
            // session has no LoginUser to record.
            if (Session["login"] == null)//登录超时
            {
                string result = msgbox.show("审核失败!<br>登录超时或未登录!");//审核失败
                LoginUser lu = new LoginUser();

                lu.IP = "未知";
                lu.Username = "未知";
                lu.UserID = "-1";
                conn.WriteLog(lu, "将ID:" + id + " 的销售单审核失败!登录超时或未登录!");
                return result;
            }

            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售-审核");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }

            // Only statements issued through cmd are bound to this transaction and rolled back
            // together; the reads, stock-row inserts and history writes before the try go through
            // the conn helpers instead.
            SqlConnection cnn = conn.GetConnection();//创建连接
            cnn.Open();//打开连接
            SqlCommand cmd = new SqlCommand();//创建命令对象

            SqlTransaction transaction = cnn.BeginTransaction("transaction");
            cmd.Connection = cnn;
            cmd.Transaction = transaction;//绑定事务对象

            // Header values are kept as strings because they are spliced back into later SQL;
            // Rows[0] requires the id to exist.
            sql = "select 单号,支付银行,收款金额,出货仓库,成交金额,往来单位 from expense where id=" + id;
            DataTable da = conn.ExDataTable(sql);
            string payBank = da.Rows[0]["支付银行"].ToString();
            string ddje = da.Rows[0]["收款金额"].ToString();
            string pihao = da.Rows[0]["单号"].ToString();
            string storage = da.Rows[0]["出货仓库"].ToString();
            string zcje = da.Rows[0]["成交金额"].ToString();
            string supplier = da.Rows[0]["往来单位"].ToString();
            // The unpaid part of the sale, e.g. 成交金额 500 and 收款金额 300 give 200, which is added to
            // the customer's 累计应收款.
            double diff = Convert.ToDouble(zcje) - Convert.ToDouble(ddje);

            da.Clear();

            sql = "select 商品ID,单位比率,折后单价,数量 from expenseDetail where 单据编号='" + pihao + "'";
            da = conn.ExDataTable(sql);

            // Lines are buffered so the stock updates inside the transaction need no second read.
            List<purchaseClass> purchaseList = new List<purchaseClass>();
            foreach (DataRow dr in da.Rows)
            {
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(dr["折后单价"]);
                pc.数量 = Convert.ToDouble(dr["数量"]);
                pc.单位比率 = Convert.ToDouble(dr["单位比率"]);
                pc.商品ID = dr["商品ID"].ToString();
                purchaseList.Add(pc);

                // Inserts a stock row for this product and warehouse when none exists, so the
                // later subtraction has a row to act on and can go below zero.
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pc.商品ID + " and 仓库=" + storage) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pc.商品ID + "," + storage + ")");
                }

                //处理最高/低价格
                DataTable dt = conn.ExDataTable(String.Format("select * from history where 来往单位ID={0} and 商品ID={1} and 单位={2}",supplier,pc.商品ID,pc.单位比率));
                // The first sale of this product and unit to this customer sets the latest,
                // highest and lowest price to this price, all stamped with the current time.
                if(dt.Rows.Count==0)
                {
                    conn.ExecuteSQL(String.Format("insert into history (商品ID,来往单位ID,最近售价,最近售价时间,最高售价,最高售价时间,最低售价,最低售价时间,单位) values ({0},{1},{2},'{3}',{2},'{3}',{2},'{3}',{4})",pc.商品ID,supplier,pc.单价,DateTime.Now,pc.单位比率));
                }
                else
                {
                    // The casts require the stored prices and times to be non-null double and
                    // datetime values.
                    double maxPrice =(double) dt.Rows[0]["最高售价"];
                    double minPrice =(double) dt.Rows[0]["最低售价"];

                    DateTime maxTime =(DateTime) dt.Rows[0]["最高售价时间"];
                    DateTime minTime = (DateTime)dt.Rows[0]["最低售价时间"];
                    
                    double nowPrice = pc.单价;
                    // For example, with max 10 and min 8, a price of 12 raises the max, 7 lowers
                    // the min and 9 changes neither. Because of else-if only one bound moves,
                    // which holds as long as min is not above max.
                    if(nowPrice>maxPrice)
                    {
                        maxPrice=nowPrice;
                        maxTime=DateTime.Now;
                    }
                    else if(nowPrice<minPrice)
                    {
                        minPrice=nowPrice;
                        minTime=DateTime.Now;
                    }
                    // The latest price and its time are always rewritten; the bounds and their
                    // times are written back whether or not they changed.
                    conn.ExecuteSQL(String.Format("update history set 最近售价={0},最高售价={1},最低售价={2},最近售价时间='{3}',最高售价时间='{4}',最低售价时间='{5}' where 商品ID={6} and 来往单位ID={7} and 单位={8}",nowPrice,maxPrice,minPrice,DateTime.Now,maxTime,minTime,pc.商品ID,supplier,pc.单位比率));
                }
            }
            try
            {
                // Only a row still in state 0 is updated. Zero affected rows means the order was
                // already approved, voided or reversed, or the id does not exist. The early return
                // skips the commit, and finally still closes the connection.
                sql = "update expense set 状态=1 where 状态=0 and  id = " + id;//先判断订单是否已经被审核
                cmd.CommandText = sql;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("已经审核过了!");
                }

                // ddje is wrapped in parentheses so the SQL arithmetic stays valid even if the
                // amount is negative.
                sql = String.Format("update bank set 金额=金额+({0}) where id={1}", ddje, payBank);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                string username = ((LoginUser)Session["login"]).Username;
                // Records the received amount as 收入类 income, category 3, state 1, tagged with the
                // bill number in 单号; hongchong later finds this row by that bill number.
                sql = "insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('收入类',3,{0},'{1}',{2},'{3}',1,'{4}')";
                sql = String.Format(sql, payBank, username, ddje,"营业额,对应单号:"+pihao,pihao);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                foreach (purchaseClass pc in purchaseList)
                {
                    // The quantity is converted to base units by the unit ratio, e.g. 2 units with
                    // ratio 12 subtract 24 from stock.
                    sql = String.Format("update stock set 数量=数量-{0} where 商品ID={1} and 仓库={2}", (pc.数量 * pc.单位比率), pc.商品ID, storage);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                // The receivable is only touched when the sale was not fully paid or was overpaid;
                // a negative diff lowers it.
                if (diff != 0)
                {
                    sql = "update supplier set 累计应收款=累计应收款+" + diff + " where id=" + supplier;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();

                // auto=auto marks a batch approval, in which case no message or refresh script is
                // returned per order.
                string auto = Request.QueryString["auto"];

                string result = "";

                if (auto != "auto")//批量审核时取消显示
                {
                    result = msgbox.show("审核成功!");
                    result += "refresh();";//刷新数据
                }

                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单审核成功!");
                return result;

            }
            catch (Exception)
            {
                // Any failure inside the try undoes all cmd statements together and returns a
                // generic failure message; the work done through conn before the try stays in
                // place.
                transaction.Rollback("transaction");//回滚数据
                string result = msgbox.show("审核失败!");//审核失败
                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单审核失败!");
                return result;
            }
            finally
            {
                cnn.Close();
            }

        }
        /// <summary>
        /// Reverses an approved sale, the mirror of shenhe: the state goes from 1 to 3, the
        /// received amount is taken back out of the bank and the account rows for the bill are
        /// marked 3. Stock is added back and the unpaid difference is removed from the customer's
        /// receivable. No stock rows are created and the price history is left unchanged.
        /// </summary>
        private string hongchong(string id)
        {
            string sql;
            if (Session["login"] == null)//登录超时
            {
                string result = msgbox.show("审核失败!<br>登录超时或未登录!");//审核失败
                LoginUser lu = new LoginUser();

                lu.IP = "未知";
                lu.Username = "未知";
                lu.UserID = "-1";
                conn.WriteLog(lu, "将ID:" + id + " 的销售单红冲失败!登录超时或未登录!");
                return result;
            }

            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售-红冲");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }

            SqlConnection cnn = conn.GetConnection();//创建连接
            cnn.Open();//打开连接
            SqlCommand cmd = new SqlCommand();//创建命令对象

            SqlTransaction transaction = cnn.BeginTransaction("transaction");
            cmd.Connection = cnn;
            cmd.Transaction = transaction;//绑定事务对象

            sql = "select 单号,支付银行,收款金额,出货仓库,成交金额,成交金额,往来单位 from expense where id=" + id;
            DataTable da = conn.ExDataTable(sql);
            string payBank = da.Rows[0]["支付银行"].ToString();
            string ddje = da.Rows[0]["收款金额"].ToString();
            string pihao = da.Rows[0]["单号"].ToString();
            string storage = da.Rows[0]["出货仓库"].ToString();
            string zcje = da.Rows[0]["成交金额"].ToString();
            string supplier = da.Rows[0]["往来单位"].ToString();
            double diff = Convert.ToDouble(zcje) - Convert.ToDouble(ddje);

            da.Clear();

            sql = "select 商品ID,单位比率,折后单价,数量 from expenseDetail where 单据编号='" + pihao + "'";
            da = conn.ExDataTable(sql);

            List<purchaseClass> purchaseList = new List<purchaseClass>();
            foreach (DataRow dr in da.Rows)
            {
                purchaseClass pc = new purchaseClass();
                pc.单价 = Convert.ToDouble(dr["折后单价"]);
                pc.数量 = Convert.ToDouble(dr["数量"]);
                pc.单位比率 = Convert.ToDouble(dr["单位比率"]);
                pc.商品ID = dr["商品ID"].ToString();
                purchaseList.Add(pc);
            }
            try
            {
                // Only an approved order (state 1) can be reversed; zero affected rows returns a
                // failure without committing.
                sql = "update expense set 状态=3 where 状态=1 and id = " + id;//只有已审核的订单才能红冲
                cmd.CommandText = sql;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("红冲失败!");
                }

                sql = String.Format("update bank set 金额=金额-({0}) where id={1}", ddje, payBank);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                // Every account row with this bill number is marked 3, not just the one written by
                // shenhe.
                sql = String.Format("update account set 状态=3 where 单号='" + pihao + "'");
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                foreach (purchaseClass pc in purchaseList)
                {
                    // Adds back the same base-unit quantity that shenhe subtracted, e.g. 2 units
                    // with ratio 12 return 24.
                    sql = String.Format("update stock set 数量=数量+{0} where 商品ID={1} and 仓库={2}", (pc.数量 * pc.单位比率), pc.商品ID, storage);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                if (diff != 0)
                {
                    // Subtracts the same 成交金额 minus 收款金额 difference that shenhe added, so an
                    // approve followed by a reversal leaves the receivable where it started.
                    sql = "update supplier set 累计应收款=累计应收款-" + diff + " where id=" + supplier;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
                string result = msgbox.show("红冲成功!");
                result += "refresh();";//刷新数据

                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单红冲成功!");
                return result;

            }
            catch (Exception)
            {
                transaction.Rollback("transaction");//回滚数据
                string result = msgbox.show("红冲失败!");//红冲失败
                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单红冲失败!");
                return result;
            }
            finally
            {
                cnn.Close();
            }
        }
        /// <summary>
        /// Voids an unapproved order with a single guarded update outside any transaction; bank,
        /// stock and accounts are not touched because approval never ran.
        /// </summary>
        private string zuofei(string id)
        {
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售-作废");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            // Only state 0 moves to 2, so an approved order has to be reversed with hongchong
            // instead of voided.
            string sql = "update expense set 状态=2 where 状态=0 and id = " + id;//只有未审核的订单才能作废
            int cs = conn.ExecuteSQL(sql);

            // The bill number is read only for the log text; Rows[0] requires the id to exist.
            DataTable dt = conn.ExDataTable("select 单号 from expense where id=" + id);
            string pihao = dt.Rows[0][0].ToString();

            if (cs > 0)
            {
                string result = msgbox.show("作废成功!");
                result += "refresh();";//刷新数据
                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单作废成功!");
                return result;
            }
            else
            {
                string result = msgbox.show("作废失败!");
                conn.WriteLog(((LoginUser)Session["login"]), "将单号:" + pihao + " 的销售单作废失败!");
                return result;
            }
        }
        /// <summary>
        /// Returns the option list for the search-field dropdown. The three fixed options come
        /// first, and their values match the getDetail branch in Page_Load. After them come the
        /// visible expense columns from tableset in their configured order, with names and labels
        /// HTML-encoded.
        /// </summary>
        private string getSearchDr()
        {
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='expense' and 是否显示=1 order by 排序");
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
        /// Deletes every expense row whose 制单时间 is more than 90 days before now, whatever its state
        /// or type. The affected count chooses among a success message, a "no data" message, and a
        /// failure branch for a negative count.
        /// </summary>
        private string delete()
        {
            string result = "";
            DateTime deleteDate = DateTime.Now.AddDays(-90);//获取90天前日期
            // The cutoff DateTime is turned into text by the current culture's default format and
            // compared as a date literal.
            string sql = string.Format("delete from expense where 制单时间 <'"+deleteDate+"'");
            int cs = conn.ExecuteSQL(sql);
            if (cs > 0)
            {
                result = msgbox.show("删除成功!受影响数据" + cs + "条。");
                result += js.frames_refresh();//刷新数据
                conn.WriteLog(((LoginUser)Session["login"]), "删除了" + cs + "条90天前的产品入库数据!");
            }
            else if (cs == 0)
            {
                result = msgbox.show("没有超过90天的数据!");
                result += js.frames_refresh();//刷新数据
                conn.WriteLog(((LoginUser)Session["login"]), "尝试删除90天前的产品入库数据,但没有超过90天的数据!");
            }
            else
            {
                result = msgbox.show("删除失败!");
                conn.WriteLog(((LoginUser)Session["login"]), "删除90天前的产品入库数据失败!");
            }
            return result;
        }

        /// <summary>
        /// Builds the list body as HTML. It starts from the configured header, adds the warehouse
        /// restriction, then pages the query and renders each row with name lookups and state-based
        /// action buttons. Three totals rows follow (this page, the current filter, all approved
        /// sales), and the text ends with a &lt;RecordCount&gt; marker followed by the page count.
        /// </summary>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)//创建数据库模板
        {
            int pageCount;

            tableStr ts = table.GetTable("expense", true,true);
            // id becomes column 0 so every row can carry it; the cell loop starts at 1 and shows
            // id only as the expander image's dataID.
            ts.DataStr = "id," + ts.DataStr;//添加主键ID到字段头部,用于ADD EDIT等操作!

            bool noID = false;
            // 单号 is needed for the print button. When it is not a configured column it is appended
            // to the query and noID marks it so it is fetched but not shown. IndexOf matches any
            // substring of the list.
            if (ts.DataStr.IndexOf("单号") == -1)
            {
                ts.DataStr += ",单号";
                noID = true;
            }

            // When config's 仓库权限 is on, the list is limited to warehouses the current user
            // manages. If the user manages none, no restriction is added.
            DataTable dt = conn.ExDataTable("select 仓库权限 from config");
            if (dt.Rows.Count > 0)
            {
                bool ckqx = (bool)dt.Rows[0][0];
                if (ckqx)//启用仓库权限
                {
                    dt.Clear();
                    dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (dt.Rows.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRow dr in dt.Rows)
                        {
                            sb.Append(dr["仓库"] + ",");
                        }
                        // Drops the trailing comma so the list forms a valid IN clause, e.g.
                        // "2,5," becomes "2,5".
                        sb.Remove(sb.Length - 1, 1);
                        strWhere += " and 出货仓库 in (" + sb+") ";
                    }
                }
            }

            // pageCount is filled by the pager and sent back at the end after the <RecordCount>
            // marker.
            DataTable pageTable = page.pagination(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);//获得一个分页的数据表
            StringBuilder strret = new StringBuilder();
            // arr lists the queried columns in order, so arr[j] names the value at
            // pageTable.Rows[i][j].
            string[] arr = ts.DataStr.Split(',');
            int cols = arr.Length;
            int status = 0;
            string statusStr = "";
            double zcje = 0, ykje = 0;
            string pihao = "";

            // Widths come in the same order as the visible columns; arr[j] pairs with
            // wdth.Rows[j-1] because arr[0] is the prepended id. The appended 单号 column is
            // skipped, so it needs no width.
            DataTable wdth = conn.ExDataTable("select 显示宽度 from tableset where 表名='expense' and 是否显示=1 order by 排序 asc");

            strret.Append(ts.ThStr);
            // Cuts the last five characters, the closing </tr>, so the 操作 header cell can be added
            // to the same header row.
            strret.Remove(ts.ThStr.Length - 5, 5);

            strret.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");

            if (pageTable.Rows.Count > 0)
            {
                for (int i = 0; i < pageTable.Rows.Count; i++)
                {
                    strret.Append("<tr class='overRow'>");

                    string rowID = pageTable.Rows[i]["id"].ToString();
                    strret.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    strret.Append("<img src=\"../images/plus.gif\" dataID=\"" + rowID + "\" class=\"Imgdetail\"></img>");
                    strret.Append("</td>");
                    for (int j = 1; j < cols; j++)
                    {
                        // Kept in pihao for the print button after the cell loop, so it always
                        // holds the current row's bill number.
                        pihao = pageTable.Rows[i]["单号"].ToString();

                        // Skips only the hidden 单号 column that was appended when it was not
                        // configured for display.
                        if (!noID|| arr[j]!="单号")
                        {
                            strret.Append("<td><div class=\"cutDiv\" style=\"width:" + wdth.Rows[j-1][0] + "px\">");
                            if (arr[j] == "收款日期" || arr[j] == "制单时间")
                            {
                                strret.Append(((DateTime)pageTable.Rows[i][j]).ToString("yyyy-MM-dd"));
                            }
                            else if (arr[j] == "往来单位")
                            {
                                strret.Append(HttpUtility.HtmlEncode(getSupplier(pageTable.Rows[i][j].ToString())));
                            }
                            else if (arr[j] == "支付银行")
                            {
                                strret.Append(HttpUtility.HtmlEncode(getbankName(pageTable.Rows[i][j].ToString())));
                            }
                            else if (arr[j] == "制单人" || arr[j] == "业务员")
                            {
                                strret.Append(HttpUtility.HtmlEncode(getUsersName(pageTable.Rows[i][j].ToString())));
                            }
                            else if (arr[j] == "成交金额" || arr[j] == "收款金额")
                            {
                                if (pageTable.Rows[i][j].ToString() == "")
                                {
                                    strret.Append("0.00");
                                }
                                else
                                {
                                    // A positive amount is shown in blue currency format and added
                                    // to the page totals only when the row is approved (状态 1).
                                    // Zero shows as currency zero, and a negative value leaves the
                                    // cell empty.
                                    double tj = (double)pageTable.Rows[i][j];
                                    if (tj > 0)
                                    {
                                        strret.Append("<font color=\"blue\">" + tj.ToString("C") + "</font>");
                                        if((int)pageTable.Rows[i]["状态"]==1)
                                        {
                                            if (arr[j] == "成交金额")
                                            {
                                                zcje += tj;
                                            }
                                            else if (arr[j] == "收款金额")
                                            {
                                                ykje += tj;
                                            }
                                        }
                                    }
                                    else if (tj == 0)
                                    {
                                        strret.Append(Convert.ToDouble("0.00").ToString("C"));
                                    }
                                }

                            }
                            else if (arr[j] == "出货仓库")
                            {
                                strret.Append(HttpUtility.HtmlEncode(getDepot(pageTable.Rows[i][j].ToString())));
                            }
                            else if (arr[j] == "补单")
                            {
                                // The image name is built from the stored value, e.g. 1 selects
                                // cb1.gif.
                                strret.Append("<img src=\"../images/cb" + pageTable.Rows[i][j] + ".gif\"></img>");
                            }
                            else if (arr[j] == "状态")
                            {
                                // status is set here and also picks the action buttons after the
                                // loop; it changes only when 状态 is among the displayed columns.
                                status = (int)pageTable.Rows[i][j];
                                if (status == 0)
                                {
                                    statusStr = "未审核";
                                }
                                else if (status == 1)
                                {
                                    statusStr = "已审核";
                                }
                                else if (status == 2)
                                {
                                    statusStr = "已作废";
                                }
                                else if (status == 3)
                                {
                                    statusStr = "已红冲";
                                }
                                strret.Append("<img src=\"../images/_sh" + status + ".gif\" tip=\"" + statusStr + "\"></img>");
                            }
                            else
                            {
                                strret.Append(HttpUtility.HtmlEncode(Convert.ToString(pageTable.Rows[i][j])));
                            }
                            strret.Append("</div></td>");
                        }                    
                    }

                    strret.Append("<td>");
                    // An unapproved order gets active approve and void buttons; an approved one
                    // gets only the reversal button. Voided or reversed orders get all three
                    // greyed out, and print is always available.
                    if (status == 0)
                    {
                        strret.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + rowID + ");\" class=\"imgButton\"></img>");
                        strret.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + rowID + ");\"  class=\"imgButton\"></img>");
                        strret.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (status == 1)
                    {
                        strret.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strret.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strret.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + rowID + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        strret.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strret.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strret.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    strret.Append("<img src=\"../images/print.gif\" onclick=\"goprint('"+pihao+"');\" class=\"imgButton\" tip=\"打印\"></img>");
                    strret.Append("</td>");
                    strret.Append("</tr>");
                    strret.Append("\n\r");

                }
                // Page totals: the customer debt is 成交金额 minus 收款金额, e.g. 500 and 300 show 200.
                strret.Append("<tr><td colspan=\"" + (cols + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前页统计</label><label>成交金额：</label><label class=\"srmoney\">" + zcje.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + ykje.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (zcje - ykje).ToString("C") + "</label></div></td></tr>");

            }
            else
            {
                strret.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // Keeps the totals query valid if the filter is empty; Page_Load always passes a
            // non-empty filter.
            if (strWhere == "")
            {
                strWhere = "1=1";
            }

            ykje = zcje = 0;
            // Totals of approved rows for the whole current filter, not just this page; a SUM over
            // no rows comes back NULL and stays 0.
            pageTable = conn.ExDataTable("select sum(成交金额),sum(收款金额) from expense where 状态=1 and " + strWhere);
            if (pageTable.Rows.Count > 0)
            {
                if (pageTable.Rows[0][0].ToString() != "")
                {
                    zcje = (double)pageTable.Rows[0][0];
                }
                if (pageTable.Rows[0][1].ToString() != "")
                {
                    ykje = (double)pageTable.Rows[0][1];
                }
            }

            strret.Append("<tr><td colspan=\"" + (cols + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前条件统计</label><label>成交金额：</label><label class=\"srmoney\">" + zcje.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + ykje.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (zcje - ykje).ToString("C") + "</label></div></td></tr>");

            ykje = zcje = 0;
            // Totals over all approved sales, with no search or warehouse filter.
            pageTable = conn.ExDataTable("select sum(成交金额),sum(收款金额) from expense where 状态=1 and 类型=1 ");
            if (pageTable.Rows.Count > 0)
            {
                if (pageTable.Rows[0][0].ToString() != "")
                {
                    zcje = (double)pageTable.Rows[0][0];
                }
                if (pageTable.Rows[0][1].ToString() != "")
                {
                    ykje = (double)pageTable.Rows[0][1];
                }
            }

            // An aggregate query with no GROUP BY always returns one row, so this row is always
            // shown.
            if (pageTable.Rows.Count > 0)
            {
                strret.Append("<tr><td colspan=\"" + (cols + 1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">所有数据统计</label><label>成交金额：</label><label class=\"srmoney\">" + zcje.ToString("C") + "</label><label>已收款金额：</label><label class=\"ykmoney\">" + ykje.ToString("C") + "</label><label>客户欠款金额：</label><label class=\"zcmoney\">" + (zcje - ykje).ToString("C") + "</label></div></td></tr>");
            }

            pageTable.Clear();
            // Appended after all rows as a marker followed by the page count.
            strret.Append("<RecordCount>" + pageCount);

            return strret.ToString();
        }

        /// <summary>
        /// Returns the full name for a warehouse id, or "" when the id is empty or not found;
        /// createTD calls it once per cell, so each call runs one query.
        /// </summary>
        private string getDepot(string ID)//获取仓库,传入仓库ID,返回仓库全称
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


        /// <summary>
        /// Same lookup pattern for the counterparty's full name, with "" for an empty or unknown
        /// id.
        /// </summary>
        private string getSupplier(string ID)//获取往来单位,传入往来单位ID,返回往来单位全称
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


        /// <summary>
        /// Same lookup pattern for a bank account's full name.
        /// </summary>
        private string getbankName(String ID)//获取银行名称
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


        /// <summary>
        /// Same lookup pattern for a user's account name, used for both 制单人 and 业务员 cells.
        /// </summary>
        private string getUsersName(String ID)//获取用户账号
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
        /// Turns search text into a comma-joined list of matching bank ids, e.g. "3,7". It returns
        /// "" for empty text, meaning no filter, and "-1" when nothing matches, which keeps the IN
        /// clause valid but empty.
        /// </summary>
        private string getBankID(String str)//获取支付银行账户ID
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from bank where 全称 like '%" + sqlText(str) + "%'");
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
                return "-1";
            return sb.ToString();
        }

        /// <summary>
        /// Same pattern over user account names; used for both the 制单人 and 业务员 searches.
        /// </summary>
        private string getUsersID(String str)//获取账号用户ID
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from users where 账号 like '%" + sqlText(str) + "%'");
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
                return "-1";
            return sb.ToString();
        }

        /// <summary>
        /// Same pattern over counterparty full names.
        /// </summary>
        private string getSupplierID(String str)//往来单位的ID,因主表存的是往来单位ID号,搜往来单位时先转换
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from supplier where 全称 like '%" + sqlText(str) + "%'");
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
                return "-1";
            return sb.ToString();
        }

        /// <summary>
        /// Same pattern over warehouse full names, feeding the 出货仓库 filter.
        /// </summary>
        private string getDepotID(String str)//获取仓库ID
        {
            if (str == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select id from depot where 全称 like '%" + sqlText(str) + "%'");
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
                return "-1";
            return sb.ToString();
        }
    }

}

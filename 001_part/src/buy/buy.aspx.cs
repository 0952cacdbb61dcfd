/*
 * Serves the purchase-receipt list page. Page_Load checks the session login and the 采购-查询 right,
 * then dispatches on the type query parameter. Each AJAX call gets back an HTML fragment or a
 * script string, after which the response is ended. The refresh action turns the search parameters
 * into a WHERE clause, and createTD pages through it, rendering rows, per-row action buttons and
 * three sets of totals. shenhe, zuofei and hongchong move a receipt through the 状态 values 0
 * unreviewed, 1 reviewed, 2 voided and 3 reversed; review and reversal make mirror-image changes
 * to bank balance, account rows, stock and supplier payables inside one SqlTransaction. The small
 * get* helpers translate between ids and display names in both directions.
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
using System.Collections.Generic;
using System.Text;

namespace 进销存高级版.buy
{
    public partial class buy : System.Web.UI.Page
    {
        /// <summary>
        /// Every request passes the login and 采购-查询 checks first. A request with no recognised type
        /// value falls through and renders the page normally. Each AJAX branch writes its result
        /// and calls Response.End, so no page markup follows the fragment.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);//设置页面不缓存，解决HTML控件在FF3.0里面刷新后不保存的BUG
            //验证登录
            if (Session["login"] == null)
            {
                // With no session the alert script is registered and the method returns, so none
                // of the actions below run for a request without a login.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //验证权限
            Boolean hasPower = power.get(((LoginUser)(Session["login"])).UserID, "采购-查询");
            if (hasPower == false)
            {
                // A logged-in user without the query right is redirected the same way, before any
                // action is dispatched.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            //验证请求
            String action = Request.QueryString["type"];
            if (action == "refresh")//刷新
            {
                String where = Request.QueryString["where"];//条件
                String whereName = Request.QueryString["whereName"];//条件
                String pagesize = Request.QueryString["pagesize"];//分页大小
                String pageindex = Request.QueryString["page"];//页号
                String startDate = Request.QueryString["startDate"];//条件
                String endDate = Request.QueryString["endDate"];//条件
                // The date column name arrives HTML-encoded; it is decoded here and later wrapped
                // by sqlName before it enters the SQL text.
                string dateType = Server.HtmlDecode(Request.QueryString["dateType"]);//日期类型
                // A missing page size becomes 15, and a missing or zero page number becomes 1, so
                // paging always starts from the first page when the client omits them.
                if (string.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (string.IsNullOrEmpty(pageindex))
                {
                    pageindex = "1";
                }
                if (pageindex == "0")
                {
                    pageindex = "1";
                }
                string strWhere = "";

                // Style 120 turns the date column into yyyy-mm-dd text, so both bounds compare as
                // strings and include whole days, the time part being dropped. The fragment ends
                // in 'and ', so every branch below must append a complete predicate; that is why
                // the fallbacks add 1=1.
                if (startDate != "" && endDate != "")
                {
                    strWhere = " convert(char(10)," + sqlName(dateType) + ",120) >='" + sqlStr(startDate) + "' and convert(char(10)," + sqlName(dateType) + ",120) <='" + sqlStr(endDate) + "' and ";
                }

                // Choosing id adds no filter; 1=1 only completes the trailing 'and' left by the
                // date fragment.
                if (whereName == "id")
                {
                    strWhere += " 1=1";
                }
                else if (whereName == "支付银行")
                {
                    // getBankID returns '' for empty search text, so the branch falls back to 1=1.
                    // When no bank name matches it returns '-1', so the IN list always has an
                    // entry.
                    string bankidstr = getBankID(where);
                    if (bankidstr != "")
                    {
                        strWhere = strWhere + " 支付银行 in (" + bankidstr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "往来单位")
                {
                    // Same pattern as the bank search, matched against supplier full names.
                    string supplieridstr = getSupplierID(where);
                    if (supplieridstr != "")
                    {
                        strWhere = strWhere + " 往来单位 in (" + supplieridstr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "商品名称" || whereName == "条形码" || whereName == "商品编码")
                {
                    // These three fields live on the detail rows, so the match runs in
                    // receiptsDetail and receipts are then selected by their 单号. getDetail returns
                    // quoted numbers, or '-1' when nothing matches, so the IN clause is always
                    // filled; an empty search text matches every detail row.
                    string stridstr = getDetail(whereName, where);
                  
                        strWhere = strWhere + "单号 in (" + stridstr + ")";
                    
                  
                }
                else if (whereName == "制单人")
                {
                    // Users are matched by 账号; the same helper also serves the 业务员 branch below.
                    string useridstr = getUsersID(where);
                    if (useridstr != "")
                    {
                        strWhere = strWhere + " 制单人 in (" + useridstr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "入货仓库")
                {
                    // Warehouses are matched on their 全称; empty text leaves the warehouse
                    // unfiltered.
                    string depotidstr = getDepotID(where);

                    if (depotidstr != "")
                    {
                        strWhere = strWhere + " 入货仓库 in (" + depotidstr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "业务员")
                {
                    string useridstr = getUsersID(where);

                    if (useridstr != "")
                    {
                        strWhere = strWhere + " 业务员 in (" + useridstr + ")";
                    }
                    else
                    {
                        strWhere += " 1=1";
                    }
                }
                else if (whereName == "状态")
                {
                    // sqlId lets only digits reach the SQL text, e.g. '1' stays 1 and 'x' becomes
                    // -1, which matches no listed state.
                    strWhere = strWhere + " 状态 =" + sqlId(where);
                }
                else if (where != "")
                {
                    // Any other field name is bracketed and matched as a substring, with single
                    // quotes in the search text doubled first.
                    strWhere += sqlName(whereName) + " like '%" + sqlStr(where) + "%'";
                }
                else
                {
                    // Empty search text on any other field leaves only the date filter, if one was
                    // given.
                    strWhere += " 1=1";
                }
                // Only receipts with 类型=1 are listed; the all-data totals in createTD use the same
                // restriction.
                strWhere += " and 类型=1";
                // The response body is the row HTML followed by a <RecordCount> marker and the
                // page count.
                Response.Write(this.createTD("receipts", "id", Convert.ToInt32(pagesize), Convert.ToInt32(pageindex), true, strWhere));
                Response.End();
                return;
            }
            else if (action == "getSelect")//获取查询域
            {
                Response.Write(getSearchDr());
                Response.End();
                return;
            }
            else if (action == "shenhe")//审核
            {
                String id = Request.QueryString["id"];
                // The id is passed on raw; each handler normalises it with sqlId after its own
                // permission checks.
                Response.Write(shenhe(id));
                Response.End();
                return;
            }
            else if (action == "zuofei")//作废
            {
                String id = Request.QueryString["id"];
                Response.Write(zuofei(id));
                Response.End();
                return;
            }
            else if(action=="hongchong")//红冲
            {
                String id = Request.QueryString["id"];
                Response.Write(hongchong(id));
                Response.End();
                return;
            }
            else if(action=="detail")//明细
            {
                String id = Request.QueryString["id"];
                Response.Write(loadDetail(id));
                Response.End();
                return;
            }
            else if (action == "delete")
            {
                // delete takes no id; it purges receipts by age only.
                Response.Write(delete());
                Response.End();
                return;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string sqlStr(string str)
        {
            return str == null ? null : str.Replace("'", "''");
        }

        /// <summary>
        /// Returns the decimal form of a long, or -1 otherwise. For example, '007' gives '7', while
        /// '12a' and null give '-1'. Callers concatenate the result unquoted.
        /// </summary>
        private static string sqlId(string str)
        {
            long num;
            return long.TryParse(str, out num) ? num.ToString() : "-1";
        }

        /// <summary>
        /// Wraps a column name in brackets and doubles any closing bracket, e.g. a]b becomes
        /// [a]]b]; null becomes [].
        /// </summary>
        private static string sqlName(string str)
        {
            return "[" + (str ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Builds the detail table for one receipt. An empty id gives an empty string, and any
        /// other value passes through sqlId first.
        /// </summary>
        private string loadDetail(string ID)
        {
            if (ID == "") { return ""; }
            ID = sqlId(ID);

            // Detail rows are tied to the receipt through 单据编号=单号. The unit name comes from the
            // unit row whose 换算比率 equals the row's 单位比率, so a detail row without such a unit row
            // does not appear.
            DataTable dt = conn.ExDataTable("select a.*,c.单位名称 单位 from receiptsDetail a,receipts b,unit c where b.id="+ID+" and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率");

            StringBuilder detailStr = new StringBuilder();
            detailStr.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            detailStr.Append("<thead>");
            detailStr.Append("<tr>");
            detailStr.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            detailStr.Append("商品编码");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("条形码");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("商品名称");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("单位");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("规格");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("采购单价");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("数量");
            detailStr.Append("</th>");
            detailStr.Append("<th tip=\"按百份比计算\">");
            detailStr.Append("折扣率");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("折后单价");
            detailStr.Append("</th>");
            detailStr.Append("<th>");
            detailStr.Append("小计");
            detailStr.Append("</th>");
            detailStr.Append("<th class=\"none\">");
            detailStr.Append("备注");
            detailStr.Append("</th>");

            detailStr.Append("</tr>");
            detailStr.Append("</thead>");
            detailStr.Append("<tbody>");
            Double totalMoney = 0;
            foreach (DataRow row in dt.Rows)
            {
                detailStr.Append("<tr class=\"Detail\">");
                detailStr.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                // Text columns are HTML-encoded; the numeric columns below are appended through
                // their default string form.
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["商品编码"])));
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["条形码"])));
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["商品名称"])));
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["单位"])));
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["规格"])));
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(row["单价"]);
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(row["数量"]);
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(row["折扣率"]);
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(row["折后单价"]);
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(row["小计"]);
                detailStr.Append("</td>");
                detailStr.Append("<td>&nbsp;");
                detailStr.Append(HttpUtility.HtmlEncode(Convert.ToString(row["备注"])));
                detailStr.Append("</td>");

                detailStr.Append("</tr>");

                // The cast requires 小计 to come back as a SQL float. For example, rows of 30 and
                // 45.5 give a footer total of 75.5.
                totalMoney += (Double)row["小计"];
            }
            detailStr.Append("</tbody>");
            // The footer has eleven cells to match the header: eight blanks, the 合计 label under
            // 折后单价, the total under 小计 and a blank under 备注.
            detailStr.Append("<tfoot>");
            detailStr.Append("<tr>");
            detailStr.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("合计:");
            detailStr.Append("</td>");
            detailStr.Append("<td>&nbsp;");
            detailStr.Append(totalMoney);
            detailStr.Append("</td>");
            detailStr.Append("<td>");
            detailStr.Append("&nbsp;");
            detailStr.Append("</td>");

            detailStr.Append("</tr>");
            detailStr.Append("</tfoot>");
            detailStr.Append("</table>");
            return detailStr.ToString();
        }

        /// <summary>
        /// Reviews an unreviewed receipt. First it makes sure a stock row exists for each detail
        /// row and records price history. Then, inside the transaction, it flips 状态 from 0 to 1,
        /// pays from the bank, books the expense, adds stock and raises the supplier payable.
        /// </summary>
        private string shenhe(string id)//审核
        {

            //1、检查是否登录
            if (Session["login"] == null)
            {
                // Without a session the failure is still logged, under a placeholder user with
                // UserID -1.
                string jsStr = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser user = new LoginUser();
                user.IP = "未知";
                user.Username = "未知";
                user.UserID = "-1";
                conn.WriteLog(user, "将ID:" + id + " 的采购单审核失败!登录超时或未登录!");
                return jsStr;
            }
            if (!power.get(((LoginUser)Session["login"]).UserID, "采购-审核"))
            {
                return msgbox.show("您没有这个权限!");
            }
            // The id is normalised only after both checks, so the log above records the value as
            // the client sent it.
            id = sqlId(id);

            
            //先取得表头里的信息
            System.Data.SqlClient.SqlConnection connection = conn.GetConnection();
            connection.Open();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            // The transaction is named so the catch block can roll back by that name; every
            // statement sent through cmd runs inside it.
            System.Data.SqlClient.SqlTransaction tx = connection.BeginTransaction("transaction");
            cmd.Connection = connection;
            cmd.Transaction = tx;
            string sql = "select 单号,支付银行,付款金额,入货仓库,成交金额,往来单位 from receipts where id=" + id;
            // The header is read through conn rather than cmd, and Rows[0] is read directly, so
            // the receipt must exist.
            DataTable dt = conn.ExDataTable(sql);
            string paybankid = dt.Rows[0]["支付银行"].ToString();
            string paymoney = dt.Rows[0]["付款金额"].ToString();
            string djbh = dt.Rows[0]["单号"].ToString();

            string depotid = dt.Rows[0]["入货仓库"].ToString();
            string shouldpaymoney = dt.Rows[0]["成交金额"].ToString();
            string supplierid = dt.Rows[0]["往来单位"].ToString();

            // The unpaid part becomes supplier debt, e.g. 成交金额 1000 and 付款金额 600 give 400.
            Double payzhaiwu = Convert.ToDouble(shouldpaymoney) - Convert.ToDouble(paymoney);

            dt.Clear();
            sql = "select 商品ID,单位比率,折后单价,数量 from receiptsDetail where 单据编号='" + djbh + "'";
            dt = conn.ExDataTable(sql);
            // The detail rows are copied into purchaseClass items carrying discounted price,
            // quantity, unit ratio and product id. The stock step inside the transaction reads
            // them from this list.
            List<purchaseClass> spIDlist = new List<purchaseClass>();
            foreach (DataRow row in dt.Rows)
            {
                purchaseClass pcc = new purchaseClass();
                pcc.单价 = Convert.ToDouble(row["折后单价"]);
                pcc.数量 = Convert.ToDouble(row["数量"]);
                pcc.单位比率 = Convert.ToDouble(row["单位比率"]);
                pcc.商品ID = row["商品ID"].ToString();
                spIDlist.Add(pcc);


                // A stock row for this product and warehouse is created when missing, so the later
                // 数量=数量+... update has a row to change.
                int countStock = (int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pcc.商品ID + " and 仓库=" + depotid);
                if (countStock == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pcc.商品ID + "," + depotid + ")");//添加库存
                }

                // Price history is keyed by product and unit ratio. A first purchase seeds the
                // latest, highest and lowest price with the same price and time.
                DataTable dthis = conn.ExDataTable("select * from buyHistory where 商品ID=" + pcc.商品ID + " and 单位=" + pcc.单位比率);
                if (dthis.Rows.Count == 0)
                {
                    conn.ExecuteSQL("insert into buyHistory (商品ID,单位,最近采购价,最近采购时间,最高采购价,最高采购时间,最低采购价,最低采购时间) values (" + pcc.商品ID + "," + pcc.单位比率 + "," + pcc.单价 + ",'" + System.DateTime.Now + "'," + pcc.单价 + ",'" + System.DateTime.Now + "'," + pcc.单价 + ",'" + System.DateTime.Now + "')");
                }
                else
                {
                    Double maxpurchase = (Double)dthis.Rows[0]["最高采购价"];
                    Double minpurchase = (Double)dthis.Rows[0]["最低采购价"];
                    DateTime maxdate = (DateTime)dthis.Rows[0]["最高采购时间"];
                    DateTime mindate = (DateTime)dthis.Rows[0]["最低采购时间"];
                    Double Purprice = Convert.ToDouble(pcc.单价);
                    Double conversionrate = (Double)dthis.Rows[0]["单位"];
                    // The else-if lets one purchase move at most one bound. With highest 10 and
                    // lowest 8: a price of 12 raises the highest and stamps it now, 7 lowers the
                    // lowest, and 9 changes only the latest price and time.
                    if (Purprice > maxpurchase)
                    {
                        maxpurchase = Purprice;
                        maxdate = System.DateTime.Now;
                    }
                    else if (Purprice < minpurchase)
                    {
                        minpurchase = Purprice;
                        mindate = System.DateTime.Now;
                    }
                    string updaetexecutestr = @"update buyHistory set 最近采购价={0},最高采购价={1},最低采购价={2},最近采购时间='{3}',最高采购时间='{4}',最低采购时间='{5}' where 商品ID={6} and 单位={7}";
                    conn.ExecuteSQL(string.Format(updaetexecutestr, Purprice, maxpurchase, minpurchase, System.DateTime.Now, maxdate, mindate, pcc.商品ID, pcc.单位比率));


                }



            }




            try
            {
                //1、将采购单状态修改为：已审核
                sql = "update receipts set 状态=1 where 状态=0 and  id = " + id;
                cmd.CommandText = sql;
                int receiptstNum = cmd.ExecuteNonQuery();
                if (receiptstNum == 0)//解决双击的BUG
                {
                    return msgbox.show("已经审核过了!");
                }



                //2、扣除银行对应金 
                sql = string.Format(@"update bank set 金额=金额-({0}) where id={1}", paymoney, paybankid);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

                string sjr = ((LoginUser)Session["login"]).Username;//得到当前登录人姓名
                //3、添加收支记录
                sql = string.Format(@"insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('支出类',6,{0},'{1}',{2},'{3}',1,'{4}')", paybankid, sqlStr(sjr), "-" + paymoney, "采购成本,对应单号:" + djbh, djbh);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();


                //4、循环处理每个商品的库存,数量，金额
                foreach (purchaseClass sp in spIDlist)
                {
                    // Stock is kept in base units. For example, 5 boxes at ratio 12 add 60 to 数量
                    // and 历史数量, while 历史金额 grows by discounted price times entered quantity, 5 ×
                    // 24 = 120.
                    sql = @"update stock set 数量=数量+{0},历史数量=历史数量+{0},历史金额=历史金额+{1} where 商品ID={2} and 仓库={3}";
                    sql = string.Format(sql, sp.数量 * sp.单位比率, sp.单价 * sp.数量, sp.商品ID, depotid);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                //5、记录往来单位应付款
                if (payzhaiwu != 0)
                {
                    sql = @"update supplier set 累计应付款=累计应付款+" + payzhaiwu + " where id=" + supplierid;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                tx.Commit();

                string jsStr;
                //6、返回成功的Ajax提示
                string auto = Request.QueryString["auto"];
                jsStr = "";
                if (auto != "auto")
                {
                    jsStr = msgbox.show("审核成功!");
                    jsStr += "refresh();";
                }
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单审核成功!");
                return jsStr;
            }
            catch (Exception ex)
            {
                // Any exception in the transactional steps rolls all of them back together and
                // returns a failure message.
                tx.Rollback("transaction");
                string jsStr = msgbox.show("审核失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单审核失败!");
                return jsStr;
            }
            finally
            {
                // The connection is closed on every path out of the try, including the early
                // return.
                connection.Close();
            }
        }

        /// <summary>
        /// Reverses a reviewed receipt by flipping 状态 from 1 to 3 and undoing each transactional
        /// step of shenhe: the bank payment returns, account rows are marked, stock is removed and
        /// the supplier payable is lowered. Price history and stock rows stay as they are.
        /// </summary>
        private string hongchong(string id)//红冲
        {

            //1、检查是否登录
            if (Session["login"] == null)
            {
                string jsStr = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser user = new LoginUser();
                user.IP = "未知";
                user.Username = "未知";
                user.UserID = "-1";
                conn.WriteLog(user, "将ID:" + id + " 的采购单红冲失败!登录超时或未登录!");
                return jsStr;
            }
            if (!power.get(((LoginUser)Session["login"]).UserID, "采购-红冲"))
            {
                return msgbox.show("您没有这个权限!");
            }
            id = sqlId(id);


            //先取得表头里的信息
            System.Data.SqlClient.SqlConnection connection = conn.GetConnection();
            connection.Open();
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            System.Data.SqlClient.SqlTransaction tx = connection.BeginTransaction("transaction");
            cmd.Connection = connection;
            cmd.Transaction = tx;
            string sql = "select 单号,支付银行,付款金额,入货仓库,成交金额,成交金额,往来单位 from receipts where id=" + id;
            DataTable dt = conn.ExDataTable(sql);
            string paybankid = dt.Rows[0]["支付银行"].ToString();
            string paymoney = dt.Rows[0]["付款金额"].ToString();
            string djbh = dt.Rows[0]["单号"].ToString();

            string depotid = dt.Rows[0]["入货仓库"].ToString();
            string shouldpaymoney = dt.Rows[0]["成交金额"].ToString();
            string supplierid = dt.Rows[0]["往来单位"].ToString();

            // Same difference as in shenhe, here subtracted from the supplier.
            Double payzhaiwu = Convert.ToDouble(shouldpaymoney) - Convert.ToDouble(paymoney);

            dt.Clear();
            sql = "select 商品ID,单位比率,折后单价,数量 from receiptsDetail where 单据编号='" + djbh + "'";
            dt = conn.ExDataTable(sql);
            List<purchaseClass> spIDlist = new List<purchaseClass>();
            
            foreach (DataRow row in dt.Rows)
            {
                purchaseClass pcc = new purchaseClass();
                pcc.单价 = Convert.ToDouble(row["折后单价"]);
                pcc.数量 = Convert.ToDouble(row["数量"]);
                pcc.单位比率 = Convert.ToDouble(row["单位比率"]);
                pcc.商品ID = row["商品ID"].ToString();
                spIDlist.Add(pcc);

            }




            try
            {
                //1、将采购单状态修改为：已红冲
                sql = "update receipts set 状态=3 where 状态=1 and id = " + id;
                cmd.CommandText = sql;
                if (cmd.ExecuteNonQuery() == 0)//只红冲已审核的单据
                {
                    tx.Rollback();
                    return msgbox.show("红冲失败!");
                }



                //2、把银行对应数据修改回来
                sql = string.Format(@"update bank set 金额=金额+({0}) where id={1}", paymoney, paybankid);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();

    
                //把采购单从账上删除
                sql = string.Format(@"update account set 状态=3 where 单号='"+djbh+"'");
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();


                //3、循环处理每个商品的库存,数量,金额
                foreach (purchaseClass sp in spIDlist)
                {
                    // Subtracts exactly what shenhe added, in base units and discounted value,
                    // e.g. 60 units and 120 for the 5-box example.
                    sql = @"update stock set 数量=数量-{0},历史数量=历史数量-{0},历史金额=历史金额-{1} where 商品ID={2} and 仓库={3}";
                    sql = string.Format(sql, sp.数量 * sp.单位比率, sp.单价 * sp.数量, sp.商品ID, depotid);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                //4、记录往来单位应付款
                if (payzhaiwu != 0)
                {
                    // The parentheses keep a negative difference from an overpayment from turning
                    // into a double minus.
                    sql = @"update supplier set 累计应付款=累计应付款-(" + payzhaiwu + ") where id=" + supplierid;
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                tx.Commit();

                string jsStr;
                //5、返回成功的Ajax提示
                jsStr = msgbox.show("红冲成功!");
                jsStr += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单红冲成功!");
                return jsStr;
            }
            catch (Exception ex)
            {
                tx.Rollback("transaction");
                string jsStr = msgbox.show("红冲失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单红冲失败!");
                return jsStr;
            }
            finally
            {
                connection.Close();
            }
        }


        /// <summary>
        /// Voids a receipt only while it is unreviewed (状态 0 to 2). Nothing outside receipts
        /// changes, because review is what moves money and stock.
        /// </summary>
        private string zuofei(string id)//作废
        {
            if (!power.get(((LoginUser)Session["login"]).UserID, "采购-作废"))
            {
                return msgbox.show("您没有这个权限!");
            }
            id = sqlId(id);

            string sql = "update receipts set 状态=2 where 状态=0 and id = " + id;
            int row = conn.ExecuteSQL(sql);

            // The 单号 is read after the update only for the log text, and Rows[0] requires the id
            // to exist.
            DataTable dt = conn.ExDataTable("select 单号 from receipts where id=" + id);
            string djbh = dt.Rows[0][0].ToString();
            // Zero affected rows means the receipt was not in state 0, and a failure message is
            // returned.
            if (row > 0)
            {
                string jsStr = msgbox.show("作废成功!");
                jsStr += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单作废成功!");
                return jsStr;
            }
            else
            {
                string jsStr = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的采购单作废失败!");
                return jsStr;
            }
        }

        /// <summary>
        /// Builds the option list for the search field. It starts with three detail-level fields
        /// that Page_Load routes to getDetail. Then comes every visible receipts column from
        /// tableset in 排序 order, each option's value being the column name that Page_Load later
        /// brackets.
        /// </summary>
        private string getSearchDr()
        {
            //创建检索域
            String sql = "select 字段名,显示名 from tableset where 表名='receipts' and 是否显示=1 order by 排序";
            DataTable dt = conn.ExDataTable(sql);
            StringBuilder SearchStr = new StringBuilder();
            SearchStr.Append("<option value=\"商品名称\">商品名称</option>");
            SearchStr.Append("<option value=\"条形码\">条形码</option>");
            SearchStr.Append("<option value=\"商品编码\">编码</option>");
            foreach (DataRow row in dt.Rows)
            {
                SearchStr.Append("<option value=\"" + HttpUtility.HtmlEncode(Convert.ToString(row["字段名"])) + "\">" + HttpUtility.HtmlEncode(Convert.ToString(row["显示名"])) + "</option>");
            }
            return SearchStr.ToString();
        }

        private string delete()
        {
            string jsStr = "";
            DateTime today = DateTime.Now.AddDays(-90);//90天之内的数据不删除
            // The cutoff is turned into text by DateTime's default formatting and compared with
            // 制单时间 as a quoted literal.
            string executestr = string.Format(@"delete from receipts where 制单时间 <'" + today + "'");
            int num = conn.ExecuteSQL(executestr);
            // A positive count reports success and zero means nothing was old enough; any other
            // value is reported as a failure.
            if (num > 0)
            {
                jsStr = msgbox.show("删除成功!受影响数据" + num + "条。");
                jsStr += js.frames_refresh();

                conn.WriteLog((LoginUser)(Session["login"]), "删除了" + num + "条90天前的产品入库数据!");
            }
            else if (num == 0)
            {
                jsStr = msgbox.show("没有超过90天的数据!");
                jsStr += js.frames_refresh();

                conn.WriteLog((LoginUser)(Session["login"]), "尝试删除90天前的产品入库数据,但没有超过90天的数据!");
            }
            else
            {
                jsStr = msgbox.show("删除失败!");
                conn.WriteLog((LoginUser)(Session["login"]), "删除90天前的产品入库数据失败!");
            }
            return jsStr;
        }
        /// <summary>
        /// 创建表格html
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="fldName">主键</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="orderType">0顺序/1倒序</param>
        /// <param name="strWhere">搜索条件（不带where）</param>
        /// <returns></returns>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int pageCount;
            tableStr table1 = table.GetTable("receipts", true, true);
            // id goes first, so strarr[0] is the key; the cell loop starts at 1 and puts the id on
            // the row's expand image instead.
            table1.DataStr = "id," + table1.DataStr;

            DataTable Userdt = conn.ExDataTable("select 仓库权限 from config");
            if (Userdt.Rows.Count > 0)
            {
                // The config flag switches warehouse permission on. The user's managed warehouses
                // are then added as an IN filter, and a user who manages none gets no extra
                // filter.
                Boolean CKqxBool = (Boolean)Userdt.Rows[0][0];
                if (CKqxBool == true)//启动仓库权限
                {
                    Userdt.Clear();
                    Userdt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)(Session["login"])).UserID);
                    if (Userdt.Rows.Count > 0)
                    {
                        StringBuilder DepotStr = new StringBuilder();
                        foreach (DataRow rowRoles in Userdt.Rows)
                        {
                            DepotStr.Append(rowRoles["仓库"] + ",");
                        }
                        // Drops the trailing comma, e.g. '3,5,' becomes '3,5'.
                        DepotStr.Remove(DepotStr.Length - 1, 1);
                        strWhere = strWhere + " and 入货仓库 in ("+DepotStr+") ";
                    }
                }

            }

            bool delDanhao = false;//避免重复获取单号，以下
            // 单号 is needed for the print button. When it is not a displayed column it is fetched
            // anyway, and delDanhao keeps it out of the cells.
            if (table1.DataStr.IndexOf("单号") == -1)
            {
                table1.DataStr += ",单号";
                delDanhao = true;
            }

            // Cells are read below by position k, so the result columns must come back in DataStr
            // order.
            DataTable dt = page.pagination(tbName, table1.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);


            StringBuilder str = new StringBuilder();

            string[] strarr = table1.DataStr.Split(',');//去掉id

            int count = strarr.Length;

            str.Append(table1.ThStr);
            // ThStr ends with </tr>; its last five characters are cut so the 操作 header joins the
            // same header row before it is closed again.
            str.Remove(table1.ThStr.Length - 5, 5);
            str.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");

            int status = 0;//状态
            string statusTips = "";//土司
            //统计
            Double srmoneyTotal = 0;//--------------当前页统计
            Double ykmoneyTotal = 0;//--------------当前页统计

            string danhao = "";

            // Widths come in the same 排序 order as the displayed columns, hence index k-1 while
            // strarr carries id at position 0.
            DataTable dtWidth = conn.ExDataTable("select 显示宽度 from tableset where 表名='receipts' and 是否显示=1 order by 排序 asc");

            if (dt.Rows.Count > 0)
            {
                for (int p = 0; p < dt.Rows.Count; p++)
                {
                    str.Append("<tr class='overRow'>");
                    //id保存在data属性里
                    string id = dt.Rows[p]["id"].ToString();

                    str.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    str.Append("<img src=\"../images/plus.gif\" dataID=\""+id+"\" class=\"Imgdetail\"></img>");
                    str.Append("</td>");

                    for (int k = 1; k < count; k++)
                    {
                        // danhao is the same for every cell of a row and feeds the print button
                        // after the loop.
                        danhao = dt.Rows[p]["单号"].ToString();
                        if (delDanhao && strarr[k] == "单号")
                        {
                            continue;//避免重复获取单号
                        }

                        str.Append("<td><div class=\"cutDiv\" style=\"width:" + dtWidth.Rows[k - 1][0] + "px\">");

                        if (strarr[k] == "付款日期" || strarr[k] == "制单时间")
                        {
                            // Date columns are cast to DateTime and shown as yyyy-MM-dd.
                            str.Append(((DateTime)dt.Rows[p][k]).ToString("yyyy-MM-dd"));
                        }
                        else if (strarr[k] == "往来单位")
                        {
                            str.Append(HttpUtility.HtmlEncode(getSupplier(dt.Rows[p][k].ToString())));
                        }
                        else if (strarr[k] == "支付银行")
                        {
                            str.Append(HttpUtility.HtmlEncode(getbankName(dt.Rows[p][k].ToString())));
                        }
                        else if (strarr[k] == "制单人" || strarr[k] == "业务员")
                        {
                            str.Append(HttpUtility.HtmlEncode(getUsersName(dt.Rows[p][k].ToString())));
                        }
                        else if (strarr[k] == "成交金额" || strarr[k] == "付款金额")
                        {
                            // An empty money cell shows 0.00 and a positive one shows blue
                            // currency text. Only rows whose 状态 is 1 add to the page totals.
                            if (dt.Rows[p][k].ToString() == "")
                            {
                                str.Append("0.00");
                            }
                            else
                            {
                                Double Mon = (Double)dt.Rows[p][k];
                                if (Mon > 0)
                                {
                                    str.Append("<font color=\"blue\">" + Mon.ToString("C") + "</font>");
                                    if ((int)dt.Rows[p]["状态"] == 1)//如果审核了才算是正式单据
                                    {
                                        if (strarr[k] == "成交金额")
                                        {
                                            srmoneyTotal += Mon;
                                        }
                                        else if (strarr[k] == "付款金额")
                                        {
                                            ykmoneyTotal += Mon;
                                        }
                                    }
                                }
                                else if (Mon == 0)//“0.00”为默认值
                                {
                                    str.Append(Convert.ToDouble("0.00").ToString("C"));
                                }
                            }
                        }
                        else if (strarr[k] == "入货仓库")
                        {
                            str.Append(HttpUtility.HtmlEncode(getDepot(dt.Rows[p][k].ToString())));
                        }
                        else if (strarr[k] == "补单")
                        {
                            // The 补单 value picks the checkbox image, e.g. a value of 1 shows
                            // cb1.gif.
                            str.Append("<img src=\"../images/cb" + dt.Rows[p][k] + ".gif\"></img>");
                        }
                        else if (strarr[k] == "状态")
                        {
                            // status is set only here, and the action column after the loop reads
                            // it, so the buttons follow this row's 状态 cell.
                            status = (int)dt.Rows[p][k];


                            if (status == 0)
                            {
                                statusTips = "未审核";
                            }
                            else if (status == 1)
                            {
                                statusTips = "已审核";
                            }
                            else if (status == 2)
                            {
                                statusTips = "已作废";
                            }
                            else if (status == 3)
                            {
                                statusTips = "已红冲";
                            }


                            str.Append("<img src=\"../images/_sh" + status + ".gif\" tip=\"" + statusTips + "\"></img>");
                        }
                        else
                        {
                            str.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[p][k])));
                        }
                        str.Append("</div></td>");
                    }
                    str.Append("<td>");


                    //根据数据状态
                    if (status == 0)//未审核
                    {
                        str.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + id + ");\" class=\"imgButton\"></img>");
                        str.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + id + ");\"  class=\"imgButton\"></img>");
                        str.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (status == 1)//已审核
                    {
                        str.Append("<img src=\"../images/sh1c.gif\"></img>");
                        str.Append("<img src=\"../images/sh2c.gif\"></img>");
                        str.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + id + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        str.Append("<img src=\"../images/sh1c.gif\"></img>");
                        str.Append("<img src=\"../images/sh2c.gif\"></img>");
                        str.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    str.Append("<img src=\"../images/print.gif\" onclick=\"goprint('" + danhao + "');\" class=\"imgButton\" tip=\"打印\"></img>");
                    str.Append("</td>");
                    str.Append("</tr>"); str.Append("\n\r");
                }

                // Page totals count only reviewed receipts on this page. 欠款 is 成交 minus 已付, e.g.
                // 1000 and 600 show 400.
                str.Append("<tr><td colspan=\"" + (count+1 )+ "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前页统计</label><label>成交金额：</label><label class=\"srmoney\">" + srmoneyTotal.ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + ykmoneyTotal.ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (srmoneyTotal - ykmoneyTotal).ToString("C") + "</label></div></td></tr>");
            }
            else
            {
                str.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }

            // An empty filter is replaced with 1=1 so the 'and' in the total query below stays
            // valid.
            if (strWhere == "")
            {
                strWhere = "1=1";
            }


            ykmoneyTotal = 0; srmoneyTotal = 0;
            // This total covers every reviewed receipt that matches strWhere on all pages, type
            // and warehouse limits included. SUM over no rows yields NULL, whose empty string
            // leaves the total at zero.
            dt = conn.ExDataTable("select sum(成交金额),sum(付款金额) from receipts where 状态=1 and " + strWhere);
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0].ToString() != "") srmoneyTotal = (Double)dt.Rows[0][0];
                if (dt.Rows[0][1].ToString() != "") ykmoneyTotal = (Double)dt.Rows[0][1];
            }

            str.Append("<tr><td colspan=\"" + (count+1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">当前条件统计</label><label>成交金额：</label><label class=\"srmoney\">" + srmoneyTotal.ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + ykmoneyTotal.ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (srmoneyTotal - ykmoneyTotal).ToString("C") + "</label></div></td></tr>");

            ykmoneyTotal = 0; srmoneyTotal = 0;
            // The all-data total ignores search and warehouse limits and keeps only reviewed
            // type-1 receipts.
            dt = conn.ExDataTable("select sum(成交金额),sum(付款金额) from receipts where 状态=1 and 类型=1 ");
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0].ToString() != "") srmoneyTotal = (Double)dt.Rows[0][0];
                if (dt.Rows[0][1].ToString() != "") ykmoneyTotal = (Double)dt.Rows[0][1];
            }

            if (dt.Rows.Count > 0)
            {
                str.Append("<tr><td colspan=\"" + (count+1) + "\" style=\"padding:0\"><div class=\"tj\"><img src=\"../images/tj.gif\"></img><label class=\"tjlabel\">所有数据统计</label><label>成交金额：</label><label class=\"srmoney\">" + srmoneyTotal.ToString("C") + "</label><label>已付款金额：</label><label class=\"ykmoney\">" + ykmoneyTotal.ToString("C") + "</label><label>欠款金额：</label><label class=\"zcmoney\">" + (srmoneyTotal - ykmoneyTotal).ToString("C") + "</label></div></td></tr>");
            }

            dt.Clear();
            // The page count is appended after all rows behind a <RecordCount> marker.
            str.Append("<RecordCount>" + pageCount);
            return str.ToString();
        }

        /// <summary>
        /// Name lookups used while rendering cells: an empty id gives '', and so does an id with no
        /// matching row.
        /// </summary>
        private string getDepot(string ID)//仓库
        {
            if (ID == "") { return ""; }
            DataTable dt = conn.ExDataTable("select 全称 from depot where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }

        }
        /// <summary>
        /// Same lookup against the Supplier 全称.
        /// </summary>
        private string getSupplier(string ID)
        {
            if (ID == "") { return ""; }
            DataTable dt = conn.ExDataTable("select 全称 from Supplier where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Same lookup against the bank 全称.
        /// </summary>
        private string getbankName(string ID)
        {
            if (ID == "") { return ""; }
            DataTable dt = conn.ExDataTable("select 全称 from bank where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Same lookup returning the users 账号, shown for both 制单人 and 业务员.
        /// </summary>
        private string getUsersName(string ID)
        {
            if (ID == "") { return ""; }
            DataTable dt = conn.ExDataTable("select 账号 from users where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reverse lookup for the search. Empty text returns '' so Page_Load falls back to 1=1, and
        /// no match returns '-1'. Otherwise the result is a comma-separated id list such as '2,7'
        /// for an IN clause.
        /// </summary>
        private string getBankID(string str)
        {
            if (str == "") { return ""; }
            DataTable dt = conn.ExDataTable("select id from bank where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder strbank = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                strbank.Append(dr["id"] + ",");
            }
            if (strbank.Length > 0)
            {
                strbank.Remove(strbank.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return strbank.ToString();
        }

        /// <summary>
        /// Same pattern on users.账号; Page_Load uses it for both 制单人 and 业务员.
        /// </summary>
        private string getUsersID(string str)
        {
            if (str == "") { return ""; }
            DataTable dt = conn.ExDataTable("select id from users where 账号 like '%" + sqlStr(str) + "%'");

            StringBuilder strusers = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                strusers.Append(dr["id"] + ",");
            }
            if (strusers.Length > 0)
            {
                strusers.Remove(strusers.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return strusers.ToString();
        }

        /// <summary>
        /// Same pattern on supplier 全称.
        /// </summary>
        private string getSupplierID(string str)
        {
            if (str == "") { return ""; }
            DataTable dt = conn.ExDataTable("select id from supplier where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder strsupplier = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                strsupplier.Append(dr["id"] + ",");
            }
            if (strsupplier.Length > 0)
            {
                strsupplier.Remove(strsupplier.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return strsupplier.ToString();
        }

        /// <summary>
        /// Same pattern on depot 全称.
        /// </summary>
        private string getDepotID(string str)
        {
            if (str == "") { return ""; }
            DataTable dt = conn.ExDataTable("select id from depot where 全称 like '%" + sqlStr(str) + "%'");
            StringBuilder strdepot = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                strdepot.Append(dr["id"] + ",");
            }
            if (strdepot.Length > 0)
            {
                strdepot.Remove(strdepot.Length - 1, 1);
            }
            if (dt.Rows.Count == 0)
            {
                return "-1";
            }
            return strdepot.ToString();
        }

        /// <summary>
        /// whereName is one of the three field names Page_Load checks for, inserted as the column
        /// name, and the text is matched as a substring. Receipt numbers come back quoted for an IN
        /// list, e.g. 'A1','A2'. A number repeats when several of its detail rows match, and no
        /// match returns '-1' in quotes.
        /// </summary>
        private string getDetail(string whereName, string where)
        {
            string sql = string.Format(@"select 单据编号 from receiptsDetail where {0} like '%{1}%' ", whereName, sqlStr(where));
            StringBuilder strSpDep = new StringBuilder();

            DataTable dt = conn.ExDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    strSpDep.Append("'" + dr["单据编号"] + "',");
                }

                string str = strSpDep.ToString().TrimEnd(',');
                return str;
            }
            else
            {
                return "'-1'";
            }
           
        }

    }
}

/*
 * Serves the POS sales-list page as a set of AJAX endpoints. Page_Load checks the session login
 * and the query permission, then picks a branch from the type query value, writes one HTML or
 * script fragment and ends the response. The refresh branch builds a WHERE clause from the search
 * fields and hands it to createTD, which joins lookup tables, pages the pos rows and renders them
 * with buttons that depend on each row's 状态. shenhe, zuofei and hongchong move a pos row between
 * 状态 0, 1, 2 and 3; shenhe and hongchong also apply or reverse bank balances, account rows and
 * stock quantities inside one SQL transaction. Each action returns script text from msgbox,
 * sometimes followed by refresh();, for the client to run.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

namespace 进销存高级版.sell
{
    /// <summary>
    /// Keeps no state of its own between requests; every value an action needs comes from the query
    /// string and Session on each call.
    /// </summary>
    public class pos1 : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Literal Literal1;

        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Turns off caching so each refresh or action request reaches the server instead of
            // reusing an earlier fragment.
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            // Every type value needs a logged-in session; without one, only the login alert script
            // is registered and no branch runs.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            // The query right gates every branch, including the actions; shenhe, zuofei and
            // hongchong then check their own rights on top of it.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "POS端销售-查询");
            if (!hasPower)
            {

                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);

                return;
            }


            // type selects the branch; a missing or unknown value matches none of them, so the
            // ordinary page renders.
            string method = Request.QueryString["type"];
            //刷新
            if (method == "refresh")
            {
                // where and the two dates go inside quoted SQL literals, so SqlText doubles their
                // quotes; whereName is used as a column selector and is handled by the branches
                // below.
                string where = SqlText(Request.QueryString["where"]);
                string whereName = Request.QueryString["whereName"];
                string pageSize = Request.QueryString["pagesize"];
                string thisPage = Request.QueryString["page"];
                string startDate = SqlText(Request.QueryString["startDate"]);
                string endDate = SqlText(Request.QueryString["endDate"]);
                string dateName = "销售时间";
                // Defaults: an empty pagesize becomes 15, and an empty page or page 0 becomes 1,
                // so page=0 with no pagesize gives page 1 of 15 rows. A non-numeric value reaches
                // Convert.ToInt32 below and throws.
                if (string.IsNullOrEmpty(pageSize))
                {
                    pageSize = "15";
                }
                if (string.IsNullOrEmpty(thisPage))
                {
                    thisPage = "1";
                }
                if (thisPage == "0")
                {
                    thisPage = "1";
                }
                string strWhere = "";
                // The date range is added only when both ends are given. It compares the first ten
                // characters of 销售时间 in style 120 text, so both bounds are inclusive whole days.
                // The trailing "and" relies on one of the branches below to finish the clause.
                if (startDate != "" && endDate != "")
                {
                    strWhere = " convert(char(10)," + dateName + ",120) >='" + startDate + "' and convert(char(10)," + dateName + ",120) <='" + endDate + "' and ";
                }

                //这里写where语句
                if (whereName == "id")
                {
                    strWhere += " 1=1";
                }
                else if (whereName == "销售员")
                {
                    strWhere += "c.账号 like '%" + where + "%'";
                }
                else if (whereName == "出货仓库")
                {
                    strWhere += " b.全称  like '%" + where + "%'";
                }
                else if (whereName == "状态")
                {
                    // Non-numeric input leaves stateValue at 0, so the filter becomes 状态 = 0.
                    int stateValue;
                    int.TryParse(where, out stateValue);
                    strWhere += " 状态 =" + stateValue;
                }
                else if (whereName == "现金账户")
                {
                    strWhere += " d.全称  like '%" + where + "%'";
                }
                else if (whereName == "银行卡账户")
                {
                    strWhere += " e.全称  like '%" + where + "%'";
                }
                else if (whereName == "POS端编码")
                {
                    strWhere += " f.编码  like '%" + where + "%'";
                }
                else if (where != "" && IsSafeName(whereName))
                {
                    strWhere += whereName + " like '%" + where + "%'";
                }
                else
                {
                    strWhere += " 1=1";
                }

                // Pages on a.id, with true passed as orderType to page.pagination.
                Response.Write(createTD("pos", "id", Convert.ToInt32(pageSize), Convert.ToInt32(thisPage), true, strWhere));
                Response.End();
            }
            else if (method == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            else if (method == "shenhe")
            {
                string id = Request.QueryString["id"];
                Response.Write(shenhe(id));
                Response.End();
            }
            else if (method == "zuofei")
            {
                string id = Request.QueryString["id"];
                Response.Write(zuofei(id));
                Response.End();
            }
            else if (method == "hongchong")
            {
                string id = Request.QueryString["id"];
                Response.Write(hongchong(id));
                Response.End();
            }
            else if (method == "detail")
            {
                string id = Request.QueryString["id"];
                Response.Write(loadDetail(id));
                Response.End();
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. O'Neil becomes
        /// O''Neil; null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reduces an id to the decimal text of an int: "42" stays "42", while null, "" or "4x"
        /// become "0", because TryParse leaves value at 0 on failure. The result can therefore be
        /// placed unquoted in SQL.
        /// </summary>
        private static string SafeId(string id)
        {
            int value;
            int.TryParse(id, out value);
            return value.ToString();
        }

        /// <summary>
        /// Accepts only letters, digits, underscore and dot. For example, "a.名称" passes, because
        /// char.IsLetterOrDigit counts CJK characters as letters, while any name with a space,
        /// quote or bracket fails. Null or empty is rejected.
        /// </summary>
        private static bool IsSafeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Joins posDetail to pos on 单号 for the pos row with this id and renders one table row per
        /// line. 小计 is computed in SQL as 单价*数量 and summed into the footer total.
        /// </summary>
        private string loadDetail(string ID)
        {
            // Only the empty string returns early with an empty fragment.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 商品名称,条形码,单位名称,规格,单价,数量,单价*数量 小计 from posDetail a,pos b where b.id='" + SqlText(ID) + "' and a.单号=b.单号");
            StringBuilder sb = new StringBuilder();
            sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            sb.Append("<thead>");
            sb.Append("<tr>");
            sb.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            sb.Append("商品名称");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("条形码");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("单位");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("规格");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("单价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("数量");
            sb.Append("</th>");
            sb.Append("<th class=\"none\">");
            sb.Append("小计");
            sb.Append("</th>");
            sb.Append("</tr>");
            sb.Append("</thead>");
            sb.Append("<tbody>");
            double allMoney = 0;
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<tr class=\"Detail\">");
                sb.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                // Text columns are HTML-encoded; the numeric 单价, 数量 and 小计 are written as they
                // come.
                sb.Append(HttpUtility.HtmlEncode(dr["商品名称"].ToString()));
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(dr["条形码"].ToString()));
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(dr["单位名称"].ToString()));
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(dr["规格"].ToString()));
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["单价"]);
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["数量"]);
                sb.Append("&nbsp;</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(dr["小计"]);
                sb.Append("&nbsp;</td>");
                sb.Append("</tr>");
                // The unboxing cast needs the SQL product to arrive as a double. For example, 单价
                // 3.5 and 数量 4 give 小计 14, which is added to allMoney for the 合计 cell.
                allMoney += (double)dr["小计"];
            }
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
            sb.Append("合计:");
            sb.Append("</td>");
            sb.Append("<td>&nbsp;");
            sb.Append(allMoney);
            sb.Append("&nbsp;</td>");
            sb.Append("</tr>");
            sb.Append("</tfoot>");
            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// Moves a pos row from 状态 0 to 1. It adds the cash and card amounts to their bank rows and
        /// inserts one account row per nonzero payment. It then subtracts each line's 数量*换算比率 from
        /// stock in 出货仓库, running every statement on SqlCmd inside one transaction. Returns script
        /// text, which is empty after a successful auto call.
        /// </summary>
        private string shenhe(string id)
        {
            id = SafeId(id);
            string auto = Request.QueryString["auto"];
            // The permission check is skipped only when auto=auto and the normalised id equals
            // Session["posShenhe"]. string.Equals(object) matches only when the session holds the
            // same digit string.
            if (auto != "auto" || !id.Equals(Session["posShenhe"]))//自动审核只给这个会话的POS终端刚付款的单子
            {
                bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "POS端销售-审核");
                if (!hasPower)
                {
                    return msgbox.show("您没有这个权限!");
                }
            }
            // The connection is opened and the transaction begun before the reads below, but those
            // reads go through conn calls that are not given tran.
            SqlConnection SqlConn = conn.GetConnection();
            SqlConn.Open();//打开数据库连接
            SqlCommand SqlCmd = new SqlCommand();
            SqlTransaction tran = SqlConn.BeginTransaction("transaction");
            SqlCmd.Connection = SqlConn;
            SqlCmd.Transaction = tran;
            string strSQL = "select 单号,现金ID,银行ID,现金支付数,银行支付数,出货仓库,b.账号 销售员1 from pos a left join users b on a.销售员=b.id where a.id=" + id;
            DataTable ID_dt = conn.ExDataTable(strSQL);
            string 现金ID = ID_dt.Rows[0]["现金ID"].ToString();
            string 银行ID = ID_dt.Rows[0]["银行ID"].ToString();
            string 单号 = ID_dt.Rows[0]["单号"].ToString();
            string 出货仓库 = ID_dt.Rows[0]["出货仓库"].ToString();
            string 现金支付数 = ID_dt.Rows[0]["现金支付数"].ToString();
            string 银行支付数 = ID_dt.Rows[0]["银行支付数"].ToString();
            string 销售员1 = ID_dt.Rows[0]["销售员1"].ToString();
            ID_dt.Clear();
            //获取附属单数据列表
            strSQL = "select 商品ID,换算比率,数量 from posDetail where 单号='" + SqlText(单号) + "'";
            DataTable detail_dt = conn.ExDataTable(strSQL);
            List<posClass> plist = new List<posClass>();
            foreach (DataRow dr in detail_dt.Rows)
            {
                posClass pc1 = new posClass();
                pc1.数量 = Convert.ToDouble(dr["数量"]);
                pc1.换算比率 = Convert.ToDouble(dr["换算比率"]);
                pc1.商品ID = dr["商品ID"].ToString();
                plist.Add(pc1);

                //判断是否在对应仓库存在库存数据
                //如果没有则创建!
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pc1.商品ID + " and 仓库=" + 出货仓库 + "") == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pc1.商品ID + "," + 出货仓库 + ")");
                }
            }
            try
            {
                // The 状态=0 condition makes the step one-shot: a row not in state 0 updates zero
                // rows and returns before any money or stock is touched. The finally block still
                // closes the connection.
                strSQL = "update pos set 状态=1 where 状态=0 and  id = " + id;
                SqlCmd.CommandText = strSQL;////要执行的语句

                if (SqlCmd.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("已经审核过了!");    
                }
                //银行账户处理 <<<<<<<<<<<<<<<<
                if (Convert.ToDouble(现金支付数) != 0)
                {
                    strSQL = string.Format("update bank set 金额=金额+({0}) where id={1}", 现金支付数, 现金ID);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();
                    //添加财务记录

                    strSQL = "insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('收入类',10,{0},'{1}',{2},'{3}',1,'{4}')";

                    strSQL = string.Format(strSQL, 现金ID, SqlText(销售员1), 现金支付数, SqlText("POS端现金付款,单号:" + 单号), SqlText(单号));

                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();
                }
                if (Convert.ToDouble(银行支付数) != 0)
                {
                    strSQL = string.Format("update bank set 金额=金额+({0}) where id={1}", 银行支付数, 银行ID);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();

                    //添加财务记录

                    strSQL = "insert into account (大类,账务类别,银行账户,操作用户,金额,备注,状态,单号) values ('收入类',10,{0},'{1}',{2},'{3}',1,'{4}')";

                    strSQL = string.Format(strSQL, 银行ID, SqlText(销售员1), 银行支付数, SqlText("POS端银行卡付款,对应单号:" + 单号), SqlText(单号));

                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();
                }

                //修改库存数据 <<<<<<<<<<<<<<<<<<<
                foreach (posClass pc1 in plist)
                {
                    // Stock drops in base units: 数量 3 with 换算比率 12 removes 36 from the product's
                    // row in 出货仓库.
                    strSQL = string.Format("update stock set 数量=数量-{0} where 商品ID={1} and 仓库={2}", pc1.数量 * pc1.换算比率, pc1.商品ID, 出货仓库);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();
                }
                // Commit is reached only after every statement succeeds; any exception jumps to
                // the catch, which rolls back by the name given to BeginTransaction.
                tran.Commit();
                string alertString = "";
                // A manual call logs as the session user and appends refresh(). An auto call logs
                // under a LoginUser built from the client IP and the order's 销售员 账号, and returns
                // an empty string.
                if (auto != "auto")
                {
                    alertString = msgbox.show("审核成功!");
                    alertString += "refresh();";
                    conn.WriteLog((LoginUser)Session["login"], "将单号:" + 单号 + " 的POS单审核成功!");
                }
                else
                {
                    LoginUser remoteUser = new LoginUser();
                    remoteUser.IP = fn.GetClientIP();
                    remoteUser.Username = 销售员1;
                    conn.WriteLog(remoteUser, "自动审核:" + 单号 + " 的POS单审核成功!");
                }
                return alertString;
            }
            catch (Exception)
            {

                tran.Rollback("transaction");//回滚事务
                string alertString = msgbox.show("审核失败!");

                // When the session has no login, the failure log uses a LoginUser built from the
                // order instead, with the message chosen by auto.
                if (Session["login"] != null)
                {
                    conn.WriteLog((LoginUser)Session["login"], "将单号:" + 单号 + " 的销售单审核失败!");
                }
                else
                {
                    LoginUser remoteUser = new LoginUser();
                    remoteUser.IP = fn.GetClientIP();
                    remoteUser.Username = 销售员1;
                    if (auto == "auto")
                    {
                        conn.WriteLog(remoteUser, "自动审核:" + 单号 + " 的销售单审核失败!");
                    }
                    else
                    {
                        conn.WriteLog(remoteUser, "将单号:" + 单号 + " 的销售单审核失败!");
                    }
                }
                return alertString;
            }
            finally
            {
                SqlConn.Close();
            }
        }

        /// <summary>
        /// Reverses shenhe: moves 状态 from 1 to 3 and subtracts both payments from their bank rows.
        /// It also sets every account row with this 单号 to 状态 3 and adds each line's 数量*换算比率 back to
        /// stock, all inside one transaction.
        /// </summary>
        private string hongchong(string id)
        {
            id = SafeId(id);
            // There is no auto path here, so a missing login is logged under a placeholder user
            // with UserID -1 and the call stops.
            if (Session["login"] == null)
            {
                string alertString = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser remoteUser = new LoginUser();
                remoteUser.IP = "未知";
                remoteUser.Username = "未知";
                remoteUser.UserID = "-1";
               
                conn.WriteLog(remoteUser, "将ID:" + id + " 的POS单红冲失败!登录超时或未登录!");
                return alertString;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "POS端销售-红冲");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            SqlConnection SqlConn = conn.GetConnection();
            SqlConn.Open();//打开数据库连接
            SqlCommand SqlCmd = new SqlCommand();
            SqlTransaction tran = SqlConn.BeginTransaction("transaction");
            SqlCmd.Connection = SqlConn;
            SqlCmd.Transaction = tran;
            string strSQL = "select 单号,现金ID,银行ID,现金支付数,银行支付数,出货仓库,b.账号 销售员1 from pos a left join users b on a.销售员=b.id where a.id=" + id;
            DataTable ID_dt = conn.ExDataTable(strSQL);
            string 现金ID = ID_dt.Rows[0]["现金ID"].ToString();
            string 银行ID = ID_dt.Rows[0]["银行ID"].ToString();
            string 单号 = ID_dt.Rows[0]["单号"].ToString();
            string 出货仓库 = ID_dt.Rows[0]["出货仓库"].ToString();
            string 现金支付数 = ID_dt.Rows[0]["现金支付数"].ToString();
            string 银行支付数 = ID_dt.Rows[0]["银行支付数"].ToString();
            string 销售员1 = ID_dt.Rows[0]["销售员1"].ToString();
            ID_dt.Clear();
            //获取附属单数据列表
            strSQL = "select 商品ID,换算比率,数量 from posDetail where 单号='" + SqlText(单号) + "'";
            DataTable detail_dt = conn.ExDataTable(strSQL);
            List<posClass> plist = new List<posClass>();
            // Unlike shenhe, no stock row is created here; the add-back below updates only rows
            // that already exist.
            foreach (DataRow dr in detail_dt.Rows)
            {
                posClass pc1 = new posClass();
                pc1.数量 = Convert.ToDouble(dr["数量"]);
                pc1.换算比率 = Convert.ToDouble(dr["换算比率"]);
                pc1.商品ID = dr["商品ID"].ToString();
                plist.Add(pc1);

            }
            try
            {
                strSQL = "update pos set 状态=3 where 状态=1 and id = " + id;
                SqlCmd.CommandText = strSQL;////要执行的语句
                if (SqlCmd.ExecuteNonQuery() == 0)//只有已审核的单子能红冲
                {
                    // This explicit rollback ends the transaction before the early return; finally
                    // then closes the connection.
                    tran.Rollback();
                    return msgbox.show("红冲失败!");
                }

                //银行账户处理 <<<<<<<<<<<<<<<<
                if (Convert.ToDouble(现金支付数) != 0)
                {
                    strSQL = string.Format("update bank set 金额=金额-({0}) where id={1}", 现金支付数, 现金ID);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();

                }
                if (Convert.ToDouble(银行支付数) != 0)
                {
                    strSQL = string.Format("update bank set 金额=金额-({0}) where id={1}", 银行支付数, 银行ID);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();


                }
                // The format string has no placeholders, so it passes through unchanged; every
                // account row sharing this 单号 is marked.
                strSQL = string.Format("update account set 状态=3 where 单号='" + SqlText(单号) + "'");

                SqlCmd.CommandText = strSQL;
                SqlCmd.ExecuteNonQuery();


                //修改库存数据 <<<<<<<<<<<<<<<<<<<
                foreach (posClass pc1 in plist)
                {
                    strSQL = string.Format("update stock set 数量=数量+{0} where 商品ID={1} and 仓库={2}", pc1.数量 * pc1.换算比率, pc1.商品ID, 出货仓库);
                    SqlCmd.CommandText = strSQL;
                    SqlCmd.ExecuteNonQuery();
                }

                tran.Commit();
                string alertString = msgbox.show("红冲成功!");
                alertString += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + 单号 + " 的POS单红冲成功!");
                return alertString;
            }
            catch (Exception)
            {

                tran.Rollback("transaction");//回滚事务
                string alertString = msgbox.show("红冲失败!");
                // The catch logs as the session user, which was checked non-null on entry.
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + 单号 + " 的POS单红冲失败!");
                return alertString;
            }
            finally
            {
                SqlConn.Close();
            }

        }
        /// <summary>
        /// Moves a pos row from 状态 0 to 2 with a single update outside any transaction; no bank,
        /// account or stock rows change.
        /// </summary>
        private string zuofei(string id)
        {
            id = SafeId(id);

            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "POS端销售-作废");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            string strSQL = "update pos set 状态=2 where 状态=0 and id = " + id;//只有未审核的单子能作废
            // k is the affected-row count and alone decides success. The 单号 is fetched afterwards
            // only for the log text.
            int k = conn.ExecuteSQL(strSQL);
            DataTable dt1 = conn.ExDataTable("select 单号 from pos where id=" + id);
            string danhao = dt1.Rows[0][0].ToString();
            if (k > 0)
            {
                string alertString = msgbox.show("作废成功!");
                alertString += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的POS单作废成功!");
                return alertString;
            }
            else
            {
                string alertString = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + danhao + " 的POS单作废失败!");
                return alertString;
            }

        }
        /// <summary>
        /// Builds the search dropdown options from the tableset rows for pos with 是否显示=1, in 排序
        /// order. Each option value is a column name that comes back as whereName; 销售时间 and 状态 are
        /// left out.
        /// </summary>
        private string getSearchDr()
        {
            DataTable dr = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='pos' and 是否显示=1 order by 排序");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow d in dr.Rows)
            {
                if (d["字段名"].ToString() != "销售时间" && d["字段名"].ToString() != "状态")
                {
                    sb.Append("<option value=\"" + d["字段名"] + "\">" + d["显示名"] + "</option>");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建显示表格内容
        /// </summary>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            // Renders one page of pos rows as table HTML. The fragment ends with "<RecordCount>"
            // followed by the total that page.pagination returns in tol.
            int tol;
            //读取表名的全部记录
            tableStr ts = table.GetTable("pos", true, true);
            //数据库中的字段名用于查询
            ts.DataStr = "a.id," + ts.DataStr;

            bool isaddDanhao = false;
            //自动添加单号字段
            if (ts.DataStr.IndexOf("单号") == -1)
            {
                ts.DataStr += ",单号";
                isaddDanhao = true;
            }
            //查询仓库权限
            DataTable CH_dt = conn.ExDataTable("select 仓库权限 from config");
            // When config.仓库权限 is true and the user manages warehouses, rows are limited to those
            // ids; warehouses 3 and 7 give " and a.出货仓库 in (3,7) ". A user who manages none gets
            // no extra filter.
            if (CH_dt.Rows.Count > 0)
            {
                bool is_CH = (bool)CH_dt.Rows[0][0];
                //开启仓库权限管理!
                if (is_CH)
                {
                    CH_dt.Clear();
                    CH_dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (CH_dt.Rows.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRow dr in CH_dt.Rows)
                        {
                            sb.Append(dr["仓库"] + ",");
                        }
                        sb.Remove(sb.Length - 1, 1);
                        strWhere += " and a.出货仓库 in (" + sb + ") ";
                    }
                }

            }
            string[] arrField = ts.DataStr.Split(','); //根据字段显示数组
            string newDataStr = String.Empty; //返回的新显示的字段
            int ColumnCount = arrField.Length;

            tbName += " a";
            // Columns that hold ids are replaced by a joined name, and each one adds its own left
            // join. The aliases b to f are the ones Page_Load's search branches use, so searching
            // on one of these fields relies on its column being displayed.
            for (int i = 0; i < arrField.Length; i++)
            {
                if (arrField[i] == "出货仓库")
                {
                    newDataStr += " b.全称 出货仓库1, ";
                    tbName += " left join depot b on a.出货仓库=b.id ";
                }
                else if (arrField[i] == "销售员")
                {
                    newDataStr += " c.账号, ";
                    tbName += " left join users c on a.销售员=c.id ";
                }
                else if (arrField[i] == "现金账户")
                {
                    newDataStr += " d.全称 现金账户,";
                    tbName += " left join bank d on d.id=a.现金ID";
                }
                else if (arrField[i] == "银行卡账户")
                {
                    newDataStr += " e.全称 银行卡账户,";
                    tbName += " left join bank e on e.id=a.银行ID";
                }
                else if (arrField[i] == "POS端编码")
                {
                    newDataStr += " f.编码 POS端编码,";
                    tbName += " left join posm f on f.id = a.POS机ID";
                }
                else
                {
                    newDataStr += arrField[i] + ",";
                }
            }
            newDataStr = newDataStr.TrimEnd(',');
            fldName = "a." + fldName;

            DataTable dt = page.pagination(tbName, newDataStr, fldName, pageSize, pageIndex, orderType, strWhere, out tol);//存储过程返回值


            StringBuilder strTemp = new StringBuilder();

            strTemp.Append(ts.ThStr);
            // ThStr ends in "</tr>", five characters, which are cut so the 操作 header cell can be
            // appended before the row is closed again.
            strTemp.Remove(ts.ThStr.Length - 5, 5);//去掉后面的</tr>
            strTemp.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");


            int 审核状态 = 0;
            string 审核状态1 = "";
            string danhao = "";

            //加载显示宽度数据
            DataTable SW_dt = conn.ExDataTable("select 显示宽度 from tableset where 表名='pos' and 是否显示=1 order by 排序 asc");

            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)//循环所有行
                {
                    strTemp.Append("<tr class='overRow'>");

                    string id = dt.Rows[i]["id"].ToString();

                    strTemp.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    // dataID carries the row id so the client can request type=detail for this
                    // row.
                    strTemp.Append("<img src=\"../images/plus.gif\" dataID=\"" + id + "\" class=\"Imgdetail\"></img>");
                    strTemp.Append("</td>");

                    for (int j = 1; j < ColumnCount; j++)//循环所有列
                    {
                        danhao = dt.Rows[i]["单号"].ToString();
                        //如果系统自动添加单号字段，在这里发现单号 字段，隐藏它
                        if (isaddDanhao && arrField[j] == "单号")
                        {

                        }
                        else
                        {
                            strTemp.Append("<td><div class=\"cutDiv\" style=\"width:" + SW_dt.Rows[j - 1][0] + "px\">");
                            if (arrField[j] == "销售时间")
                            {
                                strTemp.Append(((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else if (arrField[j] == "状态")
                            {
                                // 状态 is cast directly to int and kept in 审核状态 for the button cell
                                // after the loop: 0 offers shenhe and zuofei, 1 offers hongchong,
                                // and any other value shows only the inactive images.
                                审核状态 = (int)dt.Rows[i][j];
                                if (审核状态 == 0)
                                {
                                    审核状态1 = "未审核";
                                }
                                else if (审核状态 == 1)
                                {
                                    审核状态1 = "已审核";
                                }
                                else if (审核状态 == 2)
                                {
                                    审核状态1 = "已作废";
                                }
                                else if (审核状态 == 3)
                                {
                                    审核状态1 = "已红冲";
                                }
                                // The icon name carries the state number, e.g. state 2 gives
                                // ../images/_sh2.gif with tip 已作废.
                                strTemp.Append("<img src=\"../images/_sh" + 审核状态 + ".gif\" tip=\"" + 审核状态1 + "\"></img>");

                            }
                            else
                            {
                                strTemp.Append(dt.Rows[i][j]);
                            }

                            strTemp.Append("</div></td>");
                        }
                    }
                    strTemp.Append("<td>");

                    if (审核状态 == 0)
                    {
                        strTemp.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + id + ");\" class=\"imgButton\"></img>");
                        strTemp.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + id + ");\"  class=\"imgButton\"></img>");
                        strTemp.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (审核状态 == 1)
                    {
                        strTemp.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strTemp.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strTemp.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + id + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        strTemp.Append("<img src=\"../images/sh1c.gif\"></img>");
                        strTemp.Append("<img src=\"../images/sh2c.gif\"></img>");
                        strTemp.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    // danhao was read from this row inside the column loop, so the print button
                    // passes the current row's order number.
                    strTemp.Append("<img src=\"../images/print.gif\" onclick=\"goprint('" + danhao + "');\" class=\"imgButton\" tip=\"打印\"></img>");
                    strTemp.Append("</td>");

                    strTemp.Append("</tr>");
                    strTemp.Append("\n\r");
                }
            }
            else
            {
                strTemp.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            dt.Clear();
            // The total row count follows a <RecordCount> marker at the very end, after all table
            // rows.
            strTemp.Append("<RecordCount>" + tol);
            return strTemp.ToString();


        }
    }
}

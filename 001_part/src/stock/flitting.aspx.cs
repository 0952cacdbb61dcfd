/*
 * Serves a list page of records that move stock between two depots; its browser script calls back
 * here with a type query value, and each call writes a text or script fragment and ends the
 * response. A refresh call turns the search fields into a SQL condition, which createTD pages
 * through and renders as table rows whose action icons depend on the 状态 value. shenhe and
 * hongchong move stock quantities between the record's two depots inside one SqlTransaction,
 * zuofei changes 状态 alone, and loadDetail renders one record's lines. All SQL is built as text, so
 * every request value passes through sqlText, sqlID or sqlName before it is spliced in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Text.RegularExpressions;

namespace 进销存高级版.stock
{
    /// <summary>
    /// Every callback first passes the login and permission checks in Page_Load. zuofei, delete and
    /// createTD cast Session["login"] to LoginUser directly, so they rely on that check having run
    /// earlier in the same request.
    /// </summary>
    public class flitting : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Literal Literal1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // NoCache makes each callback reach the server, so a refresh with an unchanged URL
            // still returns current rows rather than an earlier answer.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // With no session, a login alert script is registered and the method returns before
            // the type dispatch, so the normal page renders with that script and no action runs.
            if (Session["login"] == null)
            {

                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            else
            {
                // This permission gates every type below; shenhe, hongchong and zuofei also check
                // their own permission names after it.
                bool havepower = power.get(((LoginUser)Session["login"]).UserID, "库存调拨-查询");
                if (havepower == false)
                {
                    ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                    return;
                }
            }
            // Each recognised type writes its fragment and calls Response.End, which stops the
            // page markup from being rendered after it; a missing or unknown type falls through,
            // and the page renders normally.
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                string startDate = Request.QueryString["startDate"];
                string endDate = Request.QueryString["endDate"];
                // dateType is HTML-decoded before sqlName checks it, so it must then consist of
                // letters, digits, underscores or dots; any other value becomes the literal NULL
                // in the date comparison.
                string dateType = Server.HtmlDecode(Request.QueryString["dateType"]);
                // Missing pagesize gives 15 rows. A missing page, or page "0", gives page 1. Any
                // other value goes to Convert.ToInt32 at the createTD call, which throws on text
                // that is not a whole number.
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
                // The condition is built in two parts: an optional date range ending in "and ",
                // then exactly one search term. Every branch below must therefore append
                // something, " 1=1 " when there is nothing to filter, or the SQL would end in a
                // dangling "and".
                string DateWhereTiaoJian = "";
                // Style 120 of convert gives yyyy-mm-dd text, so comparing those first ten
                // characters as strings keeps date order and ignores the time of day; both bounds
                // are inclusive.
                if (startDate != "" && endDate != "")
                {
                    DateWhereTiaoJian = " convert(char(10)," + sqlName(dateType) + ",120) >='" + sqlText(startDate) + "' and convert(char(10)," + sqlName(dateType) + ",120) <='" + sqlText(endDate) + "' and ";
                }
                // For these four names the term also carries a join condition such as b.id=a.制单人.
                // createTD searches for that exact text to decide whether to join users as b or
                // depot as c, so the aliases and wording here must stay in step with it.
                if (whereName == "制单人")
                {
                    DateWhereTiaoJian = DateWhereTiaoJian + " b.账号 like '%" + sqlText(where) + "%' and b.id=a.制单人";
                }
                else if (whereName == "业务员")
                {
                    DateWhereTiaoJian = DateWhereTiaoJian + " b.账号 like '%" + sqlText(where) + "%' and b.id=a.业务员";
                }
                else if (whereName == "调入仓库")
                {
                    DateWhereTiaoJian = DateWhereTiaoJian + " c.全称 like '%" + sqlText(where) + "%' and c.id=a.调入仓库";
                }
                else if (whereName == "调出仓库")
                {
                    DateWhereTiaoJian = DateWhereTiaoJian + " c.全称 like '%" + sqlText(where) + "%' and c.id=a.调出仓库";
                }
                else if (whereName == "状态")
                {
                    // The value "all" lists every 状态. Any other value goes through sqlID, so a
                    // non-numeric value becomes 状态=NULL, which matches no row.
                    if (where != "all")
                    {
                        DateWhereTiaoJian = DateWhereTiaoJian + whereName + "=" + sqlID(where);
                    }
                    else
                    {
                        DateWhereTiaoJian += " 1=1 ";
                    }
                }
                else if (where != "")
                {
                    // Any other field is matched with like '%…%' after sqlName has checked the
                    // field name. An empty search value goes to the else branch and filters
                    // nothing.
                    DateWhereTiaoJian = DateWhereTiaoJian + sqlName(whereName) + " like '%" + sqlText(where) + "%'";
                }
                else
                {
                    DateWhereTiaoJian += " 1=1 ";
                }
                // Whatever is passed as the table name is replaced inside createTD, which picks
                // the table list from the join text found in the condition.
                Response.Write(createTD("flitting", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, DateWhereTiaoJian));
                Response.End();
                return;
            }
            else if (type == "delete")
            {
                // delete takes no id from the request; it removes rows by the age of 制单日期 alone.
                Response.Write(delete());
                Response.End();
                return;
            }

            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
                return;
            }
            else if (type == "shenhe")
            {
                // The raw id goes straight to the action method, which passes it through sqlID
                // before using it in SQL.
                string id = Request.QueryString["id"];
                Response.Write(shenhe(id));
                Response.End();
                return;
            }
            else if (type == "zuofei")
            {
                string id = Request.QueryString["id"];
                Response.Write(zuofei(id));
                Response.End();
                return;
            }
            else if (type == "hongchong")
            {
                string id = Request.QueryString["id"];
                Response.Write(hongchong(id));
                Response.End();
                return;
            }
            else if (type == "detail")
            {
                string id = Request.QueryString["id"];
                Response.Write(loadDetail(id));
                Response.End();
                return;
            }
        }

        /// <summary>
        /// 装载详细信息
        /// </summary>
        /// <param name="ID">主键</param>
        /// <returns></returns>
        private string loadDetail(string ID)
        {
            // Only the empty string returns early. A null ID goes on, becomes NULL through sqlID,
            // matches no row, and yields a table with an empty body and zero totals.
            if (ID == "")
            {
                return "";
            }
            // The unit join keeps only the unit row of the product whose 换算比率 equals the line's
            // 单位比率, which gives the name of the unit the line was entered in. A line with no such
            // unit row drops out of the result.
            DataTable detail = conn.ExDataTable("select a.*,c.单位名称 单位 from flittingDetail a,flitting b,unit c where b.id="+sqlID(ID)+" and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率");

            StringBuilder sb = new StringBuilder();
            sb.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            sb.Append("<thead>");
            sb.Append("<tr>");

            // The header cells must stay in the same order as the cells appended in the loop
            // below, and their count must match the footer row.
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
            sb.Append("原成本价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("调拨单价");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("数量");
            sb.Append("</th>");
            sb.Append("<th>");
            sb.Append("调拨差价");
            sb.Append("</th>");
            sb.Append("<th class=\"none\">");
            sb.Append("备注");
            sb.Append("</th>");
            sb.Append("</tr>");
            sb.Append("</thead>");
            sb.Append("<tbody>");

            double totalAmount = 0;       //合计金额

            double totalNum = 0;
            // Recomputed for each line and added to totalAmount once the line's cells are written.
            double cellAmount = 0;          //单行总金额

            foreach (DataRow rows in detail.Rows)
            {
                // Example: 调拨单价 12.5, 原成本价 10 and 数量 4 give (12.5 - 10) * 4 = 10.00. The direct
                // (double) casts need these columns to arrive as double; a DBNull or decimal value
                // throws InvalidCastException.
                cellAmount = ((double)rows["调拨单价"] - (double)rows["原成本价"]) * (double)rows["数量"];
                sb.Append("<tr class=\"Detail\">");
                sb.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                // Text columns are HTML-encoded. The three numeric columns are appended through
                // their own ToString output.
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["商品编码"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["条形码"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["商品名称"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["单位"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["规格"])));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(rows["原成本价"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(rows["调拨单价"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(rows["数量"]);
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(cellAmount.ToString("0.00"));
                sb.Append("</td>");
                sb.Append("<td>&nbsp;");
                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(rows["备注"])));
                sb.Append("</td>");
                sb.Append("</tr>");
                totalAmount += cellAmount;
                totalNum += (double)rows["数量"];
            }
            sb.Append("</tbody>");
            sb.Append("<tfoot>");

            // The footer keeps the ten-column layout: six blank cells, the label under 调拨单价, the
            // quantity total under 数量, the amount total under 调拨差价, and an empty cell under 备注.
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
            sb.Append("合计:");
            sb.Append("</td>");
            sb.Append("<td>&nbsp;");
            sb.Append(totalNum);
            sb.Append("</td>");
            sb.Append("<td>&nbsp;");
            // "C" formats with the current culture's currency symbol and digits, while each row's
            // difference uses the fixed 0.00 pattern.
            sb.Append(totalAmount.ToString("C"));
            sb.Append("</td>");
            sb.Append("<td>&nbsp;");
            sb.Append("</td>");
            sb.Append("</tr>");
            sb.Append("</tfoot>");
            sb.Append("</table>");
            return sb.ToString();
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="id">单据id</param>
        /// <returns></returns>
        private string shenhe(string id)
        {
            //验证登录
            if (Session["login"] == null)
            {
                // The failure is still logged, under a LoginUser filled with placeholder values.
                // The record's 单号 is looked up by id so the log names the record.
                string str = msgbox.show("审核失败!<br>登录超时或未登录!");
                LoginUser logU = new LoginUser();
                logU.IP = "未知";
                logU.Username = "未知";
                logU.UserID = "-1";
                string sql2 = "select 单号 from flitting where id=" + sqlID(id);
                DataTable table = conn.ExDataTable(sql2);
                conn.WriteLog(logU, "将单号:" + table.Rows[0][0] + " 的调拨单审核失败!登录超时或未登录!");
                return str;
            }
            // This permission is checked here in addition to the query permission Page_Load
            // already required.
            bool havepower = power.get(((LoginUser)Session["login"]).UserID, "库存调拨-审核");
            if (!havepower) return msgbox.show("您没有这个权限!");
            //用事务处理审核
            SqlConnection con = conn.GetConnection();
            con.Open();
            // Only statements run through cmd are bound to myTran. The header and detail reads and
            // stock row inserts below use conn calls instead of cmd.
            SqlCommand cmd = new SqlCommand();
            SqlTransaction myTran = con.BeginTransaction("transaction");
            cmd.Connection = con;
            cmd.Transaction = myTran;
            #region 获取商品详细信息
            //查询单号
            string sql = "select 单号,调出仓库,调入仓库 from flitting where id=" + sqlID(id);
            // The header supplies the 单号 that links detail lines, and the two depot ids the stock
            // updates use.
            DataTable dt = conn.ExDataTable(sql);
            string JHDH = dt.Rows[0]["单号"].ToString();
            //调入仓库
            string diaoruDepot = dt.Rows[0]["调入仓库"].ToString();
            //调出仓库
            string diaochuDepot = dt.Rows[0]["调出仓库"].ToString();
            // The table is emptied and then replaced by the detail query result.
            dt.Clear();
            //获取产品详细信息
            sql = "select 商品ID,单位比率,原成本价,调拨单价,数量 from flittingDetail where 单据编号='" + sqlText(JHDH) + "'";
            dt = conn.ExDataTable(sql);
            List<flittingClass> plist = new List<flittingClass>();
            flittingClass pinfo;
            // Each line is copied into a flittingClass so the values are still at hand inside the
            // transaction after dt is gone.
            foreach (DataRow drow in dt.Rows)
            {
                pinfo = new flittingClass();
                pinfo.原成本价 = Convert.ToDouble(drow["原成本价"]);
                pinfo.调拨单价 = Convert.ToDouble(drow["调拨单价"]);
                pinfo.数量 = Convert.ToDouble(drow["数量"]);
                pinfo.单位比率 = Convert.ToDouble(drow["单位比率"]);
                pinfo.商品ID = drow["商品ID"].ToString();
                plist.Add(pinfo);
                //如果产品还没在调出仓库里添加,则初始化它
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pinfo.商品ID + " and 仓库=" + diaochuDepot) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pinfo.商品ID + "," + diaochuDepot + ")");
                }
                //如果产品还没在调入仓库里添加,则初始化它
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pinfo.商品ID + " and 仓库=" + diaoruDepot) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pinfo.商品ID + "," + diaoruDepot + ")");
                }
            }
            #endregion
            try
            {
                // The 状态=0 guard makes this update both the check and the state change. If the
                // record is not at 0, or the id matched nothing, no row changes and the method
                // returns before touching stock. The still-open transaction is discarded when
                // finally closes the connection, because SqlConnection.Close rolls back a pending
                // transaction.
                sql = "update flitting set 状态=1 where 状态=0 and  id = " + sqlID(id);
                cmd.CommandText = sql;
                int result = cmd.ExecuteNonQuery();
                if (result == 0)
                {
                    return msgbox.show("已经审核过了!");
                }
                double csnum = 0;
                double cbs = 0;
                foreach (flittingClass pinfos in plist)
                {
                    // csnum is the quantity in base units; cbs is the value at the transfer price
                    // per entered unit. Example: 数量 3, 单位比率 12, 调拨单价 5 give csnum 36 and cbs 15.
                    // The source depot loses 36 from 数量 and 历史数量 and 15 from 历史金额; the target
                    // depot gains the same.
                    csnum = pinfos.数量 * pinfos.单位比率;
                    cbs = pinfos.调拨单价 * pinfos.数量;
                    //出仓-------
                    sql = string.Format("update stock set 数量=数量-{0},历史数量=历史数量-{0},历史金额=历史金额-{1} where 商品ID={2} and 仓库={3}", csnum, cbs, pinfos.商品ID, diaochuDepot);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //入仓-------
                    sql = string.Format("update stock set 数量=数量+{0},历史数量=历史数量+{0},历史金额=历史金额+{1} where 商品ID={2} and 仓库={3}", csnum, cbs, pinfos.商品ID, diaoruDepot);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                // The commit comes only after every line has been applied. An exception anywhere
                // in the try block skips it and reaches the rollback.
                myTran.Commit();
                // With auto=auto, an empty string is returned, so no message or refresh script
                // reaches the caller. The success log entry is still written.
                string auto = Request.QueryString["auto"];
                string ret = "";
                if (auto != "auto")
                {
                    ret = msgbox.show("审核成功!");
                    ret += "refresh();";
                }
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + JHDH + " 的调拨单审核成功!");
                return ret;
            }
            catch (Exception)
            {
                //事务回滚
                myTran.Rollback("transaction");
                // The failure message is returned after the rollback, and the failure is logged
                // under the current user.
                string str = msgbox.show("审核失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + JHDH + " 的调拨单审核失败!");
                return str;
            }
            finally
            {
                // Runs on every path, including the early return for a record no longer at 状态 0.
                con.Close();
            }
        }

        /// <summary>
        /// 调拨单红冲
        /// </summary>
        /// <param name="id">单据主键</param>
        /// <returns></returns>
        private string hongchong(string id)
        {
            //验证登录
            if (Session["login"] == null)
            {
                // As in shenhe, the failure is logged under placeholder user values, with the 单号
                // looked up by id.
                string str = msgbox.show("红冲失败!<br>登录超时或未登录!");
                LoginUser logU = new LoginUser();
                logU.IP = "未知";
                logU.Username = "未知";
                logU.UserID = "-1";
                string sql2 = "select 单号 from flitting where id=" + sqlID(id);
                DataTable table = conn.ExDataTable(sql2);
                conn.WriteLog(logU, "将单号:" + table.Rows[0][0] + " 的调拨单红冲失败!登录超时或未登录!");
                return str;
            }
            bool havepower = power.get(((LoginUser)Session["login"]).UserID, "库存调拨-红冲");
            if (!havepower) return msgbox.show("您没有这个权限!");
            //用事务处理红冲
            SqlConnection con = conn.GetConnection();
            con.Open();
            SqlCommand cmd = new SqlCommand();
            SqlTransaction myTran = con.BeginTransaction("transaction");
            cmd.Connection = con;
            cmd.Transaction = myTran;

            #region 获取单据详细信息
            //查询单号
            string sql = "select 单号,调出仓库,调入仓库 from flitting where id=" + sqlID(id);
            DataTable dt = conn.ExDataTable(sql);
            string JHDH = dt.Rows[0]["单号"].ToString();
            //调入仓库
            string diaoruDepot = dt.Rows[0]["调入仓库"].ToString();
            //调出仓库
            string diaochuDepot = dt.Rows[0]["调出仓库"].ToString();
            dt.Clear();
            //获取产品详细信息
            sql = "select 商品ID,单位比率,原成本价,调拨单价,数量 from flittingDetail where 单据编号='" + sqlText(JHDH) + "'";
            dt = conn.ExDataTable(sql);
            List<flittingClass> plist = new List<flittingClass>();
            flittingClass pinfo;
            foreach (DataRow drow in dt.Rows)
            {
                pinfo = new flittingClass();
                pinfo.原成本价 = Convert.ToDouble(drow["原成本价"]);
                pinfo.调拨单价 = Convert.ToDouble(drow["调拨单价"]);
                pinfo.数量 = Convert.ToDouble(drow["数量"]);
                pinfo.单位比率 = Convert.ToDouble(drow["单位比率"]);
                pinfo.商品ID = drow["商品ID"].ToString();
                plist.Add(pinfo);
                //如果产品还没在调出仓库里添加,则初始化它
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pinfo.商品ID + " and 仓库=" + diaochuDepot) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pinfo.商品ID + "," + diaochuDepot + ")");
                }
                //如果产品还没在调入仓库里添加,则初始化它
                if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID=" + pinfo.商品ID + " and 仓库=" + diaoruDepot) == 0)
                {
                    conn.ExecuteSQL("insert into stock (商品ID,仓库) values (" + pinfo.商品ID + "," + diaoruDepot + ")");
                }
            }
            #endregion
            try
            {
                // Only a record at 状态 1 can move to 3. Any other state, or an unknown id, changes
                // nothing and returns the failure message with stock untouched.
                sql = "update flitting set 状态=3 where 状态=1 and id = " + sqlID(id);
                cmd.CommandText = sql;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return msgbox.show("红冲失败!");
                }
                double csnum = 0;
                double cbs = 0;
                foreach (flittingClass pinfos in plist)
                {
                    csnum = pinfos.数量 * pinfos.单位比率;
                    // These are the same figures shenhe used, with the direction reversed. With
                    // the earlier example, the source depot regains 36 and 15, and the target
                    // depot gives them back.
                    cbs = pinfos.调拨单价 * pinfos.数量;
                    //入仓-------
                    sql = string.Format("update stock set 数量=数量+{0},历史数量=历史数量+{0},历史金额=历史金额+{1} where 商品ID={2} and 仓库={3}", csnum, cbs, pinfos.商品ID, diaochuDepot);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //出仓-------
                    sql = string.Format("update stock set 数量=数量-{0},历史数量=历史数量-{0},历史金额=历史金额-{1} where 商品ID={2} and 仓库={3}", csnum, cbs, pinfos.商品ID, diaoruDepot);
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                myTran.Commit();
                // Unlike shenhe, there is no auto switch here: the message and refresh script are
                // always returned on success.
                string ret = msgbox.show("红冲成功!");
                ret += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + JHDH + " 的调拨单红冲成功!");
                return ret;
            }
            catch (Exception)
            {
                //事务回滚
                myTran.Rollback("transaction");
                string str = msgbox.show("红冲失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + JHDH + " 的调拨单红冲失败!");
                return str;
            }
            finally
            {
                con.Close();
            }
        }


        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="id">单据id</param>
        /// <returns></returns>
        private string zuofei(string id)
        {
            // zuofei moves 状态 from 0 to 2 with one update and touches no stock. A record at 0 has
            // moved no stock, because in this class only shenhe and hongchong change stock rows.
            bool havepower = power.get(((LoginUser)Session["login"]).UserID, "库存调拨-作废");
            if (!havepower) return msgbox.show("您没有这个权限!");
            string sql = "update flitting set 状态=2 where 状态=0 and id = " + sqlID(id);
            int result = conn.ExecuteSQL(sql);
            // The 单号 is read after the update so both log messages can name the record.
            // dt1.Rows[0] needs the id to match a row.
            DataTable dt1 = conn.ExDataTable("select 单号 from flitting where id=" + sqlID(id));
            string djbh = dt1.Rows[0][0].ToString();
            if (result > 0)
            {
                string ret = msgbox.show("作废成功!");
                ret += "refresh();";
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的调拨单作废成功!");
                return ret;
            }
            else
            {
                string str = msgbox.show("作废失败!");
                conn.WriteLog((LoginUser)Session["login"], "将单号:" + djbh + " 的调拨单作废失败!");
                return str;
            }
        }

        /// <summary>
        /// 获取查询下拉
        /// </summary>
        /// <returns></returns>
        private string getSearchDr()
        {
            // Builds the option list of search fields from the displayed flitting columns in 排序
            // order.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='flitting' and 是否显示=1 order by 排序");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // 状态 is left out of this list; Page_Load has its own 状态 branch, which expects
                // "all" or a number.
                if (dr["字段名"].ToString() == "状态")
                {
                    continue;
                }
                // The option values are field names that Page_Load later passes through sqlName
                // when they reach its generic branch.
                sb.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 删除三个月前的数据
        /// </summary>
        /// <returns></returns>
        private string delete()
        {
            string str = "";
            //删除三个月前的数据
            DateTime date = DateTime.Now.AddDays(-90);
            string sql = string.Format("delete from flitting where 制单日期 <'" + date + "'");
            int result = conn.ExecuteSQL(sql);
            // The count decides the message: positive reports how many rows went, zero reports
            // that none qualified, and a negative count takes the failure branch.
            if (result > 0)
            {
                str = msgbox.show("删除成功!受影响数据" + result + "条。");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "删除了" + result + "条90天前的调拨单!");
            }
            else if (result == 0)
            {
                str = msgbox.show("没有超过90天的数据!");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "尝试删除90天前的调拨单,但没有超过90天的数据!");
            }
            else
            {
                str = msgbox.show("删除失败!");
                conn.WriteLog((LoginUser)Session["login"], "删除90天前的调拨单失败!");
            }
            return str;
        }

        /// <summary>
        /// 创建表格主体
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="fldName">退后排序的主键</param>
        /// <param name="pageSize">每次查询多少条</param>
        /// <param name="pageIndex">当前查询页码</param>
        /// <param name="orderType">排序方式,是否为降序</param>
        /// <param name="strWhere">查询条件</param>
        /// <returns></returns>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int Counts;//记录总数

            #region 获取查询语句
            // The column list comes from table.GetTable, with id prepended. Column 0 of each
            // result row is therefore id, and datastr[j] for j from 1 lines up with the displayed
            // columns.
            tableStr tableinfo = table.GetTable("flitting", true, true);
            tableinfo.DataStr = "id," + tableinfo.DataStr;

            bool noNo = false;//是否不包含单号

            StringBuilder sb = new StringBuilder();
            sb.Append(tableinfo.ThStr);
            // The last five characters of the header row are dropped; the appended text ends with
            // its own </tr> after adding the 操作 header cell.
            sb.Remove(tableinfo.ThStr.Length - 5, 5);
            sb.Append("<th class=\"thleftbg thleft\" style=\"width:60px\">操作</th></tr>");

            StringBuilder sb2 = new StringBuilder();
            string[] datastr = tableinfo.DataStr.Split(',');
            // User and depot id columns are replaced by subqueries that return 账号 or 全称 under the
            // same column name, so the list shows names while datastr still matches the result
            // columns.
            for (int i = 0; i < datastr.Length; i++)
            {
                if (datastr[i] == "制单人")
                {
                    sb2.Append("(select 账号 from users where ID=a.制单人) 制单人,");
                }
                else if (datastr[i] == "业务员")
                {
                    sb2.Append("(select 账号 from users where ID=a.业务员) 业务员,");
                }
                else if (datastr[i] == "调入仓库")
                {
                    sb2.Append("(select 全称 from depot where ID=a.调入仓库) 调入仓库,");
                }
                else if (datastr[i] == "调出仓库")
                {
                    sb2.Append("(select 全称 from depot where ID=a.调出仓库) 调出仓库,");
                }
                else
                {
                    sb2.Append("a." + datastr[i] + ",");
                }
            }
            //得到永不为空的单号字段
            if (sb2.ToString().IndexOf("单号") == -1)
            {
                sb2.Append("单号,");
                noNo = true;
            }
            //检测传过来的字段
            if (sb2.Length > 0)
            {
                // Drops the trailing comma left by the loop.
                sb2.Remove(sb2.Length - 1, 1);
            }
            // thNum counts id as well, which is why the cell loop starts at 1.
            int thNum = datastr.Length;

            //表链接处理
            if (strWhere.IndexOf("c.id=a.调入仓库") != -1 || strWhere.IndexOf("c.id=a.调出仓库") != -1)
            {
                tbName = "flitting a,depot c";
            }
            else if (strWhere.IndexOf("b.id=a.制单人") != -1 || strWhere.IndexOf("b.id=a.业务员") != -1)
            {
                tbName = "flitting a,users b";
            }
            else
            {
                tbName = "flitting";
            }
            #endregion
            #region 根据权限添加查询条件
            // When config's 仓库权限 is true, rows are limited to those whose 调出仓库 or 调入仓库 is a depot
            // the user manages in depotManager. For example, depots 2 and 5 add "and (调出仓库 in
            // (2,5) or 调入仓库 in (2,5))". A user who manages no depot gets no extra filter.
            DataTable config = conn.ExDataTable("select 仓库权限 from config");
            if (config.Rows.Count > 0)
            {
                bool depotState = (bool)config.Rows[0][0];
                if (depotState)
                {
                    config.Clear();
                    config = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (config.Rows.Count > 0)
                    {
                        StringBuilder sb3 = new StringBuilder();
                        foreach (DataRow dr in config.Rows)
                        {
                            sb3.Append(dr["仓库"] + ",");
                        }
                        sb3.Remove(sb3.Length - 1, 1);
                        strWhere += " and (调出仓库 in (" + sb3 + ") or 调入仓库 in (" + sb3 + ")) ";
                    }
                }
            }
            #endregion
            // One page of rows comes back, and Counts receives the total number of matching rows
            // for the pager.
            DataTable dt = page.pagination(tbName, sb2.ToString(), fldName, pageSize, pageIndex, orderType, strWhere, out Counts);
            int statetp = 0;
            string statetext = "";
            string id;
            string djbh = "";
            // Widths are read in the same 排序 order, so row j-1 gives the width of datastr[j].
            DataTable widths = conn.ExDataTable("select 显示宽度 from tableset where 表名='flitting' and 是否显示=1 order by 排序 asc");
            if (dt.Rows.Count > 0)//如果查询有数据,循环添加行
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<tr class='overRow'>");
                    //获取id,操作栏要使用
                    id = dt.Rows[i]["id"].ToString();
                    sb.Append("<td style=\"padding-left:5px;padding-right:5px;width:1%\">");
                    // The plus icon carries the row id in its dataID attribute.
                    sb.Append("<img src=\"../images/plus.gif\" dataID=\""+id+"\" class=\"Imgdetail\"></img>");
                    sb.Append("</td>");
                    for (int j = 1; j < thNum; j++)//循环添加单元格,(由于有个主键id故设置j=1)
                    {
                        // djbh is kept from this row for the print icon after the loop.
                        djbh = dt.Rows[i]["单号"].ToString();
                        if (noNo)
                        {
                            if (datastr[j] == "单号")
                            { continue; }
                        }
                        sb.Append("<td><div class=\"cutDiv\" style=\"width:" + widths.Rows[j - 1][0] + "px\">");
                        //checkbox
                        if (datastr[j] == "制单日期")
                        {
                            // The direct DateTime cast needs 制单日期 to be non-null.
                            sb.Append(((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd"));
                        }
                        else if (datastr[j] == "补单")
                        {
                            // The 补单 value becomes part of the image file name.
                            sb.Append("<img src=\"../images/cb"+dt.Rows[i][j]+".gif\"></img>");
                        }
                        else if (datastr[j] == "状态")
                        {
                            // statetp also chooses the action icons after this loop, so it depends
                            // on this row's 状态 column. 0 offers shenhe and zuofei, 1 offers
                            // hongchong, and 2 and 3 offer neither.
                            statetp = (int)dt.Rows[i][j];
                            if (statetp == 0)
                            {
                                statetext = "未审核";
                            }
                            else if (statetp == 1)
                            {
                                statetext = "已审核";
                            }
                            else if (statetp == 2)
                            {
                                statetext = "已作废";
                            }
                            else if (statetp == 3)
                            {
                                statetext = "已红冲";
                            }
                            sb.Append("<img src=\"../images/_sh"+ statetp+".gif\" tip=\"" + statetext + "\"></img>");
                        }
                        else
                        {
                            sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
                        }
                        sb.Append("</div></td>");
                    }

                    //操作栏
                    sb.Append("<td>");
                    if (statetp == 0)
                    {
                        sb.Append("<img src=\"../images/sh1.gif\" tip=\"审核\" onclick=\"shenhe(" + id + ");\" class=\"imgButton\"></img>");
                        sb.Append("<img src=\"../images/sh2.gif\" tip=\"作废\" onclick=\"zuofei(" + id + ");\"  class=\"imgButton\"></img>");
                        sb.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    else if (statetp == 1)
                    {
                        sb.Append("<img src=\"../images/sh1c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh2c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh3.gif\" tip=\"红冲\" onclick=\"hongchong(" + id + ");\"  class=\"imgButton\"></img>");
                    }
                    else
                    {
                        sb.Append("<img src=\"../images/sh1c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh2c.gif\"></img>");
                        sb.Append("<img src=\"../images/sh3c.gif\"></img>");
                    }
                    // djbh is first escaped as a JavaScript string and then HTML-encoded, because
                    // it sits inside a quoted script argument within an HTML attribute.
                    sb.Append("<img src=\"../images/print.gif\" onclick=\"goprint('" + HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(djbh)) + "');\" class=\"imgButton\" tip=\"打印\"></img>");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sb.Append("\n\r");
                }
            }
            else//没数据时添加空行
            {
                // A placeholder row keeps the table body from being empty when no row matches.
                sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // The page's rows have already been turned into HTML, so the table is emptied before
            // returning.
            dt.Clear();
            // The total comes after a <RecordCount> marker at the end, so the caller can split the
            // text there to get the rows and the count.
            sb.Append("<RecordCount>" + Counts);//加上记录总数
            return sb.ToString();
        }

        /// <summary>
        /// 获得仓库名
        /// </summary>
        /// <param name="ID">主键</param>
        /// <returns></returns>
        private string getDepot(string ID)
        {
            // Returns 全称 for a depot id, or an empty string for an empty id or an id with no row.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from depot where id =" + sqlID(ID));
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        /// <summary>
        /// 获得供应商
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private string getSupplier(string ID)
        {
            // Same lookup pattern as getDepot, against Supplier.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from Supplier where id =" + sqlID(ID));
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// 获取银行名
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private string getbankName(string ID)
        {
            // Same lookup pattern as getDepot, against bank.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from bank where id =" + sqlID(ID));
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// 获取操作员账号
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private string getUsersName(string ID)
        {
            // Returns the 账号 of a users row, or an empty string when none is found.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 账号 from users where id =" + sqlID(ID));
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// 获取匹配条件的银行ID
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string getBankID(string str)
        {
            // Returns the ids of banks whose 全称 contains the text, as a comma list; matches 3 and
            // 7 give "3,7". No match gives "-1", so the result is never an empty list, while empty
            // input gives an empty string.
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
            {
                return "-1";
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取匹配条件的操作员ID
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string getUsersID(string str)
        {
            // Same pattern as getBankID, matching users by 账号.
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
            {
                return "-1";
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取匹配条件的供应商ID
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string getSupplierID(string str)
        {
            // Same pattern as getBankID, against supplier.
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
            {
                return "-1";
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取匹配条件的仓库ID
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string getDepotID(string str)
        {
            // Same pattern as getBankID, against depot.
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
            {
                return "-1";
            }
            return sb.ToString();
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string sqlText(string value)
        {
            // Doubles each single quote, so a'b becomes a''b and stays one string literal between
            // the quotes it is placed in. null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 只允许数字主键进入SQL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string sqlID(string value)
        {
            // Only a value that parses as a long passes, and it is written back from the parsed
            // number: "42" stays 42, "007" becomes 7, and "4x", empty or null become NULL, which
            // compares equal to nothing.
            long number;
            return long.TryParse(value, out number) ? number.ToString() : "NULL";
        }

        /// <summary>
        /// 只允许合法字段名进入SQL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string sqlName(string value)
        {
            // Accepts only word characters and dots, which includes Chinese letters, so "a.制单日期"
            // passes; a value with a space, quote or bracket, or null, becomes NULL.
            return value != null && Regex.IsMatch(value, @"^[\w.]+$") ? value : "NULL";
        }
    }
}

/*
 * Serves the receivables screen as HTML fragments chosen by the type query value. refresh returns
 * one page of supplier rows whose 累计应收款 is nonzero; getSelect returns option tags for the search
 * field list; loadDetail1 returns the unsettled expense documents of one unit. Each of these
 * branches writes its fragment and ends the response, so no page markup follows it. Every branch
 * is guarded by the login session and the 应收账务-查询 right. createTD maps display names from the
 * table settings to supplier columns and appends a RecordCount marker carrying the total row
 * count.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

namespace 进销存高级版.account
{
    public class collect : Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected TreeView TreeView1;
        protected Literal Literal1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Sends no-cache headers so each request for the list is answered afresh.
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "应收账务-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            string type = Request.QueryString["type"];
            // The search field and value arrive HTML-encoded and are decoded before use; either
            // may be null when the request omits it.
            string whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            string where = Server.HtmlDecode(Request.QueryString["where"]);
            // Without a recognised type value none of the branches runs, and the page renders
            // normally.
            if (type == "refresh")
            {
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                // A missing page size falls back to 15 and a missing or zero page index falls back
                // to 1. Non-numeric text still reaches Convert.ToInt32 below and throws there.
                if (pagesize == null || pagesize == "")
                {
                    pagesize = "15";
                }
                if (page == null || page == "")
                {
                    page = "1";
                }
                if (page == "0")
                {
                    page = "1";
                }
                string sql = "";
                // Maps the chosen display name to a supplier column and matches by substring. For
                // example, where = "12" gives " 全称 like '%12%'". A null value becomes an empty
                // pattern, and quotes are doubled.
                if (whereName == "客户名称")
                {
                    sql = " 全称 like '%" + (where ?? "").Replace("'", "''") + "%'";
                }
                else if (whereName == "应收金额")
                {
                    sql = "  累计应收款 like '%" + (where ?? "").Replace("'", "''") + "%'";
                }
                else
                {
                    // Any other field yields the condition 1=1, so the " and 累计应收款<>0 " that
                    // createTD appends still forms a valid clause.
                    sql = " 1=1 ";
                }
                // Passes "collect" as the table name, but createTD replaces it with supplier; true
                // is the sort direction flag passed on to page.pagination.
                Response.Write(createTD("collect", "ID", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, sql));
                Response.End();
            }
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            else if (type == "loadDetail1")
            {
                // A missing id stays null; loadDetail1 turns null, empty or non-numeric text into
                // an empty string.
                var id = Request.QueryString["id"];
                Response.Write(loadDetail1(id));
                Response.End();
            }
        }

        /// <summary>
        /// Lists the expense documents whose 往来单位 equals the given unit id and that still carry a
        /// balance. Each row shows its amounts and a payment link, and the footer shows the totals.
        /// </summary>
        private string loadDetail1(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            long parsedId;
            // Only text that parses as a long reaches the query. The original text is concatenated
            // into the SQL, not parsedId.
            if (!long.TryParse(ID, out parsedId))
            {
                return "";
            }
            // Left joins to users turn the 制单人 and 业务员 ids into account names. The condition
            // 成交金额<>收款金额 keeps every unsettled document, including overpaid ones, whose balance
            // comes out negative.
            DataTable dt = conn.ExDataTable("select a.类型,a.单号,a.收款日期,a.制单时间,a.成交金额,a.收款金额,c.账号 制单人,d.账号 业务员 from expense a left join supplier b on a.往来单位 = b.ID  left join users c on a.制单人=c.id left join users d on a.业务员=d.id where a.往来单位 =" + ID + " and a.成交金额<> a.收款金额");
            StringBuilder SD = new StringBuilder();
            SD.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            SD.Append("<thead>");
            SD.Append("<tr>");
            SD.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            SD.Append("单号");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("制单人");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("业务员");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("收款日期");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("制单时间");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("成交金额");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("已付金额");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("欠款余额");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("操作");
            SD.Append("</th>");
            SD.Append("</tr>");
            SD.Append("</thead>");
            SD.Append("<tbody>");
            // Running totals for the footer: zje2 sums 成交金额, skje2 sums 收款金额 and totalDebt sums
            // the per-row balances.
            double totalDebt = 0;
            double qkye = 0;
            double zje2 = 0;
            double skje2 = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // The casts require float columns holding values; a DBNull amount throws. For
                // example, 成交金额 500 and 收款金额 200 give a balance of 300.
                qkye = (double)dr["成交金额"] - (double)dr["收款金额"];
                zje2 = zje2 + (double)dr["成交金额"];
                skje2 = skje2 + (double)dr["收款金额"];
                SD.Append("<tr class=\"Detail\">");
                SD.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                SD.Append(dr["单号"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["制单人"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["业务员"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                // Both date columns are cast to DateTime, so a null date throws.
                SD.Append(((DateTime)dr["收款日期"]).ToString("yyyy-MM-dd"));
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(((DateTime)dr["制单时间"]).ToString("yyyy-MM-dd"));
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                // The "C" format uses the current culture's currency symbol and decimals.
                SD.Append(((double)dr["成交金额"]).ToString("C"));
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(((double)dr["收款金额"]).ToString("C"));
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(qkye.ToString("C"));
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                // The document number and type are passed as double-quoted arguments inside the
                // single-quoted href; the client-side payMoney is called with them.
                SD.Append("<a href='javascript:payMoney(\"" + dr["单号"] + "\",\"" + dr["类型"] + "\")'>收款</a>");
                SD.Append("</td>");
                SD.Append("</tr>");
                // Summing the balances gives the same figure as zje2 minus skje2, apart from
                // floating-point rounding.
                totalDebt = totalDebt + qkye;
            }
            SD.Append("</tbody>");
            SD.Append("<tfoot>");
            SD.Append("<tr>");
            SD.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            // Four blank cells come first, so 合计 falls under 制单时间 and the three totals line up
            // under 成交金额, 已付金额 and 欠款余额.
            SD.Append("合计:");
            SD.Append("</td>");
            SD.Append("<td>&nbsp;");
            SD.Append(zje2.ToString("C"));
            SD.Append("</td>");
            SD.Append("<td>&nbsp;");
            SD.Append(skje2.ToString("C"));
            SD.Append("</td>");
            SD.Append("<td>&nbsp;");
            SD.Append(totalDebt.ToString("C"));
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("</tr>");
            SD.Append("</tfoot>");
            SD.Append("</table>");
            return SD.ToString();
        }

        /// <summary>
        /// Builds the line-item table of one expense document from its id. expenseDetail rows are
        /// matched through 单据编号 = 单号, and the unit is chosen whose UID is the product and whose
        /// 换算比率 equals the line's 单位比率. The footer sums 小计.
        /// </summary>
        private string loadDetail(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            long parsedId;
            if (!long.TryParse(ID, out parsedId))
            {
                return "";
            }
            // All joins are inner, so a line with no unit whose ratio matches is left out of both
            // the table and the total.
            DataTable dt = conn.ExDataTable("select a.*,c.单位名称 单位 from expenseDetail a,expense b,unit c where b.id=" + ID + " and a.单据编号=b.单号 and c.UID = a.商品ID and a.单位比率=c.换算比率");
            StringBuilder SD = new StringBuilder();
            SD.Append("<table cellpadding=\"0\" cellspacing=\"0\" class=\"detailTable\">");
            SD.Append("<thead>");
            SD.Append("<tr>");
            SD.Append("<th style=\"border-left:1px solid #B4B4B4;\">");
            SD.Append("商品编码");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("条形码");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("商品名称");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("单位");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("规格");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("销售单价");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("数量");
            SD.Append("</th>");
            SD.Append("<th tip=\"按百份比计算\">");
            SD.Append("折扣率");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("折后单价");
            SD.Append("</th>");
            SD.Append("<th>");
            SD.Append("小计");
            SD.Append("</th>");
            SD.Append("<th class=\"none\">");
            SD.Append("备注");
            SD.Append("</th>");
            SD.Append("</tr>");
            SD.Append("</thead>");
            SD.Append("<tbody>");
            double zje = 0;
            foreach (DataRow dr in dt.Rows)
            {
                SD.Append("<tr class=\"Detail\">");
                SD.Append("<td style=\"border-left:1px solid #B4B4B4;\">&nbsp;");
                SD.Append(dr["商品编码"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["条形码"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["商品名称"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["单位"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["规格"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["单价"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["数量"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["折扣率"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["折后单价"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["小计"]);
                SD.Append("</td>");
                SD.Append("<td>&nbsp;");
                SD.Append(dr["商品编码"]);
                SD.Append("</td>");
                SD.Append("</tr>");
                // 小计 must be a non-null float column for this cast to succeed.
                zje = zje + (double)dr["小计"];
            }
            SD.Append("</tbody>");
            SD.Append("<tfoot>");
            SD.Append("<tr>");
            SD.Append("<td style=\"border-left:1px solid #B4B4B4;\">");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("<td>");
            // Eight blank cells put 合计 under 折后单价 and the sum under 小计. The sum is appended
            // without currency formatting.
            SD.Append("合计:");
            SD.Append("</td>");
            SD.Append("<td>&nbsp;");
            SD.Append(zje);
            SD.Append("</td>");
            SD.Append("<td>");
            SD.Append("&nbsp;");
            SD.Append("</td>");
            SD.Append("</tr>");
            SD.Append("</tfoot>");
            SD.Append("</table>");
            return SD.ToString();
        }

        //获得搜索
        private string getSearchDr()
        {
            // Reads the visible fields configured for collect in their 排序 order. Each option's
            // value is 字段名, which Page_Load compares against 客户名称 and 应收金额.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='collect' and 是否显示=1  order by 排序");
            StringBuilder SD = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // 单据列表 is rendered as a link column rather than a data column, so it is left out
                // of the search choices.
                if (dr["字段名"].ToString() == "单据列表")
                {
                    continue;
                }
                SD.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
            }
            return SD.ToString();
        }
        
        //获得列表
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int count;
            // ThStr is used as the header markup and DataStr as the comma-separated field list.
            tableStr ts = table.GetTable("collect", true, true);
            // Prepending a.id makes column 0 the record id. It is read by name for the expander
            // image and skipped by the cell loop.
            ts.DataStr = "a.id," + ts.DataStr;
            StringBuilder allStr = new StringBuilder();
            allStr.Append(ts.ThStr);
            string[] dataStr = (ts.DataStr).Split(',');
            StringBuilder dStr = new StringBuilder();
            // Translates display names into supplier columns and drops 单据列表 from the query while
            // keeping it in dataStr. Because the cell loop indexes dt by dataStr position, the two
            // line up only while 单据列表 comes after every queried field. For example,
            // a.id,客户名称,应收金额,单据列表 queries a.id,全称,累计应收款 with td = 4.
            for (int i = 0; i < dataStr.Length; i++)
            {
                if (dataStr[i] == "客户名称")
                {
                    dStr.Append("全称,");
                }
                else if (dataStr[i] == "应收金额")
                {
                    dStr.Append("累计应收款,");
                }
                else if (dataStr[i] == "单据列表")
                {
                    continue;
                }
                else
                {
                    dStr.Append(dataStr[i] + ",");
                }
            }
            // Removes the trailing comma; the list always has at least a.id.
            if (dStr.Length > 0)
            {
                dStr.Remove(dStr.Length - 1, 1);
            }
            // td counts the id and 单据列表 too, so it can exceed the number of queried columns.
            int td = dataStr.Length;//列总数
            tbName = "supplier";
            // strWhere must already hold a condition, which Page_Load always supplies, because
            // this text starts with "and".
            strWhere += " and 累计应收款<>0 ";
            // Returns the requested page of supplier rows keyed on fldName and sets count to the
            // total number of matches.
            DataTable dt = page.pagination(tbName, dStr.ToString(), fldName, pageSize, pageIndex, orderType, strWhere, out count);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    allStr.Append("<tr class='overRow'>");
                    string ID = dt.Rows[i]["id"].ToString();
                    allStr.Append("<td style='width:1%;padding-left:5px;padding-right:5px'>");
                    // The dataID attribute carries the supplier id that loadDetail1 expects.
                    allStr.Append("<img src=\"../images/plus.gif\" dataID=\"" + ID + "\" class=\"Imgdetail\"></img>");
                    allStr.Append("</td>");
                    // Starts at 1 because column 0, the id, is shown as the expander image instead
                    // of as text.
                    for (int i2 = 1; i2 < td; i2++)
                    {
                        allStr.Append("<td>");
                        if (dataStr[i2] == "单据列表")
                        {
                            allStr.Append("<a href='#' class=\"Textdetail\">查看详细</a>");
                        }
                        else if (dataStr[i2] == "应收金额")
                        {
                            // The receivable column is cast to double and formatted as currency; a
                            // DBNull value would throw.
                            allStr.Append(((double)dt.Rows[i][i2]).ToString("C"));
                        }
                        else
                        {
                            allStr.Append(dt.Rows[i][i2]);
                        }
                        allStr.Append("</td>");
                    }
                    allStr.Append("</tr>");
                    allStr.Append("\n\r");
                }
            }
            else
            {
                allStr.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // The total count follows a <RecordCount> marker at the very end, after all rows,
            // including the no-data row.
            allStr.Append("<RecordCount>" + count);
            return allStr.ToString();
        }
    }
}

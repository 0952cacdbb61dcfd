/*
 * Produces HTML rows of daily income and expense figures for an inclusive date range given by the
 * start and end query parameters, followed by a totals row. Page_Load checks the login and the
 * query permission, and only the "refresh" type writes output. refresh runs one query per day and
 * turns each account row into an operateClass entry holding its amount in one of four fields,
 * stamped with its date. It then walks the same dates a second time, summing the entries that
 * match each day into a row and into running totals for the range.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections.Generic;

namespace 进销存高级版.reports
{
    /// <summary>
    /// 每日经营状况
    /// </summary>
    public partial class operate_day : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off caching so each refresh request reaches the server.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool canSearch = power.get(((LoginUser)(Session["login"])).UserID, "每日经营状况-查询");
            if (!canSearch)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            // start and end are read before the type check but are used only by refresh.
            string start = Request.QueryString["start"];
            string end = Request.QueryString["end"];

            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                Response.Write(refresh(start, end));
                Response.End();
            }
        }
        /// <summary>
        /// Returns a single message row when either date fails to parse or the start is later than
        /// the day after end. A start equal to the day after end passes the check, and then both
        /// loops are empty, so only an all-zero totals row comes back.
        /// </summary>
        private string refresh(string start, string end)
        {
            DateTime _start, _end,_showStart,_showEnd;
            try
            {
                // There are two copies of each date because the first loop uses up _start, and the
                // second loop needs the range again from its beginning.
                _showStart = Convert.ToDateTime(start);
                _showEnd = Convert.ToDateTime(end);


                _start = Convert.ToDateTime(start);
                _end = Convert.ToDateTime(end);
                // Moves end forward one day so the loop below stops after it. For days D to D+2
                // the loop visits D, D+1 and D+2.
                _end = _end.AddDays(1);
            }
            catch (Exception)
            {
                return "<tr><td></td><td>请输入正确的日期</td></tr>";
            }
            if (_start>_end)
            {
                return "<tr><td></td><td>请输入正确的日期</td></tr>";
            }
            StringBuilder sb = new StringBuilder();
            string safeSQL = string.Empty;
            int kongData = 0;
            List<operateClass> list_operateClass = new List<operateClass>();
            // Comparing yyyyMMdd strings ignores time of day, so a time given with start or end
            // does not change which days are visited.
            while (_start.ToString("yyyyMMdd") != _end.ToString("yyyyMMdd"))
            {
                // Matches the day by converting 操作时间 with style 112, which gives yyyymmdd, and
                // counts only rows whose 状态 is 1.
                safeSQL = "select a.[操作时间],a.金额,a.账务类别,b.上级 from account a,accountClass b where Convert(Varchar(10),操作时间,112)='" + _start.ToString("yyyyMMdd") + "' and 状态=1 and a.账务类别=b.ID";
                DataTable dt = conn.ExDataTable(safeSQL);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        operateClass _oc = new operateClass();
                        // The checks run in order and each row fills at most one field. Category 3
                        // comes first, then parent 1, then category 6, then parent 2. A row
                        // matching none is still added with all amounts at zero. The unboxing
                        // casts need the columns to be exactly int and double.
                        if ((int)row["账务类别"] == 3)//销售收入
                        {
                            _oc.销售收入 = (double)row["金额"];
                        }
                        else if ((int)row["上级"] == 1)//其它收入
                        {
                            _oc.其它收入 = (double)row["金额"];
                        }
                        else if ((int)row["账务类别"] == 6)//采购成本
                        {
                            _oc.采购成本 = (double)row["金额"];
                        }
                        else if ((int)row["上级"] == 2)//费用支出
                        {
                            _oc.费用支出 = (double)row["金额"];
                        }
                        // The yyyy-MM-dd string is the key the second loop uses to match entries
                        // to their day.
                        _oc.操作时间 = _start.ToString("yyyy-MM-dd");
                        list_operateClass.Add(_oc);
                    }
                }
                else
                {
                    // Adds an all-zero entry for a day that has no rows.
                    kongData++;
                    operateClass _oc = new operateClass();
                    _oc.操作时间 = _start.ToString("yyyy-MM-dd");
                    list_operateClass.Add(_oc);
                }
                _start = _start.AddDays(1);
            }
            double XSsr = 0, QTsr = 0, DSsr = 0,XScb = 0, FYzc = 0, DScb = 0, DSzc = 0;
            double XSsrTotal = 0, QTsrTotal = 0, XScbTotal = 0, FYzcTotal = 0;
            // Makes the display end exclusive in the same way as _end.
            _showEnd=_showEnd.AddDays(1);
            while (_showStart.ToString("yyyyMMdd") != _showEnd.ToString("yyyyMMdd"))
            {
                // "yyy" prints at least three year digits, so for four-digit years it gives the
                // same text as the yyyy-MM-dd key stored above.
                string showdate = _showStart.ToString("yyy-MM-dd");
                XSsr = 0; QTsr = 0; XScb = 0; FYzc = 0;
                // Scans the whole list for every displayed day, so the work grows with days
                // multiplied by entries.
                foreach (var item in list_operateClass)
                {
                    if (item.操作时间 == showdate)
                    {
                        XSsr += item.销售收入;
                        QTsr += item.其它收入;
                        XScb += item.采购成本;
                        FYzc += item.费用支出;
                        XSsrTotal += item.销售收入;
                        QTsrTotal += item.其它收入;
                        XScbTotal += item.采购成本;
                        FYzcTotal += item.费用支出;
                    }
                }
                DSsr =XSsr + QTsr;//单日营收总计(第1列＋第2列)
                DScb =FYzc + XScb;//单日支出总计(第4列＋第5列)
                DSzc =DSsr + DScb;//单日毛利(第3列＋第6列)
                // Worked row: sales income 100, other income 20, purchase cost 30 and expense 10
                // give an income total of 120, an expense total of 40 and a last column of 160.
                sb.Append("<tr>");
                sb.Append("<td  style=\"border-left:1px solid #b4b4b4\">");
                sb.Append(showdate);
                sb.Append("</td>");
                sb.Append("<td>");
                // StringBuilder.Append(double) formats the number with the current culture.
                sb.Append(XSsr);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(QTsr);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(DSsr);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(XScb);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(FYzc);//费用支出
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(DScb);
                sb.Append("</td>");
                sb.Append("<td>");
                sb.Append(DSzc);
                sb.Append("</td>");
                sb.Append("</tr>");
                _showStart = _showStart.AddDays(1);
            }
            // The totals row applies the same formulas as the daily rows to the range totals, so
            // DSzczj2 is the sum of all four totals.
            double DSsrzj = XSsrTotal + QTsrTotal;
            double DSzczj = XScbTotal + FYzcTotal;
            double DSzczj2 = QTsrTotal + XSsrTotal + (XScbTotal + FYzcTotal);
            sb.Append("<tr style=\" font-weight:bold\">");
            sb.Append("<td style=\"border-left:1px solid #b4b4b4\">");
            sb.Append("合计:");
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(XSsrTotal);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(QTsrTotal);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(DSsrzj);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(XScbTotal);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(FYzcTotal);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(DSzczj);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(DSzczj2);
            sb.Append("</td>");
            sb.Append("</tr>");
            return sb.ToString();
        }
    }
}

/*
 * Exports selected stock rows to an .xls download built with MyXls. The name query value must be
 * flittingwarn and the user must hold the 库存报警-导出Excel right. The id query value is a comma list
 * of stock ids; they are queried with joins to product, the default unit and depot. Columns follow
 * table.GetShowCor with id put first, and each header name picks the query column that fills its
 * cells. The file also holds power.get, the rights lookup the pages call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using org.in2bits.MyXls;

namespace 进销存高级版.plugins
{
    public class flittingwarn : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx") + "</script>");
                // Response.End aborts the request here, so nothing below runs without a session.
                Response.End();
            }
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            string id = Request.QueryString["id"];
            string tbName = "flittingwarn";
            string type = Request.QueryString["name"];
            // Any other name value, or none, is refused with the same message.
            if (type == "flittingwarn")
            {
                bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "库存报警-导出Excel");
                if (!hasPower)
                {
                    Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                    Response.End();
                    return;
                }
            }
            else
            {
                Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                Response.End();
                return;
            }
            XlsDocument doc = new XlsDocument();
            // The download name comes from the name value, which can only be flittingwarn at this
            // point, giving flittingwarn.xls.
            doc.FileName = type + ".xls";
            doc.SummaryInformation.Author = "company";
            doc.SummaryInformation.Subject = "company";
            doc.DocumentSummaryInformation.Company = "www.vendor.example";
            string showCor = table.GetShowCor(tbName);
            // Putting id first makes the stock id the leftmost exported column.
            showCor = "id," + showCor;
            List<string> safeIds = new List<string>();
            // Keeps only the pieces that parse as longs and rewrites them in plain form. For
            // example, "3, 5,x" becomes "3,5".
            foreach (string part in (id ?? "").Split(','))
            {
                long value;
                if (long.TryParse(part.Trim(), out value))
                {
                    safeIds.Add(value.ToString());
                }
            }
            string sql = string.Format("select a.ID,a.数量,b.商品名称,c.条形码,c.编码,d.全称 所在仓库 from stock a left join product b on b.ID = a.商品ID left join unit c on b.ID = c.UID and c.默认单位=1 left join depot d on a.仓库 = d.ID where a.id in ({0})", string.Join(",", safeIds));
            DataTable dt = conn.ExDataTable(sql);
            // The header row and the first column both start at 1, and record j goes to row j + 2.
            // For example, the third record lands on row 4.
            int worksheet1_row_offset = 1;
            string name = "Sheet " + worksheet1_row_offset;
            int rowoffset = worksheet1_row_offset;
            int rowcount = dt.Rows.Count;
            int celloffset = worksheet1_row_offset;
            Worksheet sheet1 = doc.Workbook.Worksheets.AddNamed(name);
            Cells cells1 = sheet1.Cells;
            string[] banner2 = showCor.Split(',');
            int colcount2 = banner2.Length;
            for (int i = 0; i < colcount2; i++)
            {
                cells1.Add(rowoffset, celloffset + i, banner2[i]).Font.Bold = true;
                cells1.Add(rowoffset, celloffset + i, banner2[i]).Font.FontName = "黑体";
            }
            for (int j = 0; j < rowcount; j++)
            {
                for (int i = 0; i < colcount2; i++)
                {
                    // Each header is matched to a query column; 商品名 reads 商品名称. A header with no
                    // match leaves its cells empty. The column lookup ignores case, so "id" finds
                    // the ID column.
                    if (banner2[i] == "商品名")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["商品名称"].ToString()).Font.FontName = "宋体";
                    }
                    else if (banner2[i] == "数量")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["数量"].ToString()).Font.FontName = "宋体";
                    }
                    else if (banner2[i] == "id")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["id"].ToString()).Font.FontName = "宋体";
                    }
                    else if (banner2[i] == "所在仓库")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["所在仓库"].ToString()).Font.FontName = "宋体";
                    }
                    else if (banner2[i] == "条形码")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["条形码"].ToString()).Font.FontName = "宋体";
                    }
                    else if (banner2[i] == "编码")
                    {
                        cells1.Add(rowoffset + (j + 1), celloffset + i, dt.Rows[j]["编码"].ToString()).Font.FontName = "宋体";
                    }
                }
            }
            // Streams the finished workbook into the response.
            doc.Send();
        }
    }
}

namespace 进销存高级版
{
    /// <summary>
    /// Decides a right by looking for a PowerContent row that equals the right's name in the user's
    /// 权限组 group.
    /// </summary>
    public class power
    { //权限查询

        /// <summary>
        /// 查询是否有权限
        /// </summary>
        /// <param name="UserID">要查询的用户ID</param>
        /// <param name="powerName">权限名称</param>
        /// <returns>返回:有权限或无权限</returns>
        public static bool get(string UserID, string powerName)
        { //权限设置
            // The user id -999 skips the lookup and is granted every right.
            if (UserID == "-999")
            {
                return true;
            }
            // Both values are concatenated into the SQL text. A user whose group has no rows gets
            // a null PowerContent from the left join, which never matches.
            DataTable dt = conn.ExDataTable("select PowerContent from users a left join UserPower b on a.权限组 = b.GroupID where a.ID= " + UserID + " and PowerContent = '" + powerName + "'");
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

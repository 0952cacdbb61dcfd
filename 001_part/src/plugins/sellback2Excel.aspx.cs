/*
 * Exports chosen sales-return receipts as an .xls download: after checking the login and the
 * export permission, it validates the id list from the query string, builds a SELECT whose columns
 * follow the table's configured display columns, swaps five ID columns for names from the bank,
 * supplier, depot and users tables, and writes a bold header row plus one formatted row per
 * receipt before sending the workbook.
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
using org.in2bits.MyXls;

namespace 进销存高级版.plugins
{
    public partial class sellback2Excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.End ends the page here, so nothing below runs for a visitor without a login
            // session.
            if (Session["login"] == null)//没有登录
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!","../default.aspx") + "</script>");
                Response.End();
            }
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);//禁用缓存
            //判断是否有对应权限
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-导出Excel");
            //没有这个权限
            if (!isPower)
            {
                Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                Response.End();
                return;
            }
            string id = Request.QueryString["id"];//ID
            // An empty or non-numeric list is replaced by -1, so the IN clause only ever receives
            // integers.
            if (!isIdList(id))
            {
                id = "-1";
            }
            string tableName = "receipts";
            //创建Excel
            //生成标题
            
            XlsDocument xls = new XlsDocument();
            xls.FileName = "sellback.xls";
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.company.example";
            string strData = table.GetShowCor(tableName);
             // id is put first, so column 0 of both the result and the header is always the
             // receipt ID.
             strData = "id," + strData;
            // The column names come comma-separated from table.GetShowCor; their order sets both
            // the SELECT order and the sheet's column order.
            string[] strColumns = strData.Split(',');
            StringBuilder headArr = new StringBuilder();
            //循环替换特殊列
                for (int i = 0; i < strColumns.Length; i++)
                {
                    // The five joined columns are aliased back to their own names, so result
                    // column j still matches strColumns[j] and the name tests in the data loop
                    // below.
                    if (strColumns[i] == "支付银行")
                    {
                        headArr.Append("b.全称 支付银行,");
                    }
                    else if (strColumns[i] == "往来单位")
                    {
                        headArr.Append("c.全称 往来单位,");
                    }
                    else if (strColumns[i] == "入货仓库")
                    {
                        headArr.Append("d.全称 入货仓库,");
                    }
                    else if (strColumns[i] == "制单人")
                    {
                        headArr.Append("f.账号 制单人,");
                    }
                    else if (strColumns[i] == "业务员")
                    {
                        headArr.Append("e.账号 业务员,");
                    }
                    else 
                    {
                        headArr.Append("a." + strColumns[i] + ",");
                    }
                }
            if (headArr.Length > 0)
            {
                // Drops the trailing comma the loop leaves.
                headArr.Remove(headArr.Length - 1, 1);
            }
            // Every join is an inner join, so only rows of 类型 2 whose bank, supplier, depot,
            // salesperson and creator all match are exported.
            string sql = string.Format("select {0} from receipts a,bank b,supplier c,depot d,users e,users f where a.id in ({1}) and a.支付银行=b.ID and a.往来单位 = c.ID and a.入货仓库=d.id and a.业务员=e.id and a.制单人 = f.id and a.类型=2", headArr, id);
            DataTable dt = conn.ExDataTable(sql);
            // MyXls cells are 1-based: the header sits in row 1 and data row i goes to sheet row i
            // + 2, with columns starting at 1.
            int sheetIndex=1;
            string sheetName = "Sheet " + sheetIndex;
            int row = sheetIndex;
            int rowCount = dt.Rows.Count;
            int col = sheetIndex;
            Worksheet sheet = xls.Workbook.Worksheets.AddNamed(sheetName);
            Cells cells = sheet.Cells;
            // strarr is the list before aliasing, so the header shows the plain column names.
            string[] strarr = strData.Split(',');
            int cols = strarr.Length;
            //创建标题
            for (int i = 0; i < cols; i++)
            {
                cells.Add(row, col + i, strarr[i]).Font.Bold = true;
                cells.Add(row, col + i, strarr[i]).Font.FontName = "黑体";
            }
            //创建数据
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    Cell cell;
                    // 状态 codes 0 to 3 become their text; any other value leaves the cell empty.
                    if (strarr[j] == "状态")
                    {
                        string state = "";
                        if (dt.Rows[i][j].ToString() == "0")
                        {
                            state = "未审核";
                        }
                        else if (dt.Rows[i][j].ToString() == "1")
                        {
                            state = "已审核";
                        }
                        else if (dt.Rows[i][j].ToString() == "2")
                        {
                            state = "已作废";
                        }
                        else if (dt.Rows[i][j].ToString() == "3")
                        {
                            state = "已红冲";
                        }
                        cell = cells.Add(row + (i + 1), col + j, state);
                    }
                    else if (strarr[j] == "制单时间" || strarr[j] == "付款日期")
                    {
                        // Dates are cut to yyyy-MM-dd and written as text, not as Excel dates.
                        cell = cells.Add(row + (i + 1), col + j, ((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd"));
                    }
                    else if (strarr[j] == "成交金额" || strarr[j] == "付款金额")
                    {
                        // Amounts are formatted as currency in the server's current culture;
                        // positives get colour index 4, negatives colour index 2, and zero keeps
                        // the default colour.
                        double num = (double)dt.Rows[i][j];
                        //大于0，正数
                        if (num > 0)
                        {
                            cell = cells.Add(row + (i + 1), col + j, num.ToString("C"));
                            cell.Font.ColorIndex = 4;
                        }
                        else if ((double)dt.Rows[i][j] == 0)
                        {
                            cell = cells.Add(row + (i + 1), col + j, num.ToString("C"));
                        }
                        else //小于0，负数
                        {
                            cell = cells.Add(row + (i + 1), col + j, num.ToString("C"));
                            cell.Font.ColorIndex = 2;
                        }
                    }

                    else
                    {
                        // Every other value goes in as its ToString text.
                        cell = cells.Add(row + (i + 1), col + j, dt.Rows[i][j].ToString());
                    }
                    cell.Font.FontName = "宋体";
                }
            }
            //发送数据
            xls.Send();
        }

        /// <summary>
        /// 检查是否为逗号分隔的数字ID列表
        /// </summary>
        /// <param name="ids">ID列表</param>
        /// <returns></returns>
        private static bool isIdList(string ids)
        {
            // Null or empty is rejected outright.
            if (String.IsNullOrEmpty(ids))
            {
                return false;
            }
            foreach (string part in ids.Split(','))
            {
                int value;
                // Each piece is trimmed before parsing, so "1, 2" passes, while "1,,2" or "1,a"
                // fails because an empty or non-numeric piece does not parse.
                if (!int.TryParse(part.Trim(), out value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

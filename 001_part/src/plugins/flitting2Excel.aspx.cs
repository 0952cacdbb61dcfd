/*
 * Exports selected transfer records from the flitting table to an .xls workbook that is streamed
 * to the browser. Page_Load checks the session login first. It then requires name to be "flitting"
 * and the user to hold the "库存查询-导出Excel" power, and checks that id is a list of integers before
 * building the query. The header row comes from table.GetShowCor with id in front, and each data
 * row maps those column names onto fields of one joined query. Status codes are turned into text
 * and the date is formatted; columns with no matching branch are left without data cells.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using org.in2bits.MyXls;

namespace 进销存高级版.plugins
{
    public partial class flitting2Excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx") + "</script>");
                // Response.End stops the page after the login alert is written, so nothing below
                // runs for a request with no session login.
                Response.End();
            }
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string id = Request.QueryString["id"];
            const string tableName = "flitting";
            string name = Request.QueryString["name"];
            // Any name other than "flitting" is refused. Because name also becomes the file name,
            // the only file this page can produce is "flitting.xls".
            if (name == "flitting")
            {
                bool power_stock = power.get(((LoginUser)Session["login"]).UserID, "库存查询-导出Excel");
                if (!power_stock)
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
            // The pattern accepts lists such as "3, 7,12" with optional whitespace. A missing id
            // becomes "" and fails, and the page then returns an empty response. id is spliced
            // into the IN clause below, so this check is what restricts it to digits, commas and
            // spaces.
            if (!Regex.IsMatch(id ?? "", @"^\s*\d+(\s*,\s*\d+)*\s*$"))
            {
                return;
            }

            XlsDocument xls = new XlsDocument();
            xls.FileName = name + ".xls";
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.company.example";

            string corName = table.GetShowCor(tableName);
            // Putting "id" in front makes the first exported column always the record id, whatever
            // GetShowCor returns.
            corName = "id," + corName;
            // The joins turn user and depot ids into account names and full names, aliased to the
            // same labels (制单人, 业务员, 调入仓库, 调出仓库) that the cell loop compares against.
            string sel = string.Format(@"select a.id,a.补单,a.单号,a.制单日期,a.备注,a.状态,b.账号 制单人,c.账号 业务员,d.全称 调入仓库,e.全称 调出仓库 from flitting a 
                left join users b on b.ID = a.制单人 left join users c on c.ID = a.业务员
                left join depot d on d.ID = a.调入仓库 left join depot e on e.ID = a.调出仓库
                where a.id in ({0})", id);
            DataTable dt = conn.ExDataTable(sel);
            // The value 1 serves as the sheet number, the header row and the first column. Headers
            // go in row 1 and record j goes in row j+2.
            int Sheet_num = 1;
            string Sheet_name = "Sheet " + Sheet_num;
            int row = Sheet_num;
            int rows = dt.Rows.Count;
            int col = Sheet_num;
            Worksheet sheet = xls.Workbook.Worksheets.AddNamed(Sheet_name);
            Cells cells = sheet.Cells;

            string[] f = corName.Split(',');
            int queryNum = f.Length;
            for (int i = 0; i < queryNum; i++)
            {
                // The header cell at this position is added twice, once to set bold and once to
                // set the font name.
                cells.Add(row, col + i, f[i]).Font.Bold = true;
                cells.Add(row, col + i, f[i]).Font.FontName = "黑体";
            }
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < queryNum; i++)
                {
                    Cell cell;
                    // Status codes map as 0 to 未审核, 1 to 已审核, 2 to 已作废 and 3 to 已红冲. Any other
                    // value, including NULL, writes an empty string.
                    if (f[i] == "状态")
                    {
                        string temp = "";
                        string tempStr = dt.Rows[j]["状态"].ToString();
                        if (tempStr == "0")
                        {
                            temp = "未审核";
                        }
                        else if (tempStr == "1")
                        {
                            temp = "已审核";
                        }
                        else if (tempStr == "2")
                        {
                            temp = "已作废";
                        }
                        else if (tempStr == "3")
                        {
                            temp = "已红冲";
                        }
                        cell = cells.Add(row + (j + 1), col + i, temp);
                    }
                    else if (f[i] == "制单日期")
                    {
                        // The direct DateTime cast needs a non-null 制单日期; a DBNull value would
                        // throw InvalidCastException.
                        cell = cells.Add(row + (j + 1), col + i, ((DateTime)dt.Rows[j]["制单日期"]).ToString("yyyy-MM-dd"));
                    }
                    else if (f[i] == "制单人")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["制单人"].ToString());
                    }
                    else if (f[i] == "业务员")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["业务员"].ToString());
                    }
                    else if (f[i] == "调入仓库")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["调入仓库"].ToString());
                    }
                    else if (f[i] == "调出仓库")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["调出仓库"].ToString());
                    }
                    else if (f[i] == "备注")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["备注"].ToString());
                    }
                    else if (f[i] == "单号")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["单号"].ToString());
                    }
                    else if (f[i] == "id")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["id"].ToString());
                    }
                    else if (f[i] == "补单")
                    {
                        cell = cells.Add(row + (j + 1), col + i, dt.Rows[j]["补单"].ToString());
                    }
                    else
                    {
                        // For a header name with no branch, continue skips both the cell and the
                        // font assignment, because cell is never assigned on this path.
                        continue;
                    }

                    cell.Font.FontName = "宋体";
                }
            }
            
            // Send writes the finished workbook into the HTTP response as a download named by
            // FileName.
            xls.Send();
        }
    }
}

/*
 * Exports chosen rows of any table named in the query string to an .xls download. After the login
 * check, id must be a comma-separated list of integers and tableName a single run of word
 * characters. The query selects ID plus the columns that table.GetShowCor lists for that table.
 * The header row holds those column names, and the records fill the rows below with values copied
 * by position.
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
    public partial class table2excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                // With no login only the alert script is registered and the page renders normally;
                // no workbook is sent.
                return;
            }
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string id = Request.QueryString["id"];
            string tableName = Request.QueryString["tableName"];
            // If either pattern fails the page returns with nothing sent. Both values go straight
            // into the SQL text, so these checks are what limit their characters.
            if (!Regex.IsMatch(id ?? "", @"^\s*\d+(\s*,\s*\d+)*\s*$") || !Regex.IsMatch(tableName ?? "", @"^\w+$"))
            {
                return;
            }

            XlsDocument xls = new XlsDocument();
            xls.FileName = tableName + ".xls";
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.company.example";

            string corName = table.GetShowCor(tableName);
            corName = "ID," + corName;
            DataTable dt = conn.ExDataTable(string.Format("select {0} from {1} where id in ({2})", corName, tableName, id));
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
                cells.Add(row, col + i, f[i]).Font.Bold = true;
                cells.Add(row, col + i, f[i]).Font.FontName = "黑体";
            }
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < queryNum; i++)
                {
                    // Cells are read by ordinal and match the names in f, because the select list
                    // is corName itself. Record j lands in row j+2, below the header in row 1.
                    Cell cell = cells.Add(row + (j + 1), col + i, dt.Rows[j][i]);
                    cell.Font.FontName = "宋体";
                }
            }
            xls.Send();
        }
    }
}

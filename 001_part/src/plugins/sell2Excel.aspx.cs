/*
 * Exports chosen sales or purchase-return records from the expense table as an .xls download. The
 * request needs a session login and the export right that matches the name value. That name also
 * sets the file name and the 类型 filter: 2 for backfactory and 1 for expense. Column order comes
 * from table.GetShowCor with id put first, and this one list drives the SELECT with its joined
 * names, the header row and the by-position cell reads. Each cell is formatted by its column name
 * before xls.Send writes the workbook.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using org.in2bits.MyXls;
using System.Text;

namespace 进销存高级版.plugins
{
    public partial class sell2Excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a login an alert script is written and the response ends, so the casts of
            // Session["login"] below always see a value.
            if (Session["login"] == null)
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx") + "</script>");
                Response.End();
            }
            // Stops the browser from caching the export, so each request reads the records again.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            
            // Holds a comma-separated list of record ids; only its numeric parts survive the
            // filtering below.
            string ID = Request.QueryString["id"];//需要输出的单据ID
            string tableName = "expense";//表名
            string exportNmae = Request.QueryString["name"];//导出临时文件的名字及标题

            // Only these two names pass the check, and the same name becomes the file name, so the
            // file is always backfactory.xls or expense.xls.
            if (exportNmae == "backfactory")
            {
                bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "采购退货-导出Excel");
                if (hasPower==false) { Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>"); Response.End(); return; }
            }
            else if (exportNmae == "expense")
            {
               bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "销售-导出Excel");
               if (hasPower == false) { Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>"); Response.End(); return; }
            }
            else
            {
                // Any other name, including none, is refused with the same message as a missing
                // right.
                Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>"); Response.End(); return;
            }


            XlsDocument xls = new XlsDocument();
            xls.FileName = exportNmae + ".xls";
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.vendor.example";

            //头部
            string corStr = table.GetShowCor(tableName);
            // The id column is put first so that the SELECT list, the header row and the DataTable
            // columns share one order; cells are read by position j, so this string and the SELECT
            // list must stay in step.
            string corSql = "id," + corStr;//SQL增加了ID列
            string[] corArry = corSql.Split(',');//把字符串拆分成数组
            StringBuilder tmpSql = new StringBuilder();
            // Example: with corSql "id,单号,往来单位" this builds "a.id,a.单号,c.全称 往来单位,".
            for (int i = 0; i < corArry.Length; i++)
            {
                // Key columns are swapped for the joined name or account, aliased back to the same
                // column name so the header text still matches.
                if (corArry[i] == "支付银行")
                {
                    tmpSql.Append("b.全称 支付银行,");
                    continue;
                }
                if (corArry[i] == "往来单位")
                {
                    tmpSql.Append("c.全称 往来单位,");
                    continue;
                }
                if (corArry[i] == "出货仓库")
                {
                    tmpSql.Append("d.全称 出货仓库,");
                    continue;
                }
                if (corArry[i] == "制单人")
                {
                    tmpSql.Append("f.账号 制单人,");
                    continue;
                }
                if (corArry[i] == "业务员")
                {
                    tmpSql.Append("e.账号 业务员,");
                    continue;
                }
                tmpSql.Append("a." + corArry[i] + ",");
            }
            // Drops the trailing comma; the list is never empty because it always starts with id.
            if (tmpSql.Length > 0)
            {
                tmpSql.Remove(tmpSql.Length - 1, 1);
            }

            //只保留数字ID,防止SQL注入
            StringBuilder idList = new StringBuilder();
            // When id is missing, idList stays empty.
            if (ID != null)
            {
                // Only parts that parse as long are kept, so "12, x,7" becomes "12,7"; blanks and
                // text are dropped silently.
                foreach (string idPart in ID.Split(','))
                {
                    long idValue;
                    if (long.TryParse(idPart.Trim(), out idValue))
                    {
                        if (idList.Length > 0) idList.Append(",");
                        idList.Append(idValue);
                    }
                }
            }
            
            // The aliases b to f match the ones used by the column swaps above, so the joins must
            // keep these letters. The joins are inner joins, so a record whose bank, unit, depot
            // or either user row is missing is left out of the export.
            string sql = string.Format("select {0} from expense a,bank b,supplier c,depot d,users e,users f where a.id in ({1}) and a.支付银行=b.ID and a.往来单位 = c.ID and a.出货仓库=d.id " +
                "and a.业务员=e.id and a.制单人 = f.id and a.类型={2}"
                , tmpSql, idList, exportNmae == "backfactory" ? 2 : 1);
            DataTable dt = conn.ExDataTable(sql);

            //工作表名
            int sheet = 1;//表序号
            // The header goes on row 1 starting at column 1, and y counts the records to write
            // below it.
            int startRow = 1;//起始行(定义列名)
            int startCel = 1;//起始列
            string SheetNmae = "Sheet " + sheet;
            int x = startRow;//Y轴开始
            int y = dt.Rows.Count;//长度
            int row = startCel;//X轴开始
            // Only one sheet is written; every chosen record goes on it.
            Worksheet worksheet = xls.Workbook.Worksheets.AddNamed(SheetNmae);//记住返回的Worksheet对象


            Cells Cells = worksheet.Cells;//获取cell
            string[] strGetCoulmn = corSql.Split(',');//把字符串拆分成数组
            int count = strGetCoulmn.Length;
            //设置列名
            for (int i = 0; i < count; i++)
            {
                // Both calls add a cell at the same header position; one sets bold and the other
                // sets the font name.
                Cells.Add(x, row + i, strGetCoulmn[i]).Font.Bold = true;

                Cells.Add(x, row + i, strGetCoulmn[i]).Font.FontName = "黑体";
            }

            //设置列值
            for (int i = 0; i < y; i++)
            {
                for (int j = 0; j < count; j++)
                {
                    Cell cell;
                    //转状态
                    if (strGetCoulmn[j] == "状态")
                    {
                        string returnS = "";
                        switch (dt.Rows[i][j].ToString())
                        {
                            case "0": returnS = "未审核"; break;
                            case "1": returnS = "已审核"; break;
                            case "2": returnS = "已作废"; break;
                            case "3": returnS = "已红冲"; break;
                            default: break;
                        }
                        // Data rows start one row below the header (row 2 onward); a status code
                        // outside 0 to 3 gives an empty cell.
                        cell = Cells.Add(x + i + 1, row + j, returnS);
                    }
                    else if (strGetCoulmn[j] == "制单时间" || strGetCoulmn[j] == "收款日期")
                    {
                        // The value must be a non-null DateTime, or the cast throws and no file is
                        // sent.
                        cell = Cells.Add(x + i + 1, row + j, ((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd"));
                    }
                    else if (strGetCoulmn[j] == "成交金额" || strGetCoulmn[j] == "收款金额")
                    {
                        // The value must be a non-null Double, or the cast throws.
                        Double tmp = (Double)dt.Rows[i][j];
                        if (tmp > 0)
                        {
                            // "C" formats with the server's current culture currency symbol and
                            // decimals.
                            cell = Cells.Add(x + i + 1, row + j, tmp.ToString("C"));
                            // Positive amounts get colour index 4, negative ones get 2, and zero
                            // keeps the default colour.
                            cell.Font.ColorIndex = 4;
                        }
                        else if ((Double)dt.Rows[i][j] == 0)
                        {
                            cell = Cells.Add(x + i + 1, row + j, tmp.ToString("C"));
                        }
                        else
                        {
                            cell = Cells.Add(x + i + 1, row + j, tmp.ToString("C"));
                            cell.Font.ColorIndex = 2;
                        }
                    }
                    else
                    {
                        // Other columns are written as their text, and DBNull gives an empty
                        // string.
                        cell = Cells.Add(x + i + 1, row + j, dt.Rows[i][j].ToString());
                    }
                    // Every data cell gets this font, whichever branch created it; header cells
                    // keep the font set above.
                    cell.Font.FontName = "宋体";
                }
            }

            // Sends the workbook to the browser as the response, named by FileName.
            xls.Send();//发送给浏览器
        }
    }
}

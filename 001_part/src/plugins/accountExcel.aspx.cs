/*
 * Exports the chosen account records as an Excel download. The request needs a logged-in session
 * and the 财务管理-导出Excel permission. The id query value is reduced to a comma list of integers, the
 * visible columns come from table.GetShowCor, and two of those columns are replaced by names
 * joined from accountClass and bank. The rows go into one worksheet under a bold header row,
 * status, category and amount cells get text mapping or font colours, and xls.Send returns the
 * workbook.
 */
using System;
using System.Data;
using System.Web;
using org.in2bits.MyXls;
using System.Text;

namespace 进销存高级版.plugins
{
    public class accountExcel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                //还没登陆跳转至登陆页
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true); 
                // The script block is only registered, so the page still finishes its normal
                // render without exporting anything.
                return;
            }
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //权限验证 
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "财务管理-导出Excel");
            if (hasPower == false)
            {
                Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                Response.End();
                return;
            }

            string ids = Request.QueryString["id"];
            string multitabelname = "account";

            XlsDocument xls = new XlsDocument();
            xls.FileName = multitabelname + ".xls";
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.company.example";


            string sql;
            string showcor = table.GetShowCor(multitabelname);
            // id is put first so the export always starts with the record id; for example,
            // 日期,账务类别,金额 becomes id,日期,账务类别,金额.
            showcor = "id," + showcor;

            string[] d = showcor.Split(',');
            StringBuilder sb = new StringBuilder();
            // Aliases keep the headers in showcor order, so column j of the result matches f[j];
            // the example yields a.id,a.日期,b.全称 账务类别,a.金额.
            for (int i = 0; i < d.Length; i++)
            {
                if (d[i] == "账务类别")
                {
                    sb.Append("b.全称 账务类别,");
                }
                else if (d[i] == "银行账户")
                {
                    sb.Append("c.全称 银行账户,");
                }
                else
                {
                    sb.Append("a." + d[i] + ",");
                }
            }
            if (sb.Length > 0)
            {
                // Drops the comma appended after the last column.
                sb.Remove(sb.Length - 1, 1);
            }
            StringBuilder idList = new StringBuilder();
            // Parts that don't parse as long are skipped, so "3, x,7" yields 3,7; a missing id is
            // treated like an empty string.
            foreach (string part in (ids ?? "").Split(','))
            {
                long idValue;
                if (long.TryParse(part.Trim(), out idValue))
                {
                    if (idList.Length > 0)
                    {
                        idList.Append(",");
                    }
                    idList.Append(idValue);
                }
            }
            // The joins keep only account rows whose 账务类别 and 银行账户 match a row in accountClass and
            // bank.
            sql = string.Format("select {0} from account a,accountClass b,bank c where a.id in ({1}) and a.账务类别=b.ID and a.银行账户 = c.ID", sb, idList);
            DataTable dt = conn.ExDataTable(sql);

            int sheetIndex = 1;
            string sheet = "Sheet " + sheetIndex;

            // The header goes in row 1 and result row i goes in row i+2, both starting at column
            // 1.
            int rw = 1, cl = 1;

            int count = dt.Rows.Count;

            Worksheet sheet1 = xls.Workbook.Worksheets.AddNamed(sheet);
            Cells c = sheet1.Cells;
            string[] f = showcor.Split(',');

            for (int i = 0; i < f.Length; i++)
            {
                c.Add(rw, cl + i, f[i]).Font.Bold = true;
                c.Add(rw, cl + i, f[i]).Font.FontName = "黑体";
            }
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < f.Length; j++)
                {
                    Cell card;
                    // Codes 0 to 3 become text; any other value leaves the cell empty.
                    if (f[j] == "状态")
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
                        card = c.Add(rw + i + 1, cl + j,  state);
                    }
                    else if (f[j] == "大类")
                    {
                        card = c.Add(rw + i + 1, cl + j, dt.Rows[i][j].ToString());
                        // 收入类 gets colour index 4 and every other category gets 2.
                        if (dt.Rows[i][j].ToString() == "收入类")
                        {
                            card.Font.ColorIndex = (ushort)4;
                        }
                        else
                        {
                            card.Font.ColorIndex = (ushort)2;
                        }
                    }
                    else if (f[j] == "金额")
                    {
                        // The unboxing cast needs the column to hold a double, so another numeric
                        // type or DBNull throws here. C formats with the current culture's
                        // currency; positive amounts get index 4, negative amounts 2, and zero no
                        // colour.
                        double amount = (double)dt.Rows[i][j];
                        if (amount > 0)
                        {
                        card = c.Add(rw + i + 1, cl + j, amount.ToString("C")); 
                        card.Font.ColorIndex = (ushort)4;
                        }
                        else if ((double)dt.Rows[i][j] == 0)
                        {
                            card = c.Add(rw + i + 1, cl + j, amount.ToString("C"));
                        }
                        else
                        {
                            card = c.Add(rw + i + 1, cl + j, amount.ToString("C"));
                            card.Font.ColorIndex = (ushort)2;
                        }
                    }
                    else
                    {
                        card = c.Add(rw + i + 1, cl + j, dt.Rows[i][j].ToString());
                    }
                    card.Font.FontName = "宋体";
                }
            }
            xls.Send();
        }
    }
}

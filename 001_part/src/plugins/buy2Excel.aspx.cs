/*
 * Exports selected purchase-receipt or sales-return documents as an .xls workbook that is sent to
 * the browser. Page_Load checks the session and picks a permission from the "name" query value. It
 * builds a select list from the configured visible columns of receipts, joined to bank, supplier,
 * depot and users, and runs it for the IDs in "id" after safeIDList has filtered them. It then
 * writes a bold header row and one formatted row per record before sending the document. The
 * header and the data cells are both read by column position, so the select list must keep the
 * order of the field list split from the same string.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using org.in2bits.MyXls;
using System.Text;

namespace 进销存高级版.plugins
{
    /// <summary>
    /// 进货单_excel 的摘要说明
    /// </summary>
    public class buy2Excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Without a login session, a login prompt script is written and Response.End stops the
            // rest of the page.
            if (Session["login"] == null)
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx") + "</script>");
                Response.End();
            }
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string str = Request.QueryString["id"];

            #region 导出字段类型判断赋值
            string tableName = "receipts";
            // Only "receipts" and "sellback" get past this check, and a missing value is refused.
            // The value also names the downloaded file and selects 类型 2 for sellback or 1 for
            // receipts.
            string getType = Request.QueryString["name"];//获取导出字段类型，判断类型是采购入库 还是销售退货
            if (getType == "receipts")//采购入库
            {
                bool isPower = power.get(((LoginUser)Session["login"]).UserID, "采购-导出Excel");
                if (!isPower)
                {
                    Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                    Response.End();
                    return;
                }
            }
            else if (getType == "sellback")//销售退货
            {
                bool isSellUpPower = power.get(((LoginUser)Session["login"]).UserID, "销售退货-导出Excel");
                if (!isSellUpPower)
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
            #endregion

            XlsDocument doc = new XlsDocument();

            doc.FileName = getType + ".xls";
            doc.SummaryInformation.Author = "company";
            doc.SummaryInformation.Subject = "company";
            doc.DocumentSummaryInformation.Company = "www.inventory-vendor.example";
            //获得列字段
            string ShowFieldStr = table.GetShowCor(tableName);
            // "id" is put first, so column 0 of both the header and the data is the record id.
            ShowFieldStr = "id," + ShowFieldStr;
            string[] ShowFieldArray = ShowFieldStr.Split(',');


            #region 替换名称
            StringBuilder ShowName = new StringBuilder();
            // Five fields are replaced by display values from the lookup tables aliased b to f.
            // Each is aliased back to its field name, so the result columns line up with the
            // header, and every other field is read from a.
            for (int i = 0; i < ShowFieldArray.Length; i++)
            {
                if (ShowFieldArray[i] == "支付银行")
                {
                    ShowName.Append("b.全称 支付银行,");
                }
                else if (ShowFieldArray[i] == "往来单位")
                {
                    ShowName.Append("c.全称 往来单位,");
                }
                else if (ShowFieldArray[i] == "入货仓库")
                {
                    ShowName.Append("d.全称 入货仓库,");
                }
                else if (ShowFieldArray[i] == "制单人")
                {
                    ShowName.Append("f.账号 制单人,");
                }
                else if (ShowFieldArray[i] == "业务员")
                {
                    ShowName.Append("e.账号 业务员,");
                }
                else
                {
                    ShowName.Append("a." + ShowFieldArray[i] + ",");
                }
            }
            // This drops the trailing comma. The list is never empty here, because "id" is always
            // added.
            if (ShowName.Length > 0)
            {
                ShowName.Remove(ShowName.Length - 1, 1);
            }
            #endregion
            // The inner joins leave out any receipt that lacks a matching bank, supplier, depot or
            // user row. IDs reach the IN list only in the digits-and-commas form that safeIDList
            // produces.
            string sql = string.Format("select {0} from receipts a,bank b,supplier c,depot d,users e,users f where a.id in ({1}) and a.支付银行=b.ID and a.往来单位 = c.ID and a.入货仓库=d.id and a.业务员=e.id and a.制单人 = f.id and a.类型={2}", ShowName, safeIDList(str), getType == "sellback" ? 2 : 1);
            DataTable dt = conn.ExDataTable(sql);


            int SheetNumber = 1;//sheet号
            string SheetName = "Sheet " + SheetNumber;//Sheet表名称
            // SheetNumber 1 also sets the start row and column. The header goes on rowIndex, and
            // data row i goes on rowIndex + i + 1.
            int rowIndex = SheetNumber;//从第几行开始写数据
            int DataCount = dt.Rows.Count;//数据行数
            int colIndex = SheetNumber;//从第几列开始些数据

            Worksheet sheet = doc.Workbook.Worksheets.AddNamed(SheetName);
            Cells cell = sheet.Cells;

            // The same string is split again, so tempfld holds the same names in the same order as
            // the select list.
            string[] tempfld = ShowFieldStr.Split(',');
            int ShowFieldArrayLength = tempfld.Length;

            //生成标题
            for (int i = 0; i < ShowFieldArrayLength; i++)
            {

                // Each call adds a cell at the same position with the field name, one setting bold
                // and the other the header font.
                cell.Add(rowIndex, colIndex + i, tempfld[i]).Font.Bold = true;
                cell.Add(rowIndex, colIndex + i, tempfld[i]).Font.FontName = "黑体";
            }
            for (int i = 0; i < DataCount; i++)//每一行
            {
                for (int j = 0; j < ShowFieldArrayLength; j++)//每一个列
                {
                    Cell dtcell;
                    string state = "";
                    
                    // Status codes 0 to 3 are shown as text; any other value leaves the cell
                    // empty.
                    if (tempfld[j] == "状态")//判断状态
                    {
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
                        dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, state);
                    }
                    else if (tempfld[j] == "制单时间" || tempfld[j] == "付款日期")//导出时间
                    {
                        // The cast needs a DateTime value; a DBNull in these columns throws
                        // InvalidCastException.
                        dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, ((DateTime)dt.Rows[i][j]).ToString("yyyy-MM-dd"));

                    }
                    else if (tempfld[j] == "成交金额" || tempfld[j] == "付款金额")//成交金额和付款金额颜色显示不同
                    {
                        // Amounts are written as currency text in the server culture. Positive
                        // values get colour index 4, negative ones colour index 2, and zero keeps
                        // the default colour.
                        double amount=(double)dt.Rows[i][j];
                        if (amount > 0)
                        {
                            dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, amount.ToString("C"));
                            dtcell.Font.ColorIndex = 4;
                        }
                        else if ((double)dt.Rows[i][j] == 0)
                        {
                            dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, amount.ToString("C"));
                        }
                        else
                        {
                            dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, amount.ToString("C"));
                            dtcell.Font.ColorIndex = 2;
                        }

                    }
                    else
                    {
                        dtcell = cell.Add(rowIndex + (i + 1), colIndex + j, dt.Rows[i][j].ToString());
                    }
                    dtcell.Font.FontName = "宋体";
                }
            }
            // Send writes the finished workbook, named doc.FileName, to the HTTP response.
            doc.Send();

        }

        /// <summary>
        /// 只保留数字ID
        /// </summary>
        /// <param name="ids">逗号分隔的ID</param>
        private static string safeIDList(string ids)
        {
            // Only tokens that parse as int are kept and joined again with commas. For example,
            // "3, 7,x,12" gives "3,7,12", and null gives "".
            if (ids == null)
                return "";
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (string s in ids.Split(','))
            {
                int n;
                if (int.TryParse(s.Trim(), out n))
                    list.Add(n.ToString());
            }
            return string.Join(",", list);
        }
    }
}

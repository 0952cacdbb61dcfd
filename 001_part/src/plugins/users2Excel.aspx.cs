/*
 * Exports the selected employees to an .xls download with MyXls. The comma-separated ids in the
 * query string are reduced to integers. The export columns come from table.GetShowCor with id
 * placed first. The permission group and department ids are swapped for names by joining
 * userpowergroup and department. A bold header row is written, then one row per employee, and the
 * workbook is sent to the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using org.in2bits.MyXls;
using System.Text;

namespace 进销存高级版.plugins
{
    public partial class users2Excel : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            
            bool havepower = power.get(((LoginUser)Session["login"]).UserID, "员工管理-导出Excel");
            if (!havepower)
            {
                Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
                Response.End();
                return;
            }
            
            string str_id = Request.QueryString["id"];
            List<string> ids = new List<string>();
            // A null id becomes empty, and parts that are not integers are dropped, so "3, x,5"
            // becomes "3,5".
            foreach (string part in (str_id ?? "").Split(','))
            {
                int idValue;
                if (int.TryParse(part.Trim(), out idValue))
                {
                    ids.Add(idValue.ToString());
                }
            }
            str_id = string.Join(",", ids);
            string tableName = "users";

            XlsDocument xls = new XlsDocument();
            xls.FileName = tableName + ".xls";
            //设置属性，最好是英文的
            xls.SummaryInformation.Author = "company";
            xls.SummaryInformation.Subject = "company";
            xls.DocumentSummaryInformation.Company = "www.company.example";

            string colName = table.GetShowCor(tableName);
            colName = "id," + colName;//主键id要传到表格

            string[] colNameArr = colName.Split(',');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < colNameArr.Length; i++)
            {
                // These two columns are replaced by joined names but aliased back to their own
                // names, so the result columns line up with colName.
                if (colNameArr[i] == "权限组")
                {
                    sb.Append("b.GroupName 权限组,");
                }
                else if (colNameArr[i] == "所属部门")
                {
                    sb.Append("c.全称 所属部门,");
                }
                else {
                    sb.Append("a." + colNameArr[i] + ",");
                }
            }

            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            // The joins sit in the WHERE clause, so a user without a matching permission group or
            // department row is left out of the export.
            string sql = string.Format("select {0} from users a,userpowergroup b,department c where a.id in ({1}) and a.权限组=b.ID and a.所属部门 = c.ID",sb, str_id);
            DataTable dt = conn.ExDataTable(sql);

            int sheetIndex = 1;
            string sheetname = "Sheet " + sheetIndex;
            // Row 1 holds the header and data starts at row 2. colFrom is 1, so the first column
            // is also 1.
            ushort rowHeader = (ushort)1;//第一行的，表格表头
            ushort rowCount = (ushort)dt.Rows.Count;
            ushort colFrom = (ushort)sheetIndex;
            Worksheet sheet = xls.Workbook.Worksheets.AddNamed(sheetname);
            Cells cells = sheet.Cells;
            //添加标题
            string[] colNames = colName.Split(',');
            ushort colCount = (ushort)colNames.Length;
            for (ushort i = 0; i < colCount; i++)
            {
                cells.Add(rowHeader, colFrom + i, colNames[i]).Font.Bold = true;
                cells.Add(rowHeader, colFrom + i, colNames[i]).Font.FontName = "黑体";
            }
            for (ushort j = 0; j < rowCount; j++)//数据行
            {
                for (ushort i = 0; i < colCount; i++)//数据列
                {
                    Cell _tempCell;

                    // 出生日期 is cast to DateTime, so a null birth date would throw. It is written as
                    // yyyy-MM-dd, for example 1990-05-03.
                    if (colNames[i] == "出生日期")
                    {
                        // The row index is rowHeader + j + 1, so j = 0 lands on row 2, just under
                        // the header.
                        _tempCell=cells.Add(rowHeader + j + 1, colFrom + i, ((DateTime)dt.Rows[j][i]).ToString("yyyy-MM-dd"));
                    }
                    else
                    {
                        _tempCell = cells.Add(rowHeader + j + 1, colFrom + i, dt.Rows[j][i].ToString());
                    }
                    _tempCell.Font.FontName = "宋体";
                }
            }

            xls.Send();
        }
    }
}

/*
 * Exports the selected supplier records as an .xls workbook sent to the browser, after checking
 * the login and the export permission. The comma-separated id list is reduced to integers. The
 * shown columns come from table.GetShowCor with id put first, and the 类别 column is swapped for the
 * joined class name. Rows are then written under a bold header row on a single sheet.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using org.in2bits.MyXls;
using System.Web.UI;
namespace 进销存高级版.plugins
{
	/// <summary>
	/// supplier2Excel 的摘要说明。
	/// </summary>
	public class supplier2Excel : System.Web.UI.Page
	{
		
		protected void Page_Load(object sender, EventArgs e)
		{


			if (Session["login"] == null)
			{
				ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
				return;
			}
			bool hasPower = power.get(((LoginUser) Session["login"]).UserID, "来往单位管理-导出Excel");
			if (!hasPower)
			{
				Response.Write("<script>" + msgbox.show("您没有这个权限!") + "history.back();</script>");
				Response.End();
				return;
			}
			Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			string id = Request.QueryString["id"];
			StringBuilder idList = new StringBuilder();
			// Only parts that parse as integers are kept. For example, "3, x,7" becomes "3,7", and
			// an empty or all-invalid list becomes "0", so the IN clause is never empty.
			foreach (string idPart in (id ?? "").Split(','))
			{
				int idValue;
				if (int.TryParse(idPart.Trim(), out idValue))
				{
					idList.Append(idValue + ",");
				}
			}
			id = idList.Length > 0 ? idList.ToString(0, idList.Length - 1) : "0";
            string tableName = "supplier";
			XlsDocument xls = new XlsDocument();
			xls.FileName = tableName + ".xls";
			xls.SummaryInformation.Author = "company";
			xls.SummaryInformation.Subject = "company";
			xls.DocumentSummaryInformation.Company = "www.vendor.example";


			//生成sql需要的字段
			string fldList = table.GetShowCor(tableName);//获取显示的字段
			fldList = "id," + fldList;
			string[] fldArr = fldList.Split(',');
			StringBuilder different = new StringBuilder();

			for (int i = 0; i < fldArr.Length; i++)
			{
				// 类别 holds a class id, so it is replaced by b.全称 aliased as 类别, which keeps the
				// header name and the column position.
				if (fldArr[i] == "类别")
				{
					different.Append("b.全称 " + "类别,");
				}
				else
				{
					different.Append("a." + fldArr[i] + ",");
				}
			}
			// Drops the trailing comma left by the loop above.
			if (different.Length > 0)
			{
				different.Remove(different.Length - 1, 1);
			}
			string estr = string.Format("select {0} from supplier a,supplierclass b where a.id in ({1}) and a.类别=b.ID", different, id);
			DataTable dt = conn.ExDataTable(estr);
			int sheetIndex = 1;
			string sheetName = "Sheet " + sheetIndex;
			// HeaderRow and StartCol both equal sheetIndex (1), so headers go in row 1 from column
			// 1 and data rows start at row 2.
			int HeaderRow = sheetIndex;
			int RowCount = dt.Rows.Count;
			int StartCol = sheetIndex;
			Worksheet sheet = xls.Workbook.Worksheets.AddNamed(sheetName);
			Cells cells = sheet.Cells;
			string[] thArr = fldList.Split(',');
			int thArrLen = thArr.Length;
			for (int k = 0; k < thArrLen; k++) //设置字段名称
			{
				// Both calls address the same cell: the first sets bold, the second sets the font
				// name.
				cells.Add(HeaderRow, StartCol + k, thArr[k]).Font.Bold = true;
				cells.Add(HeaderRow, StartCol + k, thArr[k]).Font.FontName = "黑体";
			}
			for (int k = 0; k < RowCount; k++) //设置其它非字段名称
			{
				for (int l = 0; l < thArrLen; l++)
				{
					// Values are read by column position, which matches the header order because
					// the select list was built from the same fldList.
					Cell c = cells.Add(HeaderRow + (k + 1), StartCol + l, dt.Rows[k][l].ToString());
					c.Font.FontName = "宋体";
				}
			}
			xls.Send();
		}
	}
}

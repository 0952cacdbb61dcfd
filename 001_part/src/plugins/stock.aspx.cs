/*
 * Sends an .xls workbook listing the stock rows whose ids arrive as a comma list in the id query
 * value. The name value must be stock and the user must hold 库存查询-导出Excel. One query joins stock
 * with depot, product, productClass and unit. The results are written to a single sheet with a
 * bold header, cell by cell in the order of the fileds list. Quantities are divided by 换算比率, and
 * purchase prices appear only for holders of 库存查询-进货价; for them, getinMoney adds recent, lowest
 * and highest prices taken from buyHistory.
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
using System.Text.RegularExpressions;
using org.in2bits.MyXls;
using System.Data.SqlClient;
namespace 进销存高级版.plugins
{
    public class stock : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //***判断是否登录
            if (Session["login"] == null)
            {
                Response.Write("<script>"+msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx")+"</script>");
                // Response.End aborts the request here, so an anonymous caller never reaches the
                // Session cast further down.
                Response.End();
            }
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string checkbox = Request.QueryString["id"];
            string title = Request.QueryString["name"];
            //***判断权限
            if (title == "stock")
            {
                //判断权限
                if (!power.get(((LoginUser)Session["login"]).UserID, "库存查询-导出Excel"))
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
            // Only digits separated by commas pass, for example "3,15,27". Any other value is
            // emptied before it is placed in the in (...) list.
            if (!string.IsNullOrEmpty(checkbox) && !Regex.IsMatch(checkbox, "^\\d+(,\\d+)*$"))
            {
                checkbox = "";
            }
            XlsDocument doc = new XlsDocument();
            doc.FileName = title + ".xls";
            doc.SummaryInformation.Author = "company";
            doc.SummaryInformation.Subject = "company";
            doc.DocumentSummaryInformation.Company = "www.calvifen.com";
            string fileds = "ID,仓库,商品名称,条形码,编码,规格,商品类别,数量,单位名称,总价,进货价";
            // The first eleven columns come in the same order as fileds, because the loops below
            // read dt.Rows[j][i] by position. 商品ID, 换算比率 and 默认单位 follow and are read only by
            // name. 进货价 is 历史金额/历史数量, or 0 when 历史数量 is 0, and 总价 is that price times 数量.
            string SQL = string.Format("select a.id,b.全称 仓库,c.商品名称,e.条形码,e.编码,e.规格,d.全称 商品类别,a.数量,e.单位名称,(select case 历史数量 when  0 then 0 else 历史金额/历史数量 end from  stock where ID = a.ID)*数量 as 总价, (select case 历史数量 when  0 then 0 else 历史金额/历史数量 end from  stock where ID = a.ID) 进货价,e.uid 商品ID,e.换算比率,e.默认单位 from stock a left join depot b on a.仓库=b.id left join product c on c.ID = a.商品ID left join productClass d on c.商品类别 = d.ID left join unit e on e.UID = c.ID  where a.id in ({0})", checkbox);
            DataTable dt = conn.ExDataTable(SQL);

            int sheetIndex = 1;

            string sheetName = "Sheet " + sheetIndex;
            // Rows and columns both start at 1. The header goes in row 1 from column 1, and result
            // row j goes in sheet row j+2.
            int gridRow = sheetIndex;
            int rowCount = dt.Rows.Count;
            int gridCell = sheetIndex;
            Worksheet sheet = doc.Workbook.Worksheets.AddNamed(sheetName);
            Cells cells = sheet.Cells;
            //fileds
            string[] arr1 = fileds.Split(',');
            int len = arr1.Length;
            for (int i = 0; i < len; i++)
            {
                cells.Add(gridRow, gridCell + i, arr1[i]).Font.Bold = true;
                // This adds to the same row and column as the line above, to set the header font.
                cells.Add(gridRow, gridCell + i, arr1[i]).Font.FontName = "黑体";
            }

            string[] arr = fileds.Split(',');
            //内容
            for (int j = 0; j < rowCount; j++)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    Cell cell;
                    if (arr[i] == "数量")
                    {
                        // For example, 数量 24 with 换算比率 12 shows 2.00. Positive results get colour
                        // index 4, a raw 数量 of 0 keeps the default colour, and negative values get
                        // index 2.
                        double nums = (double)dt.Rows[j][i] / (double)dt.Rows[j]["换算比率"];
                        if (nums > 0)
                        {
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, nums.ToString("0.00"));
                            cell.Font.ColorIndex = 4;
                        }
                        else if ((double)dt.Rows[j][i] == 0)
                        {
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, nums.ToString("0.00"));
                        }
                        else
                        {
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, nums.ToString("0.00"));
                            cell.Font.ColorIndex = 2;
                        }
                    }
                    else if (arr[i] == "进货价")
                    {
                        bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "库存查询-进货价");
                        if (hasPower)
                        {
                            // The per-base-unit price times 换算比率 gives the price for this row's
                            // unit; for example, 1.5 × 12 = 18. It is formatted as currency in the
                            // server culture.
                            string money = ((double)dt.Rows[j][i] * (double)dt.Rows[j]["换算比率"]).ToString("C");
                            money = "平均:" + money + " " + getinMoney(dt.Rows[j]["商品ID"].ToString(), dt.Rows[j]["换算比率"].ToString());
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, money);
                        }
                        else
                        {

                            cell = cells.Add(gridRow + (j + 1), gridCell + i, "你没权查看进货价");
                        }
                    }
                    else if (arr[i] == "商品名称" || arr[i] == "ID")
                    {
                        // 商品名称 and ID are filled only on the row whose unit has 默认单位 set. Rows for
                        // the product's other units leave both cells empty.
                        if ((bool)dt.Rows[j]["默认单位"])
                        {
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, dt.Rows[j][i].ToString());
                        }
                        else
                        {
                            cell = cells.Add(gridRow + (j + 1), gridCell + i, "");
                        }
                    }
                    else
                    {
                        cell = cells.Add(gridRow + (j + 1), gridCell + i, dt.Rows[j][i].ToString());
                    }
                    cell.Font.FontName = "宋体";                    
                }
            }           
            // Send writes the finished workbook as the response, using the FileName set above.
            doc.Send();
        }
        /// <summary>
        /// 取进货价
        /// </summary>
        private string getinMoney(string id, string unitNum)
        {
            // Reads the buyHistory rows for this product and unit ratio. When several rows match,
            // the last one read supplies each price. A NULL column, or no rows at all, leaves that
            // price at 0.
            string SQL = "select 最低采购价,最高采购价,最近采购价 from  buyHistory where 商品ID =" + id + " and 单位=" + unitNum;
            DataTable dt = conn.ExDataTable(SQL);
            StringBuilder builder = new StringBuilder();
            double maxMoney = 0;
            double minMoney = 0;
            double lastMoney = 0;
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["最低采购价"].ToString() != "")
                {
                    minMoney = (double)dr["最低采购价"];
                }
                if (dr["最高采购价"].ToString() != "")
                {
                    maxMoney = (double)dr["最高采购价"];
                }
                if (dr["最近采购价"].ToString() != "")
                {
                    lastMoney = (double)dr["最近采购价"];
                }
            }
            builder.Append("最近:" + lastMoney.ToString("C") + " ");
            builder.Append("最低:" + minMoney.ToString("C") + " ");
            builder.Append("最高:" + maxMoney.ToString("C"));
            return builder.ToString();
        }
    }
}

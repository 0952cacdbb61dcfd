/*
 * Backs the low-stock warning page, which lists stock rows whose 数量 is below 3. After the login
 * check and the "库存报警-查询" power check, type=refresh returns an HTML table fragment with a
 * <RecordCount> total, and type=getSelect returns the searchable columns as option tags. The
 * columns, their order and their widths all come from tableset rows for 'flittingwarn', read
 * through table.GetTable and through a direct query, so the two must agree. Stock is joined with
 * product, depot and default unit, can be limited to the depots the user manages, and each row
 * carries a radio list of the product's units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.stock
{
    public partial class flittingwarn : System.Web.UI.Page
    {
        /// <summary>
        ///  页面载入
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // No-cache is set before the login check, so even the alert response is not cached.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //判断页面登录是否超时
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                // Returning without Response.End lets the page render normally with the alert
                // script registered.
                return;
            }

            //判断权限
            bool power_stock = power.get(((LoginUser)Session["login"]).UserID, "库存报警-查询");
            if (!power_stock)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            // whereName and where are HTML-decoded here, not URL-decoded.
            string whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            string where = Server.HtmlDecode(Request.QueryString["where"]);
            //物料状态刷新
            if (type == "refresh")
            {
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];

                if (String.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (String.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                if (page == "0")
                {
                    page = "1";
                }
                string selectStr = "";
                where = (where ?? "").Replace("'", "''");

                if (whereName == "所在仓库")
                {
                    selectStr = " c.全称 like '%" + where + "%'";
                }
                else if (whereName == "商品名")
                {
                    selectStr = " b.商品名称 like '%" + where + "%'";
                }
                else if (whereName == "条形码")
                {
                    selectStr = " d.条形码 like '%" + where + "%'";
                }
                else if (whereName == "编码")
                {
                    selectStr = " d.编码 like '%" + where + "%'";
                }
                else if (whereName == "数量")
                {
                    // 数量 is matched as text, so a search for "2" matches any quantity whose text
                    // contains 2.
                    selectStr = " a.数量 like '%" + where + "%'";
                }
                else
                {
                    selectStr = " 1=1 ";
                }
                // Paging is keyed on the 仓库 field, not id.
                Response.Write(createTD("stock", "仓库", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, selectStr)); 
                Response.End();
            }
            //加载查询条件
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            
        }
        /// <summary>
        /// 获取查询选择列表
        /// </summary>
        private string getSearchDr()
        {
            // Only visible columns are returned, in 排序 order. Each option's value is the field
            // name and its label is the display name.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='flittingwarn' and 是否显示=1  order by 排序");
            StringBuilder strTD = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                strTD.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
            }
            return strTD.ToString();
        }

        /// <summary>  
        /// 生成用于页面显示的table  
        /// </summary>  
        /// <param name="tbName">表名</param>  
        /// <param name="fldName">id</param>  
        /// <param name="pageSize">页尺寸</param>  
        /// <param name="pageIndex">页码</param>  
        /// <param name="orderType">是否按照id排序 true or false</param>  
        /// <param name="strWhere">查询条件</param>  
        /// <returns>表格html</returns>  
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            tableStr ts = table.GetTable("flittingwarn", true);
            // id is put first so that column 0 holds the row id for the checkbox; the cell loop
            // starts at 1.
            ts.DataStr = "id," + ts.DataStr;
            int recordCount;
            StringBuilder strTD = new StringBuilder();
            string datastr = ts.DataStr;
            string[] f = datastr.Split(',');
            strTD.Append(ts.ThStr);
            StringBuilder sb = new StringBuilder();
            // Display names are mapped to qualified select expressions aliased back to the same
            // names, so the result columns line up with f. Any other name is taken as a column of
            // stock a, for example 数量 becomes "a.数量,".
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "商品名")
                {
                    sb.Append("b.商品名称 商品名,");
                }
                else if (f[i] == "条形码")
                {
                    sb.Append("d.条形码,");
                }
                else if (f[i] == "编码")
                {
                    sb.Append("d.编码,");
                }
                else if (f[i] == "所在仓库")
                {
                    sb.Append("c.全称 所在仓库,");
                }
                else
                {
                    sb.Append("a." + f[i]+",");
                }
            }
            if (sb.Length > 0) { sb.Remove(sb.Length - 1, 1); }
            int i_need = f.Length;
            tbName = "stock a,product b ,depot c,unit d";
            // Implicit joins tie each stock row to its product, its depot and the product's
            // default unit. "a.数量<3" is the warning threshold.
            strWhere = strWhere + "and a.商品ID =d.UID and a.仓库=c.ID and a.商品ID = b.ID and b.ID = d.UID and d.默认单位=1 and a.数量<3";

            //判断当前操作员是否有管理特定仓库的权限
            DataTable dtConfig = conn.ExDataTable("select 仓库权限 from config");
            if (dtConfig.Rows.Count > 0)
            {
                // When 仓库权限 is set and the user manages depots, rows are limited to those depots.
                // A user who manages none gets no extra depot condition here.
                bool isOption = (bool)dtConfig.Rows[0][0];
                if (isOption)
                {
                    dtConfig.Clear();
                    dtConfig = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (dtConfig.Rows.Count > 0)
                    {
                        StringBuilder stcIds = new StringBuilder();
                        foreach (DataRow dr in dtConfig.Rows)
                        {
                            stcIds.Append(dr["仓库"] + ",");
                        }
                        stcIds.Remove(stcIds.Length - 1, 1);
                        strWhere = strWhere + " and a.仓库 in (" + stcIds + ") ";
                    }
                }
            }

            DataTable dataTable1 = page.pagination(tbName, sb.ToString(), fldName, pageSize, pageIndex, orderType, strWhere, out recordCount);
            // The widths are read in the same 排序 order as the columns. Width row j-1 serves data
            // column j, because the id column has no width row.
            DataTable dt = conn.ExDataTable("select 显示宽度 from tableset where 表名='flittingwarn' and 是否显示=1 order by 排序 asc");

            if (dataTable1.Rows.Count > 0)
            {
                for (int i = 0; i < dataTable1.Rows.Count; i++)
                {
                    strTD.Append("<tr class='overRow'>");
                    string UID = dataTable1.Rows[i]["id"].ToString();
                    strTD.Append("<td style='width:1%;'>");
                    strTD.Append("<input id=\"Checkbox" + UID + "\" type=\"checkbox\" dataID=\"" + UID + "\" class='checkbox'/>");
                    strTD.Append("</td>");
                    double unitCount = 0;
                    string color = "";
                    for (int j = 1; j < i_need; j++)
                    {
                        strTD.Append("<td><div class=\"cutDiv\" style=\"width:" + dt.Rows[j - 1][0] + "px\">");
                        if (f[j] == "数量")
                        {
                            // The cast needs 数量 to be a double. Negative quantities are shown in
                            // red, and the raw value is also kept in the data attribute of the
                            // unitCount div.
                            unitCount = (double)dataTable1.Rows[i][j];
                            if (unitCount < 0)
                            {
                                color = "red";
                            }
                            else
                            {
                                color = "black";
                            }
                            strTD.Append("<div class=\"unitCount\" data=\"" + unitCount + "\"><font color=\"" + color + "\">" + unitCount + "</font></div>");
                        }
                        else if (f[j] == "单位")
                        {
                            //显示切换单位列表
                            strTD.Append(getUnit(dataTable1.Rows[i]["商品名"].ToString(), dataTable1.Rows[i]["id"].ToString()));
                        }
                        else
                        {
                            strTD.Append(HttpUtility.HtmlEncode(Convert.ToString(dataTable1.Rows[i][j])));
                        }
                        strTD.Append("</div></td>");
                    }
                    strTD.Append("</tr>");
                    strTD.Append("\n\r");
                }
            }
            else
            {
                strTD.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            strTD.Append("<RecordCount>" + recordCount);

            return strTD.ToString();
        }


        /// <summary>
        /// 显示单位层
        /// </summary>
        /// <returns>单位单选列表</returns>
        private string getUnit(string name, string groupID)
        {
            // Lists the units of every product with exactly this name, with quotes doubled in the
            // name. The default unit is checked and shown by name alone; other units show their
            // ratio, as in "name(ratio)". Every radio carries its ratio in the data attribute, and
            // they share the name groupID so that each row forms one group.
            DataTable dt = conn.ExDataTable("select a.id,a.默认单位,a.单位名称,a.换算比率 from unit a,product b where a.uid=b.id and b.商品名称='" + (name ?? "").Replace("'", "''") + "'");
            StringBuilder str = new StringBuilder();
            string ratio = "";
            string unitName = "";
            str.Append("<div class=\"checkboxDiv\">");
            foreach (DataRow dr in dt.Rows)
            {
                ratio = dr["换算比率"].ToString();
                unitName = HttpUtility.HtmlEncode(dr["单位名称"].ToString());
                if ((bool)dr["默认单位"])
                {
                    str.Append("<input name=\"" + groupID + "\" type=\"radio\" checked=\"checked\" data=\"" + ratio + "\" unitName=\"" + unitName + "\"  class=\"unitRadio\"/>"
                            + "<label>" + unitName + "</label>");
                }
                else
                {
                    str.Append("<input name=\"" + groupID + "\" type=\"radio\"  data=\"" + ratio + "\" unitName=\"" + unitName + "\" class=\"unitRadio\"/>"
                        + "<label>" + unitName + "(" + ratio + ")</label>");
                }
            }
            str.Append("</div>");
            return str.ToString();
        }
    
    }
}

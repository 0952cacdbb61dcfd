/*
 * Backs a listing page for posm records. After the login and POS端管理-查询 checks, the type value
 * selects the action. refresh returns one page of rows as HTML, delete removes a comma-separated
 * id list, and getSelect returns the search field options. createTD builds its column list from
 * table.GetTable and swaps four key columns for names from left-joined tables. It limits rows by
 * managed depots when 仓库权限 is on, then pages through page.pagination. A request with no recognised
 * type writes nothing from the handler, and the page renders normally.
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


namespace 进销存高级版.sell
{
    public partial class posm : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);//禁用缓存
            if (Session["login"] == null)//没有登录
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "",
                     msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //判断权限
            bool hasPower = power.get(((LoginUser)(Session["login"])).UserID, "POS端管理-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "",
                    msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            string whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            string where = Server.HtmlDecode(Request.QueryString["where"]);
            //刷新
            if (type == "refresh")
            {
                // The defaults are 15 rows and page 1, and page 0 is treated as 1.
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                if (String.IsNullOrEmpty(pagesize)) { pagesize = "15"; }
                if (String.IsNullOrEmpty(page)) { page = "1"; }
                if (page == "0") { page = "1"; }
                string sqlWhere = "";

                if (whereName == "id")
                {
                    sqlWhere = " 1=1 ";
                }
                else
                {
                    sqlWhere = " 1=1 ";
                }
                // Sorts on a.id because createTD aliases the table as a.
                Response.Write(createTD("posm", "a.id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, sqlWhere));
                Response.End();
            }
            //删除
            else if (type == "delete")
            {
                // deleteID is passed on as received; delete itself refuses anything but a list of
                // integers.
                string ID = Request.QueryString["deleteID"];
                Response.Write(delete(ID));
                Response.End();
            }
            //获取搜索下拉框
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
        }
        /// <summary>
        /// 搜索下拉框
        /// </summary>
        /// <returns></returns>
        private string getSearchDr()
        {
            // Only fields flagged 是否显示=1 are offered, in 排序 order. 字段名 becomes the option value
            // and 显示名 the option text, both written without encoding.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='posm' and 是否显示=1  order by 排序");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">id</param>
        /// <returns></returns>
        private string delete(string id)
        {
            string strData = "";
            // An empty or non-numeric list returns an empty string, so the client gets nothing and
            // no log entry is written.
            if (!String.IsNullOrEmpty(id) && isIdList(id))
            {
                
                string sql = string.Format("delete from posm where id in (" + id + ")");
                int i = conn.ExecuteSQL(sql);
                // A result above zero is reported with that number, followed by the
                // js.frames_refresh script, and logged. Zero is reported and logged as a failure.
                if (i > 0)
                {
                    strData += msgbox.show("删除成功!受影响数据" + i + "条。");
                    strData += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条POS端数据");
                }
                else
                {
                    strData += msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除POS端数据失败");
                }
            }
            return strData;
        }

        /// <summary>
        /// 检查是否为逗号分隔的数字ID列表
        /// </summary>
        /// <param name="ids">ID列表</param>
        /// <returns></returns>
        private static bool isIdList(string ids)
        {
            // Every comma part must parse as an int after trimming. "3, 7" passes, while "3,,7"
            // and "3,a" fail because an empty or text part does not parse.
            if (String.IsNullOrEmpty(ids))
            {
                return false;
            }
            foreach (string part in ids.Split(','))
            {
                int value;
                if (!int.TryParse(part.Trim(), out value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 分页函数
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="fldName">排序字段名</param>
        /// <param name="pageSize">每页显示行数</param>
        /// <param name="pageIndex">传入当前页数，以计算显示数据起始行</param>
        ///  <param name="orderType">排序0 asc 1 desc</param>
        ///  <param name="strWhere">where子句</param>
        /// <returns></returns>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            power.get(((LoginUser)(Session["login"])).UserID, "POS端管理-查询");
            int pageCount;//保存计算后的总页数
            tableStr tabelSet = table.GetTable("posm", true);
            // id is put first, so column 0 of each row is the id and the cell loop below can start
            // at k=1 and skip it.
            tabelSet.DataStr = "id," + tabelSet.DataStr;
            StringBuilder sb = new StringBuilder();
            //拼接标题
            sb.Append(tabelSet.ThStr);

            string[] strarr = tabelSet.DataStr.Split(',');
            string id;
            StringBuilder dataStr = new StringBuilder();
            // The alias a lets the joins below be appended to tbName, which pagination receives as
            // its table expression.
            tbName += " a ";
            for (int i = 0; i < strarr.Length; i++)
            {
                // The four key columns are swapped for left-joined names, so rows without a match
                // still appear with an empty value. Example: DataStr "id,名称,出货仓库" becomes
                // "a.id,a.名称,e.全称 仓库", and tbName gains " left join depot e on e.id=a.出货仓库 ".
                // Cells are read by position, so the changed alias does not matter.
                if (strarr[i] == "默认业务员")
                {
                    dataStr.Append("b.账号 业务员,");
                    tbName += " left join users b on b.id=a.默认业务员 ";
                }
                else if (strarr[i] == "现金支付方式")
                {
                    dataStr.Append("c.全称 现金,");
                    tbName += " left join bank c on c.id=a.现金支付方式 ";
                }
                else if (strarr[i] == "银行卡支付方式")
                {
                    dataStr.Append("d.全称 银行,");
                    tbName += " left join bank d on d.id=a.银行卡支付方式 ";
                }
                else if (strarr[i] == "出货仓库")
                {
                    dataStr.Append("e.全称 仓库,");
                    tbName += " left join depot e on e.id=a.出货仓库 ";
                }
                else
                {
                    dataStr.Append("a." + strarr[i] + ",");
                }
            }
            if (dataStr.Length > 0)
            {
                dataStr.Remove(dataStr.Length - 1, 1);
            }
            // colsCount includes the id column, so it equals the number of selected columns.
            int colsCount = strarr.Length;
            //添加权限
            DataTable config = conn.ExDataTable("select 仓库权限 from config");
            // With 仓库权限 on, rows are limited to the user's managed depots. A user who manages none
            // gets the in (-1) filter and sees no rows.
            if (config.Rows.Count > 0)
            {
                bool rightDepot = (bool)config.Rows[0][0];
                if (rightDepot)//启用
                {
                    config.Clear();
                    config = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)(Session["login"])).UserID);
                    if (config.Rows.Count > 0)
                    {
                        StringBuilder depotId = new StringBuilder();
                        foreach (DataRow dr in config.Rows)
                        {
                            depotId.Append(dr["仓库"] + ",");
                        }
                        depotId.Remove(depotId.Length - 1, 1);//去掉最后一个
                        strWhere += " and a.出货仓库 in (" + depotId + ") ";
                    }
                    else
                    {
                        strWhere += " and a.出货仓库 in (-1) ";//刻意让他读取不到数据
                    }
                }
            }
            double count = 0;
            string color = "";

            DataTable dt = page.pagination(tbName,
                dataStr.ToString(), fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);
            //拼接TD数据
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<tr class='overRow'>");
                    id = dt.Rows[i]["id"].ToString();
                    // Each row starts with a checkbox holding the id in dataID; the id column
                    // itself is not shown as a cell.
                    sb.Append("<td style='width:1%;'><input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/></td>");
                    for (int k = 1; k < colsCount; k++)
                    {
                        sb.Append("<td>");
                        if (strarr[k] == "数量")
                        {
                            // 数量 must be a non-null double. Negatives are shown in red and others
                            // in black, and the raw value is kept in the data attribute.
                            count = (double)dt.Rows[i][k];
                            if (count < 0)
                            {
                                color = "red";
                            }
                            else
                            {
                                color = "black";
                            }
                            sb.Append("<div class=\"unitCount\" data=\"" + count + "\"><font color=\""+ color + "\">" + count + "</font></div>");
                        }
                        else if (strarr[k] == "立即审核")
                        {
                            // The 立即審核 value forms part of an image name, so a value of 1 gives
                            // cb1.gif.
                            sb.Append("<img src=\"../images/cb" + dt.Rows[i][k] + ".gif\" />");
                        }
                        else
                        {
                            // Other values are appended as their text without encoding.
                            sb.Append(dt.Rows[i][k]);
                        }
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>");
                    sb.Append("\n\r");
                }
            }
            else
            {
                sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            //追加一个pageCount属性
            sb.Append("<RecordCount>" + pageCount);
            return sb.ToString();
        }







        /// <summary>
        /// Builds one radio button per unit of the product whose 商品名称 equals name, grouped by
        /// groupID so that only one can be picked. The left join to buyHistory adds purchase prices
        /// per unit ratio, and a missing price counts as 0.
        /// </summary>
        private string getUnit(string name, string groupID)
        {
            DataTable unitame = conn.ExDataTable("select a.id,a.默认单位,a.单位名称,a.换算比率,c.最低采购价,c.最高采购价,c.最近采购价 from unit a left join product b on a.uid=b.id left join buyHistory c on c.商品ID=a.UID and c.单位=a.换算比率 where b.商品名称='" + (name ?? "").Replace("'", "''") + "'");
            StringBuilder row = new StringBuilder();
            string ratio = "";
            string unitName = "";
            string priceStr = "";
            //判断查看进货价权限
            bool rightBuy = power.get(((LoginUser)(Session["login"])).UserID, "库存查询-进货价");
            row.Append("<div class=\"checkboxDiv\">");
            double max, min, latest;
            foreach (DataRow dr in unitame.Rows)
            {
                ratio = dr["换算比率"].ToString();
                unitName = dr["单位名称"].ToString();

                max = 0;
                min = 0;
                latest = 0;
                
                if (dr["最低采购价"].ToString() != "")
                {
                    min = (double)dr["最低采购价"];
                }
                if (dr["最高采购价"].ToString() != "")
                {
                    max = (double)dr["最高采购价"];
                }
                if (dr["最近采购价"].ToString() != "")
                {
                    latest = (double)dr["最近采购价"];
                }
                if (rightBuy)
                {
                    priceStr = "最低=\"" + (min).ToString("C") + "\" 最高=\"" + (max).ToString("C") + "\" 最近=\"" + (latest).ToString("C") + "\"";
                }
                

                // The default unit starts checked and its label shows only the name. Other units
                // show the ratio as well, as in unitName(12).
                if ((bool)(dr["默认单位"]))
                {
                    row.Append("<input name=\"" + groupID + "\" type=\"radio\" checked=\"checked\" data=\"" + ratio + "\" unitName=\"" + unitName + "\" " + priceStr + " class=\"unitRadio\" style=\"_border:none\"/><label>" + unitName + "</label>");
                }
                else
                {
                    row.Append("<input name=\"" + groupID + "\" type=\"radio\"  data=\"" + ratio + "\" unitName=\"" + unitName + "\" " + priceStr + " class=\"unitRadio\" style=\"_border:none\"/><label>" + unitName + "(" + ratio +")</label>");
                }
                
            }
            row.Append("</div>");
            return row.ToString();
        }



    }
}

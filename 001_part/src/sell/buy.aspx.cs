/*
 * Prints a purchase-receipt document (采购入库) through a stored HTML template, with the same flow as
 * the transfer print page. On the first load it lists the matching templates, default first. A
 * "refresh" request with listNum returns the rendered HTML. refresh fills the {list_…}
 * placeholders from the receipt header and repeats the {start_读取数据}…{end_读取数据} section for each
 * detail line. It then fills the totals of quantity and 小计, including the amount written in
 * capitals.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace 进销存高级版.sell
{
    /// <summary>
    /// 进货单 的摘要说明
    /// </summary>
    public class buy : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected DropDownList templateList;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "采购-打印");
            if (!isPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("您没有这个权限!") + "history.back();", true);
                return;
            }
            string listNum = Request.QueryString["listNum"];
            string type = Request.QueryString["type"];
            string templateID = Request.QueryString["template"];

            // A "refresh" request without listNum writes nothing and leaves the template list
            // empty.
            if (type == "refresh")
            {
                if (listNum != null)
                {
                    Response.Write(refresh(listNum, templateID));
                    Response.End();
                    return;
                }
            }
            else if (!IsPostBack)
            {
                #region 读取模板类型
                DataTable tableTemplateIDs = conn.ExDataTable("select id,模板名称 from template where 单据类型='采购入库' order by 默认 desc");
                foreach (DataRow dr in tableTemplateIDs.Rows)
                {
                    templateList.Items.Add(new ListItem(dr["模板名称"].ToString(), dr["id"].ToString()));
                }
                #endregion
            }
        }

        /// <summary>
        /// 刷新列表数据
        /// </summary>
        /// <param name="listNum">单号</param>
        /// <param name="templateID">模板ID</param>
        private string refresh(string listNum,string templateID)
        {
            // Quotes are doubled once, because listNum goes into both the header and the detail
            // queries.
            listNum = listNum.Replace("'", "''");
            #region 解析模板文件
            DataTable tableTemplate = new DataTable();
            if (templateID == null || templateID == "")
            {
                tableTemplate = conn.ExDataTable("select 模板内容 from template where 默认=1 and 单据类型='采购入库'");
            }
            else
            {
                int id;
                // A non-numeric template id becomes 0.
                int.TryParse(templateID, out id);
                tableTemplate = conn.ExDataTable("select 模板内容 from template where id=" + id);
            }
            // This throws when no template row was found.
            string strTemplate = tableTemplate.Rows[0][0].ToString();
            tableTemplate.Clear();
            #endregion
            #region 获取收条主表数据
            // The comma joins need matching supplier, depot and bank rows; if one is missing, the
            // receipt is not found and its placeholders stay in the output. 制单人 and 业务员 come from
            // subqueries and are empty when no user matches.
            string deduceSql = "select a.[ID],a.[单号],d.[全称] [支付银行],b.全称 [往来单位],(select 账号 from users where id = a.[制单人]) [制单人],(select 账号 from users where id = a.[业务员]) [业务员],a.[付款日期],a.[制单时间],a.[成交金额],a.[付款金额],a.[备注],a.[状态],c.全称 [入货仓库],a.[整单折扣] from receipts a,supplier b,depot c,bank d "
            + "where c.ID=a.入货仓库 and b.ID = a.往来单位 and d.ID=a.支付银行 and 单号='" + listNum + "'";

            DataTable table = conn.ExDataTable(deduceSql);
            if (table.Rows.Count > 0)
            {
                foreach (DataRow dr in table.Rows)
                {
                    strTemplate = strTemplate.Replace("{list_ID}", HttpUtility.HtmlEncode(dr["id"].ToString()));
                    strTemplate = strTemplate.Replace("{list_单号}", HttpUtility.HtmlEncode(dr["单号"].ToString()));
                    strTemplate = strTemplate.Replace("{list_往来单位}", HttpUtility.HtmlEncode(dr["往来单位"].ToString()));
                    strTemplate = strTemplate.Replace("{list_支付银行}", HttpUtility.HtmlEncode(dr["支付银行"].ToString()));
                    strTemplate = strTemplate.Replace("{list_制单人}", HttpUtility.HtmlEncode(dr["制单人"].ToString()));
                    strTemplate = strTemplate.Replace("{list_业务员}", HttpUtility.HtmlEncode(dr["业务员"].ToString()));
                    strTemplate = strTemplate.Replace("{list_付款日期}", ((DateTime)dr["付款日期"]).ToString("yyyy-MM-dd"));
                    strTemplate = strTemplate.Replace("{list_制单时间}", ((DateTime)dr["制单时间"]).ToString("yyyy-MM-dd"));

                    // When the amount is empty, the {list_成交金额} placeholder is left in the text
                    // unchanged; the same holds for 付款金额 below.
                    if (dr["成交金额"].ToString() != "")
                    {
                        strTemplate = strTemplate.Replace("{list_成交金额}", ((double)dr["成交金额"]).ToString("C"));
                    }
                    if (dr["付款金额"].ToString() != "")
                    {
                        strTemplate = strTemplate.Replace("{list_付款金额}", ((double)dr["付款金额"]).ToString("C"));
                    }
                    strTemplate = strTemplate.Replace("{list_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                    strTemplate = strTemplate.Replace("{list_入货仓库}", HttpUtility.HtmlEncode(dr["入货仓库"].ToString()));
                    strTemplate = strTemplate.Replace("{list_整单折扣}", HttpUtility.HtmlEncode(dr["整单折扣"].ToString()));
                }
            }
            #endregion
            #region  解析模板
            //将模板中的模板内容的从模板中分离出来
            string topTemplate = "";
            string bottomTemplate = "";
            string listTemplate = strTemplate;
            // Example: "A{start_读取数据}B{end_读取数据}C" splits into top "A", row "B" and bottom "C".
            // Without both markers, the whole template repeats for every line.
            if (strTemplate.IndexOf("{start_读取数据}") != -1 && strTemplate.IndexOf("{end_读取数据}") != -1)
            {
                int length = strTemplate.Length;
                topTemplate = strTemplate.Substring(0, strTemplate.IndexOf("{start_读取数据}"));
                int index = strTemplate.IndexOf("{end_读取数据}") + "{end_读取数据}".Length;
                bottomTemplate = strTemplate.Substring(index, length - index);

                int start = strTemplate.IndexOf("{start_读取数据}") + "{start_读取数据}".Length;
                // end is the length of the row section, measured from start.
                int end = strTemplate.IndexOf("{end_读取数据}") - start;

                listTemplate = strTemplate.Substring(start, end);
            }
            #endregion

            #region 构表基本资料，复制代替模板存放表
            table.Clear();
            // The inner join to unit on product id and conversion ratio leaves out detail lines
            // that have no matching unit row.
            table = conn.ExDataTable("select a.*,b.单位名称 from receiptsDetail a,unit b where a.商品ID=b.UID and b.换算比率=a.单位比率 and 单据编号='" + listNum + "'");
       
            #endregion

            #region 设置模板信息
            System.Text.StringBuilder strBody = new StringBuilder();
            double sumNumberTotal = 0;
            double sumPriceTotal = 0;
            double dbnumber = 0;
            double dbpriece = 0;
            foreach (DataRow dr in table.Rows)
            {
                string middleBodyTemplate = listTemplate;
                // dbnumber and dbpriece are declared outside the loop. When a row's field is
                // empty, the value from the preceding row is shown, and that row adds nothing to
                // the total.
                if (dr["数量"].ToString() != "")
                {
                    dbnumber = (double)dr["数量"];
                    sumNumberTotal+=dbnumber;//对合数量进行累加
                }
                if (dr["小计"].ToString() != "")
                {
                    dbpriece = (double)dr["小计"];
                    sumPriceTotal += dbpriece;//对折扣后金额进行累加
                }

                middleBodyTemplate = middleBodyTemplate.Replace("{detail_商品名称}", HttpUtility.HtmlEncode(dr["商品名称"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_编码}", HttpUtility.HtmlEncode(dr["商品编码"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_条形码}", HttpUtility.HtmlEncode(dr["条形码"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_单位}", HttpUtility.HtmlEncode(dr["单位名称"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_规格}", HttpUtility.HtmlEncode(dr["规格"].ToString()));
                // 单价 and 折后单价 are cast directly to double, so a null in either one throws.
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_单价}", ((double)dr["单价"]).ToString("C"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_数量}", dbnumber.ToString("0.00"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_折扣率}", HttpUtility.HtmlEncode(dr["折扣率"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_折后单价}",  ((double)dr["折后单价"]).ToString("C"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_小计}", dbpriece.ToString("C"));
                strBody.Append(middleBodyTemplate);
            }
            #endregion

            string str = topTemplate + strBody + bottomTemplate;

            // Example: two lines with 小计 100 and 50.5 give {statistics_总金额} 150.5 in currency
            // format, and the same number goes to the capital-amount conversion.
            str = str.Replace("{statistics_总数量}", sumNumberTotal.ToString("0.00"));
            str = str.Replace("{statistics_总金额}", sumPriceTotal.ToString("C"));

            str = str.Replace("{statistics_大写总金额}", fn._金额小写转大写(sumPriceTotal.ToString()));

            return str;
        }
    }
}

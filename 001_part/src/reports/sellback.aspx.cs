/*
 * Builds a printable sales-return document from an HTML template stored in the template table.
 * After the login check and the 销售退货-打印 permission check, a first load fills templateList with the
 * matching templates. A type=refresh request with listNum returns the finished HTML from refresh.
 * refresh first replaces the {list_...} placeholders with header fields from receipts and its
 * joined tables. It then repeats the part between {start_读取数据} and {end_读取数据} once for each
 * receiptsDetail row, and finally fills the {statistics_...} totals across the whole result.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

namespace 进销存高级版.reports
{
    public partial class sellback : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return; 
            }
            bool blcheck = power.get(((LoginUser)Session["login"]).UserID, "销售退货-打印");
            if (blcheck == false)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("您没有这个权限!") + "history.back();", true);
                return;
            }

            string listNum = Request.QueryString["listNum"];
            string getType = Request.QueryString["type"];
            string getTemplateID = Request.QueryString["template"];

            // A type=refresh request without listNum writes nothing, and because of the else it
            // also skips the template list, so the page renders with an empty templateList.
            if (getType == "refresh")
            {
                if (listNum != null)
                {
                    Response.Write(refresh(listNum, getTemplateID));
                    Response.End();
                    return;
                }
            }
            else //如果第一次加载
                if (!IsPostBack)
                {
                    // Ordering by 默认 descending puts the default template first, and the first
                    // item is what the drop-down starts on.
                    DataTable dt = conn.ExDataTable("select id,模板名称 from template where 单据类型='销售退货' order by 默认 desc");
                    foreach (DataRow dr in dt.Rows)
                    {
                        this.templateList.Items.Add(new ListItem(dr["模板名称"].ToString(), dr["id"].ToString()));
                    }
                }
        }
        /// <summary>
        /// 刷新整个打印页面
        /// </summary>
        /// <param name="listNum">要打印的单据编号</param>
        /// <param name="templateID">模板ID号</param>
        private string refresh(string listNum, string templateID)
        {
            DataTable dtTemplate = new DataTable();
            // With no template id, the row with 默认=1 is used. A non-numeric id parses to 0. If no
            // row matches, Rows[0] throws.
            if (templateID == null || templateID == "")
            {
                dtTemplate = conn.ExDataTable("select 模板内容 from template where 默认=1 and 单据类型='销售退货'");
            }
            else
            {
                int tid;
                int.TryParse(templateID, out tid);
                dtTemplate = conn.ExDataTable("select 模板内容 from template where id=" + tid);
            }
            string safeNum = listNum.Replace("'", "''");
            string strHtml = dtTemplate.Rows[0][0].ToString();
            dtTemplate.Clear();
            // The inner joins to supplier, depot and bank mean that a receipt missing any of those
            // rows returns nothing, and every {list_...} placeholder stays in the output.
            DataTable dtlist = conn.ExDataTable("select a.[ID],a.[单号],d.[全称] [支付银行],b.全称 [往来单位],(select 账号 from users where id = a.[制单人]) [制单人],(select 账号 from users where id = a.[业务员]) [业务员],a.[付款日期],a.[制单时间],a.[成交金额],a.[付款金额],a.[备注],a.[状态],c.全称 [入货仓库],a.[整单折扣] from receipts a,supplier b,depot c,bank d where c.ID=a.入货仓库 and b.ID = a.往来单位 and d.ID=a.支付银行 and 单号='" + safeNum + "'");
            if (dtlist.Rows.Count > 0)
            {
                foreach (DataRow dr in dtlist.Rows)
                {
                    strHtml = strHtml.Replace("{list_ID}", HttpUtility.HtmlEncode(dr["id"].ToString()));
                    strHtml = strHtml.Replace("{list_单号}", HttpUtility.HtmlEncode(dr["单号"].ToString()));
                    strHtml = strHtml.Replace("{list_往来单位}", HttpUtility.HtmlEncode(dr["往来单位"].ToString()));
                    strHtml = strHtml.Replace("{list_支付银行}", HttpUtility.HtmlEncode(dr["支付银行"].ToString()));
                    strHtml = strHtml.Replace("{list_制单人}", HttpUtility.HtmlEncode(dr["制单人"].ToString()));
                    strHtml = strHtml.Replace("{list_业务员}", HttpUtility.HtmlEncode(dr["业务员"].ToString()));
                    strHtml = strHtml.Replace("{list_付款日期}", ((DateTime)dr["付款日期"]).ToString("yyyy-MM-dd"));
                    strHtml = strHtml.Replace("{list_制单时间}", ((DateTime)dr["制单时间"]).ToString("yyyy-MM-dd"));
                    // An empty amount leaves its placeholder untouched instead of being cast. The
                    // "C" format uses the server culture's currency style.
                    if (dr["成交金额"].ToString() != "")
                    {
                        strHtml = strHtml.Replace("{list_成交金额}", ((double)dr["成交金额"]).ToString("C"));
                    }
                    if (dr["付款金额"].ToString() != "")
                    {
                        strHtml = strHtml.Replace("{list_付款金额}", ((double)dr["付款金额"]).ToString("C"));
                    }
                    strHtml = strHtml.Replace("{list_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                    strHtml = strHtml.Replace("{list_入货仓库}", HttpUtility.HtmlEncode(dr["入货仓库"].ToString()));
                    strHtml = strHtml.Replace("{list_整单折扣}", HttpUtility.HtmlEncode(dr["整单折扣"].ToString()));
                }
            }


            //开始解析如果有{start_读取数据}标签
            string htmlhead = "";//分页显示的头部分
            string htmlfoot = "";//尾部分
            // Example: the template "H{start_读取数据}R{end_读取数据}F" gives head "H", row "R" and foot
            // "F". Without both markers, the whole template is repeated for each detail row and
            // head and foot stay empty.
            if (strHtml.IndexOf("{start_读取数据}") != -1 && strHtml.IndexOf("{end_读取数据}") != -1)
            {
                int page_stop = strHtml.Length;
                htmlhead = strHtml.Substring(0, strHtml.IndexOf("{start_读取数据}"));//读取之前的内容
                int startindex = strHtml.IndexOf("{end_读取数据}") + "{end_读取数据}".Length;
                int intdd = page_stop - startindex;
                htmlfoot = strHtml.Substring(startindex, intdd);//读取之后的内容


                int a = strHtml.IndexOf("{start_读取数据}") + "{start_读取数据}".Length;
                int b = strHtml.IndexOf("{end_读取数据}") - a;
                strHtml = strHtml.Substring(a, b);//这就是循环语句
            }

            dtlist.Clear();
            // Details are joined to unit on both the product and the ratio, so a line whose ratio
            // has no unit row is left out of the rows and the totals.
            dtlist = conn.ExDataTable("select a.*,b.单位名称 from receiptsDetail a,unit b where a.商品ID=b.UID and b.换算比率=a.单位比率 and 单据编号='" + safeNum + "'");
            StringBuilder one = new StringBuilder();
            double totalnumber = 0;//定义一个变量，存放循环后的商品总数量
            double totalmoney = 0;//定义一个变量，存放循环后的商品总额

            double itotalnumber = 0;//item赋值变量
            double itotalmoney = 0;//item赋值变量

            foreach (DataRow dr in dtlist.Rows)
            {
                string item = strHtml;
                // Only non-empty quantities and subtotals are added to the running totals printed
                // in the statistics placeholders.
                if (dr["数量"].ToString() != "")
                {
                    itotalnumber = (double)dr["数量"];
                    totalnumber += itotalnumber;
                }
                if (dr["小计"].ToString() != "")
                {
                    itotalmoney = (double)dr["小计"];
                    totalmoney += itotalmoney;
                }
                item = item.Replace("{detail_商品名称}", HttpUtility.HtmlEncode(dr["商品名称"].ToString()));
                item = item.Replace("{detail_编码}", HttpUtility.HtmlEncode(dr["商品编码"].ToString()));
                item = item.Replace("{detail_条形码}", HttpUtility.HtmlEncode(dr["条形码"].ToString()));
                item = item.Replace("{detail_单位}", HttpUtility.HtmlEncode(dr["单位名称"].ToString()));
                item = item.Replace("{detail_规格}", HttpUtility.HtmlEncode(dr["规格"].ToString()));
                item = item.Replace("{detail_单价}", ((double)dr["单价"]).ToString("C"));
                item = item.Replace("{detail_数量}", itotalnumber.ToString("0.00"));
                item = item.Replace("{detail_折扣率}", HttpUtility.HtmlEncode(dr["折扣率"].ToString()));
                item = item.Replace("{detail_折后单价}", ((double)dr["折后单价"]).ToString("C"));
                item = item.Replace("{detail_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                item = item.Replace("{detail_小计}", itotalmoney.ToString("C"));
                one.Append(item);
            }
            // The statistics placeholders are replaced over head, rows and foot together, so they
            // may appear anywhere in the template.
            string reString = htmlhead + one.ToString() + htmlfoot;

            reString = reString.Replace("{statistics_总数量}", totalnumber.ToString("0.00"));
            reString = reString.Replace("{statistics_总金额}", totalmoney.ToString("C"));
            reString = reString.Replace("{statistics_大写总金额}", fn._金额小写转大写(totalmoney.ToString()));

            return reString;
        }
    }
}

/*
 * Produces a printable purchase-return (采购退货) document by filling an HTML template with one
 * expense record and its detail lines. On first load the page lists the 采购退货 templates, with the
 * default first. A request with type=refresh and a listNum gets the filled template as the whole
 * response. refresh fills the {list_…} markers from the header row, repeats the part between
 * {start_读取数据} and {end_读取数据} once per detail row using the {detail_…} markers, and fills the
 * {statistics_…} markers with the totals.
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
using System.Data.SqlClient;
namespace 进销存高级版.reports
{
    public partial class backfactory : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //***判断是否登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //判断是否有权限
            if (!power.get(((LoginUser)Session["login"]).UserID, "采购退货-打印"))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("您没有这个权限!") + "history.back();", true);
                return;
            }
            string listNum = Request.QueryString["listNum"];
            //*******获取模板
            string type = Request.QueryString["type"];
            string template = Request.QueryString["template"];
            // With type=refresh but no listNum nothing is written. The template list is not filled
            // either, because the else branch is skipped.
            if (type == "refresh")
            {
                if (listNum != null)
                {
                    Response.Write(refresh(listNum, template));
                    Response.End();
                }
            }
            else if (!IsPostBack)
            {
                DataTable dt1 = conn.ExDataTable("select id,模板名称 from template where 单据类型='采购退货' order by 默认 desc");
                foreach (DataRow dr1 in dt1.Rows)
                {
                    templateList.Items.Add(new ListItem(dr1["模板名称"].ToString(), dr1["id"].ToString()));
                }
            }
        }
        /// <summary>
        /// 刷新
        /// </summary>
        private string refresh(string listNum, string templateID)
        {
            DataTable dt = new DataTable();
            // A missing or empty template id selects the default 采购退货 template. A non-numeric id
            // parses to 0. Either query must return a row, because dt.Rows[0] is read next.
            if (templateID == null || templateID == "")
            {
                dt = conn.ExDataTable("select 模板内容 from template where 默认=1 and 单据类型='采购退货'");
            }
            else
            {
                int tid;
                int.TryParse(templateID, out tid);
                dt = conn.ExDataTable("select 模板内容 from template where id=" + tid);
            }
            string template = dt.Rows[0][0].ToString();
            listNum = listNum.Replace("'", "''");
            //*****单据主体
            dt.Clear();
            // These are inner joins on supplier, depot and bank. If any of the three references
            // fails to match, no row comes back and every {list_…} marker stays in the output as
            // written.
            DataTable dt2 = conn.ExDataTable("select a.[ID],a.[单号],d.[全称] [支付银行],b.全称 [往来单位],(select 账号 from users where id = a.[制单人]) [制单人],(select 账号 from users where id = a.[业务员]) [业务员],a.[收款日期],a.[制单时间],a.[成交金额],a.[收款金额],a.[备注],a.[状态],c.全称 [出货仓库],a.[整单折扣] from expense a,supplier b,depot c,bank d where c.ID=a.出货仓库 and b.ID = a.往来单位 and d.ID=a.支付银行 and 单号='" + listNum + "'");
            if (dt2.Rows.Count > 0)
            {
                foreach (DataRow dr in dt2.Rows)
                {
                    template = template.Replace("{list_ID}", dr["id"].ToString());
                    template = template.Replace("{list_单号}", dr["单号"].ToString());
                    template = template.Replace("{list_往来单位}", dr["往来单位"].ToString());
                    template = template.Replace("{list_支付银行}", dr["支付银行"].ToString());
                    template = template.Replace("{list_制单人}", dr["制单人"].ToString());
                    template = template.Replace("{list_业务员}", dr["业务员"].ToString());
                    template = template.Replace("{list_收款日期}", ((DateTime)dr["收款日期"]).ToString("yyyy-MM-dd"));
                    template = template.Replace("{list_制单时间}", ((DateTime)dr["制单时间"]).ToString("yyyy-MM-dd"));
                    // When 成交金额 or 收款金额 is NULL, its marker is left in place rather than replaced.
                    if (dr["成交金额"].ToString() != "")
                    {
                        template = template.Replace("{list_成交金额}", ((double)dr["成交金额"]).ToString("C"));
                    }
                    if (dr["收款金额"].ToString() != "")
                    {
                        template = template.Replace("{list_收款金额}", ((double)dr["收款金额"]).ToString("C"));
                    }
                    template = template.Replace("{list_备注}", dr["备注"].ToString());
                    template = template.Replace("{list_出货仓库}", dr["出货仓库"].ToString());
                    template = template.Replace("{list_整单折扣}", dr["整单折扣"].ToString());
                }
            }
            //*****循环内容
            string beginStr = "";
            string endStr = "";
            string temp = template;
            //**用数据行替换模板
            if (template.IndexOf("{start_读取数据}") != -1 && template.IndexOf("{end_读取数据}") != -1)
            {
                int len = template.Length;
                beginStr = template.Substring(0, template.IndexOf("{start_读取数据}"));
                int endIndex = template.IndexOf("{end_读取数据}") + "{end_读取数据}".Length;
                endStr = template.Substring(endIndex, len - endIndex);
                int beginIndex = template.IndexOf("{start_读取数据}") + "{start_读取数据}".Length;
                int strLen = template.IndexOf("{end_读取数据}") - beginIndex;
                temp = template.Substring(beginIndex, strLen);
            }
            dt2.Clear();
            // The unit row is matched on both 商品ID and 单位比率, so 单位名称 is the name of the unit used
            // on that line.
            dt2 = conn.ExDataTable("select a.*,b.单位名称 from expenseDetail a,unit b where a.商品ID=b.UID and b.换算比率=a.单位比率 and 单据编号='" + listNum + "'");
            StringBuilder builder = new StringBuilder();
            //*****统计
            double sumNum = 0;
            double sumMoney = 0;
            // These running totals cover every detail row. 数量 and 小计 are added only when they are
            // not NULL.
            double tempNum = 0;
            double tempMoney = 0;
            foreach (DataRow dr in dt2.Rows)
            {
                string str = temp;
                if (dr["数量"].ToString() != "")
                {
                    tempNum = (double)dr["数量"];
                    sumNum += tempNum;
                }
                if (dr["小计"].ToString() != "")
                {
                    tempMoney = (double)dr["小计"];
                    sumMoney += tempMoney;
                }
                str = str.Replace("{detail_商品名称}", dr["商品名称"].ToString());
                str = str.Replace("{detail_编码}", dr["商品编码"].ToString());
                str = str.Replace("{detail_条形码}", dr["条形码"].ToString());
                str = str.Replace("{detail_单位}", dr["单位名称"].ToString());
                str = str.Replace("{detail_规格}", dr["规格"].ToString());
                str = str.Replace("{detail_单价}", ((double)dr["单价"]).ToString("C"));
                str = str.Replace("{detail_数量}", tempNum.ToString("0.00"));
                str = str.Replace("{detail_折扣率}", dr["折扣率"].ToString());
                str = str.Replace("{detail_折后单价}", ((double)dr["折后单价"]).ToString("C"));
                str = str.Replace("{detail_备注}", dr["备注"].ToString());
                str = str.Replace("{detail_小计}", tempMoney.ToString("C"));
                builder.Append(str);
            }
            // The statistics markers are replaced once over the assembled text, so they may sit in
            // the header, the repeated part or the footer. For example, two lines with 小计 30 and
            // 45 give 总金额 75 as currency.
            string js = beginStr + builder + endStr;
            js = js.Replace("{statistics_总数量}", sumNum.ToString("0.00"));
            js = js.Replace("{statistics_总金额}", sumMoney.ToString("C"));
            js = js.Replace("{statistics_大写总金额}", fn._金额小写转大写(sumMoney.ToString()));
            
            return js;
        }
    }
}

/*
 * Prints a sales document by filling an HTML template. After the login and print-right checks, a
 * plain load fills templateList with the sales templates, default first. A type=refresh request
 * with listNum writes the filled template and ends the response. refresh first replaces {list_...}
 * tags with header fields from the expense row, then splits the template at the {start_读取数据} and
 * {end_读取数据} markers. It repeats the middle part once per detail row and finally replaces the
 * {statistics_...} totals across the whole result.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;    //可使用读写文件
using System.Text;  //可使用System.Text.StringBuilder

namespace 进销存高级版.reports
{
    public partial class sell : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);//禁用缓存
            // The login and right checks only register a script and return, so the page still
            // renders but produces neither refresh output nor a template list.
            if (Session["login"] == null)//没有登录
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "",
                     msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //判断是否有对应权限
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "销售-打印");
            //没有这个权限
            if (!isPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "",
                     msgbox.show("您没有这个权限!") + "history.back();", true);
                return;
            }
            string listNum = Request.QueryString["listNum"];//单据的单号
            string type = Request.QueryString["type"];//ajax请求方式

            string templateID = Request.QueryString["template"]; //模板ID

            // A refresh without listNum does nothing more, and it does not load the template list
            // either, because the else-if branch is skipped.
            if (type == "refresh")//ajax请求
            {
                if (listNum != null)
                {
                    Response.Write(refresh(listNum, templateID));
                    Response.End();
                    return;
                }
            }
            //不是post
            else if (!IsPostBack)
            {
                 //加载模板列表
                    DataTable templateDataTable = conn.ExDataTable("select id,模板名称 from template where 单据类型='销售产品' order by 默认 desc");
                    foreach (DataRow dr in templateDataTable.Rows)
                    {
                        templateList.Items.Add(new ListItem(dr["模板名称"].ToString(), dr["id"].ToString()));

                    }
            }
        }

        private string refresh(string listNum, string templateID)
        {
            //读取模板
            DataTable templateTable = new DataTable();
            // With no template value, the row with 默认=1 is used. Either way Rows[0] is read below
            // without a count check, and a non-numeric id goes to Convert.ToInt32.
            if (templateID == null || templateID == "")//没有传入参数
            {
                templateTable = conn.ExDataTable("select 模板内容 from template where 默认=1 and 单据类型='销售产品'");
            }
            else
            {
                templateTable = conn.ExDataTable("select 模板内容 from template where id=" + Convert.ToInt32(templateID));
            }
            string templateContent = templateTable.Rows[0][0].ToString();
            templateTable.Clear();


            //读取销售单
            DataTable dt = conn.ExDataTable("select a.[ID],a.[单号],d.[全称] [支付银行],b.全称 [往来单位],(select 账号 from users where id = a.[制单人]) [制单人],(select 账号 from users where id = a.[业务员]) [业务员],a.[收款日期],a.[制单时间],a.[成交金额],a.[收款金额],a.[备注],a.[状态],c.全称 [出货仓库],a.[整单折扣] from expense a,supplier b,depot c,bank d where c.ID=a.出货仓库 and b.ID = a.往来单位 and d.ID=a.支付银行 and 单号='" + listNum.Replace("'", "''") + "'");
            //替换销售单里的标签
            if (dt.Rows.Count > 0)
            {
                // Single quotes in listNum are doubled before it enters the query. If several rows
                // share the number, each pass replaces only the tags still present, so the first
                // row's values win. With no rows, every {list_...} tag stays in place.
                foreach (DataRow dr in dt.Rows)
                {
                    templateContent = templateContent.Replace("{list_ID}", HttpUtility.HtmlEncode(dr["id"].ToString()));
                    templateContent = templateContent.Replace("{list_单号}", HttpUtility.HtmlEncode(dr["单号"].ToString()));
                    templateContent = templateContent.Replace("{list_往来单位}", HttpUtility.HtmlEncode(dr["往来单位"].ToString()));

                    templateContent = templateContent.Replace("{list_支付银行}", HttpUtility.HtmlEncode(dr["支付银行"].ToString()));
                    templateContent = templateContent.Replace("{list_制单人}", HttpUtility.HtmlEncode(dr["制单人"].ToString()));
                    templateContent = templateContent.Replace("{list_业务员}", HttpUtility.HtmlEncode(dr["业务员"].ToString()));
                    // Both dates are cast directly, so they must be non-null DateTime values. The
                    // amounts are formatted only when not DBNull; otherwise their tags remain in
                    // the output.
                    templateContent = templateContent.Replace("{list_收款日期}", ((DateTime)dr["收款日期"]).ToString("yyyy-MM-dd"));
                    templateContent = templateContent.Replace("{list_制单时间}", ((DateTime)dr["制单时间"]).ToString("yyyy-MM-dd"));
                    if (dr["成交金额"].ToString() != "")
                    {
                        templateContent = templateContent.Replace("{list_成交金额}", ((double)dr["成交金额"]).ToString("C"));
                    }
                    if (dr["收款金额"].ToString() != "")
                    {
                        templateContent = templateContent.Replace("{list_收款金额}", ((double)dr["收款金额"]).ToString("C"));
                    }

                    templateContent = templateContent.Replace("{list_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                    templateContent = templateContent.Replace("{list_出货仓库}", HttpUtility.HtmlEncode(dr["出货仓库"].ToString()));
                    templateContent = templateContent.Replace("{list_整单折扣}", HttpUtility.HtmlEncode(dr["整单折扣"].ToString()));
                }
            }
            //替换{start_读取数据}{end_读取数据}中间的内容
            string head = "";
            string detail = templateContent;
            string tail = "";
            // The template is split only when both markers exist. Otherwise the whole template is
            // the detail part and head and tail are empty, so the output is the template repeated
            // once per detail row.
            if (templateContent.IndexOf("{start_读取数据}") != -1 && templateContent.IndexOf("{end_读取数据}") != -1)
            {
                int lenght = templateContent.Length;
                // For "H{start_读取数据}D{end_读取数据}T", head is "H", detail is "D" and tail is "T";
                // only the first occurrence of each marker counts.
                head = templateContent.Substring(0, templateContent.IndexOf("{start_读取数据}"));

                int tailStartPosition = templateContent.IndexOf("{end_读取数据}") + "{end_读取数据}".Length;
                tail = templateContent.Substring(tailStartPosition, lenght - tailStartPosition);

                int detailStartPosition = templateContent.IndexOf("{start_读取数据}") + "{start_读取数据}".Length;
                int detailLength = templateContent.IndexOf("{end_读取数据}") - detailStartPosition;
                detail = templateContent.Substring(detailStartPosition, detailLength);
            }
                dt.Clear();
                // Detail rows are matched to unit names by product and by 单位比率 equalling the
                // unit's 换算比率, so a line with no matching unit row is left out.
                dt = conn.ExDataTable("select a.*,b.单位名称 from expenseDetail a,unit b where a.商品ID=b.UID and b.换算比率=a.单位比率 and 单据编号='" + listNum.Replace("'", "''") + "'");
                StringBuilder detailRows = new StringBuilder();
                double count=0;
                double price = 0;
                double amountCount = 0;
                double amount = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    string TempDetail = detail;//一定要在每一个循环中重新赋值
                    // count and amountCount add up only non-empty values. amount and price keep
                    // their last value across rows, and those are what the {detail_数量} and
                    // {detail_小计} tags show.
                    if(dr["数量"].ToString()!="")
                    {
                        amount = (double)dr["数量"];
                        count += amount;
                    }
                    if (dr["小计"].ToString() != "")
                    {
                        price = (double)dr["小计"];
                        amountCount += price;
                    }
                    TempDetail = TempDetail.Replace("{detail_商品名称}", HttpUtility.HtmlEncode(dr["商品名称"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_编码}", HttpUtility.HtmlEncode(dr["商品编码"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_条形码}", HttpUtility.HtmlEncode(dr["条形码"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_单位}", HttpUtility.HtmlEncode(dr["单位名称"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_规格}", HttpUtility.HtmlEncode(dr["规格"].ToString()));
                    // 单价 and 折后单价 are cast without a DBNull check.
                    TempDetail = TempDetail.Replace("{detail_单价}", ((double)dr["单价"]).ToString("C"));
                    TempDetail = TempDetail.Replace("{detail_数量}", amount.ToString("0.00"));
                    TempDetail = TempDetail.Replace("{detail_折扣率}", HttpUtility.HtmlEncode(dr["折扣率"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_折后单价}", ((double)dr["折后单价"]).ToString("C"));
                    
                    TempDetail = TempDetail.Replace("{detail_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                    TempDetail = TempDetail.Replace("{detail_小计}", price.ToString("C"));
                    detailRows.Append(TempDetail);
                }
                //替换统计
                head += detailRows + tail;
                head = head.Replace("{statistics_总数量}", count.ToString("0.00"));
                head = head.Replace("{statistics_总金额}", amountCount.ToString("C"));
                head = head.Replace("{statistics_大写总金额}", fn._金额小写转大写(amountCount.ToString()));
            return head;
        }
    }
}

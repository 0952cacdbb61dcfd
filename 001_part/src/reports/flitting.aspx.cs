/*
 * Prints a stock-transfer document through a stored HTML template. On the first load it fills
 * templateList with the 库存调拨 templates, default first. A request with type "refresh" and a listNum
 * returns the rendered document instead. refresh loads the chosen or default template and fills
 * the {list_…} placeholders from the header row. It then repeats the section between {start_读取数据}
 * and {end_读取数据} once per detail line with {detail_…} values, and finally fills the {statistics_…}
 * totals.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace 进销存高级版.reports
{
    /// <summary>
    /// 库存调拨 的摘要说明
    /// </summary>
    public class flitting : System.Web.UI.Page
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
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "库存调拨-打印");
            if (!isPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.show("您没有这个权限!") + "history.back();", true);
                return;
            }
            string listNum = Request.QueryString["listNum"];
            string type = Request.QueryString["type"];
            string templateID = Request.QueryString["template"];

            // If type is "refresh" but listNum is missing, nothing is written and the template
            // list is not filled either.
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
                DataTable tableTemplateIDs = conn.ExDataTable("select id,模板名称 from template where 单据类型='库存调拨' order by 默认 desc");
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
        private string refresh(string listNum, string templateID)
        {
            // Quotes are doubled once here, because listNum is embedded in both the header and the
            // detail queries.
            listNum = listNum.Replace("'", "''");
            #region 解析模板文件
            DataTable tableTemplate = new DataTable();
            if (templateID == null || templateID == "")
            {
                tableTemplate = conn.ExDataTable("select 模板内容 from template where 默认=1 and 单据类型='库存调拨'");
            }
            else
            {
                int id;
                // A non-numeric template value parses to 0.
                int.TryParse(templateID, out id);
                tableTemplate = conn.ExDataTable("select 模板内容 from template where id=" + id);
            }
            // Rows[0] throws when no template matched, for example when there is no default
            // transfer template.
            string strTemplate = tableTemplate.Rows[0][0].ToString();
            tableTemplate.Clear();
            #endregion
            #region 获取库存调拨主表数据
            string deduceSql = "select a.id,a.单号,a.制单日期,a.备注,b.全称 调出仓库,c.全称 调入仓库,d.账号 制单人,e.账号 业务员 "
                + "from flitting a left join depot b on a.调出仓库 = b.ID "
                + "left join depot c on a.调入仓库 =c.ID "
                + "left join users d on a.制单人=d.ID "
                + "left join users e on a.业务员=e.ID "
                + "where 单号='" + listNum + "'";

            DataTable tableflitting = conn.ExDataTable(deduceSql);
            if (tableflitting.Rows.Count > 0)
            {
                // If several rows share a 单号, only the first fills the placeholders, because the
                // later Replace calls find nothing left to replace.
                foreach (DataRow dr in tableflitting.Rows)
                {
                    strTemplate = strTemplate.Replace("{list_ID}", dr["id"].ToString());
                    strTemplate = strTemplate.Replace("{list_单号}", HttpUtility.HtmlEncode(dr["单号"].ToString()));

                    strTemplate = strTemplate.Replace("{list_调入仓库}", HttpUtility.HtmlEncode(dr["调入仓库"].ToString()));
                    strTemplate = strTemplate.Replace("{list_调出仓库}", HttpUtility.HtmlEncode(dr["调出仓库"].ToString()));
                    strTemplate = strTemplate.Replace("{list_制单人}", HttpUtility.HtmlEncode(dr["制单人"].ToString()));
                    strTemplate = strTemplate.Replace("{list_业务员}", HttpUtility.HtmlEncode(dr["业务员"].ToString()));
                    strTemplate = strTemplate.Replace("{list_制单日期}", ((DateTime)dr["制单日期"]).ToString("yyyy-MM-dd"));

                    strTemplate = strTemplate.Replace("{list_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                }
            }
            #endregion
            #region  解析模板
            //将模板中的模板内容的从模板中分离出来
            string topTemplate = "";
            string bottomTemplate = "";
            string listTemplate = strTemplate;
            // Example: "A{start_读取数据}B{end_读取数据}C" gives top "A", row part "B" and bottom "C".
            // Without both markers, the whole template is repeated for each detail line and top
            // and bottom stay empty.
            if (strTemplate.IndexOf("{start_读取数据}") != -1 && strTemplate.IndexOf("{end_读取数据}") != -1)
            {
                int length = strTemplate.Length;
                topTemplate = strTemplate.Substring(0, strTemplate.IndexOf("{start_读取数据}"));
                int index = strTemplate.IndexOf("{end_读取数据}") + "{end_读取数据}".Length;
                bottomTemplate = strTemplate.Substring(index, length - index);

                int start = strTemplate.IndexOf("{start_读取数据}") + "{start_读取数据}".Length;
                // end is a length counted from start, not an index.
                int end = strTemplate.IndexOf("{end_读取数据}") - start;

                listTemplate = strTemplate.Substring(start, end);
            }
            #endregion

            #region 构表基本资料，复制代替模板存放表
            tableflitting.Clear();
            // The unit is joined on both product id and conversion ratio, so the name shown
            // matches the ratio stored on the line. The left join keeps lines that have no unit
            // row.
            tableflitting = conn.ExDataTable("select a.商品名称,a.规格,a.原成本价,a.调拨单价,a.数量,a.商品编码,a.条形码,b.单位名称,a.备注 from flittingDetail a left join unit b on a.商品ID=b.UID and a.单位比率=b.换算比率 where 单据编号='" + listNum + "'");

            #endregion

            #region 设置模板信息
            System.Text.StringBuilder strBody = new StringBuilder();
            double totalNumber = 0;
            double dbreducedSumPrice = 0;
            double dbreducednumber = 0;
            double dbreducePrice = 0;
            foreach (DataRow dr in tableflitting.Rows)
            {
                string middleBodyTemplate = listTemplate;
                // Only non-empty quantities are added to the total.
                if (dr["数量"].ToString() != "")
                {
                    dbreducednumber = (double)dr["数量"];
                    totalNumber+=dbreducednumber;//对合数量进行累加
                }
                // The difference is (调拨单价 − 原成本价) × 数量. For example, (12.5 − 10) × 4 = 10.
                dbreducePrice = ((double)dr["调拨单价"] - (double)dr["原成本价"]) * (double)dr["数量"];
                dbreducedSumPrice += dbreducePrice;//调拨差价进行累加

                middleBodyTemplate = middleBodyTemplate.Replace("{detail_商品名称}", HttpUtility.HtmlEncode(dr["商品名称"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_编码}", HttpUtility.HtmlEncode(dr["商品编码"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_条形码}", HttpUtility.HtmlEncode(dr["条形码"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_单位}", HttpUtility.HtmlEncode(dr["单位名称"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_规格}", HttpUtility.HtmlEncode(dr["规格"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_原成本价}", ((double)dr["原成本价"]).ToString("C"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_数量}", dbreducednumber.ToString("0.00"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_调拨单价}", ((double)dr["调拨单价"]).ToString("C"));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_备注}", HttpUtility.HtmlEncode(dr["备注"].ToString()));
                middleBodyTemplate = middleBodyTemplate.Replace("{detail_调拨差价}", dbreducePrice.ToString("C"));
                
                strBody.Append(middleBodyTemplate);
            }
            #endregion

            // The totals are replaced after the pieces are joined, so their placeholders can sit
            // in the top or the bottom part.
            string str = topTemplate + strBody + bottomTemplate;

            str = str.Replace("{statistics_总数量}", totalNumber.ToString("0.00"));
            str = str.Replace("{statistics_总差价}", dbreducedSumPrice.ToString("C"));

            // The total difference is passed as plain number text to fn._金额小写转大写.
            str = str.Replace("{statistics_大写总差价}", fn._金额小写转大写(dbreducedSumPrice.ToString()));

            return str;
        }
    }
}

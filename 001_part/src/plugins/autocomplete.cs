/*
 * Answers an autocomplete query for the table named in tableName using the keyword in q. It writes
 * plain text with one match per line and fields joined by θ, and unauthenticated requests get a
 * login script instead. product searches through its units by 商品名称, 拼音码, 编码 and 条形码. depot
 * searches warehouses, narrowed to those the current user manages when the config switch is on.
 * Any other table is searched on three columns. Each branch ends the response after writing, so
 * the page's own markup never follows the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.OleDb;
using System.Text;
using System.Data;

namespace 进销存高级版.plugins
{
    public class autocomplete : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["login"] == null)
            {
                Response.Write("<script>" + msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx") + "</script>");
                Response.End();
                return;
            }
            string tableName = Request.QueryString["tableName"];
            string keyWord = Request.QueryString["q"];
            // The table name is placed straight into SQL, so anything other than letters, digits
            // and underscores ends the request with no results. The keyword is quoted, and
            // doubling its single quotes stops a quote in it from ending the literal.
            if (tableName != null && !System.Text.RegularExpressions.Regex.IsMatch(tableName, @"^\w+$"))
            {
                return;
            }
            string safeKeyWord = keyWord == null ? null : keyWord.Replace("'", "''");
            // These are the column names used by the depot and generic branches. The first is the
            // display column, swapped to 账号 for users.
            string[] field = new string[3] { "全称", "拼音码", "编码" };
            //如果是用户表的话.全称要用账号代替
            if (tableName == "users") field[0] = "账号";
            //产品表
            if (tableName == "product")
            {
                // An empty keyword writes nothing. A missing keyword (null) passes this check and
                // formats as empty, so like '%%' matches every row.
                if (keyWord != "")
                {
                    // Each line lists 商品名称, 拼音码, 编码, 条形码, 单位名称 and the unit id. The join on
                    // a.id=b.uid gives one line per unit of a product.
                    System.Data.DataTable dt = conn.ExDataTable(string.Format("select a.商品名称,a.拼音码,b.编码,b.条形码,b.单位名称,b.id from product a,unit b where (a.商品名称 like '%{0}%' or a.拼音码 like '%{0}%' or b.编码 like '%{0}%' or b.条形码 like '%{0}%') and a.id=b.uid", safeKeyWord));
                    StringBuilder sb = new StringBuilder();
                    foreach (DataRow r in dt.Rows)
                    {
                        sb.Append(r["商品名称"] + "θ" + r["拼音码"] + "θ" + r["编码"] + "θ" + r["条形码"] + "θ" + r["单位名称"] + "θ" + r["id"] + "\n");
                    }
                    Response.Write(sb.ToString());
                    Response.End();
                    return;
                }
            }
            else if (tableName == "depot")
            {
                //仓库
                DataTable dtp = conn.ExDataTable("select 仓库权限 from config");
                //是开启了权限 
                string q = "";
                if (dtp.Rows.Count > 0)
                {
                    // The first config row's 仓库权限 flag decides whether the warehouse list is
                    // narrowed; with no config row, no filter is added.
                    bool open_power = (bool)dtp.Rows[0][0];
                    if (open_power)
                    {
                        dtp.Clear();
                        //启用了权限查询
                        dtp = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                        if (dtp.Rows.Count > 0)
                        {
                            StringBuilder ssb = new StringBuilder();
                            foreach (DataRow r in dtp.Rows)
                            {
                                ssb.Append(r["仓库"] + ",");
                            }
                            // Drops the trailing comma. This is reached only when at least one row
                            // was appended, giving for example " and id in (3,7) ".
                            ssb.Remove(ssb.Length - 1, 1);
                            q += " and id in (" + ssb + ") ";
                        }
                    }
                }
                // Placeholders 1–3 are the field columns, 4 is the table and 5 is the optional id
                // filter. Unlike the other branches, this query runs even for an empty keyword.
                System.Data.DataTable dt = conn.ExDataTable(string.Format("select * from {4} where ({1} like '%{0}%' or {2} like '%{0}%' or {3} like '%{0}%') {5}", safeKeyWord, field[0], field[1], field[2], tableName, q));
                StringBuilder sb = new StringBuilder();
                foreach (DataRow r in dt.Rows)
                {
                    sb.Append(r[field[0]] + "θ" + r["拼音码"] + "θ" + r["编码"] + "θ" + r["id"] + "\n");
                }
                Response.Write(sb.ToString());
                Response.End();
                return;
            }
            else
            {
                if (keyWord != "")
                {

                    // Uses the same four-field line format as depot: display column, 拼音码, 编码, id.
                    System.Data.DataTable dt = conn.ExDataTable(string.Format("select * from {4} where {1} like '%{0}%' or {2} like '%{0}%' or {3} like '%{0}%'", safeKeyWord, field[0], field[1], field[2], tableName));
                    StringBuilder sb = new StringBuilder();
                    foreach (DataRow r in dt.Rows)
                    {
                        sb.Append(r[field[0]] + "θ" + r["拼音码"] + "θ" + r["编码"] + "θ" + r["id"] + "\n");
                    }
                    Response.Write(sb.ToString());
                    Response.End();
                }


            }
        }
    }
}

/*
 * Serves the depot list page through ajax calls chosen by the type query value. refresh returns
 * table rows for every depot with its class and managers, and delete removes the depots whose ids
 * arrive as a comma list. Both require a logged-in user with 仓库管理-查询, and delete also checks
 * 仓库管理-删除. A delete goes ahead only when no stock row in those depots has a non-zero 数量. Each
 * answer is written as the whole response and then ended.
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
namespace 进销存高级版.system
{
    public partial class depot : System.Web.UI.Page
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
            //***判断是否有权限
            if (!power.get(((LoginUser)Session["login"]).UserID, "仓库管理-查询"))
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            //****接收ajax
            string method = Request.QueryString["type"];
            // Any other type value falls through, and the page renders normally.
            if (method == "refresh")
            {
                Response.Write(createTD());
                Response.End();
            }
            else if (method == "delete")
            {
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">参数为ID数组</param>
        private string delete(string id)
        {
            //判断权限
            if (!power.get(((LoginUser)Session["login"]).UserID, "仓库管理-删除"))
            {
                return msgbox.show("您没有这个权限!");
            }
            // A value like "4,7" passes and "4;x" is refused. An empty id is not refused by this
            // test.
            if (!string.IsNullOrEmpty(id) && !Regex.IsMatch(id, "^\\d+(,\\d+)*$"))
            {
                return msgbox.show("删除失败!");
            }
            string msg = "";
            //判断仓库库里面还有没有数量大于0的库存
            if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 仓库 in ("+id+") and 数量<>0")>0)
            {
                msg = msgbox.show("删除失败!<br />仓库里面还有库存不为0");
                conn.WriteLog((LoginUser)Session["login"],"删除仓库数据失败");
                return msg;
            }            
            //判断SQL语句
            if (!string.IsNullOrEmpty(id))
            {
                // count is the number of depot rows removed, and that number goes into the log
                // message.
                int count = conn.ExecuteSQL("delete from depot where id in (" + id + ")");
                if (count > 0)
                {
                    msg = msgbox.show("删除成功!");
                    msg += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + count + "条仓库数据");
                }
                else
                {
                    msg = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除仓库数据失败");
                }
            }
            return msg;
        }
        /// <summary>
        /// 生成TD
        /// </summary>
        private string createTD()
        {
            // This is an inner join on depotclass, so a depot whose 类别 matches no class is left
            // out of the list.
            DataTable dt = conn.ExDataTable("select a.ID,a.全称,a.拼音码,a.编码,a.备注,b.全称 类别 from depot a,depotclass b where a.类别=b.id");
            if (dt.Rows.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                int i = 1;
                string id;
                foreach (DataRow dr in dt.Rows)
                {
                    // i starts at 1, so odd rows get only overRow and even rows also get row2,
                    // which alternates the row styling.
                    if (i % 2 == 1)
                    {
                        builder.Append("<tr class=\"overRow\">");
                    }
                    else
                    {
                        builder.Append("<tr class=\"row2 overRow\">");
                    }
                    id = dr["id"].ToString();
                    //checkbox
                    builder.Append("<td>");
                    // dataID holds the depot id read from the database row, so the checkbox can be
                    // tied back to its depot.
                    builder.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    builder.Append("</td>");
                    builder.Append("<td>");
                    // Every text cell is HTML-encoded before it is written into the markup.
                    builder.Append(HttpUtility.HtmlEncode(dr["全称"].ToString()));
                    builder.Append("</td>");
                    builder.Append("<td>");
                    builder.Append(HttpUtility.HtmlEncode(dr["拼音码"].ToString()));
                    builder.Append("</td>");
                    builder.Append("<td>");
                    builder.Append(HttpUtility.HtmlEncode(dr["编码"].ToString()));
                    builder.Append("</td>");
                    builder.Append("<td>");
                    builder.Append(HttpUtility.HtmlEncode(dr["类别"].ToString()));
                    builder.Append("</td>");
                    builder.Append("<td>");
                    builder.Append(HttpUtility.HtmlEncode(getManager(dr["id"].ToString())));
                    builder.Append("</td>");
                    builder.Append("<td>");
                    builder.Append(HttpUtility.HtmlEncode(dr["备注"].ToString()));
                    builder.Append("</td>");
                    builder.Append("</tr>");
                    i++;
                }
                return builder.ToString();
            }
            return "";
        }
        /// <summary>
        /// 取管理员账号
        /// </summary>
        /// <param name="id">仓库ID</param>
        private string getManager(string id)
        {
            // Runs one query per depot and joins the manager accounts with commas, then removes
            // the trailing comma. For example, three accounts become "a,b,c", and no managers
            // gives an empty string.
            if (id == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select a.账号 from users a,depotManager b where b.仓库="+id+" and a.id = b.管理员");
            StringBuilder builder = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                builder.Append(dr["账号"] + ",");
            }
            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 1, 1);
            }
            return builder.ToString();
        }
    }
}

/*
 * Serves the warehouse-category tree stored in depotclass. Each row's 上级 holds its parent id, and
 * 0 marks the top level. After the login check and the 仓库类别管理-查询 check, type=refresh returns table
 * rows that createTD builds from the root down. type=delete removes the listed ids together with
 * all their descendants through the recursive _delete. Both answers are written straight to the
 * response, and the request ends there.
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

namespace 进销存高级版.system
{
    public partial class depotClass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return; 
            }
            bool blcheck = power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-查询");
            if (blcheck == false)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return; 
            }
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {

                Response.Write(createTD("0", 0));
                Response.End();
                return;

            }
            else if (type == "delete")
            {
                string delID = Request.QueryString["deleteID"];
                Response.Write(delete(delID));
                Response.End();
                return;
            }
        }

        #region 删除
        private string delete(string id)
        {
            // Deleting needs its own permission on top of the view permission checked in
            // Page_Load.
            bool blcheck = power.get(((LoginUser)Session["login"]).UserID, "仓库类别管理-删除");
            if (blcheck == false)
            {
                return msgbox.show("您没有这个权限!");
            }
            string js = "";
            if (!string.IsNullOrEmpty(id))
            {
                //否则迭代出来所有的子集全部删除
                int i = 0;
                // Non-numeric entries are skipped, so "3, x,5" deletes the subtrees of 3 and 5. i
                // adds up every row removed, descendants included.
                string[] strs = id.Split(',');
                for (int j = 0; j < strs.Length; j++)
                {
                    int delId;
                    if (int.TryParse(strs[j].Trim(), out delId))
                    {
                        i += _delete(delId.ToString());
                    }
                }
                // An empty or null id list returns an empty string and writes no log.
                if (i > 0)
                {
                    js = msgbox.show("删除成功!受影响数据" + i + "条。");
                    js += 进销存高级版.js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条仓库类别数据");
                }
                else
                {
                    js = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除仓库类别数据失败");
                }
            }
            return js;
        }
        /// <summary>
        /// Children are deleted before their parent, depth first. The return value is the number of
        /// rows removed: a category with two leaf children returns 3.
        /// </summary>
        private int _delete(string id)
        {
            int r = 0;
            DataTable dt = conn.ExDataTable("select id from depotclass where 上级 = " + id);
            foreach (DataRow dr in dt.Rows)
            {
                r +=  _delete(dr["id"].ToString());
            }
            //每迭代一次就删除当前记录
            r += conn.ExecuteSQL("delete from depotclass where id=" + id);
            return r;
        }
        #endregion

        #region 展开数据
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="uid">根据uid查询其下级项目</param>
        /// <param name="kg">空格数量</param>
        /// <returns>返回拼接好的表格代码</returns>
        private string createTD(string uid, int kg)
        {
            DataTable dt = conn.ExDataTable("select * from depotclass where 上级=" + uid);
            string k = "";
            if (dt.Rows.Count > 0)
            {
                for (int n = 0; n < kg; n++)
                {
                    k += "&nbsp;";
                }
                StringBuilder table = new StringBuilder();
                int j = 1; 
                // Top-level rows keep kg at 0 and are drawn as plain text. Each deeper call adds
                // one: createTD(child, 0) draws at kg 1 with 16px padding, and the next level
                // draws at 32px.
                if (uid == "0")
                {
                    kg = 0;
                }
                else
                {
                    kg++;
                }
                string ImageUrl;
                string id;
                foreach (DataRow dr in dt.Rows)
                {
                    table.Append("<tr class='overRow'>");
                    //拿到ID
                    id = dr["id"].ToString();
                    table.Append("<td>");
                    table.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    table.Append("</td>");
                    if (kg == 0)
                    {
                        table.Append("<td>");
                            table.Append("<span>" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                        table.Append("</td>");
                    }
                    else
                    {
                        //进行判断  此点作为一个节点
                        table.Append("<td>");
                        ImageUrl = "";
                        //判断是否是最后一条数据
                        if (j == dt.Rows.Count)
                        {
                            ImageUrl = "tv0.gif";
                        }
                        else
                        {
                            ImageUrl = "tv1.gif";
                        }
                        table.Append("<img src=\"../images/" + ImageUrl + "\" style=\"float:left;padding-left:" + kg * 16 + "px;padding-right:2px\">" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                       table.Append("</td>");
                    }

                    table.Append("<td>");
                    table.Append(HttpUtility.HtmlEncode(dr["拼音码"].ToString()));
                    table.Append("</td>");
                    table.Append("<td>");
                    table.Append(HttpUtility.HtmlEncode(dr["编码"].ToString()));
                    table.Append("</td>");



                    //控制表格的结束
                    table.Append("</tr>");
                    table.Append("\n\r");

                    // Each row's subtree is appended right after it, so the table lists categories
                    // in pre-order with children under their parent.
                    table.Append(createTD(id, kg));
                    j++;
                }
                return table.ToString();
            }
            
            return "";
        }
        #endregion
    }
}

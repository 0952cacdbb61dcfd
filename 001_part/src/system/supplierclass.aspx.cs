/*
 * Shows and deletes trading-partner categories kept as a tree in supplierclass. Each row's 上级
 * holds its parent id, and the roots hang under -1 for 客户 and -2 for 供货商. createTD walks the tree
 * recursively to emit indented rows in parent-then-children order, and refresh renders the -1
 * branch followed by the -2 branch. delete validates the selected ids and refuses while any
 * supplier uses one of those categories or their descendants; otherwise it removes each category
 * with _delete, which deletes children before their parents. Access is gated by a login and the 查询
 * and 删除 permissions.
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
namespace 进销存高级版.system
{
    public partial class supplierclass : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            #region 检查是否登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            #endregion

            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "来往单位类别管理-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                // Both root branches are rendered into one response, the 客户 branch first.
                string td = createTD("-1", 0);
                td += createTD("-2", 0);
                Response.Write(td);
                Response.End();
                return;
            }
            else if (type == "delete")
            {
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
            }
        }

        #region 删除数据
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="id">要删除的id</param>
        /// <returns>结果</returns>
        private string delete(string id)
        {
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "来往单位类别管理-删除");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            string str = "";
            string classIds = id;
            if (!string.IsNullOrEmpty(id))
            {
                int checkId;
                // Each part must be an integer before it is used in SQL, and the first bad part
                // fails the whole request.
                foreach (string part in id.Split(','))
                {
                    if (!int.TryParse(part, out checkId))
                    {
                        return msgbox.show("删除失败!");
                    }
                    // The results of tree.returnID for each part are appended. For example,
                    // classIds grows from "5" to "5,6,7" when 6 and 7 are returned for 5.
                    foreach (string sub in tree.returnID(part, "supplierclass", "上级")) { classIds += "," + sub; }
                }
            }
            // Deletion is refused if any supplier still uses one of the listed categories or one of
            // their descendants that _delete also removes.
            if ((int)conn.ExecuteScalarSQL("select count(*) from supplier where 类别 in ("+classIds+")") > 0)
            {
                str = msgbox.show("删除失败!<br />类别下面还有数据");
                conn.WriteLog((LoginUser)Session["login"], "删除来往单位类别数据失败");
                return str;
            }
            if (!string.IsNullOrEmpty(id))
            {
                int i = 0;
                string[] ids=id.Split(',');
                // Each listed id is removed together with its subtree, and the affected rows are
                // summed into i for the message and the log.
                for(int k=0;k<ids.Length;k++){
                      i+= _delete(ids[k]);
                }
                if (i > 0)
                {
                    str = msgbox.show("删除成功!受影响数据"+i+"条。");
                    str += js.frames_refresh();//局部刷新当前表格
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条来往单位类别数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除来往单位类别数据失败");
                }
            }
            return str;
        }
        #endregion


        #region 循环删除
        /// <summary>
        /// 删除来往单位类别及其下级类别
        /// </summary>
        /// <param name="id">删除的id</param>
        /// <returns>int删除的行数</returns>
        private int _delete(string id)
        {
            int i = 0;
            // Children are found through 上级 and deleted first, depth-first, before the category
            // itself.
            DataTable dt = conn.ExDataTable("select id from supplierclass where 上级 = "+id);
            foreach (DataRow row in dt.Rows)
            {
               i+= _delete(row["id"].ToString());
            }
            // Category 5 with two childless children 6 and 7 returns 1+1+1 = 3. When a selected id
            // is also a descendant of another selected id, whichever call runs second finds the
            // row gone and adds 0.
            i += conn.ExecuteSQL("delete from supplierclass where id=" + id);
            return i;
        }
        #endregion

        #region 生成行
        /// <summary>
        /// 生成行
        /// </summary>
        /// <returns>生成的行字符串</returns>
        private string createTD(string uid,int kg)
        {
            string s = "";
            DataTable dt = conn.ExDataTable("select * from supplierclass where 上级=" + uid);
            if (dt.Rows.Count > 0)
            {
                for (int t = 0; t < kg; t++)
                {
                    s += "&nbsp;";
                }

                StringBuilder sb = new StringBuilder();
                int i = 1;
                // kg is the depth used for indentation. A uid of 0 resets it to 0 and any other
                // parent raises it by one, so rows directly under -1 or -2 are at depth 1 and
                // their children at depth 2.
                if (uid == "0")
                {
                    kg = 0;
                }
                else
                {
                    kg++;
                }

                // Only the two root calls emit a header row that names the branch.
                if (uid == "-1")
                {
                    sb.Append("<tr class=\"client\">");
                    sb.Append("<td>&nbsp</td>");
                    sb.Append("<td colspan=\"3\">");
                    sb.Append("客户");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                }
                else if (uid == "-2")
                {
                    sb.Append("<tr class=\"supplier\">");
                    sb.Append("<td>&nbsp</td>");
                    sb.Append("<td colspan=\"3\">");
                    sb.Append("供货商");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                }
                string _id;
                foreach (DataRow row in dt.Rows)
                {
                    // Rows directly under -1 get overRow1, and rows directly under -2 get
                    // overRow2.
                    if (uid == "-1")
                    {
                        sb.Append("<tr class='overRow1'>");
                    }
                    else if (uid == "-2")
                    {
                        sb.Append("<tr class='overRow2'>");
                    }

                    _id = row["id"].ToString();
                    sb.Append("<td>");
                    sb.Append("<input id=\"Checkbox" + _id + "\" type=\"checkbox\" dataID=\"" + _id + "\" class='checkbox'/>");
                    sb.Append("</td>");

                    sb.Append("<td>");
                    if (kg == 0)
                    {
                        sb.Append("<span>" + HttpUtility.HtmlEncode(row["全称"].ToString()) + "</span>");
                    }
                    else
                    {
                        string _img="";
                        // i counts siblings from 1, so it equals Rows.Count on the last sibling.
                        // That row gets tv0.gif, and the others get tv1.gif.
                        if (i == dt.Rows.Count)
                        {
                            _img = "tv0.gif";
                        }
                        else
                        {
                            _img = "tv1.gif";
                        }
                        // Left padding is kg*16 px, so a row at depth 3 is indented 48px.
                        sb.Append("<img src=\"../images/" + _img + "\" style=\"float:left;padding-left:"+kg * 16+"px;padding-right:2px\">" + HttpUtility.HtmlEncode(row["全称"].ToString()) + "</span>");
                    }
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["拼音码"].ToString()));
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["编码"].ToString()));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sb.Append("\n\r");

                    // Recursing right after each row places that row's subtree directly beneath
                    // it. kg is passed on and raised again inside the child call.
                    sb.Append(createTD(_id,kg));
                    i++;
                }
                return sb.ToString();
            }
            // A parent with no children contributes nothing, which ends the recursion.
            return "";
        }
        #endregion
    }
}

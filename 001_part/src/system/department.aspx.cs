/*
 * Serves the department list page and its two background requests. After the login and
 * view-permission checks, type=refresh returns the department tree as HTML table rows, and
 * type=delete removes the checked departments together with everything below them. createTD walks
 * the 上级 parent column recursively from the root value "0" and writes each row followed at once by
 * its descendants, so rows come out in depth-first pre-order. Both branches write their result
 * directly and end the response instead of rendering the page.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;


using 进销存高级版;
namespace 进销存高级版.system
{
    public partial class department : System.Web.UI.Page
    {
       
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            // Without a session the only output is a login-redirect script, and returning here
            // keeps the refresh and delete branches from running.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            // Viewing rights gate every request type; delete also checks its own right on top of
            // this one.
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "部门管理-查询");
            if (hasPower == false)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            String type = Request.QueryString["type"];
            if (type == "refresh")
            {
                // "0" is the 上级 value of top-level departments, so starting there renders the
                // whole tree.
                string a = createTD("0", 0);
                Response.Write(a);
                Response.End();
                return;
            }
            if (type == "delete")
            {
                // deleteID may hold several ids joined by commas, such as "3,7,12".
                String id = Request.QueryString["deleteID"];
                String msg = delete(id);
                Response.Write(msg);
                Response.End();
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">多个id用","分割</param>
        /// <returns></returns>
        private String delete(String id)
        {
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "部门管理-删除");
            if (hasPower == false)
            {
                return msgbox.show("您没有这个权限!");
            }
            String msg = "";
            // An empty or missing id list skips deletion and returns an empty message, so nothing
            // is logged.
            if (!String.IsNullOrEmpty(id))
            {
                int j = 0;
                String[] ids = id.Split(',');
                foreach (String a in ids)
                {
                    // An id that fails to parse adds 0. An id repeated in the list, or a child
                    // listed after its parent, finds its rows already gone and adds what
                    // ExecuteSQL reports for that.
                    j += _delete(a);
                }
                // Any non-zero total counts as success, even if some listed ids removed nothing.
                if (j > 0)
                {
                    msg = msgbox.show("删除成功!受影响数据" + j + "条。");
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + j + "条部门数据");
                    msg += js.frames_refresh();
                }
                else
                {
                    msg = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除部门数据失败");
                }
            }
            return msg;
        }
        /// <summary>
        /// 删除一条部门和其下级
        /// </summary>
        /// <param name="id"></param>
        /// <returns>删除成功的条数</returns>
        private int _delete(String id)
        {
            // Every descendant is deleted before its parent. For department 5 with children 7 and
            // 8, where 7 has child 9, the deletes run for 9, 7, 8 and then 5.
            int j = 0;
            int parsedId;
            // A bad id contributes 0, and only a parsed integer is placed in the SQL text.
            if (!int.TryParse(id, out parsedId))
            {
                return 0;
            }
            DataTable dt_children = conn.ExDataTable("select id from department where 上级 = " + parsedId);
            foreach (DataRow _d in dt_children.Rows)
            {
                j += _delete(_d["id"].ToString());
            }
            j += conn.ExecuteSQL("delete from department where id=" + parsedId);
            return j;
        }
        private String createTD(String uid,int kg)
        {
            DataTable _dt = conn.ExDataTable("select * from department where 上级=" + uid);
            
            String msg = "";
            if (_dt.Rows.Count > 0)
            {
                for (int i = 0; i < kg; i++)
                {
                    msg += "&nbsp;";
                }
                StringBuilder tr = new StringBuilder();
                int j = 1;
                // kg becomes the depth of the rows being built. Top-level rows get 0, their
                // children get 1 (createTD(id, 0) with uid not "0"), grandchildren get 2, and so
                // on.
                if (uid == "0")
                {
                    kg = 0;
                }
                else
                {
                    kg = kg+1;
                }
                foreach (DataRow ph in _dt.Rows)
                {
                    tr.Append("<tr class='overRow'>");
                    String id = ph["id"].ToString();
                    tr.Append("<td>");
                    tr.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    tr.Append("</td>");
                    tr.Append("<td>");
                    if (kg == 0)
                    {
                        // Text columns are HTML-encoded, so a < or & in a name shows as text
                        // rather than markup.
                        tr.Append("<span>" + HttpUtility.HtmlEncode(ph["全称"].ToString()) + "</span>");
                    }
                    else
                    {
                        string img = "";
                        // j counts from 1, so equality marks the last sibling. That row gets
                        // tv0.gif, and earlier siblings get tv1.gif; indentation is 16px per
                        // level, for example 32px at depth 2.
                        if (j == _dt.Rows.Count)
                        {
                            img = "tv0.gif";
                        }
                        else
                        {
                            img = "tv1.gif";
                        }
                        tr.Append("<img src=\"../images/" + img + "\" style=\"float:left;padding-left:" + (kg * 16) + "px;padding-right:2px\">" + HttpUtility.HtmlEncode(ph["全称"].ToString()) + "</span>");
                    }
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["拼音码"].ToString()));
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["编码"].ToString()));
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["负责人"].ToString()));
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["传真"].ToString()));
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["电话号码"].ToString()));
                    tr.Append("</td>");
                    tr.Append("<td>");
                    tr.Append(HttpUtility.HtmlEncode(ph["备注"].ToString()));
                    tr.Append("</td>");
                    tr.Append("</tr>");
                    tr.Append("\n\r");
                    // The child rows are appended straight after their parent's row, which places
                    // each subtree under its parent.
                    tr.Append(createTD(id,kg));
                    j++;
                }

                return tr.ToString();
            }
            else
            {
                return "";
            }
        }
    }
}

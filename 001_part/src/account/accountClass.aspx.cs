/*
 * Serves a page that lists account categories as an indented tree of HTML table rows and deletes
 * categories along with everything beneath them. Page_Load first requires a logged-in session and
 * the query permission. It then answers one of two query types and ends the response: "refresh"
 * writes the rows for the whole tree, and "delete" writes the result script of a deletion.
 * createTD and _delete both follow the 上级 column from parent to child recursively. createTD emits
 * each row followed at once by its subtree, while _delete removes the children before their
 * parent.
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


namespace 进销存高级版.account
{
    public partial class accountClass : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // Refresh and delete answers are fragments fetched by query string, so caching is
            // turned off to make each request reach the server.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // Without a login only the alert script is registered and nothing else runs, including
            // the permission lookup that casts the session value.
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool canSearch = power.get(((LoginUser)(Session["login"])).UserID, "财务类别管理-查询");
            if (!canSearch)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            // Any other or missing type falls through and the page renders normally.
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                // Parent value "0" selects the top-level categories, and indentation starts at
                // zero.
                Response.Write(createTD("0", 0));
                Response.End();
                return;
            }
            if (type == "delete")
            {
                // deleteID may list several ids separated by commas, for example "4,7".
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
            }
        }
        /// <summary>
        /// Checks the delete permission separately from the page's query permission. A null or
        /// empty id returns an empty string, with no message and no log entry.
        /// </summary>
        private string delete(string id)
        {
            bool canDelete = power.get(((LoginUser)(Session["login"])).UserID, "财务类别管理-删除");
            if (!canDelete)
            {
                return msgbox.show("您没有这个权限!");
            }
            string str = "";
            if (!string.IsNullOrEmpty(id))
            {
                int i = 0;
                string[] ar = id.Split(',');
                for (int k = 0; k < ar.Length; k++)
                {
                    // Each item's count includes its descendants, and an item that is not an
                    // integer adds 0.
                    i += _delete(ar[k]);
                }
                // A total of 0 means nothing matched, for example when every id was non-numeric or
                // already gone.
                if (i > 0)
                {
                    str = msgbox.show("删除成功!受影响数据" + i + "条。");
                    str += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条账务类别数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除账务类别数据失败");
                }
            }
            return str;
        }

        /// <summary>
        /// Deletes depth-first and returns the sum of the values conn.ExecuteSQL returned for this
        /// row and all its descendants. For example, id 4 with children 9 and 10 and no
        /// grandchildren adds 1 for 9, 1 for 10 and 1 for 4, giving 3. The TryParse guard means
        /// only integer text is placed into the SQL below.
        /// </summary>
        private int _delete(string id)
        {
            int sum = 0;
            int classId;
            if (!int.TryParse(id, out classId))
            {
                return sum;
            }
            DataTable dt = conn.ExDataTable("select id from accountclass where 上级 = " + id);
            foreach (DataRow dr in dt.Rows)
            {
                sum += _delete(dr["id"].ToString());
            }

            // The parent is removed only after its children, so every descendant is visited
            // through the 上级 lookup above before the parent row disappears.
            sum += conn.ExecuteSQL("delete from accountclass where id=" + id);
            return sum;
        }
        /// <summary>
        /// Returns the rows for all children of uid, each followed directly by its own subtree, so
        /// the output is in pre-order. An empty string is returned when there are no children, and
        /// this ends the recursion. kg is the depth used for indentation.
        /// </summary>
        private string createTD(string uid, int kg)
        {
            
                DataTable dt = conn.ExDataTable("select * from accountclass where 上级=" + uid);
           
               
                string str = "";
                if (dt.Rows.Count > 0)
                {
                    for (int ig = 0; ig < kg; ig++)
                    {
                        str += "&nbsp;";
                    }

                    int i = 1;
                    string canEdit="";
                    StringBuilder sb = new StringBuilder();

                    // Trace: createTD("0",0) keeps kg at 0 for top-level rows. A top-level row 5
                    // then calls createTD("5",0), which raises kg to 1 for a 16px indent. Its
                    // children call createTD with 1, which gives 2 and 32px.
                    if (uid =="0")
                    {
                        kg = 0;
                    }
                    else
                    {
                        kg++;
                    }
                    string id;
                    string temp;
                    foreach (DataRow dr in dt.Rows)
                    {
                       
                        // The attributes are rebuilt for every row. Rows without the 删除 flag get a
                        // disabled checkbox. The casts need non-null bool columns, and a DBNull
                        // value would throw InvalidCastException.
                        canEdit = "";
                        if ((bool)dr["删除"])
                        {
                            canEdit += " canDelete='true'";
                        }
                        else 
                        {   
                            canEdit += "  disabled=\"disabled\"";               
                        }
                        if ((bool)dr["修改"])
                        {
                            canEdit += " canEdit='true'";
                        }
                        sb.Append("<tr class='overRow'>");
                        id = dr["id"].ToString();
                        sb.Append("<td>");
                        sb.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'" + canEdit + " />");
                        sb.Append("</td>");
                        sb.Append("<td>");
                        if (kg == 0)
                        {
                            sb.Append("<span>" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                        }
                        else 
                        { 
                            temp="";
                            // i is 1-based, so it equals the row count only on the last sibling,
                            // which gets tv0.gif. Every other sibling gets tv1.gif.
                            if (i == dt.Rows.Count)
                            {
                                temp = "tv0.gif";
                            }
                            else
                            {
                                temp = "tv1.gif";
                            }
                         // The left padding grows by 16px per level, for example 32px at kg = 2.
                         sb.Append("<img src=\"../images/"+ temp +"\" style=\"float:left;padding-left:" + kg * 16 + "px;padding-right:2px\">" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                        }                       
                        sb.Append("</td>");
                        sb.Append("<td>");
                        sb.Append(HttpUtility.HtmlEncode(dr["拼音码"].ToString()));
                        sb.Append("</td>");
                        sb.Append("<td>");
                        sb.Append(HttpUtility.HtmlEncode(dr["编码"].ToString()));
                        sb.Append("</td>");
                        sb.Append("</tr>");
                        sb.Append("\n\r");
                        // Recursing right after the row places the children directly under their
                        // parent, at the depth in kg.
                        sb.Append(createTD(id,kg));
                       i++;
                    }
                    return sb.ToString();
                }
                return "";
        }
    }
}

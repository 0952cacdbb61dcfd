/*
 * Lists permission groups and deletes them on request, after a login check and the 权限组管理-查询
 * permission. type=refresh writes the group rows, and type=delete removes a comma-separated set of
 * groups. Deletion needs 权限组管理-删除. It is refused if it would remove every group or if any user is
 * assigned to one of the groups. Otherwise the groups and their UserPower rows are deleted and the
 * action is logged.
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
    public partial class powerGroup : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "权限组管理-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            // Both branches write a fragment and call Response.End, which stops the page so none
            // of its own markup is sent.
            if (type == "refresh")
            {
                Response.Write(createTD());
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
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "权限组管理-删除");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            // id is a list such as "2,5". Every part must parse as an integer before the list goes
            // into the IN clauses, so one bad part fails the whole request.
            string[] s = id.Split(',');
            string str = "";
            int checkId;
            foreach (string part in s)
            {
                if (!int.TryParse(part, out checkId))
                {
                    return msgbox.show("删除失败!");
                }
            }
            // s.Length counts list entries, repeats included. With 3 groups, deleting "2,3" leaves
            // 3-2 = 1 and passes, while deleting all three gives 0 and is refused. A repeated id
            // is counted twice.
            if ((int)conn.ExecuteScalarSQL("select count(*) from UserPowerGroup")-s.Length<1)
            {
                str = msgbox.show("删除失败!<br />最少要保留一个权限组");
                conn.WriteLog((LoginUser)Session["login"], "删除权限组数据失败");
                return str;
            }
            // Any user whose 权限组 refers to one of the listed groups blocks the whole delete.
            if ((int)conn.ExecuteScalarSQL("select count(*) from users where 权限组 in ("+id+")") > 0)
            {
                str = msgbox.show("删除失败!<br />有用户在使用这个权限组");
                conn.WriteLog((LoginUser)Session["login"], "删除权限组数据失败");
                return str;
            }
            if (!string.IsNullOrEmpty(id))
            {
                // The groups are removed first and then their UserPower rows. The count i reported
                // and logged covers only UserPowerGroup rows.
                int i = conn.ExecuteSQL("delete from UserPowerGroup where id in (" + id + ")");
                conn.ExecuteSQL("delete from UserPower where groupid in (" + id + ")");
                if (i > 0)
                {
                    str = msgbox.show("删除成功!受影响的数据"+i+"条");
                    str += js.frames_refresh();//局部刷新当前表格
                    conn.WriteLog((LoginUser)Session["login"],"成功删除"+i+"条权限组数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除权限组数据失败");
                }
            }
            return str;
        }
        #endregion

        #region 生成行
        /// <summary>
        /// 生成行
        /// </summary>
        /// <returns>生成的行字符串</returns>
        private string createTD()
        {
            DataTable dt = conn.ExDataTable("select * from UserPowerGroup");
            if (dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                int i = 1;
                string _id;
                foreach (DataRow row in dt.Rows)
                {
                    // Odd rows get overRow, and even rows get row2 overRow.
                    if (i % 2 == 1)
                    {
                        sb.Append("<tr class=\"overRow\">");
                    }
                    else
                    {
                        sb.Append("<tr class=\"row2 overRow\">");
                    }
                    _id = row["id"].ToString();
                    sb.Append("<td>");
                    // Each checkbox carries the group id in both its element id and its dataID
                    // attribute.
                    sb.Append("<input id=\"Checkbox"+_id+"\" type=\"checkbox\" dataID=\""+_id+"\" class='checkbox'/>");
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["GroupName"].ToString()));
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["caption"].ToString()));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    i++;
                }
                return sb.ToString();
            }
            else { 
                // With no groups, an empty string is returned.
                return ""; 
            }

        }
        #endregion
    }
}

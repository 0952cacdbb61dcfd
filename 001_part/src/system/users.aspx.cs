/*
 * Serves the employee list. A first load builds TreeView1 from the department table. Requests with
 * a type value return fragments. type=refresh builds a filter, either from a department id
 * expanded to that department and all its descendants or from a LIKE on a listed column, and
 * returns one page of users rows from createTD. type=getSelect returns the option list of
 * searchable columns, and type=delete removes the chosen users. Every branch first requires
 * Session["login"] and the 员工管理-查询 permission.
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
    public partial class users : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return; 
            }
            bool blcheck = power.get(((LoginUser)Session["login"]).UserID, "员工管理-查询");
            if (blcheck == false)
            {
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return; 
            }
            string type = Request.QueryString["type"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                //拿到数据为空的时候
                if (string.IsNullOrEmpty(pagesize)) { pagesize = "15"; }
                if (string.IsNullOrEmpty(page)) { page = "1"; }
                if (page == "0")
                {
                    page = "1";
                }
                string sqlStr = "";
                //如果是查询所属部门
                if (whereName == "id")
                {
                    // With whereName "id" and an empty where, sqlStr stays empty and every user is
                    // listed. A non-numeric department id becomes 0.
                    if (where != "")
                    {
                        int depId;
                        int.TryParse(where, out depId);
                        where = depId.ToString();
                        // Example: department 2 with children 5 and 9 gives "2," + "5,9,", and
                        // removing the trailing comma leaves "2,5,9".
                        string departmentid = where + "," + getIdStr(where);
                        departmentid = departmentid.Remove(departmentid.Length - 1, 1);
                        sqlStr = " 所属部门 in (" + departmentid + ")";
                    }
                }
                else if (where != "" && Array.IndexOf(进销存高级版.table.GetShowCor("users").Split(','), whereName) >= 0)
                {
                    sqlStr = "[" + (whereName ?? "").Replace("]", "]]") + "] like '%" + (where ?? "").Replace("'", "''") + "%'";
                }
                else
                {
                    sqlStr = "";
                }
                Response.Write(createTD("users", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, sqlStr));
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
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                //一开始加载时就读取树
                this.loadTree("0", null);
            }
        }

        #region 返回员工表查询的条件下拉框
        /// <summary>
        /// 选择查询的条件
        /// </summary>
        /// <returns>返回选择的条件</returns>
        private string getSearchDr()
        {
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='users' and 是否显示=1  order by 排序");
            StringBuilder whereStr = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // 所属部门 is left out of the options because filtering by department goes through
                // whereName "id".
                if (dr["字段名"].ToString() != "所属部门")
                    whereStr.Append("<option value=\"" + HttpUtility.HtmlEncode(dr["字段名"].ToString()) + "\">" + HttpUtility.HtmlEncode(dr["显示名"].ToString()) + "</option>");
            }

            return whereStr.ToString();
        }
        #endregion

        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id">要删除的ID集合,以逗号分隔</param>
        private string delete(string id)
        {
            string userid = ((LoginUser)Session["login"]).UserID;
            bool blcheck = power.get(userid, "员工管理-删除");
            if (blcheck == false)
            {
                return msgbox.show("您没有这个权限!");
            }
            string js = "";
            if (!string.IsNullOrEmpty(id))
            {
                // Each id is parsed to an integer, so non-numeric entries become 0: "3,abc" turns
                // into "3,0".
                string[] ids = id.Split(',');
                for (int p = 0; p < ids.Length; p++)
                {
                    int n;
                    int.TryParse(ids[p].Trim(), out n);
                    ids[p] = n.ToString();
                }
                id = string.Join(",", ids);

                // The current user's own row and the account admin are excluded from the delete,
                // whatever ids are sent.
                string sql = string.Format("delete from users where id in ("+id+") and id<>" + userid + " and 账号<>'admin' ");
                int i = conn.ExecuteSQL(sql);
                if (i > 0)
                {
                    js = msgbox.show("删除成功!受影响数据" + i + "条。");
                    js += 进销存高级版.js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条员工数据");
                }
                else
                {
                    js = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除员工数据失败");
                }
            }
            return js;
        }
        #endregion

        #region 生成表
        /// <summary>
        /// 生成表
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="fldName">主键名</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="pageIndex">页号</param>
        /// <param name="orderType">true倒序</param>
        /// <param name="strWhere">查询条件无where，id>10 and id<20</param>
        /// <returns>返回表</returns>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int total;
            tableStr ts = 进销存高级版.table.GetTable("users", true);
            // The key is prepended, so column 0 of every row is id; the cell loop starts at 1 and
            // skips it.
            ts.DataStr = "id," + ts.DataStr;//在条件data中追加主键数据,后面无逗号,因为已经返回了字段集合
            DataTable dt = page.pagination(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out total);
            StringBuilder table = new StringBuilder();
            string dataStr = ts.DataStr;
            string[] str;
            int i;
            str = dataStr.Split(',');
            i = str.Length;
            string id;
            DataTable dt1;
            table.Append(ts.ThStr);
            dt1 = conn.ExDataTable("select 显示宽度 from tableset where 表名='users' and 是否显示=1 order by 排序 asc");
            if (dt.Rows.Count > 0)
            {
                for (int m = 0; m < dt.Rows.Count; m++)
                {
                    table.Append("<tr class='overRow'>");
                    //拿到ID
                    id = dt.Rows[m]["id"].ToString();
                    table.Append("<td>");
                    table.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    table.Append("</td>");

                    for (int n = 1; n < i; n++)
                    {
                        // Width row n-1 is paired with data column n by position, so both lists
                        // must follow the same column order.
                        table.Append("<td><div class=\"cutDiv\" style=\"width:" + dt1.Rows[n - 1][0] + "px\">");
                        if (str[n] == "权限组")
                        {
                            table.Append(HttpUtility.HtmlEncode(getPowerName(dt.Rows[m][n].ToString())));
                        }
                        else if (str[n] == "所属部门")
                        {
                            table.Append(HttpUtility.HtmlEncode(getDepartmentName(dt.Rows[m][n].ToString())));
                        }
                        else if (str[n] == "允许登录")
                        {
                            // The cell value becomes part of the image name, so a boolean true
                            // gives cbTrue.gif.
                            table.Append("<img src=\"../images/cb" + dt.Rows[m][n] + ".gif\"></img>");
                        }
                        else if (str[n] == "出生日期")
                        {
                            if (dt.Rows[m][n].ToString() == "")
                            {
                                table.Append("");
                            }
                            else
                            {
                                table.Append(((DateTime)dt.Rows[m][n]).ToString("yyyy-MM-dd"));
                            }
                        }
                        else if (str[n] == "密码")
                        {
                            // Passwords are never shown; every row shows the same mask.
                            table.Append("******");
                        }
                        else
                        {
                            table.Append(HttpUtility.HtmlEncode(dt.Rows[m][n].ToString()));
                        }
                        table.Append("</div></td>");
                    }
                    //控制表格的结束
                    table.Append("</tr>");
                    table.Append("\n\r");
                }
            }
            else
            {
                table.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }

            // The total from page.pagination is appended after a <RecordCount> marker that follows
            // the rows.
            table.Append("<RecordCount>" + total);
            return table.ToString();
        }

        /// <summary>
        /// 根据ID得到权限组名称
        /// </summary>
        /// <param name="ID">权限组ID</param>
        /// <returns>返回权限组名称</returns>
        private string getPowerName(string ID)
        {
            // An empty id returns an empty name without running a query.
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select groupName from userPowerGroup where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// 根据ID得到部门名称
        /// </summary>
        /// <param name="ID">部门ID</param>
        /// <returns>返回部门名称</returns>
        private string getDepartmentName(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from department where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
        #endregion

        #region 树形菜单
        /// <summary>
        /// 加载树
        /// </summary>
        /// <param name="uid">依 UID查询相对的下级项目</param>
        /// <param name="treeNode"></param>
        private void loadTree(string uid, TreeNode treeNode)
        {
            // Only the call with uid "0" adds the "全部分类" root with value "all". Top-level
            // departments hang under Nodes[0] and deeper ones under their parent node.
            DataTable dt = conn.ExDataTable("select * from department where 上级=" + uid);
            if (uid == "0")
            {
                //要显示树型自己创建一个
                this.TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }

            foreach (DataRow dr in dt.Rows)
            {
                TreeNode node = new TreeNode();
                node.Text = HttpUtility.HtmlEncode(dr["全称"].ToString());
                node.Value = dr["id"].ToString();
                node.NavigateUrl = "javascript:treeSelect(" + node.Value + ");";
                if (treeNode == null)
                {
                    this.TreeView1.Nodes[0].ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }
                else
                {
                    treeNode.ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }
            }

        }

        /// <summary>
        /// 得到所有根据UID得到下级编码的字符
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        private string getIdStr(string uid)
        {
            // Returns every descendant id in pre-order, each followed by a comma, or an empty
            // string for a department without children.
            DataTable dt = conn.ExDataTable("select id from department where 上级=" + uid);
            StringBuilder id = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                id.Append(dr["id"] + ",");
                id.Append(getIdStr(dr["id"].ToString()));
            }
            return id.ToString();
        }
        #endregion
    }
}

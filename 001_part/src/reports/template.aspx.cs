/*
 * Backs the template management grid. After the login check and the 模板管理-查询 permission check, the
 * "type" query value selects one of three actions. "refresh" returns a paged HTML table, "delete"
 * removes templates and "copy" duplicates them, and each writes its text and ends the response.
 * delete and copy check their own permissions, reduce the IDs with safeIDList, and log the outcome
 * through conn.WriteLog.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Text;
namespace 进销存高级版.reports
{
    /// <summary>
    /// 模板编辑 的摘要说明
    /// </summary>
    public class template : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected TreeView TreeView1;
        protected Literal Literal1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "模板管理-查询");
            if (!isPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            string whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            string where = Server.HtmlDecode(Request.QueryString["where"]);

            if (type == "refresh")
            {
                string pageSize = Request.QueryString["pagesize"];//每页记录数

                string pageIndex = Request.QueryString["page"];//页码
                // Defaults are 15 rows per page and page 1, and page "0" is also treated as 1.
                // Convert.ToInt32 throws on non-numeric values.
                if (string.IsNullOrEmpty(pageSize))
                    pageSize = "15";
                if (string.IsNullOrEmpty(pageIndex))
                    pageIndex = "1";
                if (pageIndex == "0")
                    pageIndex = "1";

                //获得收条件
                string strWhere = "";
                if (!string.IsNullOrEmpty(where))
                {
                    // Example: whereName 模板名称 with where 入 gives [模板名称] like '%入%'. The column
                    // name is bracketed with ] doubled, and the value has its quotes doubled.
                    strWhere = strWhere + "[" + (whereName ?? "").Replace("]", "]]") + "]" + " like '%" + (where ?? "").Replace("'", "''") + "%'";
                }
                else
                {
                    strWhere = " 1=1 ";
                }


                // Rows are paged and ordered on 单据类型. The table-name argument is replaced inside
                // createTD.
                Response.Write(createTD("template", "单据类型", Convert.ToInt32(pageSize), Convert.ToInt32(pageIndex), true, strWhere));
                Response.End();
                return;
            }

            if (type == "delete")//删除数据
            {
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
                return;
            }
            if (type == "copy")//复制数据
            {
                string CopyID = Request.QueryString["copyID"];
                Response.Write(copy(CopyID));
                Response.End();
                return;
            }

        }

        /// <summary>
        /// 只保留数字ID
        /// </summary>
        /// <param name="ids">逗号分隔的ID</param>
        private static string safeIDList(string ids)
        {
            // Only tokens that parse as int survive, so "5,a, 9" becomes "5,9".
            if (ids == null)
                return "";
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (string s in ids.Split(','))
            {
                int n;
                if (int.TryParse(s.Trim(), out n))
                    list.Add(n.ToString());
            }
            return string.Join(",", list);
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        /// <param name="id">id</param>
        private string delete(string id)
        {
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "模板管理-删除");
            if (!isPower)
                return msgbox.show("您没有这个权限!");
            string str = "";
            id = safeIDList(id);
            if (!string.IsNullOrEmpty(id))
            {
                // Only rows with 删除=1 are removed. A selection that has none of them affects 0
                // rows and reports 删除失败.
                string sql = string.Format("delete from template where id in (" + id + ") and 删除=1");
                int i = conn.ExecuteSQL(sql);
                if (i > 0)
                {
                    str = msgbox.show("删除成功!受影响数据" + i + "条。");
                    // The success message is followed by the script from js.frames_refresh.
                    str += js.frames_refresh();

                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条模板数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除模板数据失败");

                }
            }
            return str;
        }
        /// <summary>
        /// 复制记录
        /// </summary>
        /// <param name="id">id</param>
        private string copy(string id)
        {
            bool isPower = power.get(((LoginUser)Session["login"]).UserID, "模板管理-复制");
            if (!isPower)
                return msgbox.show("您没有这个权限!");
            string str = "";
            id = safeIDList(id);
            if (!string.IsNullOrEmpty(id))
            {
                // The copy fills only 单据类型, 模板名称 and 模板内容; the other columns of the new rows take
                // their defaults.
                string sql = string.Format("insert into template (单据类型,模板名称,模板内容) select 单据类型,模板名称,模板内容 from template where ID in (" + id + ")");
                int i = conn.ExecuteSQL(sql);
                if (i > 0)
                {
                    str = msgbox.show("复制成功!受影响数据" + i + "条。");
                    str += js.frames_refresh();

                    conn.WriteLog((LoginUser)Session["login"], "成功复制" + i + "条模板数据");
                }
                else
                {
                    str = msgbox.show("复制失败!");
                    conn.WriteLog((LoginUser)Session["login"], "复制模板数据失败");

                }
            }
            return str;
        }

        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int recordCount;
            // GetTable supplies the header HTML (ThStr) and the field list (DataStr). id is put
            // first, so column 0 feeds the checkbox and the cell loop starts at j = 1.
            tableStr _Table = table.GetTable("template", true);
            _Table.DataStr = "id," + _Table.DataStr;
            System.Text.StringBuilder strTable = new System.Text.StringBuilder();
            //获得自动列标题
            strTable.Append(_Table.ThStr);

            tbName = " template ";
            //获得分页后的表
            string[] ShowFieldArray = _Table.DataStr.Split(',');
            DataTable dt = page.pagination(tbName, _Table.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out recordCount);
            string GetID;
            if (dt.Rows.Count > 0)
            {
                //循环每一行
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strTable.Append("<tr class='overRow'>");
                    GetID = dt.Rows[i]["id"].ToString();
                    strTable.Append("<td style='width:1%;'>");
                    strTable.Append("<input id=\"Checkbox" + GetID + "\" type=\"checkbox\" dataID=\"" + GetID + "\" class='checkbox'/>");
                    strTable.Append("</td>");

                    //循环每一列
                    for (int j = 1; j < ShowFieldArray.Length; j++)
                    {
                        strTable.Append("<td>");
                        /*设置单元格样式*/
                        if (ShowFieldArray[j] == "默认")
                        {
                            // The raw 默认 value picks the image file cb<value>.gif.
                            strTable.Append("<img src=\"../images/cb" + dt.Rows[i][j] + ".gif\"></img>");
                        }
                        else
                        {
                            strTable.Append(HttpUtility.HtmlEncode(dt.Rows[i][j].ToString()));
                        }
                        strTable.Append("</td>");
                    }
                    strTable.Append("</tr>");
                    strTable.Append("\n\r");
                }
            }
            else
            {
                strTable.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // The total record count follows the rows behind a <RecordCount> marker.
            strTable.Append("<RecordCount>" + recordCount);
            return strTable.ToString();
        }
    }

}

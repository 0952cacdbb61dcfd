/*
 * Serves a user picker page. On a first load TreeView1 holds the department tree. With
 * type=refresh it returns an HTML table fragment of users from page.pagination, filtered when
 * whereName is id to that department and all its sub-departments. Each row's department id is
 * replaced by the department's full name through one lookup per row, and every cell is
 * HTML-encoded. The fragment ends with a <RecordCount> marker and the total count.
 */
using System;
using System.Data;
using System.Web;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.plugins
{
    public partial class usersList : System.Web.UI.Page
    {
        public string _returnFrames = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            string type = Request.QueryString["type"];
            _returnFrames = Request.QueryString["frames"];
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];

                // Defaults are page size 15 and page 1, and page "0" becomes 1. Values that are
                // not numbers make Convert.ToInt32 throw when createTD is called.
                if (String.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (String.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                if (page == "0")
                {
                    page = "1";
                }
                string selectStr = "";

                if (whereName == "id")
                {
                    int parentId;
                    // where is not quote-escaped here, but it is used only after int.TryParse
                    // succeeds, so only a number reaches the IN list. A missing where fails
                    // TryParse and leaves selectStr empty.
                    if (where != "" && int.TryParse(where, out parentId))
                    {
                        // Example: "3" with sub-departments 4 and 6 gives "3,4,6,", and the Remove
                        // turns that into "3,4,6".
                        string str = where + "," + getIdStr(where);
                        str = str.Remove(str.Length - 1, 1);
                        selectStr = " 所属部门 in (" + str + ")";
                    }
                }
                else
                {
                    // Any other whereName passes an empty condition to page.pagination.
                    selectStr = "";
                }
                Response.Write(createTD("users", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, selectStr));
                Response.End();
            }
            else if (IsPostBack == false)
            {
                loadTree("0", null);
            }
        }

        private string getIdStr(string uid)
        {
            // Depth-first walk of department by 上级 that returns each descendant id followed by a
            // comma. A leaf returns "".
            DataTable dt = conn.ExDataTable("select id from department where 上级=" + uid);
            StringBuilder str = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                str.Append(dr["id"] + ",");
                str.Append(getIdStr(dr["id"].ToString()));
            }
            return str.ToString();
        }
        /// <summary>
        /// 传入一个uid返回这个ID下所有的子节点TreeNode
        /// </summary>
        private void loadTree(string uid, TreeNode treeNode)
        {
            // The root call with uid "0" adds the "全部分类" node, and top-level departments go under
            // it. Each node then recurses for its own children, and names are HTML-encoded for
            // display.
            DataTable dt = conn.ExDataTable("select * from department where 上级=" + uid);
            if (uid == "0")
            {
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }

            TreeNode node;
            foreach (DataRow dr in dt.Rows)
            {
                node = new TreeNode();
                node.Text = HttpUtility.HtmlEncode(dr["全称"].ToString());
                node.Value = dr["id"].ToString();
                node.NavigateUrl = "javascript:treeSelect(" + node.Value + ");";
                if (treeNode == null)
                {
                    TreeView1.Nodes[0].ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }
                else
                {
                    treeNode.ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }
            }
        }

        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int recordCount;
            tableStr ts = new tableStr();
            // One column list serves as the header, the select list and the cell order, so
            // dt.Rows[i][j] always lines up with f[j].
            string datatableth = "id,账号,所属部门,拼音码,编码";
            ts.ThStr = table.GetTH(datatableth, false);
            ts.DataStr = datatableth;
            DataTable dt = page.pagination(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out recordCount);
            StringBuilder strTD = new StringBuilder();
            string datastr = ts.DataStr;
            string[] f = datastr.Split(',');
            int i_need = f.Length;

            strTD.Append(ts.ThStr);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strTD.Append("<tr class='overRow'>");
                    string id = dt.Rows[i]["id"].ToString();
                    for (int j = 0; j < i_need; j++)
                    {
                        strTD.Append("<td>");
                        if (f[j] == "所属部门")
                        {
                            // The department lookup runs a separate query for every row on the
                            // page.
                            strTD.Append(HttpUtility.HtmlEncode(getDepartmentName(dt.Rows[i][j].ToString())));
                        }
                        else
                        {
                            strTD.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
                        }
                        strTD.Append("</td>");
                    }
                    strTD.Append("</tr>");
                    strTD.Append("\n\r");
                }
            }
            else
            {
                strTD.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            strTD.Append("<RecordCount>" + recordCount);


            return strTD.ToString();
        }
        
        /// <summary>
        /// 获得分类名称
        /// </summary>
        private string getDepartmentName(string ID)
        {
            // An empty id returns "" without a query, and an id with no match also returns "".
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
    }
}

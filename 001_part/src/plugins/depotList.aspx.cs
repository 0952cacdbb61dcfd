/*
 * Serves a depot picker page in two modes. On a first non-postback load it fills TreeView1 with
 * the depotclass hierarchy. On a type=refresh request it writes one page of depot rows as HTML
 * table rows and ends the response. For refresh, a chosen class id is widened by getIdStr into
 * that class plus all its descendants. createTD then narrows the rows further by the 仓库权限 setting
 * and the logged-in user's depotManager rows before paging through page.pagination. Each data row
 * fetches its 类别 name and 管理员 accounts with extra queries.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;    //可使用读写文件
using System.Text;  //可使用System.Text.StringBuilder
using org.in2bits.MyXls;

namespace 进销存高级版.plugins
{
    public partial class depotList : System.Web.UI.Page
    {
        /// <summary>
        /// Taken from the frames query value on every load, so it is null when that value is
        /// absent.
        /// </summary>
        public string _returnFrames="";//返回的iframe名称
        public string _depot="";//返回的input名称
        protected void Page_Load(object sender, EventArgs e)
        {
            string type = Request.QueryString["type"];
            _returnFrames = Request.QueryString["frames"];
            _depot = Request.QueryString["depot"];
            // Missing and empty both fall back to tb_depot, so _depot is never null or empty after
            // this point.
            if (_depot == "" || _depot == null)
            {
                _depot = "tb_depot";
            }
            //刷新
            if (type == "refresh")
            {
                string where = Request.QueryString["where"];
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                // Paging defaults are 15 rows and page 1, and page 0 is treated as 1; the values
                // are passed to Convert.ToInt32 below without further checks.
                if (String.IsNullOrEmpty(pagesize)) { pagesize = "15"; }
                if (String.IsNullOrEmpty(page)) { page = "1"; }
                if (page == "0") { page = "1"; }
                string sqlWhere = "";

                // Only "id" is recognised as a filter kind; any other value, including none, lists
                // every depot with the always-true condition.
                if (whereName == "id")
                {
                    int whereId;
                    // When where is empty or not an integer, sqlWhere stays empty and is handed to
                    // createTD as it is.
                    if (where != "" && int.TryParse(where, out whereId))
                    {
                        // getIdStr returns descendant ids each followed by a comma. For class 3
                        // with children 5 and 8, where 8 has child 9, this gives "3,5,8,9," and
                        // the next line strips the final comma. With no children it is "3," and
                        // becomes "3".
                        string idstr = where + "," + getIdStr(where);
                        idstr = idstr.Remove(idstr.Length - 1, 1);
                        sqlWhere = " 类别 in (" + idstr + ")";
                    }
                }
                else
                {
                    sqlWhere = " 1=1 ";
                }
                // Response.End stops the request here, so the tree-loading step below never runs
                // for refresh requests.
                Response.Write(createTD("depot", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, sqlWhere));
                Response.End();
            }

            //首次打开
            if (!IsPostBack)
            {
                // Starting from 上级=0 builds the whole tree, and loadTree adds the 全部分类 root itself
                // when uid is "0".
                loadTree("0", null);
            }
        }



        /// <summary>
        /// 获取所有下级的ID字符串
        /// </summary>
        /// <param name="uid">仓库分类UID</param>
        /// <returns></returns>
        private string getIdStr(string uid)
        {
            // Walks depth-first. Each child id is appended with a trailing comma, followed at once
            // by all of its own descendants, so the result is a pre-order list ending in a comma,
            // or empty for a class with no children. One query runs per visited class.
            DataTable dt = conn.ExDataTable("select id from depotclass where 上级=" + uid);
            StringBuilder idStr = new StringBuilder();

            foreach (DataRow dr in dt.Rows)
            {
                idStr.Append(dr["id"] + ",");//记录这个UID
                idStr.Append(getIdStr(dr["id"].ToString()));//并在这个括号后面加上它子类的UID，
                //如果没有下级，也没关系，反正为空。
            }
            return idStr.ToString();
        }





        /// <summary>
        /// 使用递归方法加载树型菜单
        /// </summary>
        /// <param name="uid">仓库分类UID</param>
        /// <param name="treeNode">上级菜单</param>
        private void loadTree(string uid, TreeNode treeNode)
        {
            // Each call loads the direct children of uid and recurses into each one, so nodes are
            // added in pre-order with every class placed under its parent.
            DataTable ds = conn.ExDataTable("select * from depotclass where 上级=" + uid);
            //第一级菜单
            if (uid == "0")
            {
                // Added only on the top-level call, so TreeView1.Nodes[0] is always this node when
                // the null-parent branch below uses it. Its value is "all", but its link selects
                // class 0.
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }
            TreeNode node;
            foreach (DataRow dr in ds.Rows)
            {
                //初始化一个TreeNode
                node = new TreeNode();
                // The display name is HTML-encoded; the id is used as it stands, both as the value
                // and as the treeSelect argument.
                node.Text = HttpUtility.HtmlEncode(dr["全称"].ToString());
                node.Value = dr["id"].ToString();
                node.NavigateUrl = "javascript:treeSelect(" + node.Value + ");";
                //当调用前如果treeNode为空，则表示为第一级菜单
                //第一级菜单，代表是根节点的直属菜单，应添加到根节点TreeNodeCollection
                if (treeNode == null)
                {
                    // A null parent means a direct child of the root, so the node hangs under the
                    // 全部分类 node rather than becoming a new top-level node.
                    TreeView1.Nodes[0].ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }
                //二级或以上菜单则添加到父级的ChildNodes,此处参数treeNode相当于父级
                else
                {
                    treeNode.ChildNodes.Add(node);
                    loadTree(dr["id"].ToString(), node);
                }

            }
        }

        /// <summary>
        /// 分页函数
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="fldName">排序字段名</param>
        /// <param name="pageSize">每页显示行数</param>
        /// <param name="pageIndex">传入当前页数，以计算显示数据起始行</param>
        ///  <param name="orderType">排序0 asc 1 desc</param>
        ///  <param name="strWhere">where子句</param>
        /// <returns></returns>
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int pageCount;//保存计算后的总页数

            
            tableStr tabelSet = new tableStr();
            // showCol drives both the header and the cell loop, while dataCol is what gets
            // selected. The first five showCol entries therefore line up with result columns 0 to
            // 4 by position. 管理员, at index 5, has no selected column and is filled by getManager
            // instead.
            string showCol = "id,全称,类别,拼音码,编码,管理员";
            string dataCol = "id,全称,类别,拼音码,编码";
            tabelSet.ThStr = table.GetTH(showCol, false);
            tabelSet.DataStr = dataCol;

            //添加权限
            DataTable config = conn.ExDataTable("select 仓库权限 from config");
            // When 仓库权限 is on and the user manages depots, the list is limited to those depot ids.
            // If the user manages none, no limit is added.
            if (config.Rows.Count > 0)
            {
                bool rightDepot = (bool)config.Rows[0][0];
                if (rightDepot)//启用
                {
                    config.Clear();
                    config = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)(Session["login"])).UserID);
                    if (config.Rows.Count > 0)
                    {
                        StringBuilder depotId = new StringBuilder();
                        foreach (DataRow dr in config.Rows)
                        {
                            depotId.Append(dr["仓库"] + ",");
                        }
                        // Example: managed depots 4 and 7 give "4,7," and then "4,7", which is
                        // appended as " and id in (4,7) ". Rows exist here, so the builder is
                        // never empty.
                        depotId.Remove(depotId.Length - 1, 1);//去掉最后一个
                        strWhere += " and id in (" + depotId + ") ";
                    }
                }
            }

            // pagination fills pageCount, which is sent after the rows as the <RecordCount>
            // marker.
            DataTable dt = page.pagination(tbName,
                tabelSet.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out pageCount);

            StringBuilder sb = new StringBuilder();
            //拼接标题
            sb.Append(tabelSet.ThStr);
            string[] ThArr = showCol.Split(',');
            string id;

            int strarrCount = ThArr.Length;
            //拼接TD数据
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<tr class='overRow'>");
                    id = dt.Rows[i]["id"].ToString();
                    // k indexes both ThArr and the row's columns, so this relies on showCol and
                    // dataCol keeping the same order.
                    for (int k = 0; k < strarrCount; k++)
                    {
                        sb.Append("<td>");
                        if (ThArr[k] == "类别")
                        {
                            // The stored 类别 id is replaced by its depotclass 全称, which costs one
                            // extra query per row.
                            sb.Append(HttpUtility.HtmlEncode(getDepartmentName(dt.Rows[i][k].ToString())));
                        }
                        else if (ThArr[k] == "管理员")
                        {
                            // Accounts are looked up by this row's id, one query per row.
                            sb.Append(HttpUtility.HtmlEncode(getManager(id)));
                        }
                        else
                        {
                            sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][k])));
                        }
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>");
                    sb.Append("\n\r");
                }
            }
            else
            {
                // A placeholder row is written when the page has no rows; pageCount is still
                // appended after it.
                sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            //追加一个pageCount属性
            sb.Append("<RecordCount>" + pageCount);
            return sb.ToString();
        }

        /// <summary>
        /// 返回仓库管理员的账号
        /// </summary>
        /// <returns></returns>
        private string getManager(string id)
        {
            // Joins every account linked to the depot with commas; two managers give "a,b". An
            // empty id or no managers yields an empty string.
            if (id == "")
            {
                return "";
            }
            DataTable nameDt = conn.ExDataTable("select a.账号 from users a,depotManager b where b.仓库=" + id + " and a.id = b.管理员");
            StringBuilder nameStr = new StringBuilder();
            foreach (DataRow dr in nameDt.Rows)
            {
                nameStr.Append(dr["账号"] + ",");
            }
            if (nameStr.Length > 0)
            {
                nameStr.Remove(nameStr.Length - 1, 1);
            }
            return nameStr.ToString();
        }

        /// <summary>
        /// 返回仓库分类的名称
        /// </summary>
        /// <returns></returns>
        private string getDepartmentName(string ID)
        {
            // Returns the 全称 of the depotclass row with this id, or an empty string when the id is
            // empty or matches no row.
            if (ID == "")
            {
                return "";
            }
            DataTable nameDt = conn.ExDataTable("select 全称 from depotclass where id =" + ID);
            if (nameDt.Rows.Count > 0)
            {
                return nameDt.Rows[0][0].ToString();
            }
            return "";
        }
    }
}

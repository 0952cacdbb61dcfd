/*
 * Serves a product picker page that works in two modes. On a first, non-postback load it fills
 * TreeView1 with the product category tree. With type=refresh it returns an HTML table fragment of
 * products with their stock in each depot, followed by a <RecordCount> marker and the total. The
 * fragment is filtered either by a category and all its subcategories or by a LIKE search on one
 * field. createTD pages the rows through page.pagination_product, and when the config 仓库权限 flag is
 * set it limits them to the depots the logged-in user manages.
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
    public partial class productBaseList : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the frames query value as given; it is null when the parameter is absent.
        /// </summary>
        public string _returnFrames = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            string type = Request.QueryString["type"];
            _returnFrames = Request.QueryString["frames"];
            if (type == "refresh")
            {
                string where = Server.UrlDecode(Request.QueryString["where"]);
                string whereName = Server.UrlDecode(Request.QueryString["whereName"]);
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];

                // Defaults are page size 15 and page 1, and page "0" is also treated as 1. Values
                // that are not numbers make Convert.ToInt32 throw when createTD is called.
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
                where = (where ?? "").Replace("'", "''");

                if (whereName == "id")
                {
                    int parentId;
                    // Only a whole number is used as a category id; otherwise selectStr stays "".
                    if (where != "" && int.TryParse(where, out parentId))
                    {
                        // Example: where "5" with children 8 and 9 gives "5," + "8,9," = "5,8,9,",
                        // and the Remove drops the trailing comma to give "5,8,9". A leaf category
                        // "5" gives "5," and then "5".
                        string str = where + "," + getIdStr(where);
                        str = str.Remove(str.Length - 1, 1);
                        selectStr = " 商品类别 in (" + str + ")";
                    }
                }
                else if (whereName == "商品名")
                {
                    selectStr = "a.商品名称 like '%" + where + "%'";
                }
                else if (whereName == "拼音码")
                {
                    selectStr = "a.拼音码 like '%" + where + "%'";
                }
                else if (whereName == "编码")
                {
                    selectStr = "b.编码 like '%" + where + "%'";
                }
                else if (whereName == "条形码")
                {
                    selectStr = "b.条形码 like '%" + where + "%'";
                }
                else
                {
                    // Any other whereName lists every product. "1=1" gives createTD a condition it
                    // can append its "and" clauses to.
                    selectStr = " 1=1 ";
                }
                Response.Write(createTD("product", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, selectStr));
                Response.End();
            }
            else if (IsPostBack == false)
            {
                // The tree is built only on a first load and is skipped on postbacks.
                loadTree("0", null);
            }
        }
        /// <summary>
        /// 获取商品类别表中指定id下的所有下属id
        /// </summary>
        /// <param name="uid">商品父级id</param>
        private string getIdStr(string uid)
        {
            // Walks productclass depth-first by 上级 and returns every descendant id followed by a
            // comma, for example "8,12,9," when 12 is under 8. A leaf returns "". A loop in the 上级
            // chain would recurse without end.
            DataTable dt = conn.ExDataTable("select id from productclass where 上级=" + uid);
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
            DataTable dt = conn.ExDataTable("select * from productclass where 上级=" + uid);
            // The root call with uid "0" first adds the "全部分类" node with value "all". Top-level
            // categories are attached under it; deeper ones go under the node passed in, and each
            // node then recurses for its own children.
            if (uid == "0")
            {
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }

            TreeNode node;
            foreach (DataRow dr in dt.Rows)
            {
                node = new TreeNode();
                node.Text = dr["全称"].ToString();
                node.Value = dr["id"].ToString();
                // Clicking a node calls the client treeSelect with that category id, and the root
                // node calls it with 0.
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
            // The tbName argument is replaced by this join. "left join depot d on 1=1" pairs every
            // product unit with every depot, so each product appears once per depot with its stock
            // there.
            tbName = " product a left join unit b on a.id=b.uid left join productclass c on c.id=a.商品类别 left join depot d on 1=1";
            // Only products with 停用=0 and only their default unit (默认单位=1) are listed.
            strWhere = strWhere + " and a.停用=0 and b.默认单位=1 ";
            // 库存 is a correlated subquery, so it is NULL when there is no stock row for that
            // product and depot.
            string datatableth = "b.id,a.商品名称,b.单位名称 as 单位,b.规格,a.拼音码,b.编码,b.条形码,(select 数量 from stock where stock.商品ID=b.uid and stock.仓库=d.id) as 库存,d.全称 仓库";
            string mystr = "商品名称,条形码,仓库,库存,规格,单位,拼音码,编码";
            //判断当前操作员是否有管理特定仓库的权限
            DataTable dtConfig = conn.ExDataTable("select 仓库权限 from config");
            if (dtConfig.Rows.Count > 0)
            {
                // The cast needs 仓库权限 to be a non-null bit. When it is set, the depots the current
                // user manages become an IN list; a user who manages none gets "in (-1)", which
                // matches only a depot with id -1.
                bool isOption = (bool)dtConfig.Rows[0][0];
                if (isOption)
                {
                    dtConfig.Clear();
                    dtConfig = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                    if (dtConfig.Rows.Count > 0)
                    {
                        StringBuilder stcIds = new StringBuilder();
                        foreach (DataRow dr in dtConfig.Rows)
                        {
                            stcIds.Append(dr["仓库"] + ",");
                        }
                        // Drops the trailing comma, for example "2,5," becomes "2,5".
                        stcIds.Remove(stcIds.Length - 1, 1);
                        strWhere = strWhere + " and d.id in (" + stcIds + ") ";
                    }
                    else
                    {
                        strWhere = strWhere + " and d.id in (-1) ";
                    }
                }
            }

            ts.ThStr = table.GetTH(mystr, true);
            ts.DataStr = datatableth;

            DataTable dt = page.pagination_product(tbName, ts.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out recordCount);
            StringBuilder strTD = new StringBuilder();
            // "id" is added only after the header has been built from mystr. Its cell in each data
            // row holds the checkbox.
            mystr = "id," + mystr;
            string datastr = mystr;
            string[] f = datastr.Split(',');
            int i_need = f.Length;

            strTD.Append(ts.ThStr);
            if (dt.Rows.Count > 0)
            {
                // lastId groups consecutive rows of the same unit id, one per depot: only the
                // first row of a run gets the checkbox and the product name. lastId is updated
                // only in the 商品名称 branch, which comes after id, so the id check still compares
                // against the previous row's id. The grouping needs pagination_product to return
                // rows of the same id next to each other.
                string lastId = string.Empty;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    strTD.Append("<tr class='overRow'>");
                    string UID = dt.Rows[i]["id"].ToString();
                    for (int j = 0; j < i_need; j++)
                    {
                        strTD.Append("<td>");
                        if (f[j] == "id")
                        {
                            if (lastId != dt.Rows[i]["id"].ToString())
                            {
                                strTD.Append("<input type=\"checkbox\" value=\"" + UID + "\" class=\"checkbox\">");
                            }
                            else
                            {
                                strTD.Append("");
                            }
                        }
                        else if (f[j] == "商品名称")
                        {
                            if (lastId != dt.Rows[i]["id"].ToString())
                            {
                                strTD.Append("<div class=\"cutDiv\" style=\"width:140px\">" + dt.Rows[i][f[j]] + "</div>");
                                lastId = dt.Rows[i]["id"].ToString();
                            }
                            else
                            {
                                strTD.Append("<div class=\"cutDiv\" style=\"width:140px\"></div>");
                            }
                        }
                        else if (f[j] == "单位")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:50px\">" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else if (f[j] == "规格")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:100px\" tip='" + dt.Rows[i][f[j]] + "'>" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else if (f[j] == "拼音码")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:80px\">" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else if (f[j] == "编码")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:100px\">" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else if (f[j] == "条形码")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:100px\">" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else if (f[j] == "库存")
                        {
                            // A NULL 库存 shows as 0. Otherwise the value must be a double to pass
                            // the cast, and negative stock is shown in red.
                            if (dt.Rows[i][f[j]].ToString() == "")
                            {
                                strTD.Append("0");
                            }
                            else
                            {
                                double kucun = (double)dt.Rows[i][f[j]];
                                if (kucun >= 0)
                                {
                                    strTD.Append(dt.Rows[i][f[j]]);
                                }
                                else
                                {
                                    strTD.Append("<font color='red'>" + dt.Rows[i][f[j]] + "</font>");
                                }
                            }
                        }
                        else if (f[j] == "仓库")
                        {
                            strTD.Append("<div class=\"cutDiv\" style=\"width:80px\">" + dt.Rows[i][f[j]] + "</div>");
                        }
                        else
                        {
                            strTD.Append(dt.Rows[i][f[j]]);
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
            // The total count follows a literal <RecordCount> marker after the rows, outside any
            // table element.
            strTD.Append("<RecordCount>" + recordCount);


            return strTD.ToString();
        }
        
        
        /// <summary>
        /// 获得分类名称
        /// </summary>
        private string getClassName(string ID)
        {
            // An empty id returns "" without running a query, and an id with no match also returns
            // "".
            if (ID == "")
            {
                return "";
            }
            DataTable dt = conn.ExDataTable("select 全称 from productClass where id =" + ID);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
    }
}

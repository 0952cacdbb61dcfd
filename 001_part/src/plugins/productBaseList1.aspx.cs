/*
 * Serves a product picker. A normal load builds a category tree from productclass. An AJAX request
 * with type=refresh instead returns an HTML table of active products, showing each one's default
 * unit, warehouse and stock, one page at a time. For a refresh, the requested category ids are
 * first reduced to digits and commas by sqlIdList, then getIdStr extends them with every
 * descendant category. createTD runs the paged join and writes the header row, the data rows and a
 * trailing record-count marker. Tree nodes link to the client function treeSelect with their
 * category id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;

namespace 进销存高级版.plugins
{
    public partial class productBaseList1 : System.Web.UI.Page
    {
        /// <summary>
        /// Copied from the frames query value on every request, including refresh requests.
        /// </summary>
        public string _returnFrames = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            string type = Request.QueryString["type"];
            _returnFrames = Request.QueryString["frames"];
            // The refresh branch writes its fragment and ends the response, so the tree is never
            // built for these requests.
            if (type == "refresh")
            {
                string where = sqlIdList(Request.QueryString["where"]);
                string whereName = Request.QueryString["whereName"];
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                // Missing pagesize defaults to 15, and a missing or zero page becomes 1;
                // non-numeric text makes the Convert.ToInt32 calls below throw.
                if(string.IsNullOrEmpty(pagesize)){
                    pagesize = "15";
                }
                if(string.IsNullOrEmpty(page)){
                    page = "1";
                }
                if(page=="0"){
                    page="1";
                }
                string strWhere="";
                // Only whereName=id filters by category; any other value, including none, gives
                // the always-true condition and lists every category.
                if (whereName == "id")
                {
                    if (where != "")
                    {
                        // Example: where=5, where 5 has children 7 and 9 and 9 has child 12.
                        // getIdStr returns "7,9,12,", wheres becomes "5,7,9,12,", and dropping the
                        // last character gives "5,7,9,12". With no descendants, "5," becomes "5".
                        string wheres = where + "," + getIdStr(where);
                        wheres = wheres.Remove(wheres.Length - 1, 1);
                        strWhere = " 商品类别 in (" + wheres + ")";
                    }
                }
                else 
                {
                    strWhere =" 1=1 ";     
                }
                Response.Write(createTD("product", "id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, strWhere));
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                loadTree("0", null);
            }
        }
        /// <summary>
        /// Walks 上级 links depth-first with one query per category and returns every descendant id,
        /// each followed by a comma. A non-empty result therefore always ends in a comma, and a
        /// category with no children yields "".
        /// </summary>
        protected string getIdStr(string uid)
        {
            DataTable dt = conn.ExDataTable("select id from productclass where 上级=" + uid);
            StringBuilder _wheres = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                _wheres.Append(dr["id"]+",");
                _wheres.Append(getIdStr(dr["id"].ToString()));
            }
            return _wheres.ToString();
        }
        /// <summary>
        /// Must first be called with "0" and null: that call adds the "all" root node, so Nodes[0]
        /// exists before top-level categories are attached to it. Deeper levels go under the parent
        /// node passed in treeNode.
        /// </summary>
        protected void loadTree(string uid,TreeNode treeNode)
        {
            DataTable dt = conn.ExDataTable("select * from productclass where 上级=" + uid);
            if (uid == "0")
            {
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);",""));
            }
            foreach (DataRow dr in dt.Rows)
            {
                TreeNode _tn = new TreeNode();
                _tn.Text=dr["全称"].ToString();
                _tn.Value = dr["id"].ToString();
                _tn.NavigateUrl = "javascript:treeSelect(" + _tn.Value + ");";
                if (treeNode == null)
                {
                    TreeView1.Nodes[0].ChildNodes.Add(_tn);
                    loadTree(dr["id"].ToString(),_tn);
                }
                else
                {
                    treeNode.ChildNodes.Add(_tn);
                    loadTree(dr["id"].ToString(),_tn);
                }                
            }
        }
        /// <summary>
        /// The tbName argument is not used; it is replaced below. The output is the header row, one
        /// row per result, then "&lt;RecordCount&gt;" and the total count returned by the
        /// pagination call.
        /// </summary>
        protected string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int rowCount;
            tableStr objTableStr = new tableStr();
            tbName = " product a,unit b ,productclass c,depot e ";
            // The appended conditions begin with "and", so strWhere must already hold a condition.
            // They keep only products that are not disabled and only their default unit (默认单位=1),
            // joined to their category.
            strWhere += " and a.停用=0 and a.ID = b.UID and c.ID=a.商品类别 and b.默认单位=1 ";
            // The product list is crossed with every depot, so each product shows once per
            // warehouse. The subquery returns NULL where no stock row exists for that product and
            // depot.
            string fldRst = "b.id,a.商品名称,b.单位名称,a.拼音码,b.编码,b.条形码,e.全称 所在仓库,(select 数量 from stock d where d.商品ID=a.id and d.仓库=e.id) 数量";
            string thStr = "商品名称,单位名称,拼音码,编码,条形码,所在仓库,库存";

            objTableStr.ThStr = table.GetTH(thStr, true);
            objTableStr.DataStr = fldRst;
            DataTable dt = page.pagination_product(tbName, objTableStr.DataStr, fldName, pageSize, pageIndex, orderType, strWhere, out rowCount);
            StringBuilder _sb = new StringBuilder();
            // Columns are matched by position: the eight comma-separated fields line up with the
            // eight result columns, so j indexes the row directly. A field containing its own
            // comma would shift every column after it.
            string[] str_union = objTableStr.DataStr.Split(',');
            int rowLength = str_union.Length;//获取要查询返回结果的列数
            _sb.Append(objTableStr.ThStr);
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    _sb.Append("<tr class='overRow'>");
                    string ids = dt.Rows[i]["id"].ToString();
                    for (int j = 0; j < rowLength; j++)
                    {
                        _sb.Append("<td>");
                        // The id column is shown as a checkbox carrying the unit id.
                        if (str_union[j] == "b.id")
                        {
                            _sb.Append("<input type=\"checkbox\" value=\"" + ids + "\" class=\"checkbox\">");
                        }
                        else if (j == rowLength - 1)//最后一个数量列 
                        {
                            // A NULL stock quantity is written as 0.
                            if (dt.Rows[i][j].ToString() == "")//如果是为空的多半是没有仓库的商品
                            {
                                _sb.Append("0");
                            }
                            else
                            {
                                _sb.Append(dt.Rows[i][j]);
                            }

                        }
                        else
                        {
                            _sb.Append(dt.Rows[i][j]);
                        }
                        _sb.Append("</td>");
                    }
                    _sb.Append("</tr>");
                    _sb.Append("\n\r");
                }
            }
            else
            {
                _sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            _sb.Append("<RecordCount>"+rowCount);
            return _sb.ToString();
        }
        protected string getClassName(string ID)
        {
            if (ID == "")
            {
                return "";
            }
            else
            {
                DataTable dt = conn.ExDataTable("select 全称 from productClass where id =" + ID);
                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0][0].ToString();
                }
                return "";
            }

        }
        /// <summary>
        /// Keeps only digits and commas, so "3,5;x" becomes "3,5". null stays null.
        /// </summary>
        private static string sqlIdList(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if ((ch >= '0' && ch <= '9') || ch == ',')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
    }
}

/*
 * Serves the stock query page: a plain request builds a product-category tree and a warehouse
 * tree, and a request carrying a "type" query value returns a text fragment instead. That fragment
 * is either the stock table rows, the result script of a delete, or the options for the search
 * field list. Page_Load checks the session and the permission first, then routes the request. On
 * the refresh path, getWhereStr turns "θ"-separated field/value pairs into a SQL condition, and
 * createTD pages a join of stock, depot, product, productClass and unit and renders rows plus
 * three total lines. getIdStr and loadTree recurse over productClass through its 上级 column.
 */
using System;
using System.Data;
using System.Text;                              //添加引用
using System.Globalization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace 进销存高级版.stock
{
    public partial class stock : System.Web.UI.Page
    {
        /// <summary>
        /// Page_Load事件处理方法。
        /// 参数：
        ///   1、sender，引发该事件的对象。
        ///   2、e，包含该事件的参数。
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //禁止浏览器缓存
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //检查有没用登陆，否返回到登陆页面
            if (Session["login"] == null)
            {
                // The script is registered and the method returns, so neither the permission check
                // nor any of the request types runs without a LoginUser in the session.
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //对当前登陆的用户是否有查看此页面的权限
            bool hasPower = power.get(((进销存高级版.LoginUser)Session["login"]).UserID, "库存查询-查询");
            // Every branch below, including the table refresh and the tree build, requires the
            // 库存查询-查询 right; delete additionally checks its own right inside delete.
            if (hasPower == false)
            {
                ClientScript.RegisterClientScriptBlock(GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            // whereName and where are parallel lists: each may hold several entries separated by
            // 'θ', and entry i of one is the value for entry i of the other.
            String type = Request.QueryString["type"];
            String whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            String where = Server.HtmlDecode(Request.QueryString["where"]);
            if (type == "refresh")//刷新表格
            {
                // Paging values stay strings until the Convert.ToInt32 calls at the createTD call.
                String pagesize = Request.QueryString["pagesize"];
                String page = Request.QueryString["page"];
                if (String.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (String.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                // A page index of "0" is treated like a missing page and becomes 1, so the first
                // page is returned.
                if (page == "0")
                {
                    page = "1";
                }
                String searchStr = "";
                if (whereName.IndexOf('θ') != -1)//如果有分隔符
                {
                    String[] whereNameArr = whereName.Split('θ');
                    // Each name is paired with the value at the same position, and the conditions
                    // are joined with " and ". For example, whereName "c θ 商品ID" with where "2θ螺丝"
                    // gives " b.id =2 and  c.商品名称 like '%螺丝%'". If the two lists have different
                    // lengths, searchStr stays empty.
                    String[] whereArr = where.Split('θ');
                    if (whereArr.Length == whereNameArr.Length)//如果有分隔符
                    {
                        for (int i = 0; i < whereArr.Length; i++)
                        {
                            searchStr += getWhereStr(whereNameArr[i], whereArr[i]);
                            if (i != whereArr.Length - 1)
                            {
                                searchStr += " and ";
                            }
                        }
                    }
                }
                else
                {//如果没有分隔符
                    searchStr = getWhereStr(whereName, where);
                }
                // The table name "stock" and key "商品ID" are passed with ascending order; createTD
                // then rewrites the table name into the full join and appends the record count
                // after the rows.
                Response.Write(createTD("stock", "商品ID", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, searchStr));
                // Response.End stops the page here, so the client receives only the HTML fragment
                // and not the rendered page markup.
                Response.End();
            }
            else if (type == "delete")//删除操作
            {
                String deleteID = Request.QueryString["deleteID"];
                // delete returns script text, or an empty string when the id list is empty or not
                // numeric, and that text is written as the whole response.
                Response.Write(delete(deleteID));
                Response.End();
            }
            else if (type == "getSelect")//加载搜索选着的选项
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            else
            {
                // Both trees are built only on the first load; on a postback they are restored
                // from view state rather than queried again.
                if (!IsPostBack)       //判断是否第一次加载页面
                {
                    loadTree("0", null);
                    loadTree2("0", null);
                }
            }
        }

        /// <summary>
        /// 获取搜索条件 
        /// </summary>
        /// <param name="whereName"> 搜索条件分类</param>
        /// <param name="where">搜索条件</param>
        /// <returns>返回获取后的搜索条件</returns>
        private String getWhereStr(String whereName, String where)
        {
            // Each branch returns one condition fragment. Unknown or empty input falls back to "
            // 1=1 ", and invalid numeric input to " 1=0 " so that no rows match.
            String searchStr = String.Empty;
            if (whereName == "id")
            {
                if (where != "")
                {
                    // The id branch expands a category to itself plus every descendant. For
                    // example, where "3" with children 7 and 8 gives getIdStr "7,8,". Then ids =
                    // "3,7,8,", and removing the final comma leaves "3,7,8". With no children,
                    // "3," becomes "3".
                    if (isNumberList(where))
                    {
                        String ids = where + "," + getIdStr(where);
                        ids = ids.Remove(ids.Length - 1,1);
                        searchStr = " d.ID in (" + ids + ")";
                    }
                    else
                    {
                        searchStr = " 1=0 ";
                    }
                }
            }
            else if (whereName == "subter" || whereName == "数量")
            {
                // Quantity filters accept a single number only, and match stock whose 数量 is at
                // most that value; "5" gives " 数量 <=5".
                if (isNumberList(where) && where.IndexOf(',') == -1)
                {
                    searchStr = " 数量 <=" + where;
                }
                else
                {
                    searchStr = " 1=0 ";
                }
            } 
            else if (whereName == "仓库")
            {
                searchStr = " b.全称 like '%" + sqlText(where) + "%'";
            }
            else if (whereName == "c")
            {
                // "c" comes from the warehouse tree. The value "0" is the 全部仓库 root, so it adds no
                // restriction.
                if (where != "0")
                {
                    if (isNumberList(where) && where.IndexOf(',') == -1)
                    {
                        searchStr = " b.id =" + where;
                    }
                    else
                    {
                        searchStr = " 1=0 ";
                    }
                }
                else
                {
                    searchStr = " 1=1 ";
                }
            }
            else if (whereName == "商品ID")
            {
                searchStr = " c.商品名称 like '%" + sqlText(where) + "%'";
            }
            else if (whereName == "商品类别")
            {
                searchStr = " d.全称 like '%" + sqlText(where) + "%'";
            }
            else if (whereName == "条形码" || whereName == "编码")
            {
                // whereName is concatenated into the column name here, which is acceptable only
                // because this branch is entered solely for the two literal names 条形码 and 编码.
                searchStr = " e."+whereName+" like '%" + sqlText(where) + "%'";
            }
            else if (where != "")
            {
                // Any other field name is used directly as a column only if isFieldName accepts
                // it; otherwise the condition is dropped to " 1=1 ".
                if (isFieldName(whereName))
                {
                    searchStr = whereName + " like '%" + sqlText(where) + "%'";
                }
                else
                {
                    searchStr = " 1=1 ";
                }
            }
            else
            {
                searchStr = " 1=1 ";
            }

            return searchStr;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始字符串</param>
        /// <returns>转义后的字符串</returns>
        private static String sqlText(String value)
        {
            // Each single quote is doubled so the value stays inside the surrounding '%...%'
            // literal: O'Neil becomes O''Neil. A null value is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 判断是否为以逗号分隔的数字列表
        /// </summary>
        /// <param name="value">需要判断的字符串</param>
        /// <returns>全部为数字时返回true</returns>
        private static bool isNumberList(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            // Every comma-separated part must parse, so "1,,2" fails on the empty part while " 4 ,
            // 5" passes after trimming. Invariant culture makes "." the decimal point regardless
            // of the server culture.
            foreach (String part in value.Split(','))
            {
                double number;
                if (!double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断是否为合法的字段名
        /// </summary>
        /// <param name="value">字段名</param>
        /// <returns>只包含字母、数字、下划线和点时返回true</returns>
        private static bool isFieldName(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            foreach (char ch in value)
            {
                // char.IsLetterOrDigit is true for Unicode letters, so Chinese column names such
                // as 数量 pass. Spaces, quotes, parentheses and operators fail.
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取和怎在搜索条件下拉框
        /// </summary>
        /// <returns>返回主页面搜索条件下拉框中的数据</returns>
        private String getSearchDr()
        {
            // Only fields marked visible in tableset for stock are offered, in their 排序 order,
            // with 字段名 as the option value that later arrives as whereName.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='stock' and 是否显示=1  order by 排序");
            StringBuilder sb = new StringBuilder();

            foreach (DataRow dr in dt.Rows)
            {
                // 单位, 进货价 and 总价 are built in createTD as computed expressions rather than plain
                // columns, and they are left out of the options.
                if (dr["字段名"].ToString() != "单位" && dr["字段名"].ToString() != "进货价" && dr["字段名"].ToString() != "总价")
                {
                    sb.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// 根据父级ID查找全部子级ID
        /// </summary>
        /// <param name="uid">父级ID</param>
        /// <returns>返回父类下所有子类ID</returns>
        private String getIdStr(String uid)
        {
            // This runs a depth-first walk of the category tree, one query per node. The result
            // lists every descendant id, each followed by a comma ("7,8," or "" for a leaf); the
            // caller strips the last comma.
            DataTable dt = conn.ExDataTable("select id from productClass where 上级=" + uid);
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
                sb.Append(getIdStr(dr["id"].ToString()));
            }
            return sb.ToString();
        }

       
        /// <summary>
        /// 函数功能：初始化Tree，将主分类初始化到TreeView
        /// </summary>
        /// <param name="uid">uid为要读取分类的父级ID，为0（顶级）时通过loadTree(0,null)调用执行</param>
        /// <param name="treeNode">treeNode为要加入子级的节点，若为根节点传入null</param>
        private void loadTree(String uid, TreeNode treeNode)
        {
            TreeNode tn;                //变量声明

            // Loads the direct children of uid; the recursion below descends one level per call
            // until a category has no children.
            DataTable dt = conn.ExDataTable("select * from productclass where 上级=" + uid);

            if (uid == "0")                                                 //如果当前是顶级分类，添加“全部分类”这个根节点
            {
                // The "全部分类" root is added once, on the top-level call, and its link passes 0 to
                // treeSelect to mean all categories.
                TreeView1.Nodes.Add(new TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }

            foreach (DataRow dr in dt.Rows)         //传入当前分类下的分类给TreeNode，准备添加子类
            {
                tn = new TreeNode();                
                tn.Text = dr["全称"].ToString();
                tn.Value = dr["id"].ToString();
                tn.NavigateUrl = "javascript:treeSelect(" + tn.Value + ");";

                // Top-level categories hang under Nodes[0], the root added above, so that root
                // must exist before the loop.
                if (treeNode == null)               //如果treeNode为空，证明在添加顶级分类，添加到【所有分类】节点下
                {
                    TreeView1.Nodes[0].ChildNodes.Add(tn);               //添加为根节点TreeView下的树节点
                    loadTree(dr["id"].ToString(), tn);                               //递归执行，实现循环添加
                }
                else                               //添加为当前分类节点下的次级节点
                {
                    treeNode.ChildNodes.Add(tn);
                    loadTree(dr["id"].ToString(), tn);
                }
            }
        }
        /// <summary>
        /// Builds the warehouse tree. The query ignores uid and reads every depot, and the
        /// top-level call with a null node adds each depot directly under "全部仓库" without recursing.
        /// </summary>
        private void loadTree2(String uid, TreeNode treeNode)
        {
            TreeNode tn; //变量声明

            DataTable dt = conn.ExDataTable("select * from depot");

            if (uid == "0") //如果当前是顶级，添加“全部仓库”这个根节点
            {
                // The root's link passes 0 to treeSelect2, which getWhereStr's "c" branch turns
                // into " 1=1 ".
                TreeView2.Nodes.Add(new TreeNode("全部仓库", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect2(0);", ""));
            }

            foreach (DataRow dr in dt.Rows) //传入仓库给TreeNode，准备添加
            {
                tn = new TreeNode();
                tn.Text = dr["全称"].ToString();
                tn.Value = dr["id"].ToString();
                tn.NavigateUrl = "javascript:treeSelect2(" + tn.Value + ");";

                if (treeNode == null) //如果treeNode为空，添加到【全部仓库】节点下
                {
                    TreeView2.Nodes[0].ChildNodes.Add(tn); //添加为根节点TreeView下的树节点
                }
                else //添加为当前节点下的次级节点
                {
                    treeNode.ChildNodes.Add(tn);
                    loadTree2(dr["id"].ToString(), tn);
                }
            }
        }
       
       
        /// <summary>
        /// 删除方法
        /// </summary>
        /// <param name="id">需要删除的字段ID</param>
        /// <returns>返回提示信息的脚本</returns>
        private String delete(String id)
        {
            // Deleting needs the separate 产品基本信息-删除 right, on top of the query right checked in
            // Page_Load.
            if (!power.get(((进销存高级版.LoginUser)Session["login"]).UserID, "产品基本信息-删除")) return msgbox.show("您没有这个权限!");
            String js = "";
            // id is the list of checked stock row ids, for example "4,9". Only a non-empty,
            // all-numeric list reaches the SQL, and anything else returns an empty script.
            if (!String.IsNullOrEmpty(id) && isNumberList(id))
            {
                //勾选的是库存行,删除它们的商品
                String sql = String.Format("delete from product where id in (select 商品ID from stock where id in (" + id + "))");
                // result counts deleted product rows, not stock rows, and it alone decides the
                // success message and the log text.
                int result = conn.ExecuteSQL(sql);
                //删除其他的商品对应信息
                sql = String.Format("delete from unit where uid in (select 商品ID from stock where id in (" + id + "))");
                // The unit rows are selected through the same stock subquery, which still resolves
                // because stock rows are not deleted here.
                conn.ExecuteSQL(sql);
                if (result > 0)
                {
                    js = msgbox.show("删除成功!受影响数据" + result + "条。");

                    // On success, the message is followed by the refresh script so the table
                    // reloads.
                    js += 进销存高级版.js.frames_refresh();
                    conn.WriteLog((进销存高级版.LoginUser)Session["login"], "成功删除" + result + "条产品基本信息数据");
                }
                else
                {
                    js = msgbox.show("删除失败!");
                    conn.WriteLog((进销存高级版.LoginUser)Session["login"], "删除产品基本信息数据失败");
                }

            }
            return js;
        }
        
        /// <summary>
        /// 创建并返回包含表格数据的字符拼接，根据数据库表相关的信息。表格操作类：table
        /// </summary>
        /// <param name="tbName">传入数据库名称，如“user”</param>
        /// <param name="fldName">传入本表的主键字段名称，如“uid”</param>
        /// <param name="pageSize">每页数据数量</param>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="orderType">排序方式，true为顺序，false为倒序</param>
        /// <param name="strWhere">根据条件查找</param>
        /// <returns>返回表格数据字符拼接，准备写入HTML代码执行呈现</returns>
        private String createTD(String tbName, string fldName, int pageSize, int pageIndex, bool orderType, String strWhere)
        {

            //是否有权限查看进货价
            bool converPowerResult = power.get(((进销存高级版.LoginUser)Session["login"]).UserID, "库存查询-进货价");
            
            int rcount;
            // ts supplies the header markup (ThStr) and the comma list of output fields (DataStr)
            // for the stock table.
            tableStr ts = table.GetTable(tbName, true);//查询表格信息   
            // Because "a.id" is prepended, field 0 is the hidden row id, and the render loop
            // starts at index 1. Result column j then lines up with fldNameArr[j], because sbData
            // emits exactly one column per field in the same order.
            ts.DataStr = "a.id," + ts.DataStr;        //传入新的输出字段，加上隐藏的ID字段

            StringBuilder sb = new StringBuilder();   //声明变量
            string[] fldNameArr = ts.DataStr.Split(',');    //将类型由表格类的字符变为String字符接受
            sb.Append(ts.ThStr);

            StringBuilder sbData = new StringBuilder();
            // Display field names are mapped to joined columns: b is depot, c is product, d is
            // productClass, and e is unit, as declared in tbName below.
            for (int i = 0; i < fldNameArr.Length; i++)
            {
                if (fldNameArr[i] == "仓库")
                {
                    sbData.Append("b.全称 仓库,");
                }
                else if (fldNameArr[i] == "商品ID")
                {
                    sbData.Append("c.商品名称,");
                }
                else if (fldNameArr[i] == "商品类别")
                {
                    sbData.Append("d.全称 商品类别,");
                } 
                else if (fldNameArr[i] == "进货价") {
                    // The average purchase price per base unit is 历史金额/历史数量, with a zero result
                    // when 历史数量 is 0 to avoid dividing by zero. For example, 120/40 gives 3.
                    sbData.Append(" (select case 历史数量 when  0 then 0 else 历史金额/历史数量 end from  stock where ID = a.ID) 进货价,");
                }
                else if (fldNameArr[i] == "条形码" || fldNameArr[i] == "编码" || fldNameArr[i] == "规格")
                {
                    sbData.Append("e." + fldNameArr[i] + " " + fldNameArr[i] + ",");
                }
                else if (fldNameArr[i] == "单位")
                {
                    sbData.Append("e.换算比率,");
                }
                else if (fldNameArr[i] == "总价")
                {
                    // 总价 is that same average multiplied by the current 数量; for example, 3 × 24
                    // gives 72.
                    sbData.Append(" (select case 历史数量 when  0 then 0 else 历史金额/历史数量 end from  stock where ID = a.ID)*数量 as 总价,");
                }
                else
                {
                    sbData.Append(fldNameArr[i] + ",");
                }
            }
            // These two trailing columns come after all numbered fields, so they are read by name
            // and never by the index j.
            sbData.Append(" c.id 商品ID,e.默认单位 ");               //添加查询字段
            int fldCount = fldNameArr.Length;                 //获取总共有多少查询字段

            tbName = "stock a,depot b,product c,productClass d,unit e";
            // Joining unit on 商品ID yields one row per unit of a product, so the rows below use
            // 默认单位 to show the checkbox and name only once per product.
            strWhere += "and a.仓库=b.id and a.商品ID=c.id and c.商品类别=d.id and a.商品ID = e.uid";
            fldName += ",默认单位";

            //读取是否你的帐号执行统一仓库操作
            DataTable dt = conn.ExDataTable("select 仓库权限 from config ");
            // When config.仓库权限 is true, the rows are limited to the depots the current user
            // manages according to depotManager.
            if (dt.Rows.Count > 0)
            {
                bool result = (bool)dt.Rows[0][0];
                if (result)
                {
                    dt.Clear();
                    dt = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((进销存高级版.LoginUser)Session["login"]).UserID);
                    if (dt.Rows.Count > 0)
                    {
                        StringBuilder sb1 = new StringBuilder();
                        foreach (DataRow dr in dt.Rows)
                        {
                            sb1.Append(dr["仓库"] + ",");
                        }
                        // Removes the trailing comma, turning "1,3," into "1,3".
                        sb1.Remove(sb1.Length-1,1);
                        strWhere += " and b.id in ("+sb1+") " ;
                    }else{
                        // A user with no assigned depot gets the list (-1) instead of an empty
                        // one, because "in ()" is not valid SQL.
                        strWhere += " and b.id in (-1) " ;
                    }
                }

            }

            //库存数量
            double stockCount = 0;
            //数量显示颜色
            string sccolor = "";

            // rcount receives the total number of matching rows, which is reported after the rows
            // at the end.
            DataTable dtclass = page.pagination(tbName, sbData.ToString(), fldName, pageSize, pageIndex, orderType, strWhere, out rcount);

            //读取当前网页的展示栏位和宽度
            DataTable dtdw = conn.ExDataTable("select 显示宽度 from tableset where 表名='stock' and 是否显示=1 order by 排序 asc");

            // xz collects the ids shown on this page, comma terminated, for the 当前页统计 query.
            string xz = string.Empty;

            if (dtclass.Rows.Count > 0)
            {
                for (int i = 0; i < dtclass.Rows.Count; i++)
                {
                    sb.Append("<tr class='overRow'>");
                    String id = dtclass.Rows[i]["id"].ToString();

                    xz = xz + id + ",";

                    sb.Append("<td style='width:1%;'>");
                    //判断是否为默认单位 true 显示选着框
                    if ((bool)dtclass.Rows[i]["默认单位"]) {
                        sb.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    } else {
                        sb.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox' style='display:none'/>");
                    }
                    sb.Append("</td>");

                    //开始拼接
                    for (int j = 1; j < fldCount; j++)
                    {
                        // Column widths are read by position: tableset row j-1 is used for field
                        // j, so its visible rows must be in the same order as the fields, and
                        // there must be as many of them.
                        sb.Append("<td><div class=\"cutDiv\" style=\"width:"+dtdw.Rows[j-1][0]+"px\">");

                        if (fldNameArr[j] == "数量")
                        {
                            // 数量 is held in base units. It is shown divided by the unit's 换算比率, so
                            // 24 with a ratio of 12 shows "2.00", while the raw 24 is kept in the
                            // data attribute. A negative quantity is shown in red.
                            stockCount = (double)dtclass.Rows[i][j];
                            
                            if (stockCount < 0)
                            {
                                sccolor = "red";
                            }
                            else
                            {
                                sccolor = "black";
                            }

                            double DefaultUidCount = (double)dtclass.Rows[i]["换算比率"];

                            sb.Append("<div class=\"unitCount\" data=\"" + stockCount + "\"><font color=\"" + sccolor + "\">" + (stockCount / DefaultUidCount).ToString("0.00") + "</font></div>");
                        }
                        else if (fldNameArr[j] == "商品ID")
                        {
                            // The product name appears only on the default-unit row; the other
                            // unit rows of the same product show a blank cell.
                            bool isDefaultUnit = (bool)dtclass.Rows[i]["默认单位"];
                            if (isDefaultUnit) {
                                sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dtclass.Rows[i][j])));
                            }else{
                                sb.Append("&nbsp;");  
                            }
                            
                        }
                        else if (fldNameArr[j] == "单位")
                        {
                            //1、根据单位名称和商品id获取换算单位
                            sb.Append(HttpUtility.HtmlEncode(getUnit(dtclass.Rows[i][j].ToString(), dtclass.Rows[i]["商品id"].ToString())) + "(" + dtclass.Rows[i]["换算比率"] + ")");
                        }
                        else if (fldNameArr[j] == "总价")
                        {
                            sb.Append(((double)dtclass.Rows[i]["总价"]).ToString("C"));
                        }
                        else if (fldNameArr[j] == "进货价")
                        {
                            if (converPowerResult)
                            {                               
                                // The base-unit average is scaled to this row's unit; 3 per base
                                // unit with a ratio of 12 shows 36 in currency format. It is
                                // followed by the latest, lowest and highest prices from
                                // getinMoney.
                                double inmoney = (double)dtclass.Rows[i]["进货价"] * (double)dtclass.Rows[i]["换算比率"];
                                string inmoneystr = inmoney.ToString("C");
                                inmoneystr = "平均:" + inmoneystr + " " + getinMoney(dtclass.Rows[i]["商品id"].ToString(), dtclass.Rows[i]["换算比率"].ToString());
                                sb.Append("<div class=\"inmoney\" data=\""+inmoneystr+"\">"+inmoneystr+"</div>");
                            }
                            else
                            {
                                // Without the 库存查询-进货价 right the cell shows a text notice,
                                // although the average price is still part of the query.
                                sb.Append("你没权查看进货价");
                            }
                        }
                        else
                        {
                            sb.Append(HttpUtility.HtmlEncode(Convert.ToString(dtclass.Rows[i][j])));
                        }

                        

                        sb.Append("</div></td>");
                    }
                    sb.Append("</tr>");
                    sb.Append("\n\r");             //每做1次循环，就添加一个换行，让HTML代码真正的换行，方便在浏览器查看源码
                }
            }
            else
            {
                sb.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }

            //统计总价
            if (dtclass.Rows.Count > 0)
            {

                dtclass.Clear();
                // This total covers only this page's stock ids with positive 数量. Empty sums come
                // back as DBNull, whose text is "", and in that case the total line is skipped.
                string sql = "select sum((历史金额/历史数量)*数量) as 产品价值,SUM(数量) as 产品数量 from stock where 数量>0 and id in (" + xz.TrimEnd(',') + ");";
                dtclass = conn.ExDataTable(sql);

                if (dtclass.Rows[0]["产品价值"].ToString() != "" && dtclass.Rows[0]["产品数量"].ToString() != "")
                {
                    sb.Append("<tr><td colspan=\"" + fldCount + "\" style=\"padding:0\"><div class=\"tj\">" +
                                 "<img src=\"../images/tj.gif\"></img>" +
                                 "<label class=\"tjlabel\">当前页统计</label>" +
                                 "<label class='tjlabel'>库存产品价值：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品价值"]).ToString("C") + "</label>" +
                                 "<label class='tjlabel'>库存产品数量：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品数量"]).ToString("0.00") + "</label>" +
                                 "</div></td></tr>");
                }


                dtclass.Clear();
                // The 默认单位=1 filter keeps one joined row per stock record, so the unit join does
                // not multiply the sums for this total.
                sql = "select sum((历史金额/历史数量)*数量) as 产品价值,SUM(数量) as 产品数量 from " + tbName + " where 数量>0 and 默认单位=1 and " + strWhere + ";";
                dtclass = conn.ExDataTable(sql);

                if (dtclass.Rows[0]["产品价值"].ToString() != "" && dtclass.Rows[0]["产品数量"].ToString() != "")
                {
                    sb.Append("<tr><td colspan=\"" + fldCount + "\" style=\"padding:0\"><div class=\"tj\">" +
                                 "<img src=\"../images/tj.gif\"></img>" +
                                 "<label class=\"tjlabel\">当前条件统计</label>" +
                                 "<label class='tjlabel'>库存产品价值：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品价值"]).ToString("C") + "</label>" +
                                 "<label class='tjlabel'>库存产品数量：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品数量"]).ToString("0.00") + "</label>" +
                                 "</div></td></tr>");
                }

                dtclass.Clear();
                // This total covers all stock with positive 数量, ignoring the search and depot
                // conditions.
                sql = "select sum((历史金额/历史数量)*数量) as 产品价值,SUM(数量) as 产品数量 from stock where 数量>0;";
                dtclass = conn.ExDataTable(sql);

                if (dtclass.Rows[0]["产品价值"].ToString() != "" && dtclass.Rows[0]["产品数量"].ToString() != "")
                {
                    sb.Append("<tr><td colspan=\"" + fldCount + "\" style=\"padding:0\"><div class=\"tj\">" +
                                 "<img src=\"../images/tj.gif\"></img>" +
                                 "<label class=\"tjlabel\">所有数据统计</label>" +
                                 "<label class='tjlabel'>库存产品价值：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品价值"]).ToString("C") + "</label>" +
                                 "<label class='tjlabel'>库存产品数量：</label>" +
                                 "<label class='tjcount'>" + ((double)dtclass.Rows[0]["产品数量"]).ToString("0.00") + "</label>" +
                                 "</div></td></tr>");
                }
                dtclass.Clear();
                dtclass = null;
            }
            // The total match count is appended after the "<RecordCount>" marker, so it follows
            // all table rows.
            sb.Append("<RecordCount>" + rcount);                //添加查询结果记录总数
            return sb.ToString();
        }

        /// <summary>
        /// 根据换算比率和商品id获取单位名称
        /// </summary>
        /// <param name="unitNum">单位换算比率</param>
        /// <param name="id">商品id</param>
        /// <returns>换算比率对应的单位名称</returns>
        private String getUnit(String unitNum, String id)
        {
            //查询出单位换算比例对应的单位标准名称
            DataTable dt = conn.ExDataTable("select 单位名称 from unit where 换算比率=" + unitNum + " and uid=" + id);
            // The first unit of the product with the given ratio supplies the name; if none
            // matches, the result is an empty string.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }


        //根据产品单位和商品id 返回最近、最低、最高采购价格
        private String getinMoney(String id, String unitNum)
        {
            //查询出价格
            string sql = "select 最低采购价,最高采购价,最近采购价 from  buyHistory where 商品ID =" + id + " and 单位=" + unitNum;
            // unitNum is the 换算比率 value, so the history is looked up per product and per unit
            // size.
            DataTable dt = conn.ExDataTable(sql);

            StringBuilder sb = new StringBuilder();

            double maxprice = 0;
            double minprice = 0;
            double recentprice = 0;

            // Each price keeps its last non-empty value across the rows and stays 0 when there are
            // no rows or the column is null.
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["最低采购价"].ToString() != "")
                {
                   minprice = (double)dr["最低采购价"];
                }
                if (dr["最高采购价"].ToString() != "")
                {
                    maxprice = (double)dr["最高采购价"];
                }
                if (dr["最近采购价"].ToString() != "")
                {
                    recentprice = (double)dr["最近采购价"];
                }
            }
            // Prices are formatted with "C", which uses the currency symbol of the current
            // culture.
            sb.Append("最近:" + recentprice.ToString("C") + " ");
            sb.Append("最低:" + minprice.ToString("C") + " ");
            sb.Append("最高:" + maxprice.ToString("C")) ;
            return sb.ToString();
        }

    }
}

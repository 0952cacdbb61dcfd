/*
 * Serves the product list page: one URL answers several query-string requests, and otherwise it
 * renders the category tree. Every request must pass the login and "产品基本信息-查询" checks, and delete
 * and copy then check their own permission as well. A type=refresh request turns whereName/where
 * into a condition, which createTD joins to product-to-unit matching, pages and renders as table
 * rows followed by a record count. delete, copy and getSelect return message script or option
 * markup, and each of these ends the response before the tree is built.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace 进销存高级版.product
{
    public partial class productBase : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Turns off response caching so every list refresh and action request reaches the
            // server again.
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //判断有登录
            if (Session["login"] == null)
            {
                // Without a session the page only emits an alert-and-redirect script and stops, so
                // none of the request types below run.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            // The query permission gates every request type, delete and copy included, before
            // their own checks.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "产品基本信息-查询");

            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            // Both the column name and the search text are HTML-decoded, and either is null when
            // its parameter is absent.
            string whereName = Server.HtmlDecode(Request.QueryString["whereName"]);
            string where = Server.HtmlDecode(Request.QueryString["where"]);
            if (type == "refresh")
            {
                // Missing paging values default to 15 rows and page 1, and page "0" is moved to 1.
                string pagesize = Request.QueryString["pagesize"];
                string page = Request.QueryString["page"];
                if (string.IsNullOrEmpty(pagesize))
                {
                    pagesize = "15";
                }
                if (string.IsNullOrEmpty(page))
                {
                    page = "1";
                }
                if (page == "0")
                {
                    page = "1";
                }
                // Doubling single quotes keeps the search text inside the '%...%' literals below;
                // O'Neil becomes O''Neil. The value stays null when where is missing.
                string likeWhere = where == null ? null : where.Replace("'", "''");
                string searchStr = "";
                if (whereName == "id")
                {
                    // Category search joins the chosen id with all its descendants. With where
                    // "3", child 5 and grandchild 8, getIdStr("3") returns "5,8,", so idstr
                    // becomes "3,5,8," and then "3,5,8".
                    if (where != "" && isIdList(where))
                    {
                        string idstr = where + "," + getIdStr(where);
                        // The trailing comma is always present because a comma follows where even
                        // when getIdStr returns "" for a leaf.
                        idstr = idstr.Remove(idstr.Length - 1, 1);
                        searchStr = " 商品类别 in (" + idstr + ")";
                    }                    
                }
                else if (whereName == "单位")
                {
                    // The unit name lives in the unit table, aliased b in createTD, as 单位名称.
                    searchStr = "b.单位名称 like '%" + likeWhere + "%'";
                }
                else if (whereName == "条形码" || whereName == "编码")
                {
                    // Barcode and code are unit columns too, and whereName can only be one of
                    // these two literals here.
                    searchStr = "b."+whereName+ " like '%" + likeWhere + "%'";
                }
                else if (where != "" && whereName != null && Regex.IsMatch(whereName, @"^\w+$"))
                {
                    searchStr = whereName + " like '%" + likeWhere + "%'";
                }
                else
                {
                    // Matches every row; createTD appends its join condition after this with
                    // "and".
                    searchStr = " 1=1 ";
                }

                // createTD replaces the table name with the product/unit join and adds 默认单位 to the
                // sort field.
                Response.Write(createTD("product", "a.id", Convert.ToInt32(pagesize), Convert.ToInt32(page), true, searchStr));
                // Ending the response here means only the generated rows reach the client, with no
                // page or tree markup.
                Response.End();
            }
            else if (type == "delete")
            {
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
            }
            else if (type == "copy")
            {
                string copyID = Request.QueryString["copyID"];
                Response.Write(copy(copyID));
                Response.End();
            }
            else if (type == "getSelect")
            {
                Response.Write(getSearchDr());
                Response.End();
            }
            if (!IsPostBack)
            {
                // The tree is built from root id "0" only on the first GET; postbacks skip the
                // rebuild.
                loadTree("0", null);
            }
        }

        /// <summary>
        /// 判断是否为逗号分隔的数字ID列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static bool isIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return false;
            }
            // Every comma-separated part must parse as an int: "3,5,8" passes, and "3,,8" fails on
            // the empty part. int.TryParse also accepts a sign and surrounding spaces, so "3, -5"
            // passes.
            foreach (string part in ids.Split(','))
            {
                int n;
                if (!int.TryParse(part, out n))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获取商品列表查询条件
        /// </summary>
        /// <returns></returns>
        private string getSearchDr()
        {
            // Only visible columns, in 排序 order: the same selection createTD reads its column
            // widths from.
            DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableset where 表名='productBase' and 是否显示=1  order by 排序");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                // The category column is left out because category filtering goes through the "id"
                // branch of Page_Load.
                if (dr["字段名"].ToString() != "商品类别")
                {
                    // The option value is the raw column name, which comes back as whereName on a
                    // refresh request.
                    sb.Append("<option value=\"" + dr["字段名"] + "\">" + dr["显示名"] + "</option>");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 递归获取类别下所有的子ID列表
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        private string getIdStr(string uid)
        {
            // Depth-first: each child id is written with a trailing comma and then followed by its
            // own descendants, so a leaf yields "". One query runs per visited node, and the
            // recursion relies on the 上级 links forming a tree without loops.
            DataTable dt = conn.ExDataTable("select id from productClass where 上级=" + uid + "");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append(dr["id"] + ",");
                sb.Append(getIdStr(dr["id"].ToString()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 加载产品类别目录树
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="treeNode"></param>
        private void loadTree(string uid, TreeNode treeNode)
        {
            // Fetches the direct children of uid and recurses into each, so the whole tree costs
            // one query per node.
            DataTable dt = conn.ExDataTable("select * from productclass where 上级=" + uid + "");
            if (uid == "0")
            {
                // On the root call a "全部分类" node with value "all" is added first, which is why
                // top-level categories attach to TreeView1.Nodes[0].
                TreeView1.Nodes.Add(new System.Web.UI.WebControls.TreeNode("全部分类", "all", "../images/cnicon_nuvola2_1121955327140.gif", "javascript:treeSelect(0);", ""));
            }
            foreach (DataRow dr in dt.Rows)
            {
                TreeNode tn = new TreeNode();
                // The name is HTML-encoded for display, and the id becomes both the node value and
                // the treeSelect argument.
                tn.Text = HttpUtility.HtmlEncode(dr["全称"].ToString());
                tn.Value = dr["id"].ToString();
                tn.NavigateUrl = "javascript:treeSelect(" + tn.Value + ");";
                if (treeNode == null)
                {
                    TreeView1.Nodes[0].ChildNodes.Add(tn);
                    loadTree(dr["id"].ToString(), tn);
                }
                else
                {
                    treeNode.ChildNodes.Add(tn);
                    loadTree(dr["id"].ToString(), tn);
                }
            }
        }
        /// <summary>
        /// 复制商品及单位列表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string copy(string id)
        {
            // Copying needs its own permission on top of the query permission.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "产品基本信息-复制");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            string str = "";
            if (!string.IsNullOrEmpty(id))
            {
                //去掉ID中相邻重复的商品
                string[] idArry = id.Split(',');
                // Only adjacent duplicates are removed. "4,4,7,4" keeps 4, skips 4, keeps 7, then
                // keeps 4 because it differs from 7, giving "4,7,4".
                string newID = string.Empty;
                if (idArry.Length > 0)
                {
                    newID = idArry[0];
                }
                id = newID + ",";
                for (int i = 1; i < idArry.Length; i++)
                {
                    if (idArry[i] != newID)
                    {
                        id += idArry[i] + ",";
                        newID = idArry[i];
                    }
                }
                id = id.TrimEnd(',');
                // Validation comes after deduplication, so any empty or non-numeric part rejects
                // the whole request before anything is inserted.
                if (!isIdList(id))
                {
                    return msgbox.show("复制失败!");
                }

                string[] idList = id.Split(',');
                string sql = string.Empty;
                int cp = 0;

                //条形码 | 编号 可重复 设置
                DataTable dt = conn.ExDataTable("select top 1 允许条形码重复,允许编码重复 from config");
                // With no config row both are treated as allowed. A disallowed column is left out
                // of the unit insert, so the copies do not take the source's barcode or code.
                bool isTMH = true, isBHFZ = true;
                if (dt.Rows.Count > 0)
                {
                    isTMH = (bool)dt.Rows[0]["允许条形码重复"];
                    isBHFZ = (bool)dt.Rows[0]["允许编码重复"];
                }

                string tmh = "条形码,";
                string bhfz = "编码,";

                if (!isTMH)
                {
                    tmh = "";
                }
                if (!isBHFZ)
                {
                    bhfz = "";
                }

                for (int i = 0; i < idList.Length; i++)
                {
                    // The insert and SCOPE_IDENTITY run as one batch and return the new product
                    // id. An id with no product inserts nothing, yields NULL, and is skipped
                    // without being counted.
                    sql = string.Format("insert into product (商品名称,拼音码,商品类别,积分系数,备注,停用,扩展1,扩展2,扩展3,扩展4) select 商品名称,拼音码,商品类别,积分系数,备注,停用,扩展1,扩展2,扩展3,扩展4 from product where ID={0}; select SCOPE_IDENTITY();", idList[i]);
                    object copyID = conn.ExecuteScalarSQL(sql);
                    if (copyID == null || copyID == DBNull.Value) continue;
                    cp++;
                    // {0} is the source product id, {1} and {2} are the optional barcode and code
                    // columns with their commas, and {3} is the new product id. Every unit row of
                    // the source is copied onto the new product.
                    sql = string.Format("insert into unit (UID,默认单位,单位名称,换算比率,{1}{2}规格,零售价,会员价,最低售价,预设售价1,预设售价2,预设售价3,预设售价4,预设折扣1,预设折扣2,预设折扣3,预设折扣4,扩展1,扩展2,扩展3,扩展4) select {3},默认单位,单位名称,换算比率,{1}{2}规格,零售价,会员价,最低售价,预设售价1,预设售价2,预设售价3,预设售价4,预设折扣1,预设折扣2,预设折扣3,预设折扣4,扩展1,扩展2,扩展3,扩展4 from unit where UID={0}", idList[i], tmh, bhfz, Convert.ToInt64(copyID));
                    conn.ExecuteSQL(sql);
                }

                // cp counts copied products, not unit rows.
                if (cp > 0)
                {
                    str = msgbox.show("复制成功!受影响数据" + cp + "条。");
                    str += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功复制" + cp + "条产品基本信息数据");
                }
                else
                {
                    str = msgbox.show("复制失败!");
                    conn.WriteLog((LoginUser)Session["login"], "复制产品基本信息数据失败");
                }
            }
            return str;
        }
        /// <summary>
        /// 删除商品以及与商品相关的 商品单位信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string delete(string id)
        {
            // Deleting needs its own permission on top of the query permission.
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "产品基本信息-删除");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            // An empty id skips this check, and any other value must be a plain integer list
            // before it goes into the IN clauses.
            if (!string.IsNullOrEmpty(id) && !isIdList(id))
            {
                return msgbox.show("删除失败!");
            }
            //查询  要删除的商品不存在库存大于 零的商品
            if ((int)conn.ExecuteScalarSQL("select count(*) from stock where 商品ID in (" + id + ") and 数量>0") > 0)
            {
                // Reached when any listed product still has stock 数量 above zero. The whole batch
                // is refused before anything is deleted.
                string str = msgbox.show("删除失败!<br />还有商品的库存大于0");
                conn.WriteLog((LoginUser)Session["login"], "删除产品基本信息数据失败");
                return str;
            }

            string s = "";
            if (!string.IsNullOrEmpty(id))
            {
                // Products go first, and their count decides the message. The unit rows for the
                // same ids are deleted afterwards in either case.
                string sql = string.Format("delete from product where id in (" + id + ")");
                int i = conn.ExecuteSQL(sql);
                sql = string.Format("delete from unit where uid in (" + id + ")");
                conn.ExecuteSQL(sql);
                if (i > 0)
                {
                    s = msgbox.show("删除成功!受影响数据" + i + "条。");
                    s += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + i + "条产品基本信息数据");
                }
                else
                {
                    s = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除产品基本信息数据失败");
                }
            }
            return s;
        }
        private string createTD(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere)
        {
            int recordCount;
            // id is put in front of the configured columns so it is always column 0 of the result.
            tableStr ts = table.GetTable("productBase",true);
            ts.DataStr = "id," + ts.DataStr;
            string[] tableField = ts.DataStr.Split(',');
            //拼接查询字段
            StringBuilder rs = new StringBuilder();
            for (int k = 0; k < tableField.Length; k++)
            {
                // Barcode, code and spec come from unit b, 单位 maps to b.单位名称, and everything else
                // comes from product a. For DataStr "商品名称,单位" the list is
                // "a.id,a.商品名称,b.单位名称,b.换算比率,b.默认单位".
                if (tableField[k] == "条形码" || tableField[k] == "编码" || tableField[k] == "规格")
                {
                    rs.Append("b.");
                    rs.Append(tableField[k]);
                    rs.Append(",");
                }
                else if (tableField[k] == "单位")
                {
                    rs.Append("b.");
                    rs.Append("单位名称,");
                }
                else
                {
                    rs.Append("a.");
                    rs.Append(tableField[k]);
                    rs.Append(",");
                }
            }
            rs.Append("b.换算比率,b.默认单位,");
            string sqlStr = rs.ToString();
            sqlStr = sqlStr.TrimEnd(',');
            // The join yields one row per unit of each product. strWhere must already hold a
            // condition before the appended "and", and the sort becomes id followed by 默认单位.
            tbName = "product a,unit b ";
            strWhere += " and a.id=b.uid ";
            fldName += ",默认单位 ";

            DataTable dt = page.pagination(tbName, sqlStr, fldName, pageSize, pageIndex,
                                            orderType, strWhere, out recordCount);
            StringBuilder s = new StringBuilder();
            string[] arrField = ts.DataStr.Split(',');
            int fieldCount = arrField.Length;
            //获取表头
            s.Append(ts.ThStr);
            // Row j-1 gives the width for result column j, because column 0 is the prepended id.
            DataTable dtwidth = conn.ExDataTable("select 显示宽度 from tableset where 表名='productBase' and 是否显示=1 order by 排序 asc");
            //datatable中添加行
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string ID = dt.Rows[i]["id"].ToString();
                    s.Append("<tr class='overRow'>");
                    s.Append("<td style='width:30px'>");//复选框
                    // Only the default unit's row shows its checkbox, so each product has one
                    // selectable row; its other unit rows carry a hidden one.
                    if ((bool)dt.Rows[i]["默认单位"])
                    {
                        s.Append("<input id=\"Checkbox" + ID + "\" type=\"checkbox\" dataID=\"" + ID + "\" class='checkbox'/>");
                    }
                    else
                    {
                        s.Append("<input id=\"Checkbox" + ID + "\" type=\"checkbox\" dataID=\"" + ID + "\" class='checkbox' style='display:none'/>");
                    }
                    s.Append("</td>");
                    // j starts at 1 to skip id. Cells are read by position, which matches because
                    // the select list was built in the same field order, with 换算比率 and 默认单位 after
                    // all displayed columns.
                    for (int j = 1; j < fieldCount; j++)
                    {
                        s.Append("<td><div class=\"cutDiv\" style=\"width:" + dtwidth.Rows[j - 1][0] + "px\">");
                        if (arrField[j] == "商品类别")
                        {
                            // The stored category id becomes its 全称 via getClass, at one query per
                            // row.
                            s.Append(HttpUtility.HtmlEncode(getClass(dt.Rows[i][j].ToString())));
                        }
                        else if (arrField[j] == "商品名称")
                        {
                            bool pdMR = (bool)dt.Rows[i]["默认单位"];
                            // The name appears only on the default unit's row, and the product's
                            // other unit rows show a blank cell.
                            if (pdMR)
                            {
                                s.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
                            }
                            else
                            {
                                s.Append("&nbsp;");
                            }
                        }
                        else if (arrField[j] == "单位")
                        {
                            // For example, unit 箱 with ratio 12 is shown as "箱(12)".
                            s.Append(HttpUtility.HtmlEncode(dt.Rows[i][j] + "(" + dt.Rows[i]["换算比率"] + ")"));
                        }
                        else if (arrField[j] == "停用")
                        {
                            // For a bit column the value converts to True or False, which picks
                            // cbTrue.gif or cbFalse.gif.
                            s.Append("<img src=\"../images/cb" + dt.Rows[i][j] + ".gif\"></img>");
                        }
                        else
                        {
                            s.Append(HttpUtility.HtmlEncode(Convert.ToString(dt.Rows[i][j])));
                        }
                        s.Append("</div></td>");
                    }
                    s.Append("</tr>");
                    s.Append("\n\r");
                }
            }
            //无数据行添加
            else
            {
                s.Append("<tr><td style=\"width:1%\"></td><td>没有数据</td></tr>");
            }
            // The total count follows the rows behind a <RecordCount> marker, so rows and total
            // travel in one string.
            s.Append("<RecordCount>" + recordCount);
            return s.ToString();
        }

        private string getClass(string ID)
        {
            // An empty id returns "" without a query, and an unmatched id also yields "".
            if (string.IsNullOrEmpty(ID))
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

        private string getDepartmentName(string ID)
        {
            DataTable dt = conn.ExDataTable("select 全称 from department where id =" + ID);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
    }
}

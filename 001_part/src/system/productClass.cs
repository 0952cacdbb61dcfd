/*
 * Manages the product category tree through query-string commands that return raw text.
 * type=refresh writes table rows for the whole tree, and type=delete removes the listed categories
 * and writes a message script. Login and the 产品类别管理-查询 permission gate every request, and delete
 * also needs 产品类别管理-删除. Categories point to their parent through 上级, with 0 meaning top level, and
 * both listing and deleting walk that link recursively.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace 进销存高级版.system
{
    public class productClass : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            //权限判断
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "产品类别管理-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }
            string type = Request.QueryString["type"];
            // Other type values fall through and the page renders normally. Each command ends the
            // response so that only its text is sent.
            switch (type)
            {
                case "refresh":
                    //刷新列表数据
                    Response.Write(createTD("0", 0));
                    Response.End();
                    break;
                case "delete":
                    //删除选中数据
                    string deleteID = Request.QueryString["deleteID"];
                    Response.Write(delete(deleteID));
                    Response.End();
                    break;
            }

        }
        private string delete(string id)
        {
            //权限判断
            bool hasPower = power.get(((LoginUser)Session["login"]).UserID, "产品类别管理-删除");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }

            string str = "";
            // deleteID is a comma-separated list such as 3,5,9, and entries that are not integers
            // are skipped.
            if (!string.IsNullOrEmpty(id))
            {
                int res = 0;
                string[] arr = id.Split(',');
                for (int i = 0; i < arr.Length; i++)
                {
                    int categoryId;
                    if (!int.TryParse(arr[i], out categoryId))
                    {
                        continue;
                    }
                    // A category with child categories or products stops the whole request at that
                    // entry. Categories earlier in the list have already been deleted by then.
                    if ((int)conn.ExecuteScalarSQL("select count(*) from productclass where 上级=" + arr[i]) > 0)
                    {
                        str = msgbox.show("删除失败!<br />这个类别下面还有子类");
                        conn.WriteLog((LoginUser)Session["login"], "删除产品类别数据失败");
                        return str;
                    }
                    if ((int)conn.ExecuteScalarSQL("select count(*) from product where 商品类别=" + arr[i]) > 0)
                    {
                        str = msgbox.show("删除失败!<br />这个类别下面还有商品数据");
                        conn.WriteLog((LoginUser)Session["login"], "删除产品类别数据失败");
                        return str;
                    }
                    res += _delete(arr[i]);
                    
                }
                // res sums the rows removed across all entries. A total of zero, for example when
                // every entry was skipped or no id existed, reports failure.
                if (res > 0)
                {
                    str = msgbox.show("删除成功!受影响数据" + res + "条。");
                    str += js.frames_refresh();
                    conn.WriteLog((LoginUser)Session["login"], "成功删除" + res + "条产品类别数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除产品类别数据失败");
                }
            }
            return str;
        }
        /// <summary>
        /// 递归删除多级
        /// </summary>
        /// <param name="id"></param>
        private int _delete(string id)
        {
            int res = 0;
            // Deletes descendants depth-first before the node itself and returns the total rows
            // removed. For example, category 5 with children 7 and 8 deletes 7, then 8, then 5,
            // and returns 3.
            DataTable dt2 = conn.ExDataTable("select id from productclass where 上级 = " + id);

            foreach (DataRow dr3 in dt2.Rows)
            {
                res += _delete(dr3["id"].ToString());
            }
            res += conn.ExecuteSQL("delete from productclass where id=" + id);
            return res;

        }
        private string createTD(string uid, int kg)
        {
            DataTable dt = conn.ExDataTable("select * from productclass where 上级=" + uid);
            if (dt.Rows.Count > 0)
            {
                StringBuilder sb2 = new StringBuilder();
                int i = 1;

                // kg is the indent level for this call's rows: 0 at the top level, otherwise one
                // more than the caller's level. It changes once before the loop, so all siblings
                // share the same level.
                if (uid == "0")
                {
                    kg = 0;
                }
                else
                {
                    kg++;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    sb2.Append("<tr class='overRow'>");
                    string id = dr["id"].ToString();
                    sb2.Append("<td>");
                    sb2.Append("<input id=\"Checkbox" + id + "\" type=\"checkbox\" dataID=\"" + id + "\" class='checkbox'/>");
                    sb2.Append("</td>");
                    sb2.Append("<td>");
                    if (kg == 0)
                    {
                        sb2.Append("<span>" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                    }
                    else
                    {
                        string src = "";
                        // The last sibling gets tv0.gif and the others tv1.gif. Indentation is 16
                        // px per level, so a grandchild of a top category is padded 32 px.
                        if (i == dt.Rows.Count) src = "tv0.gif"; else src = "tv1.gif";
                        sb2.Append("<img src=\"../images/" + src + "\" style=\"float:left;padding-left:" + (kg * 16) + "px;padding-right:2px\">" + HttpUtility.HtmlEncode(dr["全称"].ToString()) + "</span>");
                    }

                    sb2.Append("</td>");
                    sb2.Append("<td>");
                    sb2.Append(HttpUtility.HtmlEncode(dr["拼音码"].ToString()));
                    sb2.Append("</td>");
                    sb2.Append("<td>");
                    sb2.Append(HttpUtility.HtmlEncode(dr["编码"].ToString()));
                    sb2.Append("</td>");
                    sb2.Append("</tr>");
                    sb2.Append("\n\r");
                    // Each category's children are emitted right after its own row, giving a
                    // depth-first order that matches the indentation.
                    sb2.Append(createTD(id, kg));
                    i++;
                }

                return sb2.ToString();
            }
            return "";
        }
    }
}

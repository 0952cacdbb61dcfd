/*
 * Manages the basic unit list on one page. A query-string type chooses between writing the table
 * rows (refresh), deleting one unit by id, and adding a unit; each of these writes a fragment and
 * ends the response. Access needs a login and the 基本单位管理-查询 permission. Delete and add also check
 * their own 删除 and 添加 permissions. Writes go through conn, and deletes are logged.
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
    public partial class addunit : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);


            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "基本单位管理-查询");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower("您没有这个权限!", "../desk.aspx"), true);
                return;
            }

            string type = Request.QueryString["type"];
            if (string.IsNullOrEmpty(type))
            {
                createTD();
                return;
            }
            else if (type == "refresh")
            {
                // Only the generated <tr> markup is written, because Response.End stops the rest
                // of the page from rendering.
                Response.Write(createTD());
                Response.End();
                return;
            }
            else if (type == "delete")
            {
                string deleteID = Request.QueryString["deleteID"];
                Response.Write(delete(deleteID));
                Response.End();
                return;
            }
            else if (type == "add")
            {
                // Each field is HTML-decoded here, and add escapes the values for SQL.
                string unit = Server.HtmlDecode(Request.QueryString["unit"]);
                string py = Server.HtmlDecode(Request.QueryString["py"]);
                string code = Server.HtmlDecode(Request.QueryString["code"]);
                Response.Write(add(unit, py, code));
                Response.End();
                return;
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
            // Because of this second check, a user with view rights but no delete right gets only
            // the refusal message.
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "基本单位管理-删除");
            if (!hasPower)
            {
                return msgbox.show("您没有这个权限!");
            }
            string str = "";
            int deleteId;
            // An empty or non-numeric id skips the delete and returns an empty string, so nothing
            // visible is written back.
            if (!string.IsNullOrEmpty(id) && int.TryParse(id, out deleteId))
            {
                // The id has already been parsed to an int, so only a number is concatenated into
                // the SQL.
                int i = conn.ExecuteSQL("delete from unitbase where id="+deleteId);
                if (i > 0)
                {
                    str = msgbox.show("删除成功!");
                    str += js.frames_refresh();//局部刷新当前表格
                    conn.WriteLog((LoginUser)Session["login"],"成功删除"+i+"条单位数据");
                }
                else
                {
                    str = msgbox.show("删除失败!");
                    conn.WriteLog((LoginUser)Session["login"], "删除单位数据失败");
                }
            }
            return str;
        }
        #endregion

        #region 添加数据方法
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="unit">单位名称</param>
        /// <param name="py">拼音码</param>
        /// <param name="code">编码</param>
        /// <returns>string 结果(msgbox.show())</returns>
        private string add(string unit,string py, string code)
        {
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "基本单位管理-添加");
            if (!hasPower)
            {
                return "alert('你没有这个权限');";
            }

            // Only an empty name is refused. A blank pinyin code is filled in just below.
            if (unit == "")
                return msgbox.show("单位名不能为空!!");
            string _py = py;
            if (_py == "")
            {
               // A blank 拼音码 is replaced by PinYin2.getpystring(unit) before the insert.
               _py= PinYin2.getpystring(unit);
            }
            string sql = String.Format("insert into unitbase (全称,拼音码,编码) values ('{0}','{1}','{2}')", sqlText(unit), sqlText(_py), sqlText(code));
            int i = conn.ExecuteSQL(sql);
            if (i > 0)
            {
                string str = msgbox.show("添加成功!");
                str += js.frames_refresh();
                return str;
            }
            else
            {
                string str = msgbox.show("添加失败!");
                return str;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a '...' SQL literal. Null stays null, and
        /// String.Format writes null as an empty string.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region 生成行
        /// <summary>
        /// 生成行
        /// </summary>
        /// <returns>生成的行字符串</returns>
        private string createTD()
        {
            DataTable dt = conn.ExDataTable("select * from unitbase");
            if (dt.Rows.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                // i is both the displayed row number, starting at 1, and the odd/even switch. Odd
                // rows get overRow, and even rows get row2 as well.
                int i = 1;
                string _id;
                foreach (DataRow row in dt.Rows)
                {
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
                    sb.Append(i);
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["全称"].ToString()));
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["拼音码"].ToString()));
                    sb.Append("</td>");
                    sb.Append("<td>");
                    sb.Append(HttpUtility.HtmlEncode(row["编码"].ToString()));
                    sb.Append("</td>");
                    sb.Append("<td>");
                    // The edit button passes the id directly to edit(). The delete button stores
                    // the id in dataID and passes itself to _delete.
                    sb.Append("<input type=\"button\" value=\"修 改\" class=\"button\" onclick=\"edit(" + _id + ")\"/>&nbsp;<input type=\"button\" value=\"删 除\" class=\"button\" dataID=\"" + _id + "\" onclick=\"_delete(this)\"/>");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    i++;
                }
                return sb.ToString();
            }
            else { 
                // An empty table yields an empty string rather than a placeholder row.
                return ""; 
            }

        }
        #endregion
    }
}

/*
 * Serves the add-depot dialog behind a login check and the 仓库管理-添加 permission. A request with
 * type=add inserts a depot and its manager links and writes back a script result. A normal first
 * load fills the category dropdown and a checkbox list of users. A request that fails either check
 * only registers an alert script and stops.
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
using System.Text;

namespace 进销存高级版.system
{
    public partial class addDepot : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // No-cache headers stop browsers from reusing a stored copy of the dialog or of an add
            // response.
            this.Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }

            // The session value is cast to LoginUser for its UserID, so the login check above has
            // to run first.
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "仓库管理-添加");
            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }

            string type = Request.QueryString["type"];
            // addStr arrives HTML-encoded in the query string and is decoded before add splits it.
            string addStr = Server.HtmlDecode(Request.QueryString["addStr"]);
            if (type == "add")
            {
                if (addStr != "")
                {
                        // The add result is a client script string. Response.End stops the page,
                        // so only that script is sent back.
                        Response.Write(add(addStr));//添加数据
                        Response.End();
                        return;
                }
            }
            else
            {
                // Postbacks skip this step so the dropdown and user list are not rebuilt and
                // filled twice.
                if (!IsPostBack)//第一次加载页面
                {
                    loadUsers();
                    loadDr();
                }
            }
        }

        #region 加载下拉菜单
        /// <summary>
        /// 加载下拉菜单
        /// </summary>
        private void loadDr()
        {
            DataTable dt = conn.ExDataTable("select * from depotclass");
            if (dt.Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    depot_class.Items.Add(new ListItem(row["全称"].ToString(), row["ID"].ToString()));
                }
            }
            else
            {
                // With no categories a depot cannot be classified. The script points the first
                // top-level frame at category management and closes the dialog.
                string str = "alert('请先添加仓库类别!现转到类别管理');";
                str += "window.top.frames[0].location.href='../system/depotClass.aspx';";
                str += "window.top.Dialog.close();";
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", str, true);
            }
        }
        #endregion

        #region 添加数据方法
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="addStr">以θ分隔的仓库数据</param>
        /// <returns>结果</returns>
        private string add(string addStr)
        {
            // Fields by position are 0 全称, 1 拼音码, 2 编码, 3 备注, 4 comma-separated manager user IDs,
            // and 5 category ID. Fewer than six parts throws IndexOutOfRangeException.
            string[] a = addStr.Split('θ');
            int classId;
            // A non-numeric category stops before any insert, because the category goes into the
            // SQL unquoted.
            if (!int.TryParse(a[5], out classId))
            {
                return msgbox.show("添加失败!");
            }
            // The text fields have their single quotes doubled so each fits inside its '...'
            // literal.
            string sql = String.Format("insert into depot (全称,拼音码,编码,备注,类别) values ('{0}','{1}','{2}','{3}',{4})", a[0].Replace("'", "''"), a[1].Replace("'", "''"), a[2].Replace("'", "''"), a[3].Replace("'", "''"), classId);
            int i = conn.ExecuteSQL(sql);
            // The new depot's ID is taken as the largest id in depot.
            DataTable dt = conn.ExDataTable("select top 1 id from depot order by id desc");

            string[] ids = a[4].Split(',');
            if (i > 0 && dt.Rows.Count > 0)
            {
                int managerId;
                // Manager links are written only when the depot insert affected a row. Each ID
                // that parses becomes one depotManager row, so with a[4] = "1,x,3" rows are
                // inserted for users 1 and 3 and x is skipped.
                for(int p=0;p<ids.Length;p++){
                    if (int.TryParse(ids[p], out managerId))
                    {
                        conn.ExecuteSQL(string.Format("insert into depotManager (管理员,仓库) values ({0},{1})", managerId, dt.Rows[0][0]));
                    }
                }
            }
            


            // The success message and the log entry depend only on the depot insert, not on the
            // manager links.
            if (i > 0)
            {
                string str = msgbox.show("添加成功!");
                conn.WriteLog((LoginUser)Session["login"],"添加仓库:"+a[0]+" 成功");
                str += js.frames_refresh();
                return str;
            }
            else
            {
                string str = msgbox.show("添加失败!");
                conn.WriteLog((LoginUser)Session["login"], "添加仓库:" + a[0] + " 失败");
                return str;
            }
        }
        #endregion

        #region 加载管理员
        /// <summary>
        /// Builds the user checklist as table rows, with class row2 on every second row. Each
        /// checkbox carries the user id in its data attribute, and each account name is
        /// HTML-encoded before the markup goes into depotM.Text.
        /// </summary>
        private void loadUsers()
        {
            DataTable users =conn.ExDataTable("select id,账号 from users");
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach(DataRow r in users.Rows){
                if (i % 2 == 0)
                {
                    sb.Append("<tr>");
                }
                else
                {
                    sb.Append("<tr class=\"row2\">");
                }
                
                sb.Append("<td style=\"width:16px;padding:0 3px 0 3px\"><input type=\"checkbox\" class=\"checkbox\" data=\"" + r["id"] + "\"></td>");
                sb.Append("<td style=\"width:184px;padding-left:10px;\">" + HttpUtility.HtmlEncode(r["账号"].ToString()) + "</td>");
                sb.Append("</tr>");
                i++;
            }
            depotM.Text = sb.ToString();
        }
        #endregion
   }
}

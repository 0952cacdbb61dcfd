/*
 * Backs the page that creates a permission group, once the user is logged in and holds 权限组管理-添加. A
 * normal load lists every permission as a checkbox, grouped under two levels of permission groups.
 * type=add saves a new group from str, laid out as name Φ caption τ id Φ id Φ …. add inserts the
 * group, reads back the highest group id, and adds one userpower row for each id that exists in
 * PowerBase. Each of those rows stores the text group-permission.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;

namespace 进销存高级版.system
{
    public partial class addPower : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.Cache.SetCacheability(HttpCacheability.NoCache);//不再客户端缓存，每次都要从server端获取
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true); return;
            }
            bool hasPower = power.get(((LoginUser)(Session["login"])).UserID, "权限组管理-添加");
            if (!hasPower)
            { ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true); return; }

            // The group data arrives in str and is HTML-decoded before splitting.
            string str = Server.HtmlDecode(Request.QueryString["str"]);
            string type = Request.QueryString["type"];

            if (type == "add")
            {
                Response.Write(this.add(str));
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                this.Literal1.Text = LoadPowerGroup();
            }
        }
        private string add(string str)
        {
            // A str without τ leaves no second part, so str_all[1] throws. A header without Φ
            // fails at str_mx_1[1].
            string[] str_all = str.Split('τ');
            string[] str_mx_1 = str_all[0].Split('Φ');
            int i = conn.ExecuteSQL(string.Format("insert into userpowergroup (groupname,caption) values ('{0}','{1}')", sqlText(str_mx_1[0]), sqlText(str_mx_1[1])));
            if (i > 0)
            {
                // The new group's id is taken as the highest id in userpowergroup.
                DataTable dt = conn.ExDataTable("select top 1 id from userpowergroup order by id desc");
                if (dt.Rows.Count > 0)
                {
                    // The trailing Φ is trimmed so "3Φ7Φ" yields ids 3 and 7 with no empty entry.
                    str_all[1] = str_all[1].TrimEnd('Φ');
                    string[] str_mx_2 = str_all[1].Split('Φ');
                    int o = 0;
                    for (int j = 0; j < str_mx_2.Length; j++)
                    {
                        // Ids that do not parse become null in the query, match nothing and are
                        // skipped.
                        DataTable dt1 = conn.ExDataTable("select a.PowerName,b.PowerGroupName from PowerBase a left join PowerBaseGroup b on a.PowerGroupID = b.ID where a.ID=" + sqlNumber(str_mx_2[j]));
                        if (dt1.Rows.Count > 0)
                        {
                            // PowerContent joins the group and permission names: group Stock with
                            // permission View gives "Stock-View".
                            string str_Powercontent = dt1.Rows[0]["PowerGroupName"] + "-" + dt1.Rows[0]["PowerName"];
                            o += conn.ExecuteSQL(string.Format("insert into userpower (GroupID,PowerContent,PowerID) values ({0},'{1}',{2})", dt.Rows[0][0], sqlText(str_Powercontent), sqlNumber(str_mx_2[j])));
                        }
                        dt1.Clear();
                        dt1 = null;
                    }
                    string s = "";
                    // Success needs at least one permission row. When none is inserted, the result
                    // is reported as a failure, but the userpowergroup row stays.
                    if (o > 0)
                    {
                        s += js.frames_refresh();
                        s += msgbox.show("添加成功!");
                        s += js.href("addPowerGroup.aspx");
                        conn.WriteLog((LoginUser)(Session["login"]), "添加权限组:"+str_mx_1[0]+" 成功");
                        return s;
                    }
                    else
                    {
                        conn.WriteLog((LoginUser)(Session["login"]), "添加权限组:" + str_mx_1[0] + " 失败");
                        return msgbox.show("添加失败!");
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Top-level groups have uid 0, and each one becomes a fieldset. Its child groups come from
        /// LoadPowerGroupChild, and their permissions come from LoadPower ordered by [index]. Each
        /// checkbox value is a PowerBase id, the kind of id add expects in its list.
        /// </summary>
        protected string LoadPowerGroup()
        {
            DataTable dt = conn.ExDataTable("select * from powerbasegroup where uid=0");
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<fieldset>");
                sb.Append("<legend>" + row["PowerGroupName"] + "</legend>");
                sb.Append(LoadPowerGroupChild(row["id"].ToString()));
                sb.Append("</fieldset>");
            }
            return sb.ToString();
        }
        protected string LoadPowerGroupChild(string uid)
        {
            if (uid != "")
            {
                DataTable dt = conn.ExDataTable("select * from powerbaseGroup where uid=" + uid);
                StringBuilder sb = new StringBuilder();
                foreach (DataRow row in dt.Rows)
                {
                    sb.Append("<ul>");
                    sb.Append("<li><h5>" + row["PowerGroupName"] + "</h5>");
                    sb.Append(LoadPower(row["id"].ToString(), row["PowerGroupName"].ToString()));
                    sb.Append("</li>");
                    sb.Append("</ul>");
                }
                return sb.ToString();
            }
            return "";
        }
        protected string LoadPower(string ID, string groupName)
        {
            if (ID != "")
            {
                DataTable dt = conn.ExDataTable("select * from powerbase where PowerGroupID=" + ID+" order by [index] asc");
                StringBuilder sb = new StringBuilder();
                foreach (DataRow row in dt.Rows)
                {
                    sb.Append("<input type=\"checkbox\" runat=\"server\" value=\"" + row["id"] + "\">" + row["powername"] + "&nbsp;&nbsp;\n\r");
                }
                return sb.ToString();
            }
            return "";
        }
        /// <summary>
        /// Doubles single quotes for a quoted SQL literal; null stays null.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns the trimmed text if it parses as an invariant-culture number, otherwise the
        /// literal null.
        /// </summary>
        private static string sqlNumber(string value)
        {
            double d;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? value.Trim() : "null";
        }
    }
}

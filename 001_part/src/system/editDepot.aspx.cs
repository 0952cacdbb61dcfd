/*
 * Edits one warehouse and its manager list. The id from the query string is kept in ViewState only
 * when it is an integer. A type=edit request carries all new values in editStr and is answered by
 * edit() with a script, after which the response ends. Otherwise the first GET fills the fields
 * and the class list, and builds a checkbox table of users with the current managers ticked.
 * edit() updates the warehouse row and then replaces its depotManager rows.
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
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace 进销存高级版.system
{
    public partial class editDepot : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //判断有登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            bool hasPower = 进销存高级版.power.get(((LoginUser)Session["login"]).UserID, "仓库管理-修改");

            if (!hasPower)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }

            string queryID = Request.QueryString["id"];
            int parsedID;
            ViewState["id"] = int.TryParse(queryID, out parsedID) ? queryID : null;

            string type = Request.QueryString["type"];
            string editStr = Request.QueryString["editStr"];

            // Edit requests bypass the normal page, and the returned script is the whole response.
            if (type == "edit" && editStr != "")
            {
                Response.Write(edit(editStr));
                Response.End();
            }

            if (!IsPostBack)
            {
                if (ViewState["id"] == null)
                {
                    return;
                }
                // If no warehouse row matches, the class stays "0" and the fields stay empty.
                DataTable dt = conn.ExDataTable("select * from depot where id = " + ViewState["id"] + "");

                string depotID = "";
                string classID = "0";

                foreach (DataRow dr in dt.Rows)
                {
                    tb_depot.Text = dr["全称"].ToString();
                    tb_py.Text = dr["拼音码"].ToString();
                    tb_code.Text = dr["编码"].ToString();
                    tb_bz.Text = dr["备注"].ToString();
                    classID = dr["类别"].ToString();
                    depotID = dr["id"].ToString(); ;
                }
                dt.Clear();
                dt = conn.ExDataTable("select * from depotclass");
                foreach (DataRow dr in dt.Rows)
                {
                    depot_class.Items.Add(new ListItem(dr["全称"].ToString(), dr["ID"].ToString()));
                }
                // Set after the class items are added, so the stored class must be among them.
                depot_class.SelectedValue = classID;
                loadUsers(depotID);
            }
        }

        private string edit(string editStr)
        {
            // Uses the id set in Page_Load, so a missing or non-numeric query id produces an empty
            // response.
            if (ViewState["id"] == null)
            {
                return "";
            }
            // editStr is split on θ: [0] 全称, [1] 拼音码, [2] 编码, [3] 备注, [4] comma-separated manager
            // user ids, [5] class id.
            string[] s = editStr.Split('θ');
            int classID;
            if (!int.TryParse(s[5], out classID))
            {
                return msgbox.show("修改失败!");
            }
            // Text parts have their quotes doubled, and the class id and warehouse id are both
            // integers.
            string sql = string.Format("update depot set 全称='{0}',拼音码='{1}',编码='{2}',备注='{3}',类别={4} where id ={5}", s[0].Replace("'", "''"), s[1].Replace("'", "''"), s[2].Replace("'", "''"), s[3].Replace("'", "''"), classID, ViewState["id"]);
            int i = conn.ExecuteSQL(sql);
            // Managers are replaced wholesale: all current rows are removed, then each part of
            // s[4] that parses is inserted. "3,,7" inserts 3 and 7, and an empty s[4] leaves no
            // managers. This runs whatever the update returned.
            conn.ExecuteSQL("delete from depotManager where 仓库=" + ViewState["id"]);
            string[] ms = s[4].Split(',');
            for (int j = 0; j < ms.Length; j++)
            {
                int managerID;
                if (!int.TryParse(ms[j], out managerID))
                {
                    continue;
                }
                conn.ExecuteSQL(string.Format("insert into depotManager (管理员,仓库) values ({0},{1})", ms[j], ViewState["id"]));
            }
            // The message depends only on the warehouse update count, not on the manager rows.
            if (i > 0)
            {
                string str = msgbox.show("修改成功!");
                str += js.frames_refresh();
                conn.WriteLog((LoginUser)Session["login"], "修改仓库:" + s[0] + " 成功");
                return str;
            }
            string ns = msgbox.show("修改失败!");
            conn.WriteLog((LoginUser)Session["login"], "修改仓库:" + s[0] + " 失败");
            return ns;
        }

        /// <summary>
        /// 加载仓库管理员，并修改为勾选框
        /// </summary>
        /// <param name="depotID"></param>
        private void loadUsers(string depotID)
        {
            List<string> manList = new List<string>();
            manList = getManagerID(depotID);

            DataTable dt = conn.ExDataTable("select id,账号 from users");
            //创建一个行
            StringBuilder trs = new StringBuilder();
            int i = 0;
            string chk = "";
            foreach (DataRow dr in dt.Rows)
            {
                // A user is ticked when their id text appears in the manager list; ids are
                // compared as strings.
                if (manList.IndexOf(dr["id"].ToString()) != -1)
                {
                    chk = "checked=\"checked\"";
                }
                else
                {
                    chk = "";
                }
                // Odd-indexed rows get the row2 class, so row styling alternates.
                if (i % 2 == 0)
                {
                    trs.Append("<tr>");
                }
                else
                {
                    trs.Append("<tr class=\"row2\">");
                }

                // The data attribute carries the user id next to each checkbox.
                trs.Append("<td style=\"width:16px;padding:0 3px 0 3px\"><input type=\"checkbox\" class=\"checkbox\" data=\"" + dr["id"] + "\"" + chk + "></td>");
                trs.Append("<td style=\"width:184px;padding-left:10px;\">" + HttpUtility.HtmlEncode(dr["账号"].ToString()) + "</td>");
                trs.Append("</tr>");
                i++;
            }
            depotM.Text = trs.ToString();
        }

        /// <summary>
        /// 获取仓库的管理员ID列表
        /// </summary>
        /// <param name="depotID"></param>
        /// <returns></returns>
        private List<string> getManagerID(string depotID)
        {
            List<string> manList = new List<string>();
            // Returns manager user ids as strings for comparison with users.id text in loadUsers.
            DataTable dt = conn.ExDataTable("select 管理员 from depotManager where 仓库=" + depotID + "");
            foreach (DataRow dr in dt.Rows)
            {
                manList.Add(dr["管理员"].ToString());
            }
            return manList;
        }

        protected void add_Click(object sender, EventArgs e)
        {

        }
    }
}

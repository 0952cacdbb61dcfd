/*
 * Edits one permission group, which is identified by a numeric id query parameter. On a first GET
 * it fills the name and caption fields and renders every permission as a checkbox, checking those
 * the group already has. With type=edit it takes the str parameter, updates the group's name and
 * caption, and replaces the group's permission rows. Page_Load fills _haveID before LoadPowerGroup
 * runs, so LoadPower can decide which boxes to check. Rendering descends three levels, from
 * LoadPowerGroup to LoadPowerGroupChild to LoadPower.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text;

namespace 进销存高级版.system
{
    public partial class editPowerGroup : System.Web.UI.Page
    {

        /// <summary>
        /// Holds the PowerID text of each permission the group already has, for the current request
        /// only. It stays empty on the edit path.
        /// </summary>
        List<string> _haveID = new List<string>();
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!","../default.aspx"), true);
                return;
            }
            // One permission governs both viewing this page and saving changes.
            bool canEdit = 进销存高级版.power.get(((LoginUser)(Session["login"])).UserID, "权限组管理-修改");
            if (!canEdit)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.nopower2("您没有这个权限!"), true);
                return;
            }
            string str = Server.HtmlDecode(Request.QueryString["str"]);     
            string type=Request.QueryString["type"];
            // The id is kept only if it parses as an integer and is nulled otherwise. Every SQL
            // statement below concatenates it, so only integer text reaches them.
            ViewState["id"] = Request.QueryString["id"];
            int groupId;
            if (!int.TryParse(Request.QueryString["id"], out groupId))
            {
                ViewState["id"] = null;
            }
            // The edit path is checked before IsPostBack, so it runs on any request that has
            // type=edit.
            if (type=="edit")
            {
                Response.Write(edit(str));
                Response.End();
                return;
            }
            if (!IsPostBack)
            {
                // Without a valid id the page renders with empty fields and no permission list.
                if (ViewState["id"] == null)
                {
                    return;
                }
                DataTable dt1 = conn.ExDataTable("select PowerID from UserPower where GroupID=" + ViewState["id"]);
                foreach (var item in dt1.Rows)
                {
                    _haveID.Add(((DataRow)item)["PowerID"].ToString());
                }
                dt1.Clear();
                dt1 = conn.ExDataTable("select * from userpowergroup where id=" + ViewState["id"]);
                if (dt1.Rows.Count > 0)
                {
                    powergroup.Value = dt1.Rows[0]["groupname"].ToString();
                    caption.Value = dt1.Rows[0]["caption"].ToString();
                }
                // Rendering must come after _haveID is filled, or no checkbox would be checked.
                Literal1.Text = LoadPowerGroup();
            }

        }
        /// <summary>
        /// Expects str in the form name Φ caption τ ids joined by Φ. For example, "SalesΦDesk
        /// staffτ3Φ7Φ" gives the name "Sales", the caption "Desk staff" and ids "3" and "7" once
        /// the trailing Φ is trimmed. A str with no τ or no Φ makes st[1] or arrBase[1] throw
        /// IndexOutOfRangeException.
        /// </summary>
        private string edit(string str)
        {
            if (ViewState["id"] == null)
            {
                return "";
            }
            string[] st = str.Split('τ');
            string[] arrBase = st[0].Split('Φ');
            // The permission rows are touched only when this update changed something. For an id
            // with no group row, nothing changes and the result is an empty string.
            int a = conn.ExecuteSQL(string.Format("update userpowergroup set groupname='{0}',caption='{1}' where id={2}", arrBase[0].Replace("'", "''"), arrBase[1].Replace("'", "''"), ViewState["id"]));
            if (a > 0)
            {
                st[1]=st[1].TrimEnd('Φ');
                string[] checkedIds = st[1].Split('Φ');
                int insertCount=0;
                // Deleting all rows first and then inserting replaces the whole set. An empty id
                // part splits to one empty string, which fails TryParse, so the group is left with
                // no permissions.
                conn.ExecuteSQL("delete from userpower where groupid="+ ViewState["id"]);
                
                for (int i = 0; i < checkedIds.Length; i++)
                {
                    int powerId;
                    if (!int.TryParse(checkedIds[i], out powerId))
                    {
                        continue;
                    }
                    // Ids that are not numeric, or that have no PowerBase row, add nothing.
                    DataTable dt = conn.ExDataTable("select a.PowerName,b.PowerGroupName from PowerBase a left join PowerBaseGroup b on a.PowerGroupID = b.ID where a.ID=" + checkedIds[i]);
                    if (dt.Rows.Count > 0)
                    {
                        // Builds PowerContent as group name, a hyphen and permission name. This
                        // has the same shape as the strings this page passes to power.get, such as
                        // 权限组管理-修改. A missing group from the left join yields "-" followed by the
                        // name.
                        String powercontent = dt.Rows[0]["PowerGroupName"] + "-" + dt.Rows[0]["PowerName"];
                        insertCount += conn.ExecuteSQL(string.Format("insert into userpower (GroupID,PowerContent,PowerID) values ({0},'{1}',{2})", ViewState["id"], powercontent.Replace("'", "''"),checkedIds[i]));
                    }
                    dt.Clear();
                    dt = null;
                }

                String s = "";
                // insertCount is a running sum of insert counts that starts at 0.
                if (insertCount > -1)
                {
                    // The success response joins the two script strings and the message in this
                    // order. The last one is built from this page's address with the same id.
                    s += js.frames_refresh();
                    s += msgbox.show("修改成功!");
                    s += js.href("editPowerGroup.aspx?id=" + ViewState["id"]);
                    conn.WriteLog((LoginUser)Session["login"], "修改权限组:" + arrBase[0] + " 成功");
                    return s;
                }
                else
                {
                    conn.WriteLog((LoginUser)Session["login"], "修改权限组:" + arrBase[0] + " 失败");
                    return msgbox.show("修改失败!");
                }
              
            }

            return "";

        }
        /// <summary>
        /// Top-level groups are those with uid = 0, and each becomes a fieldset whose legend is its
        /// encoded name.
        /// </summary>
        private string LoadPowerGroup()
        {
            DataTable dt = conn.ExDataTable("select * from powerbasegroup where uid=0");
            StringBuilder sb = new StringBuilder();
            foreach (var item in dt.Rows)
            {
                sb.Append("<fieldset>");
                sb.Append("<legend>" + HttpUtility.HtmlEncode(((DataRow)item)["PowerGroupName"].ToString()) + "</legend>");
                sb.Append(LoadPowerGroupChild(((DataRow)item)["id"].ToString()));
                sb.Append("</fieldset>");
            }
            return sb.ToString();
        }
        private string LoadPowerGroupChild(string uid)
        {
            // An empty uid returns an empty string without querying.
            if (uid != "")
            {
                DataTable dt = conn.ExDataTable("select * from powerbaseGroup where uid=" + uid);
                StringBuilder sb = new StringBuilder();
                foreach (var item in dt.Rows)
                {
                    sb.Append("<ul>");
                    sb.Append("<li><h5>" + HttpUtility.HtmlEncode(((DataRow)item)["PowerGroupName"].ToString()) + "</h5>");
                    sb.Append(LoadPower(((DataRow)item)["id"].ToString(), ((DataRow)item)["PowerGroupName"].ToString()));
                    sb.Append("</li>");
                    sb.Append("</ul>");
                }
                return sb.ToString();
            }
            return "";

        }
        private string LoadPower(string ID, string groupName)
        {

            if (ID != "")
            {
                // Permissions appear in ascending [index] order within their group.
                DataTable dt = conn.ExDataTable("select * from powerbase where PowerGroupID=" + ID + " order by [index] asc");
                StringBuilder sb = new StringBuilder();
                string powerbaseID = "";
                foreach (var item in dt.Rows)
                {
                    powerbaseID = ((DataRow)item)["id"].ToString();
                    // Matches on id text, so the box is checked only when the same id string was
                    // loaded into _haveID in Page_Load.
                    if (_haveID.IndexOf(powerbaseID) == -1)
                    {
                        sb.Append("<input type=\"checkbox\" value=\"" + powerbaseID + "\">" + HttpUtility.HtmlEncode(((DataRow)item)["powername"].ToString()) + "&nbsp;&nbsp;\n\r");
                    }
                    else
                    {
                        sb.Append("<input type=\"checkbox\" value=\"" + powerbaseID + "\"  checked=\"checked\">" + HttpUtility.HtmlEncode(((DataRow)item)["powername"].ToString()) + "&nbsp;&nbsp;\n\r");
                    }
                }
                return sb.ToString();
            }
            return "";

        }
    }
}

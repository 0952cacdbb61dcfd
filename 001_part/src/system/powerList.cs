/*
 * Renders the full permission catalogue as HTML into Literal1 on the first load after login.
 * Top-level groups (uid 0) become fieldsets, their child groups become list items, and each child
 * group's permissions become checkboxes. Only these two group levels are read, each through its
 * own query per parent.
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
using System.Data.OleDb;
using System.Text;

namespace 进销存高级版.system
{
    public class powerList : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Literal Literal1;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            if (!IsPostBack)
            {
                Literal1.Text = LoadPowerGroup();
                
            }
        }
        private string LoadPowerGroup()
        {
            System.Data.DataTable dt1 = conn.ExDataTable("select * from powerbasegroup where uid=0");
            StringBuilder sb = new StringBuilder();
            foreach (System.Data.DataRow dr in dt1.Rows)
            {
                sb.Append("<fieldset>");
                sb.Append("<legend>" + dr["PowerGroupName"] + "</legend>");
                sb.Append(LoadPowerGroupChild(dr["id"].ToString()));
                sb.Append("</fieldset>");

            }

            return sb.ToString();
        }

        /// <summary>
        /// An empty uid yields no markup. Otherwise the method emits one ul per child group, each
        /// holding that group's checkboxes.
        /// </summary>
        private string LoadPowerGroupChild(string uid)
        {
            if (uid != "")
            {
                System.Data.DataTable childDt = conn.ExDataTable("select * from powerbaseGroup where uid=" + uid);
                StringBuilder childSb = new StringBuilder();
                foreach (System.Data.DataRow dr in childDt.Rows)
                {
                    childSb.Append("<ul>");
                    childSb.Append("<li><h5>" + dr["PowerGroupName"] + "</h5>");
                    childSb.Append(LoadPower(dr["id"].ToString(), dr["PowerGroupName"].ToString()));
                    childSb.Append("</li>");
                    childSb.Append("</ul>");
                }

                return childSb.ToString();
            }
            else
            {
                return "";
            }
        }
        private string LoadPower(string ID, string groupName)
        {
            if (ID != "")
            {
                System.Data.DataTable Powerdt = conn.ExDataTable("select * from powerbase where PowerGroupID=" + ID);
                StringBuilder powerSb = new StringBuilder();
                foreach (System.Data.DataRow dr2 in Powerdt.Rows)
                {
                    // The checkbox value joins the child group name and the power name with a
                    // hyphen, the same form as names such as 员工管理-修改 passed to power.get. dataID
                    // carries the powerbase id.
                    powerSb.Append("<input type=\"checkbox\" value=\"" + groupName + "-" + dr2["powername"] + "\" dataID=\"" + dr2["id"] + "\">" + dr2["powername"] + "&nbsp;&nbsp;\n\r");
                }

                return powerSb.ToString();
            }
            else
            {
                return "";
            }
        }
        
    }
}

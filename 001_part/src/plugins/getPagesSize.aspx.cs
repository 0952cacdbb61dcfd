/*
 * Writes an HTML select of page sizes taken from the pagesSize table and then ends the response,
 * so only this fragment is returned. Each row becomes an option, and changing the choice calls the
 * client's refresh() function.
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

namespace 进销存高级版.plugins
{
    public partial class getPagesSize : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            DataTable dt = conn.ExDataTable("select * from pagesSize");
            StringBuilder str = new StringBuilder();
            str.Append("<select id=\"pageSize\" onchange=\"refresh();\">");
            string pagesize;
            foreach (DataRow dr in dt.Rows)
            {
                pagesize = dr["每页大小"].ToString();
                // The cast needs 默认 to be a non-null bit. Every row with the flag set gets the
                // selected attribute, so more than one flagged row gives several selected options.
                if ((bool)dr["默认"])
                {
                    str.Append("<option value=\"" + pagesize + "\" selected>" + pagesize + "</option>");
                }
                else
                {
                    str.Append("<option value=\"" + pagesize + "\">" + pagesize + "</option>");
                }
            }

            str.Append("</select>");
            Response.Write(str.ToString());
            Response.End();
        }
    }
}

/*
 * Writes an HTML fragment of option elements listing the searchable fields of the table named in
 * the tableName query string, taken from tableSet as field name and display name. A 模糊 option
 * always comes first, and a single 15 option is written when the table has no entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using 进销存高级版;

namespace 进销存高级版.plugins
{
    public class getSelect : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string table = Request.QueryString["tableName"];
            if (!string.IsNullOrEmpty(table))
            {
                // Enclosing single quotes are stripped before binding, e.g. 'goods' becomes goods.
                DataTable dt = conn.ExDataTable("select 字段名,显示名 from tableSet where 表名=@tableName", new SqlParameter("@tableName", table.Trim('\'')));
                StringBuilder sb = new StringBuilder();

                sb.Append("<option value=\"模糊\">模糊</option>");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Field names are attribute-encoded and display names HTML-encoded, so
                        // stored text cannot break the markup.
                        sb.Append("<option value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(dr["字段名"])) + "\">" + HttpUtility.HtmlEncode(Convert.ToString(dr["显示名"])) + "</option>");
                    }
                }
                else
                {
                    sb.Append("<option value=\"15\">15</option>");
                }

                Response.Write(sb.ToString());
                // Ending the response sends only this fragment; without a tableName the page
                // renders normally.
                Response.End();
            }
        }
    }
}

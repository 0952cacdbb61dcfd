/*
 * Answers a lookup request with the id of the first row in the named table whose name field equals
 * the given data, or with an empty body when nothing matches. Users are matched on 账号 and all
 * other tables on 全称. For depot, when the config switch 仓库权限 is on, the search is limited to
 * warehouses that the logged-in user manages.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;

using System.Data.SqlClient;

namespace 进销存高级版.plugins
{
    /// <summary>
    /// 检验账号和客户全称 的摘要说明
    /// </summary>
    public class checkBase : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string tableName = Request.QueryString["table"];
            string data = Server.HtmlDecode(Request.QueryString["data"]);

            string fieldName = "全称";
            if (tableName == "users")
            {
                fieldName = "账号";
            }

            string strWhere = "";
            #region 设置仓库权限
            if (tableName == "depot")
            {
                DataTable tableIsDepotContraol = conn.ExDataTable("select 仓库权限 from config");//判断是否启用仓库权限
                // Only the first config row is read; the bool cast throws if that column is null.
                if (tableIsDepotContraol.Rows.Count > 0)
                {
                    bool isDepotContraol = (bool)tableIsDepotContraol.Rows[0][0];
                    if (isDepotContraol)//启用权限判断
                    {
                        tableIsDepotContraol.Clear();
                        //判断该用户有多少个可用的仓库
                        tableIsDepotContraol = conn.ExDataTable("select b.仓库 from users a left join depotManager b on a.ID = b.管理员 where 管理员=" + ((LoginUser)Session["login"]).UserID);
                        // If the user manages no warehouse, no id filter is added and every depot
                        // can match.
                        if (tableIsDepotContraol.Rows.Count > 0)
                        {
                            StringBuilder strDepotID = new StringBuilder();
                            foreach (DataRow dr in tableIsDepotContraol.Rows)
                            {
                                strDepotID.Append(dr["仓库"] + ",");
                            }
                            // The list is not empty at this point, so removing the last character
                            // always removes a trailing comma.
                            strDepotID.Remove(strDepotID.Length - 1, 1);

                            strWhere = strWhere + " and id in (" + strDepotID + ") ";
                        }
                    }
                }
            }
            #endregion
            // The table name is put in brackets with any ] doubled, and quotes in data are
            // doubled. For example, O'Neil becomes 'O''Neil' inside the literal.
            string sql = string.Format("select id from {0} where {1}='{2}' {3}", "[" + (tableName ?? "").Replace("]", "]]") + "]", fieldName, (data ?? "").Replace("'", "''"), strWhere);
            DataTable table = conn.ExDataTable(sql);
            // Only the first matching id is returned, even when several rows share the name.
            if (table.Rows.Count > 0)
            {
                string id = table.Rows[0][0].ToString();

                Response.Write(id);
                Response.End();
                return;

            }
            Response.Write(""); 
            Response.End();

        }
    }
}

/*
 * Runs a SQL script from the site's sql folder, chosen by the type query value, once login, the
 * 数据库-清空数据库 permission and a fixed pwd value have been checked. The script is read line by line.
 * Every line that equals commit; in any letter case closes a batch, and commitSql runs each batch
 * on its own connection and transaction. The first failing batch stops the reading, text after the
 * last commit; is run in the finally block, and the request ends with one success or failure
 * message.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
namespace 进销存高级版.plugins
{
    public class clearDataBase : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            this.Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //***判断是否登录
            if (Session["login"] == null)
            {
                ClientScript.RegisterClientScriptBlock(this.GetType(), "", msgbox.loginAlert("还没登录或登录超时!请重新登录!", "../default.aspx"), true);
                return;
            }
            if (!power.get(((LoginUser)Session["login"]).UserID, "数据库-清空数据库"))
            {
                Response.Write(msgbox.show("您没有这个权限!"));
                Response.End();
                return;
            } 
            //****接收ajax
            string pwd = Request.QueryString["pwd"];
            string type = Request.QueryString["type"];
            // Response.End aborts the request, so when pwd does not match, none of the code below
            // runs.
            if (pwd != "cleardatabase")
            {
                Response.Write(msgbox.show("密码错误!"));
                Response.End();
            }
            // sqlDir is normalised to end in exactly one separator. This lets the StartsWith test
            // below accept only files inside the sql folder; a type such as ../x resolves outside
            // it and is refused.
            string sqlDir = Path.GetFullPath(Server.MapPath("../sql/")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Server.MapPath("../sql/"+type+".sql"));
            // A type that names no file, or resolves outside the folder, produces no output at
            // all.
            if (path.StartsWith(sqlDir, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
            {
                StreamReader objReader = new StreamReader(path, System.Text.Encoding.Default);
                string fileContent = string.Empty;
                string strLine = string.Empty;
                bool retVal = false;
                try
                {
                    while ((strLine = objReader.ReadLine()) != null)
                    {
                        // Lines are joined with no separator between them. For example, a line
                        // "delete from" followed by "stock" becomes "delete fromstock", so script
                        // lines need their own spacing.
                        if (strLine.ToLower() == "commit;")
                        {
                            if (!commitSql(fileContent))
                            {
                                retVal = true;
                                break;
                            }
                            fileContent = string.Empty;
                        }
                        else
                        {
                            fileContent = fileContent + strLine;
                        }
                    }
                }
                catch (Exception)
                {
                    Response.Write(msgbox.show("清空数据库失败！"));
                    Response.End();                   
                }
                finally
                {
                    // This runs both for text after the last commit; and for a batch that was
                    // part-built when the loop ended. A failure here also marks the whole run as
                    // failed.
                    if (fileContent != "")
                    {
                        if (!commitSql(fileContent))
                            retVal = true;
                    }
                    objReader.Close();
                }
                if (!retVal)
                {
                    Response.Write(msgbox.show("清空数据库成功！"));
                    Response.End();
                }
                else
                {
                    Response.Write(msgbox.show("清空数据库失败！"));
                    Response.End();
                }
            }
        }
        /// <summary>
        /// 提交Sql
        /// </summary>
        private bool commitSql(string SQL)
        {
            // Each batch gets a new connection and transaction. The method returns true after a
            // commit, and false after a rollback when ExecuteNonQuery throws. Batches committed
            // earlier stay committed.
            SqlConnection myConn = conn.GetConnection();
            SqlCommand myCmd = new SqlCommand();
            myConn.Open();
            SqlTransaction tran = myConn.BeginTransaction();
            myCmd.Connection = myConn;
            myCmd.Transaction = tran;
            try
            {
                myCmd.CommandText = SQL;
                myCmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                tran.Rollback();
                myConn.Close();
                return false;
            }
            tran.Commit();
            myConn.Close();
            return true;
        }
    }
}

/*
 * Static helpers that run SQL Server statements for the rest of the program, each opening its own
 * connection from the SqlconString app setting and closing it before returning. Read helpers fill
 * a DataSet or DataTable and turn SQL errors into plain exceptions that carry only the message.
 * Write helpers return the affected row count, or -1 when execution throws, while ExecuteScalarSQL
 * rethrows. UserLogin and WriteLog build on the parameterised overloads to check credentials
 * against the users table and to record actions in the log table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Configuration;


namespace 进销存高级版
{
    /// <summary>
    /// sql数据库公共类
    /// </summary>
    public class conn
    {
        /// <summary>
        /// 得到数据库连接
        /// </summary>
        /// <returns></returns>
        public static SqlConnection GetConnection()
        {
            // The string is read from appSettings, not connectionStrings, and the connection is
            // returned unopened, so each caller opens and closes it.
            string conn = ConfigurationManager.AppSettings["SqlconString"];
            SqlConnection connection = new SqlConnection(conn);
            return connection;
        }
        /// <summary>
        /// 查询DataSet
        /// </summary>
        /// <param name="SQLString"></param>
        /// <returns></returns>
        public static DataSet Query(string SQLString)
        {
            SqlConnection connection = GetConnection();
            DataSet ds = new DataSet();
            // Open sits outside the try, so a failure to connect reaches the caller as the
            // original exception rather than the rewrapped one.
            connection.Open();
            try
            {
                SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                // Results go into a single table named "ds" inside the DataSet.
                command.Fill(ds, "ds");
            }
            catch (SqlException ex)
            {
                connection.Close();
                // Only the message text is kept, so callers see a plain Exception and cannot catch
                // SqlException or read its error number.
                throw new System.Exception(ex.Message); ;
            }
            connection.Close();
            return ds;
        }

        /// <summary>
        /// 执行sql语句返回DataTable
        /// </summary>
        /// <param name="SQLString">sql语句</param>
        /// <returns></returns>
        public static DataTable ExDataTable(string SQLString)
        {
            SqlConnection connection = GetConnection();
            DataTable dt = new DataTable();
            connection.Open();
            try
            {
                SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                // Same flow as Query, but the rows land directly in a DataTable.
                command.Fill(dt);
            }
            catch (SqlException ex)
            {
                connection.Close();
                throw new System.Exception(ex.Message);
            }
            connection.Close();
            return dt;
        }
        /// <summary>
        /// 执行带参数的sql语句返回DataTable
        /// </summary>
        /// <param name="SQLString">sql语句</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public static DataTable ExDataTable(string SQLString, params SqlParameter[] parameters)
        {
            SqlConnection connection = GetConnection();
            DataTable dt = new DataTable();
            connection.Open();
            try
            {
                SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);
                // Parameters are attached to the adapter's SelectCommand before Fill; a
                // SqlParameter can belong to only one command, so the same instances cannot be
                // passed to a second call.
                command.SelectCommand.Parameters.AddRange(parameters);
                command.Fill(dt);
            }
            catch (SqlException ex)
            {
                connection.Close();
                throw new System.Exception(ex.Message);
            }
            connection.Close();
            return dt;
        }
        /// <summary>
        /// 执行一条sql语句，返回int类型
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static int SuperExecuteSQL(string strSQL, int count)
        {
            SqlConnection connection = GetConnection();
            SqlCommand cmd = new SqlCommand();
            connection.Open();
            cmd.Connection = connection;
            cmd.CommandText = strSQL;
            int result = 0;
            // Runs the same statement count times on one open connection and adds up the affected
            // rows, e.g. count 3 with one row each returns 3. If any pass throws, -1 is returned
            // and earlier passes are not undone. A count of 0 or less returns 0 without executing.
            for (int i = 0; i < count; i++)
            {
                try
                {
                    result += cmd.ExecuteNonQuery();
                }
                catch (System.Exception)
                {
                    connection.Close();
                    return -1;
                }
            }
            connection.Close();
            return result;
        }
        /// <summary>
        /// Returns the affected row count, or -1 when execution throws; ExecuteNonQuery itself also
        /// returns -1 for statements that report no row count, so -1 does not by itself mean
        /// failure.
        /// </summary>
        public static int ExecuteSQL(string strSQL)
        {
            SqlConnection connection = GetConnection();
            SqlCommand cmd = new SqlCommand();
            connection.Open();
            cmd.Connection = connection;
            cmd.CommandText = strSQL;
            try
            {
                int result = cmd.ExecuteNonQuery();
                connection.Close();
                return result;
            }
            catch (System.Exception)
            {
                connection.Close();
                return -1;
            }

        }
        /// <summary>
        /// 执行一条带参数的sql语句，返回影响行数
        /// </summary>
        public static int ExecuteSQL(string strSQL, params SqlParameter[] parameters)
        {
            SqlConnection connection = GetConnection();
            SqlCommand cmd = new SqlCommand();
            connection.Open();
            cmd.Connection = connection;
            cmd.CommandText = strSQL;
            // An empty params array adds nothing and the statement runs unparameterised.
            cmd.Parameters.AddRange(parameters);
            try
            {
                int result = cmd.ExecuteNonQuery();
                connection.Close();
                return result;
            }
            catch (System.Exception)
            {
                connection.Close();
                return -1;
            }

        }
        /// <summary>
        /// 执行一条SQL语句，返回第一行的第一列,分对应类型
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static object ExecuteScalarSQL(string SQL)
        {
            SqlConnection connection = GetConnection();
            SqlCommand cmd = new SqlCommand();
            connection.Open();
            cmd.Connection = connection;
            cmd.CommandText = SQL;
            try
            {
                // ExecuteScalar gives null when no row comes back and DBNull.Value when the first
                // cell is SQL NULL, so callers must check both before converting.
                object o = cmd.ExecuteScalar();
                connection.Close();
                return o;
            }
            catch (Exception)
            {
                connection.Close();
                throw;
            }
        }


        /// <summary>
        /// 用户登录验证,并返回一个权限值
        /// </summary>
        /// <param name="username">用户名或编号</param>
        /// <param name="password">密码</param>
        /// <param name="para">返回用户的详细列表</param>
        /// <param name="systemset">返回系统设置的详细</param>
        /// <returns>是否登录成功</returns>
        public static bool UserLogin(string username, string password,out List<string> para,out List<string> systemset)
        {
            para = new List<string>();
            systemset = new List<string>();
            // One @username value is compared with both the name and the number column, so a user
            // can sign in with either.
            string strSql = "select * from [users] where ([名称]=@username or [编号]=@username) and [密码]=@password";
            DataTable dt = ExDataTable(strSql, new SqlParameter("@username", username ?? string.Empty), new SqlParameter("@password", password ?? string.Empty));
            // Only the first matching row is copied into para, as strings in the table's column
            // order; DBNull cells become empty strings.
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows[0].ItemArray.Length; i++)
                {
                    para.Add(dt.Rows[0][i].ToString());
                }
                // The first row of config is returned as systemset, converted in the same way as
                // the user row.
                strSql = string.Format("select * from [config]");
                dt.Clear();
                dt = ExDataTable(strSql);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows[0].ItemArray.Length; i++)
                    {
                        systemset.Add(dt.Rows[0][i].ToString());
                    }
                }
                // Success depends only on the users query, so an empty config table still returns
                // true, with systemset left empty.
                return true;
            }
            return false;
        }
        /// <summary>
        /// 写操作日志
        /// </summary>
        public static void WriteLog(LoginUser User, string DoSomeThing)
        {
            // A null name, content or IP is stored as an empty string, but a null User throws
            // before the insert. The -1 failure result of ExecuteSQL is not checked here.
            ExecuteSQL("insert into log (用户,操作内容,IP) values (@user,@content,@ip)",
                new SqlParameter("@user", User.Username ?? string.Empty),
                new SqlParameter("@content", DoSomeThing ?? string.Empty),
                new SqlParameter("@ip", User.IP ?? string.Empty));
        }
    }
}

/*
 * Handles login and logout for the application. An ordinary load marks the response as not
 * cacheable and sets a version cookie. If the session already holds a login, the page sends the
 * user on towards main.aspx; otherwise loadConfig reads the config table to decide whether the
 * verification-code field is hidden. A type=login request gets a script string back from login.
 * login checks the verification code, looks the account up in users, compares the serial derived
 * by dogStr and, on success, stores a LoginUser in Session["login"], which the other pages check.
 * A type=logout request clears the session. The four classes at the end only carry named values.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using Secure_zip;

namespace 进销存高级版
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            // dogStr later compares the value "C5" with two characters taken from the decompressed
            // serial, so a login request that arrives without this cookie fails there.
            HttpCookie vcookie = new HttpCookie("version");
            vcookie.Values["version"] = "C5";
            Response.Cookies.Add(vcookie);
            // The logout and login branches run before the IsPostBack test, so they apply to any
            // request, and both leave before loadConfig runs.
            string type = Request.QueryString["type"];
            if (type == "logout")
            {
                Session.RemoveAll();
                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", js.href("default.aspx"), true);
                return;
            }
            if (type == "login")
            {
                string user = Server.UrlDecode(Request.QueryString["user"]);
                string pwd = Server.UrlDecode(Request.QueryString["pwd"]);
                string dog = Server.UrlDecode(Request.QueryString["dog"]);
                string vry = Server.UrlDecode(Request.QueryString["vry"]);
                // The response body is only the script string returned by login, because
                // Response.End stops the page before any markup is rendered.
                Response.Write(login(user, pwd, dog, vry));
                Response.End();
                return;
            }
            //如果第一次加载
            if (!IsPostBack)
            {
                //如果session login存在,那么写入主页转向代码
                if (Session["login"] != null)
                {
                    this.ClientScript.RegisterClientScriptBlock(this.GetType(), "", js.href("main.aspx"), true);
                }
                loadConfig();
            }
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        private void loadConfig()
        {
            // Only the first row's 登录验证码 is read and cast to bool, so the config table must hold
            // at least one row or Rows[0] throws.
            DataTable config = conn.ExDataTable("select 登录验证码 from config");
            //1是启动，0为不启动验证
            ViewState["vry"] = (bool)config.Rows[0][0];
            // When verification is off, l_vry receives a style attribute fragment that hides its
            // element; when it is on, l_vry keeps its markup value.
            if (!(bool)ViewState["vry"])
            {
                StringBuilder sapn = new StringBuilder();
                sapn.Append(" style='display:none' ");
                l_vry.Text = sapn.ToString();
            }
        }
        /// <summary>
        /// 登录函数
        /// </summary>
        /// <param name="user">账户名</param>
        /// <param name="pwd">账户密码</param>
        /// <param name="dog">序列号</param>
        /// <param name="vry">验证码</param>
        /// <returns></returns>
        private string login(string user, string pwd, string dog, string vry)
        {

            // A space anywhere in the account or the password rejects the attempt before any query
            // runs.
            if (user.IndexOf(" ") != -1 || pwd.IndexOf(" ") != -1)
            {
                return "window.top.Dialog.alert('账号或密码带有非法字符!')";
            }
            // Quotes are doubled because these copies are spliced into SQL string literals below;
            // the unescaped user and pwd are kept for comparisons and for the session.
            string sqlUser = user.Replace("'", "''");
            string sqlPwd = pwd.Replace("'", "''");

            // The setting is read again here because this request ends before loadConfig runs, so
            // the ViewState value from the earlier page load is not available.
            DataTable config = conn.ExDataTable("select 登录验证码 from config");
            //1是启动，0为不启动验证
            ViewState["vry"] = (bool)config.Rows[0][0];

            if ((bool)ViewState["vry"])
            {
                // Session["VerifyCode"] is not set in this page; if it is missing, the code is
                // treated as expired. The comparison ignores case, so "aB3d" matches "AB3D".
                if (Session["VerifyCode"] == null)
                {
                    return "window.top.Dialog.alert('验证码过期,请刷新页面!');";
                }
                if (Session["VerifyCode"].ToString().ToUpper() != vry.ToUpper())
                {
                    return "window.top.Dialog.alert('验证码错误!');";
                }
            }


            // For the name administrator (any case), dt stays empty, so control reaches the branch
            // that checks the SuperAdminPassword app setting.
            DataTable dt = new DataTable();
            //按照账户 和密码提取数据
            if (user.ToLower() != "administrator")
            {
                dt = conn.ExDataTable(string.Format("select * from users where 账号='{0}' and 密码='{1}'", sqlUser, sqlPwd));
            }
            if (dt.Rows.Count > 0)
            {
                // An account whose lowercase name is admin passes even when 允许登录 is false.
                if (Convert.ToBoolean(dt.Rows[0]["允许登录"]) || user.ToLower() == "admin")
                {
                    //如果用户名不是administrator则进一步验证
                    int count = 0;//用来保存记录数的
                    int testnum = 0;//用来保存记录数的
                    bool test = false;
                    // This test is case-sensitive, unlike the test above, so "Admin" takes the
                    // else branch and needs a matching serial like any other account.
                    if (user == "admin")
                    {
                        // For admin, count is forced to 1, so this account always reaches the
                        // session step, and the serial query only decides test. testnum becomes
                        // 999 either way.
                        count = 1;
                        string dstr = dogStr(dog);
                        int num = (int)conn.ExecuteScalarSQL("select count(*) from users where 账号='" + sqlUser + "' and 密码='" + sqlPwd + "' and 加密狗='" + dstr.Replace("'", "''") + "'");
                        if (num > 0)
                        {
                            testnum = 999;
                            test = true;
                        }
                        else
                        {
                            testnum = 999;
                        }
                    }
                    else
                    {
                        string dstr = dogStr(dog);
                        // dogStr returns "-1" only when decompression throws; Response.End stops
                        // the request here, so the count query is not reached.
                        if (dstr == "-1")
                        {
                            Response.Write("window.top.Dialog.alert('加密狗错误!');");
                            Response.End();
                        }
                        // A row counts only when the account, the password and the string derived
                        // from the serial all equal the stored values.
                        count = (int)conn.ExecuteScalarSQL("select count(*) from users where 账号='" + sqlUser + "' and 密码='" + sqlPwd + "' and 加密狗='" + dstr.Replace("'", "''") + "'");
                    }
                    if (count > 0)
                    {
                        // For admin with a matching serial, test is true and both test2 and
                        // testnum2 stay false/0. Without a match, test is false and testnum is
                        // 999, so test2 becomes true and testnum2 becomes 999.
                        bool test2 = false;
                        int testnum2 = 0;
                        if (user.ToLower() == "admin")
                        {
                            if (testnum <= 0 && !test)
                            {
                                return msgbox.show("登录失败，试用登录次数为0！");
                            }
                            else if (testnum > 0 && !test)
                            {
                                test2 = true;
                                testnum2 = testnum;
                            }
                        }
                        //把登陆的用户名和密码存放到session中
                        LoginUser loginuser = new LoginUser();
                        loginuser.Username = user;
                        loginuser.Password = pwd;
                        loginuser.Power = dt.Rows[0]["权限组"].ToString();
                        loginuser.IP = GetClientIP();
                        loginuser.UserID = dt.Rows[0]["id"].ToString();
                        loginuser.test = test2;
                        loginuser.testnum = testnum2;
                        Session["login"] = loginuser;
                        // Session.Timeout is measured in minutes, so this gives six hours.
                        Session.Timeout = 360;
                        conn.WriteLog(loginuser, "登录成功!");
                        return js.href("main.aspx");
                    }
                    else
                    {
                        return "window.top.Dialog.alert('验证加密狗失败!')";
                    }
                }
                else
                {
                    LoginUser loginuser = new LoginUser();
                    loginuser.Username = user;
                    loginuser.IP = GetClientIP();
                    conn.WriteLog(loginuser, "账号不允许登录!");
                    return "window.top.Dialog.alert('此账号不允许登录!');";
                }
            }
            else if (user.ToLower() == "administrator" && !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SuperAdminPassword"]) && pwd == System.Configuration.ConfigurationManager.AppSettings["SuperAdminPassword"])
            {
                LoginUser loginuser = new LoginUser();
                loginuser.Username = "超级管理员";
                loginuser.Password = "";
                loginuser.Power = "999";
                loginuser.IP = GetClientIP();
                loginuser.UserID = "-999";
                Session["login"] = loginuser;
                Session.Timeout = 360;//SESSION超时360分钟
                conn.WriteLog(loginuser, "超级管理员登录成功!");
                return js.href("main.aspx");
            }
            else
            {
                // An unknown account and a wrong password both end here with the same message, and
                // the attempt is logged under the typed name.
                LoginUser loginuser = new LoginUser();
                loginuser.Username = user;
                loginuser.IP = GetClientIP();
                conn.WriteLog(loginuser, "登录失败!");
                return "window.top.Dialog.alert('账号或密码错误!!')";
            }
        }
        /// <summary>
        /// 序列号
        /// </summary>
        /// <param name="dog">序列号</param>
        /// <returns>加密狗标识,解压失败返回-1</returns>
        private string dogStr(string dog)
        {
            //解压缩
            string zipstr = string.Empty;
            try
            {
                // Spaces are turned back into '+' because query-string decoding turns '+' into a
                // space.
                dog = dog.Replace(" ", "+");
                // Any exception during decompression, including one caused by a null dog, makes
                // the method return "-1".
                zipstr = Secure_zip.Secure_zip.DeCompress(dog);
            }
            catch (Exception)
            {
                return "-1";
            }
            // Without the marker in the decompressed text, the request ends with a serial error.
            if (zipstr.IndexOf("jalvovik") == -1)
            {
                Response.Write("window.top.Dialog.alert('加密狗错误!');");
                Response.End();
            }
            //判断
            HttpCookie cookie = Request.Cookies["version"];
            // The cookie checked here is the one set on every page load above, so a client that
            // drops cookies is stopped at this point.
            if (cookie == null)
            {
                Response.Write("window.top.Dialog.alert('获取程序版本错误,请重新登录!');");
                Response.End();
            }
            string versionv = zipstr.Substring(zipstr.IndexOf("jalvovik") + 4, 2);
            if (versionv != cookie.Values["version"])
            {
                Response.Write("window.top.Dialog.alert('加密狗对应的版本错误<br>这个是" + versionv + "版本的加密狗!');");
                Response.End();
            }
            // The marker and its two version characters are removed, and the rest is the value
            // compared with the 加密狗 column.
            zipstr = zipstr.Replace("jalvovik" + versionv, "");
            return zipstr;
        }
        /// <summary>
        /// 获取登陆进程IP
        /// </summary>
        /// <returns>返回用户IP地址</returns>
        private string GetClientIP()
        {
            // The sources are tried in order: the forwarded header, then REMOTE_ADDR, then
            // UserHostAddress, and the first non-empty value wins. A forwarded header that holds a
            // comma-separated list is returned as it is.
            string user_IP = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (user_IP == null || user_IP == string.Empty)
                user_IP = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            if (user_IP == null || user_IP == string.Empty)
                user_IP = System.Web.HttpContext.Current.Request.UserHostAddress;
            return user_IP;
        }
    }

    #region 数据类

    /// <summary>
    /// These classes hold values only and have no behaviour here. purchaseClass, flittingClass and
    /// posClass each pair a quantity with a unit or conversion ratio.
    /// </summary>
    public class purchaseClass
    {
        public string 商品ID { get; set; }
        public double 单位比率 { get; set; }
        public double 单价 { get; set; }
        public double 数量 { get; set; }
    }

    public class flittingClass
    {
        public string 商品ID { get; set; }
        public double 原成本价 { get; set; }
        public double 调拨单价 { get; set; }
        public double 数量 { get; set; }
        public double 单位比率 { get; set; }
    }

    public class operateClass
    {
        public string 操作时间 { get; set; }
        public double 销售收入 { get; set; }
        public double 其它收入 { get; set; }
        public double 采购成本 { get; set; }
        public double 费用支出 { get; set; }
    }

    public class posClass
    {
        public string 商品ID { get; set; }
        public double 换算比率 { get; set; }
        public double 数量 { get; set; }
    }

    #endregion
}

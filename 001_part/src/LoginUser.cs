/*
 * Holds one signed-in user's name, password, permission string, IP address and account as plain
 * settable properties, plus a flag and an integer used when testing permissions; WriteLog in conn
 * reads Username and IP from it.
 */
using System.Web;

namespace 进销存高级版
{
    public class LoginUser
    {
        /// <summary>
        /// 当前登陆的用户名
        /// </summary>
        public string Username { set; get; }
        /// <summary>
        /// 当前用户的密码
        /// </summary>
        public string Password { set; get; }
        /// <summary>
        /// 权限信息
        /// </summary>
        public string Power { set; get; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { set; get; }
        /// <summary>
        /// 账号
        /// </summary>
        public string UserID { set; get; }
        /// <summary>
        /// 用于测试权限用的真假值
        /// </summary>
        public bool test { set; get; }
        /// <summary>
        /// 用于测试权限用的整型值
        /// </summary>
        public int testnum { set; get; }
    }
}

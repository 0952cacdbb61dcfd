/*
 * Each test opens its own anonymous session, logs in through default.aspx query strings, then
 * requests main.aspx or other pages to see whether the session counts as logged in. The captcha
 * test turns the config flag on and sets it back in finally, so later tests log in without a code.
 */
using Xunit;

namespace Tests
{
    /// <summary>Logging in (default.aspx), the main frame, the captcha and the dongle check.</summary>
    [Collection("web")]
    public class LoginTests
    {
        readonly WebFixture web;
        public LoginTests(WebFixture web) { this.web = web; }

        static string Login(WebSession session, string user, string pwd, string dog = "", string vry = "")
        {
            // Values are concatenated as given, so a caller sending a space writes it already
            // encoded, as ad%20min does.
            return session.Get("default.aspx?type=login&user=" + user + "&pwd=" + pwd + "&dog=" + dog + "&vry=" + vry);
        }

        [Fact]
        public void Admin_logs_in_on_trial_and_the_main_frame_shows_the_company_and_the_user()
        {
            var session = web.Anonymous();
            Assert.Contains("main.aspx", Login(session, "admin", "admin"));
            string main = session.Get("main.aspx");
            Assert.Contains((string)web.Scalar("select 公司名称 from config"), main);
            Assert.Contains("admin", main);
            Assert.DoesNotContain("(正式用户)", main);
            Assert.DoesNotContain("还没登录", main);
        }

        [Fact]
        public void Wrong_password_space_and_super_administrator()
        {
            var session = web.Anonymous();
            Assert.Contains("账号或密码错误", Login(session, "admin", "wrong"));
            // ad%20min arrives as a user name containing a space, which the page answers with its
            // invalid-character message instead of a password check.
            Assert.Contains("非法字符", Login(session, "ad%20min", "admin"));
            Assert.Contains("账号或密码错误", Login(session, "administrator", ""));
            Assert.Contains("main.aspx", Login(session, "administrator", "YOUR_SUPER_ADMIN_PASSWORD"));
            Assert.Contains("超级管理员", session.Get("main.aspx"));
        }

        [Fact]
        public void A_normal_user_without_a_dongle_is_refused()
        {
            // A group-1 user allowed to log in; with no dongle string the login is refused and the
            // session stays logged out.
            web.Exec("insert into users (账号,密码,允许登录,权限组) values ('clerk1','pw1',1,1)");
            var session = web.Anonymous();
            Assert.Contains("加密狗错误", Login(session, "clerk1", "pw1"));
            Assert.Contains("还没登录", session.Get("main.aspx"));
        }

        [Fact]
        public void With_the_captcha_on_a_wrong_or_missing_code_is_refused()
        {
            web.Exec("update config set 登录验证码=1");
            try
            {
                var session = web.Anonymous();
                // No captcha image has been fetched in this session yet, so the code is reported
                // as expired rather than wrong.
                Assert.Contains("验证码过期", Login(session, "admin", "admin"));
                byte[] image = session.GetBytes("vryImg.aspx");
                // The first three bytes must spell GIF, the signature of a GIF file.
                Assert.Equal("GIF", System.Text.Encoding.ASCII.GetString(image, 0, 3));
                Assert.Contains("验证码错误", Login(session, "admin", "admin", "", "0000x"));
            }
            finally { web.Exec("update config set 登录验证码=0"); }
        }

        [Fact]
        public void Without_a_session_pages_send_the_browser_back_and_logout_ends_the_session()
        {
            var session = web.Anonymous();
            Assert.Contains("default.aspx", session.Get("main.aspx"));
            Assert.Contains("还没登录", session.Get("product/productBase.aspx"));
            Login(session, "admin", "admin");
            Assert.DoesNotContain("还没登录", session.Get("main.aspx"));
            // After logout the same cookies no longer count as a logged-in session.
            session.Get("default.aspx?type=logout");
            Assert.Contains("还没登录", session.Get("main.aspx"));
        }

        [Fact]
        public void Getdog_answers_nothing_without_a_string_and_refuses_one_that_is_not_a_dongle()
        {
            Assert.Equal("", web.Get("plugins/getdog.aspx").Trim());
            Assert.Contains("加密狗错误1", web.Get("plugins/getdog.aspx?dogStr=notadongle"));
        }
    }
}

/*
 * Runs with no collection fixture: one test round-trips server.ini through appINI, the other
 * starts the Cassini web server on a temporary folder and talks to it over HTTP. The ini test
 * saves the file's earlier text and writes it back in finally. The server test builds a one-page
 * site whose default.aspx echoes method, query, form field and cookie, sets two cookies, and
 * redirects when go is present.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using dorvaRen.Cassini;
using Xunit;

namespace Tests
{
    /// <summary>The desktop program's jobs that need no database: server.ini settings and the web server.</summary>
    public class DesktopTests
    {
        [Fact]
        public void ServerIni_round_trip_and_reset()
        {
            appINI ini = new appINI();
            // appINI keeps server.ini beside the running program; the test puts back whatever was there.
            string file = ((string)typeof(appINI).GetField("thisFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ini))
                .Replace('\\', Path.DirectorySeparatorChar);
            string before = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // Deleting first makes Create start from nothing, so the values read next are the
                // defaults it writes.
                File.Delete(file);
                ini.Create();
                ini.ReadAll();
                Assert.True(ini.AutoBackup);
                Assert.Equal(80, ini.Port);
                Assert.Contains("Start With Windows=true", File.ReadAllText(file));

                ini.Port = 8123;
                ini.BackupPath = "备份/自动 folder";
                ini.StartsMin = false;
                // The path has a slash, a space and Chinese text, so the round trip checks that
                // all three survive saving and reading.
                Assert.True(ini.Save());
                appINI again = new appINI();
                again.ReadAll();
                Assert.Equal(8123, again.Port);
                Assert.Equal("备份/自动 folder", again.BackupPath);
                Assert.False(again.StartsMin);

                again.Reset();
                Assert.Equal(80, again.Port);
                Assert.Equal(@"d:\backup", again.BackupPath);
                appINI onDisk = new appINI();
                onDisk.ReadAll();
                Assert.Equal(8123, onDisk.Port); // Reset alone does not touch the file
            }
            finally
            {
                if (before == null) File.Delete(file); else File.WriteAllText(file, before);
            }
        }

        [Fact]
        public void Server_answers_static_files_pages_posts_cookies_and_redirects()
        {
            string root = Path.Combine(Path.GetTempPath(), "dorvaRen-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "子目录"));
            File.WriteAllText(Path.Combine(root, "子目录", "说明.txt"), "静态文件");
            File.WriteAllText(Path.Combine(root, "default.aspx"),
                "<%@ Page Language=\"C#\" %><% Response.Cookies.Add(new HttpCookie(\"a\", \"1\")); Response.Cookies.Add(new HttpCookie(\"b\", \"2\"));" +
                " if (Request.QueryString[\"go\"] != null) Response.Redirect(\"default.aspx?q=moved\");" +
                " Response.Write(Request.HttpMethod + \" q=\" + Request.QueryString[\"q\"] + \" name=\" + Request.Form[\"name\"] + \" c=\" + (Request.Cookies[\"c\"] == null ? \"\" : Request.Cookies[\"c\"].Value)); %>");
            // Port 0 is passed, and the URL is built from server.Port after Start.
            Cassini.Server server = new Cassini.Server(0, "/", root);
            try
            {
                server.Start();
                string url = "http://localhost:" + server.Port + "/";

                // The percent-encoded path is the UTF-8 form of the folder and file written above;
                // the OK status and matching body show the server decodes it.
                HttpWebResponse file = Send(url + "%E5%AD%90%E7%9B%AE%E5%BD%95/%E8%AF%B4%E6%98%8E.txt", null);
                Assert.Equal(HttpStatusCode.OK, file.StatusCode);
                Assert.Equal("静态文件", Body(file));

                HttpWebResponse page = Send(url + "?q=%E4%BD%A0", null);
                string cookies = page.Headers["Set-Cookie"];
                // c=3 comes from the Cookie header that Send adds to every request.
                Assert.Equal("GET q=你 name= c=3", Body(page));
                Assert.Contains("a=1", cookies);
                Assert.Contains("b=2", cookies);

                HttpWebResponse post = Send(url + "default.aspx?q=1", "name=%E6%B1%89%E5%AD%97");
                Assert.Equal("POST q=1 name=汉字 c=3", Body(post));

                HttpWebResponse redirect = Send(url + "default.aspx?go=1", null);
                Assert.Equal(HttpStatusCode.Found, redirect.StatusCode);
                Assert.EndsWith("default.aspx?q=moved", redirect.Headers["Location"]);
            }
            finally
            {
                server.Stop();
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        static HttpWebResponse Send(string url, string form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so the 302 and its Location header reach the test.
            request.AllowAutoRedirect = false;
            request.Headers.Add("Cookie", "c=3");
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.ASCII.GetBytes(form);
                using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            // Error statuses raise WebException; the response it carries is returned instead, so
            // tests can still assert on it.
            try { return (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        static string Body(HttpWebResponse response)
        {
            // Disposes the response after reading its body as UTF-8, so each response can be read
            // only once.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}

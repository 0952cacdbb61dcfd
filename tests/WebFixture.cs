/*
 * Gives the tests one shared running site: a database process on a fresh temporary folder, the
 * program's web server on the web root, and a session already logged in as admin. WebFixture is
 * that session, and every request it sends carries admin's cookies. Exec, Scalar, Table and Insert
 * reach the database through conn in the test process itself, not through the web. WebSession
 * works like a small browser: PostBack builds its form from the page's inputs, textareas, selects
 * and chosen button, and Send returns error pages as bodies instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a fresh data folder and the program's own web server on the web root,
    /// and logs in as admin, once for every test class of the "web" collection.
    /// </summary>
    public class WebFixture : WebSession, IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string WebRoot = Path.Combine(Root, "001_part", "src");
        /// <summary>
        /// A fresh folder name for each fixture, so runs never share database files.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rjk-tests-" + Guid.NewGuid().ToString("N"));
        readonly Process database;
        readonly Cassini.Server server;

        /// <summary>
        /// The base URL is null here because the port is only known once the server has started.
        /// </summary>
        public WebFixture() : base(null)
        {
            Directory.CreateDirectory(DataFolder);
            database = StartDatabase(DataFolder);
            server = new Cassini.Server(0, "/", WebRoot);
            server.Start();
            // Port 0 is passed above, and the real port is read back after Start.
            BaseUrl = "http://localhost:" + server.Port + "/";
            string reply = Get("default.aspx?type=login&user=admin&pwd=admin&dog=&vry=");
            // A successful login is recognised by main.aspx appearing in the reply.
            if (!reply.Contains("main.aspx")) throw new Exception("admin did not log in: " + reply);
        }

        public WebSession Anonymous() { return new WebSession(BaseUrl); }

        public int Exec(string sql) { return 进销存高级版.conn.ExecuteSQL(sql); }
        public object Scalar(string sql) { return 进销存高级版.conn.ExecuteScalarSQL(sql); }
        public DataTable Table(string sql) { return 进销存高级版.conn.ExDataTable(sql); }

        /// <summary>Inserts a row and gives its id.</summary>
        public int Insert(string table, string cols, string values)
        {
            // The id is taken as the largest id in the table, so this only gives the new row while
            // ids grow and no other insert runs in between.
            Exec("insert into " + table + " (" + cols + ") values (" + values + ")");
            return Convert.ToInt32(Scalar("select max(id) from " + table));
        }

        /// <summary>Runs the test while admin's group lacks these rights, then gives them back.</summary>
        public void WithoutRights(Action test, params string[] rights)
        {
            // For rights "a","b" this gives N'a',N'b', the list for the in clause.
            string names = "N'" + string.Join("',N'", rights) + "'";
            // Moving the rows to group -1 takes them away from group 1 without deleting them. The
            // finally below moves them back even when the test fails.
            Exec("update UserPower set GroupID=-1 where GroupID=1 and PowerContent in (" + names + ")");
            try { test(); }
            finally { Exec("update UserPower set GroupID=1 where GroupID=-1 and PowerContent in (" + names + ")"); }
        }

        /// <summary>The hidden fields (view state and the like) of the page as admin opens it, for a postback sent by
        /// a session that has since lost its login or its right.</summary>
        public Dictionary<string, string> HiddenFields(string path)
        {
            var form = new Dictionary<string, string>();
            // Only tags that have a name starting with two underscores, and give name before
            // value, are matched.
            foreach (Match m in Regex.Matches(Get(path), "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return form;
        }

        /// <summary>The first sheet of an .xls file, as the text of its cells.</summary>
        public static string[][] Xls(byte[] file)
        {
            var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(file)).GetSheetAt(0);
            // Each row from 0 to LastRowNum becomes an array of its cells' text.
            return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r).Cells.Select(c => c.ToString()).ToArray()).ToArray();
        }

        public static Process StartDatabase(string dataFolder)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(Root, "stubs", "sqlserver", "bin", "Debug", "net10.0", "sqlserver.dll") + "\" --data \"" + dataFolder + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            var process = Process.Start(info);
            string line;
            // Output is read until the process prints a line containing "listening". A null line
            // means its output closed before that.
            do line = process.StandardOutput.ReadLine(); while (line != null && !line.Contains("listening"));
            if (line == null) throw new Exception("the SQL Server stand-in did not start");
            return process;
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "all.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public void Dispose()
        {
            server.Stop();
            // Kill throws InvalidOperationException when the process has already ended, and that
            // case is ignored.
            try { database.Kill(); database.WaitForExit(); } catch (InvalidOperationException) { }
            // An IOException while deleting leaves the folder behind and does not fail the test
            // run.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebFixture> { }

    /// <summary>A browser: keeps the cookies, sends GETs, form posts and postbacks. It uses no System.Web: under Mono that
    /// would put the web configuration in place of the test's own, and conn would lose its connection string.</summary>
    public class WebSession
    {
        public string BaseUrl;
        /// <summary>
        /// One container per session keeps its login cookie across every request it sends.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// Holds the content type of the last response, so a test can check it after a download.
        /// </summary>
        public string ContentType;
        public WebSession(string baseUrl) { BaseUrl = baseUrl; }

        public string Get(string path) { return Encoding.UTF8.GetString(GetBytes(path)); }
        public byte[] GetBytes(string path) { return Send(path, null); }
        public string Post(string path, string formBody) { return Encoding.UTF8.GetString(Send(path, formBody)); }

        /// <summary>Opens the page, keeps its form's values, sets fields and clicks the button.</summary>
        public string PostBack(string path, string buttonId, IDictionary<string, string> fields)
        {
            string page = Get(path);
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(page, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                // An input with no type attribute is treated as text.
                string name = Attr(m.Value, "name"), type = (Attr(m.Value, "type") ?? "text").ToLower();
                // Buttons are left out here, so only the button passed in gets sent.
                if (name == null || type == "submit" || type == "image" || type == "button") continue;
                // Unchecked checkboxes and radios are left out, as a browser would leave them. A
                // checked checkbox with no value sends "on".
                if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, "\\schecked", RegexOptions.IgnoreCase)) continue;
                form[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : ""));
            }
            foreach (Match m in Regex.Matches(page, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            foreach (Match m in Regex.Matches(page, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                // The two alternatives allow selected to come before or after value. Only one
                // group matches, so joining groups 1 and 2 gives that value.
                Match option = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected", RegexOptions.IgnoreCase);
                // With no selected option, the first option's value is used.
                if (!option.Success) option = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (option.Success) form[m.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
            }
            Match button = Regex.Match(page, "<input[^>]*name=\"" + Regex.Escape(buttonId) + "\"[^>]*>", RegexOptions.IgnoreCase);
            // An image button posts its click point as name.x and name.y.
            if (button.Success && (Attr(button.Value, "type") ?? "").ToLower() == "image") { form[buttonId + ".x"] = "1"; form[buttonId + ".y"] = "1"; }
            else if (button.Success) form[buttonId] = WebUtility.HtmlDecode(Attr(button.Value, "value") ?? "");
            else form["__EVENTTARGET"] = buttonId;
            // Fields passed in are written last, so they override what the page held.
            if (fields != null) foreach (var field in fields) form[field.Key] = field.Value;
            var body = new StringBuilder();
            foreach (var pair in form) body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
            return Post(path, body.ToString());
        }

        static string Attr(string tag, string name)
        {
            // Quoted values in double or single quotes are read, and the unused group is empty. An
            // unquoted value gives null.
            Match m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(\"([^\"]*)\"|'([^']*)')", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[2].Value + m.Groups[3].Value : null;
        }

        byte[] Send(string path, string formBody)
        {
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.CookieContainer = Cookies;
            request.AllowAutoRedirect = true;
            if (formBody != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(formBody);
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var body = new MemoryStream())
            {
                ContentType = response.ContentType;
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }
    }
}

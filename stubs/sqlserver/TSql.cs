// A stand-in for SQL Server (not the real thing): it splits T-SQL batches into statements and rewrites
// the few T-SQL forms the application and its schema use that SQLite lacks.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

static class TSql
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    // A line starting with one of these begins a new statement even without a ';' before it.
    static readonly Regex LineStart = new Regex(
        @"\G(create|insert|alter|drop|use|update|delete|set\s+(identity_insert|ansi_\w+|quoted_identifier|nocount))\b", I);
    static readonly Regex GoLine = new Regex(@"\Ggo[ \t]*(\r?\n|$)", I);

    /// <summary>Splits a batch at ';' and GO lines outside quotes, brackets and comments; comments are dropped.</summary>
    public static List<string> Split(string text)
    {
        var list = new List<string>();
        var cur = new StringBuilder();
        int depth = 0;
        bool lineStart = true;
        void Cut() { if (cur.ToString().Trim().Length > 0) list.Add(cur.ToString().Trim()); cur.Clear(); }
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (lineStart && depth == 0 && char.IsLetter(c))
            {
                var go = GoLine.Match(text, i);
                if (go.Success) { Cut(); i += go.Length - 1; continue; }
                if (LineStart.IsMatch(text, i)) Cut();
            }
            if (c == '\n') lineStart = true;
            else if (!char.IsWhiteSpace(c)) lineStart = false;
            if (c == '\'' || c == '"' || c == '[')
            {
                char end = c == '[' ? ']' : c;
                int j = i + 1;
                while (j < text.Length && !(text[j] == end && !(j + 1 < text.Length && text[j + 1] == end))) j += text[j] == end ? 2 : 1;
                cur.Append(text, i, Math.Min(j + 1, text.Length) - i);
                i = j;
            }
            else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
            {
                while (i + 1 < text.Length && text[i + 1] != '\n') i++;
            }
            else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                int j = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = j < 0 ? text.Length : j + 1;
                cur.Append(' ');
            }
            else if (c == ';' && depth == 0) Cut();
            else
            {
                if (c == '(') depth++;
                if (c == ')' && depth > 0) depth--;
                cur.Append(c);
            }
        }
        Cut();
        return list;
    }

    static readonly Regex Literal = new Regex(@"(\bN)?'((?:[^']|'')*)'", I);
    static readonly Regex Placeholder = new Regex("\u0001(\\d+)\u0002");

    /// <summary>Rewrites one T-SQL statement for SQLite.</summary>
    public static string Translate(string sql)
    {
        // String literals are set aside first, so rewrites never touch their text.
        var literals = new List<string>();
        sql = Literal.Replace(sql, m =>
        {
            literals.Add(m.Groups[2].Value);
            return "\u0001" + (literals.Count - 1) + "\u0002";
        });

        // SQL Server reads "2and" as "2 and"; 1e5, 0x1F, a2 and names in brackets or double quotes stay.
        sql = Regex.Replace(sql, @"\[[^\]]*\]|""[^""]*""|(?<![\w.@#$])(?>\d+(\.\d*)?(e[+-]?\d+)?)(?=[\p{L}_])(?!x)",
            m => m.Value[0] is '[' or '"' ? m.Value : m.Value + " ", I);
        sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\s*\.\s*", "", I);
        if (Regex.IsMatch(sql, @"^\s*create\b", I)) sql = CreateStatement(sql);
        sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", I);
        sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", I);
        // the id the batch's last insert made; null when it inserted no row
        sql = Regex.Replace(sql, @"\bscope_identity\s*\(\s*\)", "(case when changes() > 0 then last_insert_rowid() end)", I);
        sql = Calls(sql, "convert", Convert);
        sql = Top(sql);
        sql = OrderBy(sql);

        return Placeholder.Replace(sql, m =>
        {
            string text = literals[int.Parse(m.Groups[1].Value)];
            string date = NormalizeDate(text.Replace("''", "'"));
            return "'" + (date ?? text) + "'";
        });
    }

    static string CreateStatement(string sql)
    {
        const string types = "bigint|int|smallint|tinyint|bit|float|real|money|smallmoney|decimal|numeric|datetime|smalldatetime|date|nvarchar|varchar|nchar|char|ntext|text|image|varbinary|uniqueidentifier";
        sql = Regex.Replace(sql, @"\[(" + types + @")\]", "$1", I);
        sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", I);
        string before = sql;
        sql = Regex.Replace(sql, @"\b(big)?int\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?(\s+not\s+null)?(\s+primary\s+key)?(\s+(non)?clustered)?",
            "integer primary key autoincrement", I);
        sql = Regex.Replace(sql, @"\b(big)?int\s+(not\s+null\s+)?primary\s+key(\s+(non)?clustered)?\s+identity\s*(\(\s*\d+\s*,\s*\d+\s*\))?",
            "integer primary key autoincrement", I);
        if (sql != before) // the identity column is the key, so a table-level primary key goes
            sql = Regex.Replace(sql, @",\s*(constraint\s+\S+\s+)?primary\s+key\s*((non)?clustered\s*)?\([^)]*\)", "", I);
        sql = Regex.Replace(sql, @"\b(non)?clustered\b", "", I);
        sql = Regex.Replace(sql, @"\bwith\s*\([^)]*\)", "", I);
        sql = Regex.Replace(sql, @"\b(textimage_)?on\s+\[primary\]", "", I);
        sql = Regex.Replace(sql, @"\bdefault\s+getdate\s*\(\s*\)", "default (getdate())", I);
        // SQL Server compares text case-insensitively (its usual *_CI_AS collation).
        sql = Regex.Replace(sql, @"\bcollate\s+\w+", "", I);
        sql = Regex.Replace(sql, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", "$0 collate nocase", I);
        return sql;
    }

    /// <summary>Replaces each call name(args) by what the function makes of its arguments (null: leave it).</summary>
    static string Calls(string sql, string name, Func<List<string>, string> rewrite)
    {
        var rx = new Regex(@"\b" + name + @"\s*\(", I);
        int start = 0;
        Match m;
        while ((m = rx.Match(sql, start)).Success)
        {
            var args = new List<string>();
            int i = m.Index + m.Length, argStart = i, depth = 0;
            for (; i < sql.Length; i++)
            {
                if (sql[i] == '(') depth++;
                else if (sql[i] == ')' && depth-- == 0) break;
                else if (sql[i] == ',' && depth == 0) { args.Add(sql.Substring(argStart, i - argStart).Trim()); argStart = i + 1; }
            }
            if (i >= sql.Length) break;
            args.Add(sql.Substring(argStart, i - argStart).Trim());
            string rep = rewrite(args);
            if (rep == null) { start = m.Index + m.Length; continue; }
            sql = sql.Substring(0, m.Index) + rep + sql.Substring(i + 1);
            start = m.Index + 1;
        }
        return sql;
    }

    // convert(type, expr [, style]) for the date styles in use, or a plain cast.
    static string Convert(List<string> a)
    {
        if (a.Count < 2) return null;
        var t = Regex.Match(a[0], @"^(n?var)?char\s*(\(\s*(\d+)\s*\))?$", I);
        if (t.Success)
        {
            string formats = a.Count > 2 ? a[2] switch
            {
                "120" or "20" or "121" or "21" => "%Y-%m-%d %H:%M:%S",
                "23" => "%Y-%m-%d",
                "112" => "%Y%m%d",
                "111" => "%Y/%m/%d",
                "102" => "%Y.%m.%d",
                "108" or "8" or "24" => "%H:%M:%S",
                _ => null
            } : null;
            string value = formats != null ? $"strftime('{formats}',{a[1]})" : $"cast({a[1]} as text)";
            return t.Groups[3].Success ? $"substr({value},1,{t.Groups[3].Value})" : value;
        }
        if (Regex.IsMatch(a[0], @"^(big|small|tiny)?int$|^bit$", I)) return $"cast({a[1]} as integer)";
        if (Regex.IsMatch(a[0], @"^(float|real|money|decimal|numeric)", I)) return $"cast({a[1]} as real)";
        if (Regex.IsMatch(a[0], @"^(small)?datetime|^date$", I)) return a[1];
        return null;
    }

    static readonly Regex TopRx = new Regex(@"\bselect(\s+distinct)?\s+top\s*(?:\(\s*(\d+)\s*\)|(\d+))", I);

    // select [distinct] top n ... → select [distinct] ... limit n, at the end of that select's own parentheses.
    static string Top(string sql)
    {
        Match m;
        while ((m = TopRx.Match(sql)).Success)
        {
            string n = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            string head = "select" + m.Groups[1].Value;
            sql = sql.Substring(0, m.Index) + head + sql.Substring(m.Index + m.Length);
            int i = m.Index + head.Length, depth = 0;
            for (; i < sql.Length; i++)
            {
                if (sql[i] == '(') depth++;
                else if (sql[i] == ')' && depth-- == 0) break;
            }
            sql = sql.Substring(0, i).TrimEnd() + " limit " + n + (i < sql.Length ? sql.Substring(i) : "");
        }
        return sql;
    }

    static readonly Regex SelectRx = new Regex(@"\bselect(\s+distinct)?\s", I);
    static readonly Regex OrderRx = new Regex(@"\Gorder\s+by\s", I);
    static readonly Regex ClauseRx = new Regex(@"\G(?<![\w@#$])(from|where|group|having|order|union|limit)\b", I);

    /// <summary>The select list of a statement that begins with select (null if it does not).</summary>
    public static List<string> SelectList(string sql)
    {
        var m = SelectRx.Match(sql);
        return m.Success && sql.Substring(0, m.Index).Trim() == "" ? Items(sql, m.Index + m.Length, out _) : null;
    }

    /// <summary>The comma-separated items from i up to a clause word, a closing ')' or the end, where end stops.</summary>
    static List<string> Items(string sql, int i, out int end)
    {
        var items = new List<string>();
        int start = i, depth = 0;
        for (; i < sql.Length; i++)
        {
            char c = sql[i];
            if (c is '\'' or '"' or '[') { int j = sql.IndexOf(c == '[' ? ']' : c, i + 1); i = j < 0 ? sql.Length - 1 : j; }
            else if (c == '(') depth++;
            else if (c == ')' && depth-- == 0) break;
            else if (depth == 0 && c == ',') { items.Add(sql.Substring(start, i - start)); start = i + 1; }
            else if (depth == 0 && ClauseRx.IsMatch(sql, i)) break;
        }
        items.Add(sql.Substring(start, i - start));
        end = i;
        return items;
    }

    // SQL Server binds an ORDER BY name to the select list's column of that name ("order by id" to a.id), which
    // SQLite finds ambiguous over a join: the name gets the column's qualifier.
    static string OrderBy(string sql)
    {
        foreach (Match s in SelectRx.Matches(sql).Reverse())
        {
            var cols = Items(sql, s.Index + s.Length, out int end);
            while (end < sql.Length && sql[end] != ')' && !OrderRx.IsMatch(sql, end)) Items(sql, end + 1, out end);
            Match o = OrderRx.Match(sql, end);
            if (!o.Success) continue;
            var keys = Items(sql, o.Index + o.Length, out int stop);
            for (int k = 0; k < keys.Count; k++)
            {
                var key = Regex.Match(keys[k], @"^\s*(\w+)(\s+(asc|desc))?\s*$", I);
                string col = key.Success ? cols.FirstOrDefault(c => Regex.IsMatch(c, @"^\s*\w+\s*\.\s*" + key.Groups[1].Value + @"\s*$", I)) : null;
                if (col != null) keys[k] = " " + col.Trim() + key.Groups[2].Value + " ";
            }
            sql = sql.Substring(0, o.Index + o.Length) + string.Join(",", keys) + sql.Substring(stop);
        }
        return sql;
    }

    static readonly string[] DateTimeForms = {
        "yyyy-M-d H:m:s", "yyyy-M-d H:m:s.FFFFFFF", "yyyy-M-d H:m", "yyyy-M-dTH:m:s", "yyyy-M-dTH:m:s.FFFFFFF",
        "yyyy/M/d H:m:s", "yyyy/M/d H:m", "M/d/yyyy h:m:s tt", "M/d/yyyy H:m:s", "M/d/yyyy h:m tt" };
    static readonly string[] DateForms = { "yyyy-M-d", "yyyy/M/d", "M/d/yyyy" };

    /// <summary>A date or date-time written in one of the forms the app writes, as ISO text; null if it is none.</summary>
    public static string NormalizeDate(string s)
    {
        if (s.Length < 8 || s.Length > 32 || !char.IsDigit(s[0]) || s.IndexOfAny(new[] { '-', '/' }) < 0) return null;
        s = s.Trim();
        if (DateTime.TryParseExact(s, DateTimeForms, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return Iso(dt);
        if (DateTime.TryParseExact(s, DateForms, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt.ToString("yyyy-MM-dd");
        return null;
    }

    public static string Iso(DateTime dt) =>
        dt.ToString(dt.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    /// <summary>Reads a stored date back (ISO text, or any form NormalizeDate takes).</summary>
    public static DateTime? ParseDate(string s)
    {
        string iso = NormalizeDate(s ?? "");
        if (iso == null) return null;
        return DateTime.ParseExact(iso, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd" }, CultureInfo.InvariantCulture);
    }
}

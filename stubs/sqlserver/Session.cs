// A stand-in for SQL Server (not the real thing): one client connection. It answers the login, runs
// batches, sp_executesql calls and transaction requests on the SQLite file of the current database.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

class Session
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    public static bool Verbose;

    readonly Packets io;
    string loginDb, dbName;
    SqliteConnection conn;
    long txId, txChanges;
    bool inTx, savepoint;
    string txName = "";

    public Session(Packets io) { this.io = io; }

    /// <summary>A session with no client, for running a script (the schema) on a connection.</summary>
    public Session(SqliteConnection conn, string name) { this.conn = conn; dbName = loginDb = name; }

    public void Run()
    {
        try
        {
            byte[] msg;
            while ((msg = io.Read(out byte type, out byte status)) != null)
            {
                var r = new Reply();
                try
                {
                    if ((status & 0x08) != 0 && type != 0x10) Reset(r);
                    switch (type)
                    {
                        case 0x12: io.Write(new byte[] { 0, 0, 0x1A, 0, 6, 1, 0, 0x20, 0, 1, 2, 0, 0x21, 0, 1, 3, 0, 0x22, 0, 0,
                            4, 0, 0x22, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 }); continue; // PRELOGIN: no encryption
                        case 0x10: Login(msg, r); break;
                        case 0x01: Batch(msg, r); break;
                        case 0x03: Rpc(msg, r); break;
                        case 0x0E: Transaction(msg, r); break;
                        // A batch has already run to its end before this message is read, so the
                        // attention cancels nothing and only gets its acknowledgement, unlike SQL
                        // Server, which stops the running request.
                        case 0x06: r.Done(0x20, 0, 0); break; // attention
                        default: r.Error($"TDS message type 0x{type:x2} is not supported by this stand-in"); break;
                    }
                }
                catch (Exception e)
                {
                    r.Error(e.Message);
                }
                io.Write(r.Finish());
            }
        }
        catch (Exception e)
        {
            if (e is not IOException) Console.Error.WriteLine($"connection dropped: {e.Message}");
        }
        finally { conn?.Dispose(); }
    }

    void Login(byte[] msg, Reply r)
    {
        // No user name or password is checked, so any login is accepted for any database, unlike
        // SQL Server, which authenticates the login first.
        loginDb = Reader.LoginDatabase(msg);
        if (loginDb == "") loginDb = "master";
        try { Use(loginDb, r, "master"); }
        catch (Exception e)
        {
            Console.Error.WriteLine($"login to {loginDb} failed: {e.Message}");
            r.Error($"Cannot open database \"{loginDb}\" requested by the login. {e.Message}", 4060, 11);
            return;
        }
        r.EnvBytes(7, Reply.Collation, Array.Empty<byte>());
        r.LoginAck();
        r.EnvString(4, "8000", "4096");
        r.Done(0, 0, 0);
    }

    // What sp_reset_connection does: roll back, and go back to the login's database.
    void Reset(Reply r)
    {
        // Only the transaction and the database are reset, while SQL Server's sp_reset_connection
        // also drops temporary tables and restores SET options.
        if (inTx) Rollback();
        if (!string.Equals(dbName, loginDb, StringComparison.OrdinalIgnoreCase)) Use(loginDb, r, dbName);
    }

    void Use(string name, Reply r, string old)
    {
        var c = Databases.Open(name);
        if (inTx) Rollback();
        conn?.Dispose();
        conn = c;
        dbName = name;
        r.EnvString(1, name, old ?? "");
    }

    void Batch(byte[] msg, Reply r)
    {
        var rd = new Reader(msg);
        rd.Pos = (int)rd.U32(); // ALL_HEADERS
        RunBatch(rd.Rest(), null, r);
    }

    void Rpc(byte[] msg, Reply r)
    {
        var rd = new Reader(msg);
        rd.Pos = (int)rd.U32();
        int nameLen = rd.U16();
        string proc = nameLen == 0xFFFF ? (rd.U16() == 10 ? "sp_executesql" : "?") : rd.Chars(nameLen);
        rd.U16(); // option flags
        if (!Regex.IsMatch(proc, @"^(\[?(sys|dbo)\]?\.)?\[?sp_executesql\]?$", I))
        {
            r.Error($"Could not find stored procedure '{proc}' (this stand-in only runs sp_executesql).", 2812);
            return;
        }
        var values = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (rd.More)
        {
            string name = rd.Chars(rd.U8());
            rd.U8(); // status
            var v = rd.Value();
            if (v is string s && values.Count >= 2) v = TSql.NormalizeDate(s) ?? s;
            values.Add(v);
            if (name != "") named[name] = v;
        }
        RunBatch(values.Count > 0 ? values[0] as string ?? "" : "", named, r);
    }

    void Transaction(byte[] msg, Reply r)
    {
        var rd = new Reader(msg);
        rd.Pos = (int)rd.U32();
        int request = rd.U16();
        var desc = BitConverter.GetBytes(txId);
        switch (request)
        {
            case 5: // begin
                if (inTx) { r.Error("A transaction is already open (nested transactions are not supported here)."); return; }
                Exec("begin"); // deferred: the app reads and writes on other connections before its first write here
                // The isolation level asked for is skipped, unlike SQL Server, which applies it to
                // the transaction.
                rd.U8(); // isolation level
                txName = Encoding.Unicode.GetString(rd.Bytes(rd.U8()));
                inTx = true;
                savepoint = false;
                txChanges = raw.sqlite3_total_changes(conn.Handle);
                r.EnvBytes(8, BitConverter.GetBytes(++txId), Array.Empty<byte>());
                break;
            case 7: // commit
                if (inTx) Exec("commit");
                inTx = false;
                r.EnvBytes(9, Array.Empty<byte>(), desc);
                break;
            case 8: // rollback (named or not), or rollback to a savepoint
                string save = rd.More ? Encoding.Unicode.GetString(rd.Bytes(rd.U8())) : "";
                if (save != "" && save != txName) { Exec($"rollback to \"{save}\""); break; }
                if (inTx) Rollback();
                r.EnvBytes(10, Array.Empty<byte>(), desc);
                break;
            case 9: // save
                savepoint = true;
                Exec($"savepoint \"{Encoding.Unicode.GetString(rd.Bytes(rd.U8()))}\"");
                break;
            default:
                r.Error($"Transaction request {request} is not supported by this stand-in.");
                return;
        }
        r.Done(0, 0, 0);
    }

    void Rollback()
    {
        inTx = false;
        try { Exec("rollback"); } catch (SqliteException) { } // SQLite may have rolled back already
    }

    void Exec(string sql)
    {
        int rc = raw.sqlite3_exec(conn.Handle, sql);
        if (rc != raw.SQLITE_OK) throw new SqliteException(raw.sqlite3_errmsg(conn.Handle).utf8_to_string(), rc);
    }

    /// <summary>Runs the statements of a batch in order; the first error ends the batch.</summary>
    public void RunBatch(string text, Dictionary<string, object> prms, Reply r)
    {
        foreach (var stmt in TSql.Split(text))
        {
            try
            {
                Statement(stmt, prms, r);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"error: {e.Message}\n  in: {stmt}");
                r.Error(e.Message);
                // Returning here drops every statement after the failing one, while in SQL Server
                // many statement errors, such as a constraint violation, let the rest of the batch
                // go on.
                return;
            }
            finally { Unlock(); }
        }
    }

    // SQLite locks the whole file where SQL Server locks rows. A transaction that has changed nothing yet
    // starts afresh, so that it holds no lock: the app leaves some such transactions open and unclosed.
    void Unlock()
    {
        if (inTx && !savepoint && raw.sqlite3_get_autocommit(conn.Handle) == 0 && raw.sqlite3_total_changes(conn.Handle) == txChanges)
        {
            Exec("rollback");
            Exec("begin");
        }
    }

    static readonly Regex UseRx = new Regex(@"^use\s+(\[(?:[^\]]|\]\])+\]|\S+)\s*$", I);
    static readonly Regex BackupRx = new Regex(@"^(backup|restore)\s+database\s+(\[(?:[^\]]|\]\])+\]|\w+)\s+(to|from)\s+disk\s*=\s*(@\w+|N?'(?:[^']|'')*')", I);

    void Statement(string stmt, Dictionary<string, object> prms, Reply r)
    {
        if (Verbose) Console.WriteLine($"[{dbName}] {stmt}");
        Match m;
        if ((m = UseRx.Match(stmt)).Success)
        {
            if (io != null) Use(Unquote(m.Groups[1].Value), r, dbName); // a script (the schema) stays on its database
            r.Done(0, 0, 0);
            return;
        }
        // A SET such as SET NOCOUNT ON changes nothing here, so DONE tokens still carry row
        // counts, unlike SQL Server, where NOCOUNT leaves them out.
        if (Regex.IsMatch(stmt, @"^(set|alter\s+database|create\s+database)\b", I)) { r.Done(0, 0, 0); return; } // nothing to do here
        if ((m = BackupRx.Match(stmt)).Success)
        {
            string path = m.Groups[4].Value;
            path = path.StartsWith("@") ? (prms != null && prms.TryGetValue(path, out var v) ? v as string : null)
                : Regex.Replace(path, @"^N?'|'$", "").Replace("''", "'");
            if (string.IsNullOrEmpty(path)) throw new Exception("The backup file name is missing.");
            if (Path.DirectorySeparatorChar == '/') path = path.Replace('\\', '/');
            if (m.Groups[1].Value.Equals("backup", StringComparison.OrdinalIgnoreCase))
                Databases.Backup(Unquote(m.Groups[2].Value), path);
            else
                Databases.Restore(Unquote(m.Groups[2].Value), path);
            r.Done(0, 0, 0);
            return;
        }
        Query(TSql.Translate(stmt), prms, r);
    }

    static string Unquote(string name) => name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;

    void Query(string sql, Dictionary<string, object> prms, Reply r)
    {
        var db = conn.Handle;
        while (sql.Trim().Length > 0)
        {
            string verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToLowerInvariant();
            if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st, out string tail) != raw.SQLITE_OK)
                throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
            var list = TSql.SelectList(sql.Substring(0, sql.Length - (tail ?? "").Length));
            sql = tail ?? "";
            if (st == null || st.IsInvalid) continue;
            using (st)
            {
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                    if (prms == null || name == null || !prms.TryGetValue(name, out var v))
                        throw new Exception($"Must declare the scalar variable \"{name}\".");
                    Bind(st, i, v);
                }
                int ncol = raw.sqlite3_column_count(st);
                var rows = new List<object[]>();
                int rc;
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[ncol];
                    for (int i = 0; i < ncol; i++) row[i] = Column(st, i);
                    rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE) throw new Exception(raw.sqlite3_errmsg(db).utf8_to_string());
                if (ncol > 0)
                {
                    var cols = new List<Col>();
                    if (list?.Count != ncol) list = null; // a * in it
                    Dictionary<string, string> decls = null;
                    for (int i = 0; i < ncol; i++)
                        cols.Add(Types.Of(raw.sqlite3_column_name(st, i).utf8_to_string(), raw.sqlite3_column_decltype(st, i).utf8_to_string(), rows, i, list?[i], () => decls ??= Decls()));
                    r.Columns(cols);
                    foreach (var row in rows) r.Row(cols, row);
                    r.Done(0x10, 0xC1, rows.Count);
                }
                else
                {
                    ushort cmd = verb == "insert" ? (ushort)0xC3 : verb == "update" ? (ushort)0xC5 : verb == "delete" ? (ushort)0xC4 : (ushort)0;
                    r.Done(cmd != 0 ? (ushort)0x10 : (ushort)0, cmd, cmd != 0 ? raw.sqlite3_changes(db) : 0);
                }
            }
        }
    }

    // Every table column's declared type, by name (the schema gives a name the same type in every table).
    Dictionary<string, string> Decls()
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        raw.sqlite3_prepare_v2(conn.Handle, "select p.name, p.type from sqlite_master m, pragma_table_info(m.name) p where m.type = 'table'", out sqlite3_stmt st);
        using (st) while (raw.sqlite3_step(st) == raw.SQLITE_ROW) d[raw.sqlite3_column_text(st, 0).utf8_to_string()] = raw.sqlite3_column_text(st, 1).utf8_to_string();
        return d;
    }

    static void Bind(sqlite3_stmt st, int i, object v)
    {
        switch (v)
        {
            case null: raw.sqlite3_bind_null(st, i); break;
            case long l: raw.sqlite3_bind_int64(st, i, l); break;
            case double d: raw.sqlite3_bind_double(st, i, d); break;
            case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
            default: raw.sqlite3_bind_text(st, i, v.ToString()); break;
        }
    }

    static object Column(sqlite3_stmt st, int i) => raw.sqlite3_column_type(st, i) switch
    {
        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
        _ => null
    };
}

/// <summary>SQL Server column types: from a table column's declared type, or else from the values.</summary>
static class Types
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
    static readonly Kind[] Precedence = { Kind.Str, Kind.Bit, Kind.Int1, Kind.Int2, Kind.Int4, Kind.Int8, Kind.Money, Kind.Dec, Kind.Flt4, Kind.Flt8, Kind.Date };

    public static Col Of(string name, string decl, List<object[]> rows, int i, string expr, Func<Dictionary<string, string>> decls)
    {
        var c = new Col { Name = name ?? "" };
        if (decl != null) Declared(c, decl);
        else
        {
            if (!Regex.IsMatch(c.Name, @"^[\p{L}_][\p{L}\p{N}_]*$")) c.Name = ""; // no alias: SQL Server leaves it unnamed
            bool text = false, real = false, big = false, any = false;
            foreach (var row in rows)
            {
                if (row[i] is long l) { any = true; big |= l < int.MinValue || l > int.MaxValue; }
                else if (row[i] is double) { any = true; real = true; }
                else if (row[i] != null) text = true;
            }
            c.Kind = text || !any ? Kind.Str : real ? Kind.Flt8 : big ? Kind.Int8 : Kind.Int4;
            // SQL Server types an expression by its operands, not its values: the highest-precedence declared type of the
            // table columns it names, leaving out text in quotes, case/when conditions, calls that have their own type
            // (count, convert), a subquery's from/where and the alias. One that names none keeps the type of its values.
            if (expr != null)
            {
                expr = Regex.Replace(expr, @"'(?:[^']|'')*'|\b(case|when)\b.*?\bthen\b|\b(count|cast|strftime|substr)\s*\((?:[^()]|\([^()]*\))*\)|\bfrom\b[^()]*(?:\([^()]*\)[^()]*)*(?=\))", " ", I | RegexOptions.Singleline);
                if (c.Name != "") expr = Regex.Replace(expr, @"(?<=\S)\s+(as\s+)?\[?" + Regex.Escape(c.Name) + @"\]?\s*$", "", I);
                var named = Regex.Matches(expr, @"(?<!\w)[\p{L}_]\w*|\[([^\]]+)\]")
                    .Select(m => decls().TryGetValue(m.Groups[1].Success ? m.Groups[1].Value : m.Value, out var d) ? Declared(new Col(), d) : null)
                    .Where(o => o != null).MaxBy(o => Array.IndexOf(Precedence, o.Kind));
                if (named != null) { c.Kind = named.Kind; c.Prec = named.Prec; c.Scale = named.Scale; }
            }
        }
        // A string column becomes Kind.StrMax only when a value in this result is over 4000
        // characters, so one query can report different types on different runs, unlike SQL
        // Server, which types a column by its declaration.
        if (c.Kind == Kind.Str && rows.Any(r => r[i] != null && Reply.Text(r[i]).Length > 4000)) c.Kind = Kind.StrMax;
        return c;
    }

    static Col Declared(Col c, string decl)
    {
        var m = Regex.Match(decl.ToLowerInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
        // Type names not in this list, such as varbinary or uniqueidentifier, are reported as
        // strings, unlike SQL Server, which sends each of them with its own type.
        c.Kind = m.Groups[1].Value switch
        {
            "int" or "integer" => Kind.Int4,
            "bigint" => Kind.Int8,
            "smallint" => Kind.Int2,
            "tinyint" => Kind.Int1,
            "bit" => Kind.Bit,
            "float" or "double" => Kind.Flt8,
            "real" => Kind.Flt4,
            "money" or "smallmoney" => Kind.Money,
            "decimal" or "numeric" => Kind.Dec,
            "datetime" or "smalldatetime" or "date" or "datetime2" => Kind.Date,
            _ => Kind.Str
        };
        if (c.Kind == Kind.Dec && m.Groups[2].Success) c.Prec = byte.Parse(m.Groups[2].Value);
        if (c.Kind == Kind.Dec && m.Groups[3].Success) c.Scale = byte.Parse(m.Groups[3].Value);
        return c;
    }
}

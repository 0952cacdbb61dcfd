// A stand-in for SQL Server (not the real thing): it listens on loopback TCP for SqlClient, answers SQL
// Browser requests on UDP 1434 (so ".\SQLExpress" finds it), and keeps each database as one SQLite file.
//   sqlserver [--port 1433] [--data DIR] [--schema FILE] [--verbose] | sqlserver --translate < file.sql
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

static class Program
{
    static int Main(string[] args)
    {
        int port = 1433;
        string data = "sqlserver-data", schema = null;
        for (int i = 0; i < args.Length; i++)
        {
            string next = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--port" when int.TryParse(next, out port): i++; break;
                case "--data" when next != null: data = next; i++; break;
                case "--schema" when next != null: schema = next; i++; break;
                case "--verbose": Session.Verbose = true; break;
                case "--translate": // prints what SQLite is given for the T-SQL on standard input
                    foreach (var stmt in TSql.Split(Console.In.ReadToEnd())) Console.WriteLine(TSql.Translate(stmt) + ";");
                    return 0;
                default:
                    Console.Error.WriteLine("usage: sqlserver [--port 1433] [--data DIR] [--schema 001_part/db/rjkdatabase.sql] [--verbose]");
                    return 2;
            }
        }
        Databases.Dir = Path.GetFullPath(data);
        Directory.CreateDirectory(Databases.Dir);
        Databases.Schema = schema != null ? Path.GetFullPath(schema) : FindSchema();

        // Only loopback is bound, unlike SQL Server, which can also accept connections from other
        // machines.
        try { Listen(IPAddress.Loopback, port, true); }
        catch (SocketException e)
        {
            Console.Error.WriteLine($"cannot listen on 127.0.0.1:{port}: {e.Message}");
            return 1;
        }
        Listen(IPAddress.IPv6Loopback, port, false);
        Browser(IPAddress.Loopback, port);
        Browser(IPAddress.IPv6Loopback, port);
        Console.WriteLine($"listening on 127.0.0.1:{port}, SQL Browser on udp 1434, data in {Databases.Dir}");
        Console.WriteLine($"a missing rjkdatabase is created from {Databases.Schema ?? "(schema not found: give --schema FILE)"}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    // 001_part/db/rjkdatabase.sql in the current folder or the program's, or in a folder above either.
    static string FindSchema()
    {
        foreach (var start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string f = Path.Combine(d.FullName, "001_part", "db", "rjkdatabase.sql");
                if (File.Exists(f)) return f;
            }
        return null;
    }

    static void Listen(IPAddress addr, int port, bool required)
    {
        var listener = new TcpListener(addr, port);
        try { listener.Start(); }
        catch (SocketException) when (!required) { return; }
        Background(() =>
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { continue; }
                client.NoDelay = true;
                Background(() => { using (client) new Session(new Packets(client.GetStream())).Run(); });
            }
        });
    }

    // SQL Browser: any instance name asked for is this server, on this TCP port.
    static void Browser(IPAddress addr, int port)
    {
        UdpClient udp;
        try { udp = new UdpClient(new IPEndPoint(addr, 1434)); }
        catch (SocketException e)
        {
            if (addr.Equals(IPAddress.Loopback)) Console.Error.WriteLine($"SQL Browser not started: udp {addr}:1434: {e.Message}");
            return;
        }
        Background(() =>
        {
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(addr.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
                    byte[] req = udp.Receive(ref from);
                    if (req.Length == 0 || req[0] < 2 || req[0] > 4) continue;
                    // Any instance name asked for gets a reply, unlike SQL Browser, which answers
                    // only for installed instances; requests 2 and 3 get one SQLEXPRESS entry
                    // rather than a list of every instance.
                    string instance = req[0] == 4 ? Encoding.ASCII.GetString(req, 1, req.Length - 1).TrimEnd('\0') : "SQLEXPRESS";
                    var text = Encoding.ASCII.GetBytes($"ServerName;{Environment.MachineName};InstanceName;{instance.ToUpperInvariant()};" +
                        $"IsClustered;No;Version;15.0.2000.5;tcp;{port};;");
                    var reply = new byte[] { 5, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(text).ToArray();
                    udp.Send(reply, reply.Length, from);
                }
                catch (Exception) { } // a request it cannot read goes unanswered
            }
        });
    }

    static void Background(Action a) => new Thread(() => a()) { IsBackground = true }.Start();
}

/// <summary>The data folder: one SQLite file per database; a missing rjkdatabase is made from the schema.</summary>
static class Databases
{
    public static string Dir, Schema;
    static readonly object gate = new object();

    static string FileOf(string name)
    {
        if (name.Length == 0 || name.StartsWith(".") || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains('\\'))
            throw new Exception($"Invalid database name '{name}'.");
        return Path.Combine(Dir, name.ToLowerInvariant() + ".db");
    }

    public static SqliteConnection Open(string name)
    {
        string file = FileOf(name);
        lock (gate)
            if (!File.Exists(file)) Create(name, file);
        return Connect(file, false);
    }

    static SqliteConnection Connect(string file, bool readOnly)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = file,
            Pooling = false,
            Mode = readOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate
        }.ToString());
        c.Open();
        // Lock waits give up after 30 seconds, unlike SQL Server, which by default waits without a
        // limit.
        raw.sqlite3_busy_timeout(c.Handle, 30000);
        return c;
    }

    static void Create(string name, string file)
    {
        Directory.CreateDirectory(Dir);
        string tmp = file + ".new";
        File.Delete(tmp);
        try
        {
            using (var c = Connect(tmp, false))
                if (name.Equals("rjkdatabase", StringComparison.OrdinalIgnoreCase))
                {
                    if (Schema == null || !File.Exists(Schema)) throw new Exception($"The schema file {Schema ?? "001_part/db/rjkdatabase.sql"} was not found.");
                    var r = new Reply();
                    raw.sqlite3_exec(c.Handle, "begin");
                    new Session(c, name).RunBatch(File.ReadAllText(Schema), null, r);
                    if (r.FirstError != null) throw new Exception("The schema failed: " + r.FirstError);
                    raw.sqlite3_exec(c.Handle, "commit");
                    Console.WriteLine($"created database {name} from {Schema}");
                }
            File.Move(tmp, file);
        }
        finally { File.Delete(tmp); }
    }

    /// <summary>backup database: a consistent copy through SQLite's backup API.</summary>
    public static void Backup(string name, string path)
    {
        using var src = Open(name);
        File.Delete(path);
        using var dst = Connect(path, false);
        // The copy is a SQLite file, not a SQL Server backup, so SQL Server's RESTORE cannot read
        // it.
        src.BackupDatabase(dst);
        Console.WriteLine($"backed up {name} to {path}");
    }

    /// <summary>restore database: the copy's content replaces the database's, which the other connections see at once.</summary>
    public static void Restore(string name, string path)
    {
        if (!File.Exists(path)) throw new Exception($"Cannot open backup device '{path}'. Operating system error 2 (file not found).");
        using var src = Connect(path, true);
        using var dst = Open(name);
        src.BackupDatabase(dst);
        Console.WriteLine($"restored {name} from {path}");
    }
}

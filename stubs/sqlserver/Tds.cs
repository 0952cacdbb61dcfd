// A stand-in for SQL Server (not the real thing): TDS packets, reply tokens and data types, as much of
// them as .NET's SqlClient (the one in Mono) needs.
using System.Globalization;
using System.Numerics;
using System.Text;

/// <summary>Reads client messages (packets joined up to end-of-message) and writes replies as packets.</summary>
class Packets
{
    readonly Stream s;
    public Packets(Stream s) { this.s = s; }

    public byte[] Read(out byte type, out byte status)
    {
        type = status = 0;
        var msg = new MemoryStream();
        for (bool first = true; ; first = false)
        {
            var head = ReadExact(8);
            if (head == null) return null;
            if (first) { type = head[0]; status = head[1]; }
            var body = ReadExact(((head[2] << 8) | head[3]) - 8);
            if (body == null) return null;
            msg.Write(body);
            if ((head[1] & 1) != 0) return msg.ToArray();
        }
    }

    byte[] ReadExact(int n)
    {
        var buf = new byte[n];
        for (int got = 0; got < n;)
        {
            int r = s.Read(buf, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return buf;
    }

    public void Write(byte[] data)
    {
        const int max = 4096 - 8;
        byte id = 1;
        for (int off = 0; ; off += max)
        {
            int len = Math.Min(max, data.Length - off);
            bool last = off + len >= data.Length;
            // Every packet goes out as type 4 with SPID 0 and window 0, where SQL Server puts the
            // session's SPID in these header bytes.
            s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, id++, 0 });
            s.Write(data, off, len);
            if (last) break;
        }
        s.Flush();
    }
}

enum Kind { Int1, Int2, Int4, Int8, Bit, Flt4, Flt8, Money, Dec, Date, Str, StrMax }

class Col
{
    public string Name;
    public Kind Kind;
    public byte Prec = 18, Scale;
}

/// <summary>A reply being built: the tokens of one message, sent when done.</summary>
class Reply
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly MemoryStream ms = new MemoryStream();
    readonly BinaryWriter w;
    long lastDone = -1;
    public string FirstError;

    public Reply() { w = new BinaryWriter(ms); }

    public byte[] Finish()
    {
        if (lastDone < 0) Done(0, 0, 0);
        var all = ms.ToArray();
        all[lastDone] &= 0xFE; // no MORE on the last DONE
        return all;
    }

    void BVarchar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvString(byte type, string now, string old)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (now.Length + old.Length))); w.Write(type); BVarchar(now); BVarchar(old);
    }

    public void EnvBytes(byte type, byte[] now, byte[] old)
    {
        w.Write((byte)0xE3); w.Write((ushort)(3 + now.Length + old.Length)); w.Write(type);
        w.Write((byte)now.Length); w.Write(now); w.Write((byte)old.Length); w.Write(old);
    }

    public void LoginAck()
    {
        const string name = "Microsoft SQL Server";
        w.Write((byte)0xAD); w.Write((ushort)(10 + 2 * name.Length)); w.Write((byte)1);
        // The TDS version and server version are fixed, whatever the client's LOGIN7 asked for,
        // where SQL Server answers with the version it agrees on with the client.
        w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(name); w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    }

    /// <summary>DONE with MORE set; Finish clears it on the last one. Status 0x10 = count valid, 0x02 = error.</summary>
    public void Done(ushort status, ushort cmd, long count)
    {
        w.Write((byte)0xFD); lastDone = ms.Position; w.Write((ushort)(status | 1)); w.Write(cmd); w.Write(count);
    }

    /// <summary>An ERROR token (class 16: the client throws SqlException and keeps the connection) and its DONE.</summary>
    public void Error(string msg, int number = 50000, byte cls = 16)
    {
        FirstError ??= msg;
        if (msg.Length > 4000) msg = msg.Substring(0, 4000);
        const string server = "sqlserver-standin";
        w.Write((byte)0xAA); w.Write((ushort)(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * server.Length + 1 + 4));
        w.Write(number); w.Write((byte)1); w.Write(cls);
        // State is always 1, the server name fixed, the procedure name empty and the line number
        // 1, where SQL Server reports the real state, procedure and line of the failing statement.
        w.Write((ushort)msg.Length); w.Write(Encoding.Unicode.GetBytes(msg)); BVarchar(server); BVarchar(""); w.Write(1);
        Done(0x02, 0, 0);
    }

    public void Columns(List<Col> cols)
    {
        w.Write((byte)0x81); w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            // Every column is declared nullable with user type 0, and Str columns always have 8000
            // bytes and the fixed Collation, where SQL Server sends each column's real
            // nullability, length and collation.
            w.Write(0); w.Write((ushort)0x0009); // user type, flags: nullable
            switch (c.Kind)
            {
                case Kind.Int1: case Kind.Int2: case Kind.Int4: case Kind.Int8:
                    w.Write((byte)0x26); w.Write((byte)Size(c.Kind)); break;
                case Kind.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
                case Kind.Flt4: w.Write((byte)0x6D); w.Write((byte)4); break;
                case Kind.Flt8: w.Write((byte)0x6D); w.Write((byte)8); break;
                case Kind.Money: w.Write((byte)0x6E); w.Write((byte)8); break;
                case Kind.Dec: w.Write((byte)0x6A); w.Write((byte)17); w.Write(c.Prec); w.Write(c.Scale); break;
                case Kind.Date: w.Write((byte)0x6F); w.Write((byte)8); break;
                case Kind.Str: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                case Kind.StrMax: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            }
            BVarchar(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
        }
    }

    static int Size(Kind k) => k == Kind.Int1 ? 1 : k == Kind.Int2 ? 2 : k == Kind.Int4 ? 4 : 8;

    /// <summary>One ROW; the values are SQLite's (long, double, string, byte[] or null), converted to each column's type.</summary>
    public void Row(List<Col> cols, object[] values)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], values[i]);
    }

    void Value(Col c, object v)
    {
        if (c.Kind == Kind.Date && v != null) v = v is string s ? TSql.ParseDate(s) : null;
        if (v == null && c.Kind == Kind.Str) { w.Write((ushort)0xFFFF); return; }
        if (v == null && c.Kind == Kind.StrMax) { w.Write(ulong.MaxValue); return; }
        if (v == null) { w.Write((byte)0); return; }
        switch (c.Kind)
        {
            case Kind.Int1: w.Write((byte)1); w.Write((byte)Long(v)); break;
            case Kind.Int2: w.Write((byte)2); w.Write((short)Long(v)); break;
            case Kind.Int4: w.Write((byte)4); w.Write((int)Long(v)); break;
            case Kind.Int8: w.Write((byte)8); w.Write(Long(v)); break;
            case Kind.Bit: w.Write((byte)1); w.Write((byte)(Long(v) != 0 ? 1 : 0)); break;
            case Kind.Flt4: w.Write((byte)4); w.Write((float)Double(v)); break;
            case Kind.Flt8: w.Write((byte)8); w.Write(Double(v)); break;
            case Kind.Money:
                long m = (long)Math.Round(Decimal(v) * 10000m);
                w.Write((byte)8); w.Write((int)(m >> 32)); w.Write((uint)m); break;
            case Kind.Dec:
                decimal d = Math.Round(Decimal(v), c.Scale);
                var mag = BigInteger.Abs(new BigInteger(d * (decimal)Math.Pow(10, c.Scale))).ToByteArray();
                var bytes = new byte[16];
                Array.Copy(mag, bytes, Math.Min(16, mag.Length));
                w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bytes); break;
            case Kind.Date:
                var dt = (DateTime)v;
                uint ticks = (uint)Math.Min(25919999, Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                w.Write((byte)8); w.Write((dt.Date - new DateTime(1900, 1, 1)).Days); w.Write(ticks); break;
            case Kind.Str:
                var str = Encoding.Unicode.GetBytes(Text(v));
                w.Write((ushort)str.Length); w.Write(str); break;
            case Kind.StrMax:
                var all = Encoding.Unicode.GetBytes(Text(v));
                w.Write((ulong)all.Length);
                if (all.Length > 0) { w.Write(all.Length); w.Write(all); }
                w.Write(0); break;
        }
    }

    static long Long(object v) => v switch
    {
        long l => l,
        double d => (long)d,
        string s => long.TryParse(s, out var l) ? l : s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : (long)Double(s),
        _ => 0
    };

    static double Double(object v) => v switch
    {
        long l => l,
        double d => d,
        string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0,
        _ => 0
    };

    static decimal Decimal(object v)
    {
        try { return v is string s ? decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture) : (decimal)Double(v); }
        catch (Exception) { return 0; }
    }

    public static string Text(object v) => v switch
    {
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => Encoding.UTF8.GetString(b),
        _ => System.Convert.ToString(v, CultureInfo.InvariantCulture)
    };
}

/// <summary>Reads the parts of a client message: LOGIN7 fields, RPC names and typed parameter values.</summary>
class Reader
{
    readonly byte[] p;
    public int Pos;
    public Reader(byte[] payload, int pos = 0) { p = payload; Pos = pos; }
    public bool More => Pos < p.Length;

    public byte U8() => p[Pos++];
    public ushort U16() { Pos += 2; return BitConverter.ToUInt16(p, Pos - 2); }
    public uint U32() { Pos += 4; return BitConverter.ToUInt32(p, Pos - 4); }
    public byte[] Bytes(int n) { var b = p.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(2 * n));
    public string Rest() => Encoding.Unicode.GetString(p, Pos, p.Length - Pos);

    /// <summary>The database name LOGIN7 asks for (its offset/length pair is at 68).</summary>
    public static string LoginDatabase(byte[] login)
    {
        int off = BitConverter.ToUInt16(login, 68), len = BitConverter.ToUInt16(login, 70);
        return Encoding.Unicode.GetString(login, off, 2 * len);
    }

    /// <summary>A parameter's TYPE_INFO and value, as a value SQLite can bind (long, double, string, byte[] or null).</summary>
    public object Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUIDN
            {
                U8();
                int len = U8();
                if (len == 0) return null;
                var b = Bytes(len);
                switch (type)
                {
                    case 0x26: return len == 1 ? (long)b[0] : len == 2 ? (long)BitConverter.ToInt16(b) : len == 4 ? (long)BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                    case 0x68: return (long)(b[0] != 0 ? 1 : 0);
                    case 0x6D: return len == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                    case 0x6E: return len == 4 ? BitConverter.ToInt32(b) / 10000.0
                        : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000.0;
                    case 0x6F: return TSql.Iso(len == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3)));
                    default: return new Guid(b).ToString();
                }
            }
            case 0x6A: case 0x6C: // DECIMALN NUMERICN
            {
                U8(); U8();
                int scale = U8(), len = U8();
                if (len == 0) return null;
                var b = Bytes(len);
                var mag = new BigInteger(b.AsSpan(1), isUnsigned: true);
                return (b[0] == 1 ? 1 : -1) * (double)mag / Math.Pow(10, scale);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // n/var/char, var/binary
            {
                int max = U16();
                if (type != 0xA5 && type != 0xAD) Bytes(5);
                byte[] b;
                if (max == 0xFFFF) b = Plp();
                else { int len = U16(); b = len == 0xFFFF ? null : Bytes(len); }
                return b == null ? null : Decode(type, b);
            }
            case 0x63: case 0x23: case 0x22: // NTEXT TEXT IMAGE
            {
                U32();
                if (type != 0x22) Bytes(5);
                int len = (int)U32();
                return len < 0 ? null : Decode(type, Bytes(len));
            }
            case 0x28: // DATEN
            {
                int len = U8();
                return len == 0 ? null : TSql.Iso(new DateTime(1, 1, 1).AddDays(Days3(Bytes(3))));
            }
            case 0x2A: // DATETIME2N
            {
                int scale = U8(), len = U8();
                if (len == 0) return null;
                var b = Bytes(len);
                long t = 0;
                for (int i = len - 4; i >= 0; i--) t = t * 256 + b[i];
                var time = TimeSpan.FromTicks(t * (long)Math.Pow(10, 7 - scale));
                return TSql.Iso(new DateTime(1, 1, 1).AddDays(Days3(b.AsSpan(len - 3).ToArray())) + time);
            }
        }
        // Parameter types the switch does not list, such as TIME or DATETIMEOFFSET, throw here,
        // where SQL Server accepts them.
        throw new NotSupportedException($"parameter type 0x{type:x2} is not supported by this stand-in");
    }

    static int Days3(byte[] b) => b[0] | b[1] << 8 | b[2] << 16;

    static object Decode(byte type, byte[] b) => type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(b),
        0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(b),
        _ => b
    };

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Bytes(8));
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Bytes((int)n));
        return ms.ToArray();
    }
}

// TDS 7.4 wire format: reading request payloads (LOGIN7, SQL batch, RPC parameters) and
// writing response tokens (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE, ERROR, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStub
{
    // A column of a result set, typed as SQL Server would type it.
    class Col
    {
        public string Name;
        public string Type;   // int bigint smallint tinyint bit decimal float real datetime nvarchar varbinary
        public byte Prec = 38, Scale;
        public bool Long;     // nvarchar(max) / varbinary(max), sent as PLP
        public Col(string name, string type) { Name = name; Type = type; }
    }

    class ResultSet
    {
        public List<Col> Cols = new List<Col>();
        public List<object[]> Rows = new List<object[]>();
    }

    // One finished statement: a DONE / DONEINPROC token.
    class DoneInfo
    {
        public ushort Cmd;
        public long Count;
        public bool HasCount;
    }

    // An error that SqlClient turns into a SqlException.
    class SqlError : Exception
    {
        public int Number;
        public byte State = 1, Class = 16;
        public string Proc = "";
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    // A parameter of an RPC request (sp_executesql or a stored procedure call).
    class RpcParam
    {
        public string Name;
        public byte Status;   // 0x01 by reference (output), 0x02 default value
        public string Type;
        public object Value;  // long, double, string, byte[] or null
    }

    static class Wire
    {
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 }; // Chinese_PRC_CI_AS
        public static readonly DateTime Base = new DateTime(1900, 1, 1);
        public static Encoding Gbk => Encoding.GetEncoding(936);
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        public static string FormatDate(DateTime d) => d.ToString(DateFormat, CultureInfo.InvariantCulture);
    }

    class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte Peek() => b[Pos];
        public byte U8() => b[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
        public ulong U64() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Utf16(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }

        // Skips the ALL_HEADERS block in front of SQL batch and RPC requests.
        public void SkipAllHeaders()
        {
            if (b.Length >= 4) { int total = BitConverter.ToInt32(b, 0); if (total >= 4 && total <= b.Length) Pos = total; }
        }

        byte[] Plp()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            while (true) { int n = I32(); if (n == 0) break; ms.Write(b, Pos, n); Pos += n; }
            return ms.ToArray();
        }

        static object Int(long v) => v;

        object FixedInt(int len)
        {
            switch (len)
            {
                case 1: return (long)U8();
                case 2: return (long)(short)U16();
                case 4: return (long)I32();
                default: return I64();
            }
        }

        object Float(int len) => len == 4 ? (object)(double)BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);

        /// <summary>
        /// Money parameters become doubles, which can lose digits that SQL Server's exact money
        /// type keeps.
        /// </summary>
        object Money(int len)
        {
            if (len == 4) return (double)(I32() / 10000m);
            long hi = I32(); uint lo = U32();
            return (double)(((hi << 32) | lo) / 10000m);
        }

        object DateTimeValue(int len)
        {
            if (len == 4) { int days = U16(); int mins = U16(); return Wire.FormatDate(Wire.Base.AddDays(days).AddMinutes(mins)); }
            int d = I32(); uint t = U32();
            return Wire.FormatDate(Wire.Base.AddDays(d).AddMilliseconds(Math.Round(t * 10 / 3.0)));
        }

        static DateTime Date3(byte[] x, int off) => new DateTime(1, 1, 1).AddDays(x[off] | (x[off + 1] << 8) | (x[off + 2] << 16));

        static TimeSpan TimeN(byte[] x, int off, int n, int scale)
        {
            long v = 0;
            for (int i = n - 1; i >= 0; i--) v = (v << 8) | x[off + i];
            for (int i = scale; i < 7; i++) v *= 10;
            return new TimeSpan(v);
        }

        string Text(byte[] data, bool unicode) => data == null ? null : unicode ? Encoding.Unicode.GetString(data) : Wire.Gbk.GetString(data);

        public RpcParam ReadParam()
        {
            var p = new RpcParam();
            p.Name = Utf16(U8());
            p.Status = U8();
            byte t = U8();
            int len;
            switch (t)
            {
                case 0x1F: p.Type = "int"; p.Value = null; break;
                case 0x30: p.Type = "tinyint"; p.Value = FixedInt(1); break;
                case 0x34: p.Type = "smallint"; p.Value = FixedInt(2); break;
                case 0x38: p.Type = "int"; p.Value = FixedInt(4); break;
                case 0x7F: p.Type = "bigint"; p.Value = FixedInt(8); break;
                case 0x32: p.Type = "bit"; p.Value = (long)(U8() != 0 ? 1 : 0); break;
                case 0x3B: p.Type = "real"; p.Value = Float(4); break;
                case 0x3E: p.Type = "float"; p.Value = Float(8); break;
                case 0x3C: p.Type = "money"; p.Value = Money(8); break;
                case 0x7A: p.Type = "money"; p.Value = Money(4); break;
                case 0x3D: p.Type = "datetime"; p.Value = DateTimeValue(8); break;
                case 0x3A: p.Type = "datetime"; p.Value = DateTimeValue(4); break;
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    U8();
                    len = U8();
                    p.Type = t == 0x26 ? "int" : t == 0x68 ? "bit" : t == 0x6D ? "float" : t == 0x6E ? "money" : t == 0x6F ? "datetime" : "uniqueidentifier";
                    if (len == 0) break;
                    if (t == 0x26) { p.Value = FixedInt(len); p.Type = len == 8 ? "bigint" : len == 2 ? "smallint" : len == 1 ? "tinyint" : "int"; }
                    else if (t == 0x68) p.Value = (long)(U8() != 0 ? 1 : 0);
                    else if (t == 0x6D) p.Value = Float(len);
                    else if (t == 0x6E) p.Value = Money(len);
                    else if (t == 0x6F) p.Value = DateTimeValue(len);
                    else p.Value = new Guid(Bytes(16)).ToString().ToUpperInvariant();
                    break;
                case 0x6A: case 0x6C:
                    {
                        U8(); U8(); int scale = U8();
                        p.Type = $"decimal(38,{scale})";
                        len = U8();
                        if (len == 0) break;
                        bool pos = U8() == 1;
                        var mag = new BigInteger(Bytes(len - 1), isUnsigned: true);
                        decimal v = (decimal)mag;
                        for (int i = 0; i < scale; i++) v /= 10;
                        // Decimal parameters become doubles and the precision byte sent by the
                        // client is skipped, so values with more digits than a double holds lose
                        // precision, which SQL Server would not do.
                        p.Value = (double)(pos ? v : -v);
                        break;
                    }
                case 0x28:
                    p.Type = "date"; len = U8();
                    if (len > 0) p.Value = Wire.FormatDate(Date3(Bytes(3), 0));
                    break;
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = U8(); len = U8();
                        p.Type = t == 0x29 ? "time" : "datetime";
                        if (len == 0) break;
                        var x = Bytes(len);
                        int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        var time = TimeN(x, 0, tlen, scale);
                        if (t == 0x29) p.Value = new DateTime(1, 1, 1).Add(time).ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        else p.Value = Wire.FormatDate(Date3(x, tlen).Add(time));
                        break;
                    }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        bool chars = t != 0xA5 && t != 0xAD, unicode = t == 0xE7 || t == 0xEF;
                        if (chars) Bytes(5);
                        p.Type = unicode ? "nvarchar" : chars ? "varchar" : "varbinary";
                        byte[] data;
                        if (max == 0xFFFF) data = Plp();
                        else { len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                        p.Value = chars ? Text(data, unicode) : data;
                        break;
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        I32();
                        if (t != 0x22) Bytes(5);
                        p.Type = t == 0x63 ? "ntext" : t == 0x23 ? "text" : "image";
                        len = I32();
                        byte[] data = len == -1 ? null : Bytes(len);
                        p.Value = t == 0x22 ? data : Text(data, t == 0x63);
                        break;
                    }
                case 0xF1:
                    {
                        if (U8() != 0) { Utf16(U8()); Utf16(U8()); Utf16(U16()); }
                        p.Type = "xml";
                        var data = Plp();
                        if (data == null) break;
                        int off = data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE ? 2 : 0;
                        p.Value = Encoding.Unicode.GetString(data, off, data.Length - off);
                        break;
                    }
                default:
                    throw new SqlError(8009, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Parameter \"{p.Name}\": data type 0x{t:X2} is unknown.");
            }
            return p;
        }
    }

    class TdsWriter
    {
        public readonly MemoryStream M = new MemoryStream();
        public int LastDoneStatus = -1;   // offset of the status field of the last DONE-like token

        public void U8(int v) => M.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => M.Write(BitConverter.GetBytes(v));
        public void U32(uint v) => M.Write(BitConverter.GetBytes(v));
        public void I64(long v) => M.Write(BitConverter.GetBytes(v));
        public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
        public void BVarchar(string s) { s ??= ""; U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { s ??= ""; U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        // Writes a token whose body starts with a 2-byte length.
        void Sized(byte token, Action<TdsWriter> body)
        {
            var w = new TdsWriter();
            body(w);
            U8(token);
            U16((int)w.M.Length);
            Bytes(w.M.ToArray());
        }

        public void EnvChange(int type, string newValue, string oldValue) =>
            Sized(0xE3, w => { w.U8(type); w.BVarchar(newValue); w.BVarchar(oldValue); });

        public void EnvCollation() =>
            Sized(0xE3, w => { w.U8(7); w.U8(5); w.Bytes(Wire.Collation); w.U8(0); });

        /// <summary>
        /// Always acknowledges the same fixed TDS version and server version, whatever the client
        /// asked for, where SQL Server negotiates the TDS version with the client.
        /// </summary>
        public void LoginAck() =>
            Sized(0xAD, w => { w.U8(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BVarchar("Microsoft SQL Server"); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 }); });

        public void Error(SqlError e, string server) =>
            Sized(0xAA, w =>
            {
                w.I32(e.Number); w.U8(e.State); w.U8(e.Class);
                // The line number is always sent as 1, where SQL Server reports the line of the
                // failing statement.
                w.UsVarchar(e.Message); w.BVarchar(server); w.BVarchar(e.Proc); w.I32(1);
            });

        public void Done(byte token, int status, int cmd, long count)
        {
            U8(token);
            LastDoneStatus = (int)M.Position;
            U16(status); U16(cmd); I64(count);
        }

        // Clears the DONE_MORE bit of the last DONE token, which ends the response.
        public void EndResponse()
        {
            if (LastDoneStatus < 0) { Done(0xFD, 0, 0, 0); return; }
            var buf = M.GetBuffer();
            buf[LastDoneStatus] &= 0xFE;
        }

        public void ReturnStatus(int v) { U8(0x79); I32(v); }

        static int DecimalLen(int prec) => prec <= 9 ? 5 : prec <= 19 ? 9 : prec <= 28 ? 13 : 17;

        public void ColMetadata(ResultSet rs)
        {
            U8(0x81);
            U16(rs.Cols.Count);
            foreach (var c in rs.Cols)
            {
                I32(0);
                U16(0x0001 | 0x0008);   // nullable, read/write unknown
                switch (c.Type)
                {
                    case "int": U8(0x26); U8(4); break;
                    case "bigint": U8(0x26); U8(8); break;
                    case "smallint": U8(0x26); U8(2); break;
                    case "tinyint": U8(0x26); U8(1); break;
                    case "bit": U8(0x68); U8(1); break;
                    case "float": U8(0x6D); U8(8); break;
                    case "real": U8(0x6D); U8(4); break;
                    case "datetime": U8(0x6F); U8(8); break;
                    case "decimal": U8(0x6A); U8(DecimalLen(c.Prec)); U8(c.Prec); U8(c.Scale); break;
                    case "varbinary": U8(0xA5); U16(c.Long ? 0xFFFF : 8000); break;
                    // Every other type, such as varchar, date or text, is described as nvarchar
                    // with the fixed collation, whereas SQL Server reports each column's own type
                    // token.
                    default: U8(0xE7); U16(c.Long ? 0xFFFF : 8000); Bytes(Wire.Collation); break;
                }
                BVarchar(c.Name);
            }
        }

        public void Row(ResultSet rs, object[] row)
        {
            U8(0xD1);
            for (int i = 0; i < rs.Cols.Count; i++) Value(rs.Cols[i], row[i]);
        }

        void Null(Col c)
        {
            if (c.Type == "nvarchar" || c.Type == "varbinary") { if (c.Long) I64(-1); else U16(0xFFFF); }
            else U8(0);
        }

        void Value(Col c, object v)
        {
            if (v == null || v is DBNull) { Null(c); return; }
            try
            {
                switch (c.Type)
                {
                    case "int": { int x = checked((int)Conv.ToLong(v)); U8(4); I32(x); return; }
                    case "bigint": { long x = Conv.ToLong(v); U8(8); I64(x); return; }
                    case "smallint": { short x = checked((short)Conv.ToLong(v)); U8(2); U16(x); return; }
                    case "tinyint": { byte x = checked((byte)Conv.ToLong(v)); U8(1); U8(x); return; }
                    case "bit": { bool x = Conv.ToBool(v); U8(1); U8(x ? 1 : 0); return; }
                    case "float": { double x = Conv.ToDouble(v); U8(8); Bytes(BitConverter.GetBytes(x)); return; }
                    case "real": { float x = (float)Conv.ToDouble(v); U8(4); Bytes(BitConverter.GetBytes(x)); return; }
                    case "datetime":
                        {
                            var d = Conv.ToDate(v);
                            if (d == null) { Null(c); return; }
                            var dt = d.Value;
                            int days = (dt.Date - Wire.Base).Days;
                            long ticks = (long)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                            if (ticks >= 300L * 86400) { days++; ticks = 0; }
                            U8(8); I32(days); U32((uint)ticks);
                            return;
                        }
                    case "decimal":
                        {
                            decimal d = Math.Round(Conv.ToDecimal(v), c.Scale, MidpointRounding.AwayFromZero);
                            var bits = decimal.GetBits(d);
                            int scale = (bits[3] >> 16) & 0xFF;
                            var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                            mag *= BigInteger.Pow(10, c.Scale - scale);
                            int len = DecimalLen(c.Prec);
                            var raw = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                            // A decimal too wide for the column's precision is sent as NULL, where
                            // SQL Server raises an arithmetic overflow error.
                            if (raw.Length > len - 1) { Null(c); return; }
                            U8(len); U8(d < 0 ? 0 : 1);
                            Bytes(raw); for (int i = raw.Length; i < len - 1; i++) U8(0);
                            return;
                        }
                    case "varbinary":
                        {
                            var b = v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToStr(v));
                            if (c.Long) { I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); } I32(0); }
                            else { U16(b.Length); Bytes(b); }
                            return;
                        }
                    default:
                        {
                            var b = Encoding.Unicode.GetBytes(Conv.ToStr(v));
                            if (c.Long) { I64(b.Length); if (b.Length > 0) { I32(b.Length); Bytes(b); } I32(0); }
                            else { U16(b.Length); Bytes(b); }
                            return;
                        }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                // A value that cannot be converted to the column type is sent as NULL instead of
                // raising the conversion error that SQL Server would give.
                Null(c);
            }
        }
    }

    // Conversions between SQLite values (long, double, string, byte[]) and .NET types.
    static class Conv
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static long ToLong(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return checked((long)Math.Truncate(d));
                case string s:
                    s = s.Trim();
                    if (long.TryParse(s, NumberStyles.Integer, Inv, out var l2)) return l2;
                    return checked((long)Math.Truncate(double.Parse(s, NumberStyles.Float, Inv)));
                default: return Convert.ToInt64(v, Inv);
            }
        }

        public static double ToDouble(object v) =>
            v is string s ? double.Parse(s.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);

        public static decimal ToDecimal(object v)
        {
            switch (v)
            {
                case long l: return l;
                case double d: return (decimal)d;
                case string s: return decimal.Parse(s.Trim(), NumberStyles.Float, Inv);
                default: return Convert.ToDecimal(v, Inv);
            }
        }

        public static bool ToBool(object v)
        {
            if (v is string s)
            {
                s = s.Trim();
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            }
            return ToDouble(v) != 0;
        }

        public static string ToStr(object v)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case double d: return d.ToString("R", Inv);
                case byte[] b: return Encoding.UTF8.GetString(b);
                default: return Convert.ToString(v, Inv);
            }
        }

        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy/M/d H:mm:ss", "yyyy/M/d", "yyyy-M-d H:m:s", "yyyy-M-d",
            "yyyy.MM.dd", "HH:mm:ss", "HH:mm:ss.fff", "HH:mm",
        };

        public static DateTime? ToDate(object v)
        {
            if (!(v is string s)) return null;
            s = s.Trim();
            if (s.Length == 0) return Wire.Base;   // '' converts to 1900-01-01 in T-SQL
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out var d)) return d;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
            return null;
        }
    }
}

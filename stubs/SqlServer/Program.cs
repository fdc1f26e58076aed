// SqlServer stand-in: a stand-in for SQL Server for this project's tests. It speaks TDS 7.4
// (the protocol of System.Data.SqlClient) on 127.0.0.1 and hands the T-SQL statements on to
// SQLite, translating the T-SQL the ClsDatabase library and the db/ schema scripts use.
//
//   dotnet SqlServer.dll PORT DBDIR
//
// For each DBDIR/NAME.sql it creates an in-memory SQLite database NAME (lasting as long as the
// process) and runs the script through the same T-SQL path as client batches (batches split
// on lines that are just GO). It prints "listening on 127.0.0.1:PORT" once ready. Connections
// are served concurrently; statements run one at a time under a global lock.
// Set TDS_DUMP=1 to hex-dump every request to stderr.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStub
{
    static class Program
    {
        public static readonly object Gate = new object();
        public static readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        public static readonly bool Dump = Environment.GetEnvironmentVariable("TDS_DUMP") == "1";

        static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet SqlServer.dll PORT DBDIR");
                return 2;
            }
            var files = Directory.GetFiles(args[1], "*.sql").OrderBy(f => f, StringComparer.Ordinal).ToList();
            foreach (var f in files)
            {
                var name = Path.GetFileNameWithoutExtension(f);
                Databases[name] = new Database(name);
            }
            foreach (var f in files)
            {
                var name = Path.GetFileNameWithoutExtension(f);
                var session = new Session(Databases[name]);
                foreach (var batch in SplitGo(File.ReadAllText(f)))
                {
                    foreach (var item in session.Run(batch, new Vars()))
                        if (item is SqlError e)
                            Console.Error.WriteLine($"{Path.GetFileName(f)}: error {e.Number}: {e.Message}");
                }
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{port}");
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new Connection(client).Run()) { IsBackground = true }.Start();
            }
        }

        public static IEnumerable<string> SplitGo(string script)
        {
            var sb = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                if (Regex.IsMatch(line, @"^\s*GO\s*;?\s*$", RegexOptions.IgnoreCase))
                {
                    if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
                    sb.Clear();
                }
                else sb.Append(line).Append('\n');
            }
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
        }
    }

    // One client connection: TDS packets in, TDS packets out.
    class Connection
    {
        readonly TcpClient client;
        readonly NetworkStream ns;
        int packetSize = 4096;
        byte packetId;
        Session session;
        string loginDb;

        public Connection(TcpClient c) { client = c; ns = c.GetStream(); c.NoDelay = true; }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var msg = ReadMessage(out byte type, out byte status);
                    if (msg == null) break;
                    if (Program.Dump) Console.Error.WriteLine($"<< type {type} status {status:X2} len {msg.Length}\n{Hex(msg)}");
                    if ((status & 0x18) != 0 && session != null) session.Reset(Program.Databases[loginDb]);
                    Handle(type, msg);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception e) { Console.Error.WriteLine("connection error: " + e); }
            finally { client.Close(); }
        }

        static string Hex(byte[] b)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < b.Length; i += 16)
            {
                sb.Append(i.ToString("X4")).Append("  ");
                for (int j = i; j < i + 16; j++) sb.Append(j < b.Length ? b[j].ToString("X2") + " " : "   ");
                sb.Append(' ');
                for (int j = i; j < i + 16 && j < b.Length; j++) sb.Append(b[j] >= 32 && b[j] < 127 ? (char)b[j] : '.');
                sb.Append('\n');
            }
            return sb.ToString();
        }

        byte[] ReadExact(int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = ns.Read(buf, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return buf;
        }

        byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0; status = 0;
            var ms = new MemoryStream();
            bool first = true;
            while (true)
            {
                var h = ReadExact(8);
                if (h == null) return null;
                if (first) { type = h[0]; status = h[1]; first = false; }
                int len = (h[2] << 8) | h[3];
                var body = ReadExact(len - 8);
                if (body == null) return null;
                ms.Write(body, 0, body.Length);
                if ((h[1] & 0x01) != 0) return ms.ToArray();
            }
        }

        void Send(TdsWriter w)
        {
            var data = w.M.ToArray();
            int max = packetSize - 8, off = 0;
            var outp = new MemoryStream();
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                outp.WriteByte(4);
                outp.WriteByte((byte)(last ? 1 : 0));
                outp.WriteByte((byte)((n + 8) >> 8));
                outp.WriteByte((byte)(n + 8));
                // The SPID field is fixed at 51 for every connection, unlike SQL Server, which
                // puts each session's own id there.
                outp.WriteByte(0); outp.WriteByte(51);
                outp.WriteByte(++packetId); outp.WriteByte(0);
                outp.Write(data, off, n);
                off += n;
            } while (off < data.Length);
            var bytes = outp.ToArray();
            ns.Write(bytes, 0, bytes.Length);
        }

        void Handle(byte type, byte[] msg)
        {
            switch (type)
            {
                case 0x12: PreLogin(); break;
                case 0x10: Login(msg); break;
                case 0x01: Batch(msg); break;
                case 0x03: Rpc(msg); break;
                // An attention only gets its acknowledging DONE. The previous message has already
                // been fully handled before this one is read, so nothing is cancelled, whereas SQL
                // Server stops the running request.
                case 0x06: { var w = new TdsWriter(); w.Done(0xFD, 0x20, 0, 0); Send(w); break; }
                // Transaction manager requests get a bare DONE and change nothing, unlike SQL
                // Server, which begins, commits or rolls back the transaction and reports it in an
                // ENVCHANGE token.
                case 0x0E: { var w = new TdsWriter(); w.Done(0xFD, 0, 0, 0); Send(w); break; }
                default:
                    {
                        var w = new TdsWriter();
                        w.Error(new SqlError(4002, $"The incoming tabular data stream (TDS) protocol stream is incorrect (packet type {type})."), "SQLSTUB");
                        w.Done(0xFD, 2, 0, 0);
                        Send(w);
                        break;
                    }
            }
        }

        void PreLogin()
        {
            var w = new TdsWriter();
            // Option table: VERSION, ENCRYPTION, INSTOPT, THREADID, MARS, terminator.
            int off = 5 * 5 + 1;
            void Opt(int token, int len) { w.U8(token); w.U8(off >> 8); w.U8(off); w.U8(len >> 8); w.U8(len); off += len; }
            Opt(0, 6); Opt(1, 1); Opt(2, 1); Opt(3, 0); Opt(4, 1);
            w.U8(0xFF);
            w.Bytes(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 });
            w.U8(2);   // ENCRYPT_NOT_SUP
            w.U8(0);
            w.U8(0);
            Send(w);
        }

        void Login(byte[] msg)
        {
            // The login name and password are never read, so any login naming a known database
            // succeeds, whereas SQL Server checks credentials and fails the login with error
            // 18456.
            int requested = BitConverter.ToInt32(msg, 8);
            int ib = BitConverter.ToUInt16(msg, 68), cch = BitConverter.ToUInt16(msg, 70);
            string db = cch > 0 ? Encoding.Unicode.GetString(msg, ib, cch * 2) : "";
            // An empty database name picks main, or else the first name the dictionary yields,
            // where SQL Server would use the login's default database.
            if (db == "") db = Program.Databases.ContainsKey("main") ? "main" : Program.Databases.Keys.FirstOrDefault() ?? "";
            var w = new TdsWriter();
            if (!Program.Databases.ContainsKey(db))
            {
                w.Error(new SqlError(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.") { Class = 11 }, "SQLSTUB");
                w.Done(0xFD, 2, 0, 0);
                Send(w);
                return;
            }
            loginDb = db;
            session = new Session(Program.Databases[db]);
            string size = (requested >= 512 && requested <= 32767 ? requested : 4096).ToString();
            w.EnvChange(1, db, "master");
            w.EnvCollation();
            w.LoginAck();
            w.EnvChange(4, size, "4096");
            w.Done(0xFD, 0, 0, 0);
            Send(w);
            packetSize = int.Parse(size);
        }

        void Batch(byte[] msg)
        {
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(msg, r.Pos, msg.Length - r.Pos);
            List<object> items;
            lock (Program.Gate) items = session.Run(sql, new Vars());
            LogErrors(items, sql);
            var w = new TdsWriter();
            Write(w, items, 0xFD);
            w.EndResponse();
            Send(w);
        }

        void Rpc(byte[] msg)
        {
            var w = new TdsWriter();
            var r = new TdsReader(msg);
            r.SkipAllHeaders();
            while (r.More)
            {
                List<object> items;
                string proc = null;
                int procId = 0;
                var ps = new List<RpcParam>();
                try
                {
                    int nameLen = r.U16();
                    if (nameLen == 0xFFFF) procId = r.U16(); else proc = r.Utf16(nameLen);
                    r.U16();
                    while (r.More && r.Peek() != 0xFF && r.Peek() != 0x80 && r.Peek() != 0xFE) ps.Add(r.ReadParam());
                    lock (Program.Gate) items = session.Rpc(proc, procId, ps);
                    LogErrors(items, proc ?? Conv.ToStr(ps.FirstOrDefault()?.Value));
                }
                catch (SqlError e) { items = new List<object> { e }; r.Pos = msg.Length; }
                Write(w, items, 0xFF);
                bool failed = items.Any(i => i is SqlError);
                // No RETURNVALUE tokens are ever written, so output parameters get nothing back,
                // and the return status is always 0, unlike SQL Server, which returns both.
                if (!failed) w.ReturnStatus(0);
                w.Done(0xFE, 0x01 | (failed ? 0x02 : 0), 0xE0, 0);
                if (r.More) r.U8();   // batch separator between RPCs
            }
            w.EndResponse();
            Send(w);
        }

        // Errors sent to clients are also printed to stderr, to help find what the stand-in lacks.
        static void LogErrors(List<object> items, string sql)
        {
            foreach (var e in items.OfType<SqlError>())
                Console.Error.WriteLine($"error {e.Number}: {e.Message}\n  in: {sql?.Trim()}");
        }

        static void Write(TdsWriter w, List<object> items, byte doneToken)
        {
            foreach (var item in items)
            {
                switch (item)
                {
                    case ResultSet rs:
                        w.ColMetadata(rs);
                        foreach (var row in rs.Rows) w.Row(rs, row);
                        break;
                    case DoneInfo d:
                        w.Done(doneToken, 0x01 | (d.HasCount ? 0x10 : 0), d.Cmd, d.Count);
                        break;
                    case SqlError e:
                        w.Error(e, "SQLSTUB");
                        w.Done(doneToken, 0x01 | 0x02, 0, 0);
                        break;
                }
            }
        }
    }
}

// Executing T-SQL batches against SQLite: statement splitting, DECLARE / SET / IF / EXEC,
// CREATE TABLE / PROCEDURE, stored procedures, and typing of result columns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStub
{
    class Var
    {
        public string Type;
        public object Value;
    }

    class Vars : Dictionary<string, Var>
    {
        public Vars() : base(StringComparer.OrdinalIgnoreCase) { }
    }

    class ProcParam
    {
        public string Name, Type;
        public List<Tok> Default;
    }

    class Proc
    {
        public string Name;
        public List<ProcParam> Params = new List<ProcParam>();
        public List<Tok> Body;
    }

    class ReturnSignal : Exception { }

    // One SQLite database standing for one SQL Server database.
    class Database
    {
        public readonly string Name;
        public readonly SqliteConnection Conn;
        public readonly sqlite3 H;
        public readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Col> ColTypes = new Dictionary<string, Col>(StringComparer.OrdinalIgnoreCase);

        public Database(string name)
        {
            Name = name;
            Conn = new SqliteConnection("Data Source=:memory:");
            Conn.Open();
            H = Conn.Handle;
            // As in SQL Server, a "quoted" or [bracketed] name that is no column is an error, not a string.
            raw.sqlite3_db_config(H, raw.SQLITE_DBCONFIG_DQS_DML, 0, out int _);
            Functions.Register(this);
            raw.sqlite3_progress_handler(H, 10000, _ => deadline != 0 && Environment.TickCount64 > deadline ? 1 : 0, null);
        }

        long deadline;

        public class Result
        {
            public List<string> Names = new List<string>(), Decls = new List<string>();
            public List<object[]> Rows = new List<object[]>();
            public int Changes;
        }

        public Result Query(string sql, Func<string, object> bind)
        {
            var r = new Result();
            if (Program.Dump) Console.Error.WriteLine("sqlite> " + sql);
            int rc = raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st, out string _);
            if (rc != raw.SQLITE_OK) throw Error();
            if (st == null || st.IsInvalid) return r;
            // SQL Server stops a recursive CTE after 100 levels; SQLite would loop for ever on a
            // cycle, so recursive queries get 3 seconds, and any statement 60.
            bool recursive = sql.StartsWith("WITH RECURSIVE", StringComparison.OrdinalIgnoreCase) && sql.Contains("UNION", StringComparison.OrdinalIgnoreCase);
            deadline = Environment.TickCount64 + (recursive ? 3000 : 60000);
            try
            {
                int np = raw.sqlite3_bind_parameter_count(st);
                for (int i = 1; i <= np; i++)
                {
                    var v = bind(raw.sqlite3_bind_parameter_name(st, i).utf8_to_string());
                    switch (v)
                    {
                        case null: raw.sqlite3_bind_null(st, i); break;
                        case long l: raw.sqlite3_bind_int64(st, i, l); break;
                        case int n: raw.sqlite3_bind_int64(st, i, n); break;
                        case double d: raw.sqlite3_bind_double(st, i, d); break;
                        case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
                        default: raw.sqlite3_bind_text(st, i, Conv.ToStr(v)); break;
                    }
                }
                int nc = raw.sqlite3_column_count(st);
                for (int i = 0; i < nc; i++)
                {
                    r.Names.Add(raw.sqlite3_column_name(st, i).utf8_to_string());
                    r.Decls.Add(raw.sqlite3_column_decltype(st, i).utf8_to_string());
                }
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                {
                    var row = new object[nc];
                    for (int i = 0; i < nc; i++)
                    {
                        switch (raw.sqlite3_column_type(st, i))
                        {
                            case raw.SQLITE_INTEGER: row[i] = raw.sqlite3_column_int64(st, i); break;
                            case raw.SQLITE_FLOAT: row[i] = raw.sqlite3_column_double(st, i); break;
                            case raw.SQLITE_TEXT: row[i] = raw.sqlite3_column_text(st, i).utf8_to_string(); break;
                            case raw.SQLITE_BLOB: row[i] = raw.sqlite3_column_blob(st, i).ToArray(); break;
                            default: row[i] = null; break;
                        }
                    }
                    r.Rows.Add(row);
                }
                // Error 530 comes from elapsed time, not depth, so a fast recursion deeper than
                // 100 levels can finish and a slow shallower one can fail; the 60-second stop has
                // no counterpart in SQL Server, which by default sets no server-side time limit.
                if (rc == raw.SQLITE_INTERRUPT)
                    throw recursive ? new SqlError(530, "The statement terminated. The maximum recursion 100 has been exhausted before statement completion.")
                                    : new SqlError(50000, "The statement ran too long for the SQL Server stand-in and was stopped.");
                if (rc != raw.SQLITE_DONE) throw Error();
                r.Changes = raw.sqlite3_changes(H);
            }
            finally { raw.sqlite3_finalize(st); deadline = 0; }
            return r;
        }

        SqlError Error()
        {
            string msg = raw.sqlite3_errmsg(H).utf8_to_string();
            Match m;
            if ((m = Regex.Match(msg, @"^no such table: (?:\w+\.)?(.+)$")).Success) return new SqlError(208, $"Invalid object name '{m.Groups[1].Value}'.");
            if ((m = Regex.Match(msg, @"^no such column: (?:.*\.)?(.+)$")).Success) return new SqlError(207, $"Invalid column name '{m.Groups[1].Value}'.");
            if ((m = Regex.Match(msg, @"^(?:table|index) ""?(.+?)""? already exists$")).Success) return new SqlError(2714, $"There is already an object named '{m.Groups[1].Value}' in the database.");
            if ((m = Regex.Match(msg, @"^UNIQUE constraint failed: (\w+)")).Success) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo.{m.Groups[1].Value}'. ({msg})") { Class = 14 };
            if ((m = Regex.Match(msg, @"^NOT NULL constraint failed: (\w+)\.(\w+)")).Success) return new SqlError(515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{Name}.dbo.{m.Groups[1].Value}'; column does not allow nulls. INSERT fails.");
            if (msg.Contains("syntax error")) return new SqlError(102, msg) { Class = 15 };
            return new SqlError(50000, msg);
        }

        public bool TableExists(string name) =>
            Query("SELECT 1 FROM sqlite_master WHERE name = @n COLLATE NOCASE", n => name).Rows.Count > 0;
    }

    // A connection's state: current database and SET NOCOUNT. Runs batches and RPC calls and
    // returns what they produce (ResultSet, DoneInfo, SqlError) for the TDS layer to send.
    class Session
    {
        public Database Db;
        public bool NoCount;
        List<object> output;
        int depth;

        public Session(Database db) { Db = db; }

        public void Reset(Database db) { Db = db; NoCount = false; }

        public List<object> Run(string sql, Vars vars) => Run(() => ExecText(sql, vars));

        List<object> Run(Action a)
        {
            output = new List<object>();
            // Any error ends the whole batch or procedure call here and becomes the last item
            // returned; SQL Server goes on after many statement-level errors, such as a duplicate
            // key, so statements it would still run are skipped here.
            try { a(); }
            catch (ReturnSignal) { }
            catch (SqlError e) { output.Add(e); }
            catch (Exception e) { output.Add(new SqlError(50000, e.Message)); }
            return output;
        }

        public List<object> Rpc(string proc, int procId, List<RpcParam> ps)
        {
            foreach (var p in ps) if (p.Name.Length > 0 && p.Name[0] != '@') p.Name = "@" + p.Name;
            if (procId == 10 || string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (ps.Count == 0) return new List<object>();
                string stmt = Conv.ToStr(ps[0].Value) ?? "", decl = ps.Count > 1 ? Conv.ToStr(ps[1].Value) ?? "" : "";
                return Run(() => ExecuteSql(stmt, decl, ps.Skip(2).ToList()));
            }
            if (proc == null) return new List<object> { new SqlError(2812, $"Could not find stored procedure with id {procId}.") };
            return Run(() => CallProc(proc, ps));
        }

        void ExecuteSql(string stmt, string decl, List<RpcParam> ps)
        {
            var vars = new Vars();
            foreach (Match m in Regex.Matches(decl, @"@[\w@#$]+"))
                if (!vars.TryAdd(m.Value, new Var()))
                    throw new SqlError(134, $"The variable name '{m.Value}' has already been declared. Variable names must be unique within a query batch or stored procedure.") { Class = 15 };
            vars.Clear();
            foreach (var p in ps)
            {
                if (vars.ContainsKey(p.Name))
                    throw new SqlError(134, $"The variable name '{p.Name}' has already been declared. Variable names must be unique within a query batch or stored procedure.") { Class = 15 };
                if ((p.Status & 0x02) != 0)
                    throw new SqlError(8178, $"The parameterized query '({decl}){stmt}' expects the parameter '{p.Name}', which was not supplied.");
                vars[p.Name] = new Var { Type = p.Type, Value = p.Value };
            }
            ExecText(stmt, vars);
        }

        void CallProc(string name, List<RpcParam> ps)
        {
            // Every schema or database prefix is dropped and the bare name is looked up in the
            // current database, so dbo.p, x.p and otherdb.dbo.p all reach one procedure, which SQL
            // Server would keep apart.
            name = Regex.Replace(name, @"^(\[?\w+\]?\.)*", "").Trim('[', ']');
            if (!Db.Procs.TryGetValue(name, out var proc)) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
            var vars = new Vars();
            for (int i = 0; i < proc.Params.Count; i++)
            {
                var pp = proc.Params[i];
                var given = ps.FirstOrDefault(p => p.Name.Equals(pp.Name, StringComparison.OrdinalIgnoreCase)) ?? (i < ps.Count && ps[i].Name == "" ? ps[i] : null);
                if (given == null || (given.Status & 0x02) != 0)
                {
                    if (pp.Default == null)
                        throw new SqlError(201, $"Procedure or function '{proc.Name}' expects parameter '{pp.Name}', which was not supplied.") { Proc = proc.Name };
                    vars[pp.Name] = new Var { Type = pp.Type, Value = Coerce(pp.Type, Eval(pp.Default, new Vars())) };
                }
                else vars[pp.Name] = new Var { Type = pp.Type, Value = Coerce(pp.Type, given.Value) };
            }
            foreach (var p in ps)
                if (p.Name != "" && !proc.Params.Any(pp => pp.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new SqlError(8145, $"{p.Name} is not a parameter for procedure {proc.Name}.") { Proc = proc.Name };
            // Only what the body itself outputs goes back: OUTPUT parameter values and the RETURN
            // status are dropped, unlike SQL Server, so EXEC @ret = proc leaves @ret as it was and
            // an RPC caller gets no output values.
            depth++;
            try { ExecTokens(proc.Body, vars); }
            catch (ReturnSignal) { }
            finally { depth--; }
        }

        // ---- batches and statements ----

        void ExecText(string sql, Vars vars) => ExecTokens(Translator.Lex(sql), vars);

        void ExecTokens(List<Tok> toks, Vars vars)
        {
            if (toks.Count == 0) return;
            if (depth > 32) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
            int p = 0;
            if (toks[0].Is("CREATE") && toks.Count > 2 && toks[1].Is("OR") && toks[2].Is("ALTER")) p = 2;
            if ((toks[0].Is("CREATE") || toks[0].Is("ALTER")) && toks.Count > p + 1 && (toks[p + 1].Is("PROC") || toks[p + 1].Is("PROCEDURE")))
            {
                DefineProc(toks, p + 2);
                return;
            }
            var st = Split(toks);
            CheckVariables(st, vars);
            int i = 0;
            while (i < st.Count) ExecOne(st, ref i, vars, false);
        }

        // Like SQL Server's compile step: a batch using a variable that is neither a parameter
        // nor DECLAREd in the batch fails with error 137 before any statement runs.
        static void CheckVariables(List<List<Tok>> st, Vars vars)
        {
            var declared = new HashSet<string>(vars.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var s in st.Where(s => s[0].Is("DECLARE")))
                for (int i = 1; i < s.Count; i++)
                    if (s[i].Kind == K.Param && (s[i - 1].Is("DECLARE") || s[i - 1].IsOp(","))) declared.Add(s[i].Text);
            foreach (var s in st)
                for (int i = 0; i < s.Count; i++)
                {
                    var t = s[i];
                    bool argName = (s[0].Is("EXEC") || s[0].Is("EXECUTE")) && i > 1 && i + 1 < s.Count && s[i + 1].IsOp("=");
                    if (t.Kind == K.Param && !argName && !t.Text.StartsWith("@@") && !declared.Contains(t.Text))
                        throw new SqlError(137, $"Must declare the scalar variable \"{t.Text}\".") { Class = 15 };
                }
        }

        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "INSERT", "DELETE", "UPDATE", "DECLARE", "EXEC", "EXECUTE", "IF", "ELSE", "BEGIN", "END", "CREATE", "DROP", "ALTER",
            "PRINT", "RETURN", "TRUNCATE", "USE", "WHILE", "COMMIT", "ROLLBACK", "RAISERROR", "THROW", "SELECT", "SET", "WITH",
        };

        // Splits a batch into statements: at ';' and at keywords that start a statement.
        static List<List<Tok>> Split(List<Tok> t)
        {
            var res = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0, cases = 0;
            bool hasSet = false, hasValues = false, hasSelect = false;
            void Flush() { if (cur.Count > 0) res.Add(cur); cur = new List<Tok>(); hasSet = hasValues = hasSelect = false; }
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                if (depth == 0 && x.IsOp(";")) { Flush(); continue; }
                if (depth == 0 && x.Kind == K.Word)
                {
                    string u = x.Text.ToUpperInvariant();
                    if (u == "CASE") cases++;
                    else if (u == "END" && cases > 0) { cases--; cur.Add(x); continue; }
                    else if (cases == 0 && cur.Count > 0 && Starters.Contains(u))
                    {
                        string first = cur[0].Kind == K.Word ? cur[0].Text.ToUpperInvariant() : "";
                        var prev = cur[^1];
                        bool start = true;
                        if (u == "SELECT")
                            start = !(prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) &&
                                    !(first == "INSERT" && !hasValues) && !(first == "WITH" && !hasSelect);
                        else if (u == "SET") start = !(first == "UPDATE" && !hasSet);
                        else if (u == "WITH") start = i + 2 < t.Count && t[i + 1].IsName && (t[i + 2].Is("AS") || t[i + 2].IsOp("("));
                        else if (u == "UPDATE" || u == "DELETE" || u == "INSERT") start = !(prev.Is("FOR") || prev.Is("ON") || prev.Is("THEN"));
                        else if (u == "END" || u == "BEGIN" || u == "ELSE") start = true;
                        if (first == "BEGIN" && cur.Count == 1 && (u == "TRAN" || u == "TRANSACTION")) start = false;
                        if (start) Flush();
                    }
                    if (u == "SET" && cur.Count > 0 && cur[0].Is("UPDATE")) hasSet = true;
                    if (u == "VALUES") hasValues = true;
                    if (u == "SELECT") hasSelect = true;
                }
                cur.Add(x);
            }
            Flush();
            return res;
        }

        /// <summary>
        /// BEGIN TRY and BEGIN CATCH are not treated as blocks, and their BEGIN and END lines do
        /// nothing, so an error in the TRY part is not caught and ends the batch, and after an
        /// error-free TRY part the CATCH statements run as ordinary ones, which SQL Server would
        /// skip.
        /// </summary>
        static bool IsBlockBegin(List<Tok> s) =>
            s[0].Is("BEGIN") && !(s.Count > 1 && (s[1].Is("TRAN") || s[1].Is("TRANSACTION") || s[1].Is("TRY") || s[1].Is("CATCH")));

        void ExecOne(List<List<Tok>> st, ref int i, Vars v, bool skip)
        {
            var s = st[i++];
            if (IsBlockBegin(s))
            {
                if (s.Count > 1) st.Insert(i, s.GetRange(1, s.Count - 1));
                while (i < st.Count && !st[i][0].Is("END")) ExecOne(st, ref i, v, skip);
                if (i < st.Count && st[i].Count > 1) st[i] = st[i].GetRange(1, st[i].Count - 1); else i++;
                return;
            }
            if (s[0].Is("IF"))
            {
                bool cond = !skip && Conv.ToBool(Eval(new[] { Translator.W("CASE"), Translator.W("WHEN") }.Concat(s.Skip(1))
                    .Concat(new[] { Translator.W("THEN"), new Tok(K.Num, "1"), Translator.W("ELSE"), new Tok(K.Num, "0"), Translator.W("END") }).ToList(), v) ?? 0L);
                if (i < st.Count) ExecOne(st, ref i, v, skip || !cond);
                if (i < st.Count && st[i][0].Is("ELSE"))
                {
                    if (st[i].Count > 1) st[i] = st[i].GetRange(1, st[i].Count - 1); else i++;
                    if (i < st.Count) ExecOne(st, ref i, v, skip || cond);
                }
                return;
            }
            if (s[0].Is("WHILE"))
            {
                int bodyStart = i;
                for (int n = 0; ; n++)
                {
                    i = bodyStart;
                    // The loop ends silently after 100000 passes: the condition is then taken as
                    // false and execution goes on past the body, whereas SQL Server would keep
                    // looping.
                    bool cond = !skip && n < 100000 && Conv.ToBool(Eval(new[] { Translator.W("CASE"), Translator.W("WHEN") }.Concat(s.Skip(1))
                        .Concat(new[] { Translator.W("THEN"), new Tok(K.Num, "1"), Translator.W("ELSE"), new Tok(K.Num, "0"), Translator.W("END") }).ToList(), v) ?? 0L);
                    ExecOne(st, ref i, v, !cond);
                    if (!cond) break;
                }
                return;
            }
            if (!skip) ExecSimple(s, v);
        }

        void ExecSimple(List<Tok> s, Vars v)
        {
            string k = s[0].Kind == K.Word ? s[0].Text.ToUpperInvariant() : "";
            switch (k)
            {
                case "DECLARE": Declare(s, v); return;
                case "SET": Set(s, v); return;
                case "EXEC": case "EXECUTE": Exec(s, v); return;
                // No transaction is ever opened, so each statement's changes take effect at once
                // and ROLLBACK undoes nothing, unlike SQL Server; PRINT text is not sent to the
                // client either.
                case "PRINT": case "BEGIN": case "COMMIT": case "ROLLBACK": case "SAVE": case "GO": case "END": return;
                case "RETURN": throw new ReturnSignal();
                case "USE":
                    {
                        string name = s.Count > 1 ? s[1].Text : "";
                        if (!Program.Databases.TryGetValue(name, out var db)) throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
                        Db = db;
                        return;
                    }
                // RAISERROR always raises error 50000 with its first string literal unformatted
                // and its severity ignored, so even a low-severity RAISERROR that SQL Server only
                // sends as a message stops the batch here; THROW takes the first number in the
                // statement as its error number.
                case "RAISERROR": case "THROW":
                    {
                        var str = s.FirstOrDefault(t => t.Kind == K.Str);
                        var num = k == "THROW" ? s.FirstOrDefault(t => t.Kind == K.Num) : null;
                        throw new SqlError(num != null ? int.Parse(num.Text) : 50000, str?.Text ?? "");
                    }
                case "TRUNCATE":
                    // DELETE FROM keeps SQLite's AUTOINCREMENT counter, so after TRUNCATE TABLE
                    // the next identity value carries on from the deleted rows instead of
                    // restarting at the seed as in SQL Server.
                    RunSql(new[] { Translator.W("DELETE"), Translator.W("FROM") }.Concat(s.Skip(2)).ToList(), v);
                    return;
                case "CREATE":
                    if (s.Count > 1 && s[1].Is("TABLE")) { CreateTable(s); return; }
                    if (s.Count > 1 && (s[1].Is("PROC") || s[1].Is("PROCEDURE"))) { DefineProc(s, 2); return; }
                    RunSql(s.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList(), v);
                    return;
                case "DROP":
                    if (s.Count > 2 && (s[1].Is("PROC") || s[1].Is("PROCEDURE")))
                    {
                        // Dropping a procedure that does not exist succeeds silently here, where
                        // SQL Server raises error 3701.
                        Db.Procs.Remove(s[^1].Text);
                        return;
                    }
                    RunSql(s, v);
                    return;
                case "ALTER":
                    if (s.Count > 4 && s[1].Is("TABLE") && s[3].Is("ADD"))
                    {
                        var col = ColumnDef(Translator.Tree(s.Skip(4).ToList()), s[2].Text, out _, out _, out _);
                        Db.Query($"ALTER TABLE \"{s[2].Text}\" ADD COLUMN {col}", n => null);
                        output.Add(new DoneInfo());
                        return;
                    }
                    RunSql(s, v);
                    return;
                case "SELECT":
                    if (s.Count > 2 && s[1].Kind == K.Param && s[2].IsOp("=")) { SelectAssign(s, v); return; }
                    break;
                case "INSERT":
                    int values = s.FindIndex(t => t.Is("VALUES"));
                    if (values > 0 && Translator.SplitCommas(Translator.Tree(s.Skip(values + 1).ToList())).Count > 1000)
                        throw new SqlError(10738, "The number of row value expressions in the INSERT statement exceeds the maximum allowed number of 1000 row values.") { Class = 15 };
                    break;
            }
            RunSql(s, v);
        }

        void Declare(List<Tok> s, Vars v)
        {
            foreach (var part in Translator.SplitCommas(Translator.Tree(s.Skip(1).ToList())))
            {
                if (part.Count == 0 || part[0].T?.Kind != K.Param) throw new SqlError(102, "Incorrect syntax near 'DECLARE'.") { Class = 15 };
                string name = part[0].T.Text;
                int eq = part.FindIndex(n => n.IsOp("="));
                var typeNodes = part.Skip(1).Take((eq < 0 ? part.Count : eq) - 1).Where(n => !n.Is("AS")).ToList();
                string type = Translator.Render(typeNodes).ToLowerInvariant();
                if (type.StartsWith("table") || type.StartsWith("cursor")) throw new SqlError(50000, $"DECLARE {type} is not supported by the SQL Server stand-in.");
                if (v.ContainsKey(name))
                    throw new SqlError(134, $"The variable name '{name}' has already been declared. Variable names must be unique within a query batch or stored procedure.") { Class = 15 };
                object value = eq < 0 ? null : Coerce(type, Eval(Untree(part.Skip(eq + 1)), v));
                v[name] = new Var { Type = type, Value = value };
            }
        }

        static List<Tok> Untree(IEnumerable<Node> nodes)
        {
            var r = new List<Tok>();
            foreach (var n in nodes)
            {
                if (n.IsGroup) { r.Add(Translator.Op("(")); r.AddRange(Untree(n.G)); r.Add(Translator.Op(")")); }
                else r.Add(n.T);
            }
            return r;
        }

        void Set(List<Tok> s, Vars v)
        {
            if (s.Count < 2) return;
            if (s[1].Kind != K.Param)
            {
                if (s[1].Is("NOCOUNT") && s.Count > 2) NoCount = s[2].Is("ON");
                return;   // other SET options are accepted and ignored
            }
            string name = s[1].Text;
            if (!v.TryGetValue(name, out var var)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".") { Class = 15 };
            if (s.Count < 4) throw new SqlError(102, $"Incorrect syntax near '{name}'.") { Class = 15 };
            var expr = s.Skip(3).ToList();
            string op = s[2].Text;
            if (op.Length == 2 && op[1] == '=')   // SET @x += expr
                expr = new List<Tok> { s[1], Translator.Op(op.Substring(0, 1)), Translator.Op("(") }.Concat(expr).Concat(new[] { Translator.Op(")") }).ToList();
            var.Value = Coerce(var.Type, Eval(expr, v));
        }

        void SelectAssign(List<Tok> s, Vars v)
        {
            var names = new List<string>();
            var q = new List<Tok> { s[0] };
            int depth = 0;
            for (int i = 1; i < s.Count; i++)
            {
                var x = s[i];
                if (x.IsOp("(")) depth++;
                if (x.IsOp(")")) depth--;
                bool itemStart = s[i - 1].Is("SELECT") || (depth == 0 && s[i - 1].IsOp(","));
                if (itemStart && x.Kind == K.Param && i + 1 < s.Count && s[i + 1].IsOp("=")) { names.Add(x.Text); i++; continue; }
                q.Add(x);
            }
            var r = Query(q, v);
            if (r.Rows.Count == 0) return;
            var last = r.Rows[^1];
            for (int i = 0; i < names.Count && i < last.Length; i++)
            {
                if (!v.TryGetValue(names[i], out var var)) throw new SqlError(137, $"Must declare the scalar variable \"{names[i]}\".") { Class = 15 };
                var.Value = Coerce(var.Type, last[i]);
            }
        }

        void Exec(List<Tok> s, Vars v)
        {
            if (s.Count > 1 && s[1].IsOp("("))
            {
                var inner = s.Skip(2).Take(s.Count - 3).ToList();
                string sql = Conv.ToStr(Eval(inner, v)) ?? "";
                depth++;
                try { ExecText(sql, new Vars()); }
                finally { depth--; }
                return;
            }
            var args = Translator.SplitCommas(Translator.Tree(s.Skip(1).ToList()));
            var head = args[0];
            int p = 0;
            if (head.Count > 2 && head[0].T?.Kind == K.Param && head[1].IsOp("=")) p = 2;   // EXEC @ret = proc
            string name = "";
            while (p < head.Count && (head[p].IsName || head[p].IsOp("."))) name += head[p++].T.Text;
            name = Regex.Replace(name, @"^(\w+\.)*", "");
            var first = head.Skip(p).ToList();
            var rest = new List<List<Node>>();
            if (first.Count > 0) rest.Add(first);
            rest.AddRange(args.Skip(1));
            var ps = new List<RpcParam>();
            foreach (var a in rest)
            {
                var arg = a.Where(n => !n.Is("OUTPUT") && !n.Is("OUT")).ToList();
                var rp = new RpcParam { Name = "" };
                if (arg.Count > 2 && arg[0].T?.Kind == K.Param && arg[1].IsOp("=")) { rp.Name = arg[0].T.Text; arg = arg.Skip(2).ToList(); }
                if (arg.Count == 1 && arg[0].Is("DEFAULT")) rp.Status = 2;
                else rp.Value = Eval(Untree(arg), v);
                ps.Add(rp);
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string stmt = ps.Count > 0 ? Conv.ToStr(ps[0].Value) ?? "" : "", decl = ps.Count > 1 ? Conv.ToStr(ps[1].Value) ?? "" : "";
                var declared = Regex.Matches(decl, @"(@[\w@#$]+)\s+([\w]+(?:\s*\([^)]*\))?)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value, StringComparer.OrdinalIgnoreCase);
                var named = ps.Skip(2).ToList();
                for (int i = 0; i < named.Count; i++)
                {
                    if (named[i].Name == "" && i < declared.Count) named[i].Name = declared.Keys.ElementAt(i);
                    if (declared.TryGetValue(named[i].Name, out var type)) { named[i].Type = type; named[i].Value = Coerce(type, named[i].Value); }
                }
                depth++;
                try { ExecuteSql(stmt, decl, named); }
                finally { depth--; }
                return;
            }
            CallProc(name, ps);
        }

        // ---- running statements in SQLite ----

        Database.Result Query(List<Tok> toks, Vars v, Translation tr = null)
        {
            tr ??= Translator.Translate(toks);
            foreach (var p in tr.Params)
                if (!v.ContainsKey(p)) throw new SqlError(137, $"Must declare the scalar variable \"{p}\".") { Class = 15 };
            return Db.Query(tr.Sql, n => v.TryGetValue(n, out var x) ? x.Value : throw new SqlError(137, $"Must declare the scalar variable \"{n}\".") { Class = 15 });
        }

        object Eval(List<Tok> expr, Vars v)
        {
            var r = Query(new[] { Translator.W("SELECT") }.Concat(expr).ToList(), v);
            return r.Rows.Count > 0 && r.Rows[0].Length > 0 ? r.Rows[0][0] : null;
        }

        void RunSql(List<Tok> s, Vars v)
        {
            var tr = Translator.Translate(s);
            var r = Query(s, v, tr);
            string k = s[0].Kind == K.Word ? s[0].Text.ToUpperInvariant() : "";
            if (r.Names.Count > 0)
            {
                output.Add(Typing.Build(r, tr, Db, v));
                output.Add(new DoneInfo { Cmd = 0xC1, Count = r.Rows.Count, HasCount = !NoCount });
                return;
            }
            ushort cmd = k == "INSERT" ? (ushort)0xC3 : k == "DELETE" || k == "TRUNCATE" ? (ushort)0xC4 : k == "UPDATE" ? (ushort)0xC5 : (ushort)0;
            output.Add(new DoneInfo { Cmd = cmd, Count = cmd != 0 ? r.Changes : 0, HasCount = cmd != 0 && !NoCount });
        }

        // ---- DDL ----

        void DefineProc(List<Tok> toks, int p)
        {
            var proc = new Proc();
            while (p + 1 < toks.Count && toks[p + 1].IsOp(".")) p += 2;   // dbo.
            proc.Name = toks[p++].Text;
            int asAt = -1, depth = 0;
            for (int i = p; i < toks.Count; i++)
            {
                if (toks[i].IsOp("(")) depth++;
                if (toks[i].IsOp(")")) depth--;
                if (depth == 0 && toks[i].Is("AS")) { asAt = i; break; }
            }
            if (asAt < 0) throw new SqlError(156, "Incorrect syntax near the keyword 'PROCEDURE'.") { Class = 15 };
            var head = toks.Skip(p).Take(asAt - p).ToList();
            if (head.Count > 0 && head[0].IsOp("(") && head[^1].IsOp(")")) head = head.Skip(1).Take(head.Count - 2).ToList();
            int w = head.FindIndex(t => t.Is("WITH"));
            if (w >= 0) head = head.Take(w).ToList();
            foreach (var part in Translator.SplitCommas(Translator.Tree(head)))
            {
                if (part.Count == 0 || part[0].T?.Kind != K.Param) continue;
                int eq = part.FindIndex(n => n.IsOp("="));
                var pp = new ProcParam { Name = part[0].T.Text };
                var typeNodes = part.Skip(1).Take((eq < 0 ? part.Count : eq) - 1).Where(n => !n.Is("AS") && !n.Is("OUTPUT") && !n.Is("OUT") && !n.Is("READONLY"));
                pp.Type = Translator.Render(typeNodes).ToLowerInvariant();
                if (eq >= 0) pp.Default = Untree(part.Skip(eq + 1).Where(n => !n.Is("OUTPUT") && !n.Is("OUT")));
                proc.Params.Add(pp);
            }
            proc.Body = toks.Skip(asAt + 1).ToList();
            Db.Procs[proc.Name] = proc;
        }

        void CreateTable(List<Tok> s)
        {
            int p = 2;
            while (p + 1 < s.Count && s[p + 1].IsOp(".")) p += 2;
            string table = s[p].Text;
            var nodes = Translator.Tree(s.Skip(p + 1).ToList());
            var group = nodes.FirstOrDefault(n => n.IsGroup);
            if (group == null) throw new SqlError(102, $"Incorrect syntax near '{table}'.") { Class = 15 };
            var cols = new List<string>();
            var names = new List<string>();
            List<string> pk = null;
            var uniques = new List<List<string>>();
            string identity = null;
            foreach (var raw in Translator.SplitCommas(group.G))
            {
                var item = raw;
                if (item.Count == 0) continue;
                if (item[0].Is("CONSTRAINT")) item = item.Skip(2).ToList();
                if (item.Count == 0) continue;
                List<string> Names() => item.FirstOrDefault(n => n.IsGroup)?.G.Where(n => n.IsName && !n.Is("ASC") && !n.Is("DESC")).Select(n => n.T.Text).ToList() ?? new List<string>();
                if (item[0].Is("PRIMARY")) { pk = Names(); continue; }
                if (item[0].Is("UNIQUE")) { uniques.Add(Names()); continue; }
                // FOREIGN KEY, CHECK, table-level DEFAULT and INDEX items are dropped, as
                // ColumnDef drops column-level CHECK, REFERENCES and COLLATE, so none of these
                // takes effect; only primary keys, UNIQUE, NOT NULL and column defaults reach
                // SQLite.
                if (item[0].Is("FOREIGN") || item[0].Is("CHECK") || item[0].Is("INDEX") || item[0].Is("DEFAULT")) continue;
                cols.Add(ColumnDef(item, table, out bool isIdentity, out bool isPk, out bool isUnique));
                string name = item[0].T.Text;
                names.Add(name);
                if (isIdentity) identity = name;
                if (isPk) pk = new List<string> { name };
                if (isUnique) uniques.Add(new List<string> { name });
            }
            string Q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
            if (identity != null)
            {
                int ix = names.IndexOf(identity);
                // The identity column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT, so a
                // different primary key survives only as a UNIQUE constraint; with SET
                // IDENTITY_INSERT ignored, explicit values can always be inserted here, which SQL
                // Server refuses with error 544 while that option is OFF.
                cols[ix] = Regex.Replace(cols[ix], @"^(""(?:[^""]|"""")*"") \S+", "$1 INTEGER PRIMARY KEY AUTOINCREMENT");
                if (pk != null && !(pk.Count == 1 && pk[0].Equals(identity, StringComparison.OrdinalIgnoreCase))) uniques.Add(pk);
                pk = null;
            }
            if (pk != null && pk.Count > 0) cols.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(Q)) + ")");
            foreach (var u in uniques.Where(u => u.Count > 0)) cols.Add("UNIQUE (" + string.Join(", ", u.Select(Q)) + ")");
            Db.Query($"CREATE TABLE {Q(table)} (\n  {string.Join(",\n  ", cols)}\n)", n => null);
            output.Add(new DoneInfo());
        }

        // One column definition in SQLite syntax, with the declared type kept in a form that
        // gives SQLite the right affinity and tells Typing the SQL Server type.
        string ColumnDef(List<Node> item, string table, out bool identity, out bool pk, out bool unique)
        {
            identity = pk = unique = false;
            string name = item[0].T.Text;
            string type = item.Count > 1 ? item[1].T?.Text.ToLowerInvariant() ?? "" : "";
            int k = 2;
            List<Node> args = null;
            if (k < item.Count && item[k].IsGroup) args = item[k++].G;
            var col = Typing.FromTypeName(type + (args != null ? "(" + Translator.Render(args) + ")" : ""));
            Db.ColTypes[name] = col;
            string decl = Typing.Decl(col, type);
            var sb = new System.Text.StringBuilder();
            sb.Append('"').Append(name.Replace("\"", "\"\"")).Append("\" ").Append(decl);
            for (; k < item.Count; k++)
            {
                var n = item[k];
                // The (seed, increment) group after IDENTITY is skipped, so on an empty table
                // numbering starts at 1 in steps of 1, whatever is declared.
                if (n.Is("IDENTITY")) { identity = true; if (k + 1 < item.Count && item[k + 1].IsGroup) k++; }
                else if (n.Is("NOT") && k + 1 < item.Count && item[k + 1].Is("NULL")) { sb.Append(" NOT NULL"); k++; }
                else if (n.Is("PRIMARY")) { pk = true; k++; while (k + 1 < item.Count && (item[k + 1].Is("CLUSTERED") || item[k + 1].Is("NONCLUSTERED"))) k++; }
                else if (n.Is("UNIQUE")) unique = true;
                else if (n.Is("CONSTRAINT") || n.Is("COLLATE")) k++;
                else if (n.Is("CHECK") && k + 1 < item.Count) k++;
                else if (n.Is("REFERENCES")) { k++; if (k + 1 < item.Count && item[k + 1].IsGroup) k++; }
                else if (n.Is("DEFAULT") && k + 1 < item.Count)
                {
                    var expr = new List<Node> { item[++k] };
                    if (item[k].IsOp("-") && k + 1 < item.Count) expr.Add(item[++k]);
                    else if (item[k].T?.Kind == K.Word && k + 1 < item.Count && item[k + 1].IsGroup) expr.Add(item[++k]);
                    var tr = Translator.Translate(Untree(new[] { Translator.W("SELECT") }.Select(t => new Node(t)).Concat(expr)));
                    sb.Append(" DEFAULT (").Append(tr.Sql.Substring("SELECT".Length).Trim()).Append(')');
                }
            }
            if (col.Type == "nvarchar" && !type.Contains("time")) sb.Append(" COLLATE TSQL");
            if (col.Type == "datetime") sb.Append(" COLLATE TSQLDATE");
            return sb.ToString();
        }

        static object Coerce(string type, object v) => Typing.Coerce(type, v);
    }

    // SQL Server types of result columns and variables.
    static class Typing
    {
        public static Col FromTypeName(string t)
        {
            t = (t ?? "").Trim().ToLowerInvariant();
            var m = Regex.Match(t, @"^(\w+)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?");
            string b = m.Groups[1].Value;
            int.TryParse(m.Groups[2].Value, out int p);
            int.TryParse(m.Groups[3].Value, out int s);
            switch (b)
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": case "float": case "real":
                    return new Col("", b);
                case "decimal": case "numeric":
                    return new Col("", "decimal") { Prec = (byte)(p > 0 ? p : 18), Scale = (byte)s };
                // money and smallmoney reach clients as decimal(19,4) and decimal(10,4), not as
                // the money types SQL Server reports.
                case "money": return new Col("", "decimal") { Prec = 19, Scale = 4 };
                case "smallmoney": return new Col("", "decimal") { Prec = 10, Scale = 4 };
                case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
                    return new Col("", "datetime");
                case "varbinary": case "binary": case "image": case "timestamp": case "rowversion":
                    return new Col("", "varbinary");
                // Any type not listed, such as varchar, char, text, uniqueidentifier or xml, is
                // treated as nvarchar, so such columns reach clients as nvarchar without their
                // declared lengths.
                default: return new Col("", "nvarchar");
            }
        }

        // The SQLite declared type: SQLite's affinity rules pick the storage class from it,
        // and FromDecl gets the SQL Server type back from it.
        public static string Decl(Col c, string tsqlType)
        {
            switch (c.Type)
            {
                case "decimal": return $"DECIMAL_{c.Prec}_{c.Scale}";
                case "datetime": return "DATETIME_TEXT";
                case "varbinary": return "BLOB";
                case "nvarchar": return tsqlType.Contains("time") ? "TIME_TEXT" : tsqlType.Contains("text") ? tsqlType.ToUpperInvariant() : "NVARCHAR";
                default: return c.Type.ToUpperInvariant();
            }
        }

        static Col FromDecl(string d)
        {
            if (d == null) return null;
            d = d.ToUpperInvariant();
            var m = Regex.Match(d, @"^DECIMAL_(\d+)_(\d+)$");
            if (m.Success) return new Col("", "decimal") { Prec = byte.Parse(m.Groups[1].Value), Scale = byte.Parse(m.Groups[2].Value) };
            switch (d)
            {
                case "INT": case "INTEGER": return new Col("", "int");
                case "BIGINT": case "SMALLINT": case "TINYINT": case "BIT": case "FLOAT": case "REAL": return new Col("", d.ToLowerInvariant());
                case "DATETIME_TEXT": return new Col("", "datetime");
                case "BLOB": return new Col("", "varbinary");
            }
            if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("CLOB")) return new Col("", "nvarchar");
            return null;
        }

        static Col Copy(Col c) => c == null ? null : new Col("", c.Type) { Prec = c.Prec, Scale = c.Scale };

        // The type of a select-list expression, as far as it can be told from its text.
        static Col Infer(List<Node> e, Vars vars, Database db, int depth = 0)
        {
            if (e == null || e.Count == 0 || depth > 20) return null;
            if (e[0].IsOp("-") || e[0].IsOp("+")) e = e.Skip(1).ToList();
            if (e.Count == 0) return null;
            if (e.Count == 1)
            {
                var n = e[0];
                if (n.IsGroup) return Infer(n.G, vars, db, depth + 1);
                switch (n.T.Kind)
                {
                    case K.Str: return new Col("", "nvarchar");
                    case K.Param: return vars.TryGetValue(n.T.Text, out var pv) && !string.IsNullOrEmpty(pv.Type) ? FromTypeName(pv.Type) : null;
                    case K.Num:
                        int dot = n.T.Text.IndexOf('.');
                        return dot < 0 ? new Col("", "int") : new Col("", "decimal") { Prec = 38, Scale = (byte)(n.T.Text.Length - dot - 1) };
                    case K.Word: case K.Quoted:
                        return n.Is("NULL") ? null : db.ColTypes.TryGetValue(n.T.Text, out var c) ? Copy(c) : null;
                }
                return null;
            }
            if (e.Count == 3 && e[1].IsOp(".") && e[2].IsName) return db.ColTypes.TryGetValue(e[2].T.Text, out var c2) ? Copy(c2) : null;
            if (e[0].T?.Kind == K.Word && e[1].IsGroup)
            {
                var args = Translator.SplitCommas(e[1].G);
                Col A(int i) => i < args.Count ? Infer(args[i], vars, db, depth + 1) : null;
                switch (e[0].T.Text.ToLowerInvariant())
                {
                    case "count": return new Col("", "int");
                    case "count_big": case "row_number": case "rank": case "dense_rank": case "ntile": return new Col("", "bigint");
                    case "getdate": case "getutcdate": case "tsql_dateadd": return new Col("", "datetime");
                    case "len": case "length": case "charindex": case "tsql_datediff": case "tsql_datepart": case "year": case "month": case "day": case "tsql_isnumeric":
                        return new Col("", "int");
                    case "tsql_convert":
                        return args.Count > 0 && args[0].Count == 1 && args[0][0].T?.Kind == K.Str ? FromTypeName(args[0][0].T.Text) : null;
                    case "substr": case "tsql_left": case "tsql_right": case "upper": case "lower": case "ltrim": case "rtrim": case "trim":
                    case "replace": case "newid": case "tsql_datename": case "xml_exist":
                        return new Col("", "nvarchar");
                    case "last_insert_rowid": return new Col("", "decimal") { Prec = 38, Scale = 0 };
                    case "sum": case "avg":
                        {
                            var t = A(0);
                            if (t == null) return null;
                            if (t.Type == "decimal") return new Col("", "decimal") { Prec = 38, Scale = t.Scale };
                            if (t.Type == "smallint" || t.Type == "tinyint" || t.Type == "bit") return new Col("", "int");
                            return t;
                        }
                    case "max": case "min": case "abs": case "round": case "tsql_ceiling": case "tsql_floor": return A(0);
                    case "ifnull": case "coalesce": return A(0) ?? A(1);
                    case "tsql_add":
                        {
                            var a = A(0); var b = A(1);
                            if (a == null || b == null) return a ?? b;
                            if (a.Type == "nvarchar" && b.Type == "nvarchar") return a;
                            if (a.Type == "nvarchar") return b;
                            if (b.Type == "nvarchar") return a;
                            if (a.Type == "decimal" || a.Type == "float") return a;
                            return b.Type == "decimal" || b.Type == "float" ? b : a;
                        }
                }
            }
            return null;
        }

        static Col FromValues(List<object[]> rows, int i)
        {
            bool any = false, ints = true, nums = true, big = false, blob = false;
            foreach (var r in rows)
            {
                var v = r[i];
                if (v == null) continue;
                any = true;
                if (v is long l) { if (l < int.MinValue || l > int.MaxValue) big = true; }
                else ints = false;
                if (!(v is long) && !(v is double)) nums = false;
                if (v is byte[]) blob = true;
            }
            // A column typed only from its values, with only NULLs or no rows, is reported as int,
            // where SQL Server reports the expression's own type.
            if (!any) return new Col("", "int");
            if (ints) return new Col("", big ? "bigint" : "int");
            if (nums) return new Col("", "float");
            return new Col("", blob ? "varbinary" : "nvarchar");
        }

        public static ResultSet Build(Database.Result r, Translation tr, Database db, Vars vars)
        {
            var rs = new ResultSet { Rows = r.Rows };
            var top = tr.TopItems;
            bool mapItems = top != null && top.Count == r.Names.Count && !top.Any(t => t.IsStar);
            for (int i = 0; i < r.Names.Count; i++)
            {
                string name = r.Names[i];
                Col c = FromDecl(r.Decls[i]);
                if (c == null && mapItems) c = Infer(top[i].Expr, vars, db);
                if (c == null && tr.Aliases.TryGetValue(name, out var expr)) c = Infer(expr, vars, db);
                c ??= FromValues(r.Rows, i);
                if (c.Type == "int" && r.Rows.Any(row => row[i] is long l && (l < int.MinValue || l > int.MaxValue))) c = new Col("", "bigint");
                if (c.Type == "int" && r.Decls[i] == null && r.Rows.Any(row => row[i] is double)) c = new Col("", "float");
                if (c.Type == "nvarchar") c.Long = r.Rows.Any(row => row[i] is string s && s.Length > 4000);
                if (c.Type == "varbinary") c.Long = r.Rows.Any(row => row[i] is byte[] b && b.Length > 8000);
                if (mapItems && top[i].Alias == null && !top[i].IsColumn) name = "";
                c.Name = name;
                rs.Cols.Add(c);
            }
            return rs;
        }

        // Converts a value assigned to a variable of the given SQL Server type.
        public static object Coerce(string type, object v)
        {
            if (v == null || string.IsNullOrEmpty(type)) return v;
            var c = FromTypeName(type);
            try
            {
                switch (c.Type)
                {
                    case "int": case "bigint": case "smallint": case "tinyint": return Conv.ToLong(v);
                    case "bit": return Conv.ToBool(v) ? 1L : 0L;
                    // The result is held as a double, so digits beyond about 15 significant ones
                    // are lost, and a value too wide for the declared precision is kept rather
                    // than raising SQL Server's overflow error; rounding goes half away from zero,
                    // e.g. 2.345 into decimal(5,2) gives 2.35.
                    case "decimal": return (double)Math.Round(Conv.ToDecimal(v), c.Scale, MidpointRounding.AwayFromZero);
                    case "float": case "real": return Conv.ToDouble(v);
                    // A value Conv.ToDate cannot read is kept unchanged, where SQL Server fails
                    // with conversion error 241.
                    case "datetime": { var d = Conv.ToDate(v); return d == null ? v : Wire.FormatDate(d.Value); }
                    case "varbinary": return v;
                    // Declared lengths are not applied: 20 characters assigned to an nvarchar(10)
                    // variable stay 20 long, where SQL Server cuts the value to 10.
                    default: return Conv.ToStr(v);
                }
            }
            catch (FormatException)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{Conv.ToStr(v)}' to data type {type}.");
            }
        }
    }
}

// T-SQL to SQLite translation: a tokenizer, a parenthesis tree, and a few rewrites on it
// (TOP -> LIMIT, + -> tsql_add, CAST/CONVERT -> tsql_convert, [names], N'' literals, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    enum K { Word, Quoted, Str, Num, Param, Op }

    class Tok
    {
        public K Kind;
        public string Text;
        public Tok(K kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == K.Op && Text == op;
        public bool IsName => Kind == K.Word || Kind == K.Quoted;
        public override string ToString() => Kind == K.Str ? "'" + Text + "'" : Text;
    }

    // A token, or a parenthesized group of nodes.
    class Node
    {
        public Tok T;
        public List<Node> G;
        public Node(Tok t) { T = t; }
        public Node(List<Node> g) { G = g; }
        public bool IsGroup => G != null;
        public bool Is(string word) => T != null && T.Is(word);
        public bool IsOp(string op) => T != null && T.IsOp(op);
        public bool IsName => T != null && T.IsName;
    }

    // A SELECT list item: the expression, its alias, and whether it is a plain column reference.
    class SelItem
    {
        public string Alias;
        public List<Node> Expr;
        public bool IsColumn, IsStar;
    }

    class Translation
    {
        public string Sql;
        public List<string> Params = new List<string>();                 // names as written, e.g. @User_Id
        public Dictionary<string, List<Node>> Aliases = new Dictionary<string, List<Node>>(StringComparer.OrdinalIgnoreCase);
        public List<SelItem> TopItems;                                    // items of the outermost SELECT
    }

    static class Translator
    {
        public static Tok W(string s) => new Tok(K.Word, s);
        public static Tok Op(string s) => new Tok(K.Op, s);

        static bool IdentStart(char c) => char.IsLetter(c) || c == '_' || c == '#';
        static bool IdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    int start = i++;
                    while (true)
                    {
                        if (i >= n)
                        {
                            if (c == '\'') throw new SqlError(105, $"Unclosed quotation mark after the character string '{s.Substring(start + 1)}'.");
                            throw new SqlError(105, $"Unclosed quotation mark before the character string '{s.Substring(start)}'.");
                        }
                        if (s[i] == close)
                        {
                            if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(c == '\'' ? K.Str : K.Quoted, sb.ToString()));
                    continue;
                }
                if (c == '@')
                {
                    int j = i + 1;
                    while (j < n && (IdentChar(s[j]) || s[j] == '@')) j++;
                    r.Add(new Tok(K.Param, s.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1]) && !(r.Count > 0 && (r[^1].IsName || r[^1].IsOp(")")))))
                {
                    int j = i;
                    if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { j += 2; while (j < n && Uri.IsHexDigit(s[j])) j++; }
                    else
                    {
                        while (j < n && char.IsDigit(s[j])) j++;
                        if (j < n && s[j] == '.') { j++; while (j < n && char.IsDigit(s[j])) j++; }
                        if (j + 1 < n && (s[j] == 'e' || s[j] == 'E') && (char.IsDigit(s[j + 1]) || ((s[j + 1] == '+' || s[j + 1] == '-') && j + 2 < n && char.IsDigit(s[j + 2]))))
                        {
                            j += 2;
                            while (j < n && char.IsDigit(s[j])) j++;
                        }
                    }
                    r.Add(new Tok(K.Num, s.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (IdentStart(c))
                {
                    int j = i + 1;
                    while (j < n && IdentChar(s[j])) j++;
                    r.Add(new Tok(K.Word, s.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "+=" || two == "-=" || two == "*=" || two == "/=" || two == "||")
                    {
                        r.Add(Op(two));
                        i += 2;
                        continue;
                    }
                }
                r.Add(Op(c.ToString()));
                i++;
            }
            return r;
        }

        // ---- parenthesis tree ----

        public static List<Node> Tree(List<Tok> t)
        {
            int i = 0;
            var top = new List<Node>();
            while (i < t.Count)
            {
                top.AddRange(Tree(t, ref i));
                if (i < t.Count) i++;   // stray ')'
            }
            return top;
        }

        static List<Node> Tree(List<Tok> t, ref int i)
        {
            var l = new List<Node>();
            while (i < t.Count)
            {
                var x = t[i];
                if (x.IsOp("(")) { i++; l.Add(new Node(Tree(t, ref i))); if (i < t.Count) i++; }
                else if (x.IsOp(")")) return l;
                else { l.Add(new Node(x)); i++; }
            }
            return l;
        }

        public static List<List<Node>> SplitCommas(List<Node> s)
        {
            var r = new List<List<Node>> { new List<Node>() };
            foreach (var n in s)
            {
                if (n.IsOp(",")) r.Add(new List<Node>());
                else r[^1].Add(n);
            }
            return r;
        }

        public static string Render(IEnumerable<Node> nodes)
        {
            var sb = new StringBuilder();
            Node prev = null;
            foreach (var n in nodes)
            {
                bool space = prev != null && !prev.IsOp(".") && !n.IsOp(",") && !n.IsOp(".") && !(n.IsGroup && prev.T != null && prev.T.Kind == K.Word);
                if (space) sb.Append(' ');
                if (n.IsGroup) sb.Append('(').Append(Render(n.G)).Append(')');
                else sb.Append(RenderTok(n.T));
                prev = n;
            }
            return sb.ToString();
        }

        static string RenderTok(Tok t)
        {
            switch (t.Kind)
            {
                case K.Quoted: return "\"" + t.Text.Replace("\"", "\"\"") + "\"";
                case K.Str: return "'" + t.Text.Replace("'", "''") + "'";
                default: return t.Text;
            }
        }

        public static string Name(Node n) => n?.T == null ? null : n.T.Kind == K.Word || n.T.Kind == K.Quoted || n.T.Kind == K.Str ? n.T.Text : null;

        // ---- translation ----

        static readonly HashSet<string> SqliteOnlyKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "LIMIT", "GLOB", "REGEXP", "NOTNULL", "AUTOINCREMENT", "INDEXED", "VACUUM", "PRAGMA", "ABORT" };

        /// <summary>
        /// DATALENGTH maps to SQLite length, which counts characters for text. SQL Server's
        /// DATALENGTH counts bytes, which is two per character for nvarchar.
        /// </summary>
        static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["ISNULL"] = "ifnull", ["SUBSTRING"] = "substr", ["GETDATE"] = "getdate", ["SYSDATETIME"] = "getdate",
            ["GETUTCDATE"] = "getutcdate", ["NEWID"] = "newid", ["LEFT"] = "tsql_left", ["RIGHT"] = "tsql_right",
            ["SCOPE_IDENTITY"] = "last_insert_rowid", ["CEILING"] = "tsql_ceiling", ["FLOOR"] = "tsql_floor",
            ["POWER"] = "tsql_power", ["DATALENGTH"] = "length", ["ISNUMERIC"] = "tsql_isnumeric",
        };

        public static Translation Translate(List<Tok> t)
        {
            var tr = new Translation();
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                Tok At(int k) => i + k < t.Count ? t[i + k] : null;
                bool call = At(1) != null && At(1).IsOp("(");
                if (x.Kind == K.Param)
                {
                    string u = x.Text.ToUpperInvariant();
                    if (u == "@@IDENTITY") { o.Add(W("last_insert_rowid")); o.Add(Op("(")); o.Add(Op(")")); continue; }
                    // @@ROWCOUNT becomes SQLite changes(), which counts only the rows changed by
                    // the last INSERT, UPDATE or DELETE. SQL Server's @@ROWCOUNT also reports the
                    // rows a SELECT returned.
                    if (u == "@@ROWCOUNT") { o.Add(W("changes")); o.Add(Op("(")); o.Add(Op(")")); continue; }
                    // Both always read as 0 in this stub. SQL Server gives the number of open
                    // transactions for @@TRANCOUNT and the error number of the last statement for
                    // @@ERROR.
                    if (u == "@@TRANCOUNT" || u == "@@ERROR") { o.Add(new Tok(K.Num, "0")); continue; }
                    // @@SPID is always 51 here, not the session id SQL Server reports.
                    if (u == "@@SPID") { o.Add(new Tok(K.Num, "51")); continue; }
                    // @@VERSION yields a fixed text, not the running server's version string.
                    if (u == "@@VERSION") { o.Add(new Tok(K.Str, "Microsoft SQL Server (SQLite stand-in)")); continue; }
                    if (At(5) != null && At(1).IsOp(".") && At(2).Is("exist") && At(3).IsOp("(") && At(4).Kind == K.Str && At(5).IsOp(")"))
                    {
                        var m = Regex.Match(At(4).Text, @"sql:column\(""([^""]+)""\)");
                        o.Add(W("xml_exist")); o.Add(Op("("));
                        o.Add(ParamTok(tr, x)); o.Add(Op(",")); o.Add(At(4)); o.Add(Op(","));
                        o.Add(m.Success ? new Tok(K.Quoted, m.Groups[1].Value) : W("NULL"));
                        o.Add(Op(")"));
                        i += 5;
                        continue;
                    }
                    o.Add(ParamTok(tr, x));
                    continue;
                }
                if (x.IsName && (o.Count == 0 || !o[^1].IsOp(".")))
                {
                    // [db].[dbo].[t], db..t and dbo.t: drop the database and schema parts.
                    if (At(3) != null && At(1).IsOp(".") && At(2).IsName && At(2).Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && At(3).IsOp(".")) { i += 3; continue; }
                    if (At(2) != null && At(1).IsOp(".") && At(2).IsOp(".")) { i += 2; continue; }
                    if (x.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && At(1) != null && At(1).IsOp(".") && At(2) != null && At(2).IsName) { i += 1; continue; }
                }
                if (x.Kind == K.Word)
                {
                    string u = x.Text.ToUpperInvariant();
                    if (call && Functions.TryGetValue(u, out var fn)) { o.Add(W(fn)); continue; }
                    if (call && (u == "DATEDIFF" || u == "DATEADD" || u == "DATEPART" || u == "DATENAME") && At(2) != null && (At(2).IsName || At(2).Kind == K.Str))
                    {
                        o.Add(W("tsql_" + u.ToLowerInvariant())); o.Add(Op("(")); o.Add(new Tok(K.Str, At(2).Text.ToLowerInvariant()));
                        i += 2;
                        continue;
                    }
                    if (!call && u == "CURRENT_TIMESTAMP") { o.Add(W("getdate")); o.Add(Op("(")); o.Add(Op(")")); continue; }
                    if (!call && SqliteOnlyKeywords.Contains(u)) { o.Add(new Tok(K.Quoted, x.Text)); continue; }
                    // COLLATE and the token after it are both skipped, so the named collation that
                    // SQL Server would apply to the comparison is ignored.
                    if (u == "COLLATE" && At(1) != null) { i++; continue; }
                    if (u == "WITH" && o.Count == 0 && !(At(1)?.Is("RECURSIVE") ?? false)) { o.Add(x); o.Add(W("RECURSIVE")); continue; }
                    if (u == "INSERT" && At(1) != null && !At(1).Is("INTO")) { o.Add(x); o.Add(W("INTO")); continue; }
                    if (u == "DELETE" && o.Count == 0 && At(1) != null && !At(1).Is("FROM")) { o.Add(x); o.Add(W("FROM")); continue; }
                }
                o.Add(x);
            }
            var tree = Process(Tree(o));
            tr.Sql = Render(tree);
            Collect(tree, tr, true);
            return tr;
        }

        static Tok ParamTok(Translation tr, Tok x)
        {
            if (!tr.Params.Any(p => p.Equals(x.Text, StringComparison.OrdinalIgnoreCase))) tr.Params.Add(x.Text);
            return new Tok(K.Param, x.Text.ToLowerInvariant());
        }

        static List<Node> Process(List<Node> s)
        {
            foreach (var n in s) if (n.IsGroup) n.G = Process(n.G);
            s = CastConvert(s);
            s = DropHints(s);
            s = Top(s);
            s = Plus(s);
            return s;
        }

        static Node Str(string s) => new Node(new Tok(K.Str, s));

        static List<Node> CastConvert(List<Node> s)
        {
            var o = new List<Node>();
            for (int i = 0; i < s.Count; i++)
            {
                if (i + 1 < s.Count && s[i + 1].IsGroup && (s[i].Is("CAST") || s[i].Is("TRY_CAST")))
                {
                    var g = s[i + 1].G;
                    int k = g.FindLastIndex(n => n.Is("AS"));
                    if (k > 0)
                    {
                        var args = new List<Node> { Str(Render(g.Skip(k + 1)).ToLowerInvariant()), new Node(Op(",")) };
                        args.AddRange(g.Take(k));
                        o.Add(new Node(W("tsql_convert"))); o.Add(new Node(args));
                        i++;
                        continue;
                    }
                }
                if (i + 1 < s.Count && s[i + 1].IsGroup && (s[i].Is("CONVERT") || s[i].Is("TRY_CONVERT")))
                {
                    var parts = SplitCommas(s[i + 1].G);
                    if (parts.Count >= 2)
                    {
                        var args = new List<Node> { Str(Render(parts[0]).ToLowerInvariant()) };
                        foreach (var p in parts.Skip(1)) { args.Add(new Node(Op(","))); args.AddRange(p); }
                        o.Add(new Node(W("tsql_convert"))); o.Add(new Node(args));
                        i++;
                        continue;
                    }
                }
                o.Add(s[i]);
            }
            return o;
        }

        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "INDEX", "NOWAIT", "XLOCK", "SERIALIZABLE", "READCOMMITTED" };

        static List<Node> DropHints(List<Node> s)
        {
            // Table hints inside WITH (...) are removed entirely, so the locking or index choices
            // SQL Server would apply for them have no effect here.
            for (int i = s.Count - 2; i >= 0; i--)
                if (s[i].Is("WITH") && s[i + 1].IsGroup && s[i + 1].G.Count > 0 && s[i + 1].G[0].T != null && Hints.Contains(s[i + 1].G[0].T.Text))
                    s.RemoveRange(i, 2);
            return s;
        }

        // SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n, at the end of the select's level.
        static List<Node> Top(List<Node> s)
        {
            for (int i = 0; i < s.Count; i++)
            {
                if (!s[i].Is("SELECT")) continue;
                int j = i + 1;
                if (j < s.Count && (s[j].Is("DISTINCT") || s[j].Is("ALL"))) j++;
                if (j + 1 >= s.Count || !s[j].Is("TOP")) continue;
                var lim = s[j + 1];
                int k = j + 2;
                bool percent = k < s.Count && s[k].Is("PERCENT");
                if (percent) k++;
                // WITH TIES is consumed and discarded, so rows tied with the last one are cut off
                // by the plain LIMIT. SQL Server returns them too.
                if (k + 1 < s.Count && s[k].Is("WITH") && s[k + 1].Is("TIES")) k += 2;
                s.RemoveRange(j, k - j);
                int e = i + 1;
                while (e < s.Count && !(s[e].Is("UNION") || s[e].Is("EXCEPT") || s[e].Is("INTERSECT") || s[e].IsOp(";"))) e++;
                // TOP n PERCENT is removed and no LIMIT is added, so every row comes back instead
                // of the n percent that SQL Server returns.
                if (!percent) s.InsertRange(e, new[] { new Node(W("LIMIT")), lim });
            }
            return s;
        }

        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "LIKE", "BETWEEN", "IN", "IS", "THEN", "ELSE", "WHEN", "CASE", "END",
            "AS", "ON", "ORDER", "BY", "GROUP", "HAVING", "SET", "VALUES", "INTO", "LIMIT", "UNION", "ALL", "DISTINCT", "JOIN",
            "INNER", "OUTER", "CROSS", "LEFT", "RIGHT", "FULL", "DESC", "ASC", "EXISTS", "ESCAPE", "OVER", "PARTITION", "UPDATE",
            "INSERT", "DELETE", "TOP", "WITH", "RECURSIVE", "EXCEPT", "INTERSECT", "COLLATE", "OFFSET", "RETURN", "PRINT", "EXEC",
        };

        static bool PrimaryStart(Node n) =>
            n.IsGroup || n.T.Kind == K.Str || n.T.Kind == K.Num || n.T.Kind == K.Param || n.T.Kind == K.Quoted ||
            (n.T.Kind == K.Word && !Keywords.Contains(n.T.Text));

        // End (exclusive) of the operand starting at i, or -1: a literal, a name (possibly qualified),
        // a function call (possibly with OVER (...)) or a parenthesized group.
        static int Primary(List<Node> s, int i)
        {
            if (i >= s.Count || !PrimaryStart(s[i])) return -1;
            int j = i + 1;
            if (s[i].T?.Kind == K.Word && j < s.Count && s[j].IsGroup)
            {
                j++;
                if (j + 1 < s.Count && s[j].Is("OVER") && s[j + 1].IsGroup) j += 2;
            }
            while (j + 1 < s.Count && s[j].IsOp(".") && (s[j + 1].IsName || s[j + 1].IsOp("*"))) j += 2;
            return j;
        }

        static bool Arith(Node n) => n.T != null && n.T.Kind == K.Op && (n.T.Text == "+" || n.T.Text == "-" || n.T.Text == "*" || n.T.Text == "/" || n.T.Text == "%");
        static bool Sign(Node n) => n.IsOp("+") || n.IsOp("-");

        // a + b -> tsql_add(a, b), which adds numbers and concatenates strings, like T-SQL's +.
        static List<Node> Plus(List<Node> s)
        {
            var o = new List<Node>();
            int i = 0;
            while (i < s.Count)
            {
                int p = i < s.Count && Sign(s[i]) ? i + 1 : i;
                int e = Primary(s, p);
                if (e < 0) { o.Add(s[i++]); continue; }
                var operands = new List<List<Node>> { s.GetRange(i, e - i) };
                var ops = new List<string>();
                int j = e;
                while (j < s.Count && Arith(s[j]))
                {
                    int q = j + 1 < s.Count && Sign(s[j + 1]) ? j + 2 : j + 1;
                    int e2 = Primary(s, q);
                    if (e2 < 0) break;
                    ops.Add(s[j].T.Text);
                    operands.Add(s.GetRange(j + 1, e2 - j - 1));
                    j = e2;
                }
                if (!ops.Contains("+")) { o.AddRange(s.GetRange(i, j - i)); i = j; continue; }
                List<Node> acc = null, term = new List<Node>(operands[0]);
                string pending = null;
                for (int k = 0; k < ops.Count; k++)
                {
                    if (ops[k] == "*" || ops[k] == "/" || ops[k] == "%") { term.Add(new Node(Op(ops[k]))); term.AddRange(operands[k + 1]); continue; }
                    acc = Combine(acc, pending, term);
                    pending = ops[k];
                    term = new List<Node>(operands[k + 1]);
                }
                o.AddRange(Combine(acc, pending, term));
                i = j;
            }
            return o;
        }

        static List<Node> Combine(List<Node> acc, string op, List<Node> term)
        {
            if (acc == null) return term;
            if (op == "-") { var r = new List<Node>(acc) { new Node(Op("-")) }; r.AddRange(term); return r; }
            var args = new List<Node>(acc) { new Node(Op(",")) };
            args.AddRange(term);
            return new List<Node> { new Node(W("tsql_add")), new Node(args) };
        }

        // ---- select lists, for typing result columns ----

        static readonly HashSet<string> SelectEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT" };

        static void Collect(List<Node> s, Translation tr, bool top)
        {
            for (int i = 0; i < s.Count; i++)
            {
                if (!s[i].Is("SELECT")) continue;
                int j = i + 1;
                if (j < s.Count && (s[j].Is("DISTINCT") || s[j].Is("ALL"))) j++;
                int e = j;
                while (e < s.Count && !(s[e].T != null && (SelectEnd.Contains(s[e].T.Text) && s[e].T.Kind == K.Word || s[e].IsOp(";")))) e++;
                var items = SplitCommas(s.GetRange(j, e - j)).Select(Item).ToList();
                foreach (var it in items)
                    if (it.Alias != null && !tr.Aliases.ContainsKey(it.Alias)) tr.Aliases[it.Alias] = it.Expr;
                if (top && tr.TopItems == null) tr.TopItems = items;
                i = e - 1;
            }
            foreach (var n in s) if (n.IsGroup) Collect(n.G, tr, false);
        }

        static bool EndsOperand(Node n) => n.IsGroup || n.T.Kind == K.Str || n.T.Kind == K.Num || n.T.Kind == K.Param || n.T.Kind == K.Quoted || (n.T.Kind == K.Word && !Keywords.Contains(n.T.Text));

        static SelItem Item(List<Node> it)
        {
            var r = new SelItem { Expr = it };
            int c = it.Count;
            if (c >= 3 && it[c - 2].Is("AS") && Name(it[c - 1]) != null) { r.Alias = Name(it[c - 1]); r.Expr = it.GetRange(0, c - 2); }
            else if (c >= 2 && it[c - 1].IsName && !(it[c - 1].T.Kind == K.Word && Keywords.Contains(it[c - 1].T.Text)) && EndsOperand(it[c - 2]))
            { r.Alias = Name(it[c - 1]); r.Expr = it.GetRange(0, c - 1); }
            var x = r.Expr;
            r.IsStar = x.Count > 0 && x[^1].IsOp("*");
            r.IsColumn = (x.Count == 1 && x[0].IsName) || (x.Count == 3 && x[1].IsOp(".") && x[2].IsName);
            return r;
        }
    }
}

// Stands in for Microsoft SQL Server (the database engine the program was written for): every SQL
// statement of the program runs through this executor, on PostgreSQL 15 through Npgsql.
// Given SQL stays as written. The SQL Server functions PostgreSQL lacks come from Functions.sql
// (embedded, applied once per connection string); Rewrite changes only what a function cannot carry.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer
{
    public static class Executor
    {
        /// <summary>Runs a query; the result's column names are PostgreSQL's (lower case).</summary>
        public static DataTable Query(string connectionString, string sql, params IDataParameter[] parameters)
        {
            return Run(connectionString, sql, parameters, cmd =>
            {
                var table = new DataTable();
                using (var adapter = new NpgsqlDataAdapter(cmd)) adapter.Fill(table);
                return table;
            });
        }

        /// <summary>Runs a statement; returns the number of rows affected.</summary>
        public static int Execute(string connectionString, string sql, params IDataParameter[] parameters)
        {
            return Run(connectionString, sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>First column of the first row; null when there is no row, DBNull for a NULL value.</summary>
        public static object Scalar(string connectionString, string sql, params IDataParameter[] parameters)
        {
            return Run(connectionString, sql, parameters, cmd => cmd.ExecuteScalar());
        }

        private static T Run<T>(string connectionString, string sql, IDataParameter[] parameters, Func<NpgsqlCommand, T> action)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("No connection string given for: " + sql);
            EnsureFunctions(connectionString);
            string text = Rewrite(sql);
            using (var cn = new NpgsqlConnection(connectionString))
            {
                cn.Open();
                try
                {
                    return RunOnce(cn, text, parameters, false, action);
                }
                catch (PostgresException ex) when (ex.SqlState == "42P08" || ex.SqlState == "42P18" || ex.SqlState == "42725")
                {
                    // An untyped string parameter whose type PostgreSQL cannot infer ("@p IS NULL",
                    // an overloaded function): run once more with string parameters typed as text.
                    try { return RunOnce(cn, text, parameters, true, action); }
                    catch (Exception again) { again.Data["SQL"] = text; throw; }
                }
                catch (Exception ex)
                {
                    ex.Data["SQL"] = text;
                    throw;
                }
            }
        }

        private static T RunOnce<T>(NpgsqlConnection cn, string sql, IDataParameter[] parameters, bool typedStrings, Func<NpgsqlCommand, T> action)
        {
            using (var cmd = new NpgsqlCommand(sql, cn))
            {
                foreach (var p in parameters ?? new IDataParameter[0])
                    if (p != null)
                        cmd.Parameters.Add(ToNpgsql(p, typedStrings));
                return action(cmd);
            }
        }

        /// <summary>
        /// A SqlParameter (or any IDataParameter) as an NpgsqlParameter: the name loses its '@';
        /// strings go untyped (PostgreSQL then reads them as a date, a number… as SQL Server did),
        /// bools as 0/1 (bit columns are smallint), enums as their number, null as DBNull.
        /// </summary>
        private static NpgsqlParameter ToNpgsql(IDataParameter p, bool typedStrings)
        {
            var np = new NpgsqlParameter { ParameterName = (p.ParameterName ?? "").TrimStart('@', ':', '?') };
            object v = p.Value;
            if (v is char) v = v.ToString();
            if (v == null || v is DBNull)
            {
                np.Value = DBNull.Value;
                np.NpgsqlDbType = typedStrings ? NpgsqlDbType.Text : NpgsqlDbType.Unknown;
            }
            else if (v is string)
            {
                np.Value = v;
                np.NpgsqlDbType = typedStrings ? NpgsqlDbType.Text : NpgsqlDbType.Unknown;
            }
            else if (v is bool) np.Value = (bool)v ? 1 : 0;
            else if (v is Enum) np.Value = Convert.ToInt32(v);
            else if (v is uint || v is ulong) np.Value = Convert.ToDecimal(v);
            else if (v is ushort || v is sbyte || v is byte) np.Value = Convert.ToInt32(v);
            else np.Value = v;
            return np;
        }

        // ---- Functions.sql, once per connection string -------------------------------------------------

        private static readonly HashSet<string> Prepared = new HashSet<string>();
        private static readonly object PrepareLock = new object();

        private static void EnsureFunctions(string connectionString)
        {
            lock (PrepareLock)
            {
                if (Prepared.Contains(connectionString)) return;
                string script = ReadResource("SqlServer.Functions.sql");
                using (var cn = new NpgsqlConnection(connectionString))
                {
                    cn.Open();
                    using (var tx = cn.BeginTransaction())
                    {
                        // Serialises concurrent programs applying the same CREATE OR REPLACE statements.
                        using (var lk = new NpgsqlCommand("SELECT pg_advisory_xact_lock(724581339)", cn, tx)) lk.ExecuteNonQuery();
                        using (var cmd = new NpgsqlCommand(script, cn, tx)) cmd.ExecuteNonQuery();
                        tx.Commit();
                    }
                }
                Prepared.Add(connectionString);
            }
        }

        /// <summary>The text of an embedded resource of this assembly, found by the end of its name.</summary>
        internal static string ReadResource(string nameEnd)
        {
            var asm = typeof(Executor).Assembly;
            string name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(nameEnd, StringComparison.OrdinalIgnoreCase));
            if (name == null) throw new FileNotFoundException("Embedded resource not found: " + nameEnd);
            using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }

        // ---- Rewrite: what a function cannot carry ----------------------------------------------------

        /// <summary>
        /// Turns the SQL Server forms that no PostgreSQL function can carry into PostgreSQL's, leaving
        /// everything else (string literals and comments included) as written:
        ///  1. [name] → name, and the schema prefix dbo. / [dbo]. is dropped;
        ///  2. a bare date part as first argument of DATEADD/DATEDIFF/DATEPART → a string ('dd');
        ///  3. SELECT [DISTINCT] TOP n … → SELECT [DISTINCT] … LIMIT n, at the end of that SELECT's
        ///     level (its closing parenthesis, or the end of the statement);
        ///  4. UPDATE t SET t.c = … FROM t [a] JOIN u ON x WHERE y → UPDATE t [a] SET c = … FROM u WHERE (x) AND (y),
        ///     and DELETE a FROM t a JOIN u ON x WHERE y → DELETE FROM t a USING u WHERE (x) AND (y);
        ///  5. LIKE → ILIKE, as SQL Server's default (case-insensitive) collation compares.
        /// </summary>
        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            var tk = Tokenize(sql);
            for (int i = 0; i < tk.Count; i++)
            {
                var t = tk[i];
                // 1. Square-bracket identifiers (not a subscript such as ARRAY[a] or x[1]).
                if (t.Kind == K.Bracket)
                {
                    string name = t.Text.Substring(1, t.Text.Length - 2);
                    bool subscript = i > 0 && (tk[i - 1].Kind == K.Word || tk[i - 1].Text == ")");
                    if (subscript || name.Length == 0 || !(char.IsLetter(name[0]) || name[0] == '_')) continue;
                    t.Text = name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '$') ? name : "\"" + name.Replace("\"", "\"\"").ToLowerInvariant() + "\"";
                    t.Kind = K.Word;
                }
            }
            for (int i = 0; i < tk.Count; i++)
            {
                var t = tk[i];
                // dbo.name → name
                if (t.Kind == K.Word && t.Is("dbo") && Next(tk, i) is int dot && tk[dot].Text == "." && (i == 0 || tk[i - 1].Text != "."))
                { t.Text = ""; tk[dot].Text = ""; continue; }
                // 5. LIKE → ILIKE (SQL Server's default collation compares case-insensitively)
                if (t.Kind == K.Word && t.Is("LIKE")) { t.Text = "ILIKE"; continue; }
                // 2. DATEADD(dd, …) → DATEADD('dd', …)
                if (t.Kind == K.Word && (t.Is("DATEADD") || t.Is("DATEDIFF") || t.Is("DATEPART") || t.Is("DATENAME"))
                    && Next(tk, i) is int open && tk[open].Text == "(" && Next(tk, open) is int part && tk[part].Kind == K.Word
                    && !tk[part].Text.StartsWith("@") && Next(tk, part) is int comma && tk[comma].Text == ",")
                    tk[part].Text = "'" + tk[part].Text + "'";
                // 3. SELECT [DISTINCT|ALL] TOP n / TOP (n)
                if (t.Kind == K.Word && t.Is("SELECT"))
                {
                    int j = Next(tk, i) ?? -1;
                    if (j >= 0 && (tk[j].Is("DISTINCT") || tk[j].Is("ALL"))) j = Next(tk, j) ?? -1;
                    if (j < 0 || !tk[j].Is("TOP")) continue;
                    int n = Next(tk, j) ?? -1, last = n;
                    if (n < 0) continue;
                    if (tk[n].Text == "(") { while (last < tk.Count && tk[last].Text != ")") last++; }
                    else if (tk[n].Kind != K.Number && !(tk[n].Kind == K.Word && tk[n].Text.StartsWith("@"))) continue;
                    if (last >= tk.Count || Next(tk, last) is int after && tk[after].Is("PERCENT")) continue;
                    string count = string.Concat(tk.Skip(n).Take(last - n + 1).Select(x => x.Text));
                    for (int k = j; k <= last; k++) tk[k].Text = "";
                    if (tk.Count > last + 1 && tk[last + 1].Kind == K.Space) tk[last + 1].Text = "";
                    int end = EndOfLevel(tk, i);
                    if (end < tk.Count) tk[end].Text = " LIMIT " + count + " " + tk[end].Text;
                    else tk.Add(new Tok(K.Punct, " LIMIT " + count));
                }
            }
            // 4. UPDATE/DELETE with a join, for a single statement.
            tk = Tokenize(string.Concat(tk.Select(x => x.Text)));
            int first = tk.FindIndex(x => x.Kind != K.Space);
            if (first >= 0 && (tk[first].Is("UPDATE") || tk[first].Is("DELETE")))
                return RewriteJoinedWrite(tk, first);
            return string.Concat(tk.Select(x => x.Text));
        }

        private static string RewriteJoinedWrite(List<Tok> tk, int first)
        {
            string Text(int a, int b) => string.Concat(tk.Skip(a).Take(Math.Max(0, b - a)).Select(x => x.Text)).Trim();
            string All() => string.Concat(tk.Select(x => x.Text));
            var top = TopLevelWords(tk);
            bool isUpdate = tk[first].Is("UPDATE");
            int pos = Next(tk, first) ?? tk.Count;
            if (!isUpdate && pos < tk.Count && tk[pos].Is("FROM")) pos = Next(tk, pos) ?? tk.Count;
            int targetStart = pos, targetEnd = ReadName(tk, pos);
            string target = Text(targetStart, targetEnd);
            int set = isUpdate ? top.FirstOrDefault(i => i > targetStart && tk[i].Is("SET")) : targetEnd;
            int from = top.FirstOrDefault(i => i >= Math.Max(set, targetEnd) && tk[i].Is("FROM"));
            if (isUpdate)
            {
                if (set == 0) return All();
                // SET t.c = … → SET c = … (PostgreSQL does not qualify the assigned column).
                int setEnd = from > 0 ? from : (top.FirstOrDefault(i => i > set && tk[i].Is("WHERE")) is int w && w > 0 ? w : tk.Count);
                int depth = 0;
                for (int i = set; i < setEnd; i++)
                {
                    if (tk[i].Text == "(") depth++; else if (tk[i].Text == ")") depth--;
                    if (depth != 0 || !(i == set || tk[i].Text == ",")) continue;
                    int a = Next(tk, i) ?? -1;
                    if (a < 0 || tk[a].Kind != K.Word || !(Next(tk, a) is int d) || tk[d].Text != ".") continue;
                    if (Next(tk, d) is int c && tk[c].Kind == K.Word && Next(tk, c) is int eq && tk[eq].Text == "=")
                    { tk[a].Text = ""; tk[d].Text = ""; }
                }
            }
            if (from == 0) return All();
            int where = top.FirstOrDefault(i => i > from && tk[i].Is("WHERE"));
            int fromEnd = where > 0 ? where : tk.Count;
            // The first FROM item must be the target (by name or alias), followed by a join.
            int itemStart = Next(tk, from) ?? tk.Count, itemEnd = ReadName(tk, itemStart);
            string table = Text(itemStart, itemEnd), alias = null;
            int p = Next(tk, itemEnd - 1) ?? tk.Count;
            if (p < fromEnd && tk[p].Is("AS")) p = Next(tk, p) ?? tk.Count;
            if (p < fromEnd && tk[p].Kind == K.Word && !IsJoinWord(tk[p]) && !tk[p].Is("ON")) { alias = tk[p].Text; p = Next(tk, p) ?? tk.Count; }
            if (!target.Equals(table, StringComparison.OrdinalIgnoreCase) && !target.Equals(alias, StringComparison.OrdinalIgnoreCase))
                return All();
            string head = (isUpdate ? "UPDATE " : "DELETE FROM ") + table + (alias != null ? " " + alias : "");
            string setPart = isUpdate ? " " + Text(set, from) : "";
            string whereCond = where > 0 ? Text(Next(tk, where) ?? tk.Count, tk.Count) : null;
            if (p >= fromEnd) // FROM names only the target: drop it
                return head + setPart + (whereCond != null ? " WHERE " + whereCond : "");
            // The first join: [INNER] JOIN u [a] ON cond; later joins stay as they are.
            int joinKw = p;
            while (joinKw < fromEnd && !tk[joinKw].Is("JOIN")) joinKw++;
            int on = top.FirstOrDefault(i => i > joinKw && i < fromEnd && tk[i].Is("ON"));
            if (joinKw >= fromEnd || on == 0) return All();
            int condEnd = top.FirstOrDefault(i => i > on && i < fromEnd && IsJoinWord(tk[i]));
            if (condEnd == 0) condEnd = fromEnd;
            string joined = Text(joinKw + 1, on), cond = Text(on + 1, condEnd), rest = Text(condEnd, fromEnd);
            return head + setPart + (isUpdate ? " FROM " : " USING ") + joined + (rest.Length > 0 ? " " + rest : "")
                   + " WHERE (" + cond + ")" + (whereCond != null ? " AND (" + whereCond + ")" : "");
        }

        private static bool IsJoinWord(Tok t)
        {
            return t.Is("JOIN") || t.Is("INNER") || t.Is("LEFT") || t.Is("RIGHT") || t.Is("FULL") || t.Is("CROSS") || t.Is("OUTER");
        }

        /// <summary>Index after a name such as t or schema.t starting at i.</summary>
        private static int ReadName(List<Tok> tk, int i)
        {
            if (i >= tk.Count) return i;
            int end = i + 1;
            while (end + 1 < tk.Count && tk[end].Text == "." && tk[end + 1].Kind == K.Word) end += 2;
            return end;
        }

        /// <summary>Indexes of the words outside any parenthesis.</summary>
        private static List<int> TopLevelWords(List<Tok> tk)
        {
            var list = new List<int>();
            int depth = 0;
            for (int i = 0; i < tk.Count; i++)
            {
                if (tk[i].Text == "(") depth++;
                else if (tk[i].Text == ")") depth--;
                else if (depth == 0 && tk[i].Kind == K.Word) list.Add(i);
            }
            return list;
        }

        /// <summary>The token closing the level of tk[start]: its ')' or a ';' on that level, else tk.Count.</summary>
        private static int EndOfLevel(List<Tok> tk, int start)
        {
            int depth = 0;
            for (int i = start; i < tk.Count; i++)
            {
                if (tk[i].Text == "(") depth++;
                else if (tk[i].Text == ")" && depth-- == 0) return i;
                else if (tk[i].Text == ";" && depth == 0) return i;
            }
            return tk.Count;
        }

        private static int? Next(List<Tok> tk, int i)
        {
            for (int j = i + 1; j < tk.Count; j++)
                if (tk[j].Kind != K.Space && tk[j].Text.Length > 0) return j;
            return null;
        }

        private enum K { Space, Word, Number, String, Bracket, Punct }

        private sealed class Tok
        {
            public K Kind; public string Text;
            public Tok(K kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) { return Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Words (identifiers, keywords, @params), numbers, '…' and "…" and $$…$$ strings, [names], spaces with comments, and single characters.</summary>
        private static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                int start = i;
                char c = s[i];
                K kind;
                if (char.IsWhiteSpace(c) || c == '-' && At(s, i + 1) == '-' || c == '/' && At(s, i + 1) == '*')
                {
                    kind = K.Space;
                    while (i < s.Length)
                    {
                        if (char.IsWhiteSpace(s[i])) i++;
                        else if (s[i] == '-' && At(s, i + 1) == '-') { while (i < s.Length && s[i] != '\n') i++; }
                        else if (s[i] == '/' && At(s, i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? s.Length : e + 2; }
                        else break;
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    kind = c == '\'' ? K.String : K.Word;
                    i++;
                    while (i < s.Length) { if (s[i] == c) { if (At(s, i + 1) == c) i += 2; else { i++; break; } } else i++; }
                }
                else if (c == '[')
                {
                    kind = K.Bracket;
                    int e = s.IndexOf(']', i);
                    i = e < 0 ? s.Length : e + 1;
                }
                else if (c == '$' && DollarTag(s, i) is string tag)
                {
                    kind = K.String;
                    int e = s.IndexOf(tag, i + tag.Length, StringComparison.Ordinal);
                    i = e < 0 ? s.Length : e + tag.Length;
                }
                else if (char.IsDigit(c))
                {
                    kind = K.Number;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    kind = K.Word;
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '@' || s[i] == '#')) i++;
                }
                else { kind = K.Punct; i++; }
                list.Add(new Tok(kind, s.Substring(start, i - start)));
            }
            return list;
        }

        private static char At(string s, int i) { return i < s.Length ? s[i] : '\0'; }

        /// <summary>The $tag$ opening a dollar-quoted string at i, or null.</summary>
        private static string DollarTag(string s, int i)
        {
            int j = i + 1;
            while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
            if (j < s.Length && s[j] == '$' && (j == i + 1 || !char.IsDigit(s[i + 1]))) return s.Substring(i, j - i + 1);
            return null;
        }
    }
}

// Part of the SQL Server stand-in: runs T-SQL batches on SQLite. Statements are split at ';' and
// at the line breaks that EF leaves between statements, rewritten where T-SQL and SQLite differ
// (schema dbo, identity, TOP, N'' literals), and run one by one; CREATE PROCEDURE batches are kept
// as procedures that EXEC, an RPC call or "dbo.P @a,@b" runs with their parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The outcome of one statement: the columns and rows of a query, or the rows it changed.
    /// </summary>
    class StatementResult
    {
        public List<string> Names = new List<string>();
        public List<string> DeclaredTypes = new List<string>();
        public List<object[]> Rows = new List<object[]>();
        public bool IsQuery;
        public int RecordsAffected = -1;
    }

    class Procedure
    {
        public List<string> Parameters;
        public string Body;
    }

    class SqlEngine : IDisposable
    {
        static readonly ConcurrentDictionary<string, Procedure> Procedures = new ConcurrentDictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Name = @"(?:\[?dbo\]?\.)?\[?(\w+)\]?";

        readonly SqliteConnection _connection;

        public SqlEngine(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            _connection.Open();
            Run("PRAGMA busy_timeout=30000", null);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        public void BeginTransaction() { Run("BEGIN", null); }

        public void CommitTransaction() { Run("COMMIT", null); }

        public void RollbackTransaction() { Run("ROLLBACK", null); }

        /// <summary>
        /// Runs a batch; each statement's result goes to the callback before the next one runs, so
        /// an error leaves the earlier results sent.
        /// </summary>
        public void ExecuteBatch(string sql, IDictionary<string, object> parameters, Action<StatementResult> output)
        {
            var create = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+" + Name + @"(.*?)\bAS\b(.*)$", Options);
            if (create.Success)
            {
                Procedures[create.Groups[1].Value] = new Procedure
                {
                    Parameters = Regex.Matches(create.Groups[2].Value, @"@\w+").Cast<Match>().Select(m => m.Value).ToList(),
                    Body = Regex.Replace(create.Groups[3].Value, @"^\s*BEGIN\b(.*)\bEND\s*;?\s*$", "$1", Options)
                };
                return;
            }

            parameters = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            foreach (var statement in SplitStatements(sql))
            {
                var call = Regex.Match(statement, @"^(?:EXEC(?:UTE)?\s+)?" + Name + @"(?:\s+(.*))?$", Options);
                if (call.Success && Procedures.TryGetValue(call.Groups[1].Value, out var procedure))
                    ExecuteProcedure(procedure, ReadArguments(procedure, call.Groups[2].Value, parameters), output);
                else
                {
                    var result = Run(Translate(statement), parameters);
                    if (result != null)
                        output(result);
                }
            }
        }

        /// <summary>
        /// Runs a procedure by name with named values, as an RPC call does. Unknown names give null.
        /// </summary>
        public bool TryExecuteProcedure(string name, IDictionary<string, object> parameters, Action<StatementResult> output)
        {
            name = Regex.Match(name, "^" + Name + "$").Groups[1].Value;
            if (!Procedures.TryGetValue(name, out var procedure))
                return false;
            ExecuteProcedure(procedure, parameters, output);
            return true;
        }

        void ExecuteProcedure(Procedure procedure, IDictionary<string, object> parameters, Action<StatementResult> output)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // A declared parameter with no argument becomes null here, whereas SQL Server uses the
            // parameter's declared default or rejects the call.
            foreach (var name in procedure.Parameters)
                values[name] = parameters.TryGetValue(name, out var value) ? value : null;
            ExecuteBatch(procedure.Body, values, output);
        }

        /// <summary>
        /// Arguments of "P @a, @b OUTPUT, 5" by position, or of "P @x = @a" by name.
        /// </summary>
        static Dictionary<string, object> ReadArguments(Procedure procedure, string text, IDictionary<string, object> parameters)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var arguments = text.Split(',').Select(a => Regex.Replace(a, @"\bOUT(PUT)?\b", "", RegexOptions.IgnoreCase).Trim()).Where(a => a.Length > 0).ToList();
            for (int i = 0; i < arguments.Count; i++)
            {
                var named = Regex.Match(arguments[i], @"^(@\w+)\s*=\s*(.+)$");
                string name = named.Success ? named.Groups[1].Value : procedure.Parameters[i];
                string argument = named.Success ? named.Groups[2].Value.Trim() : arguments[i];
                values[name] = ReadValue(argument, parameters);
            }
            return values;
        }

        static object ReadValue(string argument, IDictionary<string, object> parameters)
        {
            if (argument.StartsWith("@"))
                return parameters.TryGetValue(argument, out var value) ? value : null;
            if (argument.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return null;
            var text = Regex.Match(argument, @"^N?'(.*)'$", RegexOptions.Singleline);
            if (text.Success)
                return text.Groups[1].Value.Replace("''", "'");
            if (long.TryParse(argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                return number;
            return double.Parse(argument, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits at ';' and before a line that starts a new statement after an INSERT ... VALUES,
        /// UPDATE or DELETE, outside quotes, comments and parentheses.
        /// </summary>
        static IEnumerable<string> SplitStatements(string sql)
        {
            var current = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') quote = '\n';
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ';' && depth == 0)
                {
                    yield return current.ToString().Trim();
                    current.Clear();
                    continue;
                }
                else if (c == '\n' && depth == 0 && StartsNewStatement(current.ToString(), sql.Substring(i + 1)))
                {
                    yield return current.ToString().Trim();
                    current.Clear();
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
                yield return current.ToString().Trim();
        }

        static bool StartsNewStatement(string current, string rest)
        {
            if (!Regex.IsMatch(rest, @"^\s*(SELECT|INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))
                return false;
            return Regex.IsMatch(current, @"^\s*(INSERT\b.*\bVALUES\b|UPDATE\b|DELETE\b)", Options);
        }

        /// <summary>
        /// Rewrites the T-SQL forms that SQLite lacks.
        /// </summary>
        static string Translate(string sql)
        {
            var set = Regex.Match(sql, @"^SET\s+(\w+)", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                // Any SET other than TRANSACTION ISOLATION LEVEL, such as SET NOCOUNT, is dropped
                // without running, unlike SQL Server, which applies the option.
                if (!Regex.IsMatch(sql, @"^SET\s+TRANSACTION\s+ISOLATION\s+LEVEL\b", RegexOptions.IgnoreCase))
                    return null;
                // Every isolation level other than READ UNCOMMITTED maps to the same setting,
                // whereas SQL Server tells REPEATABLE READ, SERIALIZABLE and SNAPSHOT apart.
                return "PRAGMA read_uncommitted=" + (Regex.IsMatch(sql, @"READ\s+UNCOMMITTED", RegexOptions.IgnoreCase) ? 1 : 0);
            }
            // A fixed 3 whatever server runs, whereas SQL Server reports the edition of the
            // running instance.
            sql = Regex.Replace(sql, @"\bserverproperty\s*\(\s*'EngineEdition'\s*\)", "3", RegexOptions.IgnoreCase);
            // Text and string literals take turns; a literal ('' is a quote in it) loses its N prefix.
            var parts = Regex.Split(sql, @"(?:\bN)?('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = TranslateOutsideLiterals(parts[i]);
            sql = string.Concat(parts);
            sql = Regex.Replace(sql, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^(BEGIN|COMMIT|ROLLBACK)\s+TRAN\b", "$1 TRANSACTION", RegexOptions.IgnoreCase);
            // Only a literal TOP n directly after the opening SELECT becomes a trailing LIMIT n.
            // SQL Server also takes TOP in subqueries and TOP (@n).
            var top = Regex.Match(sql, @"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
            return sql;
        }

        static string TranslateOutsideLiterals(string sql)
        {
            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\s*\.\s*", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bscope_identity\s*\(\s*\)|@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            // changes() counts only the last INSERT, UPDATE or DELETE, whereas SQL Server's
            // @@ROWCOUNT also counts the rows a SELECT returned.
            sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
            // Gives local time as text to the second, whereas SQL Server's GETDATE returns a
            // datetime value with fractions of a second.
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            // Seed and increment are dropped, and SQLite numbers the column itself only when it is
            // also the PRIMARY KEY. SQL Server numbers any IDENTITY column from the given seed.
            return Regex.Replace(sql, @"\b(?:BIG|SMALL)?INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
        }

        StatementResult Run(string sql, IDictionary<string, object> parameters)
        {
            if (sql == null)
                return null;
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (Match name in Regex.Matches(sql, @"@\w+"))
                    if (!command.Parameters.Contains(name.Value))
                        command.Parameters.Add(new SqliteParameter(name.Value, ToSqlite(parameters != null && parameters.TryGetValue(name.Value, out var v) ? v : null)));

                using (var reader = command.ExecuteReader())
                {
                    var result = new StatementResult { IsQuery = reader.FieldCount > 0 };
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names.Add(reader.GetName(i));
                        result.DeclaredTypes.Add(reader.GetDataTypeName(i));
                    }
                    while (result.IsQuery && reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        result.Rows.Add(row);
                    }
                    reader.Close();
                    if (!result.IsQuery && Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))
                        result.RecordsAffected = reader.RecordsAffected;
                    return result;
                }
            }
        }

        static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case decimal d: return (double)d;
                case DateTime t: return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString();
                default: return value;
            }
        }
    }
}

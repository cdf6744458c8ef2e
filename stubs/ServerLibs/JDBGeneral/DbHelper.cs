// Stand-in for the maker's JDBGeneral.DbHelper, the handlers' door to SQL Server. SQL Server can't be had here and no
// package runs T-SQL, so this runs no SQL and holds no rows: a query gives as many empty tables as the caller reads (one
// per select statement of the batch, with the columns its select list names; five with no columns for a stored procedure
// run with exec), GetSingle gives null, a table's structure is an empty table, and writes run nothing and report failure
// (0 rows / false with the reason), each leaving a line in the server's log. The database names come from the appSettings
// of web.config (keys DataBaseDm, DataBaseEtbj, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

namespace JDBGeneral
{
    public static partial class DbHelper
    {
        private const string NoServer = "no SQL Server is configured: the statement was not run";
        // The most result sets a handler reads from one stored procedure (eap_jkda_fyqxt: five).
        private const int ProcResults = 5;

        public static string _DataBaseDm = Setting("DataBaseDm", "AppMobileDm");
        public static string _DataBaseEtbj = Setting("DataBaseEtbj", "AppMobileEtbj");
        public static string _DataBaseFnbj = Setting("DataBaseFnbj", "AppMobileFnbj");
        public static string _DataBaseComm = Setting("DataBaseComm", "AppMobileComm");
        public static string _DataBaseZsk = Setting("DataBaseZsk", "AppMobileZsk");
        public static string _DataBaseJkda = Setting("DataBaseJkda", "AppMobileJkda");
        public static string _DataBasePhoto = Setting("DataBasePhoto", "AppMobilePhoto");

        private static string Setting(string key, string fallback)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>Runs a query batch: one empty result table for each result set of the batch, with its columns.</summary>
        public static DataSet Query(string sql)
        {
            DataSet ds = new DataSet();
            List<string[]> results = Results(sql);
            if (results.Count == 0) results.Add(new string[0]);
            for (int i = 0; i < results.Count; i++)
            {
                DataTable dt = ds.Tables.Add("Table" + (i == 0 ? "" : i.ToString()));
                foreach (string column in results[i])
                    if (!dt.Columns.Contains(column)) dt.Columns.Add(column);
            }
            return ds;
        }

        /// <summary>A query whose values travel as parameters (@name), used by the other stand-ins.</summary>
        internal static DataSet Query(string sql, IDictionary<string, object> parameters)
        {
            return Query(sql);
        }

        /// <summary>First column of the first row, null when no row comes back.</summary>
        public static object GetSingle(string sql)
        {
            return null;
        }

        /// <summary>The same for a query whose values travel as parameters.</summary>
        internal static object GetSingle(string sql, IDictionary<string, object> parameters)
        {
            DataTable dt = Query(sql, parameters).Tables[0];
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        public static int ExecuteSql(string sql)
        {
            Log(sql);
            return 0;
        }

        public static bool ExecuteSqlTran(ArrayList arr_sql)
        {
            foreach (object sql in arr_sql)
                Log(Convert.ToString(sql));
            return false;
        }

        /// <summary>Runs a batch of statements in one transaction: false and errMsg set when it could not be run.</summary>
        public static bool ExecuteSqlTran(string sql, ref string errMsg)
        {
            Log(sql);
            errMsg = NoServer;
            return false;
        }

        /// <summary>Tries the statements in a transaction that is rolled back: false and the reason when one fails.</summary>
        public static bool ExecuteSqlTranVal(ArrayList arr_sql, ref string error_sql)
        {
            ExecuteSqlTran(arr_sql);
            error_sql = NoServer;
            return false;
        }

        /// <summary>A query and, in schema, the structure (columns, no rows) of its first result.</summary>
        public static DataSet Query(string sql, out DataTable schema)
        {
            DataSet ds = Query(sql);
            schema = ds.Tables[0].Clone();
            return ds;
        }

        /// <summary>The structure (columns, no rows) of what the query returns.</summary>
        public static DataTable getTableStruct(string sql)
        {
            DataTable schema;
            Query(sql, out schema);
            return schema;
        }

        private static void Log(string sql)
        {
            Console.Error.WriteLine("DbHelper: " + NoServer + ": " + sql);
        }

        // The result sets of a T-SQL batch, each as its column names, read from its text outside quoted strings and brackets:
        // each statement (split at ';') gives at least one; a select that starts a statement (not a union's part) gives one
        // with the columns of its select list even when the handlers join statements with no ';' between them; "exec name ..."
        // runs a stored procedure, counted as ProcResults (a procedure's result sets can't be told from the call),
        // "exec('...')" runs the quoted text, counted as one; these have no columns.
        private static List<string[]> Results(string sql)
        {
            List<string[]> results = new List<string[]>();
            if (string.IsNullOrEmpty(sql)) return results;
            int start = 0, depth = 0;
            bool quoted = false, text = false;
            string prev = string.Empty;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                if (quoted || c == '\'') { text = true; prev = string.Empty; continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ';' && depth <= 0)
                {
                    if (text && results.Count == start) results.Add(new string[0]);
                    text = false; start = results.Count; prev = string.Empty;
                    continue;
                }
                if (!char.IsLetter(c) || (i > 0 && IsWordChar(sql[i - 1]))) { if (!char.IsWhiteSpace(c)) text = true; continue; }
                int end = i;
                while (end < sql.Length && IsWordChar(sql[end])) end++;
                string word = sql.Substring(i, end - i).ToLowerInvariant();
                text = true;
                if (depth <= 0 && word == "select" && prev != "union" && prev != "all" && prev != "except" && prev != "intersect") results.Add(SelectColumns(sql, end));
                else if (depth <= 0 && (word == "exec" || word == "execute"))
                {
                    int next = end;
                    while (next < sql.Length && char.IsWhiteSpace(sql[next])) next++;
                    results.AddRange(Enumerable.Repeat(new string[0], next < sql.Length && sql[next] == '(' ? 1 : ProcResults));
                }
                prev = word;
                i = end - 1;
            }
            if (text && results.Count == start) results.Add(new string[0]);
            return results;
        }

        private static readonly string[] ListEnds = { "from", "into", "where", "group", "order", "union", "select" };

        // The columns of the select list that starts at sql[i]: it runs to a top-level from / into / where / group / order /
        // union / select, a ';' or the end of its bracket, and is split at its top-level commas.
        private static string[] SelectColumns(string sql, int i)
        {
            List<string> names = new List<string>();
            int depth = 0, item = i;
            bool quoted = false;
            for (; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                if (quoted || c == '\'') continue;
                if (c == '(') depth++;
                else if (c == ')') depth--;
                if (depth < 0 || (depth == 0 && c == ';')) break;
                if (depth > 0) continue;
                if (c == ',') { names.Add(ColumnName(sql.Substring(item, i - item))); item = i + 1; }
                else if (char.IsLetter(c))
                {
                    int end = i;
                    while (end < sql.Length && IsWordChar(sql[end])) end++;
                    if (ListEnds.Contains(sql.Substring(i, end - i).ToLowerInvariant())) break;
                    i = end - 1;
                }
            }
            names.Add(ColumnName(sql.Substring(item, i - item)));
            return names.Where(n => n != null).ToArray();
        }

        // The name a select list item gives its column: its last word (the alias after AS or after the expression), else the
        // column's name after its last dot; null for * and an expression with no alias.
        private static string ColumnName(string item)
        {
            string[] words = item.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return null;
            string name = words[words.Length - 1];
            name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']', '"');
            return name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') && name.All(IsWordChar) ? name : null;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }
    }
}

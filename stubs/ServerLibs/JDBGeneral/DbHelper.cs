// Stand-in for the maker's JDBGeneral.DbHelper, the handlers' door to SQL Server. SQL Server can't be had here and no
// package runs T-SQL, so this runs no SQL and holds no rows: a query gives as many empty tables as the caller reads (one
// per select statement of the batch, five for a stored procedure run with exec), GetSingle gives null, a table's
// structure is an empty table, and writes run nothing and report failure (0 rows / false with the reason), each leaving
// a line in the server's log. The database names come from the appSettings of web.config (keys DataBaseDm, DataBaseEtbj, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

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

        /// <summary>Runs a query batch: one empty result table for each result set of the batch.</summary>
        public static DataSet Query(string sql)
        {
            DataSet ds = new DataSet();
            int n = Math.Max(1, CountResults(sql));
            for (int i = 0; i < n; i++)
                ds.Tables.Add(new DataTable("Table" + (i == 0 ? "" : i.ToString())));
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

        // The result sets of a T-SQL batch, counted from its text outside quoted strings and brackets: each statement (split
        // at ';') gives at least one; a select that starts a statement (not a union's part) gives one even when the handlers
        // join statements with no ';' between them; "exec name ..." runs a stored procedure, counted as ProcResults (a
        // procedure's result sets can't be told from the call), "exec('...')" runs the quoted text, counted as one.
        private static int CountResults(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return 0;
            int n = 0, inStatement = 0, depth = 0;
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
                    if (text) n += Math.Max(1, inStatement);
                    text = false; inStatement = 0; prev = string.Empty;
                    continue;
                }
                if (!char.IsLetter(c) || (i > 0 && IsWordChar(sql[i - 1]))) { if (!char.IsWhiteSpace(c)) text = true; continue; }
                int end = i;
                while (end < sql.Length && IsWordChar(sql[end])) end++;
                string word = sql.Substring(i, end - i).ToLowerInvariant();
                text = true;
                if (depth <= 0 && word == "select" && prev != "union" && prev != "all" && prev != "except" && prev != "intersect") inStatement++;
                else if (depth <= 0 && (word == "exec" || word == "execute"))
                {
                    int next = end;
                    while (next < sql.Length && char.IsWhiteSpace(sql[next])) next++;
                    inStatement += next < sql.Length && sql[next] == '(' ? 1 : ProcResults;
                }
                prev = word;
                i = end - 1;
            }
            return text ? n + Math.Max(1, inStatement) : n;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }
    }
}

// Stand-in for the maker's JDBGeneral.DbHelper, the handlers' door to SQL Server. SQL Server can't be had here and no
// package runs T-SQL, so this runs no SQL and holds no rows: a query gives one empty table per statement of its batch,
// GetSingle gives null, and writes run nothing and report failure (0 rows / false), each leaving a line in the server's
// log. The database names come from the appSettings of web.config (keys DataBaseDm, DataBaseEtbj, ...).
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

        /// <summary>Runs a query batch: one empty result table for each statement of the batch.</summary>
        public static DataSet Query(string sql)
        {
            DataSet ds = new DataSet();
            int n = Math.Max(1, CountStatements(sql));
            for (int i = 0; i < n; i++)
                ds.Tables.Add(new DataTable("Table" + (i == 0 ? "" : i.ToString())));
            return ds;
        }

        /// <summary>A query whose values travel as parameters (@name), used by dbll.</summary>
        internal static DataSet Query(string sql, IDictionary<string, object> parameters)
        {
            return Query(sql);
        }

        /// <summary>First column of the first row, null when no row comes back.</summary>
        public static object GetSingle(string sql)
        {
            return null;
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

        private static void Log(string sql)
        {
            Console.Error.WriteLine("DbHelper: " + NoServer + ": " + sql);
        }

        // Statements of a T-SQL batch split at ';' outside quoted text.
        private static int CountStatements(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return 0;
            int n = 0;
            bool quoted = false, text = false;
            foreach (char c in sql)
            {
                if (c == '\'') quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    if (text) n++;
                    text = false;
                }
                else if (!char.IsWhiteSpace(c)) text = true;
            }
            return text ? n + 1 : n;
        }
    }
}

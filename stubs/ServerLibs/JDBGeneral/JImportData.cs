// Stand-in for the maker's JDBGeneral.JImportData: new row ids, the paging query and the check that an operator may work on
// a unit's records. An id is the given prefix (a unit id, a phone number or random digits) followed by the time to the
// millisecond and a 3-digit counter, so ids made in one process never repeat. The handlers hand JGetDataSet pieces of SQL
// with their quotes doubled (''x''), so it runs them as dynamic SQL, one exec('...') per statement: table 0 the page (rows
// index..eindex in the order given), table 1 the count of all rows (column AllCount).
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace JDBGeneral
{
    public static partial class JImportData
    {
        private static int _seq;

        public static string GetTableid()
        {
            return GetTableid(string.Empty);
        }

        public static string GetTableid(string dwid)
        {
            int seq = Interlocked.Increment(ref _seq) % 1000;
            return (dwid ?? string.Empty) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + seq.ToString("000");
        }

        public static DataSet JGetDataSet(string tj, string table, string colums, int index, int eindex, string ly, string strgz, string strWhere)
        {
            return DbHelper.Query(PageSql(tj, table, colums, index, eindex, ly, strgz, strWhere));
        }

        /// <summary>The same, with the structure (columns, no rows) of the page in v.</summary>
        public static DataSet JGetDataSet(string tj, string table, string colums, int index, int eindex, string ly, string strgz, string strWhere, out DataTable v)
        {
            return DbHelper.Query(PageSql(tj, table, colums, index, eindex, ly, strgz, strWhere), out v);
        }

        /// <summary>The SQL text of a page: rows index..eindex (1-based, as the handlers count) ordered by ly strgz, and their count.</summary>
        private static string PageSql(string tj, string table, string colums, int index, int eindex, string ly, string strgz, string strWhere)
        {
            string from = " from " + table + " where 1=1 " + strWhere;
            return "exec('select * from (select row_number() over(order by " + ly + " " + strgz + ") as rownum," + colums + from
                + ") pagerows where rownum between " + index + " and " + eindex + " order by rownum');"
                + "exec('select count(distinct " + tj + ") as AllCount" + from + "')";
        }

        /// <summary>
        /// Whether operator czyid (of unit czydwid, region dqid, level czyjb) may change a record of unit dwid: always for his
        /// own unit; else, when other units are allowed (qt), for a unit inside the region he oversees (GetDqid_xq).
        /// </summary>
        public static bool CheckGxdw(string czyid, string dwid, string czydwid, string dqid, byte czyjb, bool qt)
        {
            if (string.IsNullOrEmpty(czyid) || string.IsNullOrEmpty(dwid)) return false;
            if (dwid == czydwid) return true;
            if (!qt) return false;
            return DbHelper.Query("select dwid from " + DbHelper._DataBaseDm + ".dbo.dm_dwdm where dwid=@dwid and dqid like @dq",
                new Dictionary<string, object> { { "@dwid", dwid }, { "@dq", JGeneral.JString.ShorDqid(JGeneral.JString.GetDqid_xq(czyjb, dqid)) + "%" } }).Tables[0].Rows.Count > 0;
        }
    }
}

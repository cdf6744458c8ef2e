// Stand-in for the maker's dbsql.Sjltjl: chat messages (table sj_ltjl of the common database) saved in one batch.
using System.Collections.Generic;
using System.Linq;
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjltjl
    {
        /// <summary>Inserts all messages in one transaction; false with the reason in tsql when it did not run.</summary>
        public static bool BatchApeend(List<sj_ltjl> modelList, ref string tsql)
        {
            string sql = string.Join(";", modelList.Select(m => ModelSql.Insert(DbHelper._DataBaseComm + ".dbo.sj_ltjl", m)));
            return DbHelper.ExecuteSqlTran(sql, ref tsql);
        }
    }
}

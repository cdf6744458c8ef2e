// Stand-in for the maker's dbsql.Sjky: SQL text of the friends table sj_ky (common database).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjky
    {
        public static string AddSqlForValue(sj_ky model) { return ModelSql.Insert(DbHelper._DataBaseComm + ".dbo.sj_ky", model); }
    }
}

// Stand-in for the maker's dbsql.Sjggb: SQL text of the notices table sj_ggb (common database, key sjid).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjggb
    {
        public static string InsertUpdateSqlForValue(sj_ggb model) { return ModelSql.InsertUpdate(DbHelper._DataBaseComm + ".dbo.sj_ggb", model, "sjid"); }
    }
}

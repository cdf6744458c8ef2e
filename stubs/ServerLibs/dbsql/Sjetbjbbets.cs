// Stand-in for the maker's dbsql.Sjetbjbbets: SQL text of table sj_etbj_bb_ets of the child-care database (key sjid) and the row read by its key (null when none).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjetbjbbets
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets"; } }

        public static sj_etbj_bb_ets GetModel(string sjid) { return ModelSql.Get<sj_etbj_bb_ets>(Table, "sjid", sjid); }
        public static string AddSqlForValue(sj_etbj_bb_ets model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_etbj_bb_ets model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

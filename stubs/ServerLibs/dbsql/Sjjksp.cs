// Stand-in for the maker's dbsql.Sjjksp: health videos (table sj_jksp of the knowledge-base database, key spid): rows read by key (null when none) and their SQL text.
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjjksp
    {
        private static string Table { get { return DbHelper._DataBaseZsk + ".dbo.sj_jksp"; } }

        public static sj_jksp GetModel(string spid) { return ModelSql.Get<sj_jksp>(Table, "spid", spid); }
        public static string AddSqlForValue(sj_jksp model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_jksp model) { return ModelSql.Update(Table, model, "spid"); }
    }
}

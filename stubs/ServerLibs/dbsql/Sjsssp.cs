// Stand-in for the maker's dbsql.Sjsssp: recipes (table sj_ss_sp of the knowledge-base database, key spid): rows read by key (null when none) and their SQL text.
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjsssp
    {
        private static string Table { get { return DbHelper._DataBaseZsk + ".dbo.sj_ss_sp"; } }

        public static sj_ss_sp GetModel(string spid) { return ModelSql.Get<sj_ss_sp>(Table, "spid", spid); }
        public static string AddSqlForValue(sj_ss_sp model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_ss_sp model) { return ModelSql.Update(Table, model, "spid"); }
    }
}

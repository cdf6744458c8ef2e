// Stand-in for the maker's dbsql.Sjssspsw: the ingredients of recipes (table sj_ss_sp_sw of the knowledge-base database, key mxid): rows read by key (null when none) and their SQL text.
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjssspsw
    {
        private static string Table { get { return DbHelper._DataBaseZsk + ".dbo.sj_ss_sp_sw"; } }

        public static bool Exists(string mxid) { return GetModel(mxid) != null; }
        public static sj_ss_sp_sw GetModel(string mxid) { return ModelSql.Get<sj_ss_sp_sw>(Table, "mxid", mxid); }
        public static string AddSqlForValue(sj_ss_sp_sw model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_ss_sp_sw model) { return ModelSql.Update(Table, model, "mxid"); }
    }
}

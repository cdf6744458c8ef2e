// Stand-in for the maker's dbll.bSjetbjzzcpddst: drawing-test (DDST) screenings; Add/Update give the SQL text (table sj_etbj_zzcp_ddst of the child-care database, key cpid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjzzcpddst
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzcp_ddst"; } }

        public static sj_etbj_zzcp_ddst GetModel(string cpid) { return ModelSql.Get<sj_etbj_zzcp_ddst>(Table, "cpid", cpid); }
        public static string Add(sj_etbj_zzcp_ddst model) { return ModelSql.Insert(Table, model); }
        public static string Update(sj_etbj_zzcp_ddst model) { return ModelSql.Update(Table, model, "cpid"); }
    }
}

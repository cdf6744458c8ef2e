// Stand-in for the maker's dbll.bSjycfgwycffz: high-risk triage (table sj_ycf_gwycf_fz of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfgwycffz
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_fz"; } }

        public static sj_ycf_gwycf_fz GetModel(string sjid) { return ModelSql.Get<sj_ycf_gwycf_fz>(Table, "sjid", sjid); }
        public static string AddSql(sj_ycf_gwycf_fz model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_gwycf_fz model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

// Stand-in for the maker's dbll.bSjycfgwycfsfb: high-risk follow-ups (table sj_ycf_gwycf_sfb of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfgwycfsfb
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_sfb"; } }

        public static sj_ycf_gwycf_sfb GetModel(string sjid) { return ModelSql.Get<sj_ycf_gwycf_sfb>(Table, "sjid", sjid); }
        public static string AddSql(sj_ycf_gwycf_sfb model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_gwycf_sfb model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

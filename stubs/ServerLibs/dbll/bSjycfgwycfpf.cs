// Stand-in for the maker's dbll.bSjycfgwycfpf: high-risk scorings (table sj_ycf_gwycf_pf of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfgwycfpf
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_pf"; } }

        public static string AddSql(sj_ycf_gwycf_pf model) { return ModelSql.Insert(Table, model); }
    }
}

// Stand-in for the maker's dbll.bSjycfckfmjl: delivery records (table sj_ycf_ck_fmjl of the Fnbj database, key ycfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfckfmjl
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_ck_fmjl"; } }

        public static sj_ycf_ck_fmjl GetModelByYcfid(string ycfid) { return ModelSql.Get<sj_ycf_ck_fmjl>(Table, "ycfid", ycfid); }
    }
}

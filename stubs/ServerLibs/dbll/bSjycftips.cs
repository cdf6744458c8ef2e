// Stand-in for the maker's dbll.bSjycftips: tips to operators (table sj_ycf_tips of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycftips
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips"; } }

        public static sj_ycf_tips GetModel(string sjid) { return ModelSql.Get<sj_ycf_tips>(Table, "sjid", sjid); }
        public static string AddSql(sj_ycf_tips model) { return ModelSql.Insert(Table, model); }
    }
}

// Stand-in for the maker's dbll.bSjetzqfzrgcyqzlb: temperament assessments (table sj_etzqfz_rgcy_qzlb of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetzqfzrgcyqzlb
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etzqfz_rgcy_qzlb"; } }

        public static sj_etzqfz_rgcy_qzlb GetModel(string sjid) { return ModelSql.Get<sj_etzqfz_rgcy_qzlb>(Table, "sjid", sjid); }
    }
}

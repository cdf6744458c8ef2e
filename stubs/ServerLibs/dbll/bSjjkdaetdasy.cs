// Stand-in for the maker's dbll.bSjjkdaetdasy: child health-archive index (table sj_jkda_et_dasy of the Jkda database, key etid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaetdasy
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_et_dasy"; } }

        public static sj_jkda_et_dasy GetModel(string etid) { return ModelSql.Get<sj_jkda_et_dasy>(Table, "etid", etid); }
    }
}

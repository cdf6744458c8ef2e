// Stand-in for the maker's dbll.bSjjkdaycfdasy: maternal health-archive index (table sj_jkda_ycf_dasy of the Jkda database, key grid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaycfdasy
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_dasy"; } }

        public static void Add(sj_jkda_ycf_dasy model) { DbHelper.ExecuteSql(ModelSql.Insert(Table, model)); }
    }
}

// Stand-in for the maker's dbll.bSjjkdaimg: archive images (table sj_jkda_img of the Jkda database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaimg
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_img"; } }

        public static string AddSql(sj_jkda_img model) { return ModelSql.Insert(Table, model); }
        public static void Add(sj_jkda_img model) { DbHelper.ExecuteSql(AddSql(model)); }
    }
}

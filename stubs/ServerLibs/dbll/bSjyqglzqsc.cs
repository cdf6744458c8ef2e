// Stand-in for the maker's dbll.bSjyqglzqsc: early screenings (table sj_yqgl_zqsc of the Fnbj database, key scid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqglzqsc
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_zqsc"; } }

        public static sj_yqgl_zqsc GetModel(string scid) { return ModelSql.Get<sj_yqgl_zqsc>(Table, "scid", scid); }
        public static string AddSql(sj_yqgl_zqsc model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_zqsc model) { return ModelSql.Update(Table, model, "scid"); }
        public static void Update(sj_yqgl_zqsc model) { DbHelper.ExecuteSql(ModelSql.Update(Table, model, "scid")); }
    }
}

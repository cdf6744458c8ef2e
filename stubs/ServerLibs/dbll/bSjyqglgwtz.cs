// Stand-in for the maker's dbll.bSjyqglgwtz: high-risk ledger (table sj_yqgl_gwtz of the Fnbj database, key gwtzid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqglgwtz
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz"; } }

        public static sj_yqgl_gwtz GetModel(string gwtzid) { return ModelSql.Get<sj_yqgl_gwtz>(Table, "gwtzid", gwtzid); }
        public static string AddSql(sj_yqgl_gwtz model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_gwtz model) { return ModelSql.Update(Table, model, "gwtzid"); }
    }
}

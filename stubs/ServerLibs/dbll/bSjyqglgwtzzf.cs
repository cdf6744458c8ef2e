// Stand-in for the maker's dbll.bSjyqglgwtzzf: high-risk ledger follow-ups (table sj_yqgl_gwtz_zf of the Fnbj database, key zfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqglgwtzzf
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_zf"; } }

        public static sj_yqgl_gwtz_zf GetModel(string zfid) { return ModelSql.Get<sj_yqgl_gwtz_zf>(Table, "zfid", zfid); }
        public static string AddSql(sj_yqgl_gwtz_zf model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_gwtz_zf model) { return ModelSql.Update(Table, model, "zfid"); }
    }
}

// Stand-in for the maker's dbll.bSjyqglgwtzgwys: factors of the high-risk ledger (table sj_yqgl_gwtz_gwys of the Fnbj database, key gwysid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqglgwtzgwys
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys"; } }

        public static sj_yqgl_gwtz_gwys GetModel(string gwysid) { return ModelSql.Get<sj_yqgl_gwtz_gwys>(Table, "gwysid", gwysid); }
        public static string AddSql(sj_yqgl_gwtz_gwys model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_gwtz_gwys model) { return ModelSql.Update(Table, model, "gwysid"); }
    }
}

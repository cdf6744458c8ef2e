// Stand-in for the maker's dbll.bSjxsechfs: newborn postpartum visits (table sj_xse_chfs of the Etbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjxsechfs
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_xse_chfs"; } }

        public static sj_xse_chfs GetModel(string sjid) { return ModelSql.Get<sj_xse_chfs>(Table, "sjid", sjid); }
        public static string AddSql(sj_xse_chfs model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_xse_chfs model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

// Stand-in for the maker's dbll.bSjycfchfscffs: postpartum visits (table sj_ycf_chfs_cffs of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfchfscffs
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs"; } }

        public static sj_ycf_chfs_cffs GetModel(string sjid) { return ModelSql.Get<sj_ycf_chfs_cffs>(Table, "sjid", sjid); }
        public static string AddSql(sj_ycf_chfs_cffs model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_chfs_cffs model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

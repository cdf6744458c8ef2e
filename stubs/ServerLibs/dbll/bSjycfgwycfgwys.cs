// Stand-in for the maker's dbll.bSjycfgwycfgwys: factors of high-risk cases (table sj_ycf_gwycf_gwys of the Fnbj database, key gwycfysid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfgwycfgwys
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_gwys"; } }

        public static sj_ycf_gwycf_gwys GetModel(string gwycfysid) { return ModelSql.Get<sj_ycf_gwycf_gwys>(Table, "gwycfysid", gwycfysid); }
        public static string AddSql(sj_ycf_gwycf_gwys model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_gwycf_gwys model) { return ModelSql.Update(Table, model, "gwycfysid"); }
    }
}

// Stand-in for the maker's dbll.bSjycfgwycf: high-risk cases (table sj_ycf_gwycf of the Fnbj database, key gwycfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfgwycf
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf"; } }

        public static sj_ycf_gwycf GetModel(string gwycfid) { return ModelSql.Get<sj_ycf_gwycf>(Table, "gwycfid", gwycfid); }
        public static sj_ycf_gwycf GetModel(string gwycfid, string dataBaseName) { return ModelSql.Get<sj_ycf_gwycf>(dataBaseName + ".dbo.sj_ycf_gwycf", "gwycfid", gwycfid); }
        public static string AddSql(sj_ycf_gwycf model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_gwycf model) { return ModelSql.Update(Table, model, "gwycfid"); }
    }
}

// Stand-in for the maker's dbll.bDmycfgwys17: high-risk factors (2017 list) (table dm_ycf_gwys17 of the Fnbj database, key gwid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmycfgwys17
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys17"; } }

        public static dm_ycf_gwys17 GetModel(string gwid) { return ModelSql.Get<dm_ycf_gwys17>(Table, "gwid", gwid); }
    }
}

// Stand-in for the maker's dbll.bDmycfgwysfsfj: high-risk factor tree (table dm_ycf_gwys_fsfj of the Fnbj database, key dm).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmycfgwysfsfj
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj"; } }

        public static dm_ycf_gwys_fsfj GetModel(string dm) { return ModelSql.Get<dm_ycf_gwys_fsfj>(Table, "dm", dm); }
    }
}

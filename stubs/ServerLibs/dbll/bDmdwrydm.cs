// Stand-in for the maker's dbll.bDmdwrydm: staff members (table dm_dw_rydm of the Dm database, key ryid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmdwrydm
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_dw_rydm"; } }

        public static dm_dw_rydm GetModel(string ryid) { return ModelSql.Get<dm_dw_rydm>(Table, "ryid", ryid); }
    }
}

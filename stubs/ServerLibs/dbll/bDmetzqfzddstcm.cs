// Stand-in for the maker's dbll.bDmetzqfzddstcm: the DDST items (table dm_etzqfz_ddstcm of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmetzqfzddstcm
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm"; } }

        public static dm_etzqfz_ddstcm GetModel(string sjid) { return ModelSql.Get<dm_etzqfz_ddstcm>(Table, "sjid", sjid); }
    }
}

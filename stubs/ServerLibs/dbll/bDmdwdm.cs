// Stand-in for the maker's dbll.bDmdwdm: units (table dm_dwdm of the code database, key dwid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmdwdm
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_dwdm"; } }

        public static dm_dwdm GetModel(string dwid) { return ModelSql.Get<dm_dwdm>(Table, "dwid", dwid); }
    }
}

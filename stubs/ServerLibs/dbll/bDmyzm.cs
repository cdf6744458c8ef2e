// Stand-in for the maker's dbll.bDmyzm: SMS verification codes (table dm_yzm of the code database, one row per phone number yhdm).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmyzm
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_yzm"; } }

        public static string InsertUpdateSqlForValue(dm_yzm model) { return ModelSql.InsertUpdate(Table, model, "yhdm"); }
    }
}

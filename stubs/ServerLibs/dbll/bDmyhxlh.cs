// Stand-in for the maker's dbll.bDmyhxlh: the units' serial-number records (table dm_yh_xlh of the code database, key xlhid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmyhxlh
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_yh_xlh"; } }

        public static dm_yh_xlh GetModel(string xlhid) { return ModelSql.Get<dm_yh_xlh>(Table, "xlhid", xlhid); }
    }
}

// Stand-in for the maker's dbll.bDmqxglczy: operators (table dm_qxgl_czy of the code database, key czyid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmqxglczy
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy"; } }

        public static dm_qxgl_czy GetModel(string czyid) { return ModelSql.Get<dm_qxgl_czy>(Table, "czyid", czyid); }
    }
}

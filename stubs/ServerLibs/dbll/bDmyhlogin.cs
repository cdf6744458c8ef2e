// Stand-in for the maker's dbll.bDmyhlogin: the login state of a user on a unit (table dm_yh_login of the code database, key dwid + czyid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmyhlogin
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_yh_login"; } }

        public static dm_yh_login GetModel(string dwid, string czyid) { return ModelSql.Get<dm_yh_login>(Table, "dwid", dwid, "czyid", czyid); }
        public static string InsertUpdateSqlForValue(dm_yh_login model) { return ModelSql.InsertUpdate(Table, model, "dwid", "czyid"); }
    }
}

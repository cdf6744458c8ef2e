// Stand-in for the maker's dbll.bRzyhlogin: the login log (table rz_yh_login of the code database, key sjid, given a new id when empty).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bRzyhlogin
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.rz_yh_login"; } }

        public static string AddSql(rz_yh_login model)
        {
            if (string.IsNullOrEmpty(model.sjid)) model.sjid = JImportData.GetTableid(model.dwid);
            return ModelSql.Insert(Table, model);
        }
    }
}

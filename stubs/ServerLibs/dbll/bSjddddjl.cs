// Stand-in for the maker's dbll.bSjddddjl: supervision records (table sj_dd_ddjl of the Fnbj database, key ddid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjddddjl
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_dd_ddjl"; } }

        public static sj_dd_ddjl GetModel(string ddid) { return ModelSql.Get<sj_dd_ddjl>(Table, "ddid", ddid); }
        public static string AddSql(sj_dd_ddjl model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_dd_ddjl model) { return ModelSql.Update(Table, model, "ddid"); }
    }
}

// Stand-in for the maker's dbll.bSjfnbjjbzl: women's health base records (table sj_fnbj_jbzl of the maternal-care database, key grid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjfnbjjbzl
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_fnbj_jbzl"; } }

        public static sj_fnbj_jbzl GetModel(string grid) { return ModelSql.Get<sj_fnbj_jbzl>(Table, "grid", grid); }
    }
}

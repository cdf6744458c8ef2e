// Stand-in for the maker's dbsql.Sjtykxx: SQL text of table sj_ty_kxx of the child-care database (key kxxid) and the row read by its key (null when none).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjtykxx
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx"; } }

        /// <summary>The card of type klx of person grid; yx: only a card in use (not cancelled, zxk=0).</summary>
        public static sj_ty_kxx GetModel(string grid, string klx, bool yx)
        {
            return yx ? ModelSql.Get<sj_ty_kxx>(Table, "grid", grid, "klx", klx, "zt", 0, "zxk", false) : ModelSql.Get<sj_ty_kxx>(Table, "grid", grid, "klx", klx);
        }
        public static string AddSql(sj_ty_kxx model) { return ModelSql.Insert(Table, model); }
    }
}

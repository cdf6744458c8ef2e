// Stand-in for the maker's dbll.bSjtykxx: health cards, read by the card holder (table sj_ty_kxx of the child-care database, key grid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjtykxx
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx"; } }

        public static sj_ty_kxx GetModel(string grid) { return ModelSql.Get<sj_ty_kxx>(Table, "grid", grid); }
        public static string AddSql(sj_ty_kxx model) { return ModelSql.Insert(Table, model); }
    }
}

// Stand-in for the maker's dbll.bSjtyjcyy: appointments at primary hospitals (table sj_ty_jcyy of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjtyjcyy
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_ty_jcyy"; } }

        public static sj_ty_jcyy GetModel(string sjid) { return ModelSql.Get<sj_ty_jcyy>(Table, "sjid", sjid); }
        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Add(sj_ty_jcyy model) { return DbHelper.ExecuteSql(ModelSql.Insert(Table, model)) > 0; }
    }
}

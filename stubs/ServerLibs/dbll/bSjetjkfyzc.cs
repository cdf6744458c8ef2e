// Stand-in for the maker's dbll.bSjetjkfyzc: growth evaluations (table sj_etjk_fyzc of the child-care database, key tjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetjkfyzc
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etjk_fyzc"; } }

        public static sj_etjk_fyzc GetModel(string tjid) { return ModelSql.Get<sj_etjk_fyzc>(Table, "tjid", tjid); }
        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Add(sj_etjk_fyzc model) { return DbHelper.ExecuteSql(ModelSql.Insert(Table, model)) > 0; }
    }
}

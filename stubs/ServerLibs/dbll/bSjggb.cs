// Stand-in for the maker's dbll.bSjggb: notices (table sj_ggb of the common database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjggb
    {
        private static string Table { get { return DbHelper._DataBaseComm + ".dbo.sj_ggb"; } }

        public static sj_ggb GetModel(string sjid) { return ModelSql.Get<sj_ggb>(Table, "sjid", sjid); }
        public static void Add(sj_ggb model) { DbHelper.ExecuteSql(ModelSql.Insert(Table, model)); }
    }
}

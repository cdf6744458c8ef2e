// Stand-in for the maker's dbsql.Sjetslsc: SQL text of table sj_et_slsc of the child-care database (key scid) and the row read by its key (null when none).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjetslsc
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_et_slsc"; } }

        public static sj_et_slsc GetModel(string scid) { return ModelSql.Get<sj_et_slsc>(Table, "scid", scid); }
        public static string AddSql(sj_et_slsc model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_et_slsc model) { return ModelSql.Update(Table, model, "scid"); }
    }
}

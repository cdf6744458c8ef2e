// Stand-in for the maker's dbsql.Sjetxse: SQL text of the newborn records (table sj_et_xse of the child-care database, key
// etid) and the record read by its key (null when no row comes back).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjetxse
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_et_xse"; } }

        public static sj_et_xse GetModel(string etid) { return ModelSql.Get<sj_et_xse>(Table, "etid", etid); }
        public static string AddSql(sj_et_xse model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_et_xse model) { return ModelSql.Update(Table, model, "etid"); }
    }
}

// Stand-in for the maker's dbll.bSjetxse: newborn records (table sj_et_xse of the child-care database, key etid), the
// same rows and SQL text as dbsql.Sjetxse.
using db;

namespace dbll
{
    public static partial class bSjetxse
    {
        public static sj_et_xse GetModel(string etid) { return dbsql.Sjetxse.GetModel(etid); }
        public static string AddSql(sj_et_xse model) { return dbsql.Sjetxse.AddSql(model); }
        public static string UpdateSql(sj_et_xse model) { return dbsql.Sjetxse.UpdateSql(model); }
    }
}

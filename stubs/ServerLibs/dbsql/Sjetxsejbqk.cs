// Stand-in for the maker's dbsql.Sjetxsejbqk: a newborn's birth details (table sj_et_xse_jbqk of the child-care database,
// key etid), the same rows and SQL text as dbll.bSjetxsejbqk.
using db;
using dbll;

namespace dbsql
{
    public static partial class Sjetxsejbqk
    {
        public static sj_et_xse_jbqk GetModel(string etid) { return bSjetxsejbqk.GetModel(etid); }
        public static string AddSql(sj_et_xse_jbqk model) { return bSjetxsejbqk.AddSql(model); }
    }
}

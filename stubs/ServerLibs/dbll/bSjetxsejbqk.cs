// Stand-in for the maker's dbll.bSjetxsejbqk: a newborn's birth details (table sj_et_xse_jbqk of the child-care database, key etid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetxsejbqk
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk"; } }

        public static sj_et_xse_jbqk GetModel(string etid) { return ModelSql.Get<sj_et_xse_jbqk>(Table, "etid", etid); }
        public static string AddSql(sj_et_xse_jbqk model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_et_xse_jbqk model) { return ModelSql.Update(Table, model, "etid"); }
    }
}

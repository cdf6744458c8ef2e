// Stand-in for the maker's dbsql.Sjetbjjbzl: SQL text of the child-care basic records (table sj_etbj_jbzl of the
// child-care database, key etid) and the record read by its key (null when no row comes back).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjetbjjbzl
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl"; } }

        public static sj_etbj_jbzl GetModel(string etid) { return ModelSql.Get<sj_etbj_jbzl>(Table, "etid", etid); }
        public static string AddSql(sj_etbj_jbzl model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_etbj_jbzl model) { return ModelSql.Update(Table, model, "etid"); }
    }
}

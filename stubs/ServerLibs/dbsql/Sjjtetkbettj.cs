// Stand-in for the maker's dbsql.Sjjtetkbettj: SQL text of table sj_jtet_kb_ettj of the child-care database (key sjid) and the row read by its key (null when none).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjjtetkbettj
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj"; } }

        public static sj_jtet_kb_ettj GetModel(string sjid) { return ModelSql.Get<sj_jtet_kb_ettj>(Table, "sjid", sjid); }
        public static string AddSqlForValue(sj_jtet_kb_ettj model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_jtet_kb_ettj model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

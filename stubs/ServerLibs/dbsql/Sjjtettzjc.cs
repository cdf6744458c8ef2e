// Stand-in for the maker's dbsql.Sjjtettzjc: SQL text of table sj_jtet_tzjc of the child-care database (key jcid) and the row read by its key (null when none).
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Sjjtettzjc
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc"; } }

        public static sj_jtet_tzjc GetModel(string jcid) { return ModelSql.Get<sj_jtet_tzjc>(Table, "jcid", jcid); }
        public static string AddSqlForValue(sj_jtet_tzjc model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(sj_jtet_tzjc model) { return ModelSql.Update(Table, model, "jcid"); }
    }
}

// Stand-in for the maker's dbll.bSjyqglxj: early-risk follow-ups (table sj_yqgl_xj of the Fnbj database, key xjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqglxj
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_xj"; } }

        public static sj_yqgl_xj GetModel(string xjid) { return ModelSql.Get<sj_yqgl_xj>(Table, "xjid", xjid); }
        public static string AddSql(sj_yqgl_xj model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_xj model) { return ModelSql.Update(Table, model, "xjid"); }
    }
}

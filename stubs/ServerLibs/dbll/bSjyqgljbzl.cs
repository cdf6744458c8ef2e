// Stand-in for the maker's dbll.bSjyqgljbzl: pregnancy ledger records (table sj_yqgl_jbzl of the maternal-care database, key ycfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjyqgljbzl
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl"; } }

        public static sj_yqgl_jbzl GetModel(string ycfid) { return ModelSql.Get<sj_yqgl_jbzl>(Table, "ycfid", ycfid); }
        public static string AddSql(sj_yqgl_jbzl model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_yqgl_jbzl model) { return ModelSql.Update(Table, model, "ycfid"); }
        public static void Add(sj_yqgl_jbzl model) { DbHelper.ExecuteSql(AddSql(model)); }
        public static void Update(sj_yqgl_jbzl model) { DbHelper.ExecuteSql(UpdateSql(model)); }
    }
}

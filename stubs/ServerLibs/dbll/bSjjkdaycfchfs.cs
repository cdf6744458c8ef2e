// Stand-in for the maker's dbll.bSjjkdaycfchfs: postpartum-visit archive (table sj_jkda_ycf_chfs of the Jkda database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaycfchfs
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_chfs"; } }

        public static sj_jkda_ycf_chfs GetModel(string sjid) { return ModelSql.Get<sj_jkda_ycf_chfs>(Table, "sjid", sjid); }
        public static string AddSql(sj_jkda_ycf_chfs model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_jkda_ycf_chfs model) { return ModelSql.Update(Table, model, "sjid"); }
        public static object GetZlwzl(sj_jkda_ycf_chfs model) { return ModelSql.Completeness(model); }
    
    }
}

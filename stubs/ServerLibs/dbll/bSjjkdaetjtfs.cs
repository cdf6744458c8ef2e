// Stand-in for the maker's dbll.bSjjkdaetjtfs: child home-visit archive (table sj_jkda_et_jtfs of the Jkda database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaetjtfs
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_et_jtfs"; } }

        public static sj_jkda_et_jtfs GetModel(string sjid) { return ModelSql.Get<sj_jkda_et_jtfs>(Table, "sjid", sjid); }
        public static string AddSql(sj_jkda_et_jtfs model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_jkda_et_jtfs model) { return ModelSql.Update(Table, model, "sjid"); }
        public static object GetZlwzl(sj_jkda_et_jtfs model, sj_jkda_et_dasy sy) { return ModelSql.Completeness(model, sy); }
    
    }
}

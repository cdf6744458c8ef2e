// Stand-in for the maker's dbll.bSjjkdaycfsfb2: prenatal follow-up archive (table sj_jkda_ycf_sfb2 of the Jkda database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjjkdaycfsfb2
    {
        private static string Table { get { return DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_sfb2"; } }

        public static sj_jkda_ycf_sfb2 GetModel(string sjid) { return ModelSql.Get<sj_jkda_ycf_sfb2>(Table, "sjid", sjid); }
        public static string AddSql(sj_jkda_ycf_sfb2 model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_jkda_ycf_sfb2 model) { return ModelSql.Update(Table, model, "sjid"); }
        public static object GetZlwzl(sj_jkda_ycf_sfb2 model) { return ModelSql.Completeness(model); }
    
    }
}

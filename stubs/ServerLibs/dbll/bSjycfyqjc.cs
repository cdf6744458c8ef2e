// Stand-in for the maker's dbll.bSjycfyqjc: prenatal checkups (table sj_ycf_yqjc of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfyqjc
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yqjc"; } }

        public static sj_ycf_yqjc GetModel(string sjid) { return ModelSql.Get<sj_ycf_yqjc>(Table, "sjid", sjid); }
        public static sj_ycf_yqjc GetModel(string sjid, string dataBaseName) { return ModelSql.Get<sj_ycf_yqjc>(dataBaseName + ".dbo.sj_ycf_yqjc", "sjid", sjid); }
        public static string AddSql(sj_ycf_yqjc model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_yqjc model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

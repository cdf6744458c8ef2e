// Stand-in for the maker's dbll.bSjycfjbzl: pregnant women's base records (table sj_ycf_jbzl of the maternal-care database, key ycfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfjbzl
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl"; } }

        public static sj_ycf_jbzl GetModel(string ycfid) { return ModelSql.Get<sj_ycf_jbzl>(Table, "ycfid", ycfid); }
        public static string UpdateSql(sj_ycf_jbzl model) { return ModelSql.Update(Table, model, "ycfid"); }

        public static sj_ycf_jbzl GetModel(string ycfid, string dataBaseName) { return ModelSql.Get<sj_ycf_jbzl>(dataBaseName + ".dbo.sj_ycf_jbzl", "ycfid", ycfid); }
    }
}

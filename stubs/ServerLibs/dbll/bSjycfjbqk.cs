// Stand-in for the maker's dbll.bSjycfjbqk: maternal basic facts (table sj_ycf_jbqk of the Fnbj database, key ycfid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfjbqk
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbqk"; } }

        public static sj_ycf_jbqk GetModelByYcfid(string ycfid) { return ModelSql.Get<sj_ycf_jbqk>(Table, "ycfid", ycfid); }
        public static string UpdateSql(sj_ycf_jbqk model) { return ModelSql.Update(Table, model, "ycfid"); }
    }
}

// Stand-in for the maker's dbll.bSjycfyytz: maternal appointment notices (table sj_ycf_yytz of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfyytz
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz"; } }

        public static sj_ycf_yytz GetModel(string sjid) { return ModelSql.Get<sj_ycf_yytz>(Table, "sjid", sjid); }
        public static string AddSql(sj_ycf_yytz model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_ycf_yytz model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

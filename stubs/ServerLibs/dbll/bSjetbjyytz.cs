// Stand-in for the maker's dbll.bSjetbjyytz: child appointment notices (table sj_etbj_yytz of the Etbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjyytz
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_yytz"; } }

        public static sj_etbj_yytz GetModel(string sjid) { return ModelSql.Get<sj_etbj_yytz>(Table, "sjid", sjid); }
        public static string AddSql(sj_etbj_yytz model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_etbj_yytz model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

// Stand-in for the maker's dbll.bSjetbjgwezasfjl: follow-ups of high-risk children (table sj_etbj_gweza_sfjl of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjgwezasfjl
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl"; } }

        public static sj_etbj_gweza_sfjl GetModel(string sjid) { return ModelSql.Get<sj_etbj_gweza_sfjl>(Table, "sjid", sjid); }
        public static string AddSql(sj_etbj_gweza_sfjl model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_etbj_gweza_sfjl model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

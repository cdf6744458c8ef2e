// Stand-in for the maker's dbll.bSjetbjgwezagwys: risk factors of high-risk children (table sj_etbj_gweza_gwys of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjgwezagwys
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_gwys"; } }

        public static sj_etbj_gweza_gwys GetModel(string sjid) { return ModelSql.Get<sj_etbj_gweza_gwys>(Table, "sjid", sjid); }
        public static string AddSql(sj_etbj_gweza_gwys model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(sj_etbj_gweza_gwys model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

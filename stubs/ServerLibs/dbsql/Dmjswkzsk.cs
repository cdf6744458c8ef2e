// Stand-in for the maker's dbsql.Dmjswkzsk: knowledge articles (table dm_jswk_zsk of the knowledge-base database, key zsid): rows read by key (null when none) and their SQL text.
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Dmjswkzsk
    {
        private static string Table { get { return DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsk"; } }

        public static dm_jswk_zsk GetModel(string zsid) { return ModelSql.Get<dm_jswk_zsk>(Table, "zsid", zsid); }
        public static string AddSqlForValue(dm_jswk_zsk model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSqlForValue(dm_jswk_zsk model) { return ModelSql.Update(Table, model, "zsid"); }
    }
}

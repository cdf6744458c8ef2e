// Stand-in for the maker's dbll.bSjetbjzzdjetzlfz: results of single DDST items (table sj_etbj_zzdj_etzlfz of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjzzdjetzlfz
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz"; } }

        public static sj_etbj_zzdj_etzlfz GetModel(string sjid) { return ModelSql.Get<sj_etbj_zzdj_etzlfz>(Table, "sjid", sjid); }
        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Add(sj_etbj_zzdj_etzlfz model) { return DbHelper.ExecuteSql(ModelSql.Insert(Table, model)) > 0; }
        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Update(sj_etbj_zzdj_etzlfz model) { return DbHelper.ExecuteSql(ModelSql.Update(Table, model, "sjid")) > 0; }
    }
}

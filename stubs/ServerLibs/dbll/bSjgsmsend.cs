// Stand-in for the maker's dbll.bSjgsmsend: SMS queue (table sj_gsm_send of the Dm database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjgsmsend
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.sj_gsm_send"; } }

        public static string AddSql(sj_gsm_send model) { return ModelSql.Insert(Table, model); }
    }
}

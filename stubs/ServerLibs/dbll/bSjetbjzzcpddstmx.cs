// Stand-in for the maker's dbll.bSjetbjzzcpddstmx: the items of a DDST screening (table sj_etbj_zzcp_ddstmx of the child-care database, key mxid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetbjzzcpddstmx
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzcp_ddstmx"; } }

        public static string AddSql(sj_etbj_zzcp_ddstmx model) { return ModelSql.Insert(Table, model); }
    }
}

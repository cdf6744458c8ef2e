// Stand-in for the maker's dbll.bRzbbsh: report reviews (table rz_bb_sh of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bRzbbsh
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.rz_bb_sh"; } }

        public static rz_bb_sh GetModel(string sjid) { return ModelSql.Get<rz_bb_sh>(Table, "sjid", sjid); }
        public static string UpdateSql(rz_bb_sh model) { return ModelSql.Update(Table, model, "sjid"); }
    }
}

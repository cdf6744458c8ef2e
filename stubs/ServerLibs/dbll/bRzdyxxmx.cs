// Stand-in for the maker's dbll.bRzdyxxmx: supervision event details (table rz_dy_xx_mx of the Fnbj database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bRzdyxxmx
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx_mx"; } }

        public static rz_dy_xx_mx GetModel(string sjid) { return ModelSql.Get<rz_dy_xx_mx>(Table, "sjid", sjid); }
    }
}

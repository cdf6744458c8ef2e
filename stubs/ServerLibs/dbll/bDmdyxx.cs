// Stand-in for the maker's dbll.bDmdyxx: subscriptions to records (table dm_dyxx of the maternal-care database, where the handlers look them up).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmdyxx
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.dm_dyxx"; } }

        /// <summary>The INSERT text of one subscription.</summary>
        public static string Add(dm_dyxx model) { return ModelSql.Insert(Table, model); }
    }
}

// Stand-in for the maker's dbll.bDmxzdq: regions (table dm_xzdq of the Dm database, key xzdqid).
using db;
using JDBGeneral;
using JGeneral;

namespace dbll
{
    public static partial class bDmxzdq
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_xzdq"; } }

        public static dm_xzdq GetModel(string xzdqid) { return ModelSql.Get<dm_xzdq>(Table, "xzdqid", xzdqid); }

        /// <summary>The region id without its trailing zero levels (530100 -> 5301); null stays null.</summary>
        public static string GetShortDqid(string dqid) { return dqid == null ? null : dqid.ShorDqid(); }
    }
}

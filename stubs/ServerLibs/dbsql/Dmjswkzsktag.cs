// Stand-in for the maker's dbsql.Dmjswkzsktag: the tags of knowledge articles (table dm_jswk_zsktag of the knowledge-base database, key zsid + tagid): rows read by key (null when none) and their SQL text.
using db;
using dbll;
using JDBGeneral;

namespace dbsql
{
    public static partial class Dmjswkzsktag
    {
        private static string Table { get { return DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag"; } }

        public static bool IfExists(string zsid, string tagid) { return ModelSql.Get<dm_jswk_zsktag>(Table, "zsid", zsid, "tagid", tagid) != null; }
        public static string Add(dm_jswk_zsktag model) { return ModelSql.Insert(Table, model); }
    }
}

// Stand-in for the maker's dbll.bDmxtsz: the run-time settings of a region (table dm_xtsz of the code database, one row
// per setting code dm and region dqid, the value in dqz).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmxtsz
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_xtsz"; } }

        /// <summary>The setting of that code for the region; null when it is not set.</summary>
        public static dm_xtsz GetModel(string dm, string dqid) { return ModelSql.Get<dm_xtsz>(Table, "dm", dm, "dqid", dqid); }

        /// <summary>Whether the setting is switched on (its value "true" in any case); false when it is not set.</summary>
        public static bool GetBoolDqz(string dm, string dqid)
        {
            dm_xtsz model = GetModel(dm, dqid);
            bool on;
            return model != null && bool.TryParse(model.dqz, out on) && on;
        }
    }
}

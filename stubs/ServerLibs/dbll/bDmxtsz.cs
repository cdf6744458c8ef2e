// Stand-in for the maker's dbll.bDmxtsz: the run-time settings of a region (table dm_xtsz of the code database, one row
// per setting code dm and region dqid, the value in dqz). A code with no row takes its value from the appSettings of
// web.config (key = the code), where the settings the handlers' constructors read are shipped.
using System.Configuration;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmxtsz
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_xtsz"; } }

        /// <summary>The setting of that code for the region, else the web.config one; null when neither is set.</summary>
        public static dm_xtsz GetModel(string dm, string dqid)
        {
            string dqz = ConfigurationManager.AppSettings[dm];
            return ModelSql.Get<dm_xtsz>(Table, "dm", dm, "dqid", dqid) ?? (dqz == null ? null : new dm_xtsz { dqz = dqz });
        }

        /// <summary>Whether the setting is switched on (its value "true" in any case); false when it is not set.</summary>
        public static bool GetBoolDqz(string dm, string dqid)
        {
            dm_xtsz model = GetModel(dm, dqid);
            bool on;
            return model != null && bool.TryParse(model.dqz, out on) && on;
        }
    }
}

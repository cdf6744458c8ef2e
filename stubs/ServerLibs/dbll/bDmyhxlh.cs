// Stand-in for the maker's dbll.bDmyhxlh: the units' serial-number records (table dm_yh_xlh of the code database, key xlhid)
// and the region a unit is registered for.
using System;
using System.Collections.Generic;
using System.Configuration;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmyhxlh
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_yh_xlh"; } }

        public static dm_yh_xlh GetModel(string xlhid) { return ModelSql.Get<dm_yh_xlh>(Table, "xlhid", xlhid); }

        /// <summary>The region the operator's unit is registered for; the server's region (web.config xzdqid, else 530100) when there is no record.</summary>
        public static string GetReDqid(loginCzy Czy)
        {
            object dqid = Czy == null ? null : DbHelper.GetSingle("select top 1 dqid from " + Table + " where dwid=@dwid", new Dictionary<string, object> { { "@dwid", Czy.dwid ?? "" } });
            string config = ConfigurationManager.AppSettings["xzdqid"];
            return dqid != null && !(dqid is DBNull) ? dqid.ToString() : string.IsNullOrEmpty(config) ? "530100" : config;
        }
    }
}

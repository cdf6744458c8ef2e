// Stand-in for the maker's dbll.bDmappupdate: when each code table the app keeps was last changed (table dm_app_update of the code database, key dxlb + bm).
using System;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmappupdate
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_app_update"; } }

        public static dm_app_update GetModel(string dxlb, string bm) { return ModelSql.Get<dm_app_update>(Table, "dxlb", dxlb, "bm", bm); }

        /// <summary>The table's last change; DateTime.MinValue when it has no record.</summary>
        public static DateTime GetLastModified(string dxlb, string bm)
        {
            dm_app_update model = GetModel(dxlb, bm);
            return model == null ? DateTime.MinValue : model.last_modified;
        }
    }
}

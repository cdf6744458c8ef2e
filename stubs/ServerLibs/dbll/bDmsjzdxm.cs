// Stand-in for the maker's dbll.bDmsjzdxm: data-dictionary items (table dm_sjzd_zdxm of the code database). The SQL is ours: values travel as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using db;
using JDBGeneral;
using JGeneral;

namespace dbll
{
    public static partial class bDmsjzdxm
    {
        /// <summary>The names of the dictionary items whose codes are listed (comma-separated) in codes, joined by commas.</summary>
        public static string GetMuSjzdZdxmMc(string codes)
        {
            string[] dms = JString.SplitString(codes, ",");
            if (dms.Length == 0) return string.Empty;
            Dictionary<string, object> ps = new Dictionary<string, object>();
            for (int i = 0; i < dms.Length; i++) ps["@p" + i] = dms[i].Trim();
            DataTable dt = DbHelper.Query("select mc from " + DbHelper._DataBaseDm + ".dbo.dm_sjzd_zdxm where zt=0 and dm in (" + string.Join(",", ps.Keys) + ")", ps).Tables[0];
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
        }
    }
}

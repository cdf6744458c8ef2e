// Stand-in for the maker's dbll.bSjycfjc: the contacts of a unit for a maternal check. The SQL is ours: values travel as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfjc
    {
        /// <summary>The contacts (js_czyid, js_czyxm, js_dwid, js_dwmc) of unit dwid holding role js.</summary>
        public static bool GetYcfJc(object dwid, string js, out DataTable jc)
        {
            jc = null;
            return ModelSql.Fill(Contacts("dwdm.dwid=@dwid and exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyjs js where js.czyid=czy.czyid and js.jsid=@js)"),
                new Dictionary<string, object> { { "@dwid", Convert.ToString(dwid) }, { "@js", js ?? "" } }, ref jc);
        }

        internal static string Contacts(string where)
        {
            return ModelSql.CzySelect("czy.czyid as js_czyid,rydm.xm as js_czyxm,dwdm.dwid as js_dwid,dwdm.mc as js_dwmc", "", where);
        }
    }
}

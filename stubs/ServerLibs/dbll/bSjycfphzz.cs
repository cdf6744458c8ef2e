// Stand-in for the maker's dbll.bSjycfphzz: contacts of the units in a woman's open referrals (table sj_ycf_phzz). The SQL is ours: values travel as parameters.
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfphzz
    {
        /// <summary>The contacts of the units taking part in the woman's open referrals (sj_ycf_phzz).</summary>
        public static bool GetORYcfPhZzFzr(string ycfid, out DataTable jc)
        {
            jc = null;
            return ModelSql.Fill(bSjycfjc.Contacts("dwdm.dwid in (select zz.zrdwid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_phzz zz where zz.zt=0 and zz.ycfid=@ycfid)"),
                new Dictionary<string, object> { { "@ycfid", ycfid ?? "" } }, ref jc);
        }
    }
}

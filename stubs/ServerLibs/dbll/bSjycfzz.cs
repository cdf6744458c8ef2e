// Stand-in for the maker's dbll.bSjycfzz: contacts of the units receiving a woman's open referrals (table sj_ycf_zz). The SQL is ours: values travel as parameters.
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjycfzz
    {
        /// <summary>The contacts of the units receiving the woman's open referrals (sj_ycf_zz).</summary>
        public static DataTable GetORYcfZzFzr(string ycfid)
        {
            DataTable dt = null;
            ModelSql.Fill(bSjycfjc.Contacts("dwdm.dwid in (select zz.zrdwid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_zz zz where zz.zt=0 and zz.ycfid=@ycfid)"),
                new Dictionary<string, object> { { "@ycfid", ycfid ?? "" } }, ref dt);
            return dt;
        }
    }
}

// Stand-in for the maker's data model db.sj_ky (one row of table sj_ky): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ky
    {
        public string add_mc { get; set; }
        public string app_ip { get; set; }
        public string dfid { get; set; }
        public bool fqr_wo { get; set; }
        public string lbmc { get; set; }
        public string ms { get; set; }
        public bool qx { get; set; }
        public bool qx_kyq_bkt { get; set; }
        public bool qx_kyq_brtk { get; set; }
        public bool qx_rz_bkt { get; set; }
        public bool qx_rz_brtk { get; set; }
        public bool qx_xc_bkt { get; set; }
        public bool qx_xc_brtk { get; set; }
        public bool qx_yeq_bkt { get; set; }
        public bool qx_yeq_brtk { get; set; }
        public bool qx_ymb_bkt { get; set; }
        public bool qx_ymb_brtk { get; set; }
        public string sjid { get; set; }
        public DateTime sqrq { get; set; }
        public bool tg { get; set; }
        public string userid { get; set; }
        public string ymc { get; set; }
        public bool yz { get; set; }
        public DateTime yzrq { get; set; }
        public string yzxx { get; set; }
        public int zt { get; set; }
    }
}

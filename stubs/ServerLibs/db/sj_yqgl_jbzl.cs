// Stand-in for the maker's data model db.sj_yqgl_jbzl (one row of table sj_yqgl_jbzl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_jbzl
    {
        public string bz { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime csrq { get; set; }
        public string dwid { get; set; }
        public bool gl { get; set; }
        public DateTime gl_rq { get; set; }
        public bool gl_zz { get; set; }
        public DateTime gl_zz_rq { get; set; }
        public string gl_zz_yy { get; set; }
        public string gl_zz_zzr { get; set; }
        public string gldw { get; set; }
        public string gldwid { get; set; }
        public string glys { get; set; }
        public bool gwyq { get; set; }
        public string gxczyid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public bool hk_bcun { get; set; }
        public bool hk_bsheng { get; set; }
        public bool hk_bshi { get; set; }
        public bool hk_bxian { get; set; }
        public bool hk_bxiang { get; set; }
        public bool hk_gw { get; set; }
        public bool hk_wsheng { get; set; }
        public string hkdz_dqfhmc { get; set; }
        public string hkdz_dqid { get; set; }
        public string hkdz_mx { get; set; }
        public string img { get; set; }
        public bool jd { get; set; }
        public string jdm { get; set; }
        public string jdys { get; set; }
        public string jdyy { get; set; }
        public string jtzz_dqfhmc { get; set; }
        public string jtzz_dqid { get; set; }
        public string jtzz_mx { get; set; }
        public string lxdh { get; set; }
        public DateTime mcyj { get; set; }
        public byte nl { get; set; }
        public bool qr { get; set; }
        public string qr_dwmc { get; set; }
        public DateTime qr_sj { get; set; }
        public string qr_ys { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sfz_hm { get; set; }
        public string sjzd { get; set; }
        public string xm { get; set; }
        public string ycfid { get; set; }
        public DateTime ycq { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public byte zt { get; set; }
    }
}

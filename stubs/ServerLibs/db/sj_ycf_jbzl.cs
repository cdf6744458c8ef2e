// Stand-in for the maker's data model db.sj_ycf_jbzl (one row of table sj_ycf_jbzl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_jbzl
    {
        public string bz { get; set; }
        public byte cc { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime csrq { get; set; }
        public string dwid { get; set; }
        public string grid { get; set; }
        public string gsd_dqfhmc { get; set; }
        public string gsd_dqid { get; set; }
        public string gsdwid { get; set; }
        public string gsdwmc { get; set; }
        public bool gwycf { get; set; }
        public string gzdw { get; set; }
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
        public bool ja { get; set; }
        public DateTime ja_sj { get; set; }
        public string ja_yy { get; set; }
        public string jdm { get; set; }
        public DateTime jdrq { get; set; }
        public string jdys { get; set; }
        public string jdyy { get; set; }
        public string jdyz { get; set; }
        public int jdyz2 { get; set; }
        public string jqid { get; set; }
        public string jtzz_dqfhmc { get; set; }
        public string jtzz_dqid { get; set; }
        public string jtzz_mx { get; set; }
        public string lxdh { get; set; }
        public string lxdh_ar { get; set; }
        public DateTime mcyj { get; set; }
        public string mz { get; set; }
        public byte nl { get; set; }
        public string pycf { get; set; }
        public string sfz_hm { get; set; }
        public string xm { get; set; }
        public byte yc { get; set; }
        public string ycfbh { get; set; }
        public bool ycfbj_jd_ckdj { get; set; }
        public string ycfid { get; set; }
        public bool ycfsw { get; set; }
        public DateTime ycfsw_sj { get; set; }
        public DateTime ycq { get; set; }
        public string zc { get; set; }
        public string zy { get; set; }
    }
}

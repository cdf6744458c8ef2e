// Stand-in for the maker's data model db.sj_jkda_ycf_dasy (one row of table sj_jkda_ycf_dasy): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_ycf_dasy
    {
        public object ar_csrq { get; set; }
        public object ar_lxdh { get; set; }
        public object ar_xm { get; set; }
        public object ar_zy { get; set; }
        public DateTime bbh { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime csrq { get; set; }
        public string dwid { get; set; }
        public string grid { get; set; }
        public object gsd_dqfhmc { get; set; }
        public string gsd_dqid { get; set; }
        public string gsdwid { get; set; }
        public string gsdwmc { get; set; }
        public string hkdz_dqfhmc { get; set; }
        public string hkdz_dqid { get; set; }
        public string hkdz_xzdqid { get; set; }
        public bool ja { get; set; }
        public string jddw { get; set; }
        public DateTime jdrq { get; set; }
        public object jqid { get; set; }
        public string jtzz_dqfhmc { get; set; }
        public string jtzz_dqid { get; set; }
        public string jtzz_mx { get; set; }
        public string jtzz_xzdqid { get; set; }
        public DateTime last_modified { get; set; }
        public string lxdh { get; set; }
        public string sfz_hm { get; set; }
        public bool sy_ysc { get; set; }
        public string xm { get; set; }
        public string ycfid { get; set; }
        public string yz { get; set; }
        public object zc { get; set; }
        public byte zt { get; set; }
        public object zy { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_et_xse (one row of table sj_et_xse): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_et_xse
    {
        public string cfts { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime csrq { get; set; }
        public string cxfl { get; set; }
        public string dwid { get; set; }
        public string ebyy { get; set; }
        public string ebyyid { get; set; }
        public string etid { get; set; }
        public string fmfs { get; set; }
        public string fq_xm { get; set; }
        public string gj { get; set; }
        public string grid { get; set; }
        public string gsd_dqfhmc { get; set; }
        public string gsd_dqid { get; set; }
        public string gsdwid { get; set; }
        public string gsdwmc { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string hkdz_dqfhmc { get; set; }
        public string hkdz_dqid { get; set; }
        public string hkdz_mx { get; set; }
        public string jqid { get; set; }
        public string jsyy { get; set; }
        public string jsyyid { get; set; }
        public string jtzz_dqfhmc { get; set; }
        public string jtzz_dqid { get; set; }
        public string jtzz_mx { get; set; }
        public string kjm { get; set; }
        public DateTime last_modified { get; set; }
        public bool lh { get; set; }
        public string lxdh { get; set; }
        public string lxdh_fq { get; set; }
        public string lxdh_mq { get; set; }
        public string mq_xm { get; set; }
        public string mz { get; set; }
        public string scczyid { get; set; }
        public string sfz_hm { get; set; }
        public bool tb_ysc { get; set; }
        public int ts { get; set; }
        public string xb { get; set; }
        public string xm { get; set; }
        public string xx { get; set; }
        public string ycfid { get; set; }
        public bool ygjz { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public int zt { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_jkda_ycf_sfb2 (one row of table sj_jkda_ycf_sfb2): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_ycf_sfb2
    {
        public DateTime bbh { get; set; }
        public string bjzd { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public decimal ckjc_fw { get; set; }
        public decimal ckjc_gg { get; set; }
        public string ckjc_tw { get; set; }
        public string ckjc_tx { get; set; }
        public string dwid { get; set; }
        public string grid { get; set; }
        public DateTime gxrq { get; set; }
        public object jqid { get; set; }
        public DateTime last_modified { get; set; }
        public string ndb { get; set; }
        public DateTime rq { get; set; }
        public bool sd { get; set; }
        public string sfdwid { get; set; }
        public string sfdwmc { get; set; }
        public string sfys { get; set; }
        public string sjid { get; set; }
        public decimal tz { get; set; }
        public bool xd { get; set; }
        public int xss { get; set; }
        public int xy1 { get; set; }
        public int xy2 { get; set; }
        public string ycfid { get; set; }
        public DateTime yyrq { get; set; }
        public byte yz { get; set; }
        public object zlwzl { get; set; }
        public int zt { get; set; }
        public string zz { get; set; }
        public object zz_jsks { get; set; }
        public object zz_yy { get; set; }
    }
}

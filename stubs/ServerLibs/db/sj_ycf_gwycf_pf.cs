// Stand-in for the maker's data model db.sj_ycf_gwycf_pf (one row of table sj_ycf_gwycf_pf): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_gwycf_pf
    {
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public bool cs { get; set; }
        public string dwmc { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public object gwbz { get; set; }
        public string gwjb { get; set; }
        public string gwys { get; set; }
        public object jqid { get; set; }
        public byte pfa { get; set; }
        public byte pfb { get; set; }
        public byte pfc { get; set; }
        public byte pfd { get; set; }
        public byte pfzf { get; set; }
        public DateTime rq { get; set; }
        public string sjid { get; set; }
        public object sjlb { get; set; }
        public string sjmc { get; set; }
        public string ycfid { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public int zt { get; set; }
    }
}

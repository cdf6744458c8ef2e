// Stand-in for the maker's data model db.sj_ycf_gwycf_fz (one row of table sj_ycf_gwycf_fz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_gwycf_fz
    {
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string cl { get; set; }
        public string cyry { get; set; }
        public string dwid { get; set; }
        public string dwmc { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string fckjc { get; set; }
        public string fzjc { get; set; }
        public string gwycfid { get; set; }
        public string jcjl { get; set; }
        public string jqid { get; set; }
        public DateTime rq { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sjid { get; set; }
        public string sjlb { get; set; }
        public string sjmc { get; set; }
        public string tz { get; set; }
        public string ycfid { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public string zs { get; set; }
        public byte zt { get; set; }
        public string zz { get; set; }
        public object zzys { get; set; }
    }
}

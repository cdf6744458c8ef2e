// Stand-in for the maker's data model db.sj_ggb (one row of table sj_ggb): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ggb
    {
        public string bt { get; set; }
        public int dxrs { get; set; }
        public string fbjgid { get; set; }
        public string fbjgmc { get; set; }
        public string fbr { get; set; }
        public DateTime fbsj { get; set; }
        public bool fdx { get; set; }
        public string jsywlb { get; set; }
        public string jsz_dqfhmc { get; set; }
        public string jsz_dqid { get; set; }
        public string jsz_dwid { get; set; }
        public string jsz_dwmc { get; set; }
        public string jsz_fwdx_lxdm { get; set; }
        public string jsz_fwdx_lxmc { get; set; }
        public string jsz_fwdx_nlddm { get; set; }
        public string jsz_fwdx_nldmc { get; set; }
        public string jsz_lxdm { get; set; }
        public string jsz_lxmc { get; set; }
        public string msg { get; set; }
        public string sjid { get; set; }
        public string xxlbid { get; set; }
        public string xxlx { get; set; }
        public int xxrs { get; set; }
        public bool yfb { get; set; }
        public int zt { get; set; }
    }
}

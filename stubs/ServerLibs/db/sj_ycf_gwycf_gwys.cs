// Stand-in for the maker's data model db.sj_ycf_gwycf_gwys (one row of table sj_ycf_gwycf_gwys): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_gwycf_gwys
    {
        public bool zg { get; set; }
        public DateTime zgsj { get; set; }
        public string zgsm { get; set; }
        public string gwycfysid { get; set; }
        public string gwycfid { get; set; }
        public string ycfid { get; set; }
        public string ysid { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_yqgl_gwtz_gwys (one row of table sj_yqgl_gwtz_gwys): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_gwtz_gwys
    {
        public string dwid { get; set; }
        public string gwtzid { get; set; }
        public string gwysid { get; set; }
        public string qzys_qzjg { get; set; }
        public string qzys_qzys { get; set; }
        public string qzys_qzyy { get; set; }
        public bool qzyx { get; set; }
        public DateTime qzyx_sj { get; set; }
        public string ysid { get; set; }
        public bool zg { get; set; }
        public DateTime zg_rq { get; set; }
        public string zg_sd { get; set; }
        public string zg_sm { get; set; }
        public string zg_xm { get; set; }
    }
}

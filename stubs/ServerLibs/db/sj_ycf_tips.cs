// Stand-in for the maker's data model db.sj_ycf_tips (one row of table sj_ycf_tips): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_tips
    {
        public string dyb { get; set; }
        public string dybid { get; set; }
        public bool js { get; set; }
        public string js_czyid { get; set; }
        public string js_czyxm { get; set; }
        public DateTime last_modified { get; set; }
        public string lb { get; set; }
        public string send_czyid { get; set; }
        public string send_czyxm { get; set; }
        public string send_lr { get; set; }
        public DateTime send_rq { get; set; }
        public string sjid { get; set; }
        public byte sjjb { get; set; }
        public object sjmc { get; set; }
        public int zt { get; set; }
        public int zts { get; set; }
    }
}

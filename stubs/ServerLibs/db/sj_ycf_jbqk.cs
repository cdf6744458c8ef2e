// Stand-in for the maker's data model db.sj_ycf_jbqk (one row of table sj_ycf_jbqk): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_jbqk
    {
        public string ar_csrq { get; set; }
        public string ar_mz { get; set; }
        public string ar_nl { get; set; }
        public string ar_sfzh { get; set; }
        public string ar_xm { get; set; }
        public string ar_zy { get; set; }
        public string ja_djczyid { get; set; }
        public string ja_djczyxm { get; set; }
        public string ja_djdwid { get; set; }
        public string ja_djdwmc { get; set; }
        public bool ja_sw { get; set; }
        public string ja_yy { get; set; }
        public string sw_djczyid { get; set; }
        public string sw_djczyxm { get; set; }
        public string sw_djdwid { get; set; }
        public string sw_djdwmc { get; set; }
        public string sw_swdd { get; set; }
        public string sw_yy { get; set; }
        public string ycfid { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_jtet_tzjc (one row of table sj_jtet_tzjc): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jtet_tzjc
    {
        public string jcid { get; set; }
        public string etid { get; set; }
        public string dwid { get; set; }
        public string jcdwid { get; set; }
        public string jcdwmc { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        public DateTime csrq { get; set; }
        public DateTime jcsj { get; set; }
        public int yl { get; set; }
        public int nl { get; set; }
        public string sznl { get; set; }
        public DateTime last_modified { get; set; }
    }
}

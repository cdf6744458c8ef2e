// Stand-in for the maker's data model db.sj_jtet_kb_ettj (one row of table sj_jtet_kb_ettj): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jtet_kb_ettj
    {
        public string sjid { get; set; }
        public string etid { get; set; }
        public string yeyid { get; set; }
        public string dwid { get; set; }
        public string jcdwid { get; set; }
        public string jcdwmc { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        public string lxdh { get; set; }
        public DateTime csrq { get; set; }
        public DateTime tjrq { get; set; }
        public int yl { get; set; }
        public int nl { get; set; }
        public string sznl { get; set; }
        public DateTime last_modified { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_gsm_send (one row of table sj_gsm_send): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_gsm_send
    {
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string lbmc { get; set; }
        public string lxdh { get; set; }
        public string msg { get; set; }
        public bool send { get; set; }
        public DateTime send_rq { get; set; }
        public string sjid { get; set; }
        public string xm { get; set; }
        public string yz { get; set; }
        public int zt { get; set; }
    }
}

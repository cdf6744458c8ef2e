// Stand-in for the maker's data model db.sj_wkzx (one row of table sj_wkzx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_wkzx
    {
        public string in_add_mc { get; set; }
        public string in_clientid { get; set; }
        public string in_ip { get; set; }
        public string in_model { get; set; }
        public string in_port { get; set; }
        public DateTime in_time { get; set; }
        public string in_type { get; set; }
        public string userid { get; set; }
        public int zt { get; set; }
        public string zxid { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_ss_sp_pr (one row of table sj_ss_sp_pr): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ss_sp_pr
    {
        public DateTime cjrq { get; set; }
        public string mxid { get; set; }
        public string spid { get; set; }
        public int zt { get; set; }
        public int sx { get; set; }
        public string lb { get; set; }
        public string lr { get; set; }
        public string bz { get; set; }
    }
}

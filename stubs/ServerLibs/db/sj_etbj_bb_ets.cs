// Stand-in for the maker's data model db.sj_etbj_bb_ets (one row of table sj_etbj_bb_ets): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_bb_ets
    {
        public string sjid { get; set; }
        public string dqid { get; set; }
        public string yf { get; set; }
        public int zt { get; set; }
    }
}

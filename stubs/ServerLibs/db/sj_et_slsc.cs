// Stand-in for the maker's data model db.sj_et_slsc (one row of table sj_et_slsc): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_et_slsc
    {
        public string scid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public int zt { get; set; }
    }
}

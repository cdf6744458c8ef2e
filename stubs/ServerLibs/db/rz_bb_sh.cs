// Stand-in for the maker's data model db.rz_bb_sh (one row of table rz_bb_sh): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class rz_bb_sh
    {
        public string dyb { get; set; }
        public string dybid { get; set; }
        public bool sh { get; set; }
        public string sh_fs { get; set; }
        public DateTime sh_rq { get; set; }
        public string sjid { get; set; }
    }
}

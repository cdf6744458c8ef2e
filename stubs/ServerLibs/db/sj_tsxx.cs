// Stand-in for the maker's data model db.sj_tsxx (one row of table sj_tsxx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_tsxx
    {
        public bool yd { get; set; }
        public string yd_model { get; set; }
        public DateTime ydsj { get; set; }
        public string sjid { get; set; }
    }
}

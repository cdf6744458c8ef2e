// Stand-in for the maker's data model db.dm_xzdq (one row of table dm_xzdq): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_xzdq
    {
        public string dqfhmc { get; set; }
        public string dqid { get; set; }
        public int xzjb { get; set; }
    }
}

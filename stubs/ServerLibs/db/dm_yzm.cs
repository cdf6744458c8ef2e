// Stand-in for the maker's data model db.dm_yzm (one row of table dm_yzm): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_yzm
    {
        public DateTime dqsj { get; set; }
        public string sendType { get; set; }
        public string yhdm { get; set; }
        public string yzlx { get; set; }
        public string yzm { get; set; }
    }
}

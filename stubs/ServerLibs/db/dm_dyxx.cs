// Stand-in for the maker's data model db.dm_dyxx (one row of table dm_dyxx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_dyxx
    {
        public string dyb { get; set; }
        public string dybid { get; set; }
        public DateTime dysj { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public bool td { get; set; }
        public DateTime tdsj { get; set; }
        public string xxlbid { get; set; }
        public int zt { get; set; }
    }
}

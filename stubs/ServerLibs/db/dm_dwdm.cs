// Stand-in for the maker's data model db.dm_dwdm (one row of table dm_dwdm): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_dwdm
    {
        public string dqid { get; set; }
        public string dwid { get; set; }
        public int gl_jb { get; set; }
        public string mc { get; set; }
        public string yyjb { get; set; }
        public bool gl { get; set; }
    }
}

// Stand-in for the maker's data model db.dm_jswk_zsk (one row of table dm_jswk_zsk): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_jswk_zsk
    {
        public bool bh { get; set; }
        public bool bhxg { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime last_modified { get; set; }
        public string zsid { get; set; }
        public int zt { get; set; }
    }
}

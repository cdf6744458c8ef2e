// Stand-in for the maker's data model db.dm_app_user_mx (one row of table dm_app_user_mx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_app_user_mx
    {
        public bool bd { get; set; }
        public DateTime bdsj { get; set; }
        public DateTime last_modified { get; set; }
        public string mxid { get; set; }
        public string sfid { get; set; }
        public bool ty { get; set; }
        public string userid { get; set; }
        public string ywlx { get; set; }
        public string ys_1 { get; set; }
        public string ys_2 { get; set; }
        public int zt { get; set; }
    }
}

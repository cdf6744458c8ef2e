// Stand-in for the maker's data model db.dm_yh_login (one row of table dm_yh_login): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_yh_login
    {
        public string app_model { get; set; }
        public string app_stoken { get; set; }
        public string app_uuid { get; set; }
        public string cid { get; set; }
        public string czyid { get; set; }
        public string dwid { get; set; }
        public DateTime last_modified { get; set; }
        public int zt { get; set; }
    }
}

// Stand-in for the maker's data model db.rz_yh_login (one row of table rz_yh_login): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class rz_yh_login
    {
        public string address { get; set; }
        public string czyid { get; set; }
        public string dllx { get; set; }
        public string dwid { get; set; }
        public string ip { get; set; }
        public string lx { get; set; }
        public DateTime rq { get; set; }
        public int zt { get; set; }
        public string sjid { get; set; }
    }
}

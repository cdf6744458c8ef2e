// Stand-in for the maker's data model db.dm_etzqfz_ddstcm (one row of table dm_etzqfz_ddstcm): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_etzqfz_ddstcm
    {
        public string lbdm { get; set; }
        public string lbmc { get; set; }
        public string mc { get; set; }
        public string sjid { get; set; }
        public string tg90 { get; set; }
        public string xh { get; set; }
        public byte yl2 { get; set; }
    }
}

// Stand-in for the maker's data model db.dm_yh_xlh (one row of table dm_yh_xlh): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_yh_xlh
    {
        public string by1 { get; set; }
    }
}

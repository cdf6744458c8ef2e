// Stand-in for the maker's data model db.dm_app_update (one row of table dm_app_update): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_app_update
    {
        public DateTime last_modified { get; set; }
    }
}

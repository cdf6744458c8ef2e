// Stand-in for the maker's data model db.dm_ycf_gwys17 (one row of table dm_ycf_gwys17): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_ycf_gwys17
    {
        public string mc { get; set; }
    }
}

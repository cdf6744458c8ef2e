// Stand-in for the maker's data model db.dm_ycf_gwys_fsfj (one row of table dm_ycf_gwys_fsfj): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_ycf_gwys_fsfj
    {
        public string dm { get; set; }
        public string dm_f { get; set; }
        public string mc { get; set; }
        public string yshc_dm { get; set; }
        public bool zx { get; set; }
        public string jb { get; set; }
    }
}

// Stand-in for the maker's data model db.dm_pt_appupdate (one row of table dm_pt_appupdate): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_pt_appupdate
    {
        public string apk_name { get; set; }
        public string apk_url { get; set; }
        public string bbh { get; set; }
        public string bz { get; set; }
        public string ipa_name { get; set; }
        public DateTime last_modified { get; set; }
        public string lx { get; set; }
        public string mc { get; set; }
        public string wgtu_bbh { get; set; }
        public string yhz { get; set; }
    }
}

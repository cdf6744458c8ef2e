// Stand-in for the maker's data model db.objTsxx (one row of table objTsxx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class objTsxx
    {
        public string cdid { get; set; }
        public string czyid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string jsdx { get; set; }
        public string jsr { get; set; }
        public string jsrid { get; set; }
        public string title { get; set; }
        public string tslx { get; set; }
        public string xx { get; set; }
        public string xxlx { get; set; }
        public string xxlx_url { get; set; }
        public string xxlx_xz_tkbt { get; set; }
        public string xxlx_xz_xzdz { get; set; }
        public string xxlx_xz_yymc { get; set; }
    }
}

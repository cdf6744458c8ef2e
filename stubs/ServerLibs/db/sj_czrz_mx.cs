// Stand-in for the maker's data model db.sj_czrz_mx (one row of table sj_czrz_mx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_czrz_mx
    {
        public string mxid { get; set; }
        public string rzid { get; set; }
        public string tpsm { get; set; }
        public string wjlj { get; set; }
        public string wjm { get; set; }
        public int zt { get; set; }
    }
}

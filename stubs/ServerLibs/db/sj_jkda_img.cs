// Stand-in for the maker's data model db.sj_jkda_img (one row of table sj_jkda_img): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_img
    {
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string dybmc { get; set; }
        public string grid { get; set; }
        public string imglx { get; set; }
        public string sjid { get; set; }
        public string url { get; set; }
        public string ycfid { get; set; }
        public byte zt { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_ss_sp (one row of table sj_ss_sp): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ss_sp
    {
        public bool bh { get; set; }
        public bool bhxg { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string spid { get; set; }
        public int zt { get; set; }
        public string rqid { get; set; }
        public string mc { get; set; }
        public string ts { get; set; }
        public string sm { get; set; }
        public string zy { get; set; }
        public string cover_img { get; set; }
        public string sc { get; set; }
        public string gl { get; set; }
        public string fbrid { get; set; }
        public string fbr_grid { get; set; }
        public string fbr_xm { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_jksp (one row of table sj_jksp): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jksp
    {
        public bool bh { get; set; }
        public bool bhxg { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime fbsj { get; set; }
        public string spid { get; set; }
        public int zt { get; set; }
        public string yljg { get; set; }
        public bool grfb { get; set; }
        public byte kjx { get; set; }
        public string bt { get; set; }
        public string lrjj { get; set; }
        public string wjlj { get; set; }
        public string wjm { get; set; }
        public int wjcd { get; set; }
        public string cover_img_lj { get; set; }
        public string cover_img_wjm { get; set; }
        public string fbrid { get; set; }
        public string fbr_grid { get; set; }
        public string fbr_xm { get; set; }
    }
}

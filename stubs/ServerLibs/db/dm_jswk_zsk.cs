// Stand-in for the maker's data model db.dm_jswk_zsk (one row of table dm_jswk_zsk): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_jswk_zsk
    {
        public bool bh { get; set; }
        public bool bhxg { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime last_modified { get; set; }
        public string zsid { get; set; }
        public int zt { get; set; }
        public string lbid { get; set; }
        public int xh { get; set; }
        public string bt { get; set; }
        public string dy { get; set; }
        public string tps { get; set; }
        public string bj { get; set; }
        public string lj_dir { get; set; }
        public string lj_url { get; set; }
        public string wz_dir { get; set; }
        public string wz_url { get; set; }
        public string img_url { get; set; }
        public string img1 { get; set; }
        public string img2 { get; set; }
        public string img3 { get; set; }
        public string wjm { get; set; }
        public string jj { get; set; }
    }
}

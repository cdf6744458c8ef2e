// Stand-in for the maker's data model db.sj_czrz (one row of table sj_czrz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_czrz
    {
        public string add_mc { get; set; }
        public string app_ip { get; set; }
        public string appid { get; set; }
        public DateTime cjrq { get; set; }
        public bool dyc { get; set; }
        public string jlr { get; set; }
        public byte kjx { get; set; }
        public string lr { get; set; }
        public string lx { get; set; }
        public string model { get; set; }
        public byte nl { get; set; }
        public bool qz { get; set; }
        public DateTime rq { get; set; }
        public bool rz { get; set; }
        public string sfid { get; set; }
        public string sflx { get; set; }
        public string sjid { get; set; }
        public string sznl { get; set; }
        public string tianqi { get; set; }
        public string userid { get; set; }
        public int wjcd { get; set; }
        public string wjlj { get; set; }
        public string wjm { get; set; }
        public string wjsm { get; set; }
        public object xinqi { get; set; }
        public bool yeq { get; set; }
        public short yl { get; set; }
        public int zt { get; set; }
    }
}

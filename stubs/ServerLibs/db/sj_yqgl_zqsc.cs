// Stand-in for the maker's data model db.sj_yqgl_zqsc (one row of table sj_yqgl_zqsc): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_zqsc
    {
        public string bz { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string gxczyid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string mzh { get; set; }
        public DateTime rq { get; set; }
        public byte sccs { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public string scdw { get; set; }
        public string scid { get; set; }
        public DateTime scrq { get; set; }
        public string scys { get; set; }
        public bool sfgw { get; set; }
        public string ycfid { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public int zt { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_yqgl_xj (one row of table sj_yqgl_xj): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_xj
    {
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string gxczyid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string lx { get; set; }
        public DateTime rq { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public bool scxj { get; set; }
        public byte xjcs { get; set; }
        public string xjdw { get; set; }
        public string xjfs { get; set; }
        public string xjid { get; set; }
        public string xjlr { get; set; }
        public string xjys { get; set; }
        public string ycfid { get; set; }
        public bool ycqk { get; set; }
        public string ycqk_sm { get; set; }
        public byte yy_xqi { get; set; }
        public DateTime yyrq { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public byte zt { get; set; }
    }
}

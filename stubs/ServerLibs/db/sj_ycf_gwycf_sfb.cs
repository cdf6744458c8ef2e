// Stand-in for the maker's data model db.sj_ycf_gwycf_sfb (one row of table sj_ycf_gwycf_sfb): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_gwycf_sfb
    {
        public DateTime bbh { get; set; }
        public string bjzd { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public string cjqk { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string fzjc { get; set; }
        public byte gljb { get; set; }
        public string gljb_mc { get; set; }
        public string glyd { get; set; }
        public string gwycfid { get; set; }
        public string gwyxtz { get; set; }
        public string gwzg { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string jqid { get; set; }
        public string qt { get; set; }
        public DateTime rq { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sffs { get; set; }
        public string sfys { get; set; }
        public string sfyy { get; set; }
        public string sjid { get; set; }
        public string tsjc { get; set; }
        public DateTime yyrq { get; set; }
        public string yyrq_xqi { get; set; }
        public string yyys { get; set; }
        public string yyyy { get; set; }
        public string yz { get; set; }
        public int yz2 { get; set; }
        public string zjzz { get; set; }
        public string zlcs { get; set; }
        public byte zt { get; set; }
        public string zyzz { get; set; }
    }
}

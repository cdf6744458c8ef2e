// Stand-in for the maker's data model db.sj_jkda_ycf_chfs (one row of table sj_jkda_ycf_chfs): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_ycf_chfs
    {
        public DateTime bbh { get; set; }
        public string bjzd { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string el { get; set; }
        public string fl { get; set; }
        public string fsdwid { get; set; }
        public string fsdwmc { get; set; }
        public object fsys { get; set; }
        public string grid { get; set; }
        public bool gw { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public string qt { get; set; }
        public string rf { get; set; }
        public DateTime rq { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public bool sd { get; set; }
        public string sjid { get; set; }
        public string sk { get; set; }
        public decimal tw { get; set; }
        public decimal xy1 { get; set; }
        public decimal xy2 { get; set; }
        public string ybjkzk { get; set; }
        public string ybxlzk { get; set; }
        public string ycfid { get; set; }
        public DateTime yyrq { get; set; }
        public string zg { get; set; }
        public object zlwzl { get; set; }
        public byte zt { get; set; }
        public string zz { get; set; }
        public string zz_jsks { get; set; }
        public string zz_yy { get; set; }
    }
}

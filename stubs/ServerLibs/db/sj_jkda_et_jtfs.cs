// Stand-in for the maker's data model db.sj_jkda_et_jtfs (one row of table sj_jkda_et_jtfs): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_et_jtfs
    {
        public DateTime bbh { get; set; }
        public string bi { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string cnl { get; set; }
        public int csts { get; set; }
        public string db { get; set; }
        public byte dbcs { get; set; }
        public string dwid { get; set; }
        public string etid { get; set; }
        public string ewg { get; set; }
        public string fbcz { get; set; }
        public string fsdwid { get; set; }
        public string fsdwmc { get; set; }
        public DateTime fsrq { get; set; }
        public object fsys { get; set; }
        public string gm { get; set; }
        public string grid { get; set; }
        public bool gw { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string hd { get; set; }
        public int hxpl { get; set; }
        public string jbbk { get; set; }
        public string jbsc { get; set; }
        public string jd { get; set; }
        public string jqid { get; set; }
        public string jz { get; set; }
        public string kq { get; set; }
        public DateTime last_modified { get; set; }
        public int ml { get; set; }
        public decimal mqtz { get; set; }
        public string ms { get; set; }
        public string ot { get; set; }
        public string ph { get; set; }
        public string qx { get; set; }
        public string qx_dx { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sjid { get; set; }
        public bool sy_ysc { get; set; }
        public string szhdd { get; set; }
        public string tlsc { get; set; }
        public decimal tw { get; set; }
        public string wszq { get; set; }
        public string wyfs { get; set; }
        public string xinfei { get; set; }
        public string ywg { get; set; }
        public string yy_dd { get; set; }
        public DateTime yy_rq { get; set; }
        public string zd { get; set; }
        public object zlwzl { get; set; }
        public byte zt { get; set; }
        public string zz { get; set; }
        public string zz_jgks { get; set; }
        public string zz_yy { get; set; }
    }
}

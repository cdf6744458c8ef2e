// Stand-in for the maker's data model db.sj_ycf_chfs_cffs (one row of table sj_ycf_chfs_cffs): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_chfs_cffs
    {
        public DateTime bbh { get; set; }
        public object bjzd { get; set; }
        public int chts { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string cljzd { get; set; }
        public string db { get; set; }
        public string dwid { get; set; }
        public string el { get; set; }
        public string el_ycqk { get; set; }
        public string ell { get; set; }
        public string els { get; set; }
        public string elx { get; set; }
        public string fbsk { get; set; }
        public int fscs { get; set; }
        public string fsfl_ycqk { get; set; }
        public DateTime fsrq { get; set; }
        public object fsys { get; set; }
        public string fsyy { get; set; }
        public string fsyyid { get; set; }
        public string fszd { get; set; }
        public string fszd_mx { get; set; }
        public string gg { get; set; }
        public string gjsk { get; set; }
        public bool gw { get; set; }
        public string gw_ybjkzk { get; set; }
        public string gw_ybxlzk { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string hysk { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public string mb { get; set; }
        public string qt { get; set; }
        public string rf { get; set; }
        public string rf_ycqk { get; set; }
        public string rt { get; set; }
        public string rz { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sjid { get; set; }
        public string sk_ycqk { get; set; }
        public string tsqk { get; set; }
        public decimal tw { get; set; }
        public string xb { get; set; }
        public string xj { get; set; }
        public decimal xy1 { get; set; }
        public decimal xy2 { get; set; }
        public string ycfid { get; set; }
        public bool ycfsw { get; set; }
        public string ycfsw_dd { get; set; }
        public DateTime ycfsw_sj { get; set; }
        public string ycfsw_yy { get; set; }
        public string yy_dd { get; set; }
        public string yy_xqi { get; set; }
        public string yy_ys { get; set; }
        public DateTime yyrq { get; set; }
        public string zd { get; set; }
        public string zg { get; set; }
        public string zg_ycqk { get; set; }
        public byte zt { get; set; }
        public bool zz { get; set; }
        public string zz_ks { get; set; }
        public string zz_yy { get; set; }
        public string zz_yymc { get; set; }
    }
}

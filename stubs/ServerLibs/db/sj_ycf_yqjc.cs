// Stand-in for the maker's data model db.sj_ycf_yqjc (one row of table sj_ycf_yqjc): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_yqjc
    {
        public DateTime bbh { get; set; }
        public string bs_rsqyc_mx { get; set; }
        public string bzzd { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public decimal ckjc_fw { get; set; }
        public decimal ckjc_gg { get; set; }
        public string ckjc_td { get; set; }
        public string ckjc_tejbtmd { get; set; }
        public string ckjc_tejh { get; set; }
        public string ckjc_tejh_bz { get; set; }
        public string ckjc_tw { get; set; }
        public string ckjc_tx { get; set; }
        public string ckjc_xj { get; set; }
        public string ckjc_ysl { get; set; }
        public string dwid { get; set; }
        public bool gw { get; set; }
        public object gw_bjzd { get; set; }
        public string gwys { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public byte jccs { get; set; }
        public string jcys { get; set; }
        public string jcyy { get; set; }
        public string jcyyid { get; set; }
        public string jqid { get; set; }
        public string kyqk { get; set; }
        public DateTime last_modified { get; set; }
        public string mzh { get; set; }
        public DateTime rq { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sjid { get; set; }
        public bool sy_ysc { get; set; }
        public bool sz { get; set; }
        public string tgjc_fz { get; set; }
        public decimal tgjc_tz { get; set; }
        public decimal tgjc_xy1 { get; set; }
        public decimal tgjc_xy2 { get; set; }
        public string ycfid { get; set; }
        public string yszd { get; set; }
        public string yyfz { get; set; }
        public DateTime yyrq { get; set; }
        public string yyrq_xqi { get; set; }
        public string yyys { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public string zjzz_td { get; set; }
        public int zt { get; set; }
        public bool zz { get; set; }
        public string zz_jgmc { get; set; }
        public string zz_sm { get; set; }
    }
}

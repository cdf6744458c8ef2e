// Stand-in for the maker's data model db.sj_xse_chfs (one row of table sj_xse_chfs): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_xse_chfs
    {
        public DateTime bbh { get; set; }
        public string bi { get; set; }
        public string bi_qk { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string cljzd { get; set; }
        public int cn_cs { get; set; }
        public int cn_l { get; set; }
        public string csqx { get; set; }
        public int csts { get; set; }
        public string db_cs { get; set; }
        public string db_s { get; set; }
        public string db_xz { get; set; }
        public bool dn { get; set; }
        public DateTime dnrq { get; set; }
        public string dwid { get; set; }
        public string ekc { get; set; }
        public string er { get; set; }
        public string er_qk { get; set; }
        public string etid { get; set; }
        public string fb { get; set; }
        public string fb_qk { get; set; }
        public string fei { get; set; }
        public string fie_qk { get; set; }
        public string fmryy { get; set; }
        public int fscs { get; set; }
        public DateTime fsrq { get; set; }
        public object fsys { get; set; }
        public string fsyy { get; set; }
        public string fsyyid { get; set; }
        public string fszd_mx { get; set; }
        public string gm { get; set; }
        public string gm_qk { get; set; }
        public string gw_qx_dx { get; set; }
        public string gw_qx_zk { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string hd { get; set; }
        public int hx { get; set; }
        public string jb { get; set; }
        public string jbbk { get; set; }
        public string jbbk_qk { get; set; }
        public string jbqk { get; set; }
        public string jd { get; set; }
        public string jd_qk { get; set; }
        public string jqid { get; set; }
        public string jz { get; set; }
        public string jz_qk { get; set; }
        public string kq { get; set; }
        public string kq_qk { get; set; }
        public DateTime last_modified { get; set; }
        public int mb { get; set; }
        public string ms { get; set; }
        public string ms_qk { get; set; }
        public string ot { get; set; }
        public string pf { get; set; }
        public string pf_qk { get; set; }
        public string qt { get; set; }
        public decimal sc { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sjid { get; set; }
        public string sm { get; set; }
        public string szhdz { get; set; }
        public string szhdz_qk { get; set; }
        public string th { get; set; }
        public string tlsc { get; set; }
        public string tsqk { get; set; }
        public decimal tw { get; set; }
        public decimal tz { get; set; }
        public string wszq { get; set; }
        public string wszq_qk { get; set; }
        public string wyfs { get; set; }
        public string xb { get; set; }
        public string xin_qk { get; set; }
        public int xl { get; set; }
        public bool xsesw { get; set; }
        public string xsesw_dd { get; set; }
        public DateTime xsesw_sj { get; set; }
        public string xsesw_yy { get; set; }
        public string yan { get; set; }
        public string yan_qk { get; set; }
        public string yy_dd { get; set; }
        public string yy_xqi { get; set; }
        public string yy_ys { get; set; }
        public DateTime yyrq { get; set; }
        public string zdxm { get; set; }
        public byte zt { get; set; }
        public bool zz { get; set; }
        public string zz_ks { get; set; }
        public string zz_yy { get; set; }
        public string zz_yymc { get; set; }
    }
}

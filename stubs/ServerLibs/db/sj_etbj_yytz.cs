// Stand-in for the maker's data model db.sj_etbj_yytz (one row of table sj_etbj_yytz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_yytz
    {
        public DateTime bbh { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string etid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string jcdwid { get; set; }
        public string jcdwmc { get; set; }
        public DateTime jcrq { get; set; }
        public object jcys { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public string lb { get; set; }
        public string lbmc { get; set; }
        public string lxdh { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string sctx { get; set; }
        public string sjid { get; set; }
        public bool tb_ysc { get; set; }
        public string tzlr { get; set; }
        public string xm { get; set; }
        public bool yd { get; set; }
        public DateTime yd_ddsj { get; set; }
        public string yd_dwid { get; set; }
        public string yd_dwmc { get; set; }
        public string yd_dyb { get; set; }
        public string yd_dybid { get; set; }
        public bool yd_yydw { get; set; }
        public bool yd_yyqn { get; set; }
        public string yydwid { get; set; }
        public string yydwmc { get; set; }
        public string yyfz { get; set; }
        public DateTime yyrq { get; set; }
        public string yyrq_xqi { get; set; }
        public string yyys { get; set; }
        public byte zt { get; set; }
    }
}

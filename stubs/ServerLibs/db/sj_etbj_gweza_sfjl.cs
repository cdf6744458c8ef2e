// Stand-in for the maker's data model db.sj_etbj_gweza_sfjl (one row of table sj_etbj_gweza_sfjl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_gweza_sfjl
    {
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public string gwezaid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public object jbzd { get; set; }
        public DateTime last_modified { get; set; }
        public byte nl { get; set; }
        public DateTime rq { get; set; }
        public object sc { get; set; }
        public string sc_lcpj1 { get; set; }
        public string sc_lcpj6 { get; set; }
        public string sfdwid { get; set; }
        public object sfdwmc { get; set; }
        public object sffs { get; set; }
        public object sfjl { get; set; }
        public object sfys { get; set; }
        public string sgtz_lcpj1 { get; set; }
        public string sgtz_lcpj6 { get; set; }
        public string sjid { get; set; }
        public object sjmc { get; set; }
        public string sznl { get; set; }
        public object tz { get; set; }
        public string tz_lcpj1 { get; set; }
        public string tz_lcpj6 { get; set; }
        public int xss { get; set; }
        public string xss_pj { get; set; }
        public byte yl { get; set; }
        public object yyrq { get; set; }
        public object yyrq_xingq { get; set; }
        public object zdjy { get; set; }
        public object zhg { get; set; }
        public int zt { get; set; }
    }
}

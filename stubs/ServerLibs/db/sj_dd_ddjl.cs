// Stand-in for the maker's data model db.sj_dd_ddjl (one row of table sj_dd_ddjl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_dd_ddjl
    {
        public byte bzcs { get; set; }
        public int bzts { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public bool cl { get; set; }
        public bool cl_qr { get; set; }
        public DateTime cl_rq { get; set; }
        public string cl_sm { get; set; }
        public string dd_czyid { get; set; }
        public string dd_czyxm { get; set; }
        public string dd_dwid { get; set; }
        public string dd_dwmc { get; set; }
        public DateTime dd_rq { get; set; }
        public string dd_sm { get; set; }
        public string dd_zbid { get; set; }
        public object dd_zmbc { get; set; }
        public byte ddcs { get; set; }
        public string ddfs { get; set; }
        public string ddid { get; set; }
        public string ddlx { get; set; }
        public byte gljb { get; set; }
        public object gljbmc { get; set; }
        public object gwbz { get; set; }
        public object gwjb { get; set; }
        public bool gwycf { get; set; }
        public object gwys { get; set; }
        public string js_czyid { get; set; }
        public string js_czyxm { get; set; }
        public string js_dwid { get; set; }
        public string js_dwmc { get; set; }
        public DateTime last_modified { get; set; }
        public object lxdh { get; set; }
        public DateTime mrq { get; set; }
        public byte pfzf { get; set; }
        public byte rgjb { get; set; }
        public object rgjbmc { get; set; }
        public bool rgszjb { get; set; }
        public object rz_sjid { get; set; }
        public object sfz_hm { get; set; }
        public int ts { get; set; }
        public string ts_dyb { get; set; }
        public string ts_dybid { get; set; }
        public object xm { get; set; }
        public string yw_dyb { get; set; }
        public string yw_dybid { get; set; }
        public string ywlx { get; set; }
        public byte yz { get; set; }
        public int zt { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_etbj_jbzl (one row of table sj_etbj_jbzl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_jbzl
    {
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public bool dxtz_bjzs { get; set; }
        public bool dxtz_yy { get; set; }
        public string etid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public bool ja { get; set; }
        public bool jd { get; set; }
        public DateTime jdrq { get; set; }
        public string jdys { get; set; }
        public string jdyy { get; set; }
        public string jdyyid { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public int nl { get; set; }
        public string sznl { get; set; }
        public int yl { get; set; }
        public bool zc { get; set; }
        public bool zd { get; set; }
        public int zt { get; set; }
    }
}

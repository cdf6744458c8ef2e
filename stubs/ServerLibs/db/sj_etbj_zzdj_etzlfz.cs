// Stand-in for the maker's data model db.sj_etbj_zzdj_etzlfz (one row of table sj_etbj_zzdj_etzlfz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_zzdj_etzlfz
    {
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string dyb { get; set; }
        public object dybid { get; set; }
        public string etid { get; set; }
        public string jgdm { get; set; }
        public string jl { get; set; }
        public DateTime last_modified { get; set; }
        public object lbdm { get; set; }
        public object lbmc { get; set; }
        public string pcjg { get; set; }
        public string pcr { get; set; }
        public DateTime pcsj { get; set; }
        public string sjid { get; set; }
        public string sznl { get; set; }
        public bool tg { get; set; }
        public DateTime tgrq { get; set; }
        public byte xh { get; set; }
        public object xmmc { get; set; }
        public byte yl { get; set; }
        public decimal yl2 { get; set; }
        public int zt { get; set; }
    }
}

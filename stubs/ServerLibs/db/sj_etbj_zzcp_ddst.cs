// Stand-in for the maker's data model db.sj_etbj_zzcp_ddst (one row of table sj_etbj_zzcp_ddst): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_zzcp_ddst
    {
        public string cjczyxm { get; set; }
        public DateTime cjrq { get; set; }
        public string cpid { get; set; }
        public string etid { get; set; }
        public DateTime last_modified { get; set; }
        public byte nl { get; set; }
        public string pcr { get; set; }
        public DateTime rq { get; set; }
        public string sznl { get; set; }
        public short yl { get; set; }
        public decimal yl_d { get; set; }
        public int zt { get; set; }
        public string jl { get; set; }
    }
}

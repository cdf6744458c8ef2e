// Stand-in for the maker's data model db.sj_etbj_zzcp_ddstmx (one row of table sj_etbj_zzcp_ddstmx): the handlers only create and pass it on;
// no property of it is used yet. Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_zzcp_ddstmx
    {
        public string mxid { get; set; }
        public string cpid { get; set; }
        public string dybid { get; set; }
        public string lbdm { get; set; }
        public string xmmc { get; set; }
        public string jgdm { get; set; }
        public string jl { get; set; }
    }
}

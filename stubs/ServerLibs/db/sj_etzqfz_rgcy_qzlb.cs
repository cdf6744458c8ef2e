// Stand-in for the maker's data model db.sj_etzqfz_rgcy_qzlb (one row of table sj_etzqfz_rgcy_qzlb): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etzqfz_rgcy_qzlb
    {
        public string cply { get; set; }
        public string pcdw { get; set; }
        public string pcys { get; set; }
        public string qzlx { get; set; }
        public DateTime rq { get; set; }
        public string v1_jl { get; set; }
        public string v2_jl { get; set; }
        public string v3_jl { get; set; }
        public string v4_jl { get; set; }
        public string v5_jl { get; set; }
        public string v6_jl { get; set; }
        public string v7_jl { get; set; }
        public string v8_jl { get; set; }
        public string v9_jl { get; set; }
        public string xb { get; set; }
    }
}

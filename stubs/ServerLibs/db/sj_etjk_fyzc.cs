// Stand-in for the maker's data model db.sj_etjk_fyzc (one row of table sj_etjk_fyzc): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etjk_fyzc
    {
        public string appid { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime csrq { get; set; }
        public string etid { get; set; }
        public string pjff1 { get; set; }
        public string pjff2 { get; set; }
        public DateTime pjrq { get; set; }
        public decimal sg { get; set; }
        public string sg_bfpj1 { get; set; }
        public string sg_bfpj1_2 { get; set; }
        public string sg_bfpj2 { get; set; }
        public string sg_bfpj2_2 { get; set; }
        public string sg_lcpj1 { get; set; }
        public string sg_lcpj1_2 { get; set; }
        public string sg_lcpj2 { get; set; }
        public string sg_lcpj2_2 { get; set; }
        public string sg_lcpj6 { get; set; }
        public string sg_lcpj6_2 { get; set; }
        public string sgtz_lcpj1 { get; set; }
        public string sgtz_lcpj1_2 { get; set; }
        public string sgtz_lcpj2 { get; set; }
        public string sgtz_lcpj2_2 { get; set; }
        public string sgtz_lcpj6 { get; set; }
        public string sgtz_lcpj6_2 { get; set; }
        public string sjly { get; set; }
        public string sznl { get; set; }
        public string tgfypj { get; set; }
        public string tgfypj_2 { get; set; }
        public string tjid { get; set; }
        public decimal tz { get; set; }
        public string tz_bfpj1 { get; set; }
        public string tz_bfpj1_2 { get; set; }
        public string tz_bfpj2 { get; set; }
        public string tz_bfpj2_2 { get; set; }
        public string tz_lcpj1 { get; set; }
        public string tz_lcpj1_2 { get; set; }
        public string tz_lcpj2 { get; set; }
        public string tz_lcpj2_2 { get; set; }
        public string tz_lcpj6 { get; set; }
        public string tz_lcpj6_2 { get; set; }
        public string userid { get; set; }
        public string xb { get; set; }
        public bool yk { get; set; }
        public int yl { get; set; }
        public int zt { get; set; }
    }
}

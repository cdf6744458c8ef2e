// Stand-in for the maker's data model db.sj_et_xse_jbqk (one row of table sj_et_xse_jbqk): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_et_xse_jbqk
    {
        public string etid { get; set; }
        public string fq_gj { get; set; }
        public string fq_mz { get; set; }
        public string fq_whcd { get; set; }
        public string fq_zy { get; set; }
        public string mq_gj { get; set; }
        public string mq_mz { get; set; }
        public string mq_whcd { get; set; }
        public string mq_zy { get; set; }
        public bool xsesw { get; set; }
        public bool xsesw_7t { get; set; }
        public string xsesw_swdd { get; set; }
        public DateTime xsesw_swsj { get; set; }
        public string xsesw_yy { get; set; }
    }
}

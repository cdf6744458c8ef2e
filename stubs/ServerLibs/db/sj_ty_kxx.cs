// Stand-in for the maker's data model db.sj_ty_kxx (one row of table sj_ty_kxx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ty_kxx
    {
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string fkdwid { get; set; }
        public string fkdwmc { get; set; }
        public string fkr { get; set; }
        public DateTime fkrq { get; set; }
        public string grid { get; set; }
        public string jqid { get; set; }
        public string kh { get; set; }
        public string klx { get; set; }
        public string kxxid { get; set; }
        public DateTime last_modified { get; set; }
        public string rylb { get; set; }
        public bool tb_ysc { get; set; }
        public int zt { get; set; }
        public bool zxk { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_etzqfz_xxza (one row of table sj_etzqfz_xxza): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etzqfz_xxza
    {
        public string cply { get; set; }
        public string pcdwmc { get; set; }
        public string pcys { get; set; }
        public bool pd_fyyza { get; set; }
        public bool pd_xxza { get; set; }
        public bool pd_yyza { get; set; }
        public DateTime rq { get; set; }
    }
}

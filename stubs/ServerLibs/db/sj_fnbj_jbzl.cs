// Stand-in for the maker's data model db.sj_fnbj_jbzl (one row of table sj_fnbj_jbzl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_fnbj_jbzl
    {
        public string mz { get; set; }
    }
}

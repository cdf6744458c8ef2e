// Stand-in for the maker's data model db.sj_jtet_kb_ettj (one row of table sj_jtet_kb_ettj): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jtet_kb_ettj
    {

    }
}

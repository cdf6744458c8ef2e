// Stand-in for the maker's data model db.sj_jkda_et_dasy (one row of table sj_jkda_et_dasy): the handlers only create and pass it on;
// no property of it is used yet. Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_jkda_et_dasy
    {
    }
}

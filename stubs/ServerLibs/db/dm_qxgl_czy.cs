// Stand-in for the maker's data model db.dm_qxgl_czy (one row of table dm_qxgl_czy): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_qxgl_czy
    {
        public byte czyjb { get; set; }
        public string dwid { get; set; }
        public string mm { get; set; }
        public bool ty { get; set; }
    }
}

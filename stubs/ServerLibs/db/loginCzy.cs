// Stand-in for the maker's data model db.loginCzy (one row of table loginCzy): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class loginCzy
    {
        public string czyid { get; set; }
        public byte czyjb { get; set; }
        public string dqid { get; set; }
        public string dqid_xq { get; set; }
        public string dwid { get; set; }
        public string mc { get; set; }
        public string xm { get; set; }
        public string xzdqid { get; set; }
    }
}

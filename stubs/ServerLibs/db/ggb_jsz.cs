// Stand-in for the maker's data model db.ggb_jsz (one row of table ggb_jsz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class ggb_jsz
    {
        public string jsz_dqfhmc { get; set; }
        public string jsz_dqid { get; set; }
        public string jsz_dwid { get; set; }
        public string jsz_dwmc { get; set; }
        public string jsz_fwdx_lxdm { get; set; }
        public string jsz_fwdx_lxmc { get; set; }
        public string jsz_fwdx_nldm { get; set; }
        public string jsz_fwdx_nlmc { get; set; }
        public string jsz_lxdm { get; set; }
        public string jsz_lxmc { get; set; }
    }
}

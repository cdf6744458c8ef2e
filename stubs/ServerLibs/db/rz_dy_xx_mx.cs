// Stand-in for the maker's data model db.rz_dy_xx_mx (one row of table rz_dy_xx_mx): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class rz_dy_xx_mx
    {
        public byte bzcs { get; set; }
        public int bzts { get; set; }
        public byte ddcs { get; set; }
        public byte gljb { get; set; }
        public string gljbmc { get; set; }
        public string gwbz { get; set; }
        public string gwjb { get; set; }
        public bool gwycf { get; set; }
        public string gwys { get; set; }
        public string lx { get; set; }
        public string lxdh { get; set; }
        public byte pfzf { get; set; }
        public byte rgjb { get; set; }
        public string rgjbmc { get; set; }
        public bool rgszjb { get; set; }
        public string sfz_hm { get; set; }
        public string sjid { get; set; }
        public int ts { get; set; }
        public string xm { get; set; }
        public string ycfid { get; set; }
        public byte yz { get; set; }
        public string zbid { get; set; }
        public string zbmc { get; set; }
    }
}

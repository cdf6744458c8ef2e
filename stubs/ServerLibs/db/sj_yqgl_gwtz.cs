// Stand-in for the maker's data model db.sj_yqgl_gwtz (one row of table sj_yqgl_gwtz): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_gwtz
    {
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public bool cl { get; set; }
        public string dwid { get; set; }
        public byte gljb { get; set; }
        public string gljbmc { get; set; }
        public string gwjb { get; set; }
        public string gwtzid { get; set; }
        public bool ja { get; set; }
        public DateTime jarq { get; set; }
        public string jays { get; set; }
        public string jayy { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public byte pfa { get; set; }
        public byte pfb { get; set; }
        public byte pfc { get; set; }
        public byte pfd { get; set; }
        public byte pfzf { get; set; }
        public byte rgjb { get; set; }
        public string rgjbmc { get; set; }
        public bool rgszjb { get; set; }
        public DateTime rq { get; set; }
        public string scys { get; set; }
        public string scyy { get; set; }
        public string ycfid { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public byte zfcs { get; set; }
        public bool zg { get; set; }
        public string zgdw { get; set; }
        public DateTime zgrq { get; set; }
        public string zgys { get; set; }
        public string zgyy { get; set; }
        public byte zt { get; set; }
    }
}

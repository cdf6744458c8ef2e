// Stand-in for the maker's data model db.sj_yqgl_gwtz_zf (one row of table sj_yqgl_gwtz_zf): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_yqgl_gwtz_zf
    {
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public string cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public string dwid { get; set; }
        public byte gljb { get; set; }
        public object gljbmc { get; set; }
        public string gwtzid { get; set; }
        public string gwzg { get; set; }
        public string gxczyid { get; set; }
        public string gxczyxm { get; set; }
        public DateTime gxrq { get; set; }
        public string jqid { get; set; }
        public DateTime last_modified { get; set; }
        public DateTime rq { get; set; }
        public string scczyid { get; set; }
        public string scczyxm { get; set; }
        public DateTime scrq { get; set; }
        public string ysjy { get; set; }
        public DateTime yyrq { get; set; }
        public byte yyrq_xqi { get; set; }
        public string yyys { get; set; }
        public string yyyy { get; set; }
        public string yz { get; set; }
        public byte yz2 { get; set; }
        public string zffs { get; set; }
        public string zfid { get; set; }
        public string zfsm { get; set; }
        public string zfys { get; set; }
        public string zfyy { get; set; }
        public string zjzz { get; set; }
        public int zt { get; set; }
    }
}

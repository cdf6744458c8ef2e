// Stand-in for the maker's data model db.sj_ycf_gwycf (one row of table sj_ycf_gwycf): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ycf_gwycf
    {
        public DateTime bbh { get; set; }
        public object bh { get; set; }
        public string cjczyid { get; set; }
        public string cjczyxm { get; set; }
        public object cjjqid { get; set; }
        public DateTime cjrq { get; set; }
        public bool cl_cun { get; set; }
        public string cl_cun_clczyxm { get; set; }
        public DateTime cl_cun_clrq { get; set; }
        public bool cl_sheng { get; set; }
        public string cl_sheng_clczyxm { get; set; }
        public DateTime cl_sheng_clrq { get; set; }
        public bool cl_shi { get; set; }
        public string cl_shi_clczyxm { get; set; }
        public DateTime cl_shi_clrq { get; set; }
        public bool cl_xian { get; set; }
        public string cl_xian_clczyxm { get; set; }
        public DateTime cl_xian_clrq { get; set; }
        public bool cl_xiang { get; set; }
        public string cl_xiang_clczyxm { get; set; }
        public DateTime cl_xiang_clrq { get; set; }
        public string dwid { get; set; }
        public int fzcs { get; set; }
        public byte gljb { get; set; }
        public string gljbmc { get; set; }
        public string gwbz { get; set; }
        public string gwjb { get; set; }
        public string gwycfid { get; set; }
        public bool ja { get; set; }
        public DateTime jarq { get; set; }
        public string jays { get; set; }
        public string jayy { get; set; }
        public DateTime jdrq { get; set; }
        public object jdys { get; set; }
        public string jdyy { get; set; }
        public string jdyz { get; set; }
        public int jdyz2 { get; set; }
        public object jqid { get; set; }
        public DateTime last_modified { get; set; }
        public byte pfa { get; set; }
        public byte pfb { get; set; }
        public byte pfc { get; set; }
        public byte pfd { get; set; }
        public byte pfzf { get; set; }
        public byte rgjb { get; set; }
        public bool rgszjb { get; set; }
        public int sfcs { get; set; }
        public string ycfid { get; set; }
        public string yzdw { get; set; }
        public bool zg { get; set; }
        public string zgdw { get; set; }
        public DateTime zgrq { get; set; }
        public string zgys { get; set; }
        public string zgyy { get; set; }
        public byte zt { get; set; }
    }
}

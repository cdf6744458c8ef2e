// Stand-in for the maker's data model db.sj_etbj_gweza_gwys (one row of table sj_etbj_gweza_gwys): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_etbj_gweza_gwys
    {
        public string dwid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string fxdwid { get; set; }
        public object fxdwmc { get; set; }
        public object fxsj { get; set; }
        public object fxys { get; set; }
        public object gwezaid { get; set; }
        public object gwys { get; set; }
        public object gwys_mx { get; set; }
        public DateTime last_modified { get; set; }
        public object ly { get; set; }
        public string sjid { get; set; }
        public byte xh { get; set; }
        public object yslb { get; set; }
        public object zhg { get; set; }
    }
}

// Stand-in for the maker's data model db.sj_ty_jcyy (one row of table sj_ty_jcyy): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ty_jcyy
    {
        public DateTime cjrq { get; set; }
        public string fwdx_dyb { get; set; }
        public string fwdxid { get; set; }
        public DateTime last_modified { get; set; }
        public string sjid { get; set; }
        public string sxw { get; set; }
        public string userid { get; set; }
        public string yydw { get; set; }
        public string yydwid { get; set; }
        public string yyfs { get; set; }
        public DateTime yyfwrq { get; set; }
        public object yyh { get; set; }
        public string yymc { get; set; }
        public DateTime yysj { get; set; }
        public string yyxxid { get; set; }
        public int zt { get; set; }
    }
}

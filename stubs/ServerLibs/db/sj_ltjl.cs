// Stand-in for the maker's data model db.sj_ltjl (one row of table sj_ltjl): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class sj_ltjl
    {
        public sj_ltjl Clone() { return (sj_ltjl)MemberwiseClone(); }
        public bool bedelete { get; set; }
        public string chatid { get; set; }
        public string clientid { get; set; }
        public string clientip { get; set; }
        public DateTime createtime { get; set; }
        public DateTime deletetime { get; set; }
        public string filename { get; set; }
        public string fileurl { get; set; }
        public bool groupchat { get; set; }
        public string guidoperator { get; set; }
        public bool isSave { get; set; }
        public string kind { get; set; }
        public string msg { get; set; }
        public bool outline { get; set; }
        public bool retract { get; set; }
        public DateTime retracttime { get; set; }
        public string status { get; set; }
        public string statuscode { get; set; }
        public bool tobedelete { get; set; }
        public string toclientid { get; set; }
        public string toclientip { get; set; }
        public string toclientport { get; set; }
        public DateTime todeletetime { get; set; }
        public string touserType { get; set; }
        public string touserid { get; set; }
        public string tousername { get; set; }
        public string tousertype { get; set; }
        public string userid { get; set; }
        public string username { get; set; }
        public string usertype { get; set; }
        public bool workguide { get; set; }
    }
}

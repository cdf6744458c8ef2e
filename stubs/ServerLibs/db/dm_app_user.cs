// Stand-in for the maker's data model db.dm_app_user (one row of table dm_app_user): the properties the server handlers use,
// typed as their uses show (object where no use shows the type). Other pieces of the class go in other files.
using System;

namespace db
{
    public partial class dm_app_user
    {
        public bool bd { get; set; }
        public string cover_img { get; set; }
        public string cover_img_ori { get; set; }
        public string face_img { get; set; }
        public string face_img_ori { get; set; }
        public DateTime last_modified { get; set; }
        public string lxdh_sj { get; set; }
        public string mm { get; set; }
        public string userid { get; set; }
        public string xm { get; set; }
        public byte zt { get; set; }
    }
}

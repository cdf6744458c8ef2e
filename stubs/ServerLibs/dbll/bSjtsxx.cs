// Stand-in for the maker's dbll.bSjtsxx: system messages (table sj_tsxx of the maternal-care database, key sjid) and what
// the pushed messages say: the app's name and download address (appSettings App_MinSystemName and AppDownAddress of
// web.config) and the kind of a business event.
using System;
using System.Configuration;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjtsxx
    {
        private static string Table { get { return DbHelper._DataBaseFnbj + ".dbo.sj_tsxx"; } }

        public static sj_tsxx GetModel(string sjid) { return ModelSql.Get<sj_tsxx>(Table, "sjid", sjid); }
        public static string UpdateSql(sj_tsxx model) { return ModelSql.Update(Table, model, "sjid"); }

        public static string AppDownAddress = ConfigurationManager.AppSettings["AppDownAddress"] ?? string.Empty;
        public static string App_MinSystemName = ConfigurationManager.AppSettings["App_MinSystemName"] ?? string.Empty;

        /// <summary>The event kind named by its code; Unknown for any other text.</summary>
        public static ywKind StrToywKind(string ywkind)
        {
            ywKind kind;
            return Enum.TryParse(ywkind, out kind) && Enum.IsDefined(typeof(ywKind), kind) ? kind : ywKind.Unknown;
        }

        /// <summary>
        /// For a known event kind: the table (obj) the child's message is kept in, the key field of the event (hzckey) and the
        /// text the app checks it with (valid). False for an unknown kind: nothing is pushed.
        /// </summary>
        public static bool Build_tsxx_etjcsjtoet(ywKind ywkind, ref string obj, ref string hzckey, ref string valid)
        {
            if (ywkind == ywKind.Unknown) return false;
            obj = "sj_tsxx";
            hzckey = ywkind.ToString();
            valid = ywkindName.GetYwnameBywlx(hzckey);
            return true;
        }
    }
}

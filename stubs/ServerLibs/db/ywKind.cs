// Stand-in for the maker's db.ywKind, db.ywkindName and db.ywlxName: kinds of business events that are pushed to the app
// and their names in the messages. Only the kinds the handlers name are known; any other text is Unknown.
using System.Collections.Generic;

namespace db
{
    public enum ywKind
    {
        Unknown,
        /// <summary>a high-risk case not followed up for more than 30 days</summary>
        gw_max_over30day
    }

    public static partial class ywkindName
    {
        private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "gw_max_over30day", new[] { "高危随访提醒", "随访服务" } }
        };

        /// <summary>The name of an event kind; the code itself when the kind is not known.</summary>
        public static string GetYwnameBywlx(string ywkind)
        {
            return ywkind != null && Names.ContainsKey(ywkind) ? Names[ywkind][0] : ywkind ?? string.Empty;
        }

        /// <summary>The service an event kind belongs to; empty when the kind is not known.</summary>
        public static string GetserviceKindNameStr(string ywkind)
        {
            return ywkind != null && Names.ContainsKey(ywkind) ? Names[ywkind][1] : string.Empty;
        }
    }

    public static partial class ywlxName
    {
        /// <summary>The care programme of a business type code (et, ycf); the code itself when it is not known.</summary>
        public static string GetYwnameBywlx(string ywlx)
        {
            switch (ywlx)
            {
                case "et": return "儿童保健";
                case "ycf": return "孕产妇保健";
                default: return ywlx ?? string.Empty;
            }
        }
    }
}

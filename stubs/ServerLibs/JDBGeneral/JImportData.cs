// Stand-in for the maker's JDBGeneral.JImportData: new row ids. An id is the given prefix (a unit id, a phone number or
// random digits) followed by the time to the millisecond and a 3-digit counter, so ids made in one process never repeat.
using System;
using System.Threading;

namespace JDBGeneral
{
    public static partial class JImportData
    {
        private static int _seq;

        public static string GetTableid()
        {
            return GetTableid(string.Empty);
        }

        public static string GetTableid(string dwid)
        {
            int seq = Interlocked.Increment(ref _seq) % 1000;
            return (dwid ?? string.Empty) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + seq.ToString("000");
        }
    }
}

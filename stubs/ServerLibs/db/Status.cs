// Stand-in for the maker's db.Status: record-state rules; rule.qy ("in use") is the zt value of live rows (the handlers' own
// SQL writes zt=0 for live rows).
namespace db
{
    public static partial class Status
    {
        public enum rule : byte
        {
            qy = 0
        }
    }
}

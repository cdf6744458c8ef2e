// Stand-in for the maker's db.ECodeAndResult: the resultKind codes of the handlers' answers (1 done, 4 refused with a
// message, as the handlers also write them as numbers).
namespace db
{
    public enum ECodeAndResult : byte
    {
        OK = 1,
        UnknowError = 2,
        ErrInformation = 4
    }
}

// Stand-in for the maker's eroStandComm.DefaultValue: shared constants. const_deskey is our DES key (8 bytes) for the
// passwords EncryDec stores as hex; the maker's value is not known.
namespace eroStandComm
{
    public static partial class DefaultValue
    {
        public const string const_deskey = "AmSk2018";
    }
}

// Stand-in for the maker's eroStandComm.DefaultValue: shared constants. const_deskey is our DES key (8 bytes) for the
// passwords EncryDec stores as hex; the maker's value is not known. The DefaultValueFor* values stand for "not filled in"
// in the data models (the handlers compare with them instead of null): the type's own default, which a model left unset
// holds; SQL text writes the date as NULL (dbll.ModelSql.Value).
using System;

namespace eroStandComm
{
    public static partial class DefaultValue
    {
        public const string const_deskey = "AmSk2018";
        public static readonly DateTime DefaultValueForNullDate = DateTime.MinValue;
        public const int DefaultValueForInt = 0;
        public const byte DefaultValueForByte = 0;
        public const decimal DefaultValueForDecimal = 0m;
    }
}

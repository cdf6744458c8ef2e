// Stand-in for the maker's db.OperateMode10 (the ways of operating on data that the permission check, stored procedure
// xtgl_qxgl_czyqx, is asked about) and db.OperateMode (the mode named by the request's text: add, update, delete, read,
// audition, permit).
using System;

namespace db
{
    public enum OperateMode10
    {
        Unknown = 0,
        Add,
        Update,
        Delete,
        Read,
        Audition,
        Permit
    }

    public static partial class OperateMode
    {
        /// <summary>The mode named by the text (any case), Unknown when it names none.</summary>
        public static OperateMode10 GetOperateModeForCzfs(string czdm)
        {
            OperateMode10 mode;
            return !string.IsNullOrEmpty(czdm) && char.IsLetter(czdm.Trim()[0]) && Enum.TryParse(czdm.Trim(), true, out mode) && Enum.IsDefined(typeof(OperateMode10), mode) ? mode : OperateMode10.Unknown;
        }
    }
}

// Stand-in for the maker's dbll.bSjczrzmx: the files of growth-diary entries (table sj_czrz_mx of the common database, key mxid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjczrzmx
    {
        public static string AddSql(sj_czrz_mx model) { return ModelSql.Insert(DbHelper._DataBaseComm + ".dbo.sj_czrz_mx", model); }
    }
}

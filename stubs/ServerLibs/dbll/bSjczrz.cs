// Stand-in for the maker's dbll.bSjczrz: growth-diary entries (table sj_czrz of the common database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjczrz
    {
        public static string AddSql(sj_czrz model) { return ModelSql.Insert(DbHelper._DataBaseComm + ".dbo.sj_czrz", model); }
        public static void Add(sj_czrz model) { DbHelper.ExecuteSql(AddSql(model)); }
    }
}

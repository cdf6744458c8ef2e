// Stand-in for the maker's dbll.bSjwkzx: micro-class check-ins (table sj_wkzx of the common database, key zxid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjwkzx
    {
        public static void Add(sj_wkzx model) { DbHelper.ExecuteSql(ModelSql.Insert(DbHelper._DataBaseComm + ".dbo.sj_wkzx", model)); }
    }
}

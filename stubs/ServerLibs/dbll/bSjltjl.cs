// Stand-in for the maker's dbll.bSjltjl: chat messages (table sj_ltjl of the common database, key chatid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjltjl
    {
        private static string Table { get { return DbHelper._DataBaseComm + ".dbo.sj_ltjl"; } }

        public static sj_ltjl GetModel(string chatid) { return ModelSql.Get<sj_ltjl>(Table, "chatid", chatid); }
        public static void Add(sj_ltjl model) { DbHelper.ExecuteSql(ModelSql.Insert(Table, model)); }

        /// <summary>Writes the message back; database names the database to use, null for the common one.</summary>
        public static void Update(string database, sj_ltjl model)
        {
            DbHelper.ExecuteSql(ModelSql.Update((database ?? DbHelper._DataBaseComm) + ".dbo.sj_ltjl", model, "chatid"));
        }
    }
}

// Stand-in for the maker's dbll.bSjky: the app users' friends (table sj_ky of the common database, key sjid; one row per
// direction userid -> dfid): rows read by key or by the pair, their SQL text, and whether a pair is already friends.
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjky
    {
        private static string Table { get { return DbHelper._DataBaseComm + ".dbo.sj_ky"; } }

        public static sj_ky GetModel(string sjid) { return ModelSql.Get<sj_ky>(Table, "sjid", sjid); }
        public static sj_ky GetModel(string userid, string dfid) { return ModelSql.Get<sj_ky>(Table, "userid", userid, "dfid", dfid, "zt", (int)Status.rule.qy); }
        public static string UpdateSql(sj_ky model) { return ModelSql.Update(Table, model, "sjid"); }
        public static string InsertUpdateSqlForValue(sj_ky model) { return ModelSql.InsertUpdate(Table, model, "sjid"); }
        public static void Add(sj_ky model) { DbHelper.ExecuteSql(ModelSql.Insert(Table, model)); }
        public static void Update(sj_ky model) { DbHelper.ExecuteSql(UpdateSql(model)); }

        /// <summary>
        /// Whether userid already has a live request to dfid: bscy a request exists, bscyff it was answered (yz), bacy it was
        /// granted (tg). False (all three false) when there is none.
        /// </summary>
        public static bool isKangyou(string userid, string dfid, ref bool bscy, ref bool bscyff, ref bool bacy)
        {
            sj_ky ky = GetModel(userid, dfid);
            bscy = ky != null;
            bscyff = ky != null && ky.yz;
            bacy = ky != null && ky.tg;
            return bscy;
        }
    }
}

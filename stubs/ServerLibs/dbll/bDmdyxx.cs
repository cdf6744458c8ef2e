// Stand-in for the maker's dbll.bDmdyxx: subscriptions of operators and women to kinds of messages (table dm_dyxx of the
// code database, where AMS_Yw and AMS_Zsk read them; key xxlbid + dyb + dybid). The SQL is ours: values travel as parameters.
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmdyxx
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_dyxx"; } }

        /// <summary>The INSERT text of one subscription.</summary>
        public static string Add(dm_dyxx model) { return ModelSql.Insert(Table, model); }

        /// <summary>Operators of region dq (prefix), at region level xzjb or above, who subscribe to message kind xxlbid.</summary>
        public static bool GetDyCzy(string xxlbid, string dq, byte xzjb, ref DataTable dt)
        {
            return ModelSql.Fill(ModelSql.CzySelect("dwdm.dqid like @dq+'%' and czy.czyjb<=@xzjb and exists (select 1 from " + Table
                + " dy where dy.dyb='dm_qxgl_czy' and dy.dybid=czy.czyid and dy.xxlbid=@xxlbid and dy.zt=0 and dy.td=0)"),
                new Dictionary<string, object> { { "@dq", dq ?? "" }, { "@xzjb", xzjb }, { "@xxlbid", xxlbid ?? "" } }, ref dt);
        }

        public static dm_dyxx GetModel(string xxlbid, string dyb, string dybid) { return ModelSql.Get<dm_dyxx>(Table, "xxlbid", xxlbid, "dyb", dyb, "dybid", dybid); }
        public static string InsertUpdateSqlForValue(dm_dyxx model) { return ModelSql.InsertUpdate(Table, model, "xxlbid", "dyb", "dybid"); }
    }
}

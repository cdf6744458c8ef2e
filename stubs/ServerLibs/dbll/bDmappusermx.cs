// Stand-in for the maker's dbll.bDmappusermx: the identities bound to an app user (table dm_app_user_mx of the code database, key mxid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmappusermx
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_app_user_mx"; } }

        public static dm_app_user_mx GetModel(string mxid) { return ModelSql.Get<dm_app_user_mx>(Table, "mxid", mxid); }
        public static string AddSql(dm_app_user_mx model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(dm_app_user_mx model) { return ModelSql.Update(Table, model, "mxid"); }
        public static string InsertUpdateSqlForValue(dm_app_user_mx model) { return ModelSql.InsertUpdate(Table, model, "mxid"); }
        public static string Delete(string mxid) { return ModelSql.Delete(Table, "mxid", mxid); }

        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Add(dm_app_user_mx model) { return DbHelper.ExecuteSql(AddSql(model)) > 0; }
        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Update(dm_app_user_mx model) { return DbHelper.ExecuteSql(UpdateSql(model)) > 0; }
    }
}

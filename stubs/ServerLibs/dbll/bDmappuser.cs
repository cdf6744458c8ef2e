// Stand-in for the maker's dbll.bDmappuser: app users (table dm_app_user of the code database, key userid): the model read by its key and its SQL text.
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmappuser
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_app_user"; } }

        public static dm_app_user GetModel(string userid) { return ModelSql.Get<dm_app_user>(Table, "userid", userid); }
        public static string AddSql(dm_app_user model) { return ModelSql.Insert(Table, model); }
        public static string UpdateSql(dm_app_user model) { return ModelSql.Update(Table, model, "userid"); }

        /// <summary>Writes the row; false when nothing was written.</summary>
        public static bool Update(dm_app_user model) { return DbHelper.ExecuteSql(UpdateSql(model)) > 0; }
    }
}

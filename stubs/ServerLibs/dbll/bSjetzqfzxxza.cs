// Stand-in for the maker's dbll.bSjetzqfzxxza: learning-disorder screenings (table sj_etzqfz_xxza of the child-care database, key sjid).
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bSjetzqfzxxza
    {
        private static string Table { get { return DbHelper._DataBaseEtbj + ".dbo.sj_etzqfz_xxza"; } }

        public static sj_etzqfz_xxza GetModel(string sjid) { return ModelSql.Get<sj_etzqfz_xxza>(Table, "sjid", sjid); }
    }
}

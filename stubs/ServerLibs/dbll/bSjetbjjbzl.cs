// Stand-in for the maker's dbll.bSjetbjjbzl: child-care basic records (table sj_etbj_jbzl of the child-care database, key
// etid), read as dbsql.Sjetbjjbzl reads them.
using db;

namespace dbll
{
    public static partial class bSjetbjjbzl
    {
        public static sj_etbj_jbzl GetModel(string etid) { return dbsql.Sjetbjjbzl.GetModel(etid); }
    }
}

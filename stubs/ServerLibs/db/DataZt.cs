// Stand-in for the maker's db.DataZt: a row's state (the zt column): 0 normal, 1 deleted.
namespace db
{
    public enum DataZt : byte { 数据正常 = 0, 数据删除 = 1 }
}

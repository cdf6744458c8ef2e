// Stand-in for the maker's data model db.sj_etbj_bb_gmsfw (one row of the purchased-service report): AMSEtbj only
// declares a list of it, so it has no properties.
namespace db
{
    public partial class sj_etbj_bb_gmsfw
    {
    }
}

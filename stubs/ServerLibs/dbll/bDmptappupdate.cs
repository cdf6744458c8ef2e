// Stand-in for the maker's dbll.bDmptappupdate: the app's released versions (table dm_pt_appupdate of the knowledge-base
// database), a version found by number, app name and user group (yhz is a list of groups, matched as the handlers do).
using System.Collections.Generic;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmptappupdate
    {
        public static dm_pt_appupdate GetModel(string bbh, string yymc, string yhz)
        {
            return ModelSql.First<dm_pt_appupdate>("select top 1 * from " + DbHelper._DataBaseZsk + ".dbo.dm_pt_appupdate where zt=0 and bbh=@bbh and yymc=@yymc and yhz like '%'+@yhz+'%' order by last_modified desc",
                new Dictionary<string, object> { { "@bbh", bbh }, { "@yymc", yymc }, { "@yhz", yhz } });
        }
    }
}

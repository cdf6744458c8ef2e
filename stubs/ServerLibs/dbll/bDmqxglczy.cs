// Stand-in for the maker's dbll.bDmqxglczy: operators (table dm_qxgl_czy of the code database, key czyid), and the operators
// a message goes to, found by region, role (dm_qxgl_czyjs) or permission: rows of czyid, xm, dwid and the unit's name as mc
// and dwmc (the callers read either). The SQL is ours: values travel as parameters.
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace dbll
{
    public static partial class bDmqxglczy
    {
        private static string Table { get { return DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy"; } }

        public static dm_qxgl_czy GetModel(string czyid) { return ModelSql.Get<dm_qxgl_czy>(Table, "czyid", czyid); }

        /// <summary>Operators with role js in the units of region dq (a region id prefix).</summary>
        public static bool GetCzyByDqJs(string dq, string js, ref DataTable dt)
        {
            return ModelSql.Fill(ModelSql.CzySelect("dwdm.dqid like @dq+'%' and exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyjs js where js.czyid=czy.czyid and js.jsid=@js)"),
                new Dictionary<string, object> { { "@dq", dq ?? "" }, { "@js", js ?? "" } }, ref dt);
        }

        /// <summary>Operators with role js in the units assigned (dm_xzdq_pqyy, kind lb) to the regions under dq.</summary>
        public static bool GetCzyByDqJs(string dq, string lb, string js, ref DataTable dt)
        {
            return ModelSql.Fill(ModelSql.CzySelect("exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq_pqyy pqyy where pqyy.dwid=dwdm.dwid and pqyy.pqyylb=@lb and pqyy.xzdqid like @dq+'%') and exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyjs js where js.czyid=czy.czyid and js.jsid=@js)"),
                new Dictionary<string, object> { { "@dq", dq ?? "" }, { "@lb", lb ?? "" }, { "@js", js ?? "" } }, ref dt);
        }

        /// <summary>Operators with role js in unit dwid.</summary>
        public static bool GetCzyByJs(string dwid, string js, ref DataTable dt)
        {
            return ModelSql.Fill(ModelSql.CzySelect("dwdm.dwid=@dwid and exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyjs js where js.czyid=czy.czyid and js.jsid=@js)"),
                new Dictionary<string, object> { { "@dwid", dwid ?? "" }, { "@js", js ?? "" } }, ref dt);
        }

        /// <summary>Operators of unit dwid allowed operation czdm on object dxdm.</summary>
        public static bool GetCzyByQx(string dwid, string dxdm, string czdm, ref DataTable dt)
        {
            return ModelSql.Fill(ModelSql.CzySelect("dwdm.dwid=@dwid and exists (select 1 from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyqx qx where qx.czyid=czy.czyid and qx.dxdm=@dxdm and qx.czdm=@czdm)"),
                new Dictionary<string, object> { { "@dwid", dwid ?? "" }, { "@dxdm", dxdm ?? "" }, { "@czdm", czdm ?? "" } }, ref dt);
        }
    }
}

// Stand-in for the maker's dbll.bloginCzy: an operator's login. The operator (dm_qxgl_czy) is joined with its staff member,
// unit and region as the handlers' own operator queries join them; the password is compared in its stored DES form.
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;
using JGeneral;

namespace dbll
{
    public static partial class bloginCzy
    {
        private static string Select(string where)
        {
            return ModelSql.CzySelect("top 1 czy.czyid,czy.czyjb,rydm.xm,dwdm.dwid,dwdm.mc,xzdq.dqid,xzdq.xzdqid",
                " inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid", where);
        }

        private static loginCzy Read(string sql, Dictionary<string, object> ps)
        {
            loginCzy czy = ModelSql.First<loginCzy>(sql, ps);
            if (czy != null) czy.dqid_xq = JString.GetDqid_xq(czy.czyjb, czy.dqid);
            return czy;
        }

        /// <summary>The operator with this id; null when there is none.</summary>
        public static loginCzy Login(string czyid)
        {
            return Read(Select("czy.czyid=@czyid"), new Dictionary<string, object> { { "@czyid", czyid } });
        }

        /// <summary>Logs an operator in by login code and password: an empty operator, isb false and a message when that fails.</summary>
        public static loginCzy Login(string dm, string mm, ref bool isb, ref string strMsg)
        {
            loginCzy czy = Read(Select("czy.dm=@dm and czy.mm=@mm"), new Dictionary<string, object> {
                { "@dm", dm ?? string.Empty }, { "@mm", EncryDec.encDESEncryptStrToHex(mm ?? string.Empty, eroStandComm.DefaultValue.const_deskey) } });
            isb = czy != null;
            if (!isb) strMsg = "操作员账号或密码不正确";
            return czy ?? new loginCzy();
        }
    }
}

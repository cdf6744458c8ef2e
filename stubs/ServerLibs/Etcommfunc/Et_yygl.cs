// Stand-in for the maker's Etcommfunc.Et_yygl: appointments of children at primary hospitals (table sj_ty_jcyy of the
// child-care database): the appointment number and the checks before one is written.
using System;
using System.Collections.Generic;
using db;
using JDBGeneral;

namespace Etcommfunc
{
    public static partial class Et_yygl
    {
        private static int Count(string where, Dictionary<string, object> ps)
        {
            return Convert.ToInt32(DbHelper.GetSingle("select count(*) from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_jcyy where zt=0 and " + where, ps) ?? 0);
        }

        /// <summary>The appointment number: unit, service day (yyyyMMdd), half day and the place in that half day's queue (001, 002, ...).</summary>
        public static string Getorderno(sj_ty_jcyy model)
        {
            int n = Count("yydwid=@dwid and yyfwrq=@rq and sxw=@sxw", new Dictionary<string, object> {
                { "@dwid", model.yydwid ?? string.Empty }, { "@rq", model.yyfwrq.Date }, { "@sxw", model.sxw ?? string.Empty } });
            return model.yydwid + model.yyfwrq.ToString("yyyyMMdd") + model.sxw + (n + 1).ToString("000");
        }

        /// <summary>False with the reasons in strWarning when the appointment can't be made: a day before today, a half day
        /// other than am/pm, or the same child already holding this appointment on that day.</summary>
        public static bool ValidCheck(sj_ty_jcyy model, ref string strWarning)
        {
            string msg = string.Empty;
            if (model.yyfwrq.Date < DateTime.Today) msg += "预约日期不能早于今天；";
            if (model.sxw != "am" && model.sxw != "pm") msg += "上下午只能是am或pm；";
            if (string.IsNullOrEmpty(msg) && Count("fwdxid=@dx and yyxxid=@xx and yyfwrq=@rq", new Dictionary<string, object> {
                    { "@dx", model.fwdxid ?? string.Empty }, { "@xx", model.yyxxid ?? string.Empty }, { "@rq", model.yyfwrq.Date } }) > 0)
                msg += "该儿童当天已有此项预约；";
            strWarning += msg;
            return msg.Length == 0;
        }
    }
}

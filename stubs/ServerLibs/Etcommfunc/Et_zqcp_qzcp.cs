// Stand-in for the maker's Etcommfunc.Et_zqcp_qzcp: the guidance of a temperament assessment, read from the guidance
// texts of the child-care database (table dm_etzqfz_qzcp_jy: one text per temperament type qzlx, and with wd v1..v9
// per dimension conclusion jl, optionally per sex xb, in order xh).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using db;
using JDBGeneral;
using JGeneral;

namespace Etcommfunc
{
    public static partial class Et_zqcp_qzcp
    {
        /// <summary>The guidance for the child's temperament type and, when withDimensions, for each of its nine dimension
        /// conclusions, joined by "；" and safe inside a JSON string; empty when no text applies.</summary>
        public static string Getjudgereport(string dataBase, object xb, bool withDimensions, sj_etzqfz_rgcy_qzlb model)
        {
            Dictionary<string, object> ps = new Dictionary<string, object> { { "@qzlx", model.qzlx ?? string.Empty }, { "@xb", Convert.ToString(xb) } };
            string where = "(wd='qzlx' and jl=@qzlx)";
            if (withDimensions)
            {
                string[] jl = { model.v1_jl, model.v2_jl, model.v3_jl, model.v4_jl, model.v5_jl, model.v6_jl, model.v7_jl, model.v8_jl, model.v9_jl };
                for (int i = 0; i < jl.Length; i++)
                {
                    ps["@v" + (i + 1)] = jl[i] ?? string.Empty;
                    where += " or (wd='v" + (i + 1) + "' and jl=@v" + (i + 1) + ")";
                }
            }
            DataTable dt = DbHelper.Query("select jy from " + dataBase + ".dbo.dm_etzqfz_qzcp_jy where zt=0 and (isnull(xb,'')='' or xb=@xb) and (" + where + ") order by xh", ps).Tables[0];
            return string.Join("；", dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).Where(s => s.Length > 0)).ReplaceAll();
        }
    }
}

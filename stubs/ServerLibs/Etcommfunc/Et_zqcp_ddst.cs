// Stand-in for the maker's Etcommfunc.Et_zqcp_ddst: the conclusion of a drawing-based development screening (DDST)
// from the results of its single items (each already judged 正常/发育迟缓/忽略 when it was entered).
using System;
using System.Collections.Generic;
using System.Data;
using db;
using JDBGeneral;

namespace Etcommfunc
{
    public static partial class Et_zqcp_ddst
    {
        /// <summary>Fills listmx with one row per screened item of dt_hb and gives the screening its conclusion in obj_sjcp.jl
        /// and jbjl: 正常 with no delayed item, 可疑 with one, 异常 with two or more. False, with the items still to be
        /// tested in jbjl, when an item has no result or there is no item.</summary>
        public static bool Judge(string csrq, sj_etbj_zzcp_ddst obj_sjcp, List<sj_etbj_zzcp_ddstmx> listmx, DataTable dt_hb, ref string jbjl)
        {
            if (dt_hb.Rows.Count == 0) { jbjl = "没有可评测的项目；"; return false; }
            List<string> untested = new List<string>();
            foreach (DataRow dr in dt_hb.Rows)
                if (string.IsNullOrEmpty(Text(dr, "jgdm"))) untested.Add(Text(dr, "lbmc") + Text(dr, "mc"));
            if (untested.Count > 0) { jbjl = "以下项目还没有评测：" + string.Join("、", untested) + "；"; return false; }
            int delayed = 0;
            foreach (DataRow dr in dt_hb.Rows)
            {
                sj_etbj_zzcp_ddstmx mx = new sj_etbj_zzcp_ddstmx();
                mx.mxid = JImportData.GetTableid();
                mx.cpid = obj_sjcp.cpid;
                mx.dybid = Text(dr, "sjid");
                mx.lbdm = Text(dr, "lbdm");
                mx.xmmc = Text(dr, "mc");
                mx.jgdm = Text(dr, "jgdm");
                mx.jl = Text(dr, "jl");
                if (mx.jl == "发育迟缓") delayed++;
                listmx.Add(mx);
            }
            obj_sjcp.jl = delayed == 0 ? "正常" : delayed == 1 ? "可疑" : "异常";
            jbjl = obj_sjcp.jl;
            return true;
        }

        private static string Text(DataRow dr, string column)
        {
            return dr.Table.Columns.Contains(column) ? Convert.ToString(dr[column]) : string.Empty;
        }
    }
}

// Stand-in for the maker's AppPublic.AppIndex (shared app helpers), the members the perinatal handlers (AMS_Yw) call:
// reading the high-risk factors the app sends and writing them into the early-pregnancy high-risk ledger (sj_yqgl_gwtz,
// its factors sj_yqgl_gwtz_gwys) or a woman's high-risk case (sj_ycf_gwycf, its factors sj_ycf_gwycf_gwys).
// A factor is a node of the factor tree dm_ycf_gwys_fsfj (code dm, parent dm_f, name mc, zx: a child node) with a grade
// jb A-D. The app sends factors as a JSON array of codes (or of objects with dm/ysid) or as a comma list. A ledger counts
// its factors per grade (pfa..pfd, pfzf all), is as severe as its gravest grade (A 轻度, B 中度, C 重度, D 极重度高危) and,
// unless a level was set by hand (rgszjb), is managed at the level that severity asks for (township 5, county 4, city 3,
// province 2). A factor found by a hospital of level two or above (yyjb not 其它/无) counts as confirmed (qzyx).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using db;
using dbll;
using JDBGeneral;
using Newtonsoft.Json.Linq;

namespace AppPublic
{
    public partial class AppIndex
    {
        private static readonly string[] Grades = { "A", "B", "C", "D" };
        private static readonly string[] GwjbNames = { "轻度高危", "中度高危", "重度高危", "极重度高危" };

        public AppIndex(HttpContext c)
        {
        }

        /// <summary>The known factors among those sent (unknown codes left out, no factor twice); codes: their codes, comma-separated.</summary>
        public List<dm_ycf_gwys_fsfj> ParsegGwys(string gwys, ref string codes)
        {
            List<dm_ycf_gwys_fsfj> list = Lookup(Codes(gwys));
            codes = string.Join(",", list.Select(f => f.dm));
            return list;
        }

        /// <summary>The factors still in force (column ysid of dt) together with those sent.</summary>
        public List<dm_ycf_gwys_fsfj> parseListGwys(string gwys, DataTable dt, ref string codes)
        {
            List<dm_ycf_gwys_fsfj> list = Lookup(dt.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["ysid"])).Concat(Codes(gwys)));
            codes = string.Join(",", list.Select(f => f.dm));
            return list;
        }

        /// <summary>Adds to the list the parent of each child factor (a parent stands for its children in the records); codes as above.</summary>
        public void parseListGwys(List<dm_ycf_gwys_fsfj> list, ref string codes)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i].zx && !string.IsNullOrEmpty(list[i].dm_f) && !list.Any(f => f.dm == list[i].dm_f))
                {
                    dm_ycf_gwys_fsfj parent = bDmycfgwysfsfj.GetModel(list[i].dm_f);
                    if (parent != null) list.Add(parent);
                }
            codes = string.Join(",", list.Select(f => f.dm));
        }

        /// <summary>Queues into sql the ledger gwtz (new when add) graded by the factors, and each factor it does not hold yet.</summary>
        public void WriteGwtz(sj_yqgl_jbzl jbzl, sj_yqgl_gwtz gwtz, bool add, string codes, string dyb, string dybid, string sd, string yyjb, List<dm_ycf_gwys_fsfj> list, ArrayList sql)
        {
            if (string.IsNullOrEmpty(gwtz.ycfid)) gwtz.ycfid = jbzl.ycfid;
            byte[] n = Count(list);
            gwtz.pfa = n[0]; gwtz.pfb = n[1]; gwtz.pfc = n[2]; gwtz.pfd = n[3]; gwtz.pfzf = n[4];
            gwtz.gwjb = Gwjb(n);
            if (!gwtz.rgszjb) { gwtz.gljb = Gljb(n); gwtz.gljbmc = GljbName(gwtz.gljb); }
            gwtz.last_modified = DateTime.Now;
            sql.Add(add ? bSjyqglgwtz.AddSql(gwtz) : bSjyqglgwtz.UpdateSql(gwtz));
            foreach (dm_ycf_gwys_fsfj f in list)
                if (add || !Holds(DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys where zt=0 and zg=0 and gwtzid=@id", gwtz.gwtzid, f.dm))
                    sql.Add(bSjyqglgwtzgwys.AddSql(new sj_yqgl_gwtz_gwys { gwysid = JImportData.GetTableid(gwtz.dwid), gwtzid = gwtz.gwtzid, ysid = f.dm, dwid = gwtz.dwid,
                        qzyx = Confirms(yyjb), qzyx_sj = Confirms(yyjb) ? DateTime.Now : DateTime.MinValue, zg = false }));
        }

        /// <summary>Queues into sql the case gwycf (new when add: found at week/day yz of unit yy by ys) graded by the factors, and each factor it does not hold yet.</summary>
        public void WriteGwycf(sj_ycf_jbzl jbzl, sj_ycf_gwycf gwycf, bool add, string codes, string yz, int yz2, string yzlx, string yy, string yyid, string ys, string sd, string yyjb, List<dm_ycf_gwys_fsfj> list, ArrayList sql)
        {
            if (string.IsNullOrEmpty(gwycf.ycfid)) gwycf.ycfid = jbzl.ycfid;
            if (add) { gwycf.jdyz = yz; gwycf.jdyz2 = yz2; gwycf.yzdw = yzlx; gwycf.jdyy = yy; gwycf.jdys = ys; }
            byte[] n = Count(list);
            gwycf.pfa = n[0]; gwycf.pfb = n[1]; gwycf.pfc = n[2]; gwycf.pfd = n[3]; gwycf.pfzf = n[4];
            gwycf.gwjb = Gwjb(n);
            gwycf.gwbz = string.Join("；", list.Select(f => f.mc));
            if (!gwycf.rgszjb) { gwycf.gljb = Gljb(n); gwycf.gljbmc = GljbName(gwycf.gljb); }
            gwycf.last_modified = DateTime.Now;
            sql.Add(add ? bSjycfgwycf.AddSql(gwycf) : bSjycfgwycf.UpdateSql(gwycf));
            foreach (dm_ycf_gwys_fsfj f in list)
                if (add || !Holds(DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_gwys where zt=0 and zg=0 and gwycfid=@id", gwycf.gwycfid, f.dm))
                    sql.Add(bSjycfgwycfgwys.AddSql(new sj_ycf_gwycf_gwys { gwycfysid = JImportData.GetTableid(yyid), gwycfid = gwycf.gwycfid, ycfid = gwycf.ycfid, ysid = f.dm, dwid = yyid, zg = false }));
        }

        private static IEnumerable<string> Codes(string gwys)
        {
            string text = (gwys ?? string.Empty).Trim();
            if (!text.StartsWith("[")) return text.Split(',').Select(s => s.Trim());
            return JArray.Parse(text).Select(t => t.Type == JTokenType.Object ? (string)(t["dm"] ?? t["ysid"] ?? t["id"]) : (string)t);
        }

        private static List<dm_ycf_gwys_fsfj> Lookup(IEnumerable<string> codes)
        {
            List<dm_ycf_gwys_fsfj> list = new List<dm_ycf_gwys_fsfj>();
            foreach (string dm in codes.Where(c => !string.IsNullOrEmpty(c)).Distinct())
            {
                dm_ycf_gwys_fsfj f = bDmycfgwysfsfj.GetModel(dm);
                if (f != null) list.Add(f);
            }
            return list;
        }

        private static bool Holds(string fromWhere, string id, string ysid)
        {
            return DbHelper.Query("select 1 from " + fromWhere + " and ysid=@ysid", new Dictionary<string, object> { { "@id", id ?? "" }, { "@ysid", ysid } }).Tables[0].Rows.Count > 0;
        }

        /// <summary>Factors per grade A..D, then all of them.</summary>
        private static byte[] Count(List<dm_ycf_gwys_fsfj> list)
        {
            byte[] n = new byte[5];
            foreach (dm_ycf_gwys_fsfj f in list)
            {
                int g = Array.IndexOf(Grades, (f.jb ?? "").Trim().ToUpperInvariant());
                if (g >= 0) n[g]++;
                n[4]++;
            }
            return n;
        }

        private static string Gwjb(byte[] n)
        {
            for (int g = 3; g >= 0; g--) if (n[g] > 0) return GwjbNames[g];
            return n[4] > 0 ? GwjbNames[0] : string.Empty;
        }

        private static byte Gljb(byte[] n)
        {
            for (int g = 3; g >= 0; g--) if (n[g] > 0) return (byte)(5 - g);
            return 5;
        }

        private static string GljbName(byte gljb)
        {
            switch (gljb) { case 2: return "省级"; case 3: return "市级"; case 4: return "县级"; default: return "乡级"; }
        }

        private static bool Confirms(string yyjb)
        {
            return !string.IsNullOrEmpty(yyjb) && yyjb != "其它" && yyjb != "无";
        }
    }
}

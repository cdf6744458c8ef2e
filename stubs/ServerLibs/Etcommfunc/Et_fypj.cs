// Stand-in for the maker's Etcommfunc.Et_fypj: a child's growth evaluation (height for age, weight for age, weight for
// height) against a growth standard. The standards' values are read from the child-care database, one row per
// standard (pjbz), sex (xb) and month of age (yl) or height (sg) with the seven points sd3n..sd3 (-3SD..+3SD) in the
// tables bz_et_nlsg, bz_et_nltz and bz_et_sgtz; a child is graded by where its value falls between them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JDBGeneral;

namespace Etcommfunc
{
    public static partial class Et_fypj
    {
        /// <summary>The growth standards.</summary>
        public enum Kind_fypjbz { 中国0到7岁 = 0, WHO新修订生长标准 = 1 }

        /// <summary>What the overall evaluation rests on.</summary>
        public enum Kind_fpezdbz { 身高体重 = 0, T0007004 = 1 }

        private static readonly string[] Points = { "sd3n", "sd2n", "sd1n", "sd0", "sd1", "sd2", "sd3" };
        private static readonly string[] PointNames = { "-3SD", "-2SD", "-1SD", "中位数", "+1SD", "+2SD", "+3SD" };

        /// <summary>The seven points of the standard row, null when the standard has no such row.</summary>
        private static double[] Standard(string dataBase, string table, Kind_fypjbz pjbz, string xb, string keyField, double key)
        {
            DataTable dt = DbHelper.Query("select top 1 " + string.Join(",", Points) + " from " + dataBase + ".dbo." + table
                + " where pjbz=@pjbz and xb=@xb and " + keyField + "=@key",
                new Dictionary<string, object> { { "@pjbz", (int)pjbz }, { "@xb", xb ?? string.Empty }, { "@key", key } }).Tables[0];
            if (dt.Rows.Count == 0 || Points.Any(p => !dt.Columns.Contains(p) || dt.Rows[0][p] is DBNull)) return null;
            return Points.Select(p => Convert.ToDouble(dt.Rows[0][p], CultureInfo.InvariantCulture)).ToArray();
        }

        private static int Months(DateTime csrq, DateTime rq)
        {
            return int.Parse(eroStandComm.dateTimeDiff.getAge(csrq, rq, eroStandComm.diffResultFormat.月数));
        }

        /// <summary>Heights of the weight-for-height table go in steps of 0.5 cm.</summary>
        private static double HeightKey(double sg) { return Math.Round(sg * 2, MidpointRounding.AwayFromZero) / 2; }

        /// <summary>The SD score: the value placed linearly between the standard's points (beyond ±3SD by the last step).</summary>
        private static double Zscore(double v, double[] sd)
        {
            int i = 0;
            while (i < 5 && v > sd[i + 1]) i++;
            double step = sd[i + 1] - sd[i];
            return step == 0 ? i - 3 : i - 3 + (v - sd[i]) / step;
        }

        /// <summary>The five grades of the deviation method: 下 below -2SD, 中下 to -1SD, 中 to +1SD, 中上 to +2SD, 上 above.</summary>
        private static string Grade5(double v, double[] sd)
        {
            if (v < sd[1]) return "下";
            if (v < sd[2]) return "中下";
            if (v <= sd[4]) return "中";
            if (v <= sd[5]) return "中上";
            return "上";
        }

        /// <summary>The percentile band of an SD score (P3, P10, P25, P50, P75, P90, P97).</summary>
        private static string Percentile(double z)
        {
            double[] cut = { -1.881, -1.282, -0.674, 0, 0.674, 1.282, 1.881 };
            string[] name = { "P3", "P10", "P25", "P50", "P75", "P90", "P97" };
            int i = 0;
            while (i < cut.Length && z >= cut[i]) i++;
            return i == 0 ? "<P3" : i == cut.Length ? ">P97" : name[i - 1] + "~" + name[i];
        }

        private static void Evaluate(double v, double[] sd, double[] sdBf, string low, ref string grade, ref string score, ref string text, ref string percentile, ref string judge)
        {
            if (sd == null) return;
            grade = Grade5(v, sd);
            score = Zscore(v, sd).ToString("0.00", CultureInfo.InvariantCulture);
            judge = v < sd[1] ? low : "正常";
            text = judge == "正常" ? grade : grade + "(" + judge + ")";
            if (sdBf != null) percentile = Percentile(Zscore(v, sdBf));
        }

        /// <summary>Height for age: the five grade, the SD score, the grade as shown, the percentile band (by the unit's
        /// standard) and the finding (生长迟缓 below -2SD). Nothing is set when the standard has no row for the child.</summary>
        public static void pj_sg(string dataBase, Kind_fypjbz pjbz, Kind_fypjbz pjbz_dwd, string xb, double sg, DateTime csrq, DateTime rq,
            ref string lcpj1, ref string lcpj2, ref string lcpj5, ref string bfpj1, ref string bfpj2)
        {
            int yl = Months(csrq, rq);
            Evaluate(sg, Standard(dataBase, "bz_et_nlsg", pjbz, xb, "yl", yl), Standard(dataBase, "bz_et_nlsg", pjbz_dwd, xb, "yl", yl), "生长迟缓",
                ref lcpj1, ref lcpj2, ref lcpj5, ref bfpj1, ref bfpj2);
        }

        /// <summary>Weight for age, as pj_sg (finding 低体重 below -2SD).</summary>
        public static void pj_tz(string dataBase, Kind_fypjbz pjbz, Kind_fypjbz pjbz_dwd, string xb, double tz, DateTime csrq, DateTime rq,
            ref string lcpj1, ref string lcpj2, ref string lcpj5, ref string bfpj1, ref string bfpj2)
        {
            int yl = Months(csrq, rq);
            Evaluate(tz, Standard(dataBase, "bz_et_nltz", pjbz, xb, "yl", yl), Standard(dataBase, "bz_et_nltz", pjbz_dwd, xb, "yl", yl), "低体重",
                ref lcpj1, ref lcpj2, ref lcpj5, ref bfpj1, ref bfpj2);
        }

        /// <summary>Weight for height: the finding (消瘦 below -2SD, 超重 above +2SD, 肥胖 above +3SD, else 正常), the SD score
        /// and the five grade with the finding when it is not 正常.</summary>
        public static void pj_sgtz(string dataBase, Kind_fypjbz pjbz, string xb, double sg, double tz, DateTime csrq, DateTime rq,
            ref string lcpd1, ref string lcpj1, ref string lcpj5)
        {
            double[] sd = Standard(dataBase, "bz_et_sgtz", pjbz, xb, "sg", HeightKey(sg));
            if (sd == null) return;
            lcpd1 = tz < sd[1] ? "消瘦" : tz > sd[6] ? "肥胖" : tz > sd[5] ? "超重" : "正常";
            lcpj1 = Zscore(tz, sd).ToString("0.00", CultureInfo.InvariantCulture);
            lcpj5 = lcpd1 == "正常" ? Grade5(tz, sd) : Grade5(tz, sd) + "(" + lcpd1 + ")";
        }

        /// <summary>The overall physical-development finding from the three grades: 消瘦/超重/肥胖 by weight for height,
        /// 生长迟缓 when height for age is 下, 低体重 when weight for age is 下, joined by 、; 正常 when none applies;
        /// empty when nothing was evaluated.</summary>
        public static string pj_tgfypj(string dataBase, Kind_fpezdbz fpezdbz, Kind_fypjbz pjbz, string tz_lcpj1, string sg_lcpj1, string sgtz_lcpj1,
            string xb, int yl, double sg, double tz)
        {
            if (string.IsNullOrEmpty(tz_lcpj1) && string.IsNullOrEmpty(sg_lcpj1) && string.IsNullOrEmpty(sgtz_lcpj1)) return string.Empty;
            List<string> found = new List<string>();
            if (!string.IsNullOrEmpty(sgtz_lcpj1) && sgtz_lcpj1 != "正常") found.Add(sgtz_lcpj1);
            if (sg_lcpj1 == "下") found.Add("生长迟缓");
            if (tz_lcpj1 == "下") found.Add("低体重");
            return found.Count == 0 ? "正常" : string.Join("、", found);
        }

        /// <summary>Haemoglobin (g/L) of a child: 正常 from 110, 轻度贫血 90-109, 中度贫血 60-89, 重度贫血 below 60.</summary>
        public static void pj_xss(int xss, ref string xss_pj)
        {
            xss_pj = xss >= 110 ? "正常" : xss >= 90 ? "轻度贫血" : xss >= 60 ? "中度贫血" : "重度贫血";
        }

        /// <summary>The standard a unit evaluates by (column fypjbz of its dm_dwdm row, by name); the Chinese standard when it names none.</summary>
        public static Kind_fypjbz getPjbz_fordwid(string dataBaseDm, string dwid)
        {
            return getPjbz_forstrname(Convert.ToString(DbHelper.GetSingle("select top 1 fypjbz from " + dataBaseDm + ".dbo.dm_dwdm where dwid=@dwid",
                new Dictionary<string, object> { { "@dwid", dwid ?? string.Empty } })));
        }

        /// <summary>The standard a name gives: WHO新修订生长标准 when it names WHO, else 中国0到7岁.</summary>
        public static Kind_fypjbz getPjbz_forstrname(string name)
        {
            return name != null && name.IndexOf("WHO", StringComparison.OrdinalIgnoreCase) >= 0 ? Kind_fypjbz.WHO新修订生长标准 : Kind_fypjbz.中国0到7岁;
        }

        public static string getPjmc_forpjbz(Kind_fypjbz pjbz)
        {
            return pjbz.ToString();
        }

        /// <summary>The standard's points for the child as one JSON object {"-3SD":..,...,"+3SD":..} (the caller wraps it in []):
        /// by month of age, or by height for bz_et_sgtz; empty when the standard has no such row.</summary>
        public static string getPjbzz(string dataBase, string table, Kind_fypjbz pjbz, string xb, int yl, double sg, double tz)
        {
            double[] sd = table == "bz_et_sgtz" ? Standard(dataBase, table, pjbz, xb, "sg", HeightKey(sg)) : Standard(dataBase, table, pjbz, xb, "yl", yl);
            if (sd == null) return string.Empty;
            return "{" + string.Join(",", PointNames.Select((n, i) => "\"" + n + "\":\"" + sd[i].ToString(CultureInfo.InvariantCulture) + "\"")) + "}";
        }
    }
}

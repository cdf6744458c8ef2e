/*
 * The directory and URL fields are resolved from appSettings each time a handler instance is
 * created. The fitness-report helpers turn item scores into levels, collect item names by level,
 * name the exercise direction of the lowest-scoring items, and build one remark line per item.
 * tzcp_get_maindlfx and tzcp_getonepjy use tzcp_xm to link each test item to its check-record
 * column and its direction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;

namespace AppMobile
{
    /// <summary>
    /// 知识库缺失的成员：上传/知识库文件的存放目录和网址（web.config 的 appSettings：htzkUploadDir、htzkUploadUrl、htzkZskDir、
    /// htzkZskUrl；目录可写网站根目录下的相对路径，网址可写站点下的相对路径），以及体质测评报告（getTzcpbg）的评价语。
    /// </summary>
    public partial class AMS_Zsk
    {
        /// <summary>
        /// These initializers run for each new instance and read configuration every time. The URL
        /// fields also depend on GetRootURI at that moment.
        /// </summary>
        private string htzkUploadDir = SettingDir("htzkUploadDir", "upload");
        private string htzkUploadUrl = SettingUrl("htzkUploadUrl", "upload");
        private string htzkZskDir = SettingDir("htzkZskDir", "zsk");
        private string htzkZskUrl = SettingUrl("htzkZskUrl", "zsk");

        /// <summary>目录设置：绝对路径原样，相对路径落在网站根目录下；以目录分隔符结尾，调用处直接拼接子目录和文件名</summary>
        private static string SettingDir(string key, string fallback)
        {
            string dir = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(dir)) dir = fallback;
            // A relative setting such as the fallback "upload" becomes the application root plus
            // "upload". The base directory is used when HttpRuntime.AppDomainAppPath is null,
            // which is the case outside an ASP.NET application.
            if (!Path.IsPathRooted(dir)) dir = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, dir);
            return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
        }

        /// <summary>网址设置：http(s) 网址原样，相对路径接在当前站点根网址（GetRootURI）后；以 / 结尾</summary>
        private static string SettingUrl(string key, string fallback)
        {
            string url = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(url)) url = fallback;
            if (!url.StartsWith("http://") && !url.StartsWith("https://")) url = GetRootURI() + "/" + url.TrimStart('/');
            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>测评项目（报告中的 x_mc）对应的检查字段和锻炼方向（身高、体重为形态指标，不指锻炼方向）</summary>
        private static readonly Dictionary<string, string[]> tzcp_xm = new Dictionary<string, string[]>
        {
            { "身高", new[] { "sc", "" } },
            { "体重", new[] { "tz", "" } },
            { "折返跑", new[] { "sz_zfp", "反应能力" } },
            { "立定跳远", new[] { "sz_ldty", "下肢力量" } },
            { "平衡木", new[] { "sz_phm", "平衡性" } },
            { "双脚跳", new[] { "sz_sjt", "协调性" } },
            { "网球掷远", new[] { "sz_wqzy", "上肢力量" } },
            { "体前倾", new[] { "sz_zwtqq", "柔韧性" } }
        };

        /// <summary>单项评分的等级：5 分优秀，4 分良好，3 分及以下归入较低（及格线及以下）一档</summary>
        private static int tzcp_dj(object pf)
        {
            // The score must convert to a number, otherwise Convert throws. 4.5 gives 4, and 2 or
            // 0 gives 3.
            decimal y = Convert.ToDecimal(pf);
            return y >= 5 ? 5 : y >= 4 ? 4 : 3;
        }

        /// <summary>
        /// 分类评价：把评分表 dt 中得分（fzd 列）落在 dj 等级的项目名称（mczd 列）加入 list；未评分的项目不计
        /// </summary>
        private void tzcp_get_flpj(string mczd, string fzd, int dj, DataTable dt, List<string> list)
        {
            foreach (DataRow dr in dt.Rows)
            {
                // Level 3 gathers every item scored below 4. The score column is read with fzd,
                // but the name column is read with mczd.
                if (!(dr[fzd] is DBNull) && tzcp_dj(dr[fzd]) == dj)
                    list.Add(dr[mczd].ToString());
            }
        }

        /// <summary>
        /// 主要锻炼方向：得分最低的素质项目（身高、体重除外）所对应的方向，并列最低的用“、”连接
        /// </summary>
        private string tzcp_get_maindlfx(DataTable dt, string mczd)
        {
            // The score column is always "y", whatever mczd names. Rows without a score, with a
            // name outside tzcp_xm, or with an empty direction (身高, 体重) are dropped.
            List<DataRow> rows = dt.Rows.Cast<DataRow>().Where(dr => !(dr["y"] is DBNull) && tzcp_xm.ContainsKey(dr[mczd].ToString())
                && tzcp_xm[dr[mczd].ToString()][1] != "").ToList();
            if (rows.Count == 0) return "全面锻炼";
            decimal min = rows.Min(dr => Convert.ToDecimal(dr["y"]));
            // With 立定跳远 2, 平衡木 2 and 双脚跳 4 the minimum is 2, giving "下肢力量、平衡性". Directions follow
            // row order, and Distinct drops repeats.
            return string.Join("、", rows.Where(dr => Convert.ToDecimal(dr["y"]) == min).Select(dr => tzcp_xm[dr[mczd].ToString()][1]).Distinct());
        }

        /// <summary>
        /// 一个项目的重点关注评价语：项目名称、检查成绩、评分和评价（取自检查记录 etdt），以及该项目所反映的锻炼方向
        /// </summary>
        private string tzcp_getonepjy(DataTable etdt, DataRow dr)
        {
            string xm = dr["x_mc"].ToString();
            if (!tzcp_xm.ContainsKey(xm)) return string.Empty;
            string zd = tzcp_xm[xm][0];
            // etdt must have at least one row; only its first row is read.
            DataRow jc = etdt.Rows[0];
            string pjy = "  【" + xm + "】";
            // The result column zd must exist in etdt, whereas the _pj column is checked for
            // first. For 立定跳远 with sz_ldty 85, y 3 and no _pj column, the line is "
            // 【立定跳远】成绩85，评分3分，应加强下肢力量的锻炼。" followed by a newline.
            if (!(jc[zd] is DBNull)) pjy += "成绩" + jc[zd].ToString() + "，";
            if (!(dr["y"] is DBNull)) pjy += "评分" + dr["y"].ToString() + "分";
            if (etdt.Columns.Contains(zd + "_pj") && !(jc[zd + "_pj"] is DBNull) && jc[zd + "_pj"].ToString() != "")
                pjy += "（" + jc[zd + "_pj"].ToString() + "）";
            if (tzcp_xm[xm][1] != "") pjy += "，应加强" + tzcp_xm[xm][1] + "的锻炼";
            return pjy + "。" + Environment.NewLine;
        }
    }
}

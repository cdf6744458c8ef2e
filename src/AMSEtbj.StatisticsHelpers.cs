/*
 * Two helpers for the child-health statistics. The first turns a residence-category name into a
 * code and an SQL filter on the child's registered address (xse.hkdz_dqid), using the county
 * prefix of the area id. The second merges the grouped rows of one statistic into a result table,
 * matching rows on the grouping columns the two tables share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// 根据户口名称获取户口类别：hklb 类别（all 全部 / bd 本地户口 / wd 外地户口），sqlWhere 儿童（xse）户口地的查询条件，
        /// xian 统计地区所在的县（地区身份前6位）。户口名称不在合法范围，或按本地/外地统计而地区不足县级时返回 false。
        /// </summary>
        private bool getHklbForHklbmc(string dqid, string hklbmc, out string hklb, out string sqlWhere, out string xian)
        {
            hklb = string.Empty;
            sqlWhere = string.Empty;
            // The county is the first 6 characters of the area id, so "330102001" gives "330102".
            // A null id or one shorter than 6 characters gives an empty county.
            xian = dqid != null && dqid.Length >= 6 ? dqid.Substring(0, 6) : string.Empty;
            switch (hklbmc)
            {
                // 全部 returns before the county check. It therefore succeeds even for an area id
                // shorter than 6 characters, and sqlWhere stays empty.
                case "全部": hklb = "all"; return true;
                case "本地户口": hklb = "bd"; break;
                case "外地户口": hklb = "wd"; break;
                default: return false;
            }
            // hklb is already set to bd or wd when this returns false.
            if (xian.Length == 0) return false;
            // isnull turns a missing address into '', so a child with no registered address counts
            // as 外地. The county passes through SqlText before it is spliced into the SQL.
            sqlWhere = hklb == "bd" ? " and xse.hkdz_dqid like '" + SqlText(xian) + "%'" : " and isnull(xse.hkdz_dqid,'') not like '" + SqlText(xian) + "%'";
            return true;
        }

        /// <summary>
        /// 业务指标统计：把一项统计（src，每组一行，人数在 rsField）填入结果表 target。与 target 同名的分组列相同的行合并为一行，
        /// 没有就新增一行（有 sjid 列时记为本次统计 id）；金额 jeField 取 src 的同名列。
        /// </summary>
        private void jxgl_setfield_etywsj(string id, string rsField, string bzField, string jeField, DataTable target, DataTable src)
        {
            // 分组列：src 与 target 都有、又不是人数/标准/金额的列
            List<DataColumn> keys = src.Columns.Cast<DataColumn>().Where(c => c.ColumnName != rsField && c.ColumnName != bzField
                && c.ColumnName != jeField && target.Columns.Contains(c.ColumnName)).ToList();
            foreach (DataRow sr in src.Rows)
            {
                // Keys are compared as strings, so DBNull and "" match each other. The search is
                // linear over target, and only the first matching row is used.
                DataRow row = target.Rows.Cast<DataRow>().FirstOrDefault(tr => keys.All(c => Convert.ToString(tr[c.ColumnName]) == Convert.ToString(sr[c])));
                if (row == null)
                {
                    row = target.NewRow();
                    foreach (DataColumn c in keys)
                        row[c.ColumnName] = sr[c];
                    if (target.Columns.Contains("sjid")) row["sjid"] = id;
                    target.Rows.Add(row);
                }
                // Counts and amounts are overwritten, not summed: a later src row with the same
                // keys replaces the value of an earlier one. The standard column bzField is kept
                // out of the keys and is never copied.
                if (target.Columns.Contains(rsField) && src.Columns.Contains(rsField)) row[rsField] = sr[rsField];
                if (target.Columns.Contains(jeField) && src.Columns.Contains(jeField)) row[jeField] = sr[jeField];
            }
        }
    }
}

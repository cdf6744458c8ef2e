/*
 * Lists prenatal check records for the mobile app as one page of JSON. YqjcGrid reads paging and
 * filter values from the request and turns the filters into a SQL condition fragment. It hands
 * that fragment, with the tables, columns, sort key and page bounds, to JImportData.JGetDataSet.
 * The resulting DataSet is appended to the shared _json buffer and wrapped with strCode and strMsg
 * by CallBackCode. ShorDqidLiteral prepares an area id for the LIKE prefixes in that fragment. The
 * method depends on the partial class's instance fields _size, _index, _eindex, _json, strCode and
 * strMsg.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using JGeneral;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using JDBGeneral;
using System.Data.SqlClient;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        //产检管理
        public string YqjcGrid()
        {
            try
            {
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }

                // An index of -1 asks for the first page; otherwise index is the number of rows
                // already loaded. With size 10, index -1 gives rows 1 to 10, and index 20 gives
                // _index 21 and _eindex 30.
                if (_index == -1)//分页
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index = _index + 1;
                }

                StringBuilder strWhere = new StringBuilder();
                // Only rows with zt 0 in both the base record and the check table are listed. Each
                // value in this fragment is wrapped in doubled quotes, and each quote in request
                // text becomes four, which is the same quoting level as the literals in strColumn
                // below.
                strWhere.Append(" and jbzl.zt=0  and yqjc.zt=0 ");
                if (!String.IsNullOrEmpty(Context.Request["ja"]))
                {
                    strWhere.Append(@" and jbzl.ja =''" + Context.Request["ja"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["xm"]))//姓名
                {
                    strWhere.Append(@" and jbzl.xm like ''%" + Context.Request["xm"].Replace("'", "''''") + "%''");
                }
                if (!String.IsNullOrEmpty(Context.Request["sz"]))
                {
                    strWhere.Append(@" and yqjc.sz =''" + Context.Request["sz"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["sfz_hm"]))//身份证号码
                {
                    strWhere.Append(@" and jbzl.sfz_hm =''" + Context.Request["sfz_hm"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["ycfbh"]))//档案编号
                {
                    strWhere.Append(@" and jbzl.ycfbh =''" + Context.Request["ycfbh"].Replace("'", "''''") + "''");
                }
                // The area filter defaults to the operator's own area, derived from Czy.czyjb and
                // Czy.dqid. A dqid from the request replaces it only when InOwnArea accepts it.
                string strDqlx = Context.Request["dqlx"];
                string strDqid = JGeneral.JString.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (InOwnArea(Context.Request["dqid"], strDqid))//地区ID
                {
                    strDqid = Context.Request["dqid"];
                }
                // dqlx chooses which address must start with the area prefix: household,
                // residence, either or both. Any other value, or none, adds no area condition.
                switch (strDqlx)
                {
                    case "hkdz": strWhere.Append(@" and jbzl.hkdz_dqid like ''" + ShorDqidLiteral(strDqid) + "%''"); break;
                    case "jtzz": strWhere.Append(@" and jbzl.jtzz_dqid like ''" + ShorDqidLiteral(strDqid) + "%''"); break;
                    case "or": strWhere.Append(@" and ((jbzl.hkdz_dqid like ''" + ShorDqidLiteral(strDqid) + "%'') or (jbzl.jtzz_dqid like ''" + ShorDqidLiteral(strDqid) + "%''))"); break;
                    case "and": strWhere.Append(@" and ((jbzl.hkdz_dqid like ''" + ShorDqidLiteral(strDqid) + "%'') and (jbzl.jtzz_dqid like ''" + ShorDqidLiteral(strDqid) + "%''))"); break;
                }
                if (!String.IsNullOrEmpty(Context.Request["dwid"]))//单位ID
                {
                    strWhere.Append(@" and yqjc.dwid =''" + Context.Request["dwid"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["jcys"]))
                {
                    strWhere.Append(@" and yqjc.jcys =''" + Context.Request["jcys"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["jdrq1"]))//建档日期段1
                {
                    strWhere.Append(@" and jbzl.jdrq >=''" + Context.Request["jdrq1"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["jdrq2"]))//建档日期段2
                {
                    // The end date is moved one day forward and compared with <, so records made
                    // at any time on the end day itself are included.
                    strWhere.Append(@" and jbzl.jdrq <''" + Convert.ToDateTime(Context.Request["jdrq2"]).AddDays(1) + "''");
                }

                // The visit label is a fixed first-visit text when sz is 1 and is otherwise built
                // from jccs. The colour column is filled through a database function with _gllx
                // only for records flagged gwycf, and is empty for the rest.
                string strColumn = @" yqjc.sjid,jbzl.ycfid,jbzl.xm,convert(varchar,yqjc.rq,23) as rq,yqjc.yz
                ,case when yqjc.sz=1 then ''首诊'' else ''第''+convert(varchar,jccs)+''次产检'' end as sz
                ,jbzl.ja,ISNULL(jbzl.bz,''../../images/tx.png'') as img,yqjc.bzzd,yqjc.jcyy,yqjc.jcys
                ,case when jbzl.gwycf=1 then " + DbHelper._DataBaseFnbj + ".dbo.GetGwZaColor(''" + _gllx + "'',jbzl.ycfid) else '''' end as gwycf_color,gwycf.gwjb,''" + _gllx + @"'' as gwgllx
                ,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc,jbzl.gwycf ";
                // The right join keeps every base record even when it has no active high-risk row,
                // because zt 0 is part of the join condition, so gwjb comes back null for those
                // records. The inner join limits the list to base records that have checks.
                string sTable = DbHelper._DataBaseFnbj + @".dbo.sj_ycf_gwycf gwycf right join " + DbHelper._DataBaseFnbj + @".dbo.sj_ycf_jbzl jbzl on gwycf.ycfid=jbzl.ycfid and gwycf.zt=0 inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yqjc yqjc on jbzl.ycfid=yqjc.ycfid ";

                // Rows are keyed by yqjc.sjid and ordered newest-created first within the _index
                // to _eindex window.
                DataSet ds = JImportData.JGetDataSet("yqjc.sjid", sTable, strColumn, _index, _eindex, "yqjc.cjrq", "desc", strWhere.ToString());
                _json.Append(JGeneral.JString.DataSetToAppList(ds, _index, _eindex, _size));

                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception e)
            {
                // On failure strCode keeps whatever value it already had, and the exception text
                // becomes the message.
                strMsg = JGeneral.JString.ReplaceAll(e.Message.ToString());
            }
            // The trailing comma left by the list builder is trimmed before the data is wrapped.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Returns the shortened area id with each quote made four, which matches the quoting of
        /// the other filter values. A null from ShorDqid passes through and becomes empty text when
        /// concatenated, which leaves a bare % pattern.
        /// </summary>
        private static string ShorDqidLiteral(string dqid)
        {
            string shortDqid = JGeneral.JString.ShorDqid(dqid);
            return shortDqid == null ? shortDqid : shortDqid.Replace("'", "''''");
        }

    }
}

/*
 * Serves the mobile app's child-health lists of children waiting for a service, built as SQL text
 * from request parameters and returned through JString.AppCallBackCode. Et_swzx_getmxsj returns
 * one page of a chosen list type for an operator's unit or region. Et_jkfw_getdfwsj returns an
 * unpaged list of the same four types, which can be narrowed to one child. getDfwsjforet joins
 * health-check and eye-referral tasks for one child and returns a total count with the rows. All
 * three write to the class fields strMsg, strCode and _json, and two also use _size, _index and
 * _eindex, so each call starts by clearing strMsg.
 */
using System;
using System.Data;
using System.Web;
using System.Text;
using Newtonsoft.Json.Linq;
using JDBGeneral;
using JGeneral;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// 转义嵌套在动态SQL字符串中的取值
        /// </summary>
        private static string EscapeNestedSql(string value)
        {
            // Each single quote becomes four, for text that sits inside a SQL string literal which
            // is itself inside another literal. Example: O'Brien becomes O''''Brien, which is
            // O''Brien after the outer literal is read and O'Brien after the inner one. Null and
            // empty input come back unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''''");
        }

        /// <summary>
        /// 转义SQL字符串常量中的取值
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Each single quote becomes two, for text placed directly inside one SQL string
            // literal, so O'Brien becomes O''Brien. Null and empty input come back unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }

        #region 儿童健康系统

        /// <summary>
        ///获取儿童待服务明细数据（分页）
        /// </summary>
        public string Et_swzx_getmxsj()
        {
            // Any exception below, including a failed number conversion of size, index or czyjb,
            // skips the query and sets strMsg from the exception message.
            try
            {
                #region"分页"
                // A parameter that is missing keeps the value _size or _index already holds,
                // because these are class fields.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // index -1 asks for the first page, so with size 10 the row range becomes 1 to 10.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    // In every other case index counts rows the app already holds. Example: index
                    // 10 and size 10 give _index 11 and _eindex 20.
                    _eindex = _index + _size;
                    _index = _index + 1;    //_index从1开始
                }

                #endregion

                #region 接收参数
                // strMsg collects every validation message, and the query runs only if it is still
                // empty after the checks.
                strMsg = string.Empty;
                string ywlb = Context.Request["ywlb"];                //操作类型
                string czyid = Context.Request["czyid"];                //操作员id
                // Values that end up in the where text go through EscapeNestedSql because that
                // text is written with doubled quotes for a second level of quoting.
                string dwid = EscapeNestedSql(Context.Request["dwid"]);                 //操作员单位ID
                string czylx= Context.Request["userid"];                //APP用户级别
                string sj1 = Context.Request["sj1"];                    //开始时间
                string sj2 = Context.Request["sj2"];                    //结束时间
                string fwsj = EscapeNestedSql(Context.Request["fwsj"]);                  //服务时间
                string fwdwid = EscapeNestedSql(Context.Request["fwdwid"]);                  //服务单位ID

                try
                {

                    // The dates are not escaped, but they pass through DateTime and reach the SQL
                    // only as yyyy-MM-dd text.
                    if (!string.IsNullOrEmpty(sj1))
                    {
                        sj1 = Convert.ToDateTime(sj1).ToString("yyyy-MM-dd");
                    }

                    if (!string.IsNullOrEmpty(sj2))
                    {
                        // The end date is moved forward one day so a plain date still covers the
                        // whole last day. Example: 2020-03-05 becomes 2020-03-06 here. The date
                        // filters compare with a strict "<".
                        sj2 = Convert.ToDateTime(sj2).AddDays(1).ToString("yyyy-MM-dd");
                    }
                }
                catch (Exception err)
                {
                    // A date that cannot be parsed leaves its message in strMsg, and that message
                    // stops the query from running.
                    strMsg += err.Message;
                }

                // With the trailing % the region id becomes a LIKE prefix pattern, so it matches
                // the given id and every longer id that starts with it.
                string dqid_xq = EscapeNestedSql(Context.Request["dqid_xq"]);                       //名称地区ID
                if (!string.IsNullOrEmpty(dqid_xq))
                    dqid_xq = dqid_xq + "%";
                string dqid_xian = string.Empty;
                // The county code is taken only when dqid_xq has at least six characters with
                // the % added; otherwise it stays empty for the checks below.
                if (dqid_xq != null && dqid_xq.Length >= 6)
                    dqid_xian = dqid_xq.Substring(0, 6);
                string czyjb = Context.Request["czyjb"];                   //操作员级别

                // Only the four known list types need no operator id. Any other non-empty type
                // still requires czyid.
                if (string.IsNullOrEmpty(ywlb))
                    strMsg += "业务类别不能为空! ";
                else if (ywlb != "xsedjd" && ywlb != "xsedfs" && ywlb != "gwedfs"&& ywlb != "jkjcdfw")
                    if (string.IsNullOrEmpty(czyid))
                        strMsg += "操作员 不能为空！ ";
                if (string.IsNullOrEmpty(czylx))
                    strMsg += "App用户身份不能为空！ ";
                if (string.IsNullOrEmpty(dwid))
                    strMsg += "操作员所属单位不能为空！";
                if (string.IsNullOrEmpty(dqid_xq))
                    strMsg += "管辖辖区 不能为空！ ";
                if (string.IsNullOrEmpty(czyjb))
                    strMsg += "操作员级别 不能为空！ ";
                // The health-check list works out age on fwsj and matches service items by county,
                // so it needs both values.
                if (ywlb == "jkjcdfw")
                {
                    if (string.IsNullOrEmpty(fwsj))
                        strMsg += "服务时间不能为空！";
                    if (string.IsNullOrEmpty(dqid_xian))
                        strMsg += "所属区县不能为空！";
                }
                // Name, sex and mother's name are optional filters. Name and mother's name are
                // matched as prefixes.
                string xm = EscapeNestedSql(Context.Request["xm"]);  
                string xb = EscapeNestedSql(Context.Request["xb"]);
                string mq_xm= EscapeNestedSql(Context.Request["mq_xm"]);
                #endregion

                #region 业务处理

                // The query pieces stay empty unless one of the four branches below fills them.
                // Each where clause begins with " and" so it can be added after an existing
                // condition.
                StringBuilder _strwhere = new StringBuilder();                    //查询条件

                string _dd = string.Empty;              //查询字段
                string _cj = string.Empty;              //数据表
                string _tj = string.Empty;              //主键
                string _ly = string.Empty;              //排序字段
                string strgz = string.Empty;   //排序方式

                if (string.IsNullOrEmpty(strMsg))
                {
                    if (ywlb == "xsedjd") {
                        // The quotes are doubled because this text is embedded in another SQL
                        // string. The list keeps zt=0 rows with fmdj=1 that are more than 7 days
                        // past the birth date and give dbo.month_yl below 7 for today. It drops
                        // children that already have a sj_etbj_jbzl row with zt=0 and jd=1.
                        _strwhere.Append(@" and xse.zt=0 and xse.fmdj=1 and DATEDIFF(day,xse.csrq,''"+DateTime.Now.ToString("yyyy-MM-dd") + "'')>7 and dbo.month_yl(xse.csrq,''"+DateTime.Now.ToString("yyyy-MM-dd") + "'')<7 "
 + " and xse.etid not in (select etid from "+DbHelper._DataBaseEtbj+".dbo.sj_etbj_jbzl where zt=0 and jd=1 )");
                        // Example: czyjb 99 filters by the operator's unit (gsdwid or jsyyid equal
                        // to dwid). czyjb 98 or lower filters by region prefix on hkdz_dqid or
                        // gsd_dqid.
                        if (Convert.ToInt16(czyjb) > 98)
                            _strwhere.Append(" and (isnull(gsdwid,'''')=''" + dwid + "'' or jsyyid=''" + dwid + "'')");
                        else
                            _strwhere.Append("and(hkdz_dqid like ''" + dqid_xq + "'' or gsd_dqid like ''" + dqid_xq + "'')");
                        // sj2 was already moved one day ahead, so together these bound the birth
                        // date to the whole chosen range.
                        if (!string.IsNullOrEmpty(sj1))
                            _strwhere.Append(" and csrq>=''" + sj1 + "''");
                        if (!string.IsNullOrEmpty(sj2))
                            _strwhere.Append(" and csrq<''" + sj2 + "''");
                        if (!string.IsNullOrEmpty(xm))
                            _strwhere.Append(" and xm like ''" + xm + "%'' ");
                        if (!string.IsNullOrEmpty(xb))
                            _strwhere.Append(" and xb=''" + xb + "''");
                        if (!string.IsNullOrEmpty(mq_xm))
                            _strwhere.Append(" and mq_xm like ''" + mq_xm + "%''");

                        // Rows are paged by etid and sorted by birth date, newest first.
                        _dd = "grid,etid,xm,xb,convert(varchar(10),csrq,23) as csrq,mq_xm,jsyy,jsys,fmfs,hkdz_dqfhmc,jtzz_dqfhmc,gsdwmc";
                        _cj = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse";
                        _tj = "etid";
                        _ly = "csrq";
                        strgz = "desc";
                    }
                    // Newborn visits cover children with fmdj=1 or a sj_etbj_jbzl row (jd=1, zt=0)
                    // who are more than 7 and fewer than 45 days past birth. Children that already
                    // have a sj_et_jtfs row with zt=0 are left out.
                    if (ywlb == "xsedfs") {
                        _strwhere.Append(@" and xse.zt=0 and  (xse.fmdj=1 or etid in (select etid from " + DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl where jd=1 and zt=0)) and DATEDIFF(day,xse.csrq,''" + DateTime.Now.ToString("yyyy-MM-dd") + "'')>7 and DATEDIFF(day,xse.csrq,''" + DateTime.Now.ToString("yyyy-MM-dd") + "'')<45 " 
+" and xse.etid not in (select etid from "+DbHelper._DataBaseEtbj+@".dbo.sj_et_jtfs where zt=0 )");

                        // In this branch the unit filter checks only gsdwid, not jsyyid.
                        if (Convert.ToInt16(czyjb) > 98)
                            _strwhere.Append(" and isnull(gsdwid,'''')=''" + dwid + "''");
                        else
                            _strwhere.Append("and(hkdz_dqid like ''" + dqid_xq + "'' or gsd_dqid like ''" + dqid_xq + "'')");
                        if (!string.IsNullOrEmpty(sj1))
                            _strwhere.Append(" and csrq>=''" + sj1 + "''");
                        if (!string.IsNullOrEmpty(sj2))
                            _strwhere.Append(" and csrq<''" + sj2 + "''");
                        if (!string.IsNullOrEmpty(xm))
                            _strwhere.Append(" and xm like ''" + xm + "%'' ");
                        if (!string.IsNullOrEmpty(xb))
                            _strwhere.Append(" and xb=''" + xb + "''");
                        if (!string.IsNullOrEmpty(mq_xm))
                            _strwhere.Append(" and mq_xm like ''" + mq_xm + "%''");

                        _dd = "grid,etid,xm,xb,convert(varchar(10),csrq,23) as csrq,mq_xm,jsyy,jsys,fmfs,hkdz_dqfhmc,jtzz_dqfhmc,gsdwmc";
                        _cj = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse";
                        _tj = "etid";
                        _ly = "csrq";
                        strgz = "desc";
                    }
                    // High-risk follow-up rows are sj_etbj_gweza rows with zt=0 and ja=0 that have
                    // no zt=0 follow-up record in sj_etbj_gweza_sfjl.
                    if (ywlb == "gwedfs") {
                        _strwhere.Append(" and gweza.zt=0 and gweza.ja=0  and gwezaid not in (select gwezaid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl where zt=0) ");
                        if (Convert.ToInt16(czyjb) > 98)
                            _strwhere.Append(" and isnull(xse.gsdwid,'''')=''" + dwid + "''");
                        else
                            _strwhere.Append("and( gsd_dqid like ''" + dqid_xq + "'' or hkdz_dqid like ''" + dqid_xq + "'')");
                        // The date range applies to gweza.jdrq here, not to the birth date.
                        if (!string.IsNullOrEmpty(sj1))
                            _strwhere.Append(" and gweza.jdrq>=''" + sj1 + "''");
                        if (!string.IsNullOrEmpty(sj2))
                            _strwhere.Append(" and gweza.jdrq<''" + sj2 + "''");
                        if (!string.IsNullOrEmpty(xm))
                            _strwhere.Append(" and xm like ''" + xm + "%'' ");
                        if (!string.IsNullOrEmpty(xb))
                            _strwhere.Append(" and xb=''" + xb + "''");
                        if (!string.IsNullOrEmpty(mq_xm))
                            _strwhere.Append(" and mq_xm like ''" + mq_xm + "%''");
                        // gwys comes from a database function evaluated for each gwezaid, and
                        // paging uses gwezaid as the key.
                        _dd = "xse.grid,xse.etid,xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,gweza.gwezaid,convert(varchar(10),gweza.jdrq,23) as jdrq,gweza.jddwmc,gweza.jdys," + DbHelper._DataBaseEtbj + ".dbo.etbj_getgwys(gweza.gwezaid) as gwys ";
                        _cj = " " + DbHelper._DataBaseEtbj + @".dbo.sj_etbj_gweza gweza inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse on xse.etid=gweza.etid and xse.zt=0 inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl jbzl on jbzl.etid=xse.etid and jbzl.zt=0 and jbzl.jd=1";
                        _tj = "gweza.gwezaid";
                        _ly = "gweza.jdrq";
                        strgz = "desc";
                    }
                    
                    // This branch ignores sj1 and sj2. Age and service items are worked out on
                    // fwsj.
                    if (ywlb == "jkjcdfw") {
                        _dd = " xse.etid,xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,xse.gsd_dqfhmc ,xse.gsdwmc,xse.hkdz_dqfhmc,xse.jtzz_dqfhmc+ISNULL(xse.jtzz_mx,'''') as jtzz";
                        _dd += " ,xse.mq_xm," + DbHelper._DataBaseEtbj + ".dbo.fun_sznl(xse.csrq,''" + fwsj+ "'',''2'') as sznl,fwxm.sdmc";
                        _cj = " " + DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid  ";
                        // A child is paired with each dm_et_fwxm item of the county whose sd1 to
                        // sd2 band contains dbo.month_yl for the birth date and fwsj, and whose
                        // code starts with etbj_jkjc.
                        _cj += " inner join " + DbHelper._DataBaseEtbj + @".dbo.dm_et_fwxm  fwxm on dbo.month_yl(xse.csrq,''"+fwsj+ "'')>=fwxm.sd1 and dbo.month_yl(xse.csrq,''" + fwsj + "'')<=fwxm.sd2 and dqid_xian =''"+dqid_xian+ "'' and fwxm.dm like ''etbj_jkjc%''  ";
                        _cj += " left join  "+DbHelper._DataBaseEtbj+@".dbo.vw_etbj_tjzl_all jkjc on jkjc.etid=xse.etid and jkjc.yl>=fwxm.sd1 and jkjc.yl<=fwxm.sd2  ";
                        // Only children with an active sj_etbj_jbzl row (zt=0, ja=0, jd=1) for
                        // whom dbo.GetBetweenDateYear gives less than 7 are kept.
                        _strwhere.Append(@" and xse.zt=0 and jbzl.zt=0 and jbzl.ja=0 and jbzl.jd=1 and  dbo.GetBetweenDateYear(xse.csrq,''" + fwsj + @"'')<7   ");
                        // A child who already has a vw_etbj_tjzl_all row whose yl falls in the
                        // matched item's band is removed for that item.
                        _strwhere.Append(@" and not exists (select etid,rq from " + DbHelper._DataBaseEtbj + ".dbo.vw_etbj_tjzl_all where yl>=fwxm.sd1 and yl<=fwxm.sd2  and etid=xse.etid)  ");
                        // dqid_xq already ends in %, so this pattern ends in %%, which LIKE
                        // matches the same way as a single %.
                        _strwhere.Append(@"and (isnull(xse.gsd_dqid,'''') like ''"+dqid_xq+"%'')");
                        if (Convert.ToInt16(czyjb) > 98)
                            _strwhere.Append(" and isnull(xse.gsdwid,'''')=''" + dwid + "''");
                        else
                            _strwhere.Append("and( gsd_dqid like ''" + dqid_xq + "%'')");
                        if (!string.IsNullOrEmpty(xm))
                            _strwhere.Append(" and xm like ''" + xm + "%'' ");
                        if (!string.IsNullOrEmpty(xb))
                            _strwhere.Append(" and xb=''" + xb + "''");
                        if (!string.IsNullOrEmpty(mq_xm))
                            _strwhere.Append(" and mq_xm like ''" + mq_xm + "%''");

                        // fwdwid adds an exact unit filter on top of the level-based filter above.
                        if (!string.IsNullOrEmpty(fwdwid))
                            _strwhere.Append(" and  (isnull(xse.gsdwid,'''')=''" + fwdwid + "'')");
                        _tj = "xse.etid";
                        _ly = "xse.csrq";
                        strgz = "desc";
                    }




                    // The row range _index to _eindex, key, table source, field list, sort field,
                    // sort direction and where text are passed together to produce the page.
                    DataSet ds = JImportData.JGetDataSet(_tj, _cj, _dd, _index, _eindex, _ly, strgz, _strwhere.ToString());


                    // The page is converted to the app list format with the same range and size
                    // and appended to the shared _json builder.
                    _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // strCode is not set here, so the response carries whatever code the field already
                // held along with the exception message.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // A trailing comma in _json is trimmed before the data is wrapped into the response.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        

        #endregion

        #region 基卫-健康服务
        #region【客户端服务调用-接口方法】
        /// <summary>
        /// 获取单一个案待服务数据
        /// </summary>
        /// <returns></returns>
        public string Et_jkfw_getdfwsj()
        {
            // Here the SQL is sent straight to DbHelper.Query, so literals use single quotes and
            // etid is escaped with EscapeSqlLiteral. Nothing is paged.
            try
            {
                strMsg = string.Empty;

                // 接收参数
                string ywlb = Context.Request["ywlb"];                // 业务类别
                // etid is optional. Left empty, each branch returns every case that fits its
                // rules.
                string etid = EscapeSqlLiteral(Context.Request["etid"]);                // 个案ID
                string czylx = Context.Request["userid"];                // APP用户级别

                #region 必备参数
                if (string.IsNullOrEmpty(ywlb))
                    strMsg += "业务类别不能为空! ";
                if (string.IsNullOrEmpty(czylx))
                    strMsg += "App用户身份不能为空！ ";

                // An empty ywlb also fails this check, so it gets both messages.
                if (ywlb != "xsedjd" && ywlb != "xsedfs" && ywlb != "gwedfs" && ywlb != "jkjcdfw")
                    strMsg += "服务类别不正确";
                #endregion
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder _strwhere = new StringBuilder();                    //查询条件
                    string _dd = string.Empty;              //查询字段
                    string _cj = string.Empty;              //数据表
                    string _tj = string.Empty;              //主键
                    string _ly = string.Empty;              //排序字段
                    string _gz = string.Empty;              //排序方式

                    #region【全部查询】
                    // 新生儿待建档
                    if (ywlb == "xsedjd")
                    {
                        // The conditions match the paged newborn registration list in
                        // Et_swzx_getmxsj, with no unit, region, date or name filters.
                        _strwhere.Append(@" and xse.zt=0 and xse.fmdj=1 and DATEDIFF(day,xse.csrq,'" + DateTime.Now.ToString("yyyy-MM-dd") + "')>7 and dbo.month_yl(xse.csrq,'" + DateTime.Now.ToString("yyyy-MM-dd") + "')<7  and xse.etid not in (select etid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where zt=0 and jd=1 )");
                        if (!string.IsNullOrEmpty(etid)) _strwhere.Append(" and etid='" + etid + "'");

                        _dd = "grid,etid,xm,xb,convert(varchar(10),csrq,23) as csrq,mq_xm,jsyy,jsys,fmfs,hkdz_dqfhmc,jtzz_dqfhmc,gsdwmc";
                        _cj = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse";
                        _tj = "etid";
                        _ly = "csrq";
                        _gz = "desc";
                    }

                    // 新生儿待访视
                    if (ywlb == "xsedfs")
                    {
                        _strwhere.Append(@" and xse.zt=0 and  (xse.fmdj=1 or etid in (select etid from " + DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl where jd=1 and zt=0)) and DATEDIFF(day,xse.csrq,'" + DateTime.Now.ToString("yyyy-MM-dd") + "')>7 and DATEDIFF(day,xse.csrq,'" + DateTime.Now.ToString("yyyy-MM-dd") + "')<45  and xse.etid not in (select etid from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_jtfs where zt=0 )");
                        if (!string.IsNullOrEmpty(etid)) _strwhere.Append(" and etid='" + etid + "'");

                        _dd = "grid,etid,xm,xb,convert(varchar(10),csrq,23) as csrq,mq_xm,jsyy,jsys,fmfs,hkdz_dqfhmc,jtzz_dqfhmc,gsdwmc";
                        _cj = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse";
                        _tj = "etid";
                        _ly = "csrq";
                        _gz = "desc";
                    }

                    // 高危儿待访视
                    if (ywlb == "gwedfs")
                    {
                        _strwhere.Append(" and gweza.zt=0 and gweza.ja=0  and gwezaid not in (select gwezaid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl where zt=0) ");
                        if (!string.IsNullOrEmpty(etid)) _strwhere.Append(" and xse.etid ='" + etid + "'");

                        _dd = "xse.grid,xse.etid,xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,gweza.gwezaid,convert(varchar(10),gweza.jdrq,23) as jdrq,gweza.jddwmc,gweza.jdys," + DbHelper._DataBaseEtbj + ".dbo.etbj_getgwys(gweza.gwezaid) as gwys ";
                        _cj = " " + DbHelper._DataBaseEtbj + @".dbo.sj_etbj_gweza gweza inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse on xse.etid=gweza.etid and xse.zt=0 inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl jbzl on jbzl.etid=xse.etid and jbzl.zt=0 and jbzl.jd=1";
                        _tj = "gweza.gwezaid";
                        _ly = "gweza.jdrq";
                        _gz = "desc";
                    }

                    // 健康检测待服务任务
                    if (ywlb == "jkjcdfw")
                    {
                        // Age and service items are worked out on today's date, and the county
                        // value is fixed rather than taken from the request.
                        string sj = DateTime.Now.ToString("yyyy-MM-dd");
                        string dqid_xian = "530126";
                        _dd = " xse.etid,xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,xse.gsd_dqfhmc ,xse.gsdwmc,xse.hkdz_dqfhmc,xse.jtzz_dqfhmc+ISNULL(xse.jtzz_mx,'') as jtzz";
                        _dd += " ,xse.mq_xm," + DbHelper._DataBaseEtbj + ".dbo.fun_sznl(xse.csrq,'" + sj + "','2') as sznl,fwxm.sdmc";
                        _cj = " " + DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse inner join "+ DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid  ";
                        _cj += " inner join " + DbHelper._DataBaseEtbj + @".dbo.dm_et_fwxm  fwxm on dbo.month_yl(xse.csrq,'" + sj + "')>=fwxm.sd1 and dbo.month_yl(xse.csrq,'" + sj + "')<=fwxm.sd2 and dqid_xian ='" + dqid_xian + "' and fwxm.dm like 'etbj_jkjc%'  ";
                        _cj += " left join  "+DbHelper._DataBaseEtbj+@".dbo.vw_etbj_tjzl_all jkjc on jkjc.etid=xse.etid and jkjc.yl>=fwxm.sd1 and jkjc.yl<=fwxm.sd2  ";
                        _strwhere.Append(@" and xse.zt=0 and jbzl.zt=0 and jbzl.ja=0 and jbzl.jd=1 and  dbo.GetBetweenDateYear(xse.csrq,'"+sj+@"')<7   ");
                        _strwhere.Append(@" and not exists (select etid,rq from " + DbHelper._DataBaseEtbj + ".dbo.vw_etbj_tjzl_all where yl>=fwxm.sd1 and yl<=fwxm.sd2  and etid=xse.etid)  ");
                        if (!string.IsNullOrEmpty(etid)) { _strwhere.Append("and xse.etid='" + etid + "' "); }

                        _tj = "xse.etid";
                        _ly = "xse.csrq";
                        _gz = " desc";
                    }

       

               
                    // "where 1=1" lets every condition in _strwhere begin with " and". The sort is
                    // built from _ly and _gz.
                    string _chaxun_str = "select "+_dd+" from "+ _cj + " where 1=1 " + _strwhere.ToString() + " order by "+_ly+" "+_gz;
                    DataSet dss = JDBGeneral.DbHelper.Query(_chaxun_str);
                    // The first result table goes through JSON text into a JArray, then back to
                    // text in _json, as a plain array with no count.
                    JArray jArray = JArray.Parse(JGeneral.JsonHelper.SerializeObject(dss.Tables[0]));    //结果集
                    dss.Dispose();
                    _json.Append(JGeneral.JsonHelper.SerializeObject(jArray));

                    
                    strCode = "200";
                    strMsg = "数据获取成功";

                    #endregion
                }

            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // A trailing comma in _json is trimmed before the data is wrapped into the response.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        #endregion
        #region【健康端调用-接口方法】
        /// <summary>
        /// 健康端调用：获取个案待服务记录
        /// </summary>
        /// <returns></returns>
        public string getDfwsjforet()
        {
            // The checks run outside the try block, so the query runs only if they leave strMsg
            // empty.
            strMsg = string.Empty;

            // 接收参数
            string ywlb = Context.Request["ywlb"];                // 业务类别
            string etid = EscapeSqlLiteral(Context.Request["etid"]);                //个案ID 
            string topnumb = Context.Request["topnumb"];          //显示记录数
            string czylx = Context.Request["userid"];                // APP用户级别
            string dqid= EscapeSqlLiteral(Context.Request["dqid"]);                // 地区ID
            // With no dqid, a fixed default value is used for matching dqid_xian.
            if(string.IsNullOrEmpty(dqid)) dqid = "530126";
            #region 必备参数
            if (string.IsNullOrEmpty(ywlb))
                strMsg += "业务类别不能为空! ";
            if (string.IsNullOrEmpty(czylx))
                strMsg += "用户不能为空！";
            // etid is required here, so both halves of the union are always limited to one child.
            if (string.IsNullOrEmpty(etid))
                strMsg += "儿童不能为空！";
            // topnumb ends up as the text of a non-negative integer. Example: empty, "abc" or "-5"
            // become "100", and "20" stays "20".
            if (string.IsNullOrEmpty(topnumb)) topnumb = "100";
            int topCount;
            if (!int.TryParse(topnumb, out topCount) || topCount < 0) topnumb = "100";
            // all returns both service types. ybjzz or jkjcdfw keeps only rows whose fwlb equals
            // that value.
            if (ywlb != "all" && ywlb != "ybjzz" && ywlb != "jkjcdfw")
                strMsg += "服务类别不正确";
            #endregion

            if (string.IsNullOrEmpty(strMsg))
            {
                // A query error adds its message to strMsg. Because strMsg was empty here, the
                // message becomes the whole response message.
                try
                {
                    #region【条件设置】
                    //跨业务综合查询代码组合
                    string strsql = string.Empty;


                    //健康检查
                    strsql += @" select null as sjid, xse.etid,xse.xm,xse.xb,'jkjcdfw' as fwlb,'健康体检' as fwmc,convert(varchar(10), xse.csrq, 23) as csrq,null as scsj,CONVERT(varchar(10), getdate(), 23) as yysj";
                    // Health-check rows have no sjid or scsj. Their yysj is the database server's
                    // current date, because getdate() runs in SQL rather than in the application.
                    strsql += " ,xse.mq_xm," + DbHelper._DataBaseEtbj + ".dbo.fun_sznl(xse.csrq, getdate(), '2') as sznl,fwxm.sdmc as fwdw,xse.gsdwmc as yydw";
                    strsql += @" from " + DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse inner ";
                    strsql += " join " + DbHelper._DataBaseEtbj + @".dbo.sj_etbj_jbzl jbzl on xse.etid = jbzl.etid ";
                    // Service items are matched on age in months at the current date, for the dqid
                    // county and codes starting with etbj_jkjc.
                    strsql += "  inner join " + DbHelper._DataBaseEtbj + @".dbo.dm_et_fwxm fwxm on dbo.month_yl(xse.csrq, getdate()) >= fwxm.sd1 and dbo.month_yl(xse.csrq, getdate()) <= fwxm.sd2 and dqid_xian = '" + dqid + "' and fwxm.dm like 'etbj_jkjc%' ";
                    strsql += @" left join  " + DbHelper._DataBaseEtbj + @".dbo.vw_etbj_tjzl_all jkjc on jkjc.etid = xse.etid and jkjc.yl >= fwxm.sd1 and jkjc.yl <= fwxm.sd2  ";
                    strsql += @" where 1 = 1 ";
                    // The same active-record and age rules as the health-check lists above,
                    // evaluated at getdate().
                    strsql += @" and xse.zt = 0 and jbzl.zt = 0 and jbzl.ja = 0 and jbzl.jd = 1 and dbo.GetBetweenDateYear(xse.csrq, getdate()) < 7 ";
                    strsql += @" and not exists(select etid, rq from " + DbHelper._DataBaseEtbj + ".dbo.vw_etbj_tjzl_all where yl >= fwxm.sd1 and yl <= fwxm.sd2  and etid = xse.etid) ";
                    if (!string.IsNullOrEmpty(etid)) strsql += " and xse.etid = '" + etid + "' ";

                    // Both selects return the same thirteen columns in the same order, which the
                    // union requires. Union also drops rows that are exact duplicates.
                    strsql += " union ";


                    //眼保健转诊
                    strsql += @" select slsc_zc.scid as sjid,xse.etid,xse.xm,xse.xb,'ybjzz' as fwlb,'眼保健转诊' as fwmc,CONVERT(varchar(10), xse.csrq, 23) as csrq,convert(varchar(10), slsc_zc.rq, 23) as scsj,CONVERT(varchar(10), zz_zcsj, 23) as yysj ";
                    // For eye referrals, fwdw holds the check result jcjg and yydw holds the
                    // referral institution name.
                    strsql += " ,xse.mq_xm,slsc_zc.sznl,slsc_zc.jcjg as fwdw,zz_zrjgmc as yydw ";
                    // Screenings are joined only to children whose sj_et_xse row has zt=0.
                    strsql += @" from " + DbHelper._DataBaseEtbj + @".dbo.sj_et_slsc slsc_zc inner join " + DbHelper._DataBaseEtbj + @".dbo.sj_et_xse xse on slsc_zc.etid = xse.etid and xse.zt = 0 ";
                    // An eye-check row of the same child with a referral follow-up dated on or
                    // after this screening removes this screening.
                    strsql += @" and not exists(select scid from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_slsc where zz_fid is not null and etid = slsc_zc.etid and rq >= slsc_zc.rq) ";
                    // Only screenings marked yzz=1 whose referral time zz_zcsj lies within the
                    // last six months before now are kept.
                    strsql += @" where slsc_zc.yzz = 1 and zz_zcsj<GETDATE() and zz_zcsj> dateadd(month, -6, GETDATE()) ";
                    if (!string.IsNullOrEmpty(etid)) strsql += " and xse.etid ='" + etid + "'";

                    // The count wraps the whole union, so it sees every matching row before top is
                    // applied.
                    string shulian_z_str = " select count(*) from (" + strsql + ") et_fwtz";

                    string sql = string.Empty;

                    if (string.IsNullOrEmpty(topnumb)) sql = "select top 100 * from (" + strsql;
                    else sql = "select top " + topnumb + " * from (" + strsql;

                    // Both the list and the count are filtered on fwlb, so they agree on the
                    // service type. Only the list is cut by top.
                    sql += " ) et_fwtz ";
                    if (!string.IsNullOrEmpty(ywlb) && ywlb != "all")
                    {
                        shulian_z_str += " where fwlb='" + ywlb + "' ;";
                        sql += " where fwlb='" + ywlb + "'";
                    }
                    // yysj is yyyy-MM-dd text, so sorting it as text gives date order, newest
                    // first.
                    sql += " order by yysj desc ";
                    #endregion

                    #region【多值返回】
                    // Both statements go in one batch, so the first result table holds the count
                    // and the second holds the rows.
                    DataSet _ds = JDBGeneral.DbHelper.Query(shulian_z_str+" "+sql);

                    JArray jArray = new JArray();
                    jArray = JArray.Parse(JGeneral.JsonHelper.SerializeObject(_ds.Tables[1]));    //结果集

                    JObject _listjson = new JObject();
                    // Example: 150 matching tasks with topnumb 100 give allcount 150 and a list of
                    // 100 rows.
                    _listjson.Add("allcount", Convert.ToInt32(_ds.Tables[0].Rows[0][0]));
                    _listjson.Add("list", jArray);

                    _ds.Dispose();
                    _json.Append(JGeneral.JsonHelper.SerializeObject(_listjson));

                    strCode = "200";
                    strMsg = "获取数据成功";
                    #endregion
                }
                catch (Exception err)
                {
                    // strCode is not set here, so the error message goes out with whatever code
                    // the field already held.
                    strMsg += err.Message;
                }
            }

            // Nothing is added to _json when validation fails, so the response then carries only
            // the collected messages.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #endregion
    }
}

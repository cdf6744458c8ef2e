/*
 * Builds a report that counts service records per reporting period for one unit or one district,
 * and returns the counts as a JSON callback. Et_ywsj_ywzbjd reads the request parameters and
 * collects every validation problem in the shared strMsg field. It then loads the operator and the
 * target unit or district, and uses the report type to work out the date windows and a SQL
 * expression that labels each period. For each of ten indicators it builds a grouped COUNT query
 * from shared select, where, date and group-by fragments. Each result goes through DbHelper.Query
 * to jxgl_setfield_etywsj, with current-window and year-ago results kept in separate tables. Those
 * two tables become the payload; if any check fails, the text in strMsg is returned in their
 * place.
 */
namespace AppMobile
{
    using System;
    using System.Data;
    using System.Text;
    using System.Web;

    using db;
    using dbll;

    using eroStandComm;

    using JDBGeneral;
    using JGeneral;

    public partial class AMSEtbj
    {
        /// <summary>
        /// Returns the string produced by JString.AppCallBackCode. The data part is
        /// {"resultKind":"…","resultMsg":…}: resultKind is 1 when counts were computed, 0 when
        /// validation failed, and stays -1 when an exception escapes. The method reads Context, and
        /// it writes the Czy, strMsg, strCode and _json members.
        /// </summary>
        public string Et_ywsj_ywzbjd()
        {
            // Every query is assembled from these fragments in one fixed order: the select list,
            // then the count column with its from/join clauses, then the where, then the date
            // range, then the group by. tjdw and strSql are declared here but not used.
            string strSql = string.Empty,
                    strSql_select = string.Empty,
                    strSql_groupby = string.Empty,
                    strSql_join = string.Empty,
                    strSql_where = string.Empty,
                    strSql_rq = string.Empty,
                    strSql_dwfw = string.Empty,
                    bblx = string.Empty,
                    nf = string.Empty,
                    yf = string.Empty,
                    tjdw = string.Empty,
                    xh = string.Empty;
            //返回值
            int Kind = -1;//0提示或错误，1提示数据
            string Result_Json = string.Empty;//提示或数据的具体内容
            // Parameter errors do not leave this try. They are collected in strMsg and reported
            // with Kind 0. Only an exception thrown elsewhere in this block reaches the outer
            // catch.
            try
            {
                #region 提交过来的变量
                // czyid is read again at the GetOperator call further down, so both reads always
                // return the same request value.
                string czyid = Context.Request["czyid"];
                string userid = Context.Request["userid"];

                // tjfs chooses the statistics mode. "dw" selects a single unit through fwdwid, and
                // "dq" selects a district through dqid. Any other value is rejected further down.
                string tjfs = Context.Request["tjfs"];
                string fwsj1 = Context.Request["fwsj1"];
                string fwsj2 = Context.Request["fwsj2"];
                string dqid = Context.Request["dqid"];
                string fwdwid = Context.Request["fwdwid"];
                // Convert.ToBoolean returns false when the parameter is missing, so an absent flag
                // counts as unselected. A value other than true/false throws, and the outer catch
                // handles it.
                bool bxian = Convert.ToBoolean(Context.Request["xian"]);
                bool bxiang = Convert.ToBoolean(Context.Request["xiang"]);
                bool bcun = Convert.ToBoolean(Context.Request["cun"]);
                // bblx is the report type: jbb, ybb, nbb or bnbb. It sets both the length of the
                // current window and the form of the period label.
                bblx = Context.Request["bblx"];
                nf = Context.Request["nf"];
                yf = Context.Request["yf"];
                string tjzb = Context.Request["tjzb"];
                // hklbs is never assigned after this line, so the hklb column in every query is an
                // empty literal.
                string hklbs = string.Empty;
                #endregion

                // strMsg is reset for each request. Every check below appends to it instead of
                // returning, so the caller gets all problems in one message. The queries run only
                // while strMsg is still empty.
                strMsg = string.Empty;

                #region 检查参数
                if (string.IsNullOrEmpty(userid))
                    strMsg += "移动端用户身份不能为空！";

                if (string.IsNullOrEmpty(czyid))
                    strMsg += "操作员身份不能为空！";

                if (string.IsNullOrEmpty(tjfs))
                    strMsg += "统计方式不能为空！";

                if (string.IsNullOrEmpty(fwsj1))
                    strMsg += "统计服务起始时间不能为空！";

                if (string.IsNullOrEmpty(fwsj2))
                    strMsg += "统计服务结束时间不能为空！";

                if (string.IsNullOrEmpty(bblx))
                    strMsg += "报表类型不能为空；";

                if (string.IsNullOrEmpty(nf))
                    strMsg += "报表年份不能为空；";

                if (string.IsNullOrEmpty(yf))
                    strMsg += "报表月份不能为空；";

                // The mode-specific id is required only for its own mode. With tjfs "dw" a missing
                // dqid is allowed, and the other way round.
                if (tjfs == "dw" && string.IsNullOrEmpty(fwdwid))
                    strMsg += "按单位统计时，统计单位不能为空！";
                if (tjfs == "dq" && string.IsNullOrEmpty(dqid))
                    strMsg += "按辖区统计时，统计辖区不能为空！";
                #endregion

                // The operator lookup runs even when earlier checks failed. A null result adds one
                // more message and does not stop the method.
                AMS_Login login = new AMS_Login(Context);
                this.Czy = login.GetOperator(Context.Request["czyid"]);

                string strDdmc = string.Empty;
                if (Czy == null)
                    strMsg += "操作员登录失败";

                string strYmfw = string.Empty;//目标服务单位的行政级别
                string strSdmc = "单位包含：";//单位包含的行政级别说明
                string strFwdw_tj = string.Empty;//服务单位连接条件
                string strTjzb = string.Empty;//统计指标内容
                string strTjff = string.Empty;//统计方式内容
                string strJbmc = string.Empty;//机构名称
                string strDqmc = string.Empty;//地区名称
                string strHklbs = string.Empty;
                // These dates are filled in only when the input parses. timSfsj1/timSfsj2 hold the
                // requested range, timFwsj1 holds the extended start of the current window, and
                // timTbfwsj1/timTbfwsj2 hold the same range one year earlier.
                DateTime timSfsj1 = DefaultValue.DefaultValueForNullDate;
                DateTime timSfsj2 = DefaultValue.DefaultValueForNullDate;
                DateTime timFwsj1 = DefaultValue.DefaultValueForNullDate;
                DateTime timTbfwsj1 = DefaultValue.DefaultValueForNullDate;
                DateTime timTbfwsj2 = DefaultValue.DefaultValueForNullDate;
                // strTjsj is built from the three pieces below. strTjsjheadyy and strTjsjheadq
                // wrap the date column once, and strTjsjend_ (when present) wraps it a second
                // time.
                string strTjsj = string.Empty;
                string strTjsjheadyy = string.Empty;
                string strTjsjheadq = string.Empty;
                string strTjsjend_ = string.Empty;
                string group_tjfw = string.Empty;
                try
                {
                    // Each date is normalised through FormatDate and then parsed back. A value
                    // that cannot be converted puts the exception text into strMsg, so no query
                    // runs.
                    fwsj1 = JGeneral.JString.FormatDate(Convert.ToDateTime(fwsj1), "-");
                    // One day is added so the end date can be used as an exclusive upper bound
                    // ("<"). Example: fwsj2 = 2023-06-30 becomes 2023-07-01, and records from all
                    // of 30 June still match.
                    fwsj2 = JGeneral.JString.FormatDate(Convert.ToDateTime(fwsj2).AddDays(1), "-");
                    timSfsj1 = DateTime.Parse(fwsj1);
                    timSfsj2 = DateTime.Parse(fwsj2);
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
                #region 设置统计服务起始时间
                // Windows are computed only when everything so far is valid, so the default dates
                // are never shifted.
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The year-ago window keeps the length of the requested range. Example:
                    // 2023-04-01..2023-07-01 (exclusive) becomes 2022-04-01..2022-07-01.
                    timTbfwsj1 = timSfsj1.AddYears(-1);
                    timTbfwsj2 = timSfsj2.AddYears(-1);

                    // Each type moves the current window's start back from the requested start and
                    // sets a label that groups rows by period. The window's end stays at timSfsj2.
                    if (bblx == "jbb")
                    {
                        // Example for jbb: start 2023-04-01 moves back nine months to 2022-07-01,
                        // so the window [2022-07-01, 2023-07-01) covers four quarters. The label
                        // expression produces text such as "2023年2季度".
                        timFwsj1 = timSfsj1.AddMonths(-9);
                        strTjsjheadyy = @"ltrim(str(DATEPART(YYYY,";
                        strTjsjheadq = @")))+'年'+ ltrim(str(DATEPART(q,";
                        strTjsjend_ = @")))+'季度'";

                    }
                    else if (bblx == "ybb")
                    {
                        // For ybb, start 2023-04-01 moves back to 2023-01-01. Right('0'+…,2) pads
                        // the month to two digits, giving labels such as "2023年05月" that sort
                        // correctly.
                        timFwsj1 = timSfsj1.AddMonths(-3);
                        strTjsjheadyy = @"ltrim(str(DATEPART(YYYY,";
                        strTjsjheadq = @")))+'年'+ right('0'+ltrim(str(DATEPART(M,";
                        strTjsjend_ = @"))),2)+'月'";

                    }
                    else if (bblx == "nbb")
                    {
                        // For nbb, strTjsjend_ stays empty, so the date column is placed only
                        // once. The label is just the year, for example "2023年".
                        timFwsj1 = timSfsj1.AddYears(-1);
                        strTjsjheadyy = @"ltrim(str(DATEPART(YYYY,";
                        strTjsjheadq = @")))+'年'";
                    }
                    else if (bblx == "bnbb")
                    {
                        // For bnbb, months 1–6 get "上半年" and months 7–12 get "下半年" after the year.
                        // The window goes back six months from the requested start.
                        timFwsj1 = timSfsj1.AddMonths(-6);
                        strTjsjheadyy = @"ltrim(str(DATEPART(YYYY,";
                        strTjsjheadq = @")))+'年'+ case when DATEPART(M,";
                        strTjsjend_ = @")<7 then '上半年' else '下半年' end";
                    }
                    else
                        strMsg += "报表类型没有在可用范围内；";
                }
                #endregion

                #region 设置 单位包含行政户籍类别县、乡、村三组件
                // strSdmc collects a readable list of the selected levels, and strYmfw collects
                // matching OR terms on dwdm.xzjb (4, 5 and 6 for the three flags).
                strSdmc = "单位包含：";
                if (bxian)
                {
                    strSdmc += "县级、";
                    // Each term ends with a trailing "or". The last one is removed once it is
                    // known that at least one flag is set.
                    strYmfw += " dwdm.xzjb=4 or";

                }
                if (bxiang)
                {
                    strSdmc += "乡级、";
                    strYmfw += " dwdm.xzjb=5 or";

                }
                if (bcun)
                {
                    strSdmc += "村级、";
                    strYmfw += " dwdm.xzjb=6 or";
                }

                // Removes the trailing list separator. Example: with xian and cun set,
                // "单位包含：县级、村级、" becomes "单位包含：县级、村级".
                strSdmc = strSdmc.TrimEnd(new char[] { '、' });
                #endregion

                #region 根据按单位、按地区两种统计方式设置相关的连接条件、统计条件
                // In unit mode the level description is cleared, and the tjdw literal shows the
                // unit's own name instead.
                if (tjfs == "dw")
                {
                    strSdmc = string.Empty;
                    if (string.IsNullOrEmpty(fwdwid))
                        strMsg += "按单位统计时，必须提供被统计的单位身份；";
                    else
                    {
                        // The unit name fills both strJbmc and strDqmc, so both select branches
                        // show the same name in this mode.
                        dm_dwdm dwobj = bDmdwdm.GetModel(fwdwid);
                        if (dwobj == null)
                            strMsg += "没有找到指定的统计单位；";
                        else
                        {
                            strJbmc = dwobj.mc;
                            strDqmc = dwobj.mc;
                        }
                    }
                    // In unit mode each unit joins only to its own district row. The unit filter
                    // is added later in the where clause.
                    strFwdw_tj = " dwdm.dqid=xzdq.dqid ";
                }
                else if (tjfs == "dq")
                {
                    if (string.IsNullOrEmpty(dqid))
                        strMsg += "按辖区统计时，必须提供统计辖区代码；";
                    else
                    {
                        // In district mode, the district's administrative level chooses how much
                        // of a unit's dqid prefix must match. Levels outside 3–6 produce a
                        // message.
                        dm_xzdq dqobj = bDmxzdq.GetModel(dqid);
                        if (dqobj == null)
                            strMsg += "没有指定的统计辖区；";
                        else
                        {
                            strJbmc = dqobj.dqfhmc;
                            strDqmc = dqobj.dqfhmc;
                            switch (dqobj.xzjb)
                            {
                                case 3:
                                    // For level 3, the first four characters of the unit's dqid
                                    // and the district row must match, and only level-3 district
                                    // rows join.
                                    strFwdw_tj = "  left(dwdm.dqid,4)=left(xzdq.dqid,4) and xzdq.xzjb=3 ";
                                    break;
                                case 4:
                                    // For levels 4–6, the unit's dqid prefix (6, 9 or 12
                                    // characters) must equal the whole district code at that
                                    // level, so each unit joins one ancestor row per matching
                                    // district.
                                    strFwdw_tj = "  left(dwdm.dqid,6)=xzdq.dqid and xzdq.xzjb=4 ";
                                    break;
                                case 5:
                                    strFwdw_tj = "  left(dwdm.dqid,9)=xzdq.dqid and xzdq.xzjb=5 ";
                                    break;
                                case 6:
                                    strFwdw_tj = "  left(dwdm.dqid,12)=xzdq.dqid and xzdq.xzjb=6";
                                    break;
                                default:
                                    strMsg += "统计方式没在指定的格式之内；";
                                    break;

                            }
                        }
                    }

                }
                else
                    strMsg += "统计方式没在指定的格式之内；";

                // The Substring runs only when at least one level is selected, so strYmfw always
                // ends in " or" and has at least one term. Example: " dwdm.xzjb=4 or" becomes "
                // dwdm.xzjb=4 ".
                if (!bxian && !bxiang && !bcun)
                    strMsg += "县、乡、村三级单位不能全不选；";
                else
                    strYmfw = strYmfw.Substring(0, strYmfw.Length - 2);
                #endregion

                #region 设置sql语句的select   left join  portgroupby   where
                // Everything up to the JSON payload runs only when no message has been collected.
                // Otherwise control goes to the branch that returns the message.
                if (string.IsNullOrEmpty(strMsg))
                {
                    if (tjfs == "dw")
                    {
                        // The select starts with constant label columns, so every grouped row
                        // carries the unit or level description and the name in the first columns.
                        strSql_select = "select '" + strSdmc + "' as tjdw, '" + strDqmc + "' as yymc ";

                        // strTjsj is still empty here. Each indicator block below sets strTjsj and
                        // strSql_groupby again before its query is built.
                        strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    }
                    else
                    {
                        strSql_select = "select '" + strSdmc + "' as tjdw, '" + strJbmc + "' as yymc ";
                        strSql_groupby = " group by " + strTjsj + "    order by  " + strTjsj;
                    }
                    // More constant columns mark each row with the mode and the report type. hklb
                    // and etlb come from variables that stay empty in this method.
                    strSql_select = strSql_select + ",'" + tjfs + "' as tjlx,'" + bblx + "' as bblx,'" + hklbs + "' as hklb,'" + xh + "' as etlb";
                    // The level terms are in parentheses so their ORs do not bind with the ANDs
                    // added after them.
                    strSql_where = " where  (" + strYmfw + ")";
                    if (tjfs == "dq")
                        strSql_where = strSql_where + " and xzdq.dqid like '" + (bDmxzdq.GetShortDqid(dqid) ?? string.Empty).Replace("'", "''") + "%'";

                    if (tjfs == "dw")
                        strSql_where = strSql_where + " and dwdm.dwid='" + (fwdwid ?? string.Empty).Replace("'", "''") + "'";

                    // The same tableid is passed to every jxgl_setfield_etywsj call in this
                    // request.
                    string tableid = JImportData.GetTableid();
                    StringBuilder _strSql = new StringBuilder();
                    string strfield = string.Empty;
                    // This column list describes the target tables: labels first, then one count
                    // column per indicator. slsc_rs is in the list, but none of the queries below
                    // produces it.
                    strfield += "cjczyxm as tjdw, sjid as tjsj,yymc,tjlx,bblx,hklb,etlb";
                    strfield += ",jk_rs,jd_rs,xsefs_rs,jkjc_rs,slsc_rs,ryjc_rs,zyjc_rs,tzcp_rs,gweza_jdrs,gweza_sfrs,ybj_rs";
                    // "where 1=2" returns no rows but does return the column schema. tb_jxgl and
                    // tb_jxgl_tb therefore start as empty tables with the strfield columns.
                    DataTable tb_jxgl = DbHelper.Query("select " + strfield + " from  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_jxgl where 1=2").Tables[0]; tb_jxgl.Dispose();
                    DataTable tb_jxgl_tb = DbHelper.Query("select " + strfield + " from  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_jxgl where 1=2").Tables[0]; tb_jxgl_tb.Dispose();

                    #region 接口款项统计
                    // The label is built around this block's date column. Example for ybb:
                    // DATEPART(YYYY,kxx.fkrq) and DATEPART(M,kxx.fkrq) together give "2023年05月".
                    strTjsj = strTjsjheadyy + "kxx.fkrq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "kxx.fkrq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计接口款项-当期
                    // The fragment starts with a comma because it continues the select list. It
                    // adds the period label as tjsj and the row count under this indicator's
                    // column name.
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as jk_rs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse ";
                    // Payment rows join on grid, count only when both rows have zt=0, and must
                    // have klx 'xtspk' or 'xtck'. The unit is taken from kxx.fkdwid.
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.zt=0 and  xse.grid=kxx.grid and kxx.zt=0  and (klx='xtspk' or klx='xtck' )";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on kxx.fkdwid=dwdm.dwid ";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    // The current window runs from the extended start to the exclusive end, so it
                    // covers several periods and each one becomes its own grouped row.
                    strSql_rq = "  and kxx.fkrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and kxx.fkrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    // The builder is reused for every query, so it is cleared first. The date
                    // clause starts with "and", so it must come after the where fragment and
                    // before the group by.
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_jk_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jk_rs.Dispose();
                    // The current-window result goes to jxgl_setfield_etywsj with tb_jxgl_tb, the
                    // count column "jk_rs" and the paired name "jk_je".
                    jxgl_setfield_etywsj(tableid, "jk_rs", string.Empty, "jk_je", tb_jxgl_tb, tb_jk_rs);
                    #endregion

                    // Annual reports skip every year-ago query, so for nbb tb_jxgl stays as the
                    // empty schema table.
                    if (bblx != "nbb")
                    {
                        #region 统计接口款项-同期
                        // Only the date clause changes for the year-ago query. Select, join, where
                        // and group by are reused unchanged.
                        strSql_rq = "  and kxx.fkrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and kxx.fkrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_jk_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jk_rs_tb.Dispose();
                        // Year-ago results are passed with tb_jxgl, so the two periods never share
                        // a target table.
                        jxgl_setfield_etywsj(tableid, "jk_rs", string.Empty, "jk_je", tb_jxgl, tb_jk_rs_tb);
                        #endregion
                    }
                    #endregion

                    #region 接诊款项统计

                    // Visit counts are grouped by jbzl.jdrq.
                    strTjsj = strTjsjheadyy + "jbzl.jdrq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "jbzl.jdrq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计接诊款项-当期
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as jd_rs ";
                    // Only records with jd=1 in sj_etbj_jbzl are counted. The same join on etid
                    // with zt=0 on both sides starts every later indicator.
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1 ";
                    // The unit comes from jbzl.jdyyid here. Each indicator uses its own unit
                    // column, so the unit or district filter applies to where each event was
                    // recorded.
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on jbzl.jdyyid=dwdm.dwid  ";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and jbzl.jdrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and jbzl.jdrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "' ";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_jd_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jd_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "jd_rs", string.Empty, "jd_je", tb_jxgl_tb, tb_jd_rs);
                    #endregion

                    if (bblx != "nbb")
                    {
                        #region 统计接诊款项-同期
                        strSql_rq = " and jbzl.jdrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and jbzl.jdrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "' ";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_jd_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jd_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "jd_rs", string.Empty, "jd_je", tb_jxgl, tb_jd_rs_tb);
                        #endregion
                    }
                    #endregion

                    #region 统计效率服务
                    // Counts in sj_et_jtfs, grouped by fwsj.fsrq, with the unit taken from
                    // fwsj.fsdwid.
                    strTjsj = strTjsjheadyy + "fwsj.fsrq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.fsrq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计效率服务-当期

                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as xsefs_rs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // isnull turns a missing csts into 28, so only rows with a stored csts below
                    // 28 are counted. Example: csts 27 counts, while csts null or 28 does not.
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_jtfs fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0 and isnull(fwsj.csts,28)<28";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.fsdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and fwsj.fsrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.fsrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";

                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_xsefs_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_xsefs_rs.Dispose();
                    // Stored under column xsefs_rs, with the paired name xsefs_je.
                    jxgl_setfield_etywsj(tableid, "xsefs_rs", string.Empty, "xsefs_je", tb_jxgl_tb, tb_xsefs_rs);


                    #endregion
                    if (bblx != "nbb")
                    {
                        #region 统计效率服务-同期
                        strSql_rq = " and fwsj.fsrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.fsrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_xsefs_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_xsefs_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "xsefs_rs", string.Empty, "xsefs_je", tb_jxgl, tb_xsefs_rs_tb);
                        #endregion
                    }
                    #endregion

                    #region 检验开单
                    // Counts in sj_etbj_jkjc by fwsj.rq, with the unit taken from fwsj.jcdwid.
                    strTjsj = strTjsjheadyy + "fwsj.rq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.rq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计检验开单-当期
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as jkjc_rs  ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and fwsj.rq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";

                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_jkjc_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jkjc_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "jkjc_rs", string.Empty, "jkjc_je", tb_jxgl_tb, tb_jkjc_rs);

                    #endregion

                    if (bblx != "nbb")
                    {
                        #region 统计检验开单-同期
                        strSql_rq = " and fwsj.rq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_jkjc_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_jkjc_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "jkjc_rs", string.Empty, "jkjc_je", tb_jxgl, tb_jkjc_rs_tb);

                        #endregion
                    }
                    #endregion

                    #region 三联审查
                    // The labels for this section use fwsj.tjrq. Both indicators that follow use
                    // them, because they read the same table and date column.
                    strTjsj = strTjsjheadyy + "fwsj.tjrq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.tjrq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计入院检查-当期
                    // The count column name is appended on the next line. Together they form
                    // "COUNT(*) as ryjc_rs".
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as   ";
                    strSql_join = strSql_join + @" ryjc_rs ";


                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // sj_jtet_kb_ettj serves ryjc_rs and zyjc_rs. The only difference between them
                    // is the tjlb value in the date clause.
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    // The tjlb filter is part of strSql_rq, so every date clause that replaces it
                    // (year-ago and the next indicator) must include it again.
                    strSql_rq = " and tjlb='入院检查' and fwsj.tjrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.tjrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_ryjc_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_ryjc_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "ryjc_rs", string.Empty, "ryjc_je", tb_jxgl_tb, tb_ryjc_rs);
                    #endregion


                    if (bblx != "nbb")
                    {
                        #region 统计入院检查-同期
                        strSql_rq = " and tjlb='入院检查' and fwsj.tjrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.tjrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_ryjc_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_ryjc_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "ryjc_rs", string.Empty, "ryjc_je", tb_jxgl, tb_ryjc_rs_tb);
                        #endregion
                    }
                    #region 统计在院检查-当期
                    // This block keeps the strTjsj and strSql_groupby built for ryjc_rs, which is
                    // correct because it groups on the same fwsj.tjrq column.
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as   ";
                    strSql_join = strSql_join + @"  zyjc_rs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    // Same table and date column as ryjc_rs, filtered to tjlb '在院检查'.
                    strSql_rq = " and tjlb='在院检查' and fwsj.tjrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.tjrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_zyjc_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_zyjc_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "zyjc_rs", string.Empty, "zyjc_je", tb_jxgl_tb, tb_zyjc_rs);
                    #endregion


                    if (bblx != "nbb")
                    {
                        #region 统计在院检查-同期
                        strSql_rq = " and tjlb='在院检查' and fwsj.tjrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.tjrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_zyjc_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_zyjc_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "zyjc_rs", string.Empty, "zyjc_je", tb_jxgl, tb_zyjc_rs_tb);
                        #endregion
                    }
                    #endregion

                    #region 依从促排审查
                    // Counts in sj_jtet_tzjc by fwsj.jcsj, with the unit taken from fwsj.jcdwid.
                    strTjsj = strTjsjheadyy + "fwsj.jcsj" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.jcsj" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计依从促排-当期
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as tzcp_rs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo. sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and fwsj.jcsj>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.jcsj<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_tzcp_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_tzcp_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "tzcp_rs", string.Empty, "tzcp_je", tb_jxgl_tb, tb_tzcp_rs);
                    #endregion


                    if (bblx != "nbb")
                    {
                        #region 统计依从促排-同期
                        strSql_rq = " and fwsj.jcsj>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.jcsj<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_tzcp_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_tzcp_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "tzcp_rs", string.Empty, "tzcp_je", tb_jxgl, tb_tzcp_rs_tb);
                        #endregion
                    }

                    #endregion

                    #region 腰穿开单
                    // Counts in sj_et_slsc by fwsj.rq, with the unit taken from fwsj.dwid. They
                    // are stored under ybj_rs and ybj_je.
                    strTjsj = strTjsjheadyy + "fwsj.rq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.rq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计腰穿开单-当期
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as ybj_rs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo. sj_et_slsc  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.dwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and fwsj.rq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_ybj_rs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_ybj_rs.Dispose();
                    jxgl_setfield_etywsj(tableid, "ybj_rs", string.Empty, "ybj_je", tb_jxgl_tb, tb_ybj_rs);
                    #endregion

                    if (bblx != "nbb")
                    {
                        #region 统计腰穿开单-同期
                        strSql_rq = " and fwsj.rq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_ybj_rs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_ybj_rs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "ybj_rs", string.Empty, "ybj_je", tb_jxgl, tb_ybj_rs_tb);
                        #endregion
                    }
                    #endregion

                    #region 隔物裂埯处理
                    // Counts in sj_etbj_gweza by fwsj.jdrq, with the unit taken from fwsj.jddwid.
                    // The results fill gweza_jdrs.
                    strTjsj = strTjsjheadyy + "fwsj.jdrq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.jdrq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计顾问诊安-当期
                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as gweza_jdrs ";
                    strSql_join = strSql_join + " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1 ";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jddwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and  fwsj.jdrq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.jdrq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";
                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_gweza_jdrs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_gweza_jdrs.Dispose();
                    jxgl_setfield_etywsj(tableid, "gweza_jdrs", string.Empty, "gweza_jdje", tb_jxgl_tb, tb_gweza_jdrs);

                    #endregion


                    if (bblx != "nbb")
                    {
                        #region 统计顾问诊安-同期
                        strSql_rq = " and  fwsj.jdrq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.jdrq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_gweza_jdrs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_gweza_jdrs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "gweza_jdrs", string.Empty, "gweza_jdje", tb_jxgl, tb_gweza_jdrs_tb);
                        #endregion
                    }
                    #endregion

                    #region 顾问治疗实施
                    // Here fwsj.rq refers to sj_etbj_gweza_sfjl. In this block the alias fwsj is
                    // the follow-up table, not sj_etbj_gweza.
                    strTjsj = strTjsjheadyy + "fwsj.rq" + strTjsjheadq;
                    if (!string.IsNullOrEmpty(strTjsjend_))
                        strTjsj = strTjsj + "fwsj.rq" + strTjsjend_;

                    strSql_groupby = " group by " + strTjsj + " order by " + strTjsj;
                    #region 统计顾问治疗实施-当期

                    strSql_join = " , " + strTjsj + " as tjsj,COUNT(*) as gweza_sfrs ";
                    strSql_join = strSql_join + " from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // Two joins are chained: sj_etbj_gweza (as gweza) on etid, then its follow-up
                    // rows on gwezaid, both with zt=0. Each follow-up row counts once, and its
                    // unit comes from fwsj.sfdwid.
                    strSql_join = strSql_join + "  inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza  gweza on jbzl.etid=gweza.etid and gweza.zt=0  inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl fwsj on fwsj.gwezaid =gweza.gwezaid and fwsj.zt=0";
                    strSql_join = strSql_join + "  inner join  " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.sfdwid=dwdm.dwid";
                    strSql_join = strSql_join + "  inner join  " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + strFwdw_tj;
                    strSql_rq = " and  fwsj.rq>='" + timFwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timSfsj2.ToString("yyyy-MM-dd") + "'";

                    _strSql.Clear();
                    _strSql.Append(strSql_select);
                    _strSql.Append(strSql_join);
                    _strSql.Append(strSql_where);
                    _strSql.Append(strSql_rq);
                    _strSql.Append(strSql_groupby);
                    DataTable tb_gweza_sfrs = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_gweza_sfrs.Dispose();
                    jxgl_setfield_etywsj(tableid, "gweza_sfrs", string.Empty, "gweza_sfje", tb_jxgl_tb, tb_gweza_sfrs);

                    #endregion

                    if (bblx != "nbb")
                    {
                        #region 统计顾问治疗实施-同期
                        strSql_rq = " and  fwsj.rq>='" + timTbfwsj1.ToString("yyyy-MM-dd") + "' and fwsj.rq<'" + timTbfwsj2.ToString("yyyy-MM-dd") + "'";
                        _strSql.Clear();
                        _strSql.Append(strSql_select);
                        _strSql.Append(strSql_join);
                        _strSql.Append(strSql_where);
                        _strSql.Append(strSql_rq);
                        _strSql.Append(strSql_groupby);
                        DataTable tb_gweza_sfrs_tb = DbHelper.Query(_strSql.ToString()).Tables[0]; tb_gweza_sfrs_tb.Dispose();
                        jxgl_setfield_etywsj(tableid, "gweza_sfrs", string.Empty, "gweza_sfje", tb_jxgl, tb_gweza_sfrs_tb);
                        #endregion
                    }
                    #endregion
                    // "{}" stays as the value for a table with no rows, so the payload always has
                    // one element in each array.
                    string rstr_tb_jxgl = "{}";
                    string rstr_tb_jxgl_tb = "{}";
                    // Only tables with at least one row are serialized by DataTableToJson.
                    if (tb_jxgl_tb.Rows.Count > 0)
                        rstr_tb_jxgl_tb = JGeneral.JString.DataTableToJson(tb_jxgl_tb);
                    if (tb_jxgl.Rows.Count > 0)
                        rstr_tb_jxgl = JGeneral.JString.DataTableToJson(tb_jxgl);
                    Kind = 1;
                    // The current-window table goes out as "zbhb" and the year-ago table as
                    // "zbtb". Each is wrapped in square brackets.
                    Result_Json = "{\"zbhb\":[" + rstr_tb_jxgl_tb + "],\"zbtb\":[" + rstr_tb_jxgl + "]}";
                }
                else
                {
                    Kind = 0;
                    // With a second argument of true, JavaScriptStringEncode returns the messages
                    // as a quoted, escaped JSON string, so resultMsg is still valid JSON.
                    Result_Json = HttpUtility.JavaScriptStringEncode(strMsg, true);
                }
                #endregion
                // strCode is set to "200" on both the data path and the message path, whenever no
                // exception escaped.
                strCode = "200";
            }
            catch (Exception ex)
            {
                // An exception replaces the collected messages with its own text. Kind stays -1
                // and Result_Json keeps whatever it held before.
                strMsg = ex.Message;
            }

            // The envelope is appended to the _json member. resultKind goes out as a quoted
            // string, for example "1".
            _json.Append("{\"resultKind\":\"");
            _json.Append(Kind);
            _json.Append("\",\"resultMsg\":");
            // resultMsg is inserted as raw JSON, either the data object or the quoted message.
            // Trailing commas are trimmed first.
            _json.Append(Result_Json.TrimEnd(new char[] { ',' }));
            _json.Append("}");

            // The envelope is passed under the key "data", together with strCode and strMsg. On
            // success strMsg is empty, because the queries run only when no message was collected.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
    }
}

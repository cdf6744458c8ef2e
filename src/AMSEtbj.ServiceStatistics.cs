/*
 * Builds a service statistics report from request parameters and returns it as a JSON envelope.
 * Et_ywsj_ywzbtj first validates the inputs. It then assembles one SQL count query per service
 * kind from five pieces: a shared select head, a kind-specific join, a shared region filter, a
 * kind-specific date filter and a shared group/order tail. Each query result is handed to
 * jxgl_setfield_etywsj together with the empty-schema table myDtgl. The rows of myDtgl are then
 * summed into one total row in jxglAll. Both tables are serialized into the resultKind/resultMsg
 * JSON that is passed to JString.AppCallBackCode.
 */
using System;
using System.Data;
using System.Web;
using System.Text;
using JGeneral;
using JDBGeneral;
using db;
using dbsql;
using dbll;

namespace AppMobile
{
    /// <summary>
    /// 家庭医生-统计管理
    /// </summary>
    public partial class AMSEtbj
    {
        /// <summary>
        /// Reads every input from Context.Request instead of from parameters. It appends its
        /// outcome to the shared _json builder and also returns it through AppCallBackCode.
        /// Validation problems collect in strMsg. The ten count queries run only while strMsg stays
        /// empty; otherwise resultKind 0 carries the collected messages.
        /// </summary>
        public string Et_ywsj_ywzbtj()
        {
            // These four strings are SQL fragments. Every query below is concatenated in the fixed
            // order crowhead, ccol, tablewhere, otherwhere, order, so each fragment has to start
            // with the keyword or separator that the order needs.
            string colwhere = string.Empty;//列where条件
            string tablewhere = string.Empty;//表Join条件
            string otherwhere = string.Empty;//额外条件
            string order = string.Empty;//排序

            string crowhead = string.Empty;//行表头（前8个同)
            string ccol = string.Empty;//列字段
            string cothers = string.Empty;//其他统计项，如考核，绩效等
            string cunit = string.Empty;//获取文字单元
            string cqhid = string.Empty;
            // hklb is never assigned from the request, so the hklb column of every query row is an
            // empty string.
            string hklb = string.Empty;
            // The value -1 remains only when an exception escapes before either branch assigns 1
            // or 0.
            int resultKind = -1;
            string resultMsg = string.Empty;
            try
            {
                //验证前台传入参数
                string userid = Context.Request["userid"];
                string czyid = Context.Request["czyid"];


                string tjfs = Context.Request["tjfs"];
                string fwsj1 = Context.Request["fwsj1"];
                string fwsj2 = Context.Request["fwsj2"];
                string hkmc = Context.Request["hkmc"];
                string dqid1 = Context.Request["dqid"];
                string fwdwid = Context.Request["fwdwid"];
                // A missing flag reads as false. Any text other than true or false throws
                // FormatException, and the outer catch turns it into strMsg.
                bool xian = Convert.ToBoolean(Context.Request["xian"]);
                bool xiang = Convert.ToBoolean(Context.Request["xiang"]);
                bool cun = Convert.ToBoolean(Context.Request["cun"]);

                string bblx = Context.Request["bblx"];
                string nf = Context.Request["nf"];
                string yf = Context.Request["yf"];
                string etlb = Context.Request["etlb"];

                // strMsg is instance state. Clearing it here keeps messages from earlier use of
                // this instance out of this result.
                strMsg = string.Empty;
                // Checks do not stop at the first failure. Every failing rule appends its own
                // message, so the caller receives all problems in one reply.
                if (tjfs == "dw" && string.IsNullOrEmpty(fwdwid)) strMsg += "按单位统计时，服务单位不能为空！";
                if (string.IsNullOrEmpty(userid)) strMsg += "移动端用户身份不能为空！";
                if (string.IsNullOrEmpty(czyid)) strMsg += "操作员身份不能为空！";
                if (string.IsNullOrEmpty(tjfs)) strMsg += "统计方式不能为空！";
                if (string.IsNullOrEmpty(fwsj1)) strMsg += "统计服务起始时间不能为空！";
                if (string.IsNullOrEmpty(fwsj2)) strMsg += "统计服务结束时间不能为空！";
                if (tjfs != "dw" && string.IsNullOrEmpty(dqid1)) strMsg += "按辖区统计时，统计辖区不能为空；";
                if (string.IsNullOrEmpty(bblx)) strMsg += "报表类型不能为空；";
                if (string.IsNullOrEmpty(nf)) strMsg += "年份不能为空；";
                if (string.IsNullOrEmpty(yf)) strMsg += "月份不能为空；";

                // The operator lookup runs even when earlier checks have already failed. A null
                // result only adds one more message.
                AMS_Login ieg = new AMS_Login(Context);// 获取操作员
                Czy = ieg.GetOperator(Context.Request["czyid"]);
                string operator_check_string = string.Empty;
                if (Czy == null) strMsg += "操作员登录失败";

                try
                {
                    // Both bounds are reparsed and reformatted, so only a normalized date string
                    // reaches the SQL text. A parse failure adds the exception message instead of
                    // throwing.
                    fwsj1 = JString.FormatDate(Convert.ToDateTime(fwsj1), "-");
                    // The end bound moves forward one day, and the filters below compare with
                    // less-than. An end day D becomes D+1, so records stamped at any time on day D
                    // are still counted.
                    fwsj2 = JString.FormatDate( Convert.ToDateTime(fwsj2).AddDays(1)  , "-");
                 }
                catch (Exception ex) { strMsg += ex.Message; }
                //列
                string remark = "单位包含：";
                // Each selected level appends " dwdm.xzjb=N or". For example, with xian and cun
                // selected, colwhere becomes " dwdm.xzjb=4 or dwdm.xzjb=6 or" and remark becomes
                // "单位包含：县级、村级、".
                if (xian)
                {
                    remark += "县级、";
                    colwhere += " dwdm.xzjb=4 or";
                }
                if (xiang)
                {
                    remark += "乡级、";
                    colwhere += " dwdm.xzjb=5 or";
                }
                if (cun)
                {
                    remark += "村级、";
                    colwhere += " dwdm.xzjb=6 or";
                }

                // cqhid is the join condition from a unit to its region row. For dw it is an exact
                // dqid match. For xian, xiang and cun it matches the first 6, 9 or 12 characters
                // of the unit's dqid against a region at level 4, 5 or 6, which rolls units up
                // into that region.
                if (tjfs == "dw") cqhid = " dwdm.dqid=xzdq.dqid ";
                else if (tjfs == "xian") cqhid = "  left(dwdm.dqid,6)=xzdq.dqid and xzdq.xzjb=4 ";
                else if (tjfs == "xiang") cqhid = "  left(dwdm.dqid,9)=xzdq.dqid and xzdq.xzjb=5 ";
                else if (tjfs == "cun") cqhid = "  left(dwdm.dqid,12)=xzdq.dqid and xzdq.xzjb=6";
                else strMsg += "统计方式没在正确的范围之内；";
                // Drops the trailing separator, giving "单位包含：县级、村级" in the example above.
                remark = remark.TrimEnd('、');
                // The Substring call sits in the else branch because with no level chosen colwhere
                // is empty and Length - 2 would be negative. The call cuts the final "or", so the
                // example becomes " dwdm.xzjb=4 or dwdm.xzjb=6 ".
                if (!xian && !xiang && !cun) strMsg += "县、乡、村三级单位不能全不选；";
                else colwhere = colwhere.Substring(0, colwhere.Length - 2);
                // Any message collected so far skips all queries and reports failure.
                if (string.IsNullOrEmpty(strMsg))
                {
                    if (tjfs == "dw")
                    {
                        // Per-unit rows are keyed and named by dwdm. The group by must list the
                        // same non-aggregated columns that this select head uses.
                        crowhead = @" select '"+remark+"' as tjdw, dwdm.dm as yydm, dwdm.dwid as yyid,dwdm.mc as yymc ";
                        order = @" group by dwdm.dm,xzdq.dqid,dwdm.dwid,dwdm.mc    order by dwdm.dm,xzdq.dqid ";
                    }
                    else
                    {
                        // Per-region rows are keyed and named by the xzdq row that cqhid joined.
                        // They are grouped by that region.
                        crowhead = @"select '" + remark + "' as tjdw, xzdq.bm as yydm, xzdq.dqid as yyid,xzdq.dqmc as yymc ";
                        order = @" group by xzdq.bm, xzdq.dqid,xzdq.dqmc    order by xzdq.bm, xzdq.dqid ";
                    }
                    // The request values are repeated as constant columns, so every result row
                    // carries the report parameters alongside its count.
                    crowhead = crowhead + ",'" + tjfs + "' as tjlx,'" + EscapeSqlText(bblx) + "' as bblx,'" + hklb + "' as hklb,'" + EscapeSqlText(etlb) + "' as etlb,'" + EscapeSqlText(nf) + "' as nf,'" + EscapeSqlText(yf) + "' as yf,'" + fwsj1 + "' as fwsj1,'" + fwsj2 + "' as fwsj2 ";

                    // The requested dqid goes through GetShortDqid and is matched as a prefix with
                    // like. The level choices are parenthesized so that their ors do not swallow
                    // the and conditions that follow.
                    tablewhere = @" where xzdq.dqid like '" + EscapeSqlText(dbll.bDmxzdq.GetShortDqid(dqid1)) + "%' and (" + colwhere + ")";
                    // In unit mode the rows are further limited to the single requested unit.
                    if (tjfs == "dw") tablewhere = tablewhere + " and dwdm.dwid='" + EscapeSqlText(fwdwid) + "'"; ;

                    // One id is fetched once and passed to every jxgl_setfield_etywsj call below.
                    string zbid = JImportData.GetTableid();
                    StringBuilder sqls = new StringBuilder();
                    string zbhzfield = string.Empty;//定义字段列表
                    // Column list used only to get a schema. Some source columns are renamed to
                    // the names the result rows use, and hjje is a literal 0.00 column.
                    zbhzfield += "sjid,cjczyxm as tjdw, dwid as yydm,yyid,yymc,tjlx,bblx,hklb,etlb,nf,yf,fwsj1,fwsj2";
                    zbhzfield += ",jk_rs,jk_bz,jk_je,jd_rs,jd_bz,jd_je,xsefs_rs,xsefs_bz,xsefs_je,jkjc_rs,jkjc_bz,jkjc_je,slsc_rs,slsc_bz,slsc_je";
                    zbhzfield += ",ryjc_rs,ryjc_bz,ryjc_je,zyjc_rs,zyjc_bz,zyjc_bz,zyjc_je,tzcp_rs,tzcp_bz,tzcp_je,gweza_jdrs,gweza_jdbz,gweza_jdje";
                    zbhzfield += ",gweza_sfrs,gweza_sfbz,gweza_sfje,ybj_rs,ybj_bz,ybj_je";
                    zbhzfield += ",0.00 as hjje";
                    // where 1=2 returns no rows, so the query yields only the column layout of
                    // sj_etbj_bb_jxgl.
                    string wsqls = "select " + zbhzfield + " from  " + DbHelper._DataBaseEtbj+ ".dbo.sj_etbj_bb_jxgl where 1=2";
                    DataTable myDtgl = DbHelper.Query(wsqls).Tables[0];
                    myDtgl.Dispose();
                    // A second empty table with the same layout, used to hold the total row.
                    DataTable jxglAll = DbHelper.Query(wsqls).Tables[0];
                    jxglAll.Dispose();

                    // 签发
                    ccol = " ,COUNT(*) as jk_rs ";
                    // The issuing count starts from sj_et_xse records joined to card records on
                    // grid. It does not go through jbzl like the other kinds do.
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse ";
                    // Only active rows (zt=0) on both sides count, and only cards whose klx is one
                    // of the two listed values. The unit is the card's issuing unit fkdwid.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.zt=0 and  xse.grid=kxx.grid and kxx.zt=0  and (klx='xtspk' or klx='xtck' )";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on kxx.fkdwid=dwdm.dwid ";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    // Half-open range: fkrq on or after the start and before the day after the
                    // end.
                    otherwhere = "  and kxx.fkrq>='" + fwsj1 + "' and kxx.fkrq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable jk = DbHelper.Query(sqls.ToString()).Tables[0];
                    jk.Dispose();
                    // myDtgl is the table that the totals and the output read afterwards, so
                    // whatever this call writes into myDtgl is what gets reported for jk_rs.
                    jxgl_setfield_etywsj(zbid, "jk_rs", "", "jk_je", myDtgl, jk);

                    //解读
                    ccol = "\t,COUNT(*) as jd_rs ";
                    // From here on, each kind starts from active xse and jbzl records with
                    // jbzl.jd=1. The kinds differ in which table supplies the unit and the date.
                    // Here the unit is jdyyid and the date is jdrq.
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1 ";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on jbzl.jdyyid=dwdm.dwid  ";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and jbzl.jdrq>='" + fwsj1 + "' and jbzl.jdrq<'" + fwsj2 + "' ";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable jd = DbHelper.Query(sqls.ToString()).Tables[0];
                    jd.Dispose();
                    jxgl_setfield_etywsj(zbid, "jd_rs", "", "jd_je", myDtgl, jd);

                    ccol = ",COUNT(*) as xsefs_rs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // isnull maps a missing csts to 28, so that record fails the test and is
                    // excluded. A csts of 27 is counted.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_jtfs fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0 and isnull(fwsj.csts,28)<28";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.fsdwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    // The unit for this count is fsdwid and the date is fsrq.
                    otherwhere = " and fwsj.fsrq>='" + fwsj1 + "' and fwsj.fsrq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable xsefs = DbHelper.Query(sqls.ToString()).Tables[0];
                    xsefs.Dispose();
                    jxgl_setfield_etywsj(zbid, "xsefs_rs", "", "xsefs_je", myDtgl, xsefs);

                    ccol = ",COUNT(*) as jkjc_rs  ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // The unit is jcdwid and the date is rq from sj_etbj_jkjc.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and fwsj.rq>='" + fwsj1 + "' and fwsj.rq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable jkjc = DbHelper.Query(sqls.ToString()).Tables[0];
                    jkjc.Dispose();
                    jxgl_setfield_etywsj(zbid, "jkjc_rs", "", "jkjc_je", myDtgl, jkjc);
                    //入院检查(新）
                    ccol = ",COUNT(*) as   ";
                    ccol += "  ryjc_rs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // The ryjc and zyjc counts read the same table. Only the tjlb value in
                    // otherwhere separates them.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    // The filter is attached to otherwhere so that it lands after the shared where
                    // clause.
                    otherwhere = " and tjlb='入院检查' and fwsj.tjrq>='" + fwsj1 + "' and fwsj.tjrq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable ryjc = DbHelper.Query(sqls.ToString()).Tables[0];
                    ryjc.Dispose();
                    jxgl_setfield_etywsj(zbid, "ryjc_rs", "", "ryjc_je", myDtgl, ryjc);

                    //在院检查(新）
                    ccol = ",COUNT(*) as   ";
                    ccol += "  zyjc_rs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and tjlb='在院检查' and fwsj.tjrq>='" + fwsj1 + "' and fwsj.tjrq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable zyjc = DbHelper.Query(sqls.ToString()).Tables[0];
                    zyjc.Dispose();
                    jxgl_setfield_etywsj(zbid, "zyjc_rs", "", "zyjc_je", myDtgl, zyjc);



                    ccol = ",COUNT(*) as tzcp_rs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo. sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // The unit is jcdwid and the date is jcsj.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jcdwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and fwsj.jcsj>='" + fwsj1 + "' and fwsj.jcsj<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable tzcp = DbHelper.Query(sqls.ToString()).Tables[0];
                    jxgl_setfield_etywsj(zbid, "tzcp_rs", "", "tzcp_je", myDtgl, tzcp);

                    ccol = ",COUNT(*) as ybj_rs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // The unit comes from dwid of sj_et_slsc, and the count is stored under
                    // ybj_rs.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo. sj_et_slsc  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.dwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and fwsj.rq>='" + fwsj1 + "' and fwsj.rq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable ybj = DbHelper.Query(sqls.ToString()).Tables[0];
                    ybj.Dispose();
                    jxgl_setfield_etywsj(zbid, "ybj_rs", "", "ybj_je", myDtgl, ybj);
                    //高危儿建档
                    ccol = ",COUNT(*) as gweza_jdrs ";
                    ccol += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1 ";
                    // The unit is jddwid and the date is jdrq from the gweza record.
                    ccol += "  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza  fwsj on jbzl.etid=fwsj.etid and fwsj.zt=0";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.jddwid=dwdm.dwid";
                    ccol += "  inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and  fwsj.jdrq>='" + fwsj1 + "' and fwsj.jdrq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable gweza_jdrs = DbHelper.Query(sqls.ToString()).Tables[0];
                    gweza_jdrs.Dispose();
                    jxgl_setfield_etywsj(zbid, "gweza_jdrs", "", "gweza_jdje", myDtgl, gweza_jdrs);
                    //高危儿随访
                    ccol = ",COUNT(*) as gweza_sfrs ";
                    ccol += " from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1";
                    // Follow-up records are reached in two hops: jbzl to gweza on etid, then gweza
                    // to sfjl on gwezaid. The count, unit and date all come from the follow-up
                    // record, not from the gweza record.
                    ccol += "  inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza  gweza on jbzl.etid=gweza.etid and gweza.zt=0  inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl fwsj on fwsj.gwezaid =gweza.gwezaid and fwsj.zt=0";
                    ccol += "  inner join  " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on fwsj.sfdwid=dwdm.dwid";
                    ccol += "  inner join  " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on " + cqhid;
                    otherwhere = " and  fwsj.rq>='" + fwsj1 + "' and fwsj.rq<'" + fwsj2 + "'";
                    sqls.Clear();
                    sqls.Append(crowhead);
                    sqls.Append(ccol);
                    sqls.Append(tablewhere);
                    sqls.Append(otherwhere);
                    sqls.Append(order);
                    DataTable gweza_sfrs = DbHelper.Query(sqls.ToString()).Tables[0];
                    gweza_sfrs.Dispose();
                    jxgl_setfield_etywsj(zbid, "gweza_sfrs", "", "gweza_sfje", myDtgl, gweza_sfrs);

                    // The total row is built only when at least one result row exists. Otherwise
                    // zbhz stays an empty object.
                    if (myDtgl.Rows.Count > 0)
                    {
                        DataRow myRowsf = jxglAll.NewRow();
                        myRowsf["yymc"] = "合计";
                        // crowhead puts the same request constants into every query row, so the
                        // first row supplies them for the total.
                        myRowsf["tjdw"] = myDtgl.Rows[0]["tjdw"];
                        myRowsf["tjlx"] = myDtgl.Rows[0]["tjlx"];
                        myRowsf["bblx"] = myDtgl.Rows[0]["bblx"];
                        myRowsf["hklb"] = myDtgl.Rows[0]["hklb"];
                        myRowsf["etlb"] = myDtgl.Rows[0]["etlb"];
                        myRowsf["nf"] = myDtgl.Rows[0]["nf"];
                        myRowsf["yf"] = myDtgl.Rows[0]["yf"];
                        myRowsf["fwsj1"] = myDtgl.Rows[0]["fwsj1"];
                        myRowsf["fwsj2"] = myDtgl.Rows[0]["fwsj2"];
                        int jk_rs = 0;
                        int jd_rs = 0;
                        int xsefs_rs = 0;
                        int jkjc_rs = 0;
                        int ygwsg_rs = 0;
                        int ryjc_rs = 0;
                        int zyjc_rs = 0;
                        int tzcp_rs = 0;
                        int gweza_jdrs_hj = 0;
                        int gweza_sfrs_hj = 0;
                        int ybj_rs = 0;
                        // Null counts are skipped, so a row with no count for a kind adds nothing
                        // to its total. The slsc_rs column is summed into the local ygwsg_rs.
                        foreach (DataRow dr in myDtgl.Rows)
                        {
                            if (dr["jk_rs"] != DBNull.Value) jk_rs += Convert.ToInt16(dr["jk_rs"]);
                            if (dr["jd_rs"] != DBNull.Value) jd_rs += Convert.ToInt16(dr["jd_rs"]);
                            if (dr["xsefs_rs"] != DBNull.Value) xsefs_rs += Convert.ToInt16(dr["xsefs_rs"]);
                            if (dr["jkjc_rs"] != DBNull.Value) jkjc_rs += Convert.ToInt16(dr["jkjc_rs"]);
                            if (dr["slsc_rs"] != DBNull.Value) ygwsg_rs += Convert.ToInt16(dr["slsc_rs"]);
                            if (dr["ryjc_rs"] != DBNull.Value) ryjc_rs += Convert.ToInt16(dr["ryjc_rs"]);
                            if (dr["zyjc_rs"] != DBNull.Value) zyjc_rs += Convert.ToInt16(dr["zyjc_rs"]);
                            if (dr["tzcp_rs"] != DBNull.Value) tzcp_rs += Convert.ToInt16(dr["tzcp_rs"]);
                            if (dr["gweza_jdrs"] != DBNull.Value) gweza_jdrs_hj += Convert.ToInt16(dr["gweza_jdrs"]);
                            if (dr["gweza_sfrs"] != DBNull.Value) gweza_sfrs_hj += Convert.ToInt16(dr["gweza_sfrs"]);
                            if (dr["ybj_rs"] != DBNull.Value) ybj_rs += Convert.ToInt16(dr["ybj_rs"]);
                        }
                        myRowsf["jk_rs"] = jk_rs;
                        myRowsf["jd_rs"] = jd_rs;
                        myRowsf["xsefs_rs"] = xsefs_rs;
                        myRowsf["jkjc_rs"] = jkjc_rs;
                        myRowsf["slsc_rs"] = ygwsg_rs;
                        myRowsf["ryjc_rs"] = ryjc_rs;
                        myRowsf["zyjc_rs"] = zyjc_rs;
                        myRowsf["tzcp_rs"] = tzcp_rs;
                        myRowsf["gweza_jdrs"] = gweza_jdrs_hj;
                        myRowsf["gweza_sfrs"] = gweza_sfrs_hj;
                        myRowsf["ybj_rs"] = ybj_rs;
                        jxglAll.Rows.Add(myRowsf);
                    }


                    string zbhzjson = "{}";
                    string ywzbjson = "{}";
                    // Sorting happens after the totals are summed, so it only affects the order of
                    // the per-row output. ToTable returns a new sorted table, which replaces
                    // myDtgl.
                    myDtgl.DefaultView.Sort = "yydm,yyid asc";
                    myDtgl = myDtgl.DefaultView.ToTable();
                    // When a table is empty its array holds just "{}". Each JSON string is wrapped
                    // in square brackets in resultMsg.
                    if (jxglAll.Rows.Count > 0) zbhzjson = JGeneral.JString.DataTableToJson(jxglAll);
                    if (myDtgl.Rows.Count > 0) ywzbjson = JGeneral.JString.DataTableToJson(myDtgl);
                    resultKind = 1;
                    // The success payload has two keys: zbhz holds the total row and ywzb holds
                    // the per-unit or per-region rows.
                    resultMsg = "{\"zbhz\":[" + zbhzjson + "],\"ywzb\":[" + ywzbjson + "]}";
                }
                else
                {
                    resultKind = 0;
                    // On validation failure, the accumulated messages become resultMsg, and the
                    // same text remains in strMsg.
                    resultMsg = strMsg;
                }
                // The code 200 is set for both successful and failed validation. Only an exception
                // skips this assignment.
                strCode = "200";
            }
            catch (Exception err) { strMsg = err.Message; }
            // resultMsg is inserted without quotes, so it must already be valid JSON on success.
            // On other paths it is written as a quoted JSON string.
            _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":" + (resultKind == 1 ? resultMsg.TrimEnd(',') : HttpUtility.JavaScriptStringEncode(resultMsg, true)) + "}");
            // Returns the envelope together with strCode and strMsg. A trailing comma left in
            // _json is trimmed before it is passed on.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

    }

}

/*
 * Builds a statistics table of purchased child-health services for one service unit and returns it
 * as JSON for the mobile client. The entry method reads request parameters, validates them and the
 * operator, and normalises the date range. For the "fwdw" mode it then calls buildGmsfw_onedw,
 * which runs three grouped SQL queries (service items, new-born card issuing, high-risk archive
 * creation) and passes each result to a matching filldata method. All three filldata methods write
 * into one export DataTable shaped like sj_etbj_bb_gmsfw and merge rows by yyid and yymc, so each
 * unit's counts and amounts land in shared rows. Errors collect in the shared strMsg field, which
 * is also read at the end to decide the response code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Text;

using System.Linq;

using JGeneral;
 


namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// Requires userid, czyid, tjfs, fwsj1, fwsj2 and hkmc; fwdwid is also needed when tjfs is
        /// "fwdw", and dqid when tjfs is "xiang" or "xian". Returns the string built by
        /// JString.AppCallBackCode, with the table JSON under "data".
        /// </summary>
        public string Et_ywsj_gmsfwtj_old()
        {
            string sUserid = Context.Request["userid"];
            string sCzyid = Context.Request["czyid"];
            string sTjfs = Context.Request["tjfs"];
            string sRq1 = Context.Request["fwsj1"];
            string sRq2 = Context.Request["fwsj2"];
            string sHkmc = Context.Request["hkmc"];
            string sDqid_xian = Context.Request["dqid"];
            string sFwdwid = Context.Request["fwdwid"];


            // strMsg is reset here and then used to collect errors: each failed check appends a
            // message, and the query stage runs only while strMsg is still empty.
            strMsg = string.Empty;
            if (string.IsNullOrEmpty(sUserid))
                strMsg += "移动端用户身份不能为空！";
            if (string.IsNullOrEmpty(sCzyid))
                strMsg += "操作员身份不能为空！";
            if (string.IsNullOrEmpty(sTjfs))
                strMsg += "统计方式不能为空！";
            if (string.IsNullOrEmpty(sRq1))
                strMsg += "统计服务起始时间不能为空！";
            if (string.IsNullOrEmpty(sRq2))
                strMsg += "统计服务结束时间不能为空！";
            if (string.IsNullOrEmpty(sHkmc))
                strMsg += "户口名称不能为空！";

            // A tjfs value other than "fwdw", "xiang" or "xian" adds an error, so an unknown mode
            // never reaches the query stage.
            if (sTjfs == "fwdw")
            {
                if (string.IsNullOrEmpty(sFwdwid))
                    strMsg += "统计的服务单位身份不能为空！";
            }
            else
                if (sTjfs == "xiang" || sTjfs == "xian")
                {
                    if (string.IsNullOrEmpty(sDqid_xian))
                        strMsg += "统计的辖区不能为空！";
                }
                else
                    strMsg += "统计类型没在合法范围内!";


            AMS_Login ams_Login = new AMS_Login(Context);
            // The operator is looked up from the same czyid parameter. On success, the first six
            // characters of its dqid are matched against fwxmdm.dqid_xian, and its dwid supplies
            // the sjid prefix of new export rows.
            Czy = ams_Login.GetOperator(Context.Request["czyid"]);
            string dwid = string.Empty;
            string dqid = string.Empty;
            if (Czy == null)
                strMsg += "操作员登录失败";
            else
            {
                dqid = Czy.dqid;
                dwid = Czy.dwid;
            }

            string sClass = string.Empty;
            string sSqlWhere = string.Empty;
            string xian = string.Empty;

            // getHklbForHklbmc maps the hkmc name to SQL fragments, and sClass is later appended
            // verbatim to each query's WHERE clause. If Czy was null, dqid is empty here, but
            // strMsg already holds an error, so no query runs.
            if (!getHklbForHklbmc(dqid, sHkmc, out sSqlWhere, out sClass, out xian))
                strMsg += "户口名称没在合法范围！";

            try
            {
                // Both dates are rewritten with ToShortDateString, so the text placed into SQL
                // follows the current culture's short date pattern. The end date moves forward one
                // day so that a strict "< end" test covers the whole last day: an end of day D
                // becomes D+1, and records at any time on D pass. A parse failure appends its
                // exception message to strMsg.
                DateTime rq = Convert.ToDateTime(sRq1);
                sRq1 = rq.ToShortDateString();

                rq = Convert.ToDateTime(sRq2);
                rq = rq.AddDays(1);
                sRq2 = rq.ToShortDateString();
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    List<db.sj_etbj_bb_gmsfw> sburlist1 = new List<db.sj_etbj_bb_gmsfw>();


                    // This inclusive range goes into the service-item subquery. The outer query
                    // then also applies fwsj < sRq2, so together they keep records from sRq1 up
                    // to, but not including, the start of the day after the requested end.
                    string strFwsj = " and fwsj>='" + sRq1 + "' and fwsj<='" + sRq2 + "'";


                    if (sTjfs == "fwdw")
                    {
                        DataTable tb = buildGmsfw_onedw(dwid, dqid, sClass, sFwdwid, strFwsj, sRq1, sRq2);

                        // buildGmsfw_onedw appends its fill errors to strMsg, so this check sees
                        // them. When there are errors the success code is not set, but the partial
                        // table is still appended to the JSON.
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            strCode = "200";
                            strMsg = "购服务单位统计购买式服务生成完毕！";
                        }

                        // The table JSON is added to the shared _json builder, which the return
                        // line wraps.
                        _json.Append(JString.DataTableToJson(tb));


                        tb.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }

            // Any trailing comma on the collected _json is trimmed before wrapping.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// sWhere receives sClass from the caller, and sFwsj receives the inclusive fwsj filter.
        /// sRq1 and sRq2 are the normalised bounds, with sRq2 one day past the requested end. The
        /// method returns the filled export table; errors from the three fill steps go to strMsg
        /// and are not thrown.
        /// </summary>
        private DataTable buildGmsfw_onedw(string dwid, string dqid, string sWhere, string sFwdwid, string sFwsj, string sRq1, string sRq2)
        {
            // The always-false 1=2 condition returns no rows but brings back the column schema of
            // sj_etbj_bb_gmsfw. This gives an empty table that the fill methods add rows to.
            DataTable dtbExport = JDBGeneral.DbHelper.Query(
      "select * from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_gmsfw where 1=2").Tables[0];

            StringBuilder sb = new StringBuilder();

            bool bFillData = true;
            string errMsg = string.Empty;

            // Doubling single quotes keeps the unit id inside its SQL string literal; a null id
            // becomes an empty string.
            sFwdwid = (sFwdwid ?? string.Empty).Replace("'", "''");


            // 服务项目计费
            sb.Append(" select fwxm.fwdwid as yyid,fwxm.fwdwmc as yymc,fwxm.mc, COUNT(*) as sl,fwxm.jf as jf");
            // The inner subquery joins item records, children and the item code table, keeping
            // only rows with zt=0 and zfxm=0. The outer query counts rows per unit, item name and
            // fee, so each result row holds the count sl and unit fee jf of one item at one unit.
            sb.Append(" from ");
            sb.Append(" (select xse.etid,xse.csrq,fwsj,fwdwid,fwdwmc,fwxmsj.xh,fwxmsj.xmid,fwxmsj.mc,fwxmdm.jf,case when fwxmdm.sd1>35 then 35 else fwxmdm.sd1 end as yl1 ");
            sb.Append(" ,case when fwxmdm.sd2>35 then 83 else fwxmdm.sd2 end as yl2,case  when fwxmdm.sd1>35 then '3岁—〈7岁' else fwxmdm.sd end as nld,fwxmdm.sddw,fwxmdm.dm as xmdm");

            sb.Append(" from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_etbj_fwxm fwxmsj," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.dm_et_fwxm fwxmdm");
            sb.Append(" where fwxmsj.xmid=fwxmdm.xmid and xse.etid=fwxmsj.etid and fwxmsj.zfxm=0 and xse.zt=0 and fwxmdm.rq='et' and fwxmsj.zt=0 ");

            // Substring(0, 6) throws when dqid is shorter than six characters; the caller's catch
            // turns that into a strMsg entry.
            sb.Append("  and fwxmdm.dqid_xian='" + dqid.Substring(0, 6) + "'");
            sb.Append(" and fwdwid='" + sFwdwid + "'");
            sb.Append(sFwsj);
            sb.Append(sWhere);
            sb.Append(" ) fwxm where fwsj>='" + sRq1 + "' and fwsj<'" + sRq2 + "' ");
            sb.Append(" group by fwxm.fwdwid,fwxm.fwdwmc,fwxm.mc,fwxm.jf");


            DataTable dtbsburs = JDBGeneral.DbHelper.Query(sb.ToString()).Tables[0];
            // This fill runs first, so item rows create each unit's export row. The later fills
            // find that row through yyid and yymc and add their own columns to it.
            bFillData = buildGmsfw_onedw_filldata_4(dwid, dtbExport, dtbsburs, out errMsg);

            dtbsburs.Dispose();

            if (!bFillData)
                strMsg += errMsg;




            // 新生儿建卡计费
            sb.Clear();
            // 判断新生儿，按月则从出生日期开始算起
            sb.Append(" select isnull(kxx.fkdwid,'') as yyid,isnull(kxx.fkdwmc,'') as yymc,COUNT(*) as jkrs");
            // Counts cards per issuing unit whose issue date falls in the range. The three OR
            // branches compare the child's age at issue, from month_yl and DATEDIFF, with an age
            // band in dm_et_sdhf whose unit is 月 or 天.
            sb.Append(" from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx ," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.dm_et_sdhf nld");

            sb.Append(" where xse.grid=kxx.grid and xse.zt=0 and kxx.zt=0 and kxx.klx='xtspk'");
            sb.Append(" and (");
            sb.Append(" (" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,kxx.fkrq)>=nld.sd1 and " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,kxx.fkrq)<=nld.sd2 AND DATEDIFF(day,xse.csrq,kxx.fkrq)>27 AND nld.sddw='月')");
            sb.Append(" or(" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,kxx.fkrq)>=nld.sd1 and " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,kxx.fkrq)<=nld.sd2 AND DATEDIFF(day,xse.csrq,kxx.fkrq)<28 AND nld.sddw='天')");
            sb.Append(" or (" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,kxx.fkrq)<1 and nld.sd1=1  and  DATEDIFF(day,xse.csrq,kxx.fkrq)>27 AND nld.sddw='月' ) ");
            sb.Append(" )");
            sb.Append(" and kxx.fkrq>='" + sRq1 + "' and kxx.fkrq<'" + sRq2 + "'");
            sb.Append(sWhere);
            sb.Append("  and fkdwid='" + sFwdwid + "'");
            sb.Append(" group by isnull(kxx.fkdwid,'') ,isnull(kxx.fkdwmc,'')");


            errMsg = string.Empty;

            dtbsburs = JDBGeneral.DbHelper.Query(sb.ToString()).Tables[0];
            bFillData = buildGmsfw_onedw_filldata_5(dwid, dtbExport, dtbsburs, out errMsg);

            dtbsburs.Dispose();

            if (!bFillData)
                strMsg += errMsg;



            // 高危儿建档计费
            sb.Clear();
            // Uses the same age-band test as the card query, applied to archive records with jd=1
            // and counted per archiving unit jdyyid.
            sb.Append(" select isnull(jbzl.jdyyid,'') as yyid,isnull(jbzl.jdyy,'') as yymc,COUNT(*) as jdrs ");
            sb.Append(" from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl ," + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.dm_et_sdhf nld");

            sb.Append(" where xse.etid=jbzl.etid and xse.zt=0 and jbzl.zt=0 and jbzl.jd=1");
            sb.Append(" and (");
            sb.Append(" (" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,jbzl.jdrq)>=nld.sd1 and " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,jbzl.jdrq)<=nld.sd2 AND DATEDIFF(day,xse.csrq,jbzl.jdrq)>27 AND nld.sddw='月')");
            sb.Append(" or(" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,jbzl.jdrq)>=nld.sd1 and " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,jbzl.jdrq)<=nld.sd2 AND DATEDIFF(day,xse.csrq,jbzl.jdrq)<28 AND nld.sddw='天')");
            sb.Append(" or (" + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.month_yl(xse.csrq,jbzl.jdrq)<1 and nld.sd1=1  and  DATEDIFF(day,xse.csrq,jbzl.jdrq)>27 AND nld.sddw='月' )");
            sb.Append(" )");
            sb.Append(" and jbzl.jdrq>='" + sRq1 + "' and jbzl.jdrq<'" + sRq2 + "'");
            sb.Append(" " + sWhere + " ");
            sb.Append("  and jdyyid='" + sFwdwid + "'");

            sb.Append(" group by isnull(jbzl.jdyyid,'') ,isnull(jbzl.jdyy,'')");

            dtbsburs = JDBGeneral.DbHelper.Query(sb.ToString()).Tables[0];
            errMsg = string.Empty;
            // errMsg is cleared before each fill so that only this step's messages are appended to
            // strMsg.
            bFillData = buildGmsfw_onedw_filldata_6(dwid, dtbExport, dtbsburs, out errMsg);

            if (!bFillData)
                strMsg += errMsg;

            return dtbExport;
        }



        /// <summary>
        /// Maps an item name to its pair of export columns (count and amount) by substring tests.
        /// The tests run in order and a later match overwrites an earlier one. For example,
        /// "血红蛋白三项" first matches "血红蛋" but ends with xss3_rs/xss3_je, and a high-risk name
        /// containing both 随访 and 管理 ends with the gwegl_gl columns. Returns false when nothing
        /// matched, leaving both outputs empty; a null mc throws.
        /// </summary>
        private bool GetFieldnameForXmmc(string mc, out string field_rs, out string field_je)
        {
            field_rs = "";
            field_je = "";

            if (mc.Contains("健康检查"))
            {
                field_rs = "jkjc_rs";
                field_je = "jkjc_je";
            }
            if (mc.Contains("血常规"))
            {
                field_rs = "xcg_rs";
                field_je = "xcg_je";
            }
            if (mc.Contains("血红蛋"))   //血红蛋白一项
            {
                field_rs = "xss_rs";
                field_je = "xss_je";
            }
            if (mc.Contains("血红蛋白一项"))   //血红蛋白一项
            {
                field_rs = "xss_rs";
                field_je = "xss_je";
            }


            if (mc.Contains("血红蛋白三项"))   //血红蛋白三项
            {
                field_rs = "xss3_rs";
                field_je = "xss3_je";
            }
            if (mc.Contains("听力筛查"))
            {
                field_rs = "tlsc_rs";
                field_je = "tlsc_je";
            }
            if (mc.Contains("听性行为"))
            {
                field_rs = "txxw_rs";
                field_je = "txxw_je";
            }
            if (mc.Contains("视力筛查"))
            {
                field_rs = "slsc_rs";
                field_je = "slsc_je";
            }
            if (mc.Contains("新生儿访视"))
            {
                field_rs = "xsefs_rs";
                field_je = "xsefs_je";
            }
            if (mc.Contains("发育评估"))
            {
                field_rs = "fypg_rs";
                field_je = "fypg_je";
            }
            if (mc.Contains("眼保健"))
            {
                field_rs = "ybj_rs";
                field_je = "ybj_je";
            }

            if (mc.Contains("高危儿") && mc.Contains("立案"))
            {
                field_rs = "gwegl_la_rs";
                field_je = "gwegl_la_je";
            }
            if (mc.Contains("高危儿") && mc.Contains("随访"))
            {
                field_rs = "gwegl_sf_rs";
                field_je = "gwegl_sf_je";
            }
            if (mc.Contains("高危儿") && mc.Contains("转诊"))
            {
                field_rs = "gwegl_zz_rs";
                field_je = "gwegl_zz_je";
            }
            if (mc.Contains("高危儿") && mc.Contains("管理"))
            {
                field_rs = "gwegl_gl_rs";
                field_je = "gwegl_gl_je";
            }

            if (string.IsNullOrEmpty(field_rs))
                return false;
            else
                return true;
        }


        /// <summary>
        /// Each item row is merged into the export row with the same yyid and yymc, or a new row is
        /// appended. An unmatched item name sets the result to false and adds one message per row,
        /// while the other rows still fill.
        /// </summary>
        private bool buildGmsfw_onedw_filldata_4(string dwid, DataTable dtb, DataTable tbData, out string errMsg)
        {
            int jsq = 1;
            int jsq_2 = 0;
            string tableid = string.Empty;
            string mc = string.Empty;
            string field_rs;
            string field_je;
            string sXzerqh = string.Empty;
            double df = 0;


            tableid = JDBGeneral.JImportData.GetTableid(dwid);
            errMsg = string.Empty;
            bool bfilldata = true;

            foreach (DataRow dr in tbData.Rows)
            {
                DataRow dr1;
                // Select also sees rows added by earlier iterations and earlier fills, so a unit's
                // item columns all gather in one export row.
                DataRow[] drs = dtb.Select(" yyid='" + dr["yyid"].ToString() + "' and yymc='" + dr["yymc"].ToString() + "'");
                if (drs.Length > 0)
                {
                    dr1 = drs[0];
                }
                else
                {
                    // New rows get sjid = tableid + counter. The counter starts at 1 and is
                    // incremented before use, so the first new row gets tableid+"2". Each fill
                    // method keeps its own local counter.
                    jsq++;
                    dr1 = dtb.NewRow();
                    dr1["sjid"] = tableid + jsq.ToString();
                    dr1["yyid"] = dr["yyid"].ToString();
                    dr1["sdsj"] = false;

                    dtb.Rows.Add(dr1);
                }

                dr1["yymc"] = dr["yymc"];


                dr1["czyid"] = Czy;
                dr1["tjsj"] = DateTime.Now;
                mc = dr["mc"].ToString();
                if (GetFieldnameForXmmc(mc, out field_rs, out field_je))
                {
                    dr1[field_rs] = dr["sl"];
                    // The amount is fee times count, so jf 12.5 and sl 4 give 50. A null in either
                    // leaves the amount null, while the count is still copied.
                    if (dr["sl"] is System.DBNull || dr["jf"] is System.DBNull)
                        dr1[field_je] = System.DBNull.Value;
                    else
                        dr1[field_je] = Convert.ToDecimal(dr["jf"]) * Convert.ToInt32(dr["sl"]);
                }
                else
                {
                    bfilldata = false;
                    errMsg = errMsg + "服务项目名称：“" + mc + "”与报表设定名称字段不对应！";
                }



            }

            return bfilldata;
        }

        /// <summary>
        /// Fills jk_rs and jk_je from the card query result. Any exception stops the loop, returns
        /// false and hands back the exception message.
        /// </summary>
        private bool buildGmsfw_onedw_filldata_5(string dwid, DataTable dtb, DataTable tbData, out string errMsg)
        {
            string tableid = string.Empty;
            int jsq = 1;

            tableid = JDBGeneral.JImportData.GetTableid(dwid);

            errMsg = string.Empty;
            bool bfilldata = true;

            try
            {
                foreach (DataRow dr in tbData.Rows)
                {
                    DataRow dr1;
                    DataRow[] drs = dtb.Select(" yyid='" + dr["yyid"].ToString() + "' and yymc='" + dr["yymc"].ToString() + "'");
                    if (drs.Length > 0)
                    {
                        dr1 = drs[0];
                    }
                    else
                    {
                        jsq++;
                        dr1 = dtb.NewRow();
                        dr1["sjid"] = tableid + jsq.ToString();
                        dr1["yyid"] = dr["yyid"].ToString();
                        dr1["sdsj"] = false;

                        dtb.Rows.Add(dr1);
                    }

                    dr1["yymc"] = dr["yymc"];


                    dr1["czyid"] = Czy;
                    dr1["tjsj"] = DateTime.Now;


                    // The amount is the count times 10, so 7 cards give 70. Convert.ToInt16 throws
                    // OverflowException for a count above 32767, and the catch reports it.
                    dr1["jk_rs"] = dr["jkrs"];
                    if (dr["jkrs"] is System.DBNull)
                        dr1["jk_je"] = System.DBNull.Value;
                    else
                        dr1["jk_je"] = Convert.ToInt16(dr["jkrs"]) * 10;
                }

            }
            catch (Exception ex)
            {
                bfilldata = false;
                errMsg = ex.Message;
            }



            return bfilldata;
        }

        /// <summary>
        /// Fills jd27_rs and jd27_je from the archive query result, using the same merge by yyid
        /// and yymc. An exception ends the loop and comes back as errMsg.
        /// </summary>
        private bool buildGmsfw_onedw_filldata_6(string dwid, DataTable dtb, DataTable tbData, out string errMsg)
        {
            string tableid = string.Empty;
            int jsq = 1;


                tableid = JDBGeneral.JImportData.GetTableid(dwid);

                errMsg = string.Empty;
                bool bfilldata = true;

                try
                {
                    foreach (DataRow dr in tbData.Rows)
                    {
                        DataRow dr1;
                        DataRow[] drs = dtb.Select(" yyid='" + dr["yyid"].ToString() + "' and yymc='" + dr["yymc"].ToString() + "'");
                        if (drs.Length > 0)
                        {
                            dr1 = drs[0];
                        }
                        else
                        {
                            jsq++;
                            dr1 = dtb.NewRow();
                            dr1["sjid"] = tableid + jsq.ToString();
                            dr1["yyid"] = dr["yyid"].ToString();
                            dr1["sdsj"] = false;

                            dtb.Rows.Add(dr1);
                        }

                        dr1["yymc"] = dr["yymc"];


                        dr1["czyid"] = Czy;
                        dr1["tjsj"] = DateTime.Now;


                        dr1["jd27_rs"] = dr["jdrs"];



                        if (dr["jdrs"] is System.DBNull)
                            dr1["jd27_je"] = System.DBNull.Value;
                        else
                        {
                            string sDwid = dr1["yyid"].ToString();

                            // The level gl_jb comes from the model fetched for the operator's
                            // dwid. If GetModel returns null, reading gl_jb throws and the catch
                            // reports it.
                            db.dm_dwdm dwmode = dbll.bDmdwdm.GetModel(dwid);


                            int iDwjb = dwmode.gl_jb;
                            // Only levels 5 and 6 are charged, at 5 per archive, so 3 archives
                            // give 15. Other levels keep the count but leave the amount null.
                            if (iDwjb == 5 || iDwjb == 6)
                                dr1["jd27_je"] = Convert.ToInt16(dr["jdrs"]) * 5;
                            else
                                dr1["jd27_je"] = System.DBNull.Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    bfilldata = false;
                    errMsg = ex.Message;
                }

 

            return bfilldata;
        }



    }
}

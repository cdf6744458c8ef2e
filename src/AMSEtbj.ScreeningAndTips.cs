/*
 * Serves mobile-app requests for child health care: it saves one developmental screening item
 * result, saves a whole screening session built from four item categories, returns reminder counts
 * for an app user or for one child, and lists the children bound to an app user. Each method reads
 * its inputs from Context.Request and appends a message to strMsg for each required value that is
 * missing. It continues only when strMsg is still empty, so strMsg must be empty on entry. It then
 * reads or writes through the dbll model classes or through SQL run by DbHelper, appends JSON to
 * _json and sets strCode (and in one case resultKind). The reply is the envelope built by
 * JGeneral.JString from these instance fields. The single-item records written by
 * Zlfz_saveonepcdj_ddst, which have dyb 'dm_etzqfz_ddstcm' and zt 0, are the rows that the session
 * queries and the tips queries read back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Data;
using JDBGeneral;
using eroStandComm;
using System.Collections;

namespace AppMobile
{
    #region 儿童保健类
    public partial class AMSEtbj
    {
        #region 提交单对画图智测结果
        /// <summary>
        /// 单对画图智测
        /// </summary>
        /// <returns></returns>
        public string Zlfz_saveonepcdj_ddst()
        {
            string userid = Context.Request["userid"];//app用户身份
            string appid = Context.Request["appid"];//appid
            string model = Context.Request["appid"];//设备型号
            string etid = Context.Request["etid"];//评测儿童
            string xb = Context.Request["xb"];//性别
            string csrq = Context.Request["csrq"];//出生日期
            string xmid = Context.Request["xmid"];//项目
            // An empty sjid means a new single-item record is created. Otherwise the record with
            // this id is loaded and overwritten.
            string sjid = Context.Request["sjid"];//如果c存在说明修改的，没有说明是添加的
            string pcrq = Context.Request["pcrq"];//评测时间
            string pcjg = Context.Request["pcjg"];//评测结果
            string pcr = Context.Request["pcr"];//评测人

            // Each missing value adds its own message, so the app sees all the problems in one
            // reply. A non-empty strMsg then skips the whole save.
            if (string.IsNullOrEmpty(userid)) strMsg += "app用户不能为空！";
            if (string.IsNullOrEmpty(appid)) strMsg += "appid不能为空！";
            if (string.IsNullOrEmpty(model)) strMsg += "apip不能为空！";
            if (string.IsNullOrEmpty(etid)) strMsg += "评测儿童不能为空！";
            if (string.IsNullOrEmpty(csrq)) strMsg += "出生时间不能为空！";
            if (string.IsNullOrEmpty(xmid)) strMsg += "评测项目不能为空！";
            if (string.IsNullOrEmpty(pcrq)) strMsg += "评测时间不能为空！";
            if (string.IsNullOrEmpty(pcjg)) strMsg += "评测结果不能为空！";
            if (string.IsNullOrEmpty(pcr)) strMsg += "评测人不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // xmid selects the screening item definition. If none is found, only a message
                    // is added and strCode is left as it was.
                    db.dm_etzqfz_ddstcm dmdm = dbll.bDmetzqfzddstcm.GetModel(xmid);
                    if (dmdm == null)
                        strMsg += "没有找对象的评测项目！";
                    else
                    {
                        db.sj_etbj_zzdj_etzlfz sjzz;
                        db.dm_etzqfz_ddstcm dmzz = dbll.bDmetzqfzddstcm.GetModel(xmid);
                        if (string.IsNullOrEmpty(sjid))
                        {
                            // A new record copies the item's category code and name, order number
                            // and item name from the definition. It gets a fresh id from
                            // GetTableid, and dyb names the definition table so the later joins on
                            // dyb/dybid can find it.
                            sjzz = new db.sj_etbj_zzdj_etzlfz();
                            sjzz.sjid = JImportData.GetTableid("");
                            sjzz.etid = etid;
                            sjzz.dyb = "dm_etzqfz_ddstcm";
                            sjzz.dybid = dmzz.sjid;
                            sjzz.lbdm = dmzz.lbdm;
                            sjzz.lbmc = dmzz.lbmc;
                            // Convert.ToByte throws OverflowException when the value is outside
                            // 0–255. The catch below turns that into the reply message.
                            sjzz.xh = Convert.ToByte(dmzz.xh);
                            sjzz.xmmc = dmzz.mc;
                            sjzz.cjrq = DateTime.Now;
                            sjzz.cjczyxm = pcr;
                        }
                        else
                        {
                            sjzz = dbll.bSjetbjzzdjetzlfz.GetModel(sjid);
                        }
                        // zt 0 marks the record active. The session and tips queries count only
                        // rows with zt = 0.
                        sjzz.zt = 0;
                        sjzz.pcjg = pcjg;
                        sjzz.pcsj = Convert.ToDateTime(pcrq);
                        // The same birth-date-to-screening-date span is stored in three forms: the
                        // text age from format60YearMonthDay, a byte from format60YearMonth, and a
                        // decimal from format60YearMonthDay_d. The decimal form (yl2) is the one
                        // compared against thresholds below.
                        sjzz.sznl = dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonthDay);
                        sjzz.yl = Convert.ToByte(dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonth));
                        sjzz.yl2 = Convert.ToDecimal(dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonthDay_d));
                        // Only the exact text "通过" (passed) sets the pass flag and pass date. Any
                        // other result stores the library's default null date.
                        if (pcjg == "通过")
                        {
                            sjzz.tgrq = Convert.ToDateTime(pcrq);
                            sjzz.tg = true;
                        }
                        else
                        {
                            sjzz.tgrq = DefaultValue.DefaultValueForNullDate;
                            sjzz.tg = false;
                        }
                        // Maps the result text to a code: P for passed, F for failed, R for
                        // refused, NO for unable to perform. Any other text leaves jgdm unset on a
                        // new record, or keeps the stored value on an update.
                        if (pcjg == "通过")
                            sjzz.jgdm = "P";
                        else if (pcjg == "未通过")
                            sjzz.jgdm = "F";
                        else if (pcjg == "拒绝表演")
                            sjzz.jgdm = "R";
                        else if (pcjg == "无法表演")
                            sjzz.jgdm = "NO";
                        // A failure counts as delayed only when the item's tg90 is below the
                        // child's age. Example: tg90 = 12 and yl = 14 with F gives 发育迟缓 (delayed).
                        // With tg90 = 15 the same F falls through to the final else and gives 正常
                        // (normal).
                        if (Convert.ToDecimal(dmzz.tg90) < Convert.ToDecimal(sjzz.yl) && sjzz.jgdm == "F")//第三类过
                            sjzz.jl = "发育迟缓";
                        else if (sjzz.jgdm == "P")//第二类过
                        {
                            // A pass is still judged delayed when it came late. If the
                            // definition's yl2 equals DefaultValueForByte, the limit becomes 1.2 ×
                            // tg90. Example: tg90 = 12 gives a limit of 14.4, so yl2 = 15.5 gives
                            // delayed and yl2 = 14 gives normal. Otherwise the definition's own
                            // yl2 is the limit.
                            if (dmzz.yl2 == DefaultValue.DefaultValueForByte)
                            {
                                //没有值
                                if (Convert.ToDecimal(sjzz.yl2) > Convert.ToDecimal(Convert.ToDecimal(dmzz.tg90) * Convert.ToDecimal(1.2)))
                                    sjzz.jl = "发育迟缓";
                                else sjzz.jl = "正常";
                            }
                            else
                            {
                                if (sjzz.yl2 > Convert.ToDecimal(dmzz.yl2))
                                    sjzz.jl = "发育迟缓";
                                else sjzz.jl = "正常";
                            }
                        }
                        else if (sjzz.jgdm == "R" || sjzz.jgdm == "NO")
                            sjzz.jl = "忽略";
                        else//第一类过
                            sjzz.jl = "正常";
                        sjzz.pcr = pcr;
                        sjzz.last_modified = DateTime.Now;
                        // The same sjid test as above picks insert or update, so a record loaded
                        // by id is always updated, never added again.
                        if (string.IsNullOrEmpty(sjid))
                            dbll.bSjetbjzzdjetzlfz.Add(sjzz);
                        else
                            dbll.bSjetbjzzdjetzlfz.Update(sjzz);

                        // The saved record is returned to the app as JSON, including the computed
                        // ages and conclusion.
                        this._json.Append(JGeneral.JsonHelper.SerializeObject(sjzz));

                        this.strCode = "200";
                        this.strMsg = "提交成功";
                    }

                }
                catch (Exception ex)
                {
                    // Exception text is appended to any earlier message. strCode is not changed
                    // here.
                    this.strMsg += ex.Message;
                }
            }
            // TrimEnd(',') drops a trailing comma left in _json before getResult wraps the data.
            return JGeneral.JString.AppCallBackCode(this.strCode, this.strMsg, "data", this.getResult(_json.ToString().TrimEnd(','), 1));
        }
        #endregion


        #region 提交全量画图智测结果
        /// <summary>
        /// 单对画图智测
        /// </summary>
        /// <returns></returns>
        public string Zlfz_zzpc_ddst()
        {
            string userid = Context.Request["userid"];//app用户身份
            string appid = Context.Request["appid"];//appid
            string model = Context.Request["appid"];//设备型号
            string etid = Context.Request["etid"];//评测儿童
            string xb = Context.Request["xb"];//性别
            string csrq = Context.Request["csrq"];//出生日期
            string sjid = Context.Request["sjid"];//如果c存在说明修改的，没有说明是添加的
            string pcrq = Context.Request["pcrq"];//评测时间
            string pcr = Context.Request["pcr"];//评测人

            if (string.IsNullOrEmpty(userid)) strMsg += "app用户不能为空！";
            if (string.IsNullOrEmpty(appid)) strMsg += "appid不能为空！";
            if (string.IsNullOrEmpty(model)) strMsg += "apip不能为空！";
            if (string.IsNullOrEmpty(etid)) strMsg += "评测儿童不能为空！";
            if (string.IsNullOrEmpty(csrq)) strMsg += "出生时间不能为空！";
            if (string.IsNullOrEmpty(pcrq)) strMsg += "评测时间不能为空！";
            if (string.IsNullOrEmpty(pcr)) strMsg += "评测人不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // Single quotes are doubled so each value stays inside its SQL string literal
                    // when concatenated below.
                    string etid_sql = etid.Replace("'", "''");
                    string pcrq_sql = pcrq.Replace("'", "''");
                    // A session is matched by child, exact screening date text and zt = 0. A
                    // second submission for the same child and day therefore reuses the existing
                    // header.
                    string sql = "select cpid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzcp_ddst where rq='" + pcrq_sql + "' and etid='" + etid_sql + "' and zt=0";
                    object objsetid = DbHelper.GetSingle(sql);
                    string cpid_old = string.Empty;
                    //评测基本信息表
                    db.sj_etbj_zzcp_ddst obj_sjcp;
                    // With no match, a new header with a fresh cpid is built. Otherwise cpid_old
                    // keeps the existing id so its detail rows can be deleted before they are
                    // rewritten.
                    if (objsetid == null)
                    {
                        obj_sjcp = new db.sj_etbj_zzcp_ddst();
                        obj_sjcp.cpid = JImportData.GetTableid("");
                        obj_sjcp.etid = etid;
                        obj_sjcp.zt = 0;
                        obj_sjcp.cjrq = DateTime.Now;
                        obj_sjcp.cjczyxm = pcr;
                    }
                    else
                    {
                        cpid_old = objsetid.ToString();
                        obj_sjcp = dbll.bSjetbjzzcpddst.GetModel(cpid_old);
                    }
                    obj_sjcp.rq = Convert.ToDateTime(pcrq);
                    //评测日期
                    obj_sjcp.nl = Convert.ToByte(dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format30Year));
                    obj_sjcp.yl = Convert.ToInt16(dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonth));
                    obj_sjcp.sznl = dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonthDay);
                    obj_sjcp.yl_d = Convert.ToDecimal(dateTimeDiff.getAge(Convert.ToDateTime(csrq), Convert.ToDateTime(pcrq), diffResultFormat.format60YearMonthDay_d));
                    obj_sjcp.pcr = pcr;
                    obj_sjcp.last_modified = DateTime.Now;

                    // listmx starts empty; Judge fills it with the detail rows to insert.
                    List<db.sj_etbj_zzcp_ddstmx> listmx = new List<db.sj_etbj_zzcp_ddstmx>();
                    //今个生成四个类别去表演项目的sql语句
                    StringBuilder sb_sql = new StringBuilder();
                    // Four statements, one per category code (dyd, jxdz, grsh, yy). Each picks up
                    // to four active items whose tg90 is at or below the child's yl_d, highest
                    // first. Example: yl_d = 18.5 with tg90 values 20, 18, 16, 15, 12, 9 picks 18,
                    // 16, 15 and 12. The left join attaches this child's active single-item
                    // result, if any.
                    sb_sql.Append(@" select top 4 ddstcm.*,zzcp.yl,zzcp.yl2,zzcp.jgdm,zzcp.jl,zzcp.pcjg from " + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm "
                        + " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz zzcp on zzcp.dyb = 'dm_etzqfz_ddstcm'"
                        + " and zzcp.dybid = ddstcm.sjid and zzcp.etid = '" + etid_sql + "' and zzcp.zt = 0 "
                        + " where tg90<=" + obj_sjcp.yl_d.ToString() + " and ddstcm.lbdm = 'dyd' and ddstcm.zt = 0 order by tg90 desc ");

                    sb_sql.Append("select top 4 ddstcm.*,zzcp.yl,zzcp.yl2,zzcp.jgdm,zzcp.jl,zzcp.pcjg from "
                        + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm left join "
                        + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz zzcp on zzcp.dyb = 'dm_etzqfz_ddstcm' "
                        + "and zzcp.dybid = ddstcm.sjid and zzcp.etid = '" + etid_sql + "' and zzcp.zt = 0 " +
                        " where tg90<=" + obj_sjcp.yl_d.ToString() + " and ddstcm.lbdm = 'jxdz' and ddstcm.zt = 0 order by tg90 desc ");

                    sb_sql.Append("select top 4 ddstcm.*,zzcp.yl,zzcp.yl2,zzcp.jgdm,zzcp.jl,zzcp.pcjg from "
                        + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm left join "
                        + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz zzcp on zzcp.dyb = 'dm_etzqfz_ddstcm' "
                        + "and zzcp.dybid = ddstcm.sjid and zzcp.etid = '" + etid_sql + "' and zzcp.zt = 0 " +
                        " where tg90<=" + obj_sjcp.yl_d.ToString() + " and ddstcm.lbdm = 'grsh' and ddstcm.zt = 0 order by tg90 desc ");

                    sb_sql.Append("select top 4 ddstcm.*,zzcp.yl,zzcp.yl2,zzcp.jgdm,zzcp.jl,zzcp.pcjg from "
                        + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm left join "
                        + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz zzcp on zzcp.dyb = 'dm_etzqfz_ddstcm' "
                        + "and zzcp.dybid = ddstcm.sjid and zzcp.etid = '" + etid_sql + "' and zzcp.zt = 0 " +
                        " where tg90<=" + obj_sjcp.yl_d.ToString() + " and ddstcm.lbdm = 'yy' and ddstcm.zt = 0 order by tg90 desc ");

                    // The batch returns one DataTable per statement, in the order the statements
                    // were appended.
                    DataSet ds_result = DbHelper.Query(sb_sql.ToString());
                    ds_result.Dispose();
                    // Fewer than four tables leaves the session unsaved. The reply still carries
                    // code 200, with resultKind 4 and an explanatory message.
                    if (ds_result.Tables.Count < 4)
                    {
                        this.strCode = "200";
                        resultKind = 4;
                        this.strMsg += "没有做够四个维度的测验";
                    }
                    else
                    {
                        DataTable dt_dyd = ds_result.Tables[0];
                        DataTable dt_jxdz = ds_result.Tables[1];
                        DataTable dt_grsh = ds_result.Tables[2];
                        DataTable dt_yy = ds_result.Tables[3];
                        // Copy keeps the first table's schema, so ImportRow can add the rows of
                        // the other three categories. The merged order is dyd, jxdz, grsh, yy.
                        DataTable dt_hb = dt_dyd.Copy();
                        foreach (DataRow dr in dt_jxdz.Rows)
                            dt_hb.ImportRow(dr);
                        foreach (DataRow dr in dt_grsh.Rows)
                            dt_hb.ImportRow(dr);
                        foreach (DataRow dr in dt_yy.Rows)
                            dt_hb.ImportRow(dr);


                        string jbjl = string.Empty;
                        // Judge receives the birth date, the header, the empty detail list and the
                        // merged items. When it returns false, the text it writes into jbjl
                        // becomes the reply message and nothing is written.
                        bool result = Etcommfunc.Et_zqcp_ddst.Judge(csrq, obj_sjcp, listmx, dt_hb, ref jbjl);
                        if (result)
                        {
                            // The builder is reused for the write batch. For an existing session
                            // the old detail rows are deleted first, so a resubmission replaces
                            // its details instead of adding to them.
                            sb_sql.Clear();
                            if (objsetid != null)
                            {
                                sb_sql.Append("delete sj_etbj_zzcp_ddstmx where cpid='" + cpid_old + "'; ");
                                // Here Update, Add and AddSql return SQL text, which is appended
                                // to one script separated by semicolons.
                                sb_sql.Append(dbll.bSjetbjzzcpddst.Update(obj_sjcp)).Append(" ;");
                            }
                            else
                            {
                                sb_sql.Append(dbll.bSjetbjzzcpddst.Add(obj_sjcp)).Append(" ; ");
                            }
                            foreach (db.sj_etbj_zzcp_ddstmx mx in listmx)
                                sb_sql.Append(dbll.bSjetbjzzcpddstmx.AddSql(mx)).Append(" ; ");

                            // The whole script goes in as a single ArrayList entry, so
                            // ExecuteSqlTranVal receives it as one statement.
                            ArrayList arr_sql = new ArrayList();
                            string error_sql = string.Empty;
                            arr_sql.Add(sb_sql.ToString());
                            // On failure, the error text filled in through the ref argument is
                            // appended to the message and resultKind is set to 4.
                            if (!DbHelper.ExecuteSqlTranVal(arr_sql, ref error_sql))
                            {
                                this.strMsg += error_sql;
                                resultKind = 4;
                            }
                            else
                            {
                                DbHelper.ExecuteSqlTran(arr_sql);
                                this.strCode = "200";
                                this.strMsg = "提交成功";
                                resultKind = 1;
                            }
                        }
                        else
                        {
                            this.strCode = "200";
                            this.strMsg += jbjl;
                            resultKind = 4;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.strMsg += ex.Message;
                }
            }
            // Unlike the single-item save, this passes 0 to getResult, and _json is not filled by
            // this method.
            return JGeneral.JString.AppCallBackCode(this.strCode, this.strMsg, "data", this.getResult(_json.ToString().TrimEnd(','), 0));
        }
        #endregion


        /// <summary>
        /// 获取app提醒消息
        /// </summary>
        /// <returns></returns>
        public string getTipsforuserid()
        {
            try
            {
                string userid = Context.Request["userid"];//app用户身份
                string stoken = Context.Request["stoken"];//登录令牌
                // fwdxid is not among the required values. A null fwdxid becomes an empty string
                // below, so the child-specific parts simply match no child.
                string fwdxid = Context.Request["fwdxid"];//服务对象身份
                string model = Context.Request["model"];//设备型号
                string appid = Context.Request["appid"];//appid
                string appip = Context.Request["appip"];//appip

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(stoken)) strMsg += "登录令牌不能为空；";
                if (string.IsNullOrEmpty(model)) strMsg += "设备型号不能为空；";
                if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空；";
                if (string.IsNullOrEmpty(appip)) strMsg += "app ip不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    string userid_sql = userid.Replace("'", "''");
                    string fwdxid_sql = (fwdxid ?? string.Empty).Replace("'", "''");
                    string sqlbir = string.Empty;
                    // Style 23 formats the birth date as yyyy-mm-dd, which Convert.ToDateTime
                    // parses below.
                    sqlbir = "select convert(varchar(10),csrq,23) from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + fwdxid_sql + "'";
                    object objetbir = DbHelper.GetSingle(sqlbir);
                    string etbir = string.Empty;
                    if (objetbir != null)
                        etbir = objetbir.ToString();
                    // etsznl stays 0 when the child has no birth date on record. The last count
                    // then includes only items with yl1 at or below 0.
                    decimal etsznl = 0;
                    if (!string.IsNullOrEmpty(etbir))
                        etsznl = Convert.ToDecimal(dateTimeDiff.getAge(Convert.ToDateTime(etbir), DateTime.Now, diffResultFormat.format60YearMonthDay_d));

                    StringBuilder sql = new StringBuilder();
                    //预约预约
                    sql.Append("select(select COUNT(*) as yxyys ");
                    sql.Append("from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_jcyy jcyy inner");
                    sql.Append(" join " + DbHelper._DataBaseEtbj + ".dbo.dm_ty_yydy yydy on jcyy.yyxxid = yydy.yyxxid inner ");
                    sql.Append(" join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on yydy.dwid = dwdm.dwid ");
                    // Counts this user's active, not cancelled, not yet arrived appointments whose
                    // service date is now or later.
                    sql.Append(" where jcyy.zt = 0 and qx = 0 and ydd = 0 and yyfwrq >= GETDATE() and(jcyy.userid = '" + userid_sql + "' )) as yxyys, ");
                    //提醒发育检查
                    sql.Append("(select SUM(isnull(fyzc, 0)) as fyjcdzcs from( ");
                    // Each bound child scores 1 when under 7 years and at least one month has
                    // passed since the latest check; fyjcdzcs is the sum of these scores.
                    sql.Append("select fyjc.etid, case when  dbo.GetBetweenDateYear(xse.csrq, getdate()) < 7 and dbo.month_yl(max(fyjc.jcsj), GETDATE()) >= 1 then 1 else 0 end as fyzc ");
                    sql.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user app  inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on app.userid = appmx.userid and appmx.zt = 0 and appmx.bd = 1 and appmx.ywlx = 'et' ");
                    sql.Append(" inner join " + DbHelper._DataBaseEtbj + ".dbo.vw_et_fyjc fyjc on appmx.sfid = fyjc.etid  ");
                    sql.Append(" inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on fyjc.etid = xse.etid ");
                    sql.Append(" where(app.userid = '" + userid_sql + "' ) group by fyjc.etid,xse.csrq ) fyjc ) as fyjcdzcs, ");
                    //提醒疫苗接种
                    sql.Append("(select SUM(ISNULL(yz, 0)) as yjzyms from( ");
                    // The join to jzjh on appmx.ywlx = 'et' pairs every plan row with each bound
                    // child. A pair scores 1 when the child's age by month_yl has reached the
                    // plan's yl1 and no active record has a vaccination date.
                    sql.Append("select case when dbo.month_yl(xse.csrq, GETDATE()) >= yl1 and jzjl.jzrq is null then 1 else 0 end as yz ");
                    sql.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user app inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on app.userid = appmx.userid and appmx.ywlx = 'et' and appmx.zt = 0 and app.zt = 0 and appmx.bd = 1 inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on appmx.sfid = xse.etid and xse.zt = 0  ");
                    sql.Append(" join " + DbHelper._DataBaseEtbj + ".dbo.dm_jhmy_jzjh jzjh on appmx.ywlx = 'et' left join " + DbHelper._DataBaseEtbj + ".dbo.sj_jhmy_jzjl jzjl on jzjh.jhid = jzjl.jhid and jzjl.etid = xse.etid and jzjl.zt = 0 ");
                    sql.Append(" where app.userid = '" + userid_sql + "'  ) jmyjz ) as yjzyms, ");
                    //待评价满意度调查
                    sql.Append("(select COUNT(*) as myddc_dpjs ");
                    sql.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.vw_et_jkda_sjz fwsj inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on appmx.sfid=fwsj.etid ");
                    sql.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc myddc on myddc.dyb = fwsj.dyb and fwsj.sjid = myddc.dybid and myddc.qxqr = 0 ");
                    // Counts service records of the user's bound children that have no confirmed
                    // satisfaction rating. Ratings with qxqr other than 0 are excluded by the
                    // join.
                    sql.Append(" where appmx.userid = '" + userid_sql + "' and appmx.bd=1 and ISNULL(myddc.qr,0)=0 ) as myddc_dpjs, ");
                    //智测点对引导信息
                    sql.Append("(select COUNT(*) as ddj from " + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm where " + etsznl.ToString("F2") + " >= yl1 and zt = 0");
                    sql.Append("        and sjid not in (select dybid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz where etid = '" + fwdxid_sql + "' and dyb = 'dm_etzqfz_ddstcm' and zt = 0 ) ) ddst_ddj  ");


                    // Only the first table is used; it holds the one summary row.
                    DataTable dt = JDBGeneral.DbHelper.Query(sql.ToString()).Tables[0];

                    _json.Append(JGeneral.JsonHelper.SerializeObject(dt));
                    dt.Dispose();
                    this.strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // Here the exception text replaces strMsg rather than being appended to it.
                this.strMsg = ex.Message;
            }
            return JGeneral.JString.CallBackCode(this.strCode, this.strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获医生取app提醒消息
        /// </summary>
        /// <returns></returns>
        public string getTipsforet()
        {
            try
            {
                string userid = Context.Request["userid"];//app用户身份
                string stoken = Context.Request["stoken"];//登录令牌
                string fwdxid = Context.Request["fwdxid"];//服务对象身份
                string model = Context.Request["model"];//设备型号
                string appid = Context.Request["appid"];//appid
                string appip = Context.Request["appip"];//appip

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(stoken)) strMsg += "登录令牌不能为空；";
                if (string.IsNullOrEmpty(model)) strMsg += "设备型号不能为空；";
                if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空；";
                if (string.IsNullOrEmpty(appip)) strMsg += "app ip不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    string fwdxid_sql = (fwdxid ?? string.Empty).Replace("'", "''");
                    string sqlbir = string.Empty;
                    sqlbir = "select convert(varchar(10),csrq,23) from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + fwdxid_sql + "'";
                    object objetbir = DbHelper.GetSingle(sqlbir);
                    string etbir = string.Empty;
                    if (objetbir != null)
                        etbir = objetbir.ToString();
                    decimal etsznl = 0;
                    if (!string.IsNullOrEmpty(etbir))
                        etsznl = Convert.ToDecimal(dateTimeDiff.getAge(Convert.ToDateTime(etbir), DateTime.Now, diffResultFormat.format60YearMonthDay_d));

                    StringBuilder sql = new StringBuilder();
                    //今日广府预约
                    sql.Append("select 0 as jkjc_gfyys,(select COUNT(*) as yxyys ");
                    sql.Append("from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_jcyy jcyy inner");
                    sql.Append(" join " + DbHelper._DataBaseEtbj + ".dbo.dm_ty_yydy yydy on jcyy.yyxxid = yydy.yyxxid inner ");
                    sql.Append(" join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on yydy.dwid = dwdm.dwid ");
                    // Same appointment count as the user version, but keyed on the child's fwdxid
                    // instead of the app user.
                    sql.Append(" where jcyy.zt = 0 and qx = 0 and ydd = 0 and yyfwrq >= GETDATE() and (fwdxid = '" + fwdxid_sql + "')) as yxyys, ");
                    //提醒发育检查
                    sql.Append("(select SUM(isnull(fyzc, 0)) as fyjcdzcs from( ");
                    sql.Append("select fyjc.etid, case when  dbo.GetBetweenDateYear(xse.csrq, getdate()) < 7 and dbo.month_yl(max(fyjc.jcsj), GETDATE()) >= 1 then 1 else 0 end as fyzc ");
                    sql.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user app  inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on app.userid = appmx.userid and appmx.zt = 0 and appmx.bd = 1 and appmx.ywlx = 'et' ");
                    sql.Append(" inner join " + DbHelper._DataBaseEtbj + ".dbo.vw_et_fyjc fyjc on appmx.sfid = fyjc.etid   inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on fyjc.etid = xse.etid ");
                    sql.Append(" where(fyjc.etid = '" + fwdxid_sql + "') group by fyjc.etid,xse.csrq ) fyjc ) as fyjcdzcs, ");
                    //提醒疫苗接种
                    sql.Append("(select SUM(ISNULL(yz, 0)) as yjzyms from( ");
                    sql.Append("select case when dbo.month_yl(xse.csrq, GETDATE()) >= yl1 and jzjl.jzrq is null then 1 else 0 end as yz ");
                    sql.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user app inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on app.userid = appmx.userid and appmx.ywlx = 'et' and appmx.zt = 0 and app.zt = 0 and appmx.bd = 1 inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on appmx.sfid = xse.etid and xse.zt = 0  ");
                    sql.Append(" join " + DbHelper._DataBaseEtbj + ".dbo.dm_jhmy_jzjh jzjh on appmx.ywlx = 'et' left join " + DbHelper._DataBaseEtbj + ".dbo.sj_jhmy_jzjl jzjl on jzjh.jhid = jzjl.jhid and jzjl.etid = xse.etid and jzjl.zt = 0 ");
                    sql.Append(" where  appmx.sfid = '" + fwdxid_sql + "' ) jmyjz ) as yjzyms, ");
                    //待评价满意度调查
                    sql.Append("(select COUNT(*) as myddc_dpjs ");
                    sql.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.vw_et_jkda_sjz fwsj ");
                    sql.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc myddc on myddc.dyb = fwsj.dyb and fwsj.sjid = myddc.dybid and myddc.qxqr = 0 ");
                    sql.Append(" where fwsj.etid = '" + fwdxid_sql + "'  and ISNULL(myddc.qr,0)=0 ) as myddc_dpjs, ");
                    //智测点对引导信息
                    sql.Append("(select COUNT(*) as ddj from " + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_ddstcm ddstcm where " + etsznl.ToString("F2") + " >= yl1 and zt = 0");
                    sql.Append("        and sjid not in (select dybid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_zzdj_etzlfz where etid = '" + fwdxid_sql + "' and dyb = 'dm_etzqfz_ddstcm' and zt = 0 ) ) ddst_ddj  ");

                    DataTable dt = JDBGeneral.DbHelper.Query(sql.ToString()).Tables[0];
                    //可就近就诊医院 引导
                    string dzmc = "";
                    string dzid = "";
                    string drlx = "gsd";
                    string drwz = "";
                    string dqid = Context.Request["dqid"];
                    // Without dqid the district code 530126 is used.
                    if (string.IsNullOrEmpty(dqid)) dqid = "530126";
                    short v_dqdm = 1;
                    // The parameter is written as its own SQL literal. Because fwdxid_sql is
                    // doubled again, the procedure receives the text " and xse.etid='abc'" for id
                    // abc. Example: the C# value " ' and xse.etid=''abc'''".
                    string wh_tj = " ' and xse.etid=''" + fwdxid_sql.Replace("'", "''") + "'''";
                    db.dm_xzdq dqmodel = dbll.bDmxzdq.GetModel(dqid);
                    sql.Clear();
                    // Substring(0, 6) needs a dqid of at least six characters. A shorter one
                    // throws, and the catch returns that message. The date is formatted in the
                    // server's current culture.
                    sql.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.sp180_etbj_gmsfwgf_yy '" + dzmc + "','" + dzid + "','3','','','" + DateTime.Now.ToShortDateString().ToString() + "','all','0','不限','" + dqid.Substring(0,6).Replace("'", "''") + "','1'," + wh_tj + "");
                    DataSet ds = DbHelper.Query(sql.ToString());
                    ds.Dispose();
                    // Row 0, column 0 of the summary row (jkjc_gfyys) takes the number of rows the
                    // procedure returned, when there is at least one.
                    if(ds.Tables[0].Rows.Count > 0)
                    {
                        dt.Rows[0][0] = ds.Tables[0].Rows.Count;
                    }

                    _json.Append(JGeneral.JsonHelper.SerializeObject(dt));
                    dt.Dispose();
                    this.strCode = "200";
                }
            }
            catch (Exception ex)
            {
                this.strMsg = ex.Message;
            }
            return JGeneral.JString.CallBackCode(this.strCode, this.strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获所有绑定的宝宝
        /// </summary>
        /// <returns></returns>
        public string getAllbindboy()
        {
            try
            {
                string userid = Context.Request["userid"];//app用户身份
                string stoken = Context.Request["stoken"];//登录令牌
                string model = Context.Request["model"];//设备型号
                string appid = Context.Request["appid"];//appid
                string appip = Context.Request["appip"];//appip

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(stoken)) strMsg += "登录令牌不能为空；";
                if (string.IsNullOrEmpty(model)) strMsg += "设备型号不能为空；";
                if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空；";
                if (string.IsNullOrEmpty(appip)) strMsg += "app ip不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder sql = new StringBuilder();

                    // jget is '1' when a jbzl row exists for the child. jgmc takes jbzl.jdyy when
                    // gsdwmc is empty, otherwise gsd_dqfhmc. sznl comes from fun_sznl with mode
                    // '2'.
                    sql.Append("  select xse.etid, xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,xse.fq_xm,xse.mq_xm," + DbHelper._DataBaseEtbj + ".[dbo].fun_sznl(xse.csrq,GETDATE(),'2') as sznl,case when ISNULL(jbzl.etid,'0')= '0' then '0' else '1' end as jget, case when ISNULL(xse.gsdwmc,'')= '' then jbzl.jdyy else xse.gsd_dqfhmc end as jgmc,appmx.face_img,xse.scczyid");
                    sql.Append("  from " + DbHelper._DataBaseDm + ".dbo.dm_app_user app inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on app.userid = appmx.userid and appmx.ywlx = 'et' and appmx.bd = 1 and appmx.zt = 0 ");
                    sql.Append("inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on appmx.sfid = xse.etid left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid = jbzl.etid ");
                    // Only active bindings of type 'et' with bd = 1 are listed, youngest child
                    // first.
                    sql.Append("where app.userid = '" + userid.Replace("'", "''") + "' order by xse.csrq desc");
                    DataTable dt = JDBGeneral.DbHelper.Query(sql.ToString()).Tables[0];
                    _json.Append(JGeneral.JsonHelper.SerializeObject(dt));
                    dt.Dispose();
                    this.strCode = "200";
                }
            }
            catch (Exception ex)
            {
                this.strMsg = ex.Message;
            }
            return JGeneral.JString.CallBackCode(this.strCode, this.strMsg, "data", _json.ToString().TrimEnd(','));
        }


    }
    #endregion
}

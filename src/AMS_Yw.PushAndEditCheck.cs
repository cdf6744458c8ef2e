/*
 * Sends referral notifications, schedules SMS reminders and decides whether the logged-in operator
 * may edit a record. AppPushGwzz and GsmInsert each cast a single Object argument to their own
 * input type. They collect work into lists: push messages for AppLogin.SystemPushMsg and insert
 * statements run together by JDBGeneral.DbHelper.ExecuteSqlTran. AppPushMsgg and AppPushList
 * perform only those final steps, for lists built elsewhere. All of them read the operator from
 * Czy: its unit id seeds generated row ids, and its area id prefix scopes the address checks.
 * DataEditCheck returns its answer and writes nothing.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using JGeneral;
using AppPublic;
using Newtonsoft.Json;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        /// <summary>
        /// Takes Object so it can serve as a thread or pool callback, and the argument must be an
        /// objGwzz or the cast throws. It notifies, in order, operators holding the sj_ycf_zz
        /// permit at the sending unit, the same at the receiving unit, then area subscribers for
        /// the household and current addresses. Each recipient gets one push object and one tips
        /// insert. Pushes are sent before the inserts run, and nothing here catches exceptions, so
        /// a failing push leaves every insert unexecuted.
        /// </summary>
        private void AppPushGwzz(Object _objZz)
        {
            objGwzz objZz = (objGwzz)_objZz;
            // Holds statements built by bSjycftips.AddSql; they only reach the database in the
            // single transaction at the end, after every audience has been processed.
            ArrayList objRs_sql = new ArrayList();
            // One entry per recipient per matching lookup with no de-duplication, so an operator
            // found by more than one lookup receives more than one message.
            List<db.objTsxx> objRsUse = new List<db.objTsxx>();
            // Result table passed by ref to the permission lookup for both units; the subscription
            // blocks further down assign a new table before each of their lookups instead.
            DataTable dt = new DataTable();
            // An empty or null sending-unit id skips this audience and moves straight to the
            // receiving unit.
            if (!string.IsNullOrEmpty(objZz.zc_dwid))
            {
                // A false return skips the unit entirely; on success each row is expected to carry
                // czyid and xm columns, both read below.
                if (dbll.bDmqxglczy.GetCzyByQx(objZz.zc_dwid, "sj_ycf_zz", "permit", ref dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        db.objTsxx objTsxx = new db.objTsxx();
                        objTsxx.tslx = "zd";
                        objTsxx.jsdx = "czy";
                        objTsxx.dyb = "sj_ycf_zz";
                        objTsxx.dybid = objZz.dybid;
                        objTsxx.czyid = dr["czyid"].ToString();
                        // Flags are tested in the order zz, jz, th, so the first one set decides
                        // the wording; when none is set the push is still queued with its type,
                        // menu id, title and text left unassigned.
                        if (objZz.zz)
                        {
                            // Only the zz case uses message type tc in this block; jz and th use
                            // pt.
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            objTsxx.title = "转诊通知";
                            // Plain string concatenation, so a null field contributes nothing to
                            // the text rather than throwing.
                            objTsxx.xx = objZz.xm + "已于" + objZz.zc_rq + "由" + objZz.zc_ys + "转出到" + objZz.zr_dwmc;
                        }
                        else if (objZz.jz)
                        {
                            objTsxx.xxlx = "pt";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            objTsxx.title = "接诊通知";
                            objTsxx.xx = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "完成了接诊工作";
                        }
                        else if (objZz.th)
                        {
                            objTsxx.xxlx = "pt";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            objTsxx.title = "转诊通知";
                            objTsxx.xx = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "退回到" + objZz.zc_dwmc;
                        }
                        objTsxx.xxlx_xz_yymc = string.Empty;
                        objTsxx.xxlx_xz_tkbt = string.Empty;
                        objTsxx.xxlx_xz_xzdz = string.Empty;
                        objTsxx.xxlx_xz_tkbt = string.Empty;
                        // The push object is queued before its matching tips row is built, keeping
                        // the two lists in the same recipient order.
                        objRsUse.Add(objTsxx);
                        //插入推送到数据库
                        db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                        // A table id is requested per tips row from the operator's unit id, before
                        // the row is added to the batch.
                        objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        // sjmc stays fixed whatever flag is set, while the content below varies
                        // with the flags.
                        objTips.sjmc = "接诊通知";
                        objTips.lb = "fnbj_msg";
                        objTips.sjjb = 0;
                        objTips.dyb = "sj_ycf_zz";
                        objTips.dybid = objZz.dybid;
                        // The sender is always the logged-in operator, not the unit being
                        // notified.
                        objTips.send_czyid = Czy.czyid;
                        objTips.send_czyxm = Czy.xm;
                        // Tips content follows the same flag order as the push text but is worded
                        // separately, so a change to one wording does not carry over to the other.
                        if (objZz.zz)
                        {
                            objTips.send_lr = objZz.xm + "于" + objZz.zc_rq + "转入" + objZz.zr_dwmc + ",请及时管理";
                        }
                        else if (objZz.jz)
                        {
                            objTips.send_lr = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "完成了接诊工作";
                        }
                        else if (objZz.th)
                        {
                            objTips.send_lr = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "退回了" + objZz.zc_dwmc;
                        }
                        // send_rq and last_modified each call DateTime.Now separately and can
                        // differ by a few ticks.
                        objTips.send_rq = System.DateTime.Now;
                        objTips.js_czyid = dr["czyid"].ToString();
                        objTips.js_czyxm = dr["xm"].ToString();
                        objTips.js = false;
                        objTips.zts = 0;
                        objTips.last_modified = System.DateTime.Now;
                        // AddSql only builds the statement; nothing is written until
                        // ExecuteSqlTran runs at the end.
                        objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                    }
                }
            }
            // The receiving unit repeats the same steps; in the zz case its push text is a generic
            // prompt to accept the incoming woman, while its tips content matches the sending
            // unit's.
            if (!string.IsNullOrEmpty(objZz.zr_dwid))
            {
                if (dbll.bDmqxglczy.GetCzyByQx(objZz.zr_dwid, "sj_ycf_zz", "permit", ref dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        db.objTsxx objTsxx = new db.objTsxx();
                        objTsxx.tslx = "zd";
                        objTsxx.jsdx = "czy";
                        objTsxx.dyb = "sj_ycf_zz";
                        objTsxx.dybid = objZz.dybid;
                        objTsxx.czyid = dr["czyid"].ToString();
                        if (objZz.zz)
                        {
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            // All three flag cases in this block share one title, unlike the
                            // sending-unit block where the title changes with the flag.
                            objTsxx.title = "接诊通知";
                            objTsxx.xx = "有新的孕产妇转入您单位,请及时接纳";
                        }
                        else if (objZz.jz)
                        {
                            objTsxx.xxlx = "pt";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            objTsxx.title = "接诊通知";
                            objTsxx.xx = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "完成了接诊工作";
                        }
                        else if (objZz.th)
                        {
                            objTsxx.xxlx = "pt";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2006";
                            objTsxx.title = "接诊通知";
                            objTsxx.xx = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "退回了" + objZz.zc_dwmc;
                        }
                        objTsxx.xxlx_xz_yymc = string.Empty;
                        objTsxx.xxlx_xz_tkbt = string.Empty;
                        objTsxx.xxlx_xz_xzdz = string.Empty;
                        objTsxx.xxlx_xz_tkbt = string.Empty;
                        objRsUse.Add(objTsxx);
                        //插入推送到数据库
                        db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                        objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        objTips.sjmc = "接诊通知";
                        objTips.lb = "fnbj_msg";
                        objTips.sjjb = 0;
                        objTips.dyb = "sj_ycf_zz";
                        objTips.dybid = objZz.dybid;
                        objTips.send_czyid = Czy.czyid;
                        objTips.send_czyxm = Czy.xm;
                        if (objZz.zz)
                        {
                            objTips.send_lr = objZz.xm + "于" + objZz.zc_rq + "转入" + objZz.zr_dwmc + ",请及时管理";
                        }
                        else if (objZz.jz)
                        {
                            objTips.send_lr = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "完成了接诊工作";
                        }
                        else if (objZz.th)
                        {
                            objTips.send_lr = objZz.xm + "已于" + objZz.zr_rq + "由" + objZz.zr_ys + "退回了" + objZz.zc_dwmc;
                        }
                        objTips.send_rq = System.DateTime.Now;
                        objTips.js_czyid = dr["czyid"].ToString();
                        objTips.js_czyxm = dr["xm"].ToString();
                        objTips.js = false;
                        objTips.zt = 0;
                        objTips.last_modified = System.DateTime.Now;
                        objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                    }
                }
            }
            // Address-based subscription: CheckDqid receives the operator's four-character area
            // prefix and the record's two address ids, and sets through ref a flag and an area id
            // for each address.
            bool hkdzCheck = false, jtzzCheck = false;
            string hkdzDqid = string.Empty, jtzzDqid = string.Empty;
            // Substring(0, 4) throws ArgumentOutOfRangeException when Czy.dqid is shorter than
            // four characters, and that exception leaves this method with nothing sent or saved.
            JGeneral.JString.CheckDqid(Czy.dqid.Substring(0, 4), objZz.hkdz_dqid, objZz.jtzz_dqid, ref hkdzCheck, ref hkdzDqid, ref jtzzCheck, ref jtzzDqid);
            // Household-address subscribers are reached only when CheckDqid set hkdzCheck and the
            // class-level _ts_hkz switch is on.
            if (hkdzCheck && _ts_hkz)//户口地
            {
                //转出
                if (objZz.zz)
                {
                    // A new table per lookup keeps this lookup's rows apart from those of the unit
                    // lookups above.
                    dt = new DataTable();
                    // The area id is shortened by ShorDqid before the subscription lookup; the
                    // same shortening is applied in all four subscription blocks.
                    string dy_dqid = JGeneral.JString.ShorDqid(hkdzDqid);
                    // The lookup is keyed by subscription code, shortened area id and the level
                    // argument 5; the current-address block below passes the same code and level.
                    if (dbll.bDmdyxx.GetDyCzy("204302", dy_dqid, 5, ref dt))//高危转出提醒
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            db.objTsxx objTsxx = new db.objTsxx();
                            objTsxx.tslx = "zd";
                            objTsxx.jsdx = "czy";
                            // Subscription messages take dyb from the record rather than the fixed
                            // table name used in the unit blocks.
                            objTsxx.dyb = objZz.dyb;
                            objTsxx.dybid = objZz.dybid;
                            objTsxx.czyid = dr["czyid"].ToString();
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2002";
                            objTsxx.title = "高危转诊通知";
                            objTsxx.xx = "订阅:您辖区内有新的高危转诊申请产生(户口地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTsxx.xxlx_xz_yymc = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objTsxx.xxlx_xz_xzdz = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objRsUse.Add(objTsxx);
                            //插入推送到数据库
                            db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                            objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            objTips.sjmc = "高危转诊通知";
                            objTips.lb = "fnbj_msg";
                            objTips.sjjb = 0;
                            objTips.dyb = objZz.dyb;
                            objTips.dybid = objZz.dybid;
                            objTips.send_czyid = Czy.czyid;
                            objTips.send_czyxm = Czy.xm;
                            // Here the tips content equals the push text; the household and
                            // current-address variants differ only in the bracketed label.
                            objTips.send_lr = "订阅:您辖区内有新的高危转诊申请产生(户口地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTips.send_rq = System.DateTime.Now;
                            objTips.js_czyid = dr["czyid"].ToString();
                            objTips.js_czyxm = dr["xm"].ToString();
                            objTips.js = false;
                            objTips.zt = 0;
                            objTips.last_modified = System.DateTime.Now;
                            objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                        }
                    }
                }
                //接诊
                if (objZz.jz)
                {
                    dt = new DataTable();
                    string dy_dqid = JGeneral.JString.ShorDqid(hkdzDqid);
                    if (dbll.bDmdyxx.GetDyCzy("204303", dy_dqid, 5, ref dt))//高危接诊提醒
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            db.objTsxx objTsxx = new db.objTsxx();
                            objTsxx.tslx = "zd";
                            objTsxx.jsdx = "czy";
                            objTsxx.dyb = objZz.dyb;
                            objTsxx.dybid = objZz.dybid;
                            objTsxx.czyid = dr["czyid"].ToString();
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2002";
                            objTsxx.title = "高危接诊通知";
                            objTsxx.xx = "订阅:您辖区内有新的高危接诊产生(户口地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTsxx.xxlx_xz_yymc = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objTsxx.xxlx_xz_xzdz = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objRsUse.Add(objTsxx);
                            //插入推送到数据库
                            db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                            objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            objTips.sjmc = "高危接诊通知";
                            objTips.lb = "fnbj_msg";
                            objTips.sjjb = 0;
                            objTips.dyb = objZz.dyb;
                            objTips.dybid = objZz.dybid;
                            objTips.send_czyid = Czy.czyid;
                            objTips.send_czyxm = Czy.xm;
                            objTips.send_lr = "订阅:您辖区内有新的高危接诊产生(户口地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTips.send_rq = System.DateTime.Now;
                            objTips.js_czyid = dr["czyid"].ToString();
                            objTips.js_czyxm = dr["xm"].ToString();
                            objTips.js = false;
                            objTips.zt = 0;
                            objTips.last_modified = System.DateTime.Now;
                            objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                        }
                    }
                }
            }
            // Same pair of blocks for the current address, gated by jtzzCheck and _ts_jtzz; when
            // both addresses pass, a subscriber matched by both lookups is notified twice.
            if (jtzzCheck && _ts_jtzz)//家庭住址
            {
                //转出
                if (objZz.zz)
                {
                    dt = new DataTable();
                    string dy_dqid = JGeneral.JString.ShorDqid(jtzzDqid);
                    if (dbll.bDmdyxx.GetDyCzy("204302", dy_dqid, 5, ref dt))//高危转出提醒
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            db.objTsxx objTsxx = new db.objTsxx();
                            objTsxx.tslx = "zd";
                            objTsxx.jsdx = "czy";
                            objTsxx.dyb = objZz.dyb;
                            objTsxx.dybid = objZz.dybid;
                            objTsxx.czyid = dr["czyid"].ToString();
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2002";
                            objTsxx.title = "高危转诊通知";
                            objTsxx.xx = "订阅:您辖区内有新的高危转诊申请产生(现住地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTsxx.xxlx_xz_yymc = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objTsxx.xxlx_xz_xzdz = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objRsUse.Add(objTsxx);
                            //插入推送到数据库
                            db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                            objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            objTips.sjmc = "高危转诊通知";
                            objTips.lb = "fnbj_msg";
                            objTips.sjjb = 0;
                            objTips.dyb = objZz.dyb;
                            objTips.dybid = objZz.dybid;
                            objTips.send_czyid = Czy.czyid;
                            objTips.send_czyxm = Czy.xm;
                            objTips.send_lr = "订阅:您辖区内有新的高危转诊申请产生(现住地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTips.send_rq = System.DateTime.Now;
                            objTips.js_czyid = dr["czyid"].ToString();
                            objTips.js_czyxm = dr["xm"].ToString();
                            objTips.js = false;
                            objTips.zt = 0;
                            objTips.last_modified = System.DateTime.Now;
                            objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                        }
                    }
                }
                //接诊
                if (objZz.jz)
                {
                    dt = new DataTable();
                    string dy_dqid = JGeneral.JString.ShorDqid(jtzzDqid);
                    if (dbll.bDmdyxx.GetDyCzy("204303", dy_dqid, 5, ref dt))//高危接诊提醒
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            db.objTsxx objTsxx = new db.objTsxx();
                            objTsxx.tslx = "zd";
                            objTsxx.jsdx = "czy";
                            objTsxx.dyb = objZz.dyb;
                            objTsxx.dybid = objZz.dybid;
                            objTsxx.czyid = dr["czyid"].ToString();
                            objTsxx.xxlx = "tc";
                            objTsxx.xxlx_url = "";
                            objTsxx.cdid = "2002";
                            objTsxx.title = "高危接诊通知";
                            objTsxx.xx = "订阅:您辖区内有新的高危接诊产生(现住地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTsxx.xxlx_xz_yymc = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objTsxx.xxlx_xz_xzdz = string.Empty;
                            objTsxx.xxlx_xz_tkbt = string.Empty;
                            objRsUse.Add(objTsxx);
                            //插入推送到数据库
                            db.sj_ycf_tips objTips = new db.sj_ycf_tips();
                            objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            objTips.sjmc = "高危接诊通知";
                            objTips.lb = "fnbj_msg";
                            objTips.sjjb = 0;
                            objTips.dyb = objZz.dyb;
                            objTips.dybid = objZz.dybid;
                            objTips.send_czyid = Czy.czyid;
                            objTips.send_czyxm = Czy.xm;
                            objTips.send_lr = "订阅:您辖区内有新的高危接诊产生(现住地)" + objZz.zc_dwmc + "→" + objZz.zr_dwmc;
                            objTips.send_rq = System.DateTime.Now;
                            objTips.js_czyid = dr["czyid"].ToString();
                            objTips.js_czyxm = dr["xm"].ToString();
                            objTips.js = false;
                            objTips.zt = 0;
                            objTips.last_modified = System.DateTime.Now;
                            objRs_sql.Add(dbll.bSjycftips.AddSql(objTips));
                        }
                    }
                }
            }
            // _lkts is passed through to SystemPushMsg unchanged.
            if (objRsUse.Count>0) {
                //保存信息 
                AppLogin.SystemPushMsg(objRsUse, _lkts);
            }
            // All tips inserts run in one transaction call, and only after the pushes have been
            // sent.
            if (objRs_sql.Count > 0) {
                JDBGeneral.DbHelper.ExecuteSqlTran(objRs_sql);
            }
        }
        /// <summary>
        /// Callback that only sends a prepared push list; the argument must be a
        /// List&lt;db.objTsxx&gt;. A wrong type, like any other exception, is swallowed by the
        /// empty catch, so the caller sees no failure.
        /// </summary>
        private void AppPushMsgg(Object _objMsg)
        {
            try
            {
                List<db.objTsxx> objRsUse = (List<db.objTsxx>)_objMsg;
                // An empty list makes no call.
                if (objRsUse.Count > 0)
                {
                    AppLogin.SystemPushMsg(objRsUse, _lkts);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Counterpart to AppPushMsgg for SQL: the argument must be an ArrayList of statements, run
        /// in one ExecuteSqlTran call, and any exception is swallowed with no signal to the caller.
        /// </summary>
        private void AppPushList(Object _objList)
        {
            try
            {
                ArrayList objRs_sql = (ArrayList)_objList;
                if (objRs_sql.Count > 0)
                {
                    JDBGeneral.DbHelper.ExecuteSqlTran(objRs_sql);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Schedules SMS reminders for a woman who has not yet reached week 13 of pregnancy, one
        /// every hysc_day days starting after objGsm.rq, until the window from the jdsc setting
        /// ends.
        /// </summary>
        private void GsmInsert(Object _objGsm)
        {
            //生成提示内容
            try
            {
                objYqGms objGsm = (objYqGms)_objGsm;
                ArrayList objRsUse = new ArrayList();
                // Both settings are read for _configDqid; if either is missing nothing is
                // scheduled.
                db.dm_xtsz objXtsz_hysc = dbll.bDmxtsz.GetModel("0204_042", _configDqid);//孕妇手册生成时间
                db.dm_xtsz objXtsz_jdsc = dbll.bDmxtsz.GetModel("0204_044", _configDqid);//App建档时间
                if (objXtsz_hysc != null && objXtsz_jdsc != null)
                {
                    // A dqz value that does not convert to a byte throws; the outer catch swallows
                    // it and no reminders are saved.
                    byte jdsc = System.Convert.ToByte(objXtsz_jdsc.dqz);
                    int hysc_day = System.Convert.ToInt32(objXtsz_hysc.dqz);
                    DateTime dt_day = objGsm.rq;
                    //6-12周产检
                    int add_start = 13 - System.Convert.ToInt32(objGsm.dqyz);
                    int add_end = jdsc - System.Convert.ToInt32(objGsm.dqyz);
                    // add_start is positive only while dqyz is below 13; from 13 weeks on nothing
                    // is scheduled.
                    if (add_start > 0)
                    {
                        DateTime begin_day = objGsm.rq.AddDays(add_start * 7);
                        DateTime end_day = objGsm.rq.AddDays(add_end * 7);
                        // Since add_start > 0 already puts begin_day after rq, the test that
                        // decides is whether begin_day still lies in the future.
                        if (DateTime.Compare(begin_day, objGsm.rq) > 0 && DateTime.Compare(begin_day, System.DateTime.Now) > 0)//判断是否超过建档时间
                        {
                            // The interval is added before each record is built, so the first send
                            // date is rq + hysc_day. With hysc_day 7 and end_day rq + 28, dt_day
                            // is tested at rq, rq+7, rq+14, rq+21 and rq+28, giving five
                            // reminders, the last dated rq + 35.
                            while (DateTime.Compare(end_day, dt_day) >= 0)
                            {
                                dt_day = dt_day.AddDays(hysc_day);
                                //推送
                                db.sj_gsm_send objTips = new db.sj_gsm_send();
                                objTips.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                objTips.lbmc = objGsm.lbmc;
                                objTips.dyb = objGsm.dyb;
                                objTips.dybid = objGsm.dybid;
                                objTips.xm = objGsm.xm;
                                objTips.lxdh = objGsm.lxdh;
                                objTips.send_rq = dt_day;
                                objTips.send = false;
                                objTips.dwid = Czy.dwid;
                                objTips.zt = 0;
                                objTips.cjrq = System.DateTime.Now;
                                objTips.cjczyxm = Czy.xm;
                                objTips.cjczyid = Czy.czyid;
                                // Gestational age at the send date, counted from mcyj: 87 days
                                // gives yz "12+3" and wk_yz 12; Math.Abs makes a date before mcyj
                                // count like one after it.
                                int dValue = Math.Abs((dt_day - objGsm.mcyj).Days);
                                string yz = (dValue / 7) + "+" + (dValue % 7);
                                Byte wk_yz = System.Convert.ToByte(dValue / 7);
                                objTips.yz = yz;
                                // The loop stops at the first send date whose whole-week count
                                // exceeds jdsc; with jdsc 12 a date at 12+6 is kept and one at
                                // 13+0 ends the loop.
                                if (wk_yz <= jdsc)
                                {
                                    objTips.msg = objGsm.xm + "您好,您已经怀孕" + yz + ",为了您和您胎儿的健康,请您在怀孕6-12周内到对应的医疗保健机构建册,建册后您可以清楚的知道每次产检的时间和项目,医生能通过每次的产检情况给予专业的建议和指导";
                                    objRsUse.Add(dbll.bSjgsmsend.AddSql(objTips));
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // All reminders go into the database in one transaction; an exception anywhere
                // before this point means none are written.
                if (objRsUse.Count > 0)
                {
                    JDBGeneral.DbHelper.ExecuteSqlTran(objRsUse);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Returns true only when every step passes. The logged-in operator must be active, have ty
        /// 0 and hold the role for the record kind. The record must exist with flags that allow the
        /// area check. The chosen address id must contain the operator's permitted area id. Any
        /// failed step returns false; exceptions from lookups or Substring reach the caller.
        /// </summary>
        private bool DataEditCheck(string _ycfid, bool _yqgl)
        {
            bool _check = false;
            string _jsid = "05004";
            if (_yqgl)
            {
                _jsid = "05001";
            }
            // Single quotes in the operator id are doubled before it is placed in the SQL; a null
            // operator id becomes an empty string. A null result means no matching active operator
            // and role row, and the method returns false.
            Object objUse = JDBGeneral.DbHelper.GetSingle("select czy.czyid from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_qxgl_czyjs js on czy.czyid=js.czyid where czy.zt=0 and js.zt=0 and czy.czyid='" + (Czy.czyid ?? string.Empty).Replace("'", "''") + "' and js.jsid='" + _jsid + "' and czy.ty=0");
            if (objUse != null)
            {
                string dqid = string.Empty,hkdz_dqid=string.Empty,jtzz_dqid=string.Empty,gsd_dqid=string.Empty;
                bool configDqCheck = false;
                // For _yqgl records the data comes from sj_yqgl_jbzl and is checked only when
                // gl_zz and jd are both false; gsd_dqid stays empty in this branch.
                if (_yqgl)
                {
                    db.sj_yqgl_jbzl objUseY = dbll.bSjyqgljbzl.GetModel(_ycfid);
                    if (objUseY != null)
                    {
                        if (!objUseY.gl_zz && !objUseY.jd)
                        {
                            hkdz_dqid = objUseY.hkdz_dqid;
                            jtzz_dqid = objUseY.jtzz_dqid;
                            configDqCheck = true;
                        }
                    }
                }
                else
                {
                    db.sj_ycf_jbzl objUse1 = dbll.bSjycfjbzl.GetModel(_ycfid);
                    if (objUse1 != null)
                    {
                        // For the other kind the record is checked only when ja is false, and its
                        // gsd address is also available.
                        if (!objUse1.ja)
                        {
                            hkdz_dqid = objUse1.hkdz_dqid;
                            jtzz_dqid = objUse1.jtzz_dqid;
                            gsd_dqid = objUse1.gsd_dqid;
                            configDqCheck = true;
                        }
                    }
                }
                // configDqCheck stays false when the record is missing or excluded by its flags,
                // which makes the method return false.
                if (configDqCheck)
                {
                    //先隶属户口地
                    if (!string.IsNullOrEmpty(hkdz_dqid))
                    {
                        // A non-empty household id is always the one tested, even when it fails
                        // this prefix test. The current and gsd ids are tried only when every id
                        // before them is empty, and a failed test leaves dqid empty.
                        if (hkdz_dqid.IndexOf(Czy.dqid.Substring(0, 4)) > -1)
                        {
                            dqid = hkdz_dqid;
                        }
                    }
                    else if (!string.IsNullOrEmpty(jtzz_dqid))
                    {
                        if (jtzz_dqid.IndexOf(Czy.dqid.Substring(0, 4)) > -1)
                        {
                            dqid = jtzz_dqid;
                        }
                    }
                    else if (!string.IsNullOrEmpty(gsd_dqid))
                    {
                        if (gsd_dqid.IndexOf(Czy.dqid.Substring(0, 4)) > -1)
                        {
                            dqid = gsd_dqid;
                        }
                    }
                    // Level 5 is the fallback when setting 0001_052 is missing; when present, its
                    // dqz must convert to a byte or the method throws.
                    byte qxglxq = 5;
                    db.dm_xtsz objUseCfg_xq = dbll.bDmxtsz.GetModel("0001_052", _configDqid);//权限管理层级
                    if (objUseCfg_xq != null)
                    {
                        qxglxq = System.Convert.ToByte(objUseCfg_xq.dqz);
                    }
                    // GetDqid_xq turns that level and the operator's area id into the id to look
                    // for.
                    string permit_dqid = JGeneral.JString.GetDqid_xq(qxglxq, Czy.dqid);
                    // A substring containment test, not equality, so the permitted id may appear
                    // anywhere inside dqid.
                    if (dqid.IndexOf(permit_dqid) > -1)
                    {
                        _check = true;
                    }
                }
            }
            return _check;
        }
    }
}

/*
 * Serves the mobile endpoints for the pregnancy register record in sj_yqgl_jbzl: saving a new or
 * existing record, reading it back as JSON, soft-deleting it, ending its management and confirming
 * it. Each public method reads its inputs from Context.Request and checks rights with
 * AppCheckOperator before it touches data. Validation failures are written into the shared strMsg,
 * and a non-empty strMsg stops any write. Writes are collected as SQL strings in an ArrayList and
 * run together by ExecuteSqlTran, and the reply is built by CallBackCode from strCode and strMsg.
 * Saving also derives household-location flags through FnbjHksd, may write a linked high-risk
 * record, and starts push and SMS work on background threads only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using eroStandComm;
using db;
using dbsql;
using dbll;
using JGeneral;
using JDBGeneral;
using System.Threading;
using System.Collections;
using Etcommfunc;
using Newtonsoft;
using AppPublic;
using HtmlAgilityPack;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        #region 孕情台帐
        /// <summary>
        /// Creates a record when the request has no ycfid and updates the stored one when it does.
        /// Every check writes its message into strMsg, and the SQL batch runs only if strMsg is
        /// still empty afterwards. Statements added by the high-risk step therefore run only when
        /// the main record passes validation, and they run in the same transaction as the record.
        /// </summary>
        public string YqglJbzlSave()
        {
            try
            {
                // Is_push is set for every new record, and for an update only when the request's
                // gldwid differs from the stored one.
                bool Is_new = true,Is_push=false;
                string ycfid = Context.Request["ycfid"];
                if (!string.IsNullOrEmpty(ycfid))
                {
                    Is_new = false;
                }

                ArrayList sqlist = new ArrayList();

                // The operation name passed to the rights check comes from Is_new. When the check
                // fails, the strCode and strMsg it set are returned unchanged.
                if (AppCheckOperator("sj_yqgl_jbzl", JGeneral.JString.boolToCzfs(Is_new), out strCode, out strMsg))
                {
                    // Reset to the error code so that any validation message goes back as a
                    // failure. The code becomes _ok only after the transaction has run.
                    strCode = JGeneral.JString._error;
                    strMsg = string.Empty;
                    db.sj_yqgl_jbzl model = new db.sj_yqgl_jbzl();

                    // gldwid is only compared with the stored value to decide on a push. It is
                    // never assigned to the model.
                    string gldwid = Context.Request["gldwid"];
                    string glys = Context.Request["glys"];

                    if (Is_new)
                    {
                        model.ycfid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        model.dwid = Czy.dwid;
                        model.cjrq = DateTime.Now;
                        model.cjczyxm = Czy.xm;
                        model.cjczyid = Czy.czyid;
                        // The time pattern gives 15 characters (hh is the 12-hour clock). With 5
                        // random characters added, jdm is 20 characters long.
                        string time = DateTime.Now.ToString("yyMMddhhmmssfff") ;//获取时间的字符型 
                        string tmp = JGeneral.JString.GetRandom(5);//随机5位字符
                        model.jdm = time + tmp; 
                        model.zt =0;
                        model.gwyq = false;

                        //以下为APP新增字段
                        model.sjzd = "YSAPP";
                        
                        Is_push = true;
                    }
                    else
                    {
                        // If GetModel finds nothing, the next assignment throws. The outer catch
                        // then returns that exception's message with the error code.
                        model = dbll.bSjyqgljbzl.GetModel(ycfid);
                        model.gxczyid = Czy.czyid;
                        model.gxczyxm = Czy.xm;
                        model.gxrq = DateTime.Now;

                        if (model.gldwid != gldwid)
                        {
                            Is_push = true;
                        }
                    }


                    model.xm = Context.Request["xm"];

                    // Without an ID number, a placeholder is built from "WZJ", a 6-digit date and
                    // 9 random characters, 18 characters in all. It passes the later empty check
                    // and the duplicate check.
                    if (!string.IsNullOrEmpty(Context.Request["sfz_hm"]))//如果有身份证号则用户传参的，否则产生一个虚拟的唯一身份证号
                    {
                        model.sfz_hm = Context.Request["sfz_hm"];
                    }
                    else
                    {
                        model.sfz_hm = "WZJ" + DateTime.Now.ToString("yyMMdd") + JGeneral.JString.GetRandom(9);
                    }

                    // Age is the difference in years, less one if this year's birthday has not yet
                    // come. For example, today in March and a birthday in August with a year
                    // difference of 30 gives 29.
                    if (!string.IsNullOrEmpty(Context.Request["csrq"]))
                    {
                        model.csrq = Convert.ToDateTime(Context.Request["csrq"]);
                        DateTime now = DateTime.Now;
                        int age = now.Year - model.csrq.Year;
                        if (model.csrq > now.AddYears(-age))
                        {
                            age--;
                        }
                        // Convert.ToByte throws on a negative age (a future birth date) or one
                        // above 255. The outer catch turns that into the returned message.
                        model.nl = Convert.ToByte(age);
                    }

                    if (!string.IsNullOrEmpty(Context.Request["mcyj"]))
                    {
                        model.mcyj = Convert.ToDateTime(Context.Request["mcyj"]);
                        // The expected delivery date is always the last-period date plus 280 days.
                        model.ycq = model.mcyj.AddDays(280);
                    }

                    model.lxdh = Context.Request["lxdh"];


                    //孕周计算

                    int _day = Math.Abs((DateTime.Now - model.mcyj).Days);
                    // _day is the absolute number of whole days between now and mcyj, written as
                    // "weeks+days". For example, 45 days gives yz "6+3" and yz2 6.
                    model.yz = _day / 7 + "+" + _day % 7;
                    model.yz2 = Convert.ToByte(_day / 7);


                    db.dm_xzdq hkdz_model = new db.dm_xzdq();
                    // When the lookup finds no region, the household region fields keep their
                    // earlier values. A name sent in hkdz_dqfhmc takes the place of the looked-up
                    // dqfhmc.
                    if (!string.IsNullOrEmpty(Context.Request["hkdz_xzdqid"]))
                    {
                        hkdz_model = dbll.bDmxzdq.GetModel(Context.Request["hkdz_xzdqid"]);
                        if (hkdz_model != null)
                        {
                            model.hkdz_dqid = hkdz_model.dqid;
                            model.hkdz_dqfhmc = string.IsNullOrEmpty(Context.Request["hkdz_dqfhmc"]) ? hkdz_model.dqfhmc : Context.Request["hkdz_dqfhmc"];
                        }
                    }

                    bool hk_gw = false, hk_bsheng = false, hk_wsheng = false, hk_bshi = false, hk_bxian = false, hk_bxiang = false, hk_bcun = false;
                    // The out arguments go in the order of FnbjHksd's signature (gw, wsheng,
                    // bsheng, …). The flags are therefore tied to the operator's own region as
                    // well as to the record's household region.
                    FnbjHksd(model.hkdz_dqid, out hk_gw, out hk_wsheng, out hk_bsheng, out hk_bshi, out hk_bxian, out hk_bxiang, out hk_bcun);
                    model.hk_gw = hk_gw;
                    model.hk_wsheng = hk_wsheng;
                    model.hk_bsheng = hk_bsheng;
                    model.hk_bshi = hk_bshi;
                    model.hk_bxian = hk_bxian;
                    model.hk_bxiang = hk_bxiang;
                    model.hk_bcun = hk_bcun;

                    db.dm_xzdq jtzz_shi_model = new db.dm_xzdq();
                    model.hkdz_mx = Context.Request["hkdz_mx"];


                    // Same lookup as the household address: an unknown region id leaves the jtzz
                    // fields unchanged, and a name from the request wins over the looked-up one.
                    if (!string.IsNullOrEmpty(Context.Request["jtzz_xzdqid"]))
                    {
                        jtzz_shi_model = dbll.bDmxzdq.GetModel(Context.Request["jtzz_xzdqid"]);
                        if (jtzz_shi_model != null)
                        {
                            model.jtzz_dqid = jtzz_shi_model.dqid;
                            model.jtzz_dqfhmc = string.IsNullOrEmpty(Context.Request["jtzz_dqfhmc"]) ? jtzz_shi_model.dqfhmc : Context.Request["jtzz_dqfhmc"];
                        }
                    }
                    model.jtzz_mx = Context.Request["jtzz_mx"];
                    // These fields are set on every save, updates included. Editing an existing
                    // record therefore sets gl back to false and records the current operator as
                    // the registering and confirming party.
                    model.gl = false;
                    model.jdyy = Czy.mc;
                    model.jdys = Czy.xm;


                    model.gl_zz = false;
                    model.jd = false;
                    model.qr = true;
                    model.qr_dwmc = Czy.mc;
                    model.qr_sj = DateTime.Now;
                    model.qr_ys = Czy.xm;

                    // New_Gw is true only when this save creates a new high-risk record. It
                    // decides the high-risk push after the commit.
                    bool New_Gw = false;
                    string gwys = Context.Request["gwys"];

                    db.sj_yqgl_gwtz gw_model = new db.sj_yqgl_gwtz();

                    // A non-empty gwys marks the pregnancy as high-risk. The code then reuses the
                    // record's open high-risk row (zt=0, ja=0) or creates a new one.
                    if (!string.IsNullOrEmpty(gwys))
                    {
                        bool Gw_AddSql = false;
                        model.gwyq = true;
                        // For a new record the ycfid was generated a few lines earlier, so no row
                        // can match and a new high-risk row is always built.
                        object gwtzid = JDBGeneral.DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where zt=0 and ja=0 and ycfid='" + model.ycfid + "'");
                        if (gwtzid != null)
                        {
                            gw_model = dbll.bSjyqglgwtz.GetModel(gwtzid.ToString());
                        }
                        else
                        {
                            gw_model = null;
                        }
                        if (gw_model == null)
                        {
                            Gw_AddSql = true;
                            // A new high-risk row starts with all scores, counters and flags at
                            // zero or false, and with the current week values from the record.
                            gw_model = new db.sj_yqgl_gwtz();
                            gw_model.gwtzid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            gw_model.ycfid = model.ycfid;
                            gw_model.scys = string.IsNullOrEmpty(model.jdys) ? Czy.xm : model.jdys;
                            gw_model.scyy = string.IsNullOrEmpty(model.jdyy) ? Czy.mc : model.jdyy;
                            gw_model.yz = model.yz;
                            gw_model.yz2 = model.yz2;
                            gw_model.rq = DateTime.Now;
                            gw_model.zfcs = 0;
                            gw_model.pfa = 0;
                            gw_model.pfb = 0;
                            gw_model.pfc = 0;
                            gw_model.pfd = 0;
                            gw_model.pfzf = 0;
                            gw_model.rgszjb = false;
                            gw_model.rgjb = 0;
                            gw_model.cl = false;
                            gw_model.ja = false;
                            gw_model.zg = false;
                            gw_model.zt = 0;
                            gw_model.dwid = Czy.dwid;
                            gw_model.jqid = "-";
                            gw_model.cjrq = DateTime.Now;
                            gw_model.cjczyid = Czy.czyid;
                            gw_model.cjczyxm = Czy.xm;
                            gw_model.cjjqid = "-";
                            gw_model.last_modified = DateTime.Now;
                            New_Gw = true;
                        }
                        else
                        {
                            // An existing high-risk row only has its week fields refreshed from
                            // the record.
                            gw_model.yz = model.yz;
                            gw_model.yz2 = model.yz2;
                        }
                        string bz = string.Empty;
                        // ParsegGwys fills bz through ref as well as returning the list. WriteGwtz
                        // receives the shared sqlist, so whatever it appends is committed with the
                        // record or not at all.
                        List<db.dm_ycf_gwys_fsfj> fsfjList = _AppIndex.ParsegGwys(gwys, ref bz);
                        _AppIndex.WriteGwtz(model, gw_model, Gw_AddSql, bz, "sj_yqgl_jbzl", model.ycfid, "孕" + model.yz + "周", _yyjb, fsfjList, sqlist);
                    }

                    #region 干预前置判断
                    // Only the first failing rule in this chain sets strMsg. The duplicate and
                    // unit checks below may still replace that message.
                    if (string.IsNullOrEmpty(model.xm))
                    {
                        strMsg = "姓名不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.sfz_hm))
                    {
                        strMsg = "身份证号码不能为空";
                    }
                    else if (model.nl < 13)
                    {
                        strMsg = "年龄不能小于13岁";
                    }
                    else if (string.IsNullOrEmpty(model.lxdh))
                    {
                        strMsg = "联系电话不能为空";
                    }
                    else if (model.mcyj == DefaultValue.DefaultValueForNullDate)
                    {
                        strMsg = "末次月经不能为空";
                    }
                    else if (model.csrq == DefaultValue.DefaultValueForNullDate)
                    {
                        strMsg = "出生日期不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.jtzz_dqid))
                    {
                        strMsg = "家庭住址不能为空";
                    }
                    #endregion

                    #region 身份证号重复检查
                    // Single quotes are doubled so the ID number can sit inside the quoted SQL
                    // literals below.
                    string sfz_hm_sql = model.sfz_hm == null ? null : model.sfz_hm.Replace("'", "''");
                    if (Is_new)
                    {
                        // A new record is refused if any active (zt=0) record that has not been
                        // terminated (gl_zz=0) already has this ID number. The message names that
                        // record's holder.
                        object yqname = JDBGeneral.DbHelper.GetSingle("select xm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where sfz_hm='" + sfz_hm_sql + "' and gl_zz=0 and zt=0");
                        if (yqname != null)
                        {
                            strMsg = "当前身份证已由" + yqname + "建立孕情台帐";
                        }
                    }
                    else
                    {
                        // On update the same search leaves out the record itself, so saving it
                        // unchanged does not count as a duplicate.
                        object yqname = JDBGeneral.DbHelper.GetSingle("select xm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where sfz_hm='" + sfz_hm_sql + "' and gl_zz=0 and ycfid<>'" + model.ycfid + "' and zt=0");
                        if (yqname != null)
                        {
                            strMsg = "当前身份证已由" + yqname + "建立孕情台帐";
                        }

                        // The edit is refused only when the operator's unit is neither the
                        // creating nor the managing unit and both CheckGxdw and DataEditCheck
                        // return false.
                        if (model.dwid != Czy.dwid && model.gldwid != Czy.dwid)
                        {
                            if (!JDBGeneral.JImportData.CheckGxdw(Czy.czyid, model.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, false))
                            {
                                if (!DataEditCheck(model.ycfid, true))
                                {
                                    strMsg = "非本单位(辖区单位)数据不能修改";
                                }
                            }
                        }
                    }
                    #endregion

                    // Any message from validation, the duplicate check or the unit check (or from
                    // an exception caught in FnbjHksd) stops the write here. The main insert or
                    // update is added after any high-risk statements, and all of them run in one
                    // transaction.
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        if (Is_new)
                        {
                            sqlist.Add((object)dbll.bSjyqgljbzl.AddSql(model));
                        }
                        else
                        {
                            sqlist.Add((object)dbll.bSjyqgljbzl.UpdateSql(model));
                        }
                        // If the transaction throws, control goes to the outer catch with strCode
                        // still the error value, and no thread below is started.
                        JDBGeneral.DbHelper.ExecuteSqlTran(sqlist);
                        strCode = JGeneral.JString._ok;
                        strMsg = "数据提交成功";

                        // The push runs on its own thread after the commit, so the reply does not
                        // wait for it. _tsThread is reassigned by each start below and holds only
                        // the last thread.
                        if (Is_push)
                        {
                            objYqzl yq = new objYqzl();
                            yq.hkdz_dqid = model.hkdz_dqid;
                            yq.jtzz_dqid = model.jtzz_dqid;
                            yq.dyb = "sj_yqgl_jbzl";
                            yq.dybid = model.ycfid;
                            yq.name = "早期孕情";
                            _tsThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(AppPushYqgl));
                            _tsThread.Start(yq);
                        }

                        try
                        {
                            // Runs only when both the record and its high-risk row are new. Any
                            // exception while preparing or starting this thread is ignored, so the
                            // success result already set still stands.
                            if (New_Gw & Is_new)
                            {
                                objGwgl gwgl = new objGwgl();
                                gwgl.hkdz_dqid = model.hkdz_dqid;
                                gwgl.jtzz_dqid = model.jtzz_dqid;
                                gwgl.dyb = "sj_yqgl_gwtz";
                                gwgl.dybid = gw_model.gwtzid;
                                gwgl.name = gw_model.gwjb + "(早期高危孕情)";
                                gwgl.rgszjb = gw_model.rgszjb;
                                gwgl.rgjb = gw_model.rgjb;
                                gwgl.gljb = gw_model.gljb;
                                gwgl.gwjbmc = gw_model.gwjb;
                                _tsThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(AppPushGwgl));
                                _tsThread.Start(gwgl);
                            }

                        }
                        catch (System.Exception)
                        {
                        }


                        //建档群发短信
                        if (Is_new)
                        {
                            // Every newly created record starts a background job that takes the
                            // name, phone, last period date, creation date and current week for
                            // the registration reminder.
                            objYqGms yqGms = new objYqGms();
                            yqGms.dyb = "sj_yqgl_jbzl";
                            yqGms.dybid = model.ycfid;
                            yqGms.lbmc = "建档提醒";
                            yqGms.xm = model.xm;
                            yqGms.lxdh = model.lxdh;
                            yqGms.mcyj = model.mcyj;
                            yqGms.rq = model.cjrq;
                            yqGms.dqyz = model.yz2;

                            _tsThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(GsmInsert));
                            _tsThread.Start(yqGms);
                        }
                    }

                }
            }
            catch (Exception ex)
            {

                // The message of any exception, passed through ReplaceAll, becomes the reply text.
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }
            // data is always an empty string here; only the code and message carry the outcome.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "");
        }

        /// <summary>
        /// 生成户口所在地省市县乡村标志 hk_gw, hk_wsheng, hk_bsheng, hk_bshi, hk_bxian, hk_bxiang, hk_bcun 
        /// </summary>
        /// <param name="_xzdqid"></param>
        private void FnbjHksd(string _xzdqid, out bool hk_gw, out bool hk_wsheng, out bool hk_bsheng, out bool hk_bshi, out bool hk_bxian, out bool hk_bxiang, out bool hk_bcun)
        {

            // Every flag is cleared first, so a caught exception leaves all flags false. An
            // unknown region id sets only hk_wsheng.
            hk_gw = false;
            hk_wsheng = false;
            hk_bsheng = false;
            hk_bshi = false;
            hk_bxian = false;
            hk_bxiang = false;
            hk_bcun = false;

            try
            {
                // The catch below writes to the shared strMsg. Called from the save, such an
                // exception leaves strMsg non-empty, and that blocks the write.
                db.dm_xzdq model = dbll.bDmxzdq.GetModel(_xzdqid);
                if (model != null)
                {
                    string _sheng = string.Empty;
                    string _shi = string.Empty;
                    string _xian = string.Empty;
                    string _xiang = string.Empty;
                    string _cun = string.Empty;
                    string _zu = string.Empty;
                    // The level is chosen by the length of the value ShorDqid returns, but the
                    // parts are cut from the full dqid. For a length of 15, zu is the whole id,
                    // cun its first 12 characters, xiang its first 9, xian 6, shi 4 and sheng 2.
                    // For 12, cun is whole and xiang is the first 9. For 9, xiang is whole.
                    int leg = JGeneral.JString.ShorDqid(model.dqid).Length;
                    if (leg > 14)
                    {
                        _zu = model.dqid;
                        _cun = model.dqid.Substring(0, leg - 3);
                        _xiang = model.dqid.Substring(0, leg - 6);
                        _xian = model.dqid.Substring(0, 6);
                        _shi = model.dqid.Substring(0, 4);
                        _sheng = model.dqid.Substring(0, 2);
                    }
                    else if (leg > 11)
                    {
                        _cun = model.dqid;
                        _xiang = model.dqid.Substring(0, leg - 3);
                        _xian = model.dqid.Substring(0, 6);
                        _shi = model.dqid.Substring(0, 4);
                        _sheng = model.dqid.Substring(0, 2);
                    }
                    else if (leg > 8)
                    {
                        _xiang = model.dqid;
                        _xian = model.dqid.Substring(0, 6);
                        _shi = model.dqid.Substring(0, 4);
                        _sheng = model.dqid.Substring(0, 2);
                    }
                    else if (leg > 5)
                    {
                        // Substring(2) and Substring(4) take the rest of the string, so these
                        // tests match only a 6-character id. For example, "AB0000" yields only
                        // sheng "AB", "ABCD00" yields sheng and shi, and any other id fills sheng,
                        // shi and xian.
                        if (model.dqid.Substring(2) == "0000")
                        {
                            _sheng = model.dqid.Substring(0, 2);
                        }
                        else if (model.dqid.Substring(4) == "00")
                        {
                            _sheng = model.dqid.Substring(0, 2);
                            _shi = model.dqid.Substring(0, 4);
                        }
                        else
                        {
                            _xian = model.dqid.Substring(0, 6);
                            _shi = model.dqid.Substring(0, 4);
                            _sheng = model.dqid.Substring(0, 2);
                        }
                    }
                    else if (leg > 3)
                    {
                        _shi = model.dqid.Substring(0, 4);
                        _sheng = model.dqid.Substring(0, 2);
                    }
                    else if (leg > 1)
                    {
                        _sheng = model.dqid.Substring(0, 2);
                    }

                    string gw_sheng = string.Empty;
                    string gw_shi = string.Empty;
                    string gw_xian = string.Empty;
                    string gw_xiang = string.Empty;
                    string gw_cun = string.Empty;
                    string gw_zu = string.Empty;
                    // The operator's dqid is split by the same length rules, so both ids are
                    // compared part by part.
                    int gwleg = JGeneral.JString.ShorDqid(Czy.dqid).Length;
                    if (gwleg > 14)
                    {
                        gw_zu = Czy.dqid;
                        gw_cun = Czy.dqid.Substring(0, gwleg - 3);
                        gw_xiang = Czy.dqid.Substring(0, gwleg - 6);
                        gw_xian = Czy.dqid.Substring(0, 6);
                        gw_shi = Czy.dqid.Substring(0, 4);
                        gw_sheng = Czy.dqid.Substring(0, 2);
                    }
                    else if (gwleg > 11)
                    {
                        gw_cun = Czy.dqid;
                        gw_xiang = Czy.dqid.Substring(0, gwleg - 3);
                        gw_xian = Czy.dqid.Substring(0, 6);
                        gw_shi = Czy.dqid.Substring(0, 4);
                        gw_sheng = Czy.dqid.Substring(0, 2);
                    }
                    else if (gwleg > 8)
                    {
                        gw_xiang = Czy.dqid;
                        gw_xian = Czy.dqid.Substring(0, 6);
                        gw_shi = Czy.dqid.Substring(0, 4);
                        gw_sheng = Czy.dqid.Substring(0, 2);
                    }
                    else if (gwleg > 5)
                    {
                        if (Czy.dqid.Substring(2) == "0000")
                        {
                            gw_sheng = Czy.dqid.Substring(0, 2);
                        }
                        else if (Czy.dqid.Substring(4) == "00")
                        {
                            gw_sheng = Czy.dqid.Substring(0, 2);
                            gw_shi = Czy.dqid.Substring(0, 4);
                        }
                        else
                        {
                            gw_xian = Czy.dqid.Substring(0, 6);
                            gw_shi = Czy.dqid.Substring(0, 4);
                            gw_sheng = Czy.dqid.Substring(0, 2);
                        }
                    }
                    else if (gwleg > 3)
                    {
                        gw_shi = Czy.dqid.Substring(0, 4);
                        gw_sheng = Czy.dqid.Substring(0, 2);
                    }
                    else if (gwleg > 1)
                    {
                        gw_sheng = Czy.dqid.Substring(0, 2);
                    }


                    // hk_gw and hk_bsheng exclude each other when the record has a province part.
                    // If it has none (length 1 or less), no flag is set here.
                    if (!string.IsNullOrEmpty(_sheng) && _sheng != gw_sheng)
                    {
                        hk_gw = true;
                    }
                    if (!string.IsNullOrEmpty(_sheng) && _sheng == gw_sheng)
                    {
                        hk_bsheng = true;
                    }
                    // Each finer match also sets every coarser "same" flag. For example, a
                    // matching village sets province, city, county, township and village together.
                    if (!string.IsNullOrEmpty(_shi) && _shi == gw_shi)
                    {
                        hk_bsheng = true;
                        hk_bshi = true;
                    }
                    if (!string.IsNullOrEmpty(_xian) && _xian == gw_xian)
                    {
                        hk_bsheng = true;
                        hk_bshi = true;
                        hk_bxian = true;
                    }
                    if (!string.IsNullOrEmpty(_xiang) && _xiang == gw_xiang)
                    {
                        hk_bsheng = true;
                        hk_bshi = true;
                        hk_bxian = true;
                        hk_bxiang = true;
                    }
                    if (!string.IsNullOrEmpty(_cun) && _cun == gw_cun)
                    {
                        hk_bsheng = true;
                        hk_bshi = true;
                        hk_bxian = true;
                        hk_bxiang = true;
                        hk_bcun = true;
                    }
                }
                else
                {
                    // A region id that is missing or not found counts as out of province.
                    hk_wsheng = true;
                }
            }
            catch (System.Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }
        }


        /// <summary>
        /// There is no rights check here. An unknown ycfid still returns the ok code, with an empty
        /// array as data.
        /// </summary>
        public string YqglJbzlRead()
        {

            try
            {
                db.sj_yqgl_jbzl model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                if (model != null)
                {
                    _json.Append(JGeneral.JString.ModelToJson("ycfid", model.ycfid));
                    _json.Append(JGeneral.JString.ModelToJson("xm", model.xm));
                    // Without a stored image, the reply points to the theme's default avatar.
                    if (!string.IsNullOrEmpty(model.img))
                        _json.Append(JGeneral.JString.ModelToJson("imgUrl", model.img, "hidden", ""));
                    else
                        _json.Append(JGeneral.JString.ModelToJson("imgUrl", "themes/insdep/images/tx2.png", "hidden", ""));
                    _json.Append(JGeneral.JString.ModelToJson("lxdh", model.lxdh));
                    _json.Append(JGeneral.JString.ModelToJson("sfz_hm", model.sfz_hm));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_dqfhmc", model.hkdz_dqfhmc));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_xzdqid", model.hkdz_dqid));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_mx", model.hkdz_mx));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_dqfhmc", model.jtzz_dqfhmc));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_mx", model.jtzz_mx));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_xzdqid", model.jtzz_dqid));
                    _json.Append(JGeneral.JString.ModelToJson("mcyj", JGeneral.JString.DefulteValue(model.mcyj)));
                    _json.Append(JGeneral.JString.ModelToJson("csrq", JGeneral.JString.DefulteValue(model.csrq)));
                    _json.Append(JGeneral.JString.ModelToJson("gl", JGeneral.JString.DefulteValue(model.gl), "checkbox", ""));
                    _json.Append(JGeneral.JString.ModelToJson("jd", JGeneral.JString.DefulteValue(model.jd), "checkbox", ""));
                    _json.Append(JGeneral.JString.ModelToJson("gldw", model.gldw));
                    _json.Append(JGeneral.JString.ModelToJson("gldwid", model.gldwid));
                    _json.Append(JGeneral.JString.ModelToJson("glys", model.glys));
                    _json.Append(JGeneral.JString.ModelToJson("qr", JGeneral.JString.DefulteValue(model.qr), "checkbox", ""));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zz", JGeneral.JString.DefulteValue(model.gl_zz), "checkbox", ""));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzrq", JGeneral.JString.DefulteValue(model.gl_zz_rq), "text", ""));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzyy", model.gl_zz_yy));
                    _json.Append(JGeneral.JString.ModelToJson("qr_dwmc", model.qr_dwmc));
                    _json.Append(JGeneral.JString.ModelToJson("qr_ys", model.qr_ys));

                    // For a high-risk record, the newest open high-risk row (zt=0, ja=0, latest
                    // rq) adds its id, total score and level to the same JSON object.
                    if (model.gwyq == true)
                    {
                        object _gwtzid = JDBGeneral.DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where ycfid='" + model.ycfid + "' and zt=0 and ja=0 order by rq desc");
                        if (_gwtzid != null)
                        {
                            db.sj_yqgl_gwtz gw_model = dbll.bSjyqglgwtz.GetModel(_gwtzid.ToString());
                            if (gw_model != null)
                            {
                                _json.Append(JGeneral.JString.ModelToJson("gwtzid", gw_model.gwtzid));
                                _json.Append(JGeneral.JString.ModelToJson("pfzf", JGeneral.JString.DefulteValue(gw_model.pfzf)));
                                _json.Append(JGeneral.JString.ModelToJson("gwjb", JGeneral.JString.DefulteValue(gw_model.gwjb)));
                            }
                        }
                    }
                }

                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }

            // The fragments in _json are joined; the trailing comma is trimmed and the result is
            // wrapped in brackets as a one-element array.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");

        }

        public string YqglJbzlDelete()
        {

            try
            {

                // Needs the "delete" right. On failure the check's own code and message are
                // returned.
                if (AppCheckOperator("sj_yqgl_jbzl", "delete", out strCode, out strMsg))
                {
                    strCode = JGeneral.JString._error;
                    strMsg = string.Empty;
                    db.sj_yqgl_jbzl model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                    if (model != null)
                    {
                        // A terminated record cannot be deleted. A confirmed record (gl) can be
                        // deleted only by its managing unit, and an unconfirmed one only by its
                        // creating unit.
                        if (model.gl_zz == true)
                        {
                            strMsg = "已终止管理的孕情台帐不能删除";
                        }
                        else if (model.gl == true && model.gldwid != Czy.dwid)
                        {
                            strMsg = "非管理单位不能删除";
                        }
                        else if (model.gl == false && model.dwid != Czy.dwid)
                        {
                            strMsg = "非建立单位不能删除";
                        }
                        else
                        {
                            ArrayList sqlist = new ArrayList();
                            // Deletion is soft: zt becomes 1 and the deleting operator, time and
                            // reason from bz are stored. The row stays in the table.
                            model.zt = 1;
                            model.scczyid = Czy.czyid;
                            model.scczyxm = Czy.xm;
                            model.scrq = DateTime.Now;
                            model.bz = Context.Request["bz"];
                            sqlist.Add((object)dbll.bSjyqgljbzl.UpdateSql(model));
                            // Unsent (send=0) registration reminders for this record are cancelled
                            // in the same transaction, so no reminder goes out for a deleted
                            // record.
                            sqlist.Add((object)("update " + DbHelper._DataBaseDm + ".dbo.sj_gsm_send set zt=1,bz='孕情删除',scrq=getdate(),scczyxm='" + Czy.xm + "',scczyid='" + Czy.czyid + "' where lbmc='建档提醒' and dyb='sj_yqgl_jbzl' and dybid='" + model.ycfid + "' and send=0"));
                            // The record's app-user detail rows (ywlx 'ycf') are also marked zt=1.
                            sqlist.Add((object)("update " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx set zt=1 where ywlx='ycf' and sfid='" + model.ycfid + "'"));
                            JDBGeneral.DbHelper.ExecuteSqlTran(sqlist);
                            strCode = JGeneral.JString._ok;
                            strMsg = "数据删除成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的孕情台帐";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }

            // No data is added to _json in this method, so data carries whatever _json already
            // holds.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString());

        }

        /// <summary>
        /// 终止管理
        /// </summary>
        /// <returns></returns>
        public string YqglJbzlZzgl()
        {

            try
            {
                // Needs the "permit" right. On failure the check's own code and message are
                // returned.
                if (AppCheckOperator("sj_yqgl_jbzl", "permit", out strCode, out strMsg))
                {
                    strCode = JGeneral.JString._error;
                    strMsg = string.Empty;
                    db.sj_yqgl_jbzl model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                    if (model != null)
                    {
                        if (model.gl_zz == true)
                        {
                            // A record that is already terminated cannot be terminated again.
                            strMsg = "已终止管理的孕情台帐不能重复终止";
                        }
                        else if (model.gl == true && model.gldwid != Czy.dwid && model.jtzz_dqid.IndexOf(JGeneral.JString.GetDqid_xq(5, Czy.dqid)) <=-1 && model.hkdz_dqid.IndexOf(JGeneral.JString.GetDqid_xq(5, Czy.dqid)) > -1)
                        {
                            // Reached only when the record is confirmed and four conditions hold
                            // together: the operator's unit is not the managing unit, the home
                            // address region does not contain the operator's level-5 region
                            // prefix, and the household region does contain it.
                            strMsg = "非管理单位不能终止"; 
                        }
                        else if (model.gl == false && model.dwid != Czy.dwid)
                        {
                            strMsg = "非建立单位不能终止";
                        }
                        else
                        {
                            ArrayList sqlist = new ArrayList();
                            // Termination keeps the record active (zt untouched) but sets gl_zz,
                            // the time, the reason from bz and the operator's name. The duplicate
                            // check in the save ignores terminated records.
                            model.gl_zz = true;
                            model.gl_zz_rq = DateTime.Now;
                            model.gl_zz_yy = Context.Request["bz"];
                            model.gl_zz_zzr = Czy.xm;
                            sqlist.Add((object)dbll.bSjyqgljbzl.UpdateSql(model));
                            // As with deletion, unsent registration reminders for this record are
                            // cancelled in the same transaction. App-user rows are left as they
                            // are.
                            sqlist.Add((object)("update " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.sj_gsm_send set zt=1,bz='孕情删除',scrq=getdate(),scczyxm='" + Czy.xm + "',scczyid='" + Czy.czyid + "' where lbmc='建档提醒' and dyb='sj_yqgl_jbzl' and dybid='" + model.ycfid + "' and send=0"));
                            JDBGeneral.DbHelper.ExecuteSqlTran(sqlist);
                            strCode = JGeneral.JString._ok;
                            strMsg = "终止成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的孕情台帐";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }

            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));

        }

        /// <summary>
        /// 确认孕情
        /// </summary>
        /// <returns></returns>
        public string YqglJbzlQr()
        {
            try
            {
                // Confirming uses the "add" right.
                if (AppCheckOperator("sj_yqgl_jbzl", "add", out strCode, out strMsg))
                {
                    ArrayList sqlist = new ArrayList();

                    strCode = JGeneral.JString._error;
                    strMsg = string.Empty;

                    db.sj_yqgl_jbzl model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                    if (model != null)
                    {
                        // Only a record that is neither terminated nor already confirmed can be
                        // confirmed.
                        if (model.gl_zz == true)
                        {
                            strMsg = "已终止管理的孕情台帐不能确认孕情";
                        }
                        else if (model.gl)
                        {
                            strMsg = "当前孕情已经确认";
                        }
                        else
                        {
                            // The confirming operator's unit and name become the managing unit and
                            // doctor. This decides who may later delete the record.
                            model.gl = true;
                            model.gldw = Czy.mc;
                            model.gldwid = Czy.dwid;
                            model.gl_rq = DateTime.Now;
                            model.glys = Czy.xm;
                            // The operator's own notices for this record are marked read and
                            // handled, and the related tips are marked received. All of it is
                            // committed together with the record update.
                            sqlist.Add((object)("update " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_tsxx set yd=1,yd_model='PC',ydsj=GETDATE(),cl=1,clsj=GETDATE() where jsrid='" + Czy.czyid + "' and jsdx='czy' and dyb='sj_yqgl_jbzl' and dybid='" + model.ycfid + "'"));
                            sqlist.Add((object)("update " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips set js=1,js_rq=GETDATE() where js_czyid='" + Czy.czyid + "' and dyb='sj_yqgl_jbzl' and dybid='" + model.ycfid + "'"));
                            sqlist.Add((object)dbll.bSjyqgljbzl.UpdateSql(model));

                            JDBGeneral.DbHelper.ExecuteSqlTran(sqlist);
                            strCode = JGeneral.JString._ok;
                            strMsg = "确认成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的孕情台帐";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }

            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "");
        }
        #endregion

    }
}

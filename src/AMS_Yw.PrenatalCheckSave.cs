/*
 * Saves one prenatal follow-up check sent by the app and keeps the records linked to it in step.
 * YqjcSave checks the operator's right to add or edit, then loads or builds the check record. It
 * collects SQL statements in IList for the high-risk case, appointment notices, arrival marks on
 * earlier notices, the follow-up row in the health-file database, and the high-risk visit and
 * follow-up records. FnbhFzjlVal validates last. Only when it passes is the check's own statement
 * appended and the whole list run by ExecuteSqlTran as one transaction, so no row is written
 * before that point. Results travel back through strCode, strMsg and _json.
 */
using System;
using System.Data;
using System.Collections;
using AppPublic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using NPinyin;
using System.Collections.Generic;

namespace AppMobile
{
    /// <summary>
    /// 业务处理管理
    /// </summary>
    public partial class AMS_Yw
    {
         /// <summary>
        /// 孕产妇产前复诊检查数据保存
        /// </summary>
        /// <returns></returns>
        public String YqjcSave()
        {
            try
            {
                bool IsAdd = true;//添加与修改
                bool IsShenbao = false;//提供上报
                string Id = string.Empty;
                // A request with sjid edits that check, and a request without one adds a new
                // check. The same flag selects the permission asked of AppCheckOperator.
                if (!string.IsNullOrEmpty(Context.Request["sjid"]))
                {
                    Id = Context.Request["sjid"];
                    IsAdd = false;
                }
                // Model is the check being saved. IList collects the SQL text of every insert and
                // update so that all of them run together at the end.
                db.sj_ycf_yqjc Model = new db.sj_ycf_yqjc();
                ArrayList IList = new ArrayList();
                // When the permission check fails, its code and message are returned unchanged.
                // When it passes, the code is reset to the error value, so any later exit that
                // skips the success line reports failure.
                if (AppCheckOperator("sj_ycf_yqjc", JGeneral.JString.boolToCzfs(IsAdd), out strCode, out strMsg))
                {
                    strCode = JGeneral.JString._error;
                    strMsg = "";
                    // Model2 is the base record of the woman named by ycfid; later steps read its
                    // ids, name, phone and high-risk flag.
                    db.sj_ycf_jbzl Model2 = dbll.bSjycfjbzl.GetModel(Context.Request["ycfid"], _dataBaseName);
                    bool gw_IsAdd = false;//高危专案保存
                    // Model3 starts as a blank case and is replaced by a loaded or newly built one
                    // only when high-risk factors are sent.
                    db.sj_ycf_gwycf Model3 = new db.sj_ycf_gwycf();
                    string gw_bms = string.Empty;
                    List<db.dm_ycf_gwys_fsfj> listGwys = new List<db.dm_ycf_gwys_fsfj>();
                    // High-risk factors arrive as a JSON list; an empty value or [] leaves the
                    // list empty and skips the high-risk case block. ParsegGwys also fills gw_bms
                    // through ref.
                    if (!string.IsNullOrEmpty(Context.Request["gwys"]) && Context.Request["gwys"] != "[]")
                    {
                        listGwys = _AppIndex.ParsegGwys(Context.Request["gwys"], ref gw_bms);
                    }
                    if (IsAdd)
                    {
                        // A new check gets an id tied to the operator's unit and is marked as not
                        // being the first visit.
                        Model.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        Model.ycfid = Model2.ycfid;
                        Model.sz = false;
                        // A new check gets the next visit number for this woman, which is the
                        // largest active jccs plus one: with visits 2, 3 and 4 on file it becomes
                        // 5. When the query yields null, the number starts at 2. Convert.ToByte
                        // throws above 255, and the outer catch turns that into the message.
                        object objGl = JDBGeneral.DbHelper.GetSingle("select max(jccs) from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_yqjc" + " where zt=0 and ycfid='" + Model.ycfid + "'");
                        if (objGl != null)
                        {
                            int i = Convert.ToInt32(objGl);
                            i++;
                            Model.jccs = Convert.ToByte(i);
                        }
                        else
                        {
                            Model.jccs = 2;
                        }
                        Model.dwid = Czy.dwid;
                        Model.zt = 0;
                        Model.cjczyid = Czy.czyid;
                        Model.cjczyxm = Czy.xm;
                        Model.cjrq = System.DateTime.Now;
                        Model.cjjqid = "app";
                    }
                    else
                    {
                        // For an edit, the stored record is loaded and only the update time and
                        // operator name are stamped; the creation fields stay as stored.
                        Model = dbll.bSjycfyqjc.GetModel(Id, _dataBaseName);
                        Model.gxrq = System.DateTime.Now;
                        Model.gxczyxm = Czy.xm;
                    }
                    // bbh and last_modified are set on every save, before WriteModelYqjc is called
                    // with the record and the base record's mcyj.
                    Model.bbh = System.DateTime.Now;
                    Model.last_modified = System.DateTime.Now;
                    WriteModelYqjc(Model, Model2.mcyj);
                    if (listGwys.Count > 0)
                    {
                        #region 高危专案
                        // An existing open case (zt 0, ja 0) for this woman is reused. Otherwise a
                        // new case is built with zeroed counters and scores, opened with this
                        // check's doctor, hospital and gestation, and with gw_IsAdd true so that
                        // WriteGwycf receives it as new.
                        object objgwycfid = JDBGeneral.DbHelper.GetSingle("select gwycfid from " + _dataBaseName + ".dbo." + "sj_ycf_gwycf" + " where zt=0 and ja=0 and ja=0 and ycfid='" + Model2.ycfid + "'");
                        if (objgwycfid != null)
                        {
                            // A reused case keeps its stored fields and is passed on with gw_IsAdd
                            // still false.
                            Model3 = dbll.bSjycfgwycf.GetModel(objgwycfid.ToString());
                        }
                        else
                        {
                            gw_IsAdd = true;
                            Model3 = new db.sj_ycf_gwycf();
                            Model3.gwycfid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            Model3.ycfid = Model2.ycfid;
                            Model3.bh = Model2.ycfbh;
                            Model3.jdrq = System.DateTime.Now;
                            Model3.jdys = Model.jcys;
                            Model3.jdyy = Model.jcyy;
                            Model3.jdyz = Model.yz;
                            Model3.jdyz2 = (int)Model.yz2;
                            // The gestation unit is weeks, matching the unit and the weeks text
                            // passed to WriteGwycf below.
                            Model3.yzdw = "周";
                            Model3.fzcs = 0;
                            Model3.sfcs = 0;
                            Model3.pfa = 0;
                            Model3.pfb = 0;
                            Model3.pfc = 0;
                            Model3.pfd = 0;
                            Model3.pfzf = 0;
                            Model3.rgszjb = false;
                            Model3.rgjb = 0;
                            Model3.cl_sheng = false;
                            Model3.cl_shi = false;
                            Model3.cl_xian = false;
                            Model3.cl_xiang = false;
                            Model3.cl_cun = false;
                            Model3.ja = false;
                            Model3.zg = false;
                            Model3.zt = 0;
                            Model3.dwid = Czy.dwid;
                            Model3.bbh = System.DateTime.Now;
                            Model3.cjrq = System.DateTime.Now;
                            Model3.cjczyid = Czy.czyid;
                            Model3.cjczyxm = Czy.xm;
                            Model3.cjjqid = Model2.cjjqid;
                            Model3.jqid = Model2.jqid;
                            Model3.last_modified = System.DateTime.Now;
                        }
                        // WriteGwycf receives IList together with the check's gestation, hospital
                        // and doctor, so its statements join the same transaction.
                        _AppIndex.parseListGwys(listGwys, ref gw_bms);
                        _AppIndex.WriteGwycf(Model2, Model3, gw_IsAdd, gw_bms, Model.yz, (int)Model.yz2, "周", Model.jcyy, Model.jcyyid, Model.jcys, "孕" + Model.yz + "周", _yyjb, listGwys, IList);

                        // The base record is flagged as high-risk only once; a record that is
                        // already flagged gets no extra update.
                        if (!Model2.gwycf)
                        {
                            Model2.gwycf = true;
                            IList.Add(dbll.bSjycfjbzl.UpdateSql(Model2));
                        }
                    }
                    #endregion
                    //产前复诊预约通知
                    if (System.DateTime.Compare(System.DateTime.Now, Model.yyrq) < 0)
                    {
                        // A notice is written only when the booked date yyrq is later than now. It
                        // is found by this check's sjid, so saving the same check again updates
                        // its notice instead of adding a second one.
                        Object objCqjcYytz = JDBGeneral.DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where zt=0 and lb='sj_ycf_yq_cqjc' and dyb='sj_ycf_yqjc' and dybid='" + Model.sjid + "' and ycfid='" + Model.ycfid + "'");
                        bool isCqjcYytz = true;
                        db.sj_ycf_yytz CqjcYytzModel = new db.sj_ycf_yytz();
                        if (objCqjcYytz != null)
                        {
                            CqjcYytzModel = dbll.bSjycfyytz.GetModel(objCqjcYytz.ToString());
                            CqjcYytzModel.gxczyxm = Czy.xm;
                            CqjcYytzModel.gxrq = System.DateTime.Now;
                            isCqjcYytz = false;
                        }
                        else
                        {
                            CqjcYytzModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            CqjcYytzModel.ycfid = Model.ycfid;
                            CqjcYytzModel.lb = "sj_ycf_yq_cqjc";
                            CqjcYytzModel.lbmc = "孕妇产前复诊检查";
                            CqjcYytzModel.dyb = "sj_ycf_yqjc";
                            CqjcYytzModel.dybid = Model.sjid;
                            CqjcYytzModel.zt = 0;
                            CqjcYytzModel.dwid = Czy.dwid;
                            CqjcYytzModel.bbh = System.DateTime.Now;
                            CqjcYytzModel.cjrq = System.DateTime.Now;
                            CqjcYytzModel.cjczyid = Czy.czyid;
                            CqjcYytzModel.cjczyxm = Czy.xm;
                            CqjcYytzModel.cjjqid = "app";
                            CqjcYytzModel.jqid = "app";
                            CqjcYytzModel.last_modified = System.DateTime.Now;
                            CqjcYytzModel.tb_ysc = true;
                            isCqjcYytz = true;
                        }
                        // Appointment fields are refreshed from the check on both paths. tzlr is
                        // the message text built from the name, booked date, unit, visit number
                        // jccs and booked doctor.
                        CqjcYytzModel.jcrq = Model.rq;
                        CqjcYytzModel.jcdwid = Model.jcyyid;
                        CqjcYytzModel.jcdwmc = Model.jcyy;
                        CqjcYytzModel.jcys = Model.jcys;
                        CqjcYytzModel.yyrq = Model.yyrq;
                        CqjcYytzModel.yyrq_xqi = Model.yyrq_xqi;
                        CqjcYytzModel.yydwid = Model.jcyyid;
                        CqjcYytzModel.yyfz = Model.yyfz;
                        CqjcYytzModel.yydwmc = Model.jcyy;
                        CqjcYytzModel.yyys = Model.yyys;
                        CqjcYytzModel.xm = Model2.xm;
                        CqjcYytzModel.lxdh = Model2.lxdh;
                        CqjcYytzModel.tzlr = Model2.xm + "您好,请您于" + CqjcYytzModel.yyrq + "前往" + CqjcYytzModel.yydwmc + "进行第" + Model.jccs + "次" + CqjcYytzModel.lbmc + ",您的预约医生为" + CqjcYytzModel.yyys;
                        if (isCqjcYytz)
                        {
                            IList.Add(dbll.bSjycfyytz.AddSql(CqjcYytzModel));
                        }
                        else
                        {
                            IList.Add(dbll.bSjycfyytz.UpdateSql(CqjcYytzModel));
                        }
                    }
                    //上次复诊预约到达
                    Object objLastJc = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yqjc where zt=0 and ycfid='" + Model.ycfid + "' and jccs='" + (Convert.ToInt16(Model.jccs) - 1) + "'");
                    // The previous visit is the active check numbered jccs minus one. If that
                    // visit has a notice, the notice is marked as kept by this check.
                    if (objLastJc != null)
                    {
                        Object objLastYytz = JDBGeneral.DbHelper.GetSingle("select top 1 sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where dyb='sj_ycf_yqjc' and dybid='" + objLastJc.ToString() + "' and ycfid='" + Model.ycfid + "' and zt=0");
                        if (objLastYytz != null)
                        {
                            db.sj_ycf_yytz LastYytzModel = dbll.bSjycfyytz.GetModel(objLastYytz.ToString());
                            if (LastYytzModel != null)
                            {
                                LastYytzModel.yd = true;
                                // yd_yyqn is true when the booked date is on or after this check's
                                // date, meaning the woman came on time or early. A booked date
                                // earlier than the check date makes it false.
                                if (System.DateTime.Compare(LastYytzModel.yyrq, Model.rq) > -1)
                                {
                                    LastYytzModel.yd_yyqn = true;
                                }
                                else
                                {
                                    LastYytzModel.yd_yyqn = false;
                                }
                                LastYytzModel.yd_ddsj = Model.rq;
                                LastYytzModel.yd_dwid = Model.jcyyid;
                                LastYytzModel.yd_dwmc = Model.jcyy;
                                LastYytzModel.yd_dyb = "sj_ycf_yqjc";
                                LastYytzModel.yd_dybid = Model.sjid;
                                // yd_yydw records whether this check's unit is the unit where the
                                // appointment was booked.
                                if (Model.dwid == LastYytzModel.yydwid)
                                {
                                    LastYytzModel.yd_yydw = true;
                                }
                                else
                                {
                                    LastYytzModel.yd_yydw = false;
                                }
                                IList.Add(dbll.bSjycfyytz.UpdateSql(LastYytzModel));
                            }
                        }
                    }
                    #region 高危转访数据保存
                    db.sj_jkda_ycf_sfb2 ZfModel = new db.sj_jkda_ycf_sfb2();
                    bool IsAddJcjl = false;//产检信息添加与修改
                    // The follow-up row in the health-file database is matched on woman, grid and
                    // check date, so there is one row per check day. A new row copies its ids and
                    // stamps from the check record.
                    Object ObjAoAd = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo." + "sj_jkda_ycf_sfb2" + " where zt=0 and ycfid='" + Model2.ycfid + "' and grid='" + Model2.grid + "' and rq='" + Model.rq + "'");
                    if (ObjAoAd != null)
                    {
                        ZfModel = dbll.bSjjkdaycfsfb2.GetModel(ObjAoAd.ToString());
                        IsAddJcjl = false;
                    }
                    else
                    {
                        // A new row starts with xd and sd false, so it stays open to later saves.
                        ZfModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        ZfModel.grid = Model2.grid;
                        ZfModel.ycfid = Model2.ycfid;
                        ZfModel.xd = false;
                        ZfModel.sd = false;
                        ZfModel.dwid = Model.dwid;
                        ZfModel.bbh = Model.bbh;
                        ZfModel.cjrq = Model.cjrq;
                        ZfModel.cjczyxm = Model.cjczyxm;
                        ZfModel.gxrq = Model.gxrq;
                        ZfModel.jqid = Model.jqid;
                        ZfModel.last_modified = Model.last_modified;
                        ZfModel.zt = 0;
                        IsAddJcjl = true;
                    }
                    // A row already marked sd is left untouched, and no statement is queued for
                    // it.
                    if (!ZfModel.sd)//当前记录状态如果是签收不能在提交
                    {
                        ZfModel.rq = Model.rq;
                        ZfModel.yz = Model.yz2;
                        ZfModel.tz = Model.tgjc_tz;
                        ZfModel.ckjc_gg = Model.ckjc_gg;
                        ZfModel.ckjc_fw = Model.ckjc_fw;
                        ZfModel.ckjc_tw = Model.ckjc_tw;
                        ZfModel.ckjc_tx = Model.ckjc_tx;
                        // Blood pressures are copied only when they differ from the decimal
                        // default value, so an unset reading does not overwrite the target fields.
                        if (Model.tgjc_xy1 != eroStandComm.DefaultValue.DefaultValueForDecimal)
                        {
                            ZfModel.xy1 = (int)Convert.ToInt32(Model.tgjc_xy1);
                        }
                        if (Model.tgjc_xy2 != eroStandComm.DefaultValue.DefaultValueForDecimal)
                        {
                            ZfModel.xy2 = (int)Convert.ToInt32(Model.tgjc_xy2);
                        }
                        // Lab results are looked up by woman and clinic number mzh. Without mzh,
                        // the query also requires the follow-up lab-check jcsd and an empty mzh.
                        // With mzh, any lab check under that number counts.
                        string hyjcSql = "select mx.mc,mx.jg from " + this._dataBaseName + ".dbo.sj_fybj_hyjc hyjc inner join " + this._dataBaseName + ".dbo.sj_fybj_hyjc_mx mx on hyjc.jcid=mx.jcid where hyjc.jcsd='hyjc_fzjl' and hyjc.fyid='" + Model.ycfid + "' and hyjc.zt=0 and mx.zt=0 and hyjc.mzh='" + (Model.mzh ?? string.Empty).Replace("'", "''") + "'";
                        if (!string.IsNullOrEmpty(Model.mzh))
                        {
                            hyjcSql = "select mx.mc,mx.jg from " + this._dataBaseName + ".dbo.sj_fybj_hyjc hyjc inner join " + this._dataBaseName + ".dbo.sj_fybj_hyjc_mx mx on hyjc.jcid=mx.jcid where  hyjc.fyid='" + Model.ycfid + "' and hyjc.zt=0 and mx.zt=0 and hyjc.mzh='" + (Model.mzh ?? string.Empty).Replace("'", "''") + "'";
                        }
                        DataTable dtHyjc = JDBGeneral.DbHelper.Query(hyjcSql).Tables[0];
                        dtHyjc.Dispose();
                        // Two result names are picked out. One is parsed to an integer for xss;
                        // its parse errors are ignored and leave xss unchanged. The other is
                        // copied as text to ndb. A later row with the same name overwrites an
                        // earlier one.
                        for (int i = 0; i < dtHyjc.Rows.Count; i++)
                        {
                            if (dtHyjc.Rows[i]["mc"].ToString() == "血色素")
                            {
                                try
                                {
                                    ZfModel.xss = (int)Convert.ToInt32(dtHyjc.Rows[i]["jg"]);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            else if (dtHyjc.Rows[i]["mc"].ToString() == "尿蛋白")
                            {
                                try
                                {
                                    ZfModel.ndb = dtHyjc.Rows[i]["jg"].ToString();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        // Each guidance topic found in gw_bjzd adds its code and a backtick, in a
                        // fixed order. Text naming only the second and third topics gives 2`3`.
                        string strBjzd = string.Empty;
                        if (Model.gw_bjzd.ToString().IndexOf("个人卫生") > -1)
                        {
                            strBjzd += "1`";
                        }
                        if (Model.gw_bjzd.ToString().IndexOf("心理") > -1)
                        {
                            strBjzd += "2`";
                        }
                        if (Model.gw_bjzd.ToString().IndexOf("营养") > -1)
                        {
                            strBjzd += "3`";
                        }
                        if (Model.gw_bjzd.ToString().IndexOf("避免致畸因素和疾病对胚胎的不良影响") > -1)
                        {
                            strBjzd += "4`";
                        }
                        if (Model.gw_bjzd.ToString().IndexOf("产前筛查宣传告知") > -1)
                        {
                            strBjzd += "5`";
                        }
                        if (Model.gw_bjzd.ToString().IndexOf("其他") > -1)
                        {
                            strBjzd += "6`";
                        }
                        ZfModel.bjzd = strBjzd.TrimEnd(',');
                        // A referral is coded 2 together with the receiving unit and reason when
                        // zz is set, and is coded 1 otherwise.
                        if (Model.zz)
                        {
                            ZfModel.zz = "2";//转诊方式
                            ZfModel.zz_jsks = Model.zz_jgmc;//转诊机构
                            ZfModel.zz_yy = Model.zz_sm;//转诊原因
                        }
                        else
                        {
                            ZfModel.zz = "1";
                        }
                        // The appointment and follow-up unit and doctor come from the check's
                        // hospital and doctor.
                        ZfModel.yyrq = Model.yyrq;
                        ZfModel.sfdwid = Model.jcyyid;
                        ZfModel.sfdwmc = Model.jcyy;
                        ZfModel.sfys = Model.jcys;
                        // zlwzl is derived from the filled row by GetZlwzl, so it must come after
                        // all other field assignments.
                        ZfModel.zlwzl = dbll.bSjjkdaycfsfb2.GetZlwzl(ZfModel);
                        if (IsAddJcjl)
                        {
                            IList.Add(dbll.bSjjkdaycfsfb2.AddSql(ZfModel));
                        }
                        else
                        {
                            IList.Add(dbll.bSjjkdaycfsfb2.UpdateSql(ZfModel));
                        }
                    }
                    #endregion
                    #region 保健管理--第一次保健检查
                    // The visit and follow-up records below are written only for a high-risk case
                    // that has an id and is not closed.
                    if (Model3 != null)
                    {
                        //判断最后一次保健检查日期是否结案
                        if (!Model3.ja && !string.IsNullOrEmpty(Model3.gwycfid))
                        {

                            //保健检查表单记录
                            //反写到高危服务记录表中
                            string sjlb = "孕早期";
                            // The stage label follows yz2: below 28 is early, 28 to 31 is middle,
                            // 32 to 40 is late, and 41 and above is labour. For example, a yz2 of
                            // 30 gives the middle label.
                            if (Model.yz2 < 28)
                            {
                                sjlb = "孕早期";
                            }
                            else if (Model.yz2 > 27 && Model.yz2 < 32)
                            {
                                sjlb = "孕中期";
                            }
                            else if (Model.yz2 > 31 && Model.yz2 < 41)
                            {
                                sjlb = "孕晚期";
                            }
                            else
                            {
                                sjlb = "临产";
                            }
                            bool fzIsAdd = false;
                            db.sj_ycf_gwycf_fz GwFzModel = new db.sj_ycf_gwycf_fz();
                            // The visit record is matched on woman, check date and visit name, so
                            // each date holds one such visit, which this save updates. A new one
                            // points back to this check through dyb and dybid.
                            Object objFzcf = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_gwycf_fz" + " where zt=0 and ycfid='" + Model.ycfid + "' and rq='" + Model.rq + "' and sjmc='复诊'");
                            if (objFzcf != null)
                            {
                                GwFzModel = dbll.bSjycfgwycffz.GetModel(objFzcf.ToString());
                            }
                            else
                            {
                                GwFzModel = new db.sj_ycf_gwycf_fz();
                                GwFzModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                GwFzModel.ycfid = Model.ycfid;
                                GwFzModel.gwycfid = Model3.gwycfid;
                                GwFzModel.zt = 0;
                                GwFzModel.cjrq = System.DateTime.Now;
                                GwFzModel.cjczyxm = Czy.xm;
                                GwFzModel.dyb = "sj_ycf_yqjc";
                                GwFzModel.dybid = Model.sjid;
                                fzIsAdd = true;
                            }
                            GwFzModel.rq = Model.rq;
                            if (Model.yz2 < 28)
                            {
                                sjlb = "孕早期";
                            }
                            else if (Model.yz2 > 27 && Model.yz2 < 32)
                            {
                                sjlb = "孕中期";
                            }
                            else if (Model.yz2 > 31 && Model.yz2 < 41)
                            {
                                sjlb = "孕晚期";
                            }
                            else
                            {
                                sjlb = "临产";
                            }
                            GwFzModel.sjlb = sjlb;
                            GwFzModel.sjmc = "复诊";
                            GwFzModel.yz = Model.yz;
                            GwFzModel.yz2 = Convert.ToByte(Model.yz2);
                            GwFzModel.dwid = Czy.dwid;
                            GwFzModel.dwmc = Czy.mc;
                            GwFzModel.zzys = Model.jcys;
                            GwFzModel.cyry = "";
                            GwFzModel.zs = string.Empty;
                            GwFzModel.fzjc = string.Empty;
                            GwFzModel.zz = Model.kyqk;
                            GwFzModel.tz = Model.bzzd;
                            // fckjc packs fetal movement, fundal height, abdominal girth and
                            // pregnancy anomalies into one text, with a label before each value.
                            GwFzModel.fckjc = "胎动:" + Model.ckjc_td + ";宫高:" + Model.ckjc_gg + ";腹围:" + Model.ckjc_fw + ";妊娠期异常:" + Model.bs_rsqyc_mx;
                            GwFzModel.cl = Model.yszd;
                            // A jcjl value from the request takes precedence; without it, the
                            // doctor's conclusion yszd is used.
                            GwFzModel.jcjl =string.IsNullOrEmpty(Context.Request["jcjl"])?Model.yszd:Context.Request["jcjl"];
                            GwFzModel.jqid = "-";
                            if (fzIsAdd)
                            {
                                IList.Add(dbll.bSjycfgwycffz.AddSql(GwFzModel));
                            }
                            else
                            {
                                IList.Add(dbll.bSjycfgwycffz.UpdateSql(GwFzModel));
                            }

                            db.sj_ycf_gwycf_sfb SfModel = new db.sj_ycf_gwycf_sfb();
                            // A high-risk follow-up record is added only when the case has none on
                            // this date, compared as yyyy-MM-dd. An existing one is left as it is,
                            // along with its notice and arrival marks.
                            Object objAoSf = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_gwycf_sfb" + " where zt=0 and gwycfid='" + Model3.gwycfid + "' and rq='" + Model.rq.ToString("yyyy-MM-dd") + "'");
                            if (objAoSf == null)
                            {
                                SfModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                SfModel.gwycfid = Model3.gwycfid;
                                // When rgszjb is on, the level comes from the manually set rgjb,
                                // with names given for levels 2 to 5; any other rgjb leaves
                                // gljb_mc unset. Otherwise the case's own level and level name are
                                // copied.
                                SfModel.gljb = Model3.rgszjb ? Model3.rgjb : Model3.gljb;
                                if (Model3.rgszjb)
                                {
                                    switch (Model3.rgjb)
                                    {
                                        case 2:
                                            SfModel.gljb_mc = "省级";
                                            break;
                                        case 3:
                                            SfModel.gljb_mc = "市级";
                                            break;
                                        case 4:
                                            SfModel.gljb_mc = "县级";
                                            break;
                                        case 5:
                                            SfModel.gljb_mc = "乡级";
                                            break;
                                    }
                                }
                                else
                                {
                                    SfModel.gljb_mc = Model3.gljbmc;
                                }
                                SfModel.zt = 0;
                                SfModel.dwid = Czy.dwid;
                                SfModel.bbh = System.DateTime.Now;
                                SfModel.cjrq = System.DateTime.Now;
                                SfModel.cjczyid = Czy.czyid;
                                SfModel.cjczyxm = Czy.xm;
                                // Machine fields here take the caller's host address, whereas the
                                // check record uses the app marker.
                                SfModel.cjjqid = Context.Request.UserHostAddress;
                                SfModel.jqid = Context.Request.UserHostAddress;
                                SfModel.rq = Model.rq;//复诊记录里面的日期
                                // yz text is taken straight from the request, while yz2 comes from
                                // the check record.
                                SfModel.yz = Context.Request["yz"];
                                SfModel.yz2 = (int)Model.yz2;
                                SfModel.sffs = "门诊";
                                // gwzg reads as existing while the case's zg flag is set, and as
                                // improved otherwise.
                                SfModel.gwzg = Model3.zg ? "存在" : "好转";
                                SfModel.glyd = string.Empty;
                                SfModel.qt = Model.yszd;

                                SfModel.sfyy = Model.jcyy;
                                SfModel.sfys = Model.jcys;
                                SfModel.yyrq = Model.yyrq;
                                SfModel.yyrq_xqi = Model.yyrq_xqi;
                                SfModel.yyyy = Model.jcyy;
                                SfModel.yyys = Model.yyys;
                                // The notice is looked up by the follow-up record's id, which was
                                // generated just above.
                                Object objYytz = JDBGeneral.DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where zt=0 and lb='sj_ycf_gwycf_sfb' and dyb='sj_ycf_gwycf_sfb' and dybid='" + SfModel.sjid + "' and ycfid='" + Model3.ycfid + "'");
                                bool isYc = true;
                                db.sj_ycf_yytz YcYtzModel = new db.sj_ycf_yytz();
                                if (objYytz != null)
                                {
                                    YcYtzModel = dbll.bSjycfyytz.GetModel(objYytz.ToString());
                                    YcYtzModel.gxczyxm = Czy.xm;
                                    YcYtzModel.gxrq = System.DateTime.Now;
                                    isYc = false;
                                }
                                else
                                {
                                    YcYtzModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                    YcYtzModel.ycfid = Model3.ycfid;
                                    YcYtzModel.lb = "sj_ycf_gwycf_sfb";
                                    YcYtzModel.lbmc = "高危孕产妇随访";
                                    YcYtzModel.dyb = "sj_ycf_gwycf_sfb";
                                    YcYtzModel.dybid = SfModel.sjid;
                                    YcYtzModel.zt = 0;
                                    YcYtzModel.dwid = Czy.dwid;
                                    YcYtzModel.bbh = System.DateTime.Now;
                                    YcYtzModel.cjrq = System.DateTime.Now;
                                    YcYtzModel.cjczyid = Czy.czyid;
                                    YcYtzModel.cjczyxm = Czy.xm;
                                    YcYtzModel.cjjqid = Context.Request.UserHostAddress;
                                    YcYtzModel.jqid = Context.Request.UserHostAddress;
                                    YcYtzModel.last_modified = System.DateTime.Now;
                                    YcYtzModel.tb_ysc = true;
                                    isYc = true;
                                }
                                YcYtzModel.jcrq = SfModel.rq;
                                YcYtzModel.jcdwid = Model.jcyyid;
                                YcYtzModel.jcdwmc = Model.jcyy;
                                YcYtzModel.jcys = SfModel.sfys;
                                YcYtzModel.yyrq = SfModel.yyrq;
                                YcYtzModel.yyrq_xqi = Model.yyrq_xqi;
                                YcYtzModel.yydwid = Model.jcyyid;
                                YcYtzModel.yyfz = "高危随访";
                                YcYtzModel.yydwmc = Model.jcyy;
                                YcYtzModel.yyys = Model.jcys;
                                YcYtzModel.xm = Model2.xm;
                                YcYtzModel.lxdh = Model2.lxdh;
                                // The notice text names the woman, the booked date, the unit, the
                                // visit kind and the booked doctor, as the check notice does but
                                // without a visit number.
                                YcYtzModel.tzlr = Model2.xm + "您好,请您于" + YcYtzModel.yyrq + "前往" + YcYtzModel.yydwmc + "进行" + YcYtzModel.lbmc + ",您的预约医生为" + YcYtzModel.yyys;
                                if (isYc)
                                {
                                    IList.Add(dbll.bSjycfyytz.AddSql(YcYtzModel));
                                }
                                else
                                {
                                    IList.Add(dbll.bSjycfyytz.UpdateSql(YcYtzModel));
                                }
                                // An earlier follow-up counts as kept when its booked date lies
                                // within three days either side of the date on ZfModel. For a
                                // check on day 10, any booking from day 7 to day 13 matches, and
                                // the notice of the first match is marked.
                                Object objYdAo = JDBGeneral.DbHelper.GetSingle("select top 1 sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_gwycf_sfb" + " where zt=0 and gwycfid='" + Model3.gwycfid + "' and (yyrq>='" + ZfModel.rq.AddDays(-3) + "' and yyrq<='" + ZfModel.rq.AddDays(3) + "')");
                                if (objYdAo != null)
                                {
                                    Object objYds = JDBGeneral.DbHelper.GetSingle("select top 1 sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_yytz" + " where dyb='sj_ycf_gwycf_sfb' and dybid='" + objYdAo.ToString() + "' and ycfid='" + Model3.ycfid + "' and zt=0");
                                    if (objYds != null)
                                    {
                                        db.sj_ycf_yytz YcYtzModels = dbll.bSjycfyytz.GetModel(objYds.ToString());
                                        if (YcYtzModels != null)
                                        {
                                            YcYtzModels.yd = true;
                                            // As with the check notice, on time means the booked
                                            // date is on or after the follow-up date.
                                            if (System.DateTime.Compare(YcYtzModels.yyrq, SfModel.rq) > -1)
                                            {
                                                YcYtzModels.yd_yyqn = true;
                                            }
                                            else
                                            {
                                                YcYtzModels.yd_yyqn = false;
                                            }
                                            YcYtzModels.yd_ddsj = SfModel.rq;
                                            YcYtzModels.yd_dwid = Model.jcyyid;
                                            YcYtzModels.yd_dwmc = SfModel.sfyy;
                                            YcYtzModels.yd_dyb = "sj_ycf_gwycf_sfb";
                                            YcYtzModels.yd_dybid = SfModel.sjid;
                                            // ZfModel.dwid is compared with the booked unit to set
                                            // yd_yydw.
                                            if (ZfModel.dwid == YcYtzModels.yydwid)
                                            {
                                                YcYtzModels.yd_yydw = true;
                                            }
                                            else
                                            {
                                                YcYtzModels.yd_yydw = false;
                                            }
                                            IList.Add(dbll.bSjycfyytz.UpdateSql(YcYtzModels));
                                        }
                                    }
                                }

                                // Each failing check overwrites strMsg, so the last failure in
                                // this order is the message that remains. Any message stops the
                                // case counter update and the follow-up row, but the notice
                                // statements already queued stay in IList.
                                if (SfModel.rq == eroStandComm.DefaultValue.DefaultValueForNullDate)
                                {
                                    strMsg = "随访日期不能为空!";
                                }
                                if (System.DateTime.Compare(System.DateTime.Now, SfModel.rq) < 0)
                                {
                                    strMsg = "随访时间不能大于当前时间";
                                }
                                if (string.IsNullOrEmpty(SfModel.sfys))
                                {
                                    strMsg = "随访医生不能为空!";
                                }
                                if (string.IsNullOrEmpty(SfModel.sffs))
                                {
                                    strMsg = "随访方式不能为空!";
                                }
                                if (string.IsNullOrEmpty(SfModel.gwzg))
                                {
                                    strMsg = "高危情况不能为空!";
                                }
                                // When the checks pass, the case's sfcs goes up by one and the
                                // case update and the new follow-up row are queued together.
                                if (string.IsNullOrEmpty(strMsg))
                                {
                                    int sfcs = Model3.sfcs;
                                    sfcs++;
                                    Model3.sfcs = sfcs;
                                    IList.Add(dbll.bSjycfgwycf.UpdateSql(Model3));
                                    IList.Add(dbll.bSjycfgwycfsfb.AddSql(SfModel));//保健随访记录反写
                                }
                            }
                            #region 高危专案确诊记录
                            // When jcjl was sent, a confirmation visit record is also kept. It is
                            // matched through this check's sjid, so a repeated save updates it,
                            // and it reuses the stage label computed above.
                            if (!string.IsNullOrEmpty(Context.Request["jcjl"]))
                            {
                                bool IsAddQz = false;
                                db.sj_ycf_gwycf_fz GwFzModel1 = new db.sj_ycf_gwycf_fz();
                                Object objQz = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo." + "sj_ycf_gwycf_fz" + " where zt=0 and ycfid='" + Model.ycfid + "' and dyb='sj_ycf_yqjc' and dybid='" + Model.sjid + "'");
                                if (objQz != null)
                                {
                                    GwFzModel1 = dbll.bSjycfgwycffz.GetModel(objQz.ToString());

                                }
                                else
                                {
                                    GwFzModel1 = new db.sj_ycf_gwycf_fz();
                                    GwFzModel1.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                    GwFzModel1.ycfid = Model.ycfid;
                                    GwFzModel1.gwycfid = Model3.gwycfid;
                                    GwFzModel1.zt = 0;
                                    GwFzModel1.cjrq = System.DateTime.Now;
                                    GwFzModel1.cjczyxm = Czy.xm;
                                    GwFzModel1.dyb = "sj_ycf_yqjc";
                                    GwFzModel1.dybid = Model.sjid;
                                    IsAddQz = true;
                                }
                                GwFzModel1.rq = Model.rq;
                                GwFzModel1.sjlb = sjlb;
                                GwFzModel1.sjmc = "确诊";
                                GwFzModel1.yz = Model.yz;
                                GwFzModel1.yz2 = Convert.ToByte(Model.yz2);
                                GwFzModel1.dwid = Czy.dwid;
                                GwFzModel1.dwmc = Czy.mc;
                                GwFzModel1.zzys = Model.jcys;
                                GwFzModel1.cyry = "";
                                GwFzModel1.zs = string.Empty;
                                GwFzModel1.fzjc = string.Empty;
                                GwFzModel1.zz = Model.kyqk;
                                GwFzModel1.tz = Model.bzzd;
                                GwFzModel1.fckjc = "胎动:" + Model.ckjc_td + ";宫高:" + Model.ckjc_gg + ";腹围:" + Model.ckjc_fw + ";妊娠期异常:" + Model.bs_rsqyc_mx;
                                GwFzModel1.cl = Model.yszd;
                                GwFzModel1.jcjl = Context.Request["jcjl"];
                                GwFzModel1.jqid = "-";
                                if (IsAddQz)
                                {
                                    IList.Add(dbll.bSjycfgwycffz.AddSql(GwFzModel1));
                                }
                                else
                                {
                                    IList.Add(dbll.bSjycfgwycffz.UpdateSql(GwFzModel1));
                                }
                            }
                            #endregion
                        }
                    }
                    #endregion
                    // FnbhFzjlVal replaces any message set above. Only an empty result lets the
                    // save continue; otherwise nothing in IList is run.
                    strMsg = FnbhFzjlVal(Model, IsAdd);
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        string gwys = string.Empty;
                        // High-risk factor names are joined with full-width semicolons, the
                        // trailing one is trimmed, and the result is stored on the check.
                        foreach (db.dm_ycf_gwys_fsfj listGw in listGwys)
                        {
                            gwys += listGw.mc + "；";
                        }
                        Model.gwys = gwys.TrimEnd('；');
                        if (IsAdd)
                        {
                            // The check's own statement is queued last, after every linked record.
                            IList.Add(dbll.bSjycfyqjc.AddSql(Model));
                        }
                        else
                        {
                            IList.Add(dbll.bSjycfyqjc.UpdateSql(Model));
                        }
                        // All queued statements run in one transaction, and the success code and
                        // message are set only after it returns.
                        JDBGeneral.DbHelper.ExecuteSqlTran(IList);
                        strCode = JGeneral.JString._ok;
                        strMsg = "数据提交成功";
                        try
                        {
                            if (Model2 != null)
                            {
                                if (IsShenbao)
                                {
                                    objGwgl AppGwgl = new objGwgl();
                                    AppGwgl.hkdz_dqid = Model2.hkdz_dqid;
                                    AppGwgl.jtzz_dqid = Model2.jtzz_dqid;
                                    AppGwgl.dyb = "sj_ycf_gwycf";
                                    AppGwgl.dybid = Model3.gwycfid;
                                    AppGwgl.name = Model3.gwjb + "(高危专案)";
                                    AppGwgl.rgszjb = Model3.rgszjb;/*是否认定升高级别*/
                                    AppGwgl.rgjb = Model3.rgjb;/*认定级别*/
                                    AppGwgl.gljb = Model3.gljb;/*高危级别*/
                                    AppGwgl.gwjbmc = Model3.gwjb;/*高危级别名称*/

                                    _tsThread = new System.Threading.Thread(AppPushGwgl);
                                    _tsThread.Start(AppGwgl);
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including one from the transaction, becomes the message. strCode
                // stays at the error value set after the permission check.
                strMsg = JGeneral.JString.ReplaceAll(err.Message.ToString());
            }
            // The trailing comma of _json is trimmed before the reply is wrapped; this method
            // itself appends nothing to _json.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
    }
}

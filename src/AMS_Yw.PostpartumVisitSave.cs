/*
 * Saves a postpartum visit posted by the app and, in one database transaction, updates the records
 * that depend on it. CffsSave loads the woman's base record from the posted ycfid and stops unless
 * a delivery record exists. It treats the call as an edit when sjid is posted and as an add
 * otherwise, then checks the operator's rights. FnbjChfsCffsWriteModel fills both the visit model
 * and the health-archive visit model from request fields. Update statements for death flags,
 * reminders, gwycf and follow-up rows are gathered into one list, and FnbjChfsCffsVal must return
 * an empty message before ExecuteSqlTran runs that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
//系统公共调用库
using AppPublic;
//数据库访问类库
using db;
using dbll;
using dbsql;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        #region 产后访视保存
        /// <summary>
        /// Returns the callback string built from strCode and strMsg. Every write goes into
        /// sqlChange first, and that list is executed only at the end, after FnbjChfsCffsVal finds
        /// no problems. The order of steps matters because later steps read fields that
        /// FnbjChfsCffsWriteModel sets.
        /// </summary>
        public string CffsSave()
        {
            // Any exception thrown below, including format or overflow errors from Convert calls
            // on request values, is caught here and its message becomes strMsg.
            try
            {
                // _add records whether the visit row will be inserted (true) or updated (false).
                // The same flag later decides the visit-count step, the count correction for the
                // reminder lookup, and which validation branch runs.
                bool _add = false;//是否添加
                sj_ycf_chfs_cffs _model = new sj_ycf_chfs_cffs();
                // If GetModel returns null, reading _jbModel.ycfid on the next line throws, and
                // the catch reports that message.
                sj_ycf_jbzl _jbModel = bSjycfjbzl.GetModel(Context.Request["ycfid"]);
                sj_ycf_jbqk _jbqkModel = bSjycfjbqk.GetModelByYcfid(_jbModel.ycfid);
                // Starts as an empty archive model. It is replaced below by an existing row when
                // one matches the same ycfid and date.
                sj_jkda_ycf_chfs _jkdaModel = new sj_jkda_ycf_chfs();
                //检测产妇是否已经分娩
                sj_ycf_ck_fmjl _fmModel = bSjycfckfmjl.GetModelByYcfid(_jbModel.ycfid);
                // A visit can only be saved after delivery, because FnbjChfsCffsWriteModel uses
                // the delivery date fmrq to compute the day count chts.
                if (_fmModel != null)
                {
                    // Collects SQL statements from every step below so that all of them are
                    // executed together by ExecuteSqlTran.
                    ArrayList sqlChange = new ArrayList();
                    // A posted sjid means edit mode: the stored visit is loaded and only its
                    // update stamp is changed here. The remaining fields are overwritten later by
                    // FnbjChfsCffsWriteModel.
                    if (!string.IsNullOrEmpty(Context.Request["sjid"]))
                    {
                        _model = bSjycfchfscffs.GetModel(Context.Request["sjid"]);
                        _model.gxczyxm = Czy.xm;
                        _model.gxrq = System.DateTime.Now;
                        _add = false;
                    }
                    else
                    {
                        // Add mode: creates a new key from GetTableid for Czy.dwid and fills the
                        // creation fields. fscs is set further down.
                        _model.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        _model.ycfid = _jbModel.ycfid;
                        _model.zt = (byte)0;
                        _model.dwid = Czy.dwid;
                        _model.bbh = System.DateTime.Now;
                        _model.cjrq = System.DateTime.Now;
                        _model.cjczyid = Czy.czyid;
                        _model.cjczyxm = Czy.xm;
                        _model.cjjqid = "app";
                        _add = true;
                    }
                    // The operation kind passed to AppCheckOperator comes from _add. If the check
                    // fails, nothing else runs, and the response carries the strCode and strMsg
                    // that the check wrote.
                    if (AppCheckOperator("sj_ycf_chfs", JGeneral.JString.boolToCzfs(_add), out strCode, out strMsg))
                    {
                        // Sets the code to error before the work starts, so it stays an error if
                        // validation fails. Only a completed transaction changes it to ok.
                        strCode = JGeneral.JString._error;
                        strMsg = string.Empty;
                        // rq is the date used to find the matching archive row. On add it is the
                        // posted fsrq string with single quotes doubled. On edit it is the stored
                        // fsrq, read before FnbjChfsCffsWriteModel overwrites it. For example, a
                        // stored visit on 2 March becomes "yyyy-MM-dd" text for that day, even if
                        // a new date is posted.
                        string rq = System.DateTime.Now.ToString("yyyy-MM-dd");
                        if (_add)
                        {
                            rq = (Context.Request["fsrq"] ?? string.Empty).Replace("'", "''");
                        }
                        else
                        {
                            rq = _model.fsrq.ToString("yyyy-MM-dd");
                        }
                        // grid becomes true only when no archive row matched, and it later selects
                        // AddSql instead of UpdateSql for _jkdaModel.
                        bool grid = false;
                        // Looks for an active (zt=0) archive visit row for this ycfid on date rq
                        // in the _DataBaseJkda database.
                        object obj_fnbj = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_chfs where zt=0 and ycfid='" + _jbModel.ycfid + "' and rq='" + rq + "'");
                        if (obj_fnbj != null)
                        {
                            _jkdaModel = bSjjkdaycfchfs.GetModel(obj_fnbj.ToString());
                            _jkdaModel.gxczyxm = Czy.xm;
                            _jkdaModel.gxrq = System.DateTime.Now;
                        }
                        else
                        {
                            // A new archive row takes grid from the base record and copies cjjqid
                            // from the visit model. On edit, that value is the stored one rather
                            // than "app".
                            grid = true;
                            _jkdaModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            _jkdaModel.grid = _jbModel.grid;
                            _jkdaModel.ycfid = _jbModel.ycfid;
                            _jkdaModel.gw = true;
                            _jkdaModel.zt = (byte)0;
                            _jkdaModel.dwid = Czy.dwid;
                            _jkdaModel.bbh = System.DateTime.Now;
                            _jkdaModel.cjrq = System.DateTime.Now;
                            _jkdaModel.cjczyxm = Czy.xm;
                            _jkdaModel.cjjqid = _model.cjjqid;
                        }
                        // Both models get the same jqid and a fresh last_modified, whether they
                        // are new or loaded.
                        _model.jqid = "app";
                        _model.last_modified = System.DateTime.Now;
                        _jkdaModel.jqid = _model.jqid;
                        _jkdaModel.last_modified = System.DateTime.Now;
                        // Only a new visit gets a sequence number. It is the count of all rows for
                        // this ycfid, inactive ones included, plus one. For example, 2 existing
                        // rows give fscs = 3, and a null result gives 1.
                        if (_add)
                        {
                            //获取访视次数
                            object _objFscs = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs where ycfid='" + _model.ycfid + "'");
                            if (_objFscs != null)
                            {
                                int _objInt = System.Convert.ToInt32(_objFscs);
                                _objInt++;
                                _model.fscs = _objInt;
                            }
                            else
                            {
                                _model.fscs = 1;
                            }
                        }
                        // Fills _model and _jkdaModel from the request. This must run before the
                        // steps below, which read ycfsw, fsrq, chts, fsyy, fsyyid, fsys, yyrq and
                        // the diagnosis fields that this call sets.
                        FnbjChfsCffsWriteModel(_model, _jkdaModel, _fmModel);
                        //是否死亡仅限于产后访视结果中选择
                        if (_model.ycfsw)
                        {
                            _jbModel.ja = true;
                            _jbModel.ja_sj = DateTime.Now;
                            _jbModel.ja_yy = "孕产妇死亡";
                            _jbModel.ycfsw = true;
                            // Re-reads ycfsw_sj from the request. A missing value becomes
                            // DefaultValueForNullDate, which FnbjChfsCffsVal then reports as a
                            // missing death date.
                            _jbModel.ycfsw_sj = string.IsNullOrEmpty(Context.Request["ycfsw_sj"]) ? eroStandComm.DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(Context.Request["ycfsw_sj"]);
                            //提交数据
                            sqlChange.Add(bSjycfjbzl.UpdateSql(_jbModel));
                            //更新基本情况中的死亡情况
                            _jbqkModel.sw_swdd = string.IsNullOrEmpty(Context.Request["ycfsw_dd"]) ? string.Empty : Context.Request["ycfsw_dd"];
                            // The death place and cause on the basic-situation record are copied
                            // straight from the request, and missing values become empty strings.
                            // The registering unit and operator fields all come from Czy.
                            _jbqkModel.sw_yy = string.IsNullOrEmpty(Context.Request["ycfsw_yy"]) ? string.Empty : Context.Request["ycfsw_yy"];
                            _jbqkModel.sw_djczyid = Czy.czyid;
                            _jbqkModel.sw_djczyxm = Czy.xm;
                            _jbqkModel.sw_djdwid = Czy.dwid;
                            _jbqkModel.sw_djdwmc = Czy.mc;
                            _jbqkModel.ja_djczyid = Czy.czyid;
                            _jbqkModel.ja_djczyxm = Czy.xm;
                            _jbqkModel.ja_djdwid = Czy.dwid;
                            _jbqkModel.ja_djdwmc = Czy.mc;
                            _jbqkModel.ja_sw = true;
                            _jbqkModel.ja_yy = "孕产妇死亡";
                            sqlChange.Add(bSjycfjbqk.UpdateSql(_jbqkModel));
                        }
                        //处理预约提醒
                        object _objYyid = JDBGeneral.DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where zt=0 and lb='sj_ycf_chfs_cffs' and dyb='sj_ycf_chfs_cffs' and dybid='" + _model.sjid + "' and ycfid='" + _model.ycfid + "'");
                        bool _isAddYy = true;
                        sj_ycf_yytz _yyModel = new sj_ycf_yytz();
                        if (_objYyid != null)
                        {
                            _yyModel = bSjycfyytz.GetModel(_objYyid.ToString());
                            _yyModel.gxczyxm = Czy.xm;
                            _yyModel.gxrq = System.DateTime.Now;
                            _isAddYy = false;
                        }
                        else
                        {
                            _yyModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            _yyModel.ycfid = _model.ycfid;
                            _yyModel.lb = "sj_ycf_chfs_cffs";
                            _yyModel.lbmc = "孕妇产后访视";
                            _yyModel.dyb = "sj_ycf_chfs_cffs";
                            _yyModel.dybid = _model.sjid;
                            _yyModel.zt = (byte)0;
                            _yyModel.dwid = Czy.dwid;
                            _yyModel.bbh = System.DateTime.Now;
                            _yyModel.cjrq = System.DateTime.Now;
                            _yyModel.cjczyid = Czy.czyid;
                            _yyModel.cjczyxm = Czy.xm;
                            _yyModel.cjjqid = "app";
                            _yyModel.jqid = "app";
                            _yyModel.last_modified = System.DateTime.Now;
                            _yyModel.tb_ysc = true;
                            _isAddYy = true;

                        }
                        // The reminder's check and appointment fields are copied from the visit.
                        // yydwid comes from the raw yy_dd request value, while yydwmc comes from
                        // _model.yy_dd, which FnbjChfsCffsWriteModel sets to Czy.mc.
                        _yyModel.jcrq = _model.fsrq;
                        _yyModel.jcdwid = _model.fsyyid;
                        _yyModel.jcdwmc = _model.fsyy;
                        _yyModel.jcys = _model.fsys;
                        _yyModel.yyrq = _model.yyrq;
                        _yyModel.yyrq_xqi = _model.yy_xqi;
                        _yyModel.yydwid = Context.Request["yy_dd"];
                        _yyModel.yyfz = "1";
                        _yyModel.yydwmc = _model.yy_dd;
                        _yyModel.yyys = _model.yy_ys;
                        _yyModel.xm = _jbModel.xm;
                        _yyModel.lxdh = _jbModel.lxdh;
                        // The notification text joins the name, the default string form of yyrq,
                        // the unit name, lbmc and the doctor. It is rebuilt on every save, so an
                        // existing reminder's text follows the latest visit data.
                        _yyModel.tzlr = _jbModel.xm + "您好,请您于" + _yyModel.yyrq + "前往" + _yyModel.yydwmc + "进行" + _yyModel.lbmc + ",您的预约医生为" + _yyModel.yyys;
                        // _isAddYy is true only when the lookup above found nothing.
                        if (_isAddYy)
                        {
                            sqlChange.Add(bSjycfyytz.AddSql(_yyModel));
                        }
                        else
                        {
                            sqlChange.Add(bSjycfyytz.UpdateSql(_yyModel));
                        }
                        //处理预约随访提醒
                        object _objFscs2 = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs where zt=0 and ycfid='" + _model.ycfid + "'");
                        if (_objFscs2 != null)
                        {
                            // Convert.ToInt16 throws for counts above 32767, and the outer catch
                            // reports it.
                            int _fscs2 = Convert.ToInt16(_objFscs2);
                            // On add, the new visit is not in the table yet, so the count is
                            // reduced by one before the lookup. For example, 3 active rows give
                            // jccs 2 on add and jccs 3 on edit.
                            if (_add && _fscs2 > 0)
                            {
                                _fscs2--;
                            }
                            // Finds the active sj_ycf_yqjc row whose jccs equals the adjusted
                            // count. The number is compared as quoted text.
                            object _objFsqk = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yqjc where zt=0 and ycfid='" + _model.ycfid + "' and jccs='" + _fscs2 + "'");
                            if (_objFsqk != null)
                            {
                                // Takes the first active reminder whose dybid points to that
                                // examination row.
                                object _obj = JDBGeneral.DbHelper.GetSingle("select top 1 sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where dyb='sj_ycf_yqjc' and dybid='" + _objFsqk + "' and ycfid='" + _model.ycfid + "' and zt=0");
                                if (_obj != null)
                                {
                                    sj_ycf_yytz _fsModel = bSjycfyytz.GetModel(_obj.ToString());
                                    if (_fsModel != null)
                                    {
                                        _fsModel.yd = true;
                                        // DateTime.Compare returning 0 or 1 means yyrq is on or
                                        // after fsrq, so yd_yyqn is true. For example, a reminder
                                        // due on the 10th with a visit on the 8th gives true, and
                                        // a visit on the 12th gives false.
                                        if (DateTime.Compare(_fsModel.yyrq, _model.fsrq) > -1)
                                        {
                                            _fsModel.yd_yyqn = true;
                                        }
                                        else
                                        {
                                            _fsModel.yd_yyqn = false;
                                        }
                                        _fsModel.yd_ddsj = _model.fsrq;
                                        _fsModel.yd_dwid = _model.fsyyid;
                                        _fsModel.yd_dwmc = _model.fsyy;
                                        _fsModel.yd_dyb = "sj_ycf_chfs_cffs";
                                        _fsModel.yd_dybid = _model.sjid;
                                        // yd_yydw records whether the visit's dwid equals the unit
                                        // the reminder was booked at.
                                        if (_model.dwid == _fsModel.yydwid)
                                        {
                                            _fsModel.yd_yydw = true;
                                        }
                                        else
                                        {
                                            _fsModel.yd_yydw = false;
                                        }
                                        sqlChange.Add(bSjycfyytz.UpdateSql(_fsModel));
                                    }
                                }
                            }
                        }
                        //写入孕妇档案病程数据
                        string yyrecord = string.Empty;
                        // _yyList stays empty unless gwys is posted and is not the literal "[]".
                        // ParsegGwys fills the list and also builds yyrecord through the ref
                        // parameter.
                        List<dm_ycf_gwys_fsfj> _yyList = new List<dm_ycf_gwys_fsfj>();
                        if (!string.IsNullOrEmpty(Context.Request["gwys"]) && Context.Request["gwys"] != "[]")
                        {
                            _yyList = _AppIndex.ParsegGwys(Context.Request["gwys"], ref yyrecord);
                        }
                        // _yyAdd tells WriteGwycf whether _ycfModel is a new gwycf row.
                        bool _yyAdd = false; ;
                        sj_ycf_gwycf _ycfModel = new sj_ycf_gwycf();
                        // The gwycf steps run only when at least one gwys entry was parsed.
                        if (_yyList.Count > 0)
                        {
                            //查找是否可以是最新的一个
                            object _objYyId = JDBGeneral.DbHelper.GetSingle("select gwycfid from " + _dataBaseName + ".dbo.sj_ycf_gwycf where zt=0 and ja=0 and ycfid='" + _jbModel.ycfid + "' and ja=0");
                            if (_objYyId != null)
                            {
                                _ycfModel = bSjycfgwycf.GetModel(_objYyId.ToString());
                            }
                            else
                            {
                                _yyAdd = true;
                                _ycfModel = new sj_ycf_gwycf();
                                _ycfModel.gwycfid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                _ycfModel.ycfid = _jbModel.ycfid;
                                _ycfModel.bh = _jbModel.ycfbh;
                                _ycfModel.jdrq = System.DateTime.Now;
                                _ycfModel.jdys = _model.fsys;
                                _ycfModel.jdyy = _model.fsyy;
                                // jdyz stores chts as text, jdyz2 stores it as a number, and yzdw
                                // holds the unit text. For example, chts 7 gives "7" and 7.
                                _ycfModel.jdyz = _model.chts.ToString();
                                _ycfModel.jdyz2 = _model.chts;
                                _ycfModel.yzdw = "天";
                                _ycfModel.fzcs = 0;
                                _ycfModel.sfcs = 0;
                                _ycfModel.pfa = (byte)0; ;
                                _ycfModel.pfb = (byte)0;
                                _ycfModel.pfc = (byte)0; ;
                                _ycfModel.pfd = (byte)0;
                                _ycfModel.pfzf = (byte)0;
                                _ycfModel.rgszjb = false;
                                _ycfModel.rgjb = (byte)0;
                                _ycfModel.cl_sheng = false;
                                _ycfModel.cl_shi = false;
                                _ycfModel.cl_xian = false;
                                _ycfModel.cl_xiang = false;
                                _ycfModel.cl_cun = false;
                                _ycfModel.ja = false;
                                _ycfModel.zg = false;
                                _ycfModel.zt = (byte)0;
                                _ycfModel.dwid = Czy.dwid;
                                _ycfModel.bbh = System.DateTime.Now;
                                _ycfModel.cjrq = System.DateTime.Now;
                                _ycfModel.cjczyid = Czy.czyid;
                                _ycfModel.cjczyxm = Czy.xm;
                                _ycfModel.cjjqid = _jbModel.cjjqid;
                                _ycfModel.jqid = _jbModel.jqid;
                                _ycfModel.last_modified = System.DateTime.Now;
                            }
                            // parseListGwys updates yyrecord from the list before WriteGwycf
                            // receives it. WriteGwycf is also given sqlChange, so its statements
                            // join the same transaction.
                            _AppIndex.parseListGwys(_yyList, ref yyrecord);
                            _AppIndex.WriteGwycf(_jbModel, _ycfModel, _yyAdd, yyrecord, _model.chts.ToString(), _model.chts, "天", _model.fsyy, _model.fsyyid, Czy.xm, "产后" + _model.chts + "天", this._yyjb, _yyList, sqlChange);
                            // The base record's gwycf flag is set, and an update for it queued,
                            // only the first time.
                            if (!_jbModel.gwycf)
                            {
                                _jbModel.gwycf = true;
                                sqlChange.Add(bSjycfjbzl.UpdateSql(_jbModel));
                            }
                        }
                        //孕妇评估数据
                        if (_ycfModel != null)
                        {
                            if (!_ycfModel.ja && !string.IsNullOrEmpty(_ycfModel.gwycfid))
                            {
                                string _sjlb = "产后";
                                //产妇点访
                                bool _isAddFz = false;
                                //点访
                                sj_ycf_gwycf_fz _fzModel = new sj_ycf_gwycf_fz();
                                // Looks for an existing active follow-up row for this ycfid, with
                                // rq equal to the visit date and sjmc "产后访视". If none is found, a
                                // new row linked back to the visit through dyb/dybid is built.
                                object _objFz = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_fz where zt=0 and ycfid='" + _model.ycfid + "' and rq='" + _model.fsrq + "' and sjmc='产后访视'");
                                if (_objFz != null)
                                {
                                    _fzModel = bSjycfgwycffz.GetModel(_objFz.ToString());
                                }
                                else
                                {
                                    _fzModel = new sj_ycf_gwycf_fz();
                                    _fzModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                    _fzModel.ycfid = _model.ycfid;
                                    _fzModel.gwycfid = _ycfModel.gwycfid;
                                    _fzModel.zt = (byte)0;
                                    _fzModel.cjrq = System.DateTime.Now;
                                    _fzModel.cjczyxm = Czy.xm;
                                    _fzModel.dyb = "sj_ycf_chfs_cffs";
                                    _fzModel.dybid = _model.sjid;
                                    _isAddFz = true;
                                }
                                // The follow-up row copies the visit date, the day count and the
                                // diagnosis fields. zz takes fszd, fckjc takes cljzd, cl takes
                                // fszd_mx and jcjl takes zd.
                                _fzModel.rq = _model.fsrq;
                                _fzModel.sjlb = _sjlb;
                                _fzModel.sjmc = "产后访视";
                                _fzModel.yz = _model.chts.ToString();
                                // Convert.ToByte throws when chts is below 0 or above 255. For
                                // example, a posted fsrq one day before fmrq gives chts -1, and
                                // the save is reported through the catch.
                                _fzModel.yz2 = System.Convert.ToByte(_model.chts);
                                _fzModel.dwid = Czy.dwid;
                                _fzModel.dwmc = Czy.mc;
                                _fzModel.zzys = _model.fsys;
                                _fzModel.cyry = "";
                                _fzModel.zs = string.Empty;
                                _fzModel.fzjc = string.Empty;
                                _fzModel.zz = _model.fszd;
                                _fzModel.tz = string.Empty;
                                _fzModel.fckjc = _model.cljzd;
                                _fzModel.cl = _model.fszd_mx;
                                _fzModel.jcjl = _model.zd;
                                _fzModel.jqid = "-";
                                if (_isAddFz)
                                {
                                    sqlChange.Add(bSjycfgwycffz.AddSql(_fzModel));
                                }
                                else
                                {
                                    sqlChange.Add(bSjycfgwycffz.UpdateSql(_fzModel));
                                }

                                //写入随访问题数据
                                if (!string.IsNullOrEmpty(Context.Request["jcjl"]))
                                {
                                    bool _isAddJc = false;
                                    sj_ycf_gwycf_fz _jcModel = new sj_ycf_gwycf_fz();
                                    // This lookup goes to the database. Statements queued above
                                    // have not run yet, so a row added in this same call is not
                                    // seen here.
                                    _objFz = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_fz where zt=0 and ycfid='" + _model.ycfid + "' and dyb='sj_ycf_chfs_cffs' and dybid='" + _model.sjid + "'");
                                    if (_objFz != null)
                                    {
                                        _jcModel = bSjycfgwycffz.GetModel(_objFz.ToString());
                                    }
                                    else
                                    {
                                        _jcModel = new sj_ycf_gwycf_fz();
                                        _jcModel.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                        _jcModel.ycfid = _model.ycfid;
                                        _jcModel.gwycfid = _ycfModel.gwycfid;
                                        _jcModel.zt = (byte)0;
                                        _jcModel.cjrq = System.DateTime.Now;
                                        _jcModel.cjczyxm = Czy.xm;
                                        _jcModel.dyb = "sj_ycf_chfs_cffs";
                                        _jcModel.dybid = _model.sjid;
                                        _isAddJc = true;
                                    }
                                    _jcModel.rq = _model.fsrq;
                                    _jcModel.sjlb = _sjlb;
                                    _jcModel.sjmc = "确诊";
                                    _jcModel.yz = _model.chts.ToString();
                                    _jcModel.yz2 = System.Convert.ToByte(_model.chts);
                                    _jcModel.dwid = Czy.dwid;
                                    _jcModel.dwmc = Czy.mc;
                                    _jcModel.zzys = _model.fsys;
                                    _jcModel.cyry = "";
                                    _jcModel.zs = string.Empty;
                                    _jcModel.fzjc = string.Empty;
                                    _jcModel.zz = _model.fszd;
                                    _jcModel.tz = string.Empty;
                                    _jcModel.fckjc = _model.cljzd;
                                    _jcModel.cl = _model.fszd_mx;
                                    _jcModel.jcjl = _model.zd;
                                    _jcModel.jqid = "-";
                                    if (_isAddJc)
                                    {
                                        sqlChange.Add(bSjycfgwycffz.AddSql(_jcModel));
                                    }
                                    else
                                    {
                                        sqlChange.Add(bSjycfgwycffz.UpdateSql(_jcModel));
                                    }
                                }
                            }
                        }
                        //验证访视数据
                        this.strMsg = FnbjChfsCffsVal(_model, _add);
                        if (string.IsNullOrEmpty(this.strMsg))
                        {
                            if (_add)
                            {
                                sqlChange.Add(bSjycfchfscffs.AddSql(_model));
                            }
                            else
                            {
                                sqlChange.Add(bSjycfchfscffs.UpdateSql(_model));
                            }
                            // zlwzl is computed from the filled archive model just before that
                            // model is saved.
                            _jkdaModel.zlwzl = bSjjkdaycfchfs.GetZlwzl(_jkdaModel);
                            if (grid)
                            {
                                sqlChange.Add(bSjjkdaycfchfs.AddSql(_jkdaModel));
                            }
                            else
                            {
                                // An existing archive row is updated only while its sd flag is
                                // false.
                                if (!_jkdaModel.sd)
                                {
                                    sqlChange.Add(bSjjkdaycfchfs.UpdateSql(_jkdaModel));
                                }
                            }
                            // Runs every collected statement in one transaction. This is the only
                            // call in this method that executes sqlChange.
                            JDBGeneral.DbHelper.ExecuteSqlTran(sqlChange);
                            this.strCode = JGeneral.JString._ok;
                            this.strMsg = "数据提交成功";
                        }
                    }
                }
                else
                {
                    this.strMsg = @"当前孕妇还没有分娩信息";
                }
            }
            catch (Exception ex)
            {
                // The exception text passes through ReplaceAll before it is returned.
                this.strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }
            // _json is a class-level buffer; its trailing comma is trimmed before it becomes the
            // data part of the response.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion

        #region 写入产后访视数据
        /// <summary>
        /// Copies request fields onto the visit model _cffs and derives the coded archive fields on
        /// _chfs from them. _fmModel supplies only the delivery date. The class field Param is
        /// reused as scratch space for each multi-value diagnosis field.
        /// </summary>
        private void FnbjChfsCffsWriteModel(sj_ycf_chfs_cffs _cffs, sj_jkda_ycf_chfs _chfs, sj_ycf_ck_fmjl _fmModel)
        {
            // A missing fsrq defaults to the current time. A value that cannot be parsed makes
            // Convert.ToDateTime throw.
            _cffs.fsrq = string.IsNullOrEmpty(Context.Request["fsrq"]) ? System.DateTime.Now : Convert.ToDateTime(Context.Request["fsrq"]);
            // chts is the number of whole days since delivery, with any fraction dropped. For
            // example, delivery on the 1st at 10:00 and a visit on the 8th at 09:00 give 6 days 23
            // hours, so chts is 6.
            TimeSpan _ts = _cffs.fsrq - _fmModel.fmrq;
            int _tsInt = _ts.Days;
            _cffs.chts = _tsInt;
            // A missing number becomes DefaultValueForDecimal, which FnbjChfsCffsVal reports as a
            // missing temperature or blood pressure.
            _cffs.tw = string.IsNullOrEmpty(Context.Request["tw"]) ? eroStandComm.DefaultValue.DefaultValueForDecimal : Convert.ToDecimal(Context.Request["tw"]);
            _cffs.xy1 = string.IsNullOrEmpty(Context.Request["xy1"]) ? eroStandComm.DefaultValue.DefaultValueForDecimal : Convert.ToDecimal(Context.Request["xy1"]);
            _cffs.xy2 = string.IsNullOrEmpty(Context.Request["xy2"]) ? eroStandComm.DefaultValue.DefaultValueForDecimal : Convert.ToDecimal(Context.Request["xy2"]);
            _cffs.rz = string.IsNullOrEmpty(Context.Request["rz"]) ? "" : Context.Request["rz"];
            _cffs.rt = string.IsNullOrEmpty(Context.Request["rt"]) ? "" : Context.Request["rt"];
            _cffs.gg = Context.Request["gg"];
            _cffs.hysk = string.IsNullOrEmpty(Context.Request["hysk"]) ? "" : Context.Request["hysk"];
            _cffs.fbsk = string.IsNullOrEmpty(Context.Request["fbsk"]) ? "" : Context.Request["fbsk"];
            _cffs.gjsk = string.IsNullOrEmpty(Context.Request["gjsk"]) ? "" : Context.Request["gjsk"];
            _cffs.el = string.IsNullOrEmpty(Context.Request["el"]) ? "" : Context.Request["el"];
            _cffs.el_ycqk = Context.Request["el_ycqk"];
            _cffs.els = string.IsNullOrEmpty(Context.Request["els"]) ? "" : Context.Request["els"];
            _cffs.ell = string.IsNullOrEmpty(Context.Request["ell"]) ? "" : Context.Request["ell"];
            _cffs.elx = string.IsNullOrEmpty(Context.Request["elx"]) ? "" : Context.Request["elx"];
            _cffs.db = string.IsNullOrEmpty(Context.Request["db"]) ? "" : Context.Request["db"];
            _cffs.xb = string.IsNullOrEmpty(Context.Request["xb"]) ? "" : Context.Request["xb"];
            //诊断结果
            if (JGeneral.JString.ArrayToParam(Context, "zd", ref Param))
            {
                _cffs.zd = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _cffs.zd = "";
            }
            _cffs.mb = Context.Request["mb"];
            _cffs.rf = string.IsNullOrEmpty(Context.Request["rf"]) ? "" : Context.Request["rf"];
            _cffs.rf_ycqk = Context.Request["rf_ycqk"];
            _cffs.zg = string.IsNullOrEmpty(Context.Request["zg"]) ? "" : Context.Request["zg"];
            _cffs.zg_ycqk = Context.Request["zg_ycqk"];
            _cffs.sk_ycqk = Context.Request["sk_ycqk"];
            _cffs.qt = Context.Request["qt"];
            if (JGeneral.JString.ArrayToParam(Context, "fszd", ref Param))
            {
                _cffs.fszd = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _cffs.fszd = "";
            }
            _cffs.tsqk = Context.Request["tsqk"];
            _cffs.xj = Context.Request["xj"];
            _cffs.gw_ybxlzk = Context.Request["gw_ybxlzk"];
            _cffs.gw_ybjkzk = Context.Request["gw_ybjkzk"];
            _cffs.fsfl_ycqk = Context.Request["fsfl_ycqk"];
            _cffs.cljzd = Context.Request["cljzd"];
            dm_dwdm _dwModel = new dm_dwdm();
            dm_dw_rydm _ryModel = new dm_dw_rydm();
            // When fsyy is posted but GetModel finds no unit, fsyyid and fsyy keep whatever the
            // model already held. On edit that is the stored unit.
            if (!string.IsNullOrEmpty(Context.Request["fsyy"]))
            {
                _dwModel = bDmdwdm.GetModel(Context.Request["fsyy"]);
                if (_dwModel != null)
                {
                    _cffs.fsyyid = _dwModel.dwid;
                    _cffs.fsyy = _dwModel.mc;
                }
            }
            else
            {
                _cffs.fsyyid = Czy.dwid;
                _cffs.fsyy = Czy.mc;
            }
            // The doctor is looked up by the posted id, and only the name is kept. Without an id,
            // Czy.xm is used.
            if (!string.IsNullOrEmpty(Context.Request["fsys"]))
            {
                _ryModel = bDmdwrydm.GetModel(Context.Request["fsys"]);
                if (_ryModel != null)
                {
                    _cffs.fsys = _ryModel.xm;
                }
            }
            else
            {
                _cffs.fsys = Czy.xm;
            }
            _cffs.gw = true;
            if (JGeneral.JString.ArrayToParam(Context, "fszd_mx", ref Param))
            {
                _cffs.fszd_mx = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _cffs.fszd_mx = "";
            }
            if (JGeneral.JString.ArrayToParam(Context, "bjzd", ref Param))
            {
                _cffs.bjzd = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _cffs.bjzd = "";
            }
            // The appointment is always set to one month from now at Czy's unit with Czy's name.
            // yy_xqi is the English day name from DayOfWeek, such as "Monday".
            _cffs.yyrq = System.DateTime.Now.AddMonths(1);
            _cffs.yy_dd = Czy.mc;
            _cffs.yy_xqi = _cffs.yyrq.DayOfWeek.ToString();
            _cffs.yy_ys = Czy.xm;
            // Referral fields are kept only when zz equals the fixed code value; otherwise all of
            // them are cleared.
            if (Context.Request["zz"] == "0000000000000187")
            {
                _cffs.zz = true;
                _cffs.zz_ks = Context.Request["zz_ks"];
                _cffs.zz_yy = Context.Request["zz_yy"];
                _cffs.zz_yymc = Context.Request["zz_yymc"];
            }
            else
            {
                _cffs.zz = false;
                _cffs.zz_ks = string.Empty;
                _cffs.zz_yy = string.Empty;
                _cffs.zz_yymc = string.Empty;
            }
            // The death fields follow the same rule as the referral fields. A missing death date
            // stays DefaultValueForNullDate, so validation can report it.
            if (Context.Request["ycfsw"] == "0000000000000187")
            {
                _cffs.ycfsw = true;
                _cffs.ycfsw_sj = string.IsNullOrEmpty(Context.Request["ycfsw_sj"]) ? eroStandComm.DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(Context.Request["ycfsw_sj"]);
                _cffs.ycfsw_dd = string.IsNullOrEmpty(Context.Request["ycfsw_dd"]) ? "" : Context.Request["ycfsw_dd"];
                _cffs.ycfsw_yy = string.IsNullOrEmpty(Context.Request["ycfsw_yy"]) ? "" : Context.Request["ycfsw_yy"];
            }
            else
            {
                _cffs.ycfsw = false;
                _cffs.ycfsw_sj = eroStandComm.DefaultValue.DefaultValueForNullDate;
                _cffs.ycfsw_dd = string.Empty;
                _cffs.ycfsw_yy = string.Empty;
            }
            //重新组织健康档案里的访视数据
            //此处重新组织访视实体的目的在于，产后访视数据提交也可以更新孕产妇的访视记录
            _chfs.rq = _cffs.fsrq;
            // The archive copy takes the date, temperature and general-condition fields directly.
            _chfs.tw = _cffs.tw;
            _chfs.ybjkzk = _cffs.gw_ybjkzk;
            _chfs.ybxlzk = _cffs.gw_ybxlzk;
            // Blood pressure is copied only when it was entered and is positive. Convert.ToInt32
            // rounds to the nearest even integer, so 120.5 becomes 120 and 121.5 becomes 122.
            if (_cffs.xy1 != eroStandComm.DefaultValue.DefaultValueForDecimal && _cffs.xy1 > 0)
            {
                _chfs.xy1 = (decimal)Convert.ToInt32(_cffs.xy1);
            }
            if (_cffs.xy2 != eroStandComm.DefaultValue.DefaultValueForDecimal && _cffs.xy2 > 0)
            {
                _chfs.xy2 = (decimal)Convert.ToInt32(_cffs.xy2);
            }
            // Each exam field is coded "1" for the normal text; anything else becomes "2|" plus
            // the abnormal-detail field. For example, rf "丰满" gives "1", and any other value gives
            // "2|" followed by rf_ycqk.
            if (_cffs.rf == "丰满")
            {
                _chfs.rf = "1";
            }
            else
            {
                _chfs.rf = "2|" + _cffs.rf_ycqk;
            }
            //恶露
            if (_cffs.el == "未见异常")
            {
                _chfs.el = "1";
            }
            else
            {
                _chfs.el = "2|" + _cffs.el_ycqk;
            }
            //子宫
            if (_cffs.zg == "未见异常")
            {
                _chfs.zg = "1";
            }
            else
            {
                _chfs.zg = "2|" + _cffs.zg_ycqk;
            }
            //伤口
            if (_cffs.sk_ycqk == "未见异常")
            {
                _chfs.sk = "1";
            }
            else
            {
                _chfs.sk = "2|" + _cffs.sk_ycqk;
            }
            _chfs.qt = _cffs.qt;
            _chfs.fl = "未见异常";
            //健康指导
            string _bjzd = string.Empty;
            // The guidance codes 1 to 5 are added when the matching text appears anywhere in bjzd.
            // They are joined with a backtick and the last one is trimmed. For example, text
            // containing "心理" and "营养" gives "2`3".
            if (_cffs.bjzd.ToString().IndexOf("个人卫生") > -1)
            {
                _bjzd += @"1`";
            }
            if (_cffs.bjzd.ToString().IndexOf("心理") > -1)
            {
                _bjzd += @"2`";
            }
            if (_cffs.bjzd.ToString().IndexOf("营养") > -1)
            {
                _bjzd += @"3`";
            }
            if (_cffs.bjzd.ToString().IndexOf("母乳喂养") > -1)
            {
                _bjzd += @"4`";
            }
            if (_cffs.bjzd.ToString().IndexOf("新生儿护理与喂养") > -1)
            {
                _bjzd += @"5`";
            }
            _chfs.bjzd = _bjzd.TrimEnd('`');
            // A referral gives archive zz "2" with the department and hospital. Without one, zz is
            // "1", and zz_jsks and zz_yy are left as they were.
            if (_cffs.zz == true)
            {
                _chfs.zz = "2";
                _chfs.zz_jsks = _cffs.zz_ks;
                _chfs.zz_yy = _cffs.zz_yy;
            }
            else
            {
                _chfs.zz = "1";
            }
            _chfs.yyrq = _cffs.yyrq;
            _chfs.fsdwid = _cffs.fsyyid;
            _chfs.fsdwmc = _cffs.fsyy;
            _chfs.fsys = _cffs.fsys;
        }
        #endregion

        #region 验证数据
        /// <summary>
        /// Collects error messages with no separators and returns an empty string when the visit is
        /// valid. _b is the add flag, and it selects between the duplicate and delivery checks and
        /// the edit-rights and duplicate checks.
        /// </summary>
        private string FnbjChfsCffsVal(sj_ycf_chfs_cffs _cffs, bool _b)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Compares against the null-date and null-decimal defaults that FnbjChfsCffsWriteModel
            // uses for missing input.
            if (_cffs.fsrq == eroStandComm.DefaultValue.DefaultValueForNullDate)
            {
                sb.Append("访视日期不能为空");
            }
            if (_cffs.tw == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sb.Append("体温不能为空!");
            }
            if (_cffs.xy1 == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sb.Append("舒张压不能为空!");
            }
            if (_cffs.xy2 == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sb.Append("收缩压不能为空!");
            }
            // Rejects a visit date later than the current time.
            if (DateTime.Compare(System.DateTime.Now, _cffs.fsrq) < 0)
            {
                sb.Append("访视日期不能大于当前日期");
            }
            // When an appointment date is set, it must not be earlier than the visit date; an
            // equal date passes.
            if (_cffs.yyrq != eroStandComm.DefaultValue.DefaultValueForNullDate)
            {
                if (_cffs.fsrq > _cffs.yyrq)
                {
                    sb.Append("预约日期必须大于访视日期!");
                }
            }
            // A death flag requires the date, place and cause. Each missing item adds its own
            // message.
            if (_cffs.ycfsw)
            {
                if (_cffs.ycfsw_sj == eroStandComm.DefaultValue.DefaultValueForNullDate)
                {
                    sb.Append("孕产妇死亡,死亡日期必须填写!");
                }
                if (string.IsNullOrEmpty(_cffs.ycfsw_dd))
                {
                    sb.Append("孕产妇死亡,死亡地点必须填写!");
                }
                if (string.IsNullOrEmpty(_cffs.ycfsw_yy))
                {
                    sb.Append("孕产妇死亡,死亡原因必须填写!");
                }
            }
            if (_cffs.yyrq == eroStandComm.DefaultValue.DefaultValueForNullDate && !string.IsNullOrEmpty(_cffs.yy_ys))
            {
                sb.Append("有预约医生,预约日期不能为空!");
            }
            //添加时
            if (_b)
            {
                // On add, any active visit for the same ycfid on the same fsrq counts as a
                // duplicate.
                object _objCffs = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs where zt=0 and ycfid='" + _cffs.ycfid + "' and fsrq='" + _cffs.fsrq + "'");
                if (_objCffs != null)
                {
                    sb.Append(_cffs.fsrq.ToString("yyyy-MM-dd") + "已有访视数据");
                }
                //检测产妇是否已经分娩
                _objCffs = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_ck_fmjl where ycfid='" + _cffs.ycfid + "' and zt=0");
                if (_objCffs == null)
                {
                    sb.Append("当前孕妇还没有分娩不能提交访视资料");
                }
            }
            else
            {
                //检查是否有编辑权限
                if (_cffs.dwid != Czy.dwid && _cffs.fsyyid != Czy.dwid)
                {
                    if (!JDBGeneral.JImportData.CheckGxdw(Czy.czyid, _cffs.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, true))
                    {
                        if (!DataEditCheck(_cffs.ycfid, false))
                        {
                            sb.Append("非本单位(辖区)数据不能操作");
                        }
                    }
                }
                //修改时
                object _objCffs = JDBGeneral.DbHelper.GetSingle("select sjid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs where zt=0 and ycfid='" + _cffs.ycfid + "' and fsrq='" + _cffs.fsrq + "' and sjid<>'" + _cffs.sjid + "'");
                if (_objCffs != null)
                {
                    sb.Append(_cffs.fsrq.ToString("yyyy-MM-dd") + "已有访视数据");
                }
            }
            return sb.ToString();
        }
        #endregion
    }
}

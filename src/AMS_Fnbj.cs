/*
 * Serves mobile-app requests against the Fnbj database. It saves and reads the record in
 * sj_yqgl_jbzl, changes a user's password, phone number or avatar, and serves check-up charts,
 * push-message lists, check-up images and handbook data. Most public methods read inputs from the
 * HttpContext given to the constructor, run SQL text or dbll model calls, append JSON and return
 * it through JString.AppCallBackCode or CallBackCode together with the strCode and strMsg fields.
 * strCode stays "300" unless the success path sets it, and exception messages become strMsg.
 * Inserting a new record also starts worker threads that queue operator tips and SMS rows, gated
 * by settings read in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Text;
using System.Web;
using System.Threading;
using System.Runtime.Serialization;
using eroStandComm;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using db;
using AppPublic;
using NPinyin;

namespace AppMobile
{
    /// <summary>
    /// Handles one HttpContext per instance. The response fields (strCode, strMsg, _json) and the
    /// paging fields are instance state, so a second call on the same instance starts from whatever
    /// the first one left behind.
    /// </summary>
    public class AMS_Fnbj
    {
        /// <summary>
        /// Holds the most recently started worker thread. YqglJbzlSave starts two threads in a row
        /// and overwrites this field, so only the second remains reachable here.
        /// </summary>
        Thread _tsThread;
        /// <summary>
        /// Created with no arguments. Its dqid, dwid, czyid and xm are the sender and creator
        /// values that AppPushYqgl and GsmInsert write into tips and SMS rows.
        /// </summary>
        loginCzy Czy = new db.loginCzy();
        private static string Param = string.Empty;
        private HttpContext Context = null;
        /// <summary>
        /// Failure code returned whenever a method ends without reaching its success assignment,
        /// including after a caught exception.
        /// </summary>
        private string strCode = "300";
        private string strMsg = string.Empty;
        /// <summary>
        /// Shared JSON buffer used by the methods that do not declare their own local _json. Every
        /// object is appended followed by a comma, and the trailing comma is trimmed when the
        /// response is built.
        /// </summary>
        private StringBuilder _json = new StringBuilder();
        private string _sjly = "fnbj";
        private string _ywxt = "fnbj";
        /// <summary>
        /// Database name prefixed to table names in the chart queries of FnbjFzjlLineCharts.
        /// </summary>
        private string _dataBaseName = JDBGeneral.DbHelper._DataBaseFnbj;
        /// <summary>
        /// Region id taken from the xzdqid app setting, with a literal fallback in the constructor.
        /// Its leading characters are compared with record region ids to set the hk_* flags and to
        /// pick the managing unit.
        /// </summary>
        private string _configDqid = string.Empty;
        private bool _ts = false;
        /// <summary>
        /// Paging defaults. _size and _index are overwritten from the request's size and index when
        /// those are given, and _eindex is derived from them in the search methods.
        /// </summary>
        private int _size = 15;
        private int _index = 0;
        private int _eindex = 0;
        /// <summary>
        /// Flag passed to AppLogin.SystemPushMsg by the worker-thread push methods. It is read once
        /// from setting "0204_039" for the configured region.
        /// </summary>
        private bool _lkts = false;
        private bool _ts_hkz = false;///台账统计户口地提示
        private bool _ts_jtzz = false;///台账统计家庭统计提示

        /// <summary>
        /// Reads the region id and three settings once per instance. The two address-notification
        /// flags become true only when the stored value is exactly "True" or "true". Any other
        /// spelling, such as "TRUE", leaves them false, and then no household-address or
        /// home-address tips are produced.
        /// </summary>
        public AMS_Fnbj(HttpContext _c)
        {
            Context = _c;
            _configDqid = string.IsNullOrEmpty(ConfigurationSettings.AppSettings["xzdqid"]) ?
                "530100" : ConfigurationSettings.AppSettings["xzdqid"];
            _lkts = dbll.bDmxtsz.GetBoolDqz("0204_039", _configDqid);
            dm_xtsz xt_hkz = dbll.bDmxtsz.GetModel("0204_036", _configDqid);
            dm_xtsz xt_jtzz = dbll.bDmxtsz.GetModel("0204_037", _configDqid);
            if (xt_hkz.dqz == "True" || xt_hkz.dqz == "true")
            {
                _ts_hkz = true;
            }
            if (xt_jtzz.dqz == "True" || xt_jtzz.dqz == "true")
            {
                _ts_jtzz = true;
            }
        }

        #region 孕妇基本资料
        /// <summary>
        /// Inserts or updates the sj_yqgl_jbzl row for the request and returns its id as
        /// {"sfid":...}. The _tj flag picks insert (true) or update (false). The method fills the
        /// model from the request, derives age, gestational week, address flags and managing unit,
        /// then validates. It writes only when strMsg is still empty at that point, then links the
        /// calling app user. For inserts it also starts the push and SMS threads and queues tips
        /// for operators. Any validation message that is set blocks the save.
        /// </summary>
        public string YqglJbzlSave()
        {
            string _sfid = string.Empty;
            try
            {
                sj_yqgl_jbzl _model = new sj_yqgl_jbzl();
                // True means a new row will be added. It becomes false when the request names an
                // existing ycfid, or when an unmanaged open row with the same sfz_hm is found
                // below.
                bool _tj = true;

                if (!string.IsNullOrEmpty(Context.Request["ycfid"]))
                {
                    _tj = false;
                }
                // Cleared so that leftover text from an earlier call on this instance cannot block
                // the save check further down.
                strMsg = string.Empty;

                dm_xzdq _xzdq = new dm_xzdq();

                if (_tj)
                {
                    // Without a ycfid, the code first looks for an open sj_ycf_jbzl row (zt=0,
                    // ja=0) with the same sfz_hm. If one exists, the new row reuses that ycfid,
                    // dwid and creator and is marked sjzd "YCFAPP", so both tables share the id.
                    // This path stays an insert.
                    object _ycfid_o = JDBGeneral.DbHelper.GetSingle("select ycfid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl where sfz_hm='" + SqlText(Context.Request["sfz_hm"]) + "' and zt=0 and ja=0");
                    if (_ycfid_o != null)
                    {
                        sj_ycf_jbzl _ycf = dbll.bSjycfjbzl.GetModel(_ycfid_o.ToString());

                        _model.ycfid = _ycfid_o.ToString();
                        _model.dwid = _ycf.dwid;
                        _model.cjrq = System.DateTime.Now;
                        _model.cjczyxm = _ycf.cjczyxm;
                        _model.cjczyid = _ycf.cjczyid;
                        // The code is a 12-character timestamp plus 8 random characters. The
                        // format uses "hh", the 12-hour field, so the hour repeats for morning and
                        // afternoon times.
                        _model.jdm = System.DateTime.Now.ToString("yyMMddhhmmss") + JGeneral.JString.GetRandom(8);
                        _model.zt = 0;
                        _model.gwyq = false;
                        _model.sjzd = "YCFAPP";
                    }
                    else
                    {
                        // Next fallback: an open sj_yqgl_jbzl row with this sfz_hm that has not
                        // been terminated (gl_zz=0). A managed row keeps _tj true and sets a
                        // message. An unmanaged row is reloaded and switched to an update.
                        object _ycfid_o2 = JDBGeneral.DbHelper.GetSingle("select ycfid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where sfz_hm='" + SqlText(Context.Request["sfz_hm"]) + "' and zt=0 and gl_zz=0");
                        if (_ycfid_o2 != null)
                        {
                            _model = dbll.bSjyqgljbzl.GetModel(_ycfid_o2.ToString());
                            if (_model.gl)
                            {
                                // This message does not survive. _tj stays true, so the
                                // duplicate-ID check further down finds this same row and replaces
                                // strMsg with its own message. The gl check in the validation
                                // chain would also fire. Either way the save is skipped.
                                strMsg = "当前孕妇已有未终止管理的孕情信息";
                            }
                            else
                            {
                                // The row id is recorded as the updater, with a fixed updater
                                // name, because the change comes from the app rather than an
                                // operator.
                                _model.gxczyid = _model.ycfid;
                                _model.gxczyxm = "孕妇修改";
                                _model.gxrq = System.DateTime.Now;
                                _tj = false;
                            }
                        }
                        else
                        {
                            _model = new sj_yqgl_jbzl();
                            // No matching row anywhere, so a fresh id comes from GetTableid over
                            // 10 random characters. Unit and creator ids are fixed literals.
                            _model.ycfid = JDBGeneral.JImportData.GetTableid(JGeneral.JString.GetRandom(10));
                            _model.dwid = "000000";
                            _model.cjrq = System.DateTime.Now;
                            _model.cjczyxm = "孕妇建档";
                            _model.cjczyid = "000000";
                            _model.jdm = System.DateTime.Now.ToString("yyMMddhhmmss") + JGeneral.JString.GetRandom(8);
                            _model.zt = 0;
                            _model.gwyq = false;
                            _tj = true;
                        }
                    }
                }
                else
                {
                    // An explicit ycfid always means update. If GetModel gives no model, the next
                    // line throws and the outer catch returns the exception text.
                    _model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                    _model.gxczyid = _model.ycfid;
                    _model.gxczyxm = "孕妇修改";
                    _model.gxrq = System.DateTime.Now;
                }

                if (!string.IsNullOrEmpty(Context.Request["sfz_hm"]))
                {
                    _model.sfz_hm = Context.Request["sfz_hm"];
                }
                else
                {
                    // A missing ID number is replaced by "WZJ", a yyMMdd stamp and 9 random
                    // characters. That makes the later non-empty sfz_hm check pass, and the
                    // duplicate check then runs against this generated value.
                    _model.sfz_hm = "WZJ" + System.DateTime.Now.ToString("yyMMdd") + JGeneral.JString.GetRandom(9);
                }

                _model.xm = Context.Request["mc"];

                // Without csrq the age keeps whatever the model already held, and the later check
                // rejects anything under 13.
                if (!string.IsNullOrEmpty(Context.Request["csrq"]))
                {
                    _model.csrq = Convert.ToDateTime(Context.Request["csrq"]);

                    DateTime _nTime = System.DateTime.Now;
                    // Age in whole years. If the years differ by 30 but the birthday falls later
                    // in the year than today, csrq is after now minus 30 years, so _nl drops to
                    // 29. A birth date in the future gives a negative value, and Convert.ToByte
                    // then throws OverflowException, which the outer catch turns into strMsg.
                    int _nl = _nTime.Year - _model.csrq.Year;

                    if (_model.csrq > _nTime.AddYears(-_nl))
                    {
                        _nl--;
                    }
                    _model.nl = Convert.ToByte(_nl);
                }
                
                _model.lxdh = Context.Request["lxdh"];

                if (!string.IsNullOrEmpty(Context.Request["mcyj"]))
                {
                    _model.mcyj = Convert.ToDateTime(Context.Request["mcyj"]);
                    // The expected date is 280 days after the mcyj date.
                    _model.ycq = _model.mcyj.AddDays(280);
                    // Days between now and mcyj, as an absolute value so a future date counts the
                    // same as a past one. Example: 100 days gives yz "14+2" (100/7 = 14, 100%7 =
                    // 2) and yz2 = 14. Above 1785 days, yz2 exceeds 255 and Convert.ToByte throws.
                    int _tsTJ = Math.Abs((System.DateTime.Now - _model.mcyj).Days);
                    _model.yz = _tsTJ / 7 + "+" + _tsTJ % 7;
                    _model.yz2 = Convert.ToByte(_tsTJ / 7);
                }
                _xzdq = new dm_xzdq();

                // All seven hk_* flags are cleared before being recomputed, so a changed address
                // on update cannot leave stale flags. Matching the first two characters of the
                // configured id sets hk_bsheng; also matching four sets hk_bshi; otherwise
                // hk_wsheng is set. Example with config "112233": "112299" sets hk_bsheng and
                // hk_bshi, "119900" sets only hk_bsheng, "220000" sets hk_wsheng.
                if (!string.IsNullOrEmpty(Context.Request["hkdz_xzdqid"]))
                {
                    _model.hk_gw = false;
                    _model.hk_wsheng = false;
                    _model.hk_bsheng = false;
                    _model.hk_bshi = false;
                    _model.hk_bxian = false;
                    _model.hk_bxiang = false;
                    _model.hk_bcun = false;
                    _xzdq = dbll.bDmxzdq.GetModel(Context.Request["hkdz_xzdqid"]);
                    // When the region lookup finds nothing, hkdz_dqid keeps its previous value
                    // (null on a fresh model). The Substring calls in the managing-unit block then
                    // throw, and that exception is swallowed there.
                    if (_xzdq != null)
                    {
                        _model.hkdz_dqid = _xzdq.dqid;
                        _model.hkdz_dqfhmc = Context.Request["hkdz_dqfhmc"];
                        if (_model.hkdz_dqid.Substring(0, 2) == _configDqid.Substring(0, 2))
                        {
                            _model.hk_bsheng = true;
                            if (_model.hkdz_dqid.Substring(0, 4) == _configDqid.Substring(0, 4)) _model.hk_bshi = true;
                        }
                        else
                            _model.hk_wsheng = true;
                        // The literal id "000001" sets hk_gw in addition to the prefix flags
                        // already chosen above.
                        if (_model.hkdz_dqid == "000001") _model.hk_gw = true;
                    }
                }
                else
                {
                    // With no household region given, the configured id is stored and the hk_*
                    // flags stay cleared.
                    _model.hkdz_dqid = _configDqid;
                }
                _model.hkdz_mx = Context.Request["hkdz_mx"];

                // Same lookup as the household address, but no prefix flags are derived for the
                // home address.
                if (!string.IsNullOrEmpty(Context.Request["jtzz_xzdqid"]))
                {
                    _xzdq = dbll.bDmxzdq.GetModel(Context.Request["jtzz_xzdqid"]);
                    if (_xzdq != null)
                    {
                        _model.jtzz_dqid = _xzdq.dqid;
                        _model.jtzz_dqfhmc = Context.Request["jtzz_dqfhmc"];
                    }
                }
                else
                {
                    _model.jtzz_dqid = _configDqid;
                }
                _model.jtzz_mx = Context.Request["jtzz_mx"];

                // qr, gl_zz and jd are reset on every save. gl is reset only on insert, so an
                // update keeps the managed state that the validation chain checks.
                _model.qr = false;
                if (_tj) _model.gl = false;
                _model.gl_zz = false;
                _model.jd = false;
                _model.img = Context.Request["imgUrl"];

                // Picks a 9-character local region id (_dqid_sj) to find the managing unit. The
                // home address is preferred when its first 4 characters match the configured id
                // and it is 9 long. Otherwise the household address is used under the same test. A
                // local address of any other length sets a message that blocks the save. Example:
                // config "112233", home "1122xxxxx" (9 characters) uses the home id. Home "112200"
                // with household "1122yyyyy" uses the household id.
                string _dwdm = string.Empty;
                string _dqid_sj = string.Empty;
                try
                {
                    if (_model.jtzz_dqid.Substring(0, 4) == _configDqid.Substring(0, 4))
                    {
                        if (_model.jtzz_dqid.Length == 9)
                        {
                            _dqid_sj = _model.jtzz_dqid;
                        }
                        else
                        {
                            // The home address is local but not 9 characters long, so the
                            // household address is tried. If that is not local either, the
                            // home-address message is set.
                            if (_model.hkdz_dqid.Substring(0, 4) == _configDqid.Substring(0, 4))
                            {
                                if (_model.hkdz_dqid.Length == 9)
                                {
                                    _dqid_sj = _model.hkdz_dqid;
                                }
                                else
                                {
                                    strMsg = "户口地址为本地必须选择到乡镇！";
                                }
                            }
                            else
                            {
                                strMsg = "家庭住址为本地必须选择到乡镇！";
                            }
                        }
                    }
                    else
                    {
                        // The home address is not local, so only a local household address counts.
                        // If neither address is local, no message is set and _dqid_sj stays empty.
                        if (_model.hkdz_dqid.Substring(0, 4) == _configDqid.Substring(0, 4))
                        {
                            if (_model.hkdz_dqid.Length == 9)
                            {
                                _dqid_sj = _model.hkdz_dqid;
                            }
                            else
                            {
                                strMsg = "户口地址为本地必须选择到乡镇！";
                            }
                        }
                    }
                }
                catch (Exception _ef)
                {

                }

                if (!string.IsNullOrEmpty(_dqid_sj))
                {
                    // Looks up the unit bound to this region in dm_xzdq_pqyy with category
                    // pqyylb=8. A missing mapping or unit clears gldw and gldwid rather than
                    // keeping old values.
                    object _glyy_o = JDBGeneral.DbHelper.GetSingle("select dwid from " + JDBGeneral.DbHelper._DataBaseDm
                      + ".dbo.dm_xzdq_pqyy where pqyylb=8 and xzdqid='" + SqlText(_dqid_sj) + "'");
                    if (_glyy_o != null)
                    {
                        dm_dwdm _gldw = dbll.bDmdwdm.GetModel(_glyy_o.ToString());
                        if (_gldw != null)
                        {
                            _model.gldw = _gldw.mc;
                            _model.gldwid = _gldw.dwid;
                        }
                        else
                        {
                            _model.gldw = string.Empty;
                            _model.gldwid = string.Empty;
                        }
                    }
                    else
                    {
                        _model.gldw = string.Empty;
                        _model.gldwid = string.Empty;
                    }
                }

                // Only the first failing check in this chain sets its message, and it replaces any
                // address message set above. Age under 13 also catches a missing csrq, and
                // DefaultValueForNullDate serves as the marker for an unset mcyj.
                if (string.IsNullOrEmpty(_model.xm))
                {
                    strMsg = "姓名不能为空";
                }
                else if (string.IsNullOrEmpty(_model.sfz_hm))
                {
                    strMsg = "身份证号码不能为空";
                }
                else if (_model.nl < 13)
                {
                    strMsg = "年龄不能小于13岁";
                }
                else if (string.IsNullOrEmpty(_model.lxdh))
                {
                    strMsg = "联系电话不能为空";
                }
                else if (_model.mcyj == DefaultValue.DefaultValueForNullDate)
                {
                    strMsg = "末次月经不能为空";
                }
                else if (string.IsNullOrEmpty(_model.jtzz_dqid))
                {
                    strMsg = "家庭住址不能为空";
                }
                else if (string.IsNullOrEmpty(_model.hkdz_dqid))
                {
                    strMsg = "户口住址不能为空";
                }
                else if (_model.gl)
                {
                    strMsg = "已管理数据不能修改";
                }

                // Rejects an sfz_hm already used by another open (gl_zz=0) row. On insert, any
                // such row counts. On update, the row being saved is excluded by ycfid. The
                // message names the holder's xm and overwrites any earlier message.
                if (_tj)
                {
                    object _szgrxm = JDBGeneral.DbHelper.GetSingle("select xm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where sfz_hm='" + SqlText(_model.sfz_hm) + "' and gl_zz=0");
                    if (_szgrxm != null)
                    {
                        strMsg = "当前身份证已由" + _szgrxm.ToString() + "建立孕情台帐,请通过身份证号码进行绑定";
                    }
                }
                else
                {
                    object _szgrxm = JDBGeneral.DbHelper.GetSingle("select xm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where sfz_hm='" + SqlText(_model.sfz_hm) + "' and gl_zz=0 and ycfid<>'" + SqlText(_model.ycfid) + "'");
                    if (_szgrxm != null)
                    {
                        strMsg = "当前身份证已由" + _szgrxm.ToString() + "建立孕情台帐,请通过身份证号码进行绑定";
                    }
                }

                // Nothing is written unless every rule above left strMsg empty.
                if (string.IsNullOrEmpty(strMsg))
                {
                    dm_app_user_mx _usermx = new dm_app_user_mx();
                    // The app user from the request may be absent. The record is still saved, but
                    // no user link or bd flag is written.
                    dm_app_user _user = dbll.bDmappuser.GetModel(Context.Request["userid"]);
                    if (_tj)
                    {
                        dbll.bSjyqgljbzl.Add(_model);
                        if (_user != null)
                        {
                            // On insert, the user's most recent active "ycf" link (ordered by
                            // last_modified descending) is repointed to the new row. If the user
                            // has no such link, a new one is added.
                            object _sfmx = JDBGeneral.DbHelper.GetSingle("select top 1 mxid from " + JDBGeneral.DbHelper._DataBaseDm
                                + ".dbo.dm_app_user_mx where userid='" + SqlText(_user.userid) + "' and ywlx='ycf' and zt=0 order by last_modified desc");
                            if (_sfmx != null)
                            {
                                _usermx = dbll.bDmappusermx.GetModel(_sfmx.ToString());
                                if (_usermx != null)
                                {
                                    _usermx.sfid = _model.ycfid;
                                    dbll.bDmappusermx.Update(_usermx);
                                }
                                else
                                {
                                    _usermx.mxid = JDBGeneral.JImportData.GetTableid(JGeneral.JString.GetRandom(10));
                                    _usermx.userid = _user.userid;
                                    _usermx.ywlx = "ycf";
                                    _usermx.sfid = _model.ycfid;
                                    _usermx.ty = false;
                                    _usermx.zt = 0;
                                    _usermx.last_modified = System.DateTime.Now;
                                    dbll.bDmappusermx.Add(_usermx);
                                }
                            }
                            else
                            {
                                _usermx.mxid = JDBGeneral.JImportData.GetTableid(JGeneral.JString.GetRandom(10));
                                _usermx.userid = _user.userid;
                                _usermx.ywlx = "ycf";
                                _usermx.sfid = _model.ycfid;
                                _usermx.ty = false;
                                _usermx.zt = 0;
                                _usermx.last_modified = System.DateTime.Now;
                                dbll.bDmappusermx.Add(_usermx);
                            }
                        }
                    }
                    else
                    {
                        //更新基本孕情
                        dbll.bSjyqgljbzl.Update(_model);
                        if (_user != null)
                        {
                            // On update, the link is found by the record id instead of by the
                            // user, and it is reassigned to the requesting user. A link is created
                            // if none exists.
                            object _sfmx = JDBGeneral.DbHelper.GetSingle("select mxid from " + JDBGeneral.DbHelper._DataBaseDm
                                + ".dbo.dm_app_user_mx where sfid='" + SqlText(_model.ycfid) + "' and zt=0");
                            if (_sfmx == null)
                            {
                                _usermx.mxid = JDBGeneral.JImportData.GetTableid(JGeneral.JString.GetRandom(10));
                                _usermx.userid = _user.userid;
                                _usermx.ywlx = "ycf";
                                _usermx.sfid = _model.ycfid;
                                _usermx.ty = false;
                                _usermx.zt = 0;
                                _usermx.last_modified = System.DateTime.Now;
                                dbll.bDmappusermx.Add(_usermx);
                            }
                            else
                            {
                                _usermx = dbll.bDmappusermx.GetModel(_sfmx.ToString());
                                _usermx.userid = _user.userid;
                                _usermx.ywlx = "ycf";
                                _usermx.sfid = _model.ycfid;
                                _usermx.ty = false;
                                _usermx.zt = 0;
                                _usermx.last_modified = System.DateTime.Now;
                                dbll.bDmappusermx.Update(_usermx);
                            }
                        }
                    }

                    if (_user != null)
                    {
                        // Marks the app user with bd = true after either path has linked the
                        // record.
                        _user.bd = true;
                        dbll.bDmappuser.Update(_user);
                    }
                    _sfid = _model.ycfid;

                    // The trailing comma is removed in the return statement, giving
                    // {"sfid":"..."}.
                    _json.AppendFormat("{{\"sfid\":\"{0}\"}},", _model.ycfid);

                    strCode = JGeneral.JString._ok;
                    strMsg = "数据提交成功";
                    // Everything from here on runs after the row is written. Exceptions are
                    // swallowed, so notification failures never change the success response.
                    try
                    {
                        if (_tj)
                        {
                            objYqzl _yq = new objYqzl();
                            _yq.hkdz_dqid = _model.hkdz_dqid;
                            _yq.jtzz_dqid = _model.jtzz_dqid;
                            _yq.dyb = "sj_yqgl_jbzl";
                            _yq.dybid = _model.ycfid;
                            _yq.name = "早期孕情";

                            // Runs on a separate thread so the request does not wait for the push.
                            // The objYqzl carries only region ids, table name, row id and display
                            // name, and AppPushYqgl reads nothing else from the request.
                            _tsThread = new Thread(new ParameterizedThreadStart(AppPushYqgl));
                            _tsThread.Start(_yq);

                            objYqGms _gzyq = new objYqGms();
                            _gzyq.dyb = "sj_yqgl_jbzl";
                            _gzyq.dybid = _model.ycfid;
                            _gzyq.lbmc = "建档提醒";
                            _gzyq.xm = _model.xm;
                            _gzyq.lxdh = _model.lxdh;
                            _gzyq.mcyj = _model.mcyj;
                            _gzyq.rq = _model.cjrq;
                            // The current whole-week count tells GsmInsert how far the row is from
                            // its week thresholds when it schedules reminder SMS rows.
                            _gzyq.dqyz = _model.yz2;

                            _tsThread = new Thread(new ParameterizedThreadStart(GsmInsert));
                            _tsThread.Start(_gzyq);
                        }
                        string _zsxz = string.Empty;
                        // Local notifications happen only on insert, and only when CheckDqid
                        // accepts the two addresses against the configured id. It returns through
                        // _zsxz the region whose operators are queried next.
                        if (_tj && JGeneral.JString.CheckDqid(_configDqid, _model.hkdz_dqid, _model.jtzz_dqid, ref _zsxz))
                        {
                            try
                            {
                                ArrayList _tslist = new ArrayList();
                                DataTable _czydt_sh = new DataTable();
                                List<objTsxx> _objTslist = new List<objTsxx>();
                                // Operators returned for the shortened region and role "05001"
                                // each get a push object and a tips row. The tips rows are
                                // collected as SQL text to be run together in one transaction
                                // later.
                                if (dbll.bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(_zsxz), "05001", ref _czydt_sh))
                                {
                                    foreach (DataRow _dr in _czydt_sh.Rows)
                                    {
                                        objTsxx _obj = new objTsxx();
                                        _obj.tslx = "zd";
                                        _obj.jsdx = "czy";
                                        _obj.dyb = "sj_yqgl_jbzl";
                                        _obj.dybid = _model.ycfid;
                                        _obj.czyid = _dr["czyid"].ToString();
                                        _obj.xxlx = "tc";
                                        _obj.xxlx_url = "";
                                        _obj.cdid = "1001";
                                        _obj.title = "早期孕情通知";
                                        _obj.xx = "您辖区内有新的早期孕情产生,请及时管理";
                                        _obj.xxlx_xz_yymc = string.Empty;
                                        _obj.xxlx_xz_tkbt = string.Empty;
                                        _obj.xxlx_xz_xzdz = string.Empty;
                                        _obj.xxlx_xz_tkbt = string.Empty;
                                        _objTslist.Add(_obj);

                                        sj_ycf_tips _tips = new sj_ycf_tips();
                                        _tips.sjid = JImportData.GetTableid("00000000000");
                                        _tips.sjmc = "待管理孕情";
                                        _tips.lb = "fnbj_tips";
                                        _tips.sjjb = 0;
                                        _tips.dyb = "sj_yqgl_jbzl";
                                        _tips.dybid = _model.ycfid;
                                        _tips.send_czyid = "00000000000";
                                        _tips.send_czyxm = "系统推送";
                                        _tips.send_lr = "您辖区内有新的孕情产生,请及时管理";
                                        _tips.send_rq = System.DateTime.Now;
                                        _tips.js_czyid = _dr["czyid"].ToString();
                                        _tips.js_czyxm = _dr["xm"].ToString();
                                        _tips.js = false;
                                        _tips.zt = 0;
                                        _tips.last_modified = System.DateTime.Now;
                                        // AddSql only produces SQL text here. Nothing reaches the
                                        // database until ExecuteSqlTran runs the whole list.
                                        _tslist.Add(dbll.bSjycftips.AddSql(_tips));
                                    }
                                    // Sends the push objects gathered so far, passing true as the
                                    // second argument instead of the _lkts setting.
                                    AppLogin.SystemPushMsg(_objTslist, true);
                                }
                                string _hkxz = string.Empty;
                                string _jzxz = string.Empty;
                                bool _hkts = false;
                                bool _jzts = false;
                                // A second check, this time against the first 6 characters of the
                                // configured id. It returns separate yes/no flags and regions for
                                // the household address (_hkts/_hkxz) and the home address
                                // (_jzts/_jzxz).
                                JGeneral.JString.CheckDqid(_configDqid.Substring(0, 6), _model.hkdz_dqid, _model.jtzz_dqid, ref _hkts, ref _hkxz, ref _jzts, ref _jzxz);
                                // Household-address tips need both CheckDqid's flag and the
                                // _ts_hkz setting. Operators are queried with the extra "8"
                                // argument, and the message text is suffixed with the
                                // household-address marker.
                                if (_hkts && _ts_hkz)
                                {
                                    DataTable _czydt_hk = new DataTable();
                                    if (dbll.bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(_hkxz), "8", "05001", ref _czydt_hk))
                                    {
                                        foreach (DataRow _dr in _czydt_hk.Rows)
                                        {
                                            objTsxx _obj = new objTsxx();
                                            _obj.tslx = "zd";
                                            _obj.jsdx = "czy";
                                            _obj.dyb = "sj_yqgl_jbzl";
                                            _obj.dybid = _model.ycfid;
                                            _obj.czyid = _dr["czyid"].ToString();
                                            _obj.xxlx = "tc";
                                            _obj.xxlx_url = "";
                                            _obj.cdid = "1001";
                                            _obj.title = "早期孕情通知";
                                            _obj.xx = "您辖区内有新的早期孕情产生(户口地),请及时管理";
                                            _obj.xxlx_xz_yymc = string.Empty;
                                            _obj.xxlx_xz_tkbt = string.Empty;
                                            _obj.xxlx_xz_xzdz = string.Empty;
                                            _obj.xxlx_xz_tkbt = string.Empty;
                                            _objTslist.Add(_obj);

                                            sj_ycf_tips _tips = new sj_ycf_tips();
                                            _tips.sjid = JImportData.GetTableid("00000000000");
                                            _tips.sjmc = "待管理孕情";
                                            _tips.lb = "fnbj_tips";
                                            _tips.sjjb = 0;
                                            _tips.dyb = "sj_yqgl_jbzl";
                                            _tips.dybid = _model.ycfid;
                                            _tips.send_czyid = "00000000000";
                                            _tips.send_czyxm = "系统推送";
                                            _tips.send_lr = "您辖区内有新的孕情产生(户口地),请及时管理";
                                            _tips.send_rq = System.DateTime.Now;
                                            _tips.js_czyid = _dr["czyid"].ToString();
                                            _tips.js_czyxm = _dr["xm"].ToString();
                                            _tips.js = false;
                                            _tips.zt = 0;
                                            _tips.last_modified = System.DateTime.Now;
                                            _tslist.Add(dbll.bSjycftips.AddSql(_tips));
                                        }
                                    }
                                }
                                // The home-address branch mirrors the household one, gated by
                                // _jzts and the _ts_jtzz setting, with its own text suffix.
                                if (_jzts && _ts_jtzz)
                                {
                                    DataTable _czydt_jz = new DataTable();
                                    if (dbll.bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(_jzxz), "8", "05001", ref _czydt_jz))
                                    {
                                        foreach (DataRow _dr in _czydt_jz.Rows)
                                        {
                                            objTsxx _obj = new objTsxx();
                                            _obj.tslx = "zd";
                                            _obj.jsdx = "czy";
                                            _obj.dyb = "sj_yqgl_jbzl";
                                            _obj.dybid = _model.ycfid;
                                            _obj.czyid = _dr["czyid"].ToString();
                                            _obj.xxlx = "tc";
                                            _obj.xxlx_url = "";
                                            _obj.cdid = "1001";
                                            _obj.title = "早期孕情通知";
                                            _obj.xx = "您辖区内有新的早期孕情产生(现住地址),请及时管理";
                                            _obj.xxlx_xz_yymc = string.Empty;
                                            _obj.xxlx_xz_tkbt = string.Empty;
                                            _obj.xxlx_xz_xzdz = string.Empty;
                                            _obj.xxlx_xz_tkbt = string.Empty;
                                            _objTslist.Add(_obj);

                                            sj_ycf_tips _tips = new sj_ycf_tips();
                                            _tips.sjid = JImportData.GetTableid("00000000000");
                                            _tips.sjmc = "待管理孕情";
                                            _tips.lb = "fnbj_tips";
                                            _tips.sjjb = 0;
                                            _tips.dyb = "sj_yqgl_jbzl";
                                            _tips.dybid = _model.ycfid;
                                            _tips.send_czyid = "00000000000";
                                            _tips.send_czyxm = "系统推送";
                                            _tips.send_lr = "您辖区内有新的孕情产生(现住地址),请及时管理";
                                            _tips.send_rq = System.DateTime.Now;
                                            _tips.js_czyid = _dr["czyid"].ToString();
                                            _tips.js_czyxm = _dr["xm"].ToString();
                                            _tips.js = false;
                                            _tips.zt = 0;
                                            _tips.last_modified = System.DateTime.Now;
                                            _tslist.Add(dbll.bSjycftips.AddSql(_tips));
                                        }
                                    }
                                }
                                // Every tips row from the three loops is written in one
                                // ExecuteSqlTran batch. An empty list skips the call.
                                if (_tslist.Count > 0)
                                {
                                    JDBGeneral.DbHelper.ExecuteSqlTran(_tslist);
                                }
                            }
                            catch (Exception _e)
                            {
                            }
                        }
                    }
                    catch (Exception _e)
                    {

                    }
                }
            }
            catch (Exception _e)
            {
                // Any uncaught exception in the save path ends here, so strCode keeps its failure
                // value and the cleaned exception text is returned.
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            // Each object was appended with a trailing comma, and TrimEnd removes the last one. On
            // failure the data part is whatever was appended before the exception, usually
            // nothing.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Returns one record as a single-element JSON array. sj_yqgl_jbzl is preferred. If that
        /// has no row for the id, sj_ycf_jbzl is mapped onto the same keys. If neither exists, the
        /// array is empty but the success code and message are still returned.
        /// </summary>
        public string YqglJbzlRead()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                sj_yqgl_jbzl _model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                sj_ycf_jbzl _ycfModel = dbll.bSjycfjbzl.GetModel(Context.Request["ycfid"]);

                if (_model != null)
                {
                    _json.Append(JGeneral.JString.ModelToJson("ycfid", _model.ycfid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("xm", _model.xm, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("lxdh", _model.lxdh, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("sfz_hm", _model.sfz_hm, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_dqfhmc", _model.hkdz_dqfhmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_mx", _model.hkdz_mx, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_xzdqid", _model.hkdz_dqid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_dqfhmc", _model.jtzz_dqfhmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_xzdqid", _model.jtzz_dqid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_mx", _model.jtzz_mx, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("mcyj", JGeneral.JString.DefulteValue(_model.mcyj), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("csrq", JGeneral.JString.DefulteValue(_model.csrq), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr", JGeneral.JString.DefulteValue(_model.qr), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr_dwmc", _model.qr_dwmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr_ys", _model.qr_ys, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl", JGeneral.JString.DefulteValue(_model.gl), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gldw", _model.gldw, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("glys", _model.glys, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zz", JGeneral.JString.DefulteValue(_model.gl_zz), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzrq", JGeneral.JString.DefulteValue(_model.gl_zz_rq), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzyy", _model.gl_zz_yy, "text"));
                }
                else if (_ycfModel != null)
                {
                    _json.Append(JGeneral.JString.ModelToJson("ycfid", _ycfModel.ycfid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("xm", _ycfModel.xm, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("lxdh", _ycfModel.lxdh, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("sfz_hm", _ycfModel.sfz_hm, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_dqfhmc", _ycfModel.hkdz_dqfhmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_mx", _ycfModel.hkdz_mx, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("hkdz_xzdqid", _ycfModel.hkdz_dqid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_dqfhmc", _ycfModel.jtzz_dqfhmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_xzdqid", _ycfModel.jtzz_dqid, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("jtzz_mx", _ycfModel.jtzz_mx, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("mcyj", JGeneral.JString.DefulteValue(_ycfModel.mcyj), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("csrq", JGeneral.JString.DefulteValue(_ycfModel.csrq), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr", JGeneral.JString.DefulteValue(true), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr_dwmc", _ycfModel.jdyy, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("qr_ys",_ycfModel.jdys, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl", JGeneral.JString.DefulteValue(true), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gldw", _ycfModel.gsdwmc, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("glys", string.Empty, "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zz", JGeneral.JString.DefulteValue(_ycfModel.ja), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzrq", JGeneral.JString.DefulteValue(_ycfModel.ja_sj), "text"));
                    _json.Append(JGeneral.JString.ModelToJson("gl_zzyy", _ycfModel.ja_yy, "text"));
                }
                
                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
                 "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// Replaces the img field of an existing sj_yqgl_jbzl row and stamps a fixed updater. If
        /// the id is not found, nothing is written and the response carries the default failure
        /// code with an empty message.
        /// </summary>
        public string TxImgSave()
        {
            string _sfid = string.Empty;
            try
            {
                sj_yqgl_jbzl _model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);

                if (_model != null)
                {
                    _model.img = Context.Request["img"];
                    _model.gxrq = System.DateTime.Now;
                    _model.gxczyxm = "用户上传头像";
                    _model.gxczyid = "000000";
                    dbll.bSjyqgljbzl.Update(_model);

                    strCode = JGeneral.JString._ok;
                    strMsg = "头像上传成功!";
                }
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Stores the new password from mm as DES-encrypted hex using DefaultValue.const_deskey,
        /// the same key AMS_updatePhone decrypts with. Success uses the literal code "200" rather
        /// than JString._ok.
        /// </summary>
        public string AMS_updatePassword()
        {
            try
            {
                string _userid = Context.Request["userid"];

                dm_app_user _user = dbll.bDmappuser.GetModel(_userid);

                string _mm = Context.Request["mm"];
                if (_user != null)
                {
                    _user.mm = JGeneral.EncryDec.encDESEncryptStrToHex(_mm, DefaultValue.const_deskey);
                    dbll.bDmappuser.Update(_user);
                    strCode = "200";
                    strMsg = "密码更新成功";
                }
                else
                {
                    strMsg = "没有找到对应的数据";
                }
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "", "");
        }

        /// <summary>
        /// Builds growth-chart data for one record. Three SELECT statements go in one batch, so the
        /// DataSet holds three tables in this order: the "ggbz" standard curve joined to this
        /// record's ckjc_gg, the "fwbz" curve joined to ckjc_fw, and the record's own exam rows
        /// ordered by jccs.
        /// </summary>
        public string FnbjFzjlLineCharts()
        {
            try
            {
                string _ycfid = SqlText(Context.Request["ycfid"]);
                StringBuilder _sql = new StringBuilder();
                // The LEFT JOIN keeps every standard-curve week (bz.yz). Weeks with no active exam
                // (zt=0) for this record get a null measurement, so the chart has all curve points
                // and sparse exam points.
                _sql.Append("select bz.yz,th10,th50,th90,yqjc.ckjc_gg from " + DbHelper._DataBaseFnbj
                    + ".dbo.bz_ycf_yq_bzz bz left join " + _dataBaseName + ".dbo.sj_ycf_yqjc yqjc "
                    + "on bz.yz=yqjc.yz2 and yqjc.zt=0 and yqjc.ycfid='" + _ycfid
                    + "' where lb='ggbz';");

                _sql.Append("select bz.yz,th10,th50,th90,yqjc.ckjc_fw from " + DbHelper._DataBaseFnbj
                    + ".dbo.bz_ycf_yq_bzz bz left join " + _dataBaseName + ".dbo.sj_ycf_yqjc yqjc "
                    + "on bz.yz=yqjc.yz2 and yqjc.zt=0 and yqjc.ycfid='" + _ycfid
                    + "' where lb='fwbz';");

                // Blood pressure is returned as one "xy1/xy2" string, and rq is formatted with SQL
                // style 23, a yyyy-mm-dd date.
                _sql.Append("select jccs,convert(varchar,rq,23) as rq,yz,ckjc_fw,ckjc_gg,tgjc_tz,convert(varchar,tgjc_xy1)+'/' "
                    + "+convert(varchar,tgjc_xy2) as xy from " + _dataBaseName
                    + ".dbo.sj_ycf_yqjc where zt=0 and ycfid='" + _ycfid + "' order by jccs asc");

                // Default chart range. The highest recorded yz2 replaces it whenever GetSingle
                // returns a non-null object.
                string _tsTJ = "30";
                object _szTj = DbHelper.GetSingle("select MAX(yz2) from " + _dataBaseName
                    + ".dbo.sj_ycf_yqjc where ycfid='" + _ycfid + "' and zt=0");
                if (_szTj != null)
                {
                    _tsTJ = _szTj.ToString();
                }

                DataSet _ds = DbHelper.Query(_sql.ToString());
                _ds.Dispose();

                // Output shape: {"yz":..., "gg":[...], "fw":[...], "list":[...]}. The table index
                // order must stay in step with the order of the three statements appended above.
                _json.AppendFormat("{{\"yz\":\"{0}\",\"gg\":{1},\"fw\":{2},\"list\":{3}}},",
                    _tsTJ, "[" + JString.DataTableToJson(_ds.Tables[0]) + "]",
                    "[" + JString.DataTableToJson(_ds.Tables[1]) + "]",
                    "[" + JString.DataTableToJson(_ds.Tables[2]) + "]");

                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Pages through sj_tsxx for one app user. Paging follows the same index rule as
        /// getYcfjcBySearch: index -1 means the first page, otherwise index is treated as the count
        /// of rows already shown. Example: index 20, size 15 gives rows 21 to 35 (_index 21,
        /// _eindex 35). With no index sent, the field's 0 gives rows 1 to 15.
        /// </summary>
        public string AppTsxxSearch()
        {
            try
            {
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }

                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index++;
                }

                StringBuilder _where = new StringBuilder();
                // Only active (zt=0), unread (yd=0) messages are listed, and only those whose tssj
                // is at least 7 days in the past.
                _where.Append(" and zt=0 and yd=0 and tssj<=DATEADD(DAY,-7,GETDATE())");

                if (!string.IsNullOrEmpty(Context.Request["userid"]))
                {
                    // Quotes in this fragment are doubled, and the request values pass through
                    // SqlText twice. This matches the doubled quoting used in every text handed to
                    // JGetDataSet in this class (_zd, _table and this where clause). jsrid must
                    // equal the sfid of the user's active link for the requested ywlx.
                    _where.Append(" and jsrid=(select sfid from "+JDBGeneral.DbHelper._DataBaseDm+".dbo.dm_app_user_mx where zt=0 and userid=''" + SqlText(SqlText(Context.Request["userid"])) + "'' and ywlx=''" + SqlText(SqlText(Context.Request["ywlx"])) + "'')");
                }
                // Three report table names in dyb are mapped to short codes and display names. Any
                // other dyb is returned unchanged with an empty name.
                string _zd = " sjid,title,xx,convert(varchar,tssj,23) as tssj,dybid,jsrid,jsr_cid,xxlx,xxlx_id,xxlx_url,xxlx_xz_xzdz,case when dyb=''rz_bb_gwtz'' then ''gwtz'' when dyb=''rz_bb_gwgl'' then ''gwbb'' when dyb=''rz_bb_gwfxb'' then ''gwfxb'' else dyb end as dyb,case when dyb=''rz_bb_gwtz'' then ''高危台帐统计'' when dyb=''rz_bb_gwgl'' then ''高危管理统计'' when dyb=''rz_bb_gwfxb'' then ''高危指标统计'' else '''' end as name ";
                string _table = JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_tsxx ";

                // sjid is the key column, and rows come out newest first by last_modified.
                DataSet _ds = JDBGeneral.JImportData.JGetDataSet("sjid", _table, _zd, _index, _eindex, "last_modified", "desc", _where.ToString());

                _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));

                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Returns only the jdm of the record, as {"jdm":...}. An unknown id still returns success
        /// with empty data.
        /// </summary>
        public string YqglGetJdm()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                sj_yqgl_jbzl _model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);

                if (_model != null)
                {
                    _json.AppendFormat("{{\"jdm\":\"{0}\"}},", _model.jdm);
                }

                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
                 _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Marks one push message as read, with the read time and the model string sent by the
        /// client. An unknown sjid still reports success.
        /// </summary>
        public string TsxxYd()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                sj_tsxx _model = dbll.bSjtsxx.GetModel(Context.Request["sjid"]);

                if (_model != null)
                {
                    _model.yd = true;
                    _model.ydsj = System.DateTime.Now;
                    _model.yd_model = Context.Request["model"];
                    JDBGeneral.DbHelper.ExecuteSql(dbll.bSjtsxx.UpdateSql(_model));
                }

                strCode = JGeneral.JString._ok;
                strMsg = "阅读成功！";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
            _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Changes the user's mobile number in three checks, in order. First, the sent mm must
        /// equal the decrypted stored password. Second, dhhm1 must equal the current lxdh_sj.
        /// Third, a dm_yzm row must exist for the new number dhhm2 with the given yzm and a dqsj
        /// not yet passed. Only then is lxdh_sj replaced. An unknown userid throws at the
        /// decryption step, and the exception text becomes the message.
        /// </summary>
        public string AMS_updatePhone()
        {
            try
            {
                string _userid = Context.Request["userid"];

                dm_app_user _user = dbll.bDmappuser.GetModel(_userid);

                string _sjh1 = Context.Request["dhhm1"];
                string _sjh2 = Context.Request["dhhm2"];
                string _mm = Context.Request["mm"];
                string _yzm = Context.Request["yzm"];

                // The user is loaded a second time. The checks use this copy, while the update
                // below is written through _user.
                dm_app_user _moe = dbll.bDmappuser.GetModel(_userid);
                if (_mm == JGeneral.EncryDec.endDESDecryptStrFromHex(_moe.mm, DefaultValue.const_deskey))
                {
                    if (_sjh1 == _moe.lxdh_sj)
                    {
                        object _sj = DbHelper.GetSingle("select * from " + DbHelper._DataBaseDm + ".dbo.dm_yzm where yhdm='" + SqlText(_sjh2) + "' and yzm='" + SqlText(_yzm) + "' and dqsj>='" + System.DateTime.Now + "'");
                        if (_sj != null)
                        {
                            _user.lxdh_sj = _sjh2;
                            dbll.bDmappuser.Update(_user);
                            strCode = "200";
                            strMsg = "电话号码更新成功！";
                        }
                        else
                        {
                            strMsg = "验证码错误!";
                        }
                    }
                    else
                    {
                        strMsg = "原电话号码错误";
                    }
                }
                else
                {
                    strMsg = "密码不正确";
                }

            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "", "");
        }

        /// <summary>
        /// Finds the record id linked to the app user (active "ycf" link), takes the sfz_hm from
        /// sj_ycf_jbzl or, failing that, sj_yqgl_jbzl, and lists every record with that ID number
        /// from both tables. If neither lookup gives a model, _sfzhm stays empty and is still
        /// passed to the query.
        /// </summary>
        public string YqglYqxxRead()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                string _ycfid = string.Empty;
                string _sfzhm = string.Empty;
                object _ycf_o = DbHelper.GetSingle("select sfid from " + DbHelper._DataBaseDm
                    + ".dbo.dm_app_user_mx where userid='" + SqlText(Context.Request["userid"])
                    + "' and zt=0 and ywlx='ycf'");
                if (_ycf_o != null)
                {
                    _ycfid = _ycf_o.ToString();
                }

                sj_ycf_jbzl _ycf = dbll.bSjycfjbzl.GetModel(_ycfid);
                if (_ycf != null)
                {
                    _sfzhm = _ycf.sfz_hm;
                }
                else
                {
                    sj_yqgl_jbzl _yqyy = dbll.bSjyqgljbzl.GetModel(_ycfid);
                    if (_yqyy != null)
                    {
                        _sfzhm = _yqyy.sfz_hm;
                    }
                }


                _json.Append(getYcfMsgBySfzhm(_sfzhm));

                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", 
                "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// Returns both kinds of record for one ID number as a single JSON list. The UNION ALL
        /// keeps rows from both tables, and a person with both records appears twice with different
        /// dalx labels.
        /// </summary>
        private string getYcfMsgBySfzhm(string _sfzhm)
        {
            StringBuilder _sql = new StringBuilder();
            _sql.Append(" select* from (");
            _sql.Append(" select");
            // The CASE is tested in order, so a terminated row (gl_zz=1) reports the terminated
            // status even when gl=1. Rows without img get the default image path, and jdys falls
            // back to cjczyxm when glys is null.
            _sql.Append(" ycfid, xm, cjrq, sfz_hm, CONVERT(varchar, ycq,23) as ycq,'孕情档案' as dalx,case when gl_zz = 1 then '终止管理' when gl = 1 then '在管' when gl = 0 then '待管' end as dazt,case when img is null then '../images/tx.png' else img end as url,gwyq as gw,lxdh,isnull(glys,cjczyxm) as jdys");
            _sql.Append(" from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where zt = 0 and jd = 0 and sfz_hm = '" + SqlText(_sfzhm) + "'");
            _sql.Append(" union all");
            _sql.Append(" select");
            // In this second half, jdrq sits in the cjrq position, because a UNION takes its
            // column names from the first SELECT. The outer ORDER BY a.cjrq therefore sorts both
            // kinds of record by their creation or jdrq dates together. Status is based on ja
            // alone.
            _sql.Append(" ycfid, xm, jdrq, sfz_hm,CONVERT(varchar, ycq, 23) as ycq,'围产保健' as dalx,case when ja = 1 then '已结案' else '在管' end as dazt,case when bz is null then '../images/tx.png' else bz end as url,gwycf as gw,lxdh,jdys");
            _sql.Append(" from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl where zt = 0 and sfz_hm = '" + SqlText(_sfzhm) + "'");
            _sql.Append(" ) a order by a.cjrq desc");

            DataTable _dt = JDBGeneral.DbHelper.Query(_sql.ToString()).Tables[0];
            _dt.Dispose();
            return JGeneral.JString.DataTableToJson(_dt);
        }

        /// <summary>
        /// Terminates management of one record: sets gl_zz with date, reason (from bz) and the
        /// user's name, then deactivates (ty=1) every "ycf" link pointing at the record. An unknown
        /// userid throws at _user.xm before anything is written, and the exception text becomes the
        /// message.
        /// </summary>
        public string YqglJbzlZzgl()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                sj_yqgl_jbzl _model = dbll.bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                dm_app_user _user = dbll.bDmappuser.GetModel(Context.Request["userid"]);

                if (_model != null)
                {
                    _model.gl_zz = true;
                    _model.gl_zz_rq = System.DateTime.Now;
                    _model.gl_zz_yy = Context.Request["bz"];
                    _model.gl_zz_zzr = _user.xm;
                    _model.gxczyid = _user.userid;
                    _model.gxczyxm = "孕产妇终止孕情";
                    _model.gxrq = System.DateTime.Now;

                    dbll.bSjyqgljbzl.Update(_model);

                    // The UPDATE is run through GetSingle. Its returned value is ignored, and the
                    // statement is only executed for its effect.
                    DbHelper.GetSingle("update " + DbHelper._DataBaseDm
                        + ".dbo.dm_app_user_mx set ty=1 where sfid='" + SqlText(_model.ycfid)
                        + "' and ywlx='ycf'");

                    strCode = JGeneral.JString._ok;
                    strMsg = "终止孕情成功";
                }
                else
                    strMsg = "未找到该孕产妇";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
                "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// Pages through the follow-up and postnatal records of one ycfid, gathered from four Jkda
        /// tables into one derived table a, with dybid as the key and newest rq first. Paging
        /// follows the same rule as AppTsxxSearch, e.g. index -1 with size 15 gives rows 1 to 15.
        /// </summary>
        public string getYcfjcBySearch()
        {
            try
            {
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }

                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index++;
                }

                string _zd = string.Empty;
                string _table = string.Empty;

                DataSet _ds = new DataSet();

                _zd = " * ";

                // UNION, not UNION ALL, so identical rows across the four selects collapse into
                // one. Each row carries the source table name (dyb) and a fixed display name
                // (dybmc) so the client can open the right form. The quotes and nested SqlText
                // calls are doubled like the other JGetDataSet inputs.
                _table = @" (select ''sj_jkda_ycf_sfb1'' as dyb,''第1次产前随访'' as dybmc,sjid as dybid,
                         convert(varchar,tbrq,23) as rq from "+DbHelper._DataBaseJkda+@".dbo.sj_jkda_ycf_sfb1
                        where ycfid = ''" + SqlText(SqlText(Context.Request["ycfid"])) + @"'' and zt = 0
                         union select ''sj_jkda_ycf_sfb2'' as dyb,
                         ''第2~5次产前随访'' as dybmc,sjid as dybid,convert(varchar,rq,23) as rq from " + DbHelper._DataBaseJkda + @".dbo.sj_jkda_ycf_sfb2
                        where ycfid = ''" + SqlText(SqlText(Context.Request["ycfid"])) + @"'' and zt = 0
                         union select ''sj_jkda_ycf_chfs'' as dyb,
                         ''产后访视'' as dybmc,sjid as dybid,convert(varchar,rq,23) as rq from " + DbHelper._DataBaseJkda + @".dbo.sj_jkda_ycf_chfs
                        where ycfid = ''" + SqlText(SqlText(Context.Request["ycfid"])) + @"'' and zt = 0
                         union select ''sj_jkda_ycf_jc42'' as dyb,
                         ''产后42天检查'' as dybmc,sjid as dybid,convert(varchar,rq,23) as rq from " + DbHelper._DataBaseJkda + @".dbo.sj_jkda_ycf_jc42
                        where ycfid = ''" + SqlText(SqlText(Context.Request["ycfid"])) + @"'' and zt = 0) as a ";
                _ds = JDBGeneral.JImportData.JGetDataSet("dybid", _table, _zd, _index, _eindex, "rq", "desc", " ");
                _ds.Dispose();
                _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));

                strCode = JGeneral.JString._ok;
                strMsg = "数据提交成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Adds an image row for an exam form. The ycfid must have an active sj_jkda_ycf_dasy row,
        /// whose grid is copied onto the image. Otherwise nothing is written and the message is
        /// set. The record id doubles as the creator id, and the new sjid is returned.
        /// </summary>
        public string JcImgSave()
        {
            try
            {
                sj_jkda_img _model = new sj_jkda_img();

                object _grid_o = JDBGeneral.DbHelper.GetSingle("select grid from " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_dasy where ycfid='" + SqlText(Context.Request["ycfid"]) + "' and zt=0");
                if (_grid_o != null)
                {
                    _model.grid = _grid_o.ToString();
                    _model.ycfid = Context.Request["ycfid"];
                    _model.dyb = Context.Request["dyb"];
                    _model.dybmc = Context.Request["dybmc"];
                    _model.dybid = Context.Request["dybid"];
                    _model.zt = 0;
                    _model.cjrq = System.DateTime.Now;
                    _model.cjczyid = Context.Request["ycfid"];
                    _model.cjczyxm = "孕产妇";
                    _model.sjid = JDBGeneral.JImportData.GetTableid("000000");
                    _model.imglx = Context.Request["imglx"];
                    _model.url = Context.Request["img"];

                    JDBGeneral.DbHelper.ExecuteSql(dbll.bSjjkdaimg.AddSql(_model));

                    _json.AppendFormat("{{\"sjid\":\"{0}\"}},", _model.sjid);

                    strCode = JGeneral.JString._ok;
                    strMsg = "图片上传成功！";
                }
                else
                {
                    strMsg = "数据错误";
                }
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Lists the active images of one form (dybid), oldest first by cjrq, as {"src","lx","id"}
        /// objects. A missing dybid returns the failure code. A dybid with no images returns an
        /// empty array with success.
        /// </summary>
        public string JcxmRead()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                if (!string.IsNullOrEmpty(Context.Request["dybid"]))
                {
                    DataTable _dt = JDBGeneral.DbHelper.Query("select url,imglx,sjid from " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo.sj_jkda_img where zt=0 and dybid='" + SqlText(Context.Request["dybid"]) + "' order by cjrq").Tables[0];
                    if (_dt != null)
                    {
                        for (int i = 0; i < _dt.Rows.Count; i++)
                        {
                            _json.AppendFormat("{{\"src\":\"{0}\",\"lx\":\"{1}\",\"id\":\"{2}\"}},",
                                _dt.Rows[i]["url"], _dt.Rows[i]["imglx"], _dt.Rows[i]["sjid"]);
                        }
                    }
                    strCode = JGeneral.JString._ok;
                    strMsg = "数据获取成功";
                }
                else
                {
                    strMsg = "数据有误";
                }
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
        "[" + _json.ToString().TrimEnd(',') + "]");

        }

        /// <summary>
        /// Deletes the image row outright by sjid instead of flagging zt. The DELETE goes through
        /// GetSingle, and success is reported without checking that a row existed.
        /// </summary>
        public string JcImgDelete()
        {
            StringBuilder _json = new StringBuilder();

            try
            {
                if (!string.IsNullOrEmpty(Context.Request["sjid"]))
                {
                    JDBGeneral.DbHelper.GetSingle("delete from " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo.sj_jkda_img where sjid='" + SqlText(Context.Request["sjid"]) + "'");
                    strCode = JGeneral.JString._ok;
                    strMsg = "照片删除成功";
                }
                else
                {
                    strMsg = "数据有误";
                }
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data",
        "[" + _json.ToString().TrimEnd(',') + "]");
        }
        #endregion

        #region 公共方法
        [DataContract]
        class objYqzl
        {
            [DataMember]
            public string hkdz_dqid { get; set; }

            [DataMember]
            public string jtzz_dqid { get; set; }

            [DataMember]
            public string dyb { get; set; }

            [DataMember]
            public string dybid { get; set; }

            [DataMember]
            public string name { get; set; }
        }

        [DataContract]
        class objYqGms
        {
            [DataMember]
            public string lbmc { get; set; }

            [DataMember]
            public string dyb { get; set; }

            [DataMember]
            public string dybid { get; set; }

            [DataMember]
            public string xm { get; set; }

            [DataMember]
            public string lxdh { get; set; }

            [DataMember]
            public DateTime mcyj { get; set; }

            [DataMember]
            public DateTime rq { get; set; }

            [DataMember]
            public byte dqyz { get; set; }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal. Example: a'b
        /// becomes a''b. Null is passed through unchanged, and when SqlText is applied twice, a'b
        /// becomes a''''b.
        /// </summary>
        private static string SqlText(string _value)
        {
            return _value == null ? null : _value.Replace("'", "''");
        }

        /// <summary>  
        /// 用于推送信息至相应的APP用户 
        /// </summary>
        private void AppPushYqgl(object _objYq)
        {
            // Runs on its own thread with no try/catch of its own. CheckDqid here compares against
            // the first 4 characters of Czy.dqid rather than the configured id. Tips rows are
            // written in one transaction before the push objects are sent with the _lkts flag, so
            // a failing transaction prevents the push.
            objYqzl _yq = (objYqzl)_objYq;
            string _hkdz = _yq.hkdz_dqid;
            string _jtzz = _yq.jtzz_dqid;
            string _dyb = _yq.dyb;
            string _dybid = _yq.dybid;
            string _name = _yq.name;
            List<objTsxx> _objTslist = new List<objTsxx>();
            ArrayList _tslist = new ArrayList();

            string _hkxz = string.Empty;
            string _jzxz = string.Empty;
            bool _hkts = false;
            bool _jzts = false;
            JGeneral.JString.CheckDqid(Czy.dqid.Substring(0, 4), _hkdz, _jtzz, ref _hkts, ref _hkxz, ref _jzts, ref _jzxz);
            if (_hkts && _ts_hkz)
            {
                DataTable _czydt_hk = new DataTable();
                // Same operator query and row layout as in YqglJbzlSave. The title and text are
                // built from _name, and the sender fields come from Czy instead of fixed literals.
                if (dbll.bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(_hkxz), "8", "05001", ref _czydt_hk))
                {
                    foreach (DataRow _dr in _czydt_hk.Rows)
                    {
                        objTsxx _obj = new objTsxx();
                        _obj.tslx = "zd";
                        _obj.jsdx = "czy";
                        _obj.dyb = _dyb;
                        _obj.dybid = _dybid;
                        _obj.czyid = _dr["czyid"].ToString();
                        _obj.xxlx = "tc";
                        _obj.xxlx_url = "";
                        _obj.cdid = "1001";
                        _obj.title = _name + "通知";
                        _obj.xx = "您辖区内有新的" + _name + "产生(户口地),请及时管理";
                        _obj.xxlx_xz_yymc = string.Empty;
                        _obj.xxlx_xz_tkbt = string.Empty;
                        _obj.xxlx_xz_xzdz = string.Empty;
                        _obj.xxlx_xz_tkbt = string.Empty;
                        _objTslist.Add(_obj);

                        sj_ycf_tips _tips = new sj_ycf_tips();
                        _tips.sjid = JImportData.GetTableid(Czy.dwid);
                        _tips.sjmc = "待管理孕情";
                        _tips.lb = "fnbj_tips";
                        _tips.sjjb = 0;
                        _tips.dyb = _dyb;
                        _tips.dybid = _dybid;
                        _tips.send_czyid = Czy.czyid;
                        _tips.send_czyxm = Czy.xm;
                        _tips.send_lr = "您辖区内有新的" + _name + "产生(户口地),请及时管理";
                        _tips.send_rq = System.DateTime.Now;
                        _tips.js_czyid = _dr["czyid"].ToString();
                        _tips.js_czyxm = _dr["xm"].ToString();
                        _tips.js = false;
                        _tips.zt = 0;
                        _tips.last_modified = System.DateTime.Now;
                        _tslist.Add(dbll.bSjycftips.AddSql(_tips));
                    }
                }
            }
            if (_jzts && _ts_jtzz)
            {
                DataTable _czydt_jz = new DataTable();
                if (dbll.bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(_jzxz), "8", "05001", ref _czydt_jz))
                {
                    foreach (DataRow _dr in _czydt_jz.Rows)
                    {
                        objTsxx _obj = new objTsxx();
                        _obj.tslx = "zd";
                        _obj.jsdx = "czy";
                        _obj.dyb = _dyb;
                        _obj.dybid = _dybid;
                        _obj.czyid = _dr["czyid"].ToString();
                        _obj.xxlx = "tc";
                        _obj.xxlx_url = "";
                        _obj.cdid = "1001";
                        _obj.title = _name + "通知";
                        _obj.xx = "您辖区内有新的" + _name + "产生(现住地址),请及时管理";
                        _obj.xxlx_xz_yymc = string.Empty;
                        _obj.xxlx_xz_tkbt = string.Empty;
                        _obj.xxlx_xz_xzdz = string.Empty;
                        _obj.xxlx_xz_tkbt = string.Empty;
                        _objTslist.Add(_obj);

                        sj_ycf_tips _tips = new sj_ycf_tips();
                        _tips.sjid = JImportData.GetTableid(Czy.dwid);
                        _tips.sjmc = "待管理"+_name+"";
                        _tips.lb = "fnbj_tips";
                        _tips.sjjb = 0;
                        _tips.dyb = _dyb;
                        _tips.dybid = _dybid;
                        _tips.send_czyid = Czy.czyid;
                        _tips.send_czyxm = Czy.xm;
                        _tips.send_lr = "您辖区内有新的" + _name + "产生(现住地址),请及时管理";
                        _tips.send_rq = System.DateTime.Now;
                        _tips.js_czyid = _dr["czyid"].ToString();
                        _tips.js_czyxm = _dr["xm"].ToString();
                        _tips.js = false;
                        _tips.zt = 0;
                        _tips.last_modified = System.DateTime.Now;
                        _tslist.Add(dbll.bSjycftips.AddSql(_tips));
                    }
                }
            }
            if (_tslist.Count > 0)
            {
                JDBGeneral.DbHelper.ExecuteSqlTran(_tslist);
            }
            if (_objTslist.Count > 0)
            {
                AppLogin.SystemPushMsg(_objTslist, _lkts);
            }
        }

        /// <summary>  
        /// 用于推送信息至相应的APP用户 
        /// </summary>
        private void AppPushMsgg(object _objMsg)
        {
            try
            {
                // Casts the thread argument back to a push list and sends it with _lkts. An empty
                // list is skipped, and any exception is swallowed so it cannot escape the thread.
                List<objTsxx> _objTslist = (List<objTsxx>)_objMsg;
                if (_objTslist.Count > 0)
                {
                    AppLogin.SystemPushMsg(_objTslist, _lkts);
                }
            }
            catch (Exception _e)
            {
            }
        }

        private void AppPushList(object _objList)
        {
            try
            {
                // Runs a list of SQL statements as one transaction on a worker thread. Empty lists
                // are skipped, and exceptions are swallowed.
                ArrayList _tslist = (ArrayList)_objList;
                if (_tslist.Count > 0)
                {
                    JDBGeneral.DbHelper.ExecuteSqlTran(_tslist);
                }
            }
            catch (Exception _e)
            {
            }
        }

        /// <summary>
        /// 用于插入gms短信息发送
        /// </summary>
        private void GsmInsert(object _objGsm)
        {
            try
            {
                // Schedules reminder SMS rows for a new record. Setting "0204_042" gives the
                // spacing in days (_tsts) and "0204_044" the week limit (_jztj). Nothing is
                // scheduled unless both settings exist and the current week is below 13.
                // Non-numeric setting values make Convert throw, which is swallowed, so no rows
                // are written.
                objYqGms _gsmm = (objYqGms)_objGsm;
                ArrayList _tslist = new ArrayList();
                dm_xtsz _tsxt = dbll.bDmxtsz.GetModel("0204_042", _configDqid);
                dm_xtsz _jzxt = dbll.bDmxtsz.GetModel("0204_044", _configDqid);
                if (_tsxt != null && _jzxt != null)
                {
                    byte _jztj = Convert.ToByte(_jzxt.dqz);
                    int _tsts = Convert.ToInt32(_tsxt.dqz);
                    DateTime _tsTime = _gsmm.rq;
                    // _qyLd counts the weeks left until week 13, and _qyLd2 the weeks left until
                    // the configured limit. Both are measured from the creation time rq.
                    int _qyLd = 13 - Convert.ToInt32(_gsmm.dqyz);
                    int _qyLd2 = _jztj - Convert.ToInt32(_gsmm.dqyz);
                    if (_qyLd > 0)
                    {
                        DateTime _timeBegin = _gsmm.rq.AddDays(_qyLd * 7);
                        DateTime _timeEnd = _gsmm.rq.AddDays(_qyLd2 * 7);
                        // The first part is always true when _qyLd > 0. The second requires the
                        // week-13 point to still lie in the future.
                        if ((DateTime.Compare(_timeBegin, _gsmm.rq) > 0 && DateTime.Compare(_timeBegin, System.DateTime.Now) > 0))
                        {
                            // Each pass first advances _tsTime by _tsts days and then builds a
                            // row, so the first SMS is one step after rq and the last can fall one
                            // step past _timeEnd. The loop also stops as soon as the week at the
                            // send time exceeds the limit. Example: dqyz 8, limit 12, spacing 7,
                            // 56 days since mcyj at rq. Sends land at weeks 9, 10, 11 and 12 (days
                            // 63 to 84); the fifth pass reaches week 13 and breaks, so four rows
                            // are queued.
                            while (!(DateTime.Compare(_timeEnd, _tsTime) < 0))
                            {
                                _tsTime = _tsTime.AddDays(_tsts);
                                sj_gsm_send _gsm = new sj_gsm_send();
                                _gsm.sjid = JImportData.GetTableid(Czy.dwid);
                                _gsm.lbmc = _gsmm.lbmc;
                                _gsm.dyb = _gsmm.dyb;
                                _gsm.dybid = _gsmm.dybid;
                                _gsm.xm = _gsmm.xm;
                                _gsm.lxdh = _gsmm.lxdh;
                                _gsm.send_rq = _tsTime;
                                _gsm.send = false;
                                _gsm.dwid = Czy.dwid;
                                _gsm.zt = 0;
                                _gsm.cjrq = System.DateTime.Now;
                                _gsm.cjczyxm = Czy.xm;
                                _gsm.cjczyid = Czy.czyid;
                                // The week is recomputed for the send time rather than for the
                                // creation time, so each message quotes the gestational age on the
                                // day it is sent, in "weeks+days" form.
                                int _tsTJ = Math.Abs((_tsTime - _gsmm.mcyj).Days);
                                string _yzq = _tsTJ / 7 + "+" + _tsTJ % 7;
                                byte _yzq2 = Convert.ToByte(_tsTJ / 7);

                                _gsm.yz = _yzq;
                                if ((_yzq2 <= _jztj))
                                {
                                    _gsm.msg = _gsmm.xm + "您好,您已经怀孕" + _yzq + ",为了您和您胎儿的健康,请您在怀孕6-12周内到对应的医疗保健机构建册,"
                                        + "建册后您可以清楚的知道每次产检的时间和项目,医生能通过每次的产检情况给予专业的建议和指导";
                                    _tslist.Add(dbll.bSjgsmsend.AddSql(_gsm));
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // All queued SMS rows are inserted in one transaction. No rows means no database
                // call.
                if (_tslist.Count > 0)
                {
                    JDBGeneral.DbHelper.ExecuteSqlTran(_tslist);
                }
            }
            catch (Exception _e)
            {
            }
        }
        #endregion

        #region APP端孕产妇健康手册
        /// <summary>
        /// Builds the handbook menu as a two-level tree. Top-level rows have dm_f = '-1'. For each
        /// one a separate query loads its children (dm_f equal to the parent's dm), giving
        /// {"dm","mc","syzt","children":[...]} objects. Deeper levels are not read.
        /// </summary>
        public string AppMzjkscSy()
        {
            try
            {
                DataTable _dt = JDBGeneral.DbHelper.Query("select dm,mc,syzt from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_mzjksc_sy where zt=0 and dm_f='-1'").Tables[0];
                DataTable _dt2 = new DataTable();
                foreach (DataRow _dr1 in _dt.Rows)
                {
                    _dt2 = JDBGeneral.DbHelper.Query("select dm,mc,syzt,url from "+DbHelper._DataBaseDm+".dbo.dm_mzjksc_sy where zt=0 and dm_f='" + SqlText(_dr1["dm"].ToString()) + "'").Tables[0];
                    _json.AppendFormat("{{\"dm\":\"{0}\",\"mc\":\"{1}\",\"syzt\":\"{2}\",\"children\":{3}}},",
                        _dr1["dm"], _dr1["mc"], _dr1["syzt"], "[" + JString.DataTableToJson(_dt2) + "]");
                }
                _dt2.Dispose();
                _dt.Dispose();
                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }

            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        #endregion

        #region 母亲健康首次建卡
        /// <summary>
        /// Returns the first-visit card data for the record named by key. mqList is filled from
        /// sj_ycf_jbzl when that row exists, otherwise from sj_yqgl_jbzl plus the mz of the first
        /// matching sj_fnbj_jbzl row. fqList comes from sj_ycf_jbqk, and xseList from the Etbj
        /// child table when ycfbj_jd_ckdj is set. jd, dq and fmdj are written with AppendFormat as
        /// "True"/"False" strings.
        /// </summary>
        public string AppMzjkscJbqk()
        {
            try
            {
                StringBuilder _sqlMq = new StringBuilder();
                StringBuilder _sqlFq = new StringBuilder();
                StringBuilder _sqlXse = new StringBuilder();
                string _ycfid = Context.Request["key"];
                // Defaults for the three flags. If neither record exists, the JSON is still built
                // with jd "False", dq "True", fmdj "False" and three empty lists, while strCode
                // keeps its failure value and the message says no basic data is bound.
                bool _tj = false;
                bool _dq = true;
                bool _fmdj = false;

                sj_yqgl_jbzl _yqyy = dbll.bSjyqgljbzl.GetModel(_ycfid);
                sj_ycf_jbzl _ycf = dbll.bSjycfjbzl.GetModel(_ycfid);
                if (_yqyy != null)
                {
                    if (_ycf != null)
                    {
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_xm", JGeneral.JString.DefulteValue(_ycf.xm), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_nl", JGeneral.JString.DefulteValue(_ycf.nl), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_zy", JGeneral.JString.DefulteValue(_ycf.zy), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_mz", JGeneral.JString.DefulteValue(_ycf.mz), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_gzdw", JGeneral.JString.DefulteValue(_ycf.gzdw), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_sfzh", JGeneral.JString.DefulteValue(_ycf.sfz_hm), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_hkdz_dqfhmc", JGeneral.JString.DefulteValue(_ycf.hkdz_dqfhmc) + JGeneral.JString.DefulteValue(_ycf.hkdz_mx), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_jtzz_dqfhmc", JGeneral.JString.DefulteValue(_ycf.jtzz_dqfhmc) + JGeneral.JString.DefulteValue(_ycf.jtzz_mx), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_lxdh", JGeneral.JString.DefulteValue(_ycf.lxdh), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("jdrq", JGeneral.JString.DefulteValue(_ycf.jdrq), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("jdyy", JGeneral.JString.DefulteValue(_ycf.jdyy), "text"));
                        // jd becomes true only for a sj_ycf_jbzl record whose ja is false.
                        if (!_ycf.ja)
                        {
                            _tj = true;
                        }
                        sj_ycf_jbqk _ar = dbll.bSjycfjbqk.GetModelByYcfid(_ycf.ycfid);
                        if (_ar != null)
                        {
                            // dq turns false when a sj_ycf_jbqk row exists. The partner's phone
                            // number is taken from lxdh_ar on the main record, not from that row.
                            _dq = false;
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_xm", JGeneral.JString.DefulteValue(_ar.ar_xm), "text"));
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_nl", JGeneral.JString.DefulteValue(_ar.ar_nl), "text"));
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_zy", JGeneral.JString.DefulteValue(_ar.ar_zy), "text"));
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_mz", JGeneral.JString.DefulteValue(_ar.ar_mz), "text"));
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_sfzh", JGeneral.JString.DefulteValue(_ar.ar_sfzh), "text"));
                            _sqlFq.Append(JGeneral.JString.ModelToJson("fq_lxdh", JGeneral.JString.DefulteValue(_ycf.lxdh_ar), "text"));
                        }
                        if (_ycf.ycfbj_jd_ckdj)
                        {
                            _fmdj = true;
                            DataTable _xse = DbHelper.Query("select xm,xb,convert(varchar,csrq,23) as csrq,ts,cszm_bh,sfz_hm,isnull(hkdz_dqfhmc,'')+ISNULL(hkdz_mx,'') as hkdz_dqfhmc from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where zt=0 and ycfid='" + SqlText(_ycf.ycfid) + "'").Tables[0];
                            _xse.Dispose();
                            _sqlXse.Append(JGeneral.JString.DataTableToJson(_xse));
                        }
                        strCode = JString._ok;
                    }
                    else
                    {
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_xm", JGeneral.JString.DefulteValue(_yqyy.xm), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_nl", JGeneral.JString.DefulteValue(_yqyy.nl), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_sfzh", JGeneral.JString.DefulteValue(_yqyy.sfz_hm), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_hkdz_dqfhmc", JGeneral.JString.DefulteValue(_yqyy.hkdz_dqfhmc) + JGeneral.JString.DefulteValue(_yqyy.hkdz_mx), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_jtzz_dqfhmc", JGeneral.JString.DefulteValue(_yqyy.jtzz_dqfhmc) + JGeneral.JString.DefulteValue(_yqyy.jtzz_mx), "text"));
                        _sqlMq.Append(JGeneral.JString.ModelToJson("mq_lxdh", JGeneral.JString.DefulteValue(_yqyy.lxdh), "text"));
                        object _fnbjpd = DbHelper.GetSingle("select top 1 grid from " + DbHelper._DataBaseFnbj
                            + ".dbo.sj_fnbj_jbzl where zt=0 and sfz_hm='" + SqlText(_yqyy.sfz_hm) + "'");
                        if (_fnbjpd != null)
                        {
                            sj_fnbj_jbzl _fnbj_jbzl = dbll.bSjfnbjjbzl.GetModel(_fnbjpd.ToString());
                            if (_fnbj_jbzl != null)
                            {
                                _sqlMq.Append(JGeneral.JString.ModelToJson("mq_mz", JGeneral.JString.DefulteValue(_fnbj_jbzl.mz), "text"));
                            }
                        }
                    }

                    strCode = JString._ok;
                }
                else if (_ycf != null)
                {
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_xm", JGeneral.JString.DefulteValue(_ycf.xm), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_nl", JGeneral.JString.DefulteValue(_ycf.nl), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_zy", JGeneral.JString.DefulteValue(_ycf.zy), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_mz", JGeneral.JString.DefulteValue(_ycf.mz), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_gzdw", JGeneral.JString.DefulteValue(_ycf.gzdw), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_sfzh", JGeneral.JString.DefulteValue(_ycf.sfz_hm), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_hkdz_dqfhmc", JGeneral.JString.DefulteValue(_ycf.hkdz_dqfhmc) + JGeneral.JString.DefulteValue(_ycf.hkdz_mx), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_jtzz_dqfhmc", JGeneral.JString.DefulteValue(_ycf.jtzz_dqfhmc) + JGeneral.JString.DefulteValue(_ycf.jtzz_mx), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("mq_lxdh", JGeneral.JString.DefulteValue(_ycf.lxdh), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("jdrq", JGeneral.JString.DefulteValue(_ycf.jdrq), "text"));
                    _sqlMq.Append(JGeneral.JString.ModelToJson("jdyy", JGeneral.JString.DefulteValue(_ycf.jdyy), "text"));
                    if (!_ycf.ja)
                    {
                        _tj = true;
                    }
                    sj_ycf_jbqk _ar = dbll.bSjycfjbqk.GetModelByYcfid(_ycf.ycfid);
                    if (_ar != null)
                    {
                        _dq = false;
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_xm", JGeneral.JString.DefulteValue(_ar.ar_xm), "text"));
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_nl", JGeneral.JString.DefulteValue(_ar.ar_nl), "text"));
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_zy", JGeneral.JString.DefulteValue(_ar.ar_zy), "text"));
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_mz", JGeneral.JString.DefulteValue(_ar.ar_mz), "text"));
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_sfzh", JGeneral.JString.DefulteValue(_ar.ar_sfzh), "text"));
                        _sqlFq.Append(JGeneral.JString.ModelToJson("fq_lxdh", JGeneral.JString.DefulteValue(_ycf.lxdh_ar), "text"));
                    }
                    if (_ycf.ycfbj_jd_ckdj)
                    {
                        _fmdj = true;
                        DataTable _xse = DbHelper.Query("select xm,xb,convert(varchar,csrq,23) as csrq,ts,cszm_bh,sfz_hm,isnull(hkdz_dqfhmc,'')+ISNULL(hkdz_mx,'') as hkdz_dqfhmc from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where zt=0 and ycfid='" + SqlText(_ycf.ycfid) + "'").Tables[0];
                        _xse.Dispose();
                        _sqlXse.Append(JGeneral.JString.DataTableToJson(_xse));
                    }
                    strCode = JString._ok;
                }
                else
                {
                    strMsg = "当前妇女还未绑定基础信息";
                }
                
                // The success message is set from strCode, so any branch that reached a success
                // assignment above reports success.
                if (strCode == JString._ok)
                {
                    strMsg = "数据获取成功";
                }
                _json.AppendFormat("{{\"jd\":\"{0}\",\"dq\":\"{1}\",\"fmdj\":\"{2}\",\"mqList\":{3},\"fqList\":{4},\"xseList\":{5}}},", _tj, _dq, _fmdj, "[" + _sqlMq.ToString().TrimEnd(',') + "]", "[" + _sqlFq.ToString().TrimEnd(',') + "]", "[" + _sqlXse.ToString().TrimEnd(',') + "]");
            }
            catch (Exception _e)
            {
                strMsg = JGeneral.JString.ReplaceAll(_e.Message);
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
    }
}

/*
 * Reads a newborn home-visit form from the current HTTP request into a visit record (sj_xse_chfs)
 * and a mirrored child health-record visit (sj_jkda_et_jtfs), checks the filled record, returns
 * one stored record as JSON, soft-deletes a record with its linked appointment and mirrored visit,
 * and stores an uploaded visit image. ChfsEtfsWriteModel must run before ChfsEtfsVal, because the
 * checks read the sentinel defaults and derived values the write step leaves in the model. The
 * methods share the partial class's Context, Czy, Param, _json, strCode and strMsg members.
 * Results and messages go back through strCode and strMsg, wrapped by JString.CallBackCode or
 * AppCallBackCode.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Timers;
using HtmlAgilityPack;
using Newtonsoft.Json;

using JDBGeneral;
using JGeneral;
using System.Data.SqlClient;
using eroStandComm;
using System.Web.Routing;


namespace AppMobile
{
    /// <summary>
    /// 电话随访管理
    /// </summary>
    public partial class AMS_Yw
    {
        /// <summary>
        /// 填写产后方式信息
        /// </summary>
        private void ChfsEtfsWriteModel(db.sj_xse_chfs _chfs, db.sj_jkda_et_jtfs _jtfs, db.sj_et_xse _xse)
        {          
            // An empty visit date becomes the DefaultValueForNullDate sentinel, which ChfsEtfsVal
            // reports as missing; text that cannot be parsed makes Convert.ToDateTime throw.
            _chfs.fsrq =string.IsNullOrEmpty(Context.Request["fsrq"])?DefaultValue.DefaultValueForNullDate:Convert.ToDateTime(Context.Request["fsrq"]);

            // Age in whole days from the child's birth date to the visit date; TimeSpan.Days drops
            // the partial day, so a visit 6 days 23 hours after birth gives 6. The subtraction
            // also runs when fsrq holds the null-date sentinel.
            TimeSpan _ts = _chfs.fsrq - _xse.csrq;
            int _dif = _ts.Days;
            _chfs.csts = _dif;

            // Empty numeric fields get the DefaultValueForDecimal sentinel, and ChfsEtfsVal treats
            // that value as missing for tw, sc and tz.
            _chfs.tw = string.IsNullOrEmpty(Context.Request["tw"])?DefaultValue.DefaultValueForDecimal: Convert.ToDecimal(Context.Request["tw"]);
            _chfs.sc = string.IsNullOrEmpty(Context.Request["sc"]) ? DefaultValue.DefaultValueForDecimal : Convert.ToDecimal(Context.Request["sc"]);
            _chfs.tz = string.IsNullOrEmpty(Context.Request["tz"]) ? DefaultValue.DefaultValueForDecimal : Convert.ToDecimal(Context.Request["tz"]);

            // Null inputs become empty strings here, so the later switch statements and string
            // comparisons never see null for these fields.
            _chfs.jb = string.IsNullOrEmpty(Context.Request["jb"])?string.Empty: Context.Request["jb"];
            _chfs.th = string.IsNullOrEmpty(Context.Request["th"]) ? string.Empty : Context.Request["th"];
            _chfs.hd = string.IsNullOrEmpty(Context.Request["hd"]) ? string.Empty : Context.Request["hd"];
            
            //检查项目结果
            _chfs.pf = string.IsNullOrEmpty(Context.Request["pf"]) ? string.Empty : Context.Request["pf"];
            // Each exam item keeps its detail text (_qk) only when the item is "异常". Any other
            // value clears the detail, so an edited record does not keep detail from an earlier
            // abnormal result.
            if (_chfs.pf == "异常")
            {
                // Copied without a null check, so this is null when the request omits pf_qk.
                _chfs.pf_qk = Context.Request["pf_qk"];
            }
            else 
            {
                _chfs.pf_qk = string.Empty;
            }

            _chfs.yan = string.IsNullOrEmpty(Context.Request["yan"]) ? string.Empty : Context.Request["yan"];
            if (_chfs.yan == "异常")
            {
                _chfs.yan_qk = Context.Request["yan_qk"];
            }
            else
            {
                _chfs.yan_qk = string.Empty;
            }

            _chfs.er = string.IsNullOrEmpty(Context.Request["er"]) ? string.Empty : Context.Request["er"];
            if (_chfs.er == "异常")
            {
                _chfs.er_qk = Context.Request["er_qk"];
            }
            else
            {
                _chfs.er_qk = string.Empty;
            }

            _chfs.kq = string.IsNullOrEmpty(Context.Request["kq"]) ? string.Empty : Context.Request["kq"];
            if (_chfs.kq == "异常")
            {
                _chfs.kq_qk = Context.Request["kq_qk"];
            }
            else
            {
                _chfs.kq_qk = string.Empty;
            }

            _chfs.fei = string.IsNullOrEmpty(Context.Request["fei"]) ? string.Empty : Context.Request["fei"];
            if (_chfs.fei == "异常")
            {
                // The item is fei, but both the model field and the request key are spelled
                // fie_qk, so the client form must send that exact key.
                _chfs.fie_qk = Context.Request["fie_qk"];
            }
            else
            {
                _chfs.fie_qk = string.Empty;
            }

            _chfs.bi = string.IsNullOrEmpty(Context.Request["bi"]) ? string.Empty : Context.Request["bi"];
            if (_chfs.bi == "异常")
            {
                _chfs.bi_qk = Context.Request["bi_qk"];
            }
            else
            {
                _chfs.bi_qk = string.Empty;
            }

            _chfs.fb = string.IsNullOrEmpty(Context.Request["fb"]) ? string.Empty : Context.Request["fb"];
            if (_chfs.fb == "异常")
            {
                _chfs.fb_qk = Context.Request["fb_qk"];
            }
            else
            {
                _chfs.fb_qk = string.Empty;
            }

            _chfs.szhdz = string.IsNullOrEmpty(Context.Request["szhdz"]) ? string.Empty : Context.Request["szhdz"];
            if (_chfs.szhdz == "异常")
            {
                _chfs.szhdz_qk = Context.Request["szhdz_qk"];
            }
            else
            {
                _chfs.szhdz_qk = string.Empty;
            }

            _chfs.jbbk = string.IsNullOrEmpty(Context.Request["jbbk"]) ? string.Empty : Context.Request["jbbk"];
            if (_chfs.jbbk == "异常")
            {
                _chfs.jbbk_qk = Context.Request["jbbk_qk"];
            }
            else
            {
                _chfs.jbbk_qk = string.Empty;
            }

            _chfs.gm = string.IsNullOrEmpty(Context.Request["gm"]) ? string.Empty : Context.Request["gm"];
            if (_chfs.gm == "异常")
            {
                _chfs.gm_qk = Context.Request["gm_qk"];
            }
            else
            {
                _chfs.gm_qk = string.Empty;
            }

            _chfs.wszq = string.IsNullOrEmpty(Context.Request["wszq"]) ? string.Empty : Context.Request["wszq"];
            if (_chfs.wszq == "异常")
            {
                _chfs.wszq_qk = Context.Request["wszq_qk"];
            }
            else
            {
                _chfs.wszq_qk = string.Empty;
            }

            _chfs.jz = string.IsNullOrEmpty(Context.Request["jz"]) ? string.Empty : Context.Request["jz"];
            if (_chfs.jz == "异常")
            {
                _chfs.jz_qk = Context.Request["jz_qk"];
            }
            else
            {
                _chfs.jz_qk = string.Empty;
            }


            _chfs.jd = string.IsNullOrEmpty(Context.Request["jd"]) ? string.Empty :Context.Request["jd"];
            // Umbilical (jd) and complexion (ms) use "其他" rather than "异常" as the value that keeps
            // their detail text.
            if (_chfs.jd == "其他")
            {
                _chfs.jd_qk = Context.Request["jd_qk"];
            }
            else
            {
                _chfs.jd_qk = string.Empty;
            }

            _chfs.ms = string.IsNullOrEmpty(Context.Request["ms"]) ? string.Empty : Context.Request["ms"];
            if (_chfs.ms == "其他")
            {
                _chfs.ms_qk = Context.Request["ms_qk"];
            }
            else
            {
                _chfs.ms_qk = string.Empty;
            }



            _chfs.db_s = string.IsNullOrEmpty(Context.Request["db_s"])?string.Empty: Context.Request["db_s"];
            _chfs.xin_qk = string.IsNullOrEmpty(Context.Request["xin_qk"])?string.Empty:Context.Request["xin_qk"];

            // db_cs and xb are taken raw and may be null; db_cs is converted to a byte further
            // down only when it is non-empty.
            _chfs.db_cs = Context.Request["db_cs"];
            _chfs.db_xz = string.IsNullOrEmpty(Context.Request["db_xz"])?string.Empty:Context.Request["db_xz"];
            _chfs.xb =Context.Request["xb"];

            _chfs.wyfs = string.IsNullOrEmpty(Context.Request["wyfs"]) ? string.Empty : Context.Request["wyfs"];

            #region 辅食喂养
            // ArrayToParam gathers the multi-valued fmryy field into the shared Param by ref; on
            // true the codes are resolved to display names. Param is reused by the zdxm and
            // fszd_mx lookups below, so read it only right after each call.
            if(JString.ArrayToParam(Context, "fmryy", ref Param))
            {
                _chfs.fmryy = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _chfs.fmryy = string.Empty;
            }
            #endregion

            _chfs.sm = string.IsNullOrEmpty(Context.Request["sm"]) ? string.Empty : Context.Request["sm"];

            #region 添加第二次疫苗接种上传
            // An empty xl gets the DefaultValueForInt sentinel.
            _chfs.xl = string.IsNullOrEmpty(Context.Request["xl"]) ? DefaultValue.DefaultValueForInt : Convert.ToInt32(Context.Request["xl"]);
            // The flag is set only when the request sends exactly this fixed code string, the same
            // string tested for zz and ycfsw below. Any other value, including absence, clears the
            // flag and resets dnrq to the null-date sentinel.
            if (Context.Request["dn"] == "0000000000000187")
            {
                _chfs.dn = true;
                _chfs.dnrq = string.IsNullOrEmpty(Context.Request["dnrq"]) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(Context.Request["dnrq"]);
            }
            else
            {
                _chfs.dn = false;
                _chfs.dnrq = DefaultValue.DefaultValueForNullDate;
            }

            #endregion

            #region 添加缺失字段
            _chfs.ekc = string.IsNullOrEmpty(Context.Request["ekc"])?string.Empty: Context.Request["ekc"];
            _chfs.tlsc = string.IsNullOrEmpty(Context.Request["tlsc"]) ? string.Empty : Context.Request["tlsc"];
            // hx and mb get the int sentinel when empty and are later copied to _jtfs.hxpl and
            // _jtfs.ml without a sentinel check, unlike cn_l.
            _chfs.hx =string.IsNullOrEmpty( Context.Request["hx"])?DefaultValue.DefaultValueForInt:Convert.ToInt32(Context.Request["hx"]);
            _chfs.mb = string.IsNullOrEmpty(Context.Request["mb"]) ? DefaultValue.DefaultValueForInt : Convert.ToInt32(Context.Request["mb"]);
            _chfs.jbqk = string.IsNullOrEmpty(Context.Request["jbqk"]) ? string.Empty : Context.Request["jbqk"];
            _chfs.csqx = string.IsNullOrEmpty(Context.Request["csqx"]) ? string.Empty : Context.Request["csqx"];

            //原访视系统中的围产期检查，以及下面的内容使用该结构
            _chfs.gw_qx_dx = Context.Request["gw_qx_dx"];
            _chfs.gw_qx_zk = string.IsNullOrEmpty(Context.Request["gw_qx_zk"]) ? string.Empty : Context.Request["gw_qx_zk"];
            // qt, tsqk and cljzd are copied raw and may be null.
            _chfs.qt = Context.Request["qt"];
            _chfs.tsqk = Context.Request["tsqk"];
            _chfs.cljzd = Context.Request["cljzd"];

            // cn_l is later copied to _jtfs.cnl only when it is not the int sentinel.
            _chfs.cn_cs = string.IsNullOrEmpty(Context.Request["cn_cs"]) ? DefaultValue.DefaultValueForInt : Convert.ToInt32(Context.Request["cn_cs"]);
            _chfs.cn_l = string.IsNullOrEmpty(Context.Request["cn_l"]) ? DefaultValue.DefaultValueForInt : Convert.ToInt32(Context.Request["cn_l"]);
            _chfs.ot = string.IsNullOrEmpty(Context.Request["ot"]) ? string.Empty : Context.Request["ot"];
            #endregion

            #region 机构及下访人员
            // These placeholders are replaced by the GetModel results. When fsyy is given but the
            // lookup returns null, fsyyid and fsyy keep whatever the passed-in _chfs already held.
            db.dm_dwdm _dw = new db.dm_dwdm();
            db.dm_dw_rydm _ry = new db.dm_dw_rydm();

            if (!string.IsNullOrEmpty(Context.Request["fsyy"]))
            {
                _dw = dbll.bDmdwdm.GetModel(Context.Request["fsyy"]);
                if (_dw != null)
                {
                    _chfs.fsyyid = _dw.dwid;
                    _chfs.fsyy = _dw.mc;
                }
            }
            else 
            {
                // With no visiting unit in the request, Czy's dwid and mc are used instead.
                _chfs.fsyyid = Czy.dwid;
                _chfs.fsyy = Czy.mc;
            }

            // The visiting doctor follows the same rule: a looked-up person's xm, unchanged on a
            // failed lookup, or Czy.xm when fsys is empty.
            if (!string.IsNullOrEmpty(Context.Request["fsys"]))
            {
                _ry = dbll.bDmdwrydm.GetModel(Context.Request["fsys"]);
                if (_ry != null)
                {
                    _chfs.fsys = _ry.xm;
                }
            }
            else 
            {
                _chfs.fsys = Czy.xm;            
            }
            #endregion

            #region 重点疾病
            // Guidance items go through the same ArrayToParam and name lookup as fmryy. Their
            // names are later matched by substring to build _jtfs.zd.
            if (JString.ArrayToParam(Context, "zdxm",ref Param))
            {
                _chfs.zdxm = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else
            {
                _chfs.zdxm = "";
            }

            if (JString.ArrayToParam(Context, "fszd_mx", ref Param))
            {
                _chfs.fszd_mx = dbll.bDmsjzdxm.GetMuSjzdZdxmMc(Param);
            }
            else 
            {
                _chfs.fszd_mx = "";
            }
            #endregion

            #region 预约信息
            // The appointment date is always one month after now, whatever the request holds.
            // AddMonths clamps to the last valid day, so the 31st followed by a 30-day month gives
            // the 30th.
            _chfs.yyrq = DateTime.Now.AddMonths(1);
            _chfs.yy_dd = Czy.mc;
            // DayOfWeek.ToString() stores the English enum name, such as "Monday", not a localized
            // weekday.
            _chfs.yy_xqi = _chfs.yyrq.DayOfWeek.ToString();
            _chfs.yy_ys = Czy.xm;
            #endregion

            #region 转诊
            // Transfer details are kept only when zz equals the fixed code string; otherwise all
            // three are cleared.
            if (Context.Request["zz"] == "0000000000000187")
            {
                _chfs.zz = true;
                _chfs.zz_ks = Context.Request["zz_ks"];
                _chfs.zz_yy = Context.Request["zz_yy"];
                _chfs.zz_yymc = Context.Request["zz_yymc"];
            }
            else 
            {
                _chfs.zz = false;
                _chfs.zz_ks = string.Empty;
                _chfs.zz_yy = string.Empty;
                _chfs.zz_yymc = string.Empty;            
            }

            #endregion

            // The newborn-death flag is read from the request key ycfsw but stored in the xsesw
            // fields. Its date, place and reason are required by ChfsEtfsVal only when the flag is
            // set.
            if (Context.Request["ycfsw"] == "0000000000000187")
            {
                _chfs.xsesw = true;
                _chfs.xsesw_sj = string.IsNullOrEmpty(Context.Request["xsesw_sj"])?DefaultValue.DefaultValueForNullDate:Convert.ToDateTime(Context.Request["xsesw_sj"]);
                _chfs.xsesw_dd = string.IsNullOrEmpty(Context.Request["xsesw_dd"]) ?"" : Context.Request["xsesw_dd"];
                _chfs.xsesw_yy = string.IsNullOrEmpty(Context.Request["xsesw_yy"]) ?"" : Context.Request["xsesw_yy"];
            }
            else
            {               
                _chfs.xsesw = false;
                _chfs.xsesw_sj = DefaultValue.DefaultValueForNullDate;
                _chfs.xsesw_dd = string.Empty;
                _chfs.xsesw_yy = string.Empty;
            }


            #region 产后方式随访

            // From here the filled visit record is mirrored into _jtfs. EtfsDelete later finds
            // this mirrored row by etid and this same fsrq.
            _jtfs.fsrq = _chfs.fsrq;

            // Age in days is copied only when it is not the int sentinel.
            if (_chfs.csts != DefaultValue.DefaultValueForInt)
            {
                _jtfs.csts = Convert.ToInt32(_chfs.csts);
            }
            // Text answers map to codes "1" to "4". Text that matches no case, including empty,
            // leaves _jtfs.tlsc as the caller passed it; the other switches without a default
            // behave the same way.
            switch (_chfs.tlsc)
            {
                case "通过":
                    _jtfs.tlsc = "1";
                    break;
                case "未通过":
                    _jtfs.tlsc = "2";
                    break;
                case "未筛查":
                    _jtfs.tlsc = "3";
                    break;
                case "不详":
                    _jtfs.tlsc = "4";
                    break;
            }

            switch (_chfs.jbqk)
            {
                case "甲低":
                    _jtfs.jbsc = "1";
                    break;
                case "苯丙酮尿症":
                    _jtfs.jbsc = "2";
                    break;
                case "其他遗传代谢疾病":
                    _jtfs.jbsc = "3";
                    break;
            }


            // Weight is copied as-is, so the decimal sentinel can reach mqtz when weight was
            // empty.
            _jtfs.mqtz = _chfs.tz;
            switch (_chfs.wyfs)
            {
                case "纯母乳":
                    _jtfs.wyfs = "1";
                    break;
                case "混合喂养":
                    _jtfs.wyfs = "2";
                    break;
                case "人工喂养":
                    _jtfs.wyfs = "3";
                    break;
            }

            if (_chfs.cn_l != DefaultValue.DefaultValueForInt)
            {
                _jtfs.cnl = _chfs.cn_l.ToString();
            }

            // Only "有" maps to "2"; any other value, including empty, maps to "1".
            if (_chfs.ot == "有")
            {
                _jtfs.ot = "2";
            }
            else 
            {
                _jtfs.ot = "1";
            }

            // Only "糊状" maps to "1"; every other value, including empty, maps to "2".
            if (_chfs.db_xz == "糊状")
            {
                _jtfs.db = "1";
            }
            else 
            {
                _jtfs.db = "2";
            }

            // Convert.ToByte throws on text that is not numeric or lies outside 0–255; for example
            // "300" raises an OverflowException.
            if (!string.IsNullOrEmpty(_chfs.db_cs))
            {
                _jtfs.dbcs = Convert.ToByte(_chfs.db_cs);
            }

            _jtfs.tw = _chfs.tw;
            _jtfs.ml = _chfs.mb;
            _jtfs.hxpl = _chfs.hx;
            switch (_chfs.ms)
            {
                case "红润":
                    _jtfs.ms = "1";
                    break;
                case "黄染":
                    _jtfs.ms = "2";
                    break;
                case "其他":
                    _jtfs.ms = "3";
                    break;
            }

            switch (_chfs.hd)
            {
                case "面部":
                    _jtfs.hd = "1";
                    break;
                case "躯干":
                    _jtfs.hd = "2";
                    break;
                case "四肢":
                    _jtfs.hd = "3";
                    break;
                case "手足":
                    _jtfs.hd = "4";
                    break;
            }

            // The fontanelle state comes from gw_qx_zk and its size from gw_qx_dx.
            switch (_chfs.gw_qx_zk)
            {
                case "正常":
                    _jtfs.qx = "1";
                    break;
                case "膨隆":
                    _jtfs.qx = "2";
                    break;
                case "凹陷":
                    _jtfs.qx = "3";
                    break;
                case "其他":
                    _jtfs.qx = "4";
                    break;
            }

            _jtfs.qx_dx = _chfs.gw_qx_dx;

            // Each exam item maps "未见异常" to "1". Any other value copies the detail text, which is
            // non-empty only when the item was "异常". So yan "异常" with yan_qk "X" gives ywg "X",
            // while an empty yan gives "".
            if (_chfs.yan == "未见异常")
            {
                _jtfs.ywg = "1";
            }
            else
            {
                _jtfs.ywg = _chfs.yan_qk;
            }

            if (_chfs.szhdz == "未见异常")
            {
                _jtfs.szhdd = "1";
            }
            else
            {
                _jtfs.szhdd = _chfs.szhdz_qk;
            }

            if (_chfs.er == "未见异常")
            {
                _jtfs.ewg = "1";
            }
            else
            {
                _jtfs.ewg = _chfs.er_qk;
            }

            if (_chfs.jbbk == "未见异常")
            {
                _jtfs.jbbk = "1";
            }
            else
            {
                _jtfs.jbbk = _chfs.jbbk_qk;
            }

            if (_chfs.bi == "未见异常")
            {
                _jtfs.bi = "1";
            }
            else
            {
                _jtfs.bi = _chfs.bi_qk;
            }

            if (_chfs.pf == "未见异常")
            {
                _jtfs.ph = "1";
            }
            else
            {
                _jtfs.ph = _chfs.pf_qk;
            }

            if (_chfs.kq == "未见异常")
            {
                _jtfs.kq = "1";
            }
            else
            {
                _jtfs.kq = _chfs.kq_qk;
            }

            if (_chfs.gm == "未见异常")
            {
                _jtfs.gm = "1";
            }
            else
            {
                _jtfs.gm = _chfs.gm_qk;
            }

            if (_chfs.fei == "未见异常")
            {
                _jtfs.xinfei = "1";
            }
            else
            {
                _jtfs.xinfei = _chfs.fie_qk;
            }

            if (_chfs.wszq == "未见异常")
            {
                _jtfs.wszq = "1";
            }
            else
            {
                _jtfs.wszq = _chfs.wszq_qk;
            }

            if (_chfs.fb == "未见异常")
            {
                _jtfs.fbcz = "1";
            }
            else
            {
                _jtfs.fbcz = _chfs.fb_qk;
            }

            if (_chfs.jz == "未见异常")
            {
                _jtfs.jz = "1";
            }
            else
            {
                _jtfs.jz = _chfs.jz_qk;
            }

            // Unlike the switches above, this one has a default: "其他" and any unmatched value copy
            // jd_qk, which holds text only for "其他" and is otherwise empty.
            switch (_chfs.jd)
            {
                case "未脱":
                    _jtfs.jd = "1";
                    break;
                case "脱落":
                    _jtfs.jd = "2";
                    break;
                case "脐部有渗出":
                    _jtfs.jd = "3";
                    break;
                default:
                    _jtfs.jd = _chfs.jd_qk;
                    break;
            }

            // Transfer is coded "2" when true and "1" when false. The target is stored as hospital
            // name and department joined by ";".
            _jtfs.zz =_chfs.zz?"2":"1";
            if (_chfs.zz)
            {
                _jtfs.zz_jgks = _chfs.zz_yymc + ";" + _chfs.zz_ks;
                _jtfs.zz_yy = _chfs.zz_yy;
            }

            // Each guidance name found as a substring of zdxm adds its code and "~", and the
            // trailing "~" is trimmed. With feeding and oral-care guidance present, "1~5~" becomes
            // "1~5". The order is fixed by these checks, not by the input, and an empty zdxm gives
            // "".
            string _zd = string.Empty;
            string _zdxm = _chfs.zdxm ?? string.Empty;
            if (_zdxm.IndexOf("喂养指导") > -1)
            {
                _zd = _zd + "1~";
            }

            if (_zdxm.IndexOf("发育指导") > -1)
            {
                _zd = _zd + "2~";
            }

            if (_zdxm.IndexOf("防病指导") > -1)
            {
                _zd = _zd + "3~";
            }

            if (_zdxm.IndexOf("预防伤害指导") > -1)
            {
                _zd = _zd + "4~";
            }

            if (_zdxm.IndexOf("口腔保健指导") > -1)
            {
                _zd = _zd + "5~";
            }

            _jtfs.zd = _zd.TrimEnd('~');
            // The appointment and visiting unit or doctor are copied from the visit record, and gw
            // is always set true.
            _jtfs.yy_rq = _chfs.yyrq;
            _jtfs.yy_dd =_chfs.yy_dd;
            _jtfs.fsdwid = _chfs.fsyyid;
            _jtfs.fsdwmc = _chfs.fsyy;
            _jtfs.fsys = _chfs.fsys;
            _jtfs.gw = true;
            #endregion

        }

        /// <summary>
        /// Missing-field messages collect in _sb, which is returned. The future-date, duplicate and
        /// unit-permission checks write strMsg instead, so a caller has to look at both. _b is true
        /// when checking a new record and false for an update.
        /// </summary>
        private string ChfsEtfsVal(db.sj_xse_chfs _chfs,bool _b)
        {
            StringBuilder _sb = new StringBuilder();
            if (_chfs.fsrq == DefaultValue.DefaultValueForNullDate)
            {
                _sb.Append("访视日期不能为空");
            }
            if (_chfs.tz == DefaultValue.DefaultValueForDecimal)
            {
                _sb.Append("体重不能为空!");
            }

            if (_chfs.sc == DefaultValue.DefaultValueForDecimal)
            {
                _sb.Append("身长不能为空!");
            }

            if (_chfs.tw == DefaultValue.DefaultValueForDecimal)
            {
                _sb.Append("体温不能为空!");
            }

            // A negative result means the visit date is later than the current time.
            if (DateTime.Compare(DateTime.Now, _chfs.fsrq) < 0)
            {
                strMsg = "访视日期不能大于当前日期";
            }

            // The rule only rejects an appointment earlier than the visit; equal dates pass. It is
            // skipped when yyrq is the null-date sentinel.
            if (_chfs.yyrq != DefaultValue.DefaultValueForNullDate)
            {
                if (_chfs.fsrq > _chfs.yyrq)
                {
                    _sb.Append("预约日期必须大于访视日期!");
                }
            }

            if (_chfs.xsesw)
            {
                if (_chfs.xsesw_sj == DefaultValue.DefaultValueForNullDate)
                {
                    _sb.Append("新生儿死亡,死亡日期必须填写!");
                }
                if (string.IsNullOrEmpty(_chfs.xsesw_dd))
                {
                    _sb.Append("新生儿死亡,死亡地点必须填写!");
                }
                if (string.IsNullOrEmpty(_chfs.xsesw_yy))
                {
                    _sb.Append("新生儿死亡,死亡原因必须填写!");
                }
            }

            // A named appointment doctor requires an appointment date.
            if (_chfs.yyrq == DefaultValue.DefaultValueForNullDate && !string.IsNullOrEmpty(_chfs.yy_ys))
            {
                _sb.Append("有预约医生,预约日期不能为空!");
            }

            // For a new record, any active (zt=0) row for the same child and visit date counts as
            // a duplicate.
            if (_b)
            {
                //增加数据是否重复的判断
                object _chkrepeat = DbHelper.GetSingle(string.Format(@"select sjid from {2}.dbo.sj_xse_chfs where zt=0 and etid='{0}' and fsrq='{1}'", _chfs.etid, _chfs.fsrq, DbHelper._DataBaseEtbj));
                if (_chkrepeat != null)
                {
                    strMsg = _chfs.fsrq.ToString("yyyy-MM-dd") + "已有访视数据";
                }
            }
            else
            {
                //判断更新的内容是否属于当前单位操作
                if (_chfs.dwid != Czy.dwid && _chfs.fsyyid != Czy.dwid)
                {
                    // Reached only when neither the record's unit nor its visiting unit is the
                    // operator's unit. CheckGxdw is tried first, then DataEditCheck on the
                    // mother's ycfid taken from the child record, which stays empty if the child
                    // is not found. Only when both refuse is strMsg set.
                    if (!JImportData.CheckGxdw(Czy.czyid, _chfs.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, true))
                    {
                        string _ycfid = string.Empty;
                        db.sj_et_xse _xse = dbll.bSjetxse.GetModel(_chfs.etid);
                        if (_xse != null) 
                        {
                            _ycfid = _xse.ycfid;
                        }

                        if (!DataEditCheck(_ycfid,false))
                        {
                            strMsg = "非本单位(辖区)数据不能操作";
                        }
                    }                
                }

                //增加数据是否重复的判断
                object _chkrepeat = DbHelper.GetSingle(string.Format(@"select sjid from {3}.dbo.sj_xse_chfs where zt=0 and etid='{0}' and fsrq='{1}' and sjid<>'{2}'", _chfs.etid, _chfs.fsrq,_chfs.sjid, DbHelper._DataBaseEtbj));
                // On update the same duplicate query excludes this record's own sjid.
                if (_chkrepeat != null)
                {
                    strMsg = _chfs.fsrq.ToString("yyyy-MM-dd") + "已有访视数据";
                }
            }

            return _sb.ToString();
        }

        /// <summary>
        /// 获取修改的产后方式
        /// </summary>
        /// <returns></returns>
        public string EtfsRead()
        {
            // Loads one record by sjid and appends field fragments to the shared _json. A missing
            // record still reports success, with an empty data array.
            try
            {
                db.sj_xse_chfs _chfs = dbll.bSjxsechfs.GetModel(Context.Request["sjid"]);
                if (_chfs != null)
                {                    
                    // The last argument pair tags each value for the client: plain "text", or
                    // "select" then "text" for the jb and hd dropdowns.
                    _json.Append(JString.ModelToJson("sjid", _chfs.sjid, "text"));
                    _json.Append(JString.ModelToJson("etid", JString.DefulteValue(_chfs.etid), "text"));
                    _json.Append(JString.ModelToJson("fsrq", JString.DefulteValue(_chfs.fsrq), "text"));
                    _json.Append(JString.ModelToJson("tw", JString.DefulteValue(_chfs.tw), "text"));
                    _json.Append(JString.ModelToJson("tz", JString.DefulteValue(_chfs.tz), "text"));
                    _json.Append(JString.ModelToJson("sc", JString.DefulteValue(_chfs.sc), "text"));
                    _json.Append(JString.ModelToJson("hx", JString.DefulteValue(_chfs.hx), "text"));
                    _json.Append(JString.ModelToJson("mb", JString.DefulteValue(_chfs.mb), "text"));
                    _json.Append(JString.ModelToJson("xl", JString.DefulteValue(_chfs.xl), "text"));
                    _json.Append(JString.ModelToJson("gw_qx_dx", JString.DefulteValue(_chfs.gw_qx_dx), "text"));
                    _json.Append(JString.ModelToJson("jb", _chfs.jb, "select", "text"));
                    _json.Append(JString.ModelToJson("hd", _chfs.hd, "select", "text"));
                }
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                // The exception text goes through ReplaceAll and is returned with whatever strCode
                // already held.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // Fragments end in commas, so the last one is trimmed before the list is wrapped in
            // brackets.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        public string EtfsDelete()
        {
            try
            {
                // Each soft-delete update is collected as SQL text and run together in one
                // ExecuteSqlTran call at the end.
                ArrayList _sql_array = new ArrayList();

                db.sj_xse_chfs _chfs = dbll.bSjxsechfs.GetModel(Context.Request["sjid"]);
                if (_chfs != null) 
                {
                    // Deletion requires the record's own dwid to equal the operator's unit. Unlike
                    // ChfsEtfsVal, fsyyid is not considered and there is no jurisdiction fallback.
                    if (_chfs.dwid!= Czy.dwid) 
                    {
                        strMsg = "非单位数据不能删除";
                    }
                    else 
                    { 
                        // A soft delete sets zt to 1 and records who deleted it and when; the row
                        // itself stays.
                        _chfs.zt = (byte)1;
                        _chfs.scczyid = Czy.czyid;
                        _chfs.scczyxm = Czy.xm;
                        _chfs.scrq = DateTime.Now;
                        _sql_array.Add(dbll.bSjxsechfs.UpdateSql(_chfs));

                    //删除预约.
                        object _yytzid = DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_yytz where dyb in ('sj_xse_chfs','sj_ycf_chfs_etfs') and dybid='" + _chfs.sjid + "'");
                        // The appointment is linked by dyb, with either table name accepted, and
                        // by dybid equal to this visit's sjid. It is cancelled only when its yd
                        // flag is false.
                        if (_yytzid != null)
                        {
                            db.sj_etbj_yytz _yytz = dbll.bSjetbjyytz.GetModel(_yytzid.ToString());
                            if (_yytz != null)
                            {
                                if (!_yytz.yd)
                                {
                                    _yytz.zt = (byte)1;
                                    _yytz.scczyid = Czy.czyid;
                                    _yytz.scczyxm = Czy.xm;
                                    _yytz.scrq = DateTime.Now;
                                    _sql_array.Add(dbll.bSjetbjyytz.UpdateSql(_yytz));
                                }
                            }
                        }

                        //删除产后方式.
                        object _jtfsid = DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseJkda + ".dbo.sj_jkda_et_jtfs where zt=0 and etid='" + _chfs.etid + "' and fsrq='" + _chfs.fsrq + "'");
                        // The mirrored visit is matched by child id and visit date, the same fsrq
                        // that ChfsEtfsWriteModel copied into _jtfs, and only among active rows.
                        if (_jtfsid != null)
                        {
                            db.sj_jkda_et_jtfs _jtfs = dbll.bSjjkdaetjtfs.GetModel(_jtfsid.ToString());
                            if (_jtfs != null)
                            {
                                _jtfs.zt = (byte)1;
                                _jtfs.scczyid = Czy.czyid;
                                _jtfs.scczyxm = Czy.xm;
                                _jtfs.scrq = DateTime.Now;
                                _sql_array.Add(dbll.bSjjkdaetjtfs.UpdateSql(_jtfs));
                            }
                        }

                        DbHelper.ExecuteSqlTran(_sql_array);

                        strCode = JString._ok;
                        strMsg = "数据删除成功";
                    }
                }
                else 
                {
                    // With no record found, strCode is left untouched and only the message is set.
                    strMsg = "没有找到对应的产后方式数据";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "");
        }

        /// <summary>
        /// 访视图像更新
        /// </summary>
        /// <returns></returns>
        public string JcImgSave()
        {
            // The image must hang off a grid. It is taken from an active sj_jkda_ycf_dasy row for
            // the ycfid, or that row is first created from the sj_ycf_jbzl base record. _err is
            // set true only when a grid was obtained, and it gates the image insert.
            try
            {
                #region//访视图像上传
                db.sj_jkda_img _img = new db.sj_jkda_img();
                bool _err = false;
                string _grid = string.Empty;
                // Single quotes in ycfid are doubled before being placed in this query.
                object _obj_grid = DbHelper.GetSingle("select grid from " + DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_dasy where ycfid='" + (Context.Request["ycfid"] ?? string.Empty).Replace("'", "''") + "' and zt=0");
                if (_obj_grid == null)
                {
                    // No active archive row exists, so one is built from the base record; if that
                    // record is also missing, no image is stored.
                    db.sj_ycf_jbzl _ycf = dbll.bSjycfjbzl.GetModel(Context.Request["ycfid"]);
                    if (_ycf != null)
                    {
                        db.sj_jkda_ycf_dasy _dasy = new db.sj_jkda_ycf_dasy();
                        _dasy.ycfid = _ycf.ycfid;
                        _dasy.grid = _ycf.grid;
                        _dasy.dwid = _ycf.dwid;
                        _dasy.zt = (byte)0;
                        _dasy.jqid = _ycf.jqid;
                        _dasy.bbh = DateTime.Now;
                        _dasy.cjrq = DateTime.Now;
                        _dasy.cjczyid = Czy.czyid;
                        _dasy.cjczyxm = Czy.xm;
                        _dasy.sy_ysc = false;
                        _dasy.last_modified = DateTime.Now;

                        _dasy.xm = _ycf.xm;
                        _dasy.csrq = _ycf.csrq;
                        _dasy.sfz_hm = _ycf.sfz_hm;
                        _dasy.zy =_ycf.zy ;
                        _dasy.lxdh = _ycf.lxdh;

                        // Spouse name, job and birth date come from sj_ycf_jbqk only when it
                        // exists, while the spouse phone always comes from the base record.
                        db.sj_ycf_jbqk _jbqk = dbll.bSjycfjbqk.GetModelByYcfid(_ycf.ycfid);
                        if (_jbqk != null)
                        {
                            _dasy.ar_xm = _jbqk.ar_xm;
                            _dasy.ar_zy = _jbqk.ar_zy;
                            _dasy.ar_csrq = _jbqk.ar_csrq;
                        }
                        _dasy.ar_lxdh = _ycf.lxdh_ar;

                        _dasy.yz = _ycf.jdyz2.ToString();
                        _dasy.ja = _ycf.ja;
                        _dasy.zc = _ycf.zc;
                        _dasy.jdrq = _ycf.jdrq;
                        _dasy.jddw = _ycf.jdyy;

                        #region 获得地址信息
                        // The xzdqid and dqid fields both take the same region id from the base
                        // record.
                        _dasy.hkdz_xzdqid = _ycf.hkdz_dqid;
                        _dasy.hkdz_dqid = _ycf.hkdz_dqid;
                        _dasy.hkdz_dqfhmc = _ycf.hkdz_dqfhmc;

                        _dasy.jtzz_xzdqid = _ycf.jtzz_dqid;
                        _dasy.jtzz_dqid = _ycf.jtzz_dqid;
                        _dasy.jtzz_dqfhmc = _ycf.jtzz_dqfhmc;
                        _dasy.jtzz_mx = _ycf.jtzz_mx;

                        _dasy.gsd_dqid = _ycf.gsd_dqid;
                        _dasy.gsd_dqfhmc = _ycf.gsd_dqfhmc;

                        _dasy.gsdwid = _ycf.gsdwid;
                        _dasy.gsdwmc = _ycf.gsdwmc;
                        #endregion
                        
                        // The archive row is added on its own call before the image row is built,
                        // so later uploads for the same ycfid take the GetSingle branch.
                        dbll.bSjjkdaycfdasy.Add(_dasy);
                        _grid = _ycf.grid;
                        _err = true;
                    }
                }
                else
                {
                    _grid = _obj_grid.ToString();
                    _err = true;
                }
                if (_err)
                {
                    _img.grid = _grid.ToString();
                    _img.ycfid = Context.Request["ycfid"];
                    _img.dyb = Context.Request["dyb"];
                    _img.dybmc = Context.Request["dybmc"];
                    _img.dybid = Context.Request["dybid"];
                    _img.zt = (byte)0;
                    _img.cjrq = DateTime.Now;
                    _img.cjczyid = Czy.czyid;
                    _img.cjczyxm = Czy.xm;
                    // The new image id comes from GetTableid for the operator's unit and is
                    // returned to the client as sjid.
                    _img.sjid = JImportData.GetTableid(Czy.dwid);

                    _img.imglx = Context.Request["imglx"];
                    // The img request value is stored directly as the url.
                    _img.url = Context.Request["img"];

                    dbll.bSjjkdaimg.Add(_img);
                    _json.AppendFormat("{{\"sjid\":\"{0}\"}},", _img.sjid);
                    strCode = JString._ok;
                    strMsg = "图片上传成功！";
                }
                else
                {
                    strMsg = "没有找到健康档案相关数据";
                }
                #endregion
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // The trailing comma is trimmed and the single object is returned without array
            // brackets, unlike EtfsRead.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }     
    }
}

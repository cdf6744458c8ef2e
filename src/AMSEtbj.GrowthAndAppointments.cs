/*
 * Serves mobile-app requests for a child growth evaluation and for an appointment booking, reading
 * inputs from Context.Request and answering through JString.AppCallBackCode. Et_getfypj and
 * Et_fyzc_submit share one flow: gather validation messages in the shared strMsg field, take xb
 * and csrq from a stored child record or from the request, pick one or two standards, run the
 * Et_fypj evaluations and emit JSON. Et_fyzc_submit also saves a sj_etjk_fyzc row and builds its
 * reply by reading that row back through Et_getone_fypjbg, so the save must come first.
 * Et_yygl_yy_submit validates booking fields and stores a sj_ty_jcyy row; each appends to the
 * shared _json buffer.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AppPublic;
using dbll;
using eroStandComm;
using db;
using JGeneral;
using JDBGeneral;
using Etcommfunc;

namespace AppMobile
{
    /// <summary>
    /// 微服务——儿童体检评价系统
    /// </summary>
    public partial class AMSEtbj
    {
        #region 常规BC评价接口
        /// <summary>
        /// Evaluates sg and tz against one or two standards and returns the results as JSON without
        /// storing anything. The flow is validate, resolve xb and csrq, choose the standard,
        /// evaluate, then serialize. Validation failures come back as resultKind 0 with the
        /// collected messages, and success comes back as resultKind 1.
        /// </summary>
        public string Et_getfypj()
        {
            // strMsg is a shared field, so it is cleared first. Every check below appends a
            // message ending in "；", and evaluation runs only if strMsg is still empty after all
            // checks, which lets one reply report several problems at once.
            strMsg = string.Empty ;
            int resultKind = -1;
            string resultMsg = string .Empty ;
            try
            {
                // The userid, sjly, pjrq, sg, tz and who parameters are read as raw strings and
                // converted below. The stoken and model parameters are read but not used by this
                // method.
                string userid = Context.Request["userid"];
                string stoken = Context.Request["stoken"];
                string model = Context.Request["model"];
                string sjly = Context.Request["sjly"];
                string etid = Context.Request["etid"];
                string csrq = Context.Request["csrq"];
                string xb = Context.Request["xb"];
                string pjrq = Context.Request["pjrq"];
                // Both dates start at DefaultValue.DefaultValueForNullDate and keep that value
                // when their source is missing or fails to parse. Because yl is derived from these
                // dates, yl is still computed even then.
                DateTime csrq1 = DefaultValue.DefaultValueForNullDate;
                DateTime pjrq1 = DefaultValue.DefaultValueForNullDate;
                string sgstr = Context.Request["sg"];
                string tzstr = Context.Request["tz"];
                string who = Context.Request["who"];//评价标准
                double sg = 0;
                double tz = 0;
                bool yk = false;
                string jdyyid = string.Empty ;
                //校验信息
                if (string.IsNullOrEmpty(userid))
                {
                    strMsg += "App用户身份不能为空；";
                }
                if (string.IsNullOrEmpty(sjly))
                {
                    strMsg += "来源不能为空；";
                }
                if (string.IsNullOrEmpty(pjrq))
                {
                    strMsg += "申请评价日期不能为空；";
                }
                // A request needs at least one of sg or tz. When only one is sent, the evaluations
                // that need the other value are skipped further down.
                if (string.IsNullOrEmpty(sgstr) && string.IsNullOrEmpty(tzstr))
                {
                    strMsg += "身高体重同时为空，勿需评价；";
                }
                // This parse sits outside any inner try. An empty or malformed pjrq therefore
                // throws, the outer catch handles it, and no resultKind JSON is appended to _json.
                pjrq1 = DateTime.Parse(pjrq);
                // Without an etid the caller is evaluated from csrq and xb sent in the request.
                // With an etid those two values come from the stored child record, and any request
                // values are ignored.
                if (string.IsNullOrEmpty(etid))
                {
                    if (string.IsNullOrEmpty(csrq) || string.IsNullOrEmpty(xb))
                    {
                        strMsg += "以游客身份测评时，出生时间和性别不能为空；";
                    }
                    else
                    {
                        try
                        {
                            csrq1 = DateTime.Parse(csrq);
                        }
                        catch (Exception csrqex)
                        {
                            strMsg += "出生时间格式错；";
                        }
                    }
                }
                else
                {
                    // bSjetxse.GetModel(etid) returning null only adds a message. In that case
                    // csrq1 keeps its default value, and the age check below still runs on it.
                    db.sj_et_xse model1 = bSjetxse.GetModel(etid);
                    if (model1 == null)
                    {
                        strMsg += "没有找到给定的儿童；";
                    }
                    else
                    {
                        xb = model1.xb;
                        csrq1 = model1.csrq;
                        // yk becomes true only when a bSjetbjjbzl record exists for this etid. Its
                        // jdyyid is kept so that the standard can be looked up from it later.
                        db.sj_etbj_jbzl model2 = bSjetbjjbzl.GetModel(etid);
                        if (model2 != null)
                        {
                            yk = true;
                            jdyyid = model2.jdyyid;
                        }
                    }
                }
                // If sg is empty or unparsable it stays 0, and tz behaves the same way. Every
                // later step is gated on sg > 0 or tz > 0, so a value of 0 or below is treated as
                // not supplied.
                if (!string.IsNullOrEmpty(sgstr))
                {
                    try
                    {
                        sg = double.Parse(sgstr);
                    }
                    catch (Exception sgex)
                    {
                        strMsg += "儿童身高值不正确；";
                    }
                }
                if (!string.IsNullOrEmpty(tzstr))
                {
                    try
                    {
                        tz = double.Parse(tzstr);
                    }
                    catch (Exception tzex)
                    {
                        strMsg += "儿童体重值不正确；";
                    }
                }
                //年龄计算0~7岁
                int yl = int.Parse(dateTimeDiff.getAge(csrq1, pjrq1, diffResultFormat.月数));
                // Only 0 through 84 inclusive is accepted. For example, yl = 84 passes, while yl =
                // 85 or a negative value adds the 0~7 message and blocks the evaluation.
                if (yl < 0 || yl > 84)
                {
                    strMsg += "只能评价0~7岁儿童；";
                }
                //开始服务
                if (string.IsNullOrEmpty(strMsg))
                {
                    //返回结果局部变量
                    string sg_lcpj1 = string.Empty;
                    // Each measurement has two result sets. Plain names hold the results for pjff,
                    // and the _2 names hold the results for the secondary standard yzpjff. The _2
                    // set is filled only when yzpjff differs from 中国0到7岁.
                    string sg_lcpj2 = string.Empty;
                    string sg_lcpj6 = string.Empty;
                    string sg_bfpj1 = string.Empty;
                    string sg_bfpj2 = string.Empty;
                    string tz_lcpj1 = string.Empty;
                    string tz_lcpj2 = string.Empty;
                    string tz_lcpj6 = string.Empty;
                    string tz_bfpj1 = string.Empty;
                    string tz_bfpj2 = string.Empty;
                    string sgtz_lcpj1 = string.Empty;
                    string sgtz_lcpj2 = string.Empty;
                    string sgtz_lcpj6 = string.Empty;
                    string sg_lcpj1_2 = string.Empty;
                    string sg_lcpj2_2 = string.Empty;
                    string sg_lcpj6_2 = string.Empty;
                    string sg_bfpj1_2 = string.Empty;
                    string sg_bfpj2_2 = string.Empty;
                    string tz_lcpj1_2 = string.Empty;
                    string tz_lcpj2_2 = string.Empty;
                    string tz_lcpj6_2 = string.Empty;
                    string tz_bfpj1_2 = string.Empty;
                    string tz_bfpj2_2 = string.Empty;
                    string sgtz_lcpj1_2 = string.Empty;
                    string sgtz_lcpj2_2 = string.Empty;
                    string sgtz_lcpj6_2 = string.Empty;
                    string pjff_tgfypj = string.Empty;
                    string pjff2_tgfypj = string.Empty;

                    // yzpjff is left at 中国0到7岁 as a marker meaning no second standard. The
                    // comparisons with that value further down decide whether the _2 evaluations
                    // run and whether a second JSON block is written.
                    Et_fypj.Kind_fypjbz pjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fypjbz pjff2 = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fpezdbz fpezdbzyz = Et_fypj.Kind_fpezdbz.身高体重;
                    Et_fypj.Kind_fypjbz yzpjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fypjbz yzpjff2 = Et_fypj.Kind_fypjbz.中国0到7岁;
                    // When yk is true, exactly one standard is used. A non-empty who is converted
                    // by name through getPjbz_forstrname. Otherwise the standard comes from jdyyid
                    // through getPjbz_fordwid using DbHelper._DataBaseDm, and yzpjff stays at its
                    // marker value.
                    if (yk)
                    {

                        if (string.IsNullOrEmpty(who))
                        {
                            pjff = Et_fypj.getPjbz_fordwid(DbHelper._DataBaseDm, jdyyid);
                            pjff2 = pjff;
                        }
                        else
                        {
                            pjff = Et_fypj.getPjbz_forstrname(who);
                            pjff2 = pjff;
                        }
                    }
                    else
                    {
                        // Without yk, the evaluation is always reported twice: against 中国0到7岁 as
                        // the primary standard and against WHO新修订生长标准 as the secondary one. The
                        // who parameter is not consulted in this branch.
                        pjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                        yzpjff = Et_fypj.Kind_fypjbz.WHO新修订生长标准;
                        pjff2 = pjff;
                        yzpjff2 = yzpjff;
                    }
                    // pj_sg fills its five ref outputs. It runs once with pjff and pjff2, and runs
                    // again into the _2 variables when a secondary standard is set.
                    if (sg > 0)
                    {
                        Et_fypj.pj_sg(DbHelper._DataBaseEtbj, pjff, pjff2, xb, sg, csrq1, pjrq1, ref sg_lcpj1, ref sg_lcpj2, 
                            ref sg_lcpj6, ref sg_bfpj1, ref sg_bfpj2);
                        if (yzpjff != Et_fypj.Kind_fypjbz.中国0到7岁)
                            Et_fypj.pj_sg(DbHelper._DataBaseEtbj, yzpjff, yzpjff2, xb, sg, csrq1, pjrq1, ref sg_lcpj1_2,
                                ref sg_lcpj2_2, ref sg_lcpj6_2, ref sg_bfpj1_2, ref sg_bfpj2_2);
                    }
                    if (tz > 0)
                    {
                        Et_fypj.pj_tz(DbHelper._DataBaseEtbj, pjff, pjff2, xb, tz, csrq1, pjrq1, ref tz_lcpj1, ref tz_lcpj2, 
                            ref tz_lcpj6, ref tz_bfpj1, ref tz_bfpj2);
                        if (yzpjff != Et_fypj.Kind_fypjbz.中国0到7岁)
                            Et_fypj.pj_tz(DbHelper._DataBaseEtbj, yzpjff, yzpjff2, xb, tz, csrq1, pjrq1, ref tz_lcpj1_2, 
                            ref tz_lcpj2_2, ref tz_lcpj6_2, ref tz_bfpj1_2, ref tz_bfpj2_2);
                    }
                    //body身高体重

                    if (sg > 0 && tz > 0)
                    {
                        // pj_sgtz needs both values and takes a single standard, so pjff2 is not
                        // passed here. When either sg or tz is missing, sgtz_lcpj1 stays empty.
                        Et_fypj.pj_sgtz(DbHelper._DataBaseEtbj, pjff, xb, sg, tz, csrq1, pjrq1, ref sgtz_lcpj1, ref sgtz_lcpj2, 
                            ref sgtz_lcpj6);
                        if (yzpjff != Et_fypj.Kind_fypjbz.中国0到7岁)
                            Et_fypj.pj_sgtz(DbHelper._DataBaseEtbj, yzpjff, xb, sg, tz, csrq1, pjrq1, ref sgtz_lcpj1_2, 
                            ref sgtz_lcpj2_2, ref sgtz_lcpj6_2);
                    }
                    // pj_tgfypj always runs. It combines the lcpj1 results of the three
                    // evaluations with fpezdbzyz, so any evaluation skipped above reaches it as an
                    // empty string.
                    pjff_tgfypj = Et_fypj.pj_tgfypj(DbHelper._DataBaseEtbj,fpezdbzyz, pjff, tz_lcpj1, sg_lcpj1, sgtz_lcpj1, xb, yl, sg, tz); 
                    if (yzpjff != Et_fypj.Kind_fypjbz.中国0到7岁)
                        pjff2_tgfypj = Et_fypj.pj_tgfypj(DbHelper._DataBaseEtbj,fpezdbzyz, yzpjff, tz_lcpj1_2, sg_lcpj1_2, sgtz_lcpj1_2,xb, yl, sg, tz); 
                    //result
                    resultKind = 1;
                    // The JSON is assembled by concatenation. Its shape is an object holding 性别,
                    // 年龄 (getAge in 年月日 format) and the array fypj, which contains one entry per
                    // standard. Each entry has a 评价标准 name and a pjjg array with one object.
                    resultMsg = "{\"性别\":\"" + xb + "\"," +
                      "\"年龄\":\"" + eroStandComm.dateTimeDiff.getAge(csrq1, pjrq1, eroStandComm.diffResultFormat.年月日) + "\"," +
                      "\"fypj\":[";
                    string fypjbzmc = Et_fypj.getPjmc_forpjbz(pjff);
                    resultMsg += "{\"评价标准\":\"" + fypjbzmc + "\",\"pjjg\":[{";
                    // Every optional field is written with a trailing comma. The order guarantees
                    // that the always-present 体格发育评价 comes last without a comma, which keeps the
                    // object valid whichever of sg and tz are present.
                    if (sg > 0)
                    {
                        // getPjbzz returns the reference values that are placed inside the
                        // brackets. It is called with the table name, the standard, xb and yl. For
                        // the age tables the last two arguments are 0.
                        resultMsg += "\"身高评价\":\"" + sg_lcpj6 + "\"," +
                           "\"身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nlsg", pjff, xb, yl, 0, 0) + "],";
                    }
                    if (tz > 0)
                    {
                        resultMsg += "\"体重评价\":\"" + tz_lcpj6 + "\"," +
                           "\"体重标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nltz", pjff, xb, yl, 0, 0) + "],";
                    }
                    if (sg > 0 && tz > 0)
                    {
                        // For the bz_et_sgtz lookup the real sg and tz are passed instead of 0, 0,
                        // so the reference values also depend on the measurements themselves.
                        resultMsg += "\"身高对体重评价\":\"" + sgtz_lcpj6 + "\"," +
                           "\"体重对身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_sgtz", pjff, xb, yl, sg, tz) + "],";
                    }
                    resultMsg += "\"体格发育评价\":\"" + pjff_tgfypj + "\"";
                    resultMsg += "}]}";
                    #region 
                    // The second array entry, introduced by a leading comma, is written only when
                    // a secondary standard was chosen, which means only in the non-yk path. It
                    // repeats the first block's structure using the _2 results and yzpjff.
                    if (yzpjff != Et_fypj.Kind_fypjbz.中国0到7岁)
                    {
                        fypjbzmc = Et_fypj.getPjmc_forpjbz(yzpjff);
                        resultMsg += ",{\"评价标准\":\"" + fypjbzmc + "\",\"pjjg\":[{";
                        if (sg > 0)
                        {
                            resultMsg += "\"身高评价\":\"" + sg_lcpj6_2 + "\"," +
                               "\"身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nlsg", yzpjff, xb, yl, 0, 0) + "],";
                        }
                        if (tz > 0)
                        {
                            resultMsg += "\"体重评价\":\"" + tz_lcpj6_2 + "\"," +
                               "\"体重标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nltz", yzpjff, xb, yl, 0, 0) + "],";
                        }
                        if (sg > 0 && tz > 0)
                        {
                            resultMsg += "\"体重对身高评价\":\"" + sgtz_lcpj6_2 + "\"," +
                               "\"体重对身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_sgtz", yzpjff, xb, yl, sg, tz) + "],";
                        }
                        resultMsg += "\"体格发育评价\":\"" + pjff2_tgfypj + "\"";
                        resultMsg += "}]}";
                    }
                    #endregion
                    // This closes the fypj array and the outer object that were opened when the
                    // JSON build began.
                    resultMsg += "]}";
                    strCode = "200";
                    // On success, resultMsg is embedded as a raw JSON object with no quotes around
                    // it. On failure, the else branch quotes it as a string, so clients must
                    // branch on resultKind.
                    _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":" + resultMsg.TrimEnd(',') + "}");
                }
                else
                {
                    // A validation failure still returns strCode "200". resultKind 0 separates it
                    // from success (1) and from the exception path, where resultKind stays -1 and
                    // nothing is appended to _json.
                    resultKind = 0;
                    strCode = "200";
                    resultMsg = strMsg;
                    _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg.TrimEnd(',') + "\"}");
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to strMsg and passed to AppCallBackCode as the
                // message. strCode is not set in this path.
                strMsg += ex.Message;
                resultKind = -1;
            }
            // The reply wraps whatever _json holds under the "data" key. _json is appended to here
            // but not cleared.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// Performs the same evaluation as Et_getfypj, but also persists the results as a
        /// sj_etjk_fyzc row. The reply is the report that Et_getone_fypjbg builds from the stored
        /// row, not from the local variables.
        /// </summary>
        public string Et_fyzc_submit()
        {
            strMsg = string.Empty;
            int resultKind = -1;
            string resultMsg = string.Empty;
            try
            {
                string userid = Context.Request["userid"];
                string appid = Context.Request["appid"];
                string stoken = Context.Request["stoken"];
                string modelName = Context.Request["model"];
                string sjly = Context.Request["sjly"];
                string etid = Context.Request["etid"];
                string csrq = Context.Request["csrq"];
                string xb = Context.Request["xb"];
                string pjrq = Context.Request["pjrq"];
                DateTime csrq1 = DefaultValue.DefaultValueForNullDate;
                DateTime pjrq1 = DefaultValue.DefaultValueForNullDate;
                string sgstr = Context.Request["sg"];
                string tzstr = Context.Request["tz"];
                string who = Context.Request["who"];
                double sg = 0;
                double tz = 0;
                bool yk = false;
                string jdyyid = string.Empty;
                //校验信息
                if (string.IsNullOrEmpty(appid))
                {
                    strMsg += "App用户身份不能为空；";
                }
                if (string.IsNullOrEmpty(sjly))
                {
                    strMsg += "来源不能为空；";
                }
                if (string.IsNullOrEmpty(pjrq))
                {
                    strMsg += "申请评价日期不能为空；";
                }
                if (string.IsNullOrEmpty(sjly))
                {
                    strMsg += "数据来源不能为空；";
                }
                if (string.IsNullOrEmpty(sgstr) && string.IsNullOrEmpty(tzstr))
                {
                    strMsg += "身高体重同时为空，勿需评价；";
                }
                // As in Et_getfypj, a missing or malformed pjrq throws from this unguarded parse,
                // and the outer catch takes over.
                pjrq1 = DateTime.Parse(pjrq);
                if (string.IsNullOrEmpty(etid))
                {
                    if (string.IsNullOrEmpty(csrq) || string.IsNullOrEmpty(xb))
                    {
                        strMsg += "以游客身份测评时，出生时间和性别不能为空；";
                    }
                    else
                    {
                        try
                        {
                            csrq1 = DateTime.Parse(csrq);
                        }
                        catch (Exception csrqex)
                        {
                            strMsg += "出生时间格式错；";
                        }
                    }
                }
                else
                {
                    // When etid is given, the stored xb and csrq replace the request values. yk is
                    // set only if bSjetbjjbzl also holds a record for that etid.
                    db.sj_et_xse model1 = bSjetxse.GetModel(etid);
                    if (model1 == null)
                    {
                        strMsg += "没有找到给定的儿童；";
                    }
                    else
                    {
                        xb = model1.xb;
                        csrq1 = model1.csrq;
                        db.sj_etbj_jbzl model2 = bSjetbjjbzl.GetModel(etid);
                        if (model2 != null)
                        {
                            yk = true;
                            jdyyid = model2.jdyyid;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(sgstr))
                {
                    try
                    {
                        sg = double.Parse(sgstr);
                    }
                    catch (Exception sgex)
                    {
                        strMsg += "儿童身高值不正确；";
                    }
                }
                if (!string.IsNullOrEmpty(tzstr))
                {
                    try
                    {
                        tz = double.Parse(tzstr);
                    }
                    catch (Exception tzex)
                    {
                        strMsg += "儿童体重值不正确；";
                    }
                }
                //年龄计算0~7岁
                int yl = int.Parse(dateTimeDiff.getAge(csrq1, pjrq1, diffResultFormat.月数));
                if (yl < 0 || yl > 84)
                {
                    strMsg += "只能评价0~7岁儿童；";
                }
                //开始服务
                if (string.IsNullOrEmpty(strMsg))
                {
                    //返回结果局部变量
                    string sg_lcpj1 = string.Empty;
                    string sg_lcpj2 = string.Empty;
                    string sg_lcpj6 = string.Empty;
                    string sg_bfpj1 = string.Empty;
                    string sg_bfpj2 = string.Empty;
                    string tz_lcpj1 = string.Empty;
                    string tz_lcpj2 = string.Empty;
                    string tz_lcpj6 = string.Empty;
                    string tz_bfpj1 = string.Empty;
                    string tz_bfpj2 = string.Empty;
                    string sgtz_lcpj1 = string.Empty;
                    string sgtz_lcpj2 = string.Empty;
                    string sgtz_lcpj6 = string.Empty;
                    string sg_lcpj1_2 = string.Empty;
                    string sg_lcpj2_2 = string.Empty;
                    string sg_lcpj6_2 = string.Empty;
                    string sg_bfpj1_2 = string.Empty;
                    string sg_bfpj2_2 = string.Empty;
                    string tz_lcpj1_2 = string.Empty;
                    string tz_lcpj2_2 = string.Empty;
                    string tz_lcpj6_2 = string.Empty;
                    string tz_bfpj1_2 = string.Empty;
                    string tz_bfpj2_2 = string.Empty;
                    string sgtz_lcpj1_2 = string.Empty;
                    string sgtz_lcpj2_2 = string.Empty;
                    string sgtz_lcpj6_2 = string.Empty;
                    string pjff_tgfypj = string.Empty;
                    string pjff2_tgfypj = string.Empty;
                    Et_fypj.Kind_fypjbz pjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fypjbz pjff2 = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fpezdbz fpezdbzyz = Et_fypj.Kind_fpezdbz.身高体重;
                    Et_fypj.Kind_fypjbz yzpjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                    Et_fypj.Kind_fypjbz yzpjff2 = Et_fypj.Kind_fypjbz.中国0到7岁;
                    // yzb records that the secondary standard is in use. The branches below test
                    // it instead of comparing yzpjff against 中国0到7岁.
                    bool yzb = false;
                    if (yk)
                    {
                        #region
                        if (string.IsNullOrEmpty(who))
                        {
                            pjff = Et_fypj.getPjbz_fordwid(DbHelper._DataBaseDm, jdyyid);
                            pjff2 = pjff;
                        }
                        else
                        {
                            pjff = Et_fypj.getPjbz_forstrname(who);
                            pjff2 = pjff;
                        }
                        #endregion
                    }
                    else
                    {
                        // When no bSjetbjjbzl record exists, the evaluation runs against both
                        // 中国0到7岁 and WHO新修订生长标准, matching the non-yk branch of Et_getfypj.
                        yzb = true;
                        pjff = Et_fypj.Kind_fypjbz.中国0到7岁;
                        yzpjff = Et_fypj.Kind_fypjbz.WHO新修订生长标准;
                        pjff2 = pjff;
                        yzpjff2 = yzpjff;
                    }
                    // The row starts with zt 0 and a creation time. Its key comes from
                    // JImportData.GetTableid() and is read back after the insert.
                    db.sj_etjk_fyzc model = new db.sj_etjk_fyzc();
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.tjid = JImportData.GetTableid();
                    model.appid = appid;
                    // Without etid the row's etid is filled from userid, and model.yk is set to
                    // true. Note that this yk depends only on etid being empty, not on the local
                    // yk variable.
                    if (string.IsNullOrEmpty(etid))
                        model.etid = userid;
                    else
                        model.etid = etid;
                    model.sjly = sjly;
                    model.userid = userid;
                    model.xb = xb;
                    model.csrq = csrq1;
                    model.pjrq = pjrq1;
                    if (string.IsNullOrEmpty(etid))
                        model.yk = true;
                    else
                        model.yk = false;
                    // The standard is stored by its enum name. Et_getone_fypjbg converts it back
                    // through getPjbz_forstrname, so renaming an enum member would break reports
                    // for rows already stored.
                    model.pjff1 = pjff.ToString();
                    // sg is converted to decimal for storage only if it is positive. Otherwise the
                    // sg column and every sg_* column are left unset on the row.
                    if (sg > 0)
                    {
                        model.sg = Convert.ToDecimal(sg);
                        Et_fypj.pj_sg(DbHelper._DataBaseEtbj, pjff, pjff2, xb, sg, csrq1, pjrq1, ref sg_lcpj1, ref sg_lcpj2, 
                            ref sg_lcpj6, ref sg_bfpj1, ref sg_bfpj2);
                        model.sg_lcpj1 = sg_lcpj1;
                        model.sg_lcpj2 = sg_lcpj2;
                        model.sg_lcpj6 = sg_lcpj6;
                        model.sg_bfpj1 = sg_bfpj1;
                        model.sg_bfpj2 = sg_bfpj2;
                        if (yzb)
                        {
                            // pjff2 is written only here, inside the sg > 0 and yzb branch.
                            // Et_getone_fypjbg checks pjff2 to decide whether it renders the
                            // second standard's block.
                            model.pjff2 = yzpjff.ToString();
                            Et_fypj.pj_sg(DbHelper._DataBaseEtbj, yzpjff, yzpjff2, xb, sg, csrq1, pjrq1, ref sg_lcpj1_2, ref sg_lcpj2_2, 
                                ref sg_lcpj6_2, ref sg_bfpj1_2, ref sg_bfpj2_2);
                            model.sg_lcpj1_2 = sg_lcpj1_2;
                            model.sg_lcpj2_2 = sg_lcpj2_2;
                            model.sg_lcpj6_2 = sg_lcpj6_2;
                            model.sg_bfpj1_2 = sg_bfpj1_2;
                            model.sg_bfpj2_2 = sg_bfpj2_2;
                        }
                    }
                    if (tz > 0)
                    {
                        model.tz = Convert.ToDecimal(tz);
                        Et_fypj.pj_tz(DbHelper._DataBaseEtbj, pjff, pjff2, xb, tz, csrq1, pjrq1, ref tz_lcpj1, ref tz_lcpj2, 
                            ref tz_lcpj6, ref tz_bfpj1, ref tz_bfpj2);
                        model.tz_lcpj1 = tz_lcpj1;
                        model.tz_lcpj2 = tz_lcpj2;
                        model.tz_lcpj6 = tz_lcpj6;
                        model.tz_bfpj1 = tz_bfpj1;
                        model.tz_bfpj2 = tz_bfpj2;
                        if (yzb)
                        {
                            Et_fypj.pj_tz(DbHelper._DataBaseEtbj, yzpjff, yzpjff2, xb, tz, csrq1, pjrq1, ref tz_lcpj1_2, ref tz_lcpj2_2, 
                                ref tz_lcpj6_2, ref tz_bfpj1_2, ref tz_bfpj2_2);
                            model.tz_lcpj1_2 = tz_lcpj1_2;
                            model.tz_lcpj2_2 = tz_lcpj2_2;
                            model.tz_lcpj6_2 = tz_lcpj6_2;
                            model.tz_bfpj1_2 = tz_bfpj1_2;
                            model.tz_bfpj2_2 = tz_bfpj2_2;
                        }
                    }
                    if (sg > 0 && tz > 0)
                    {
                        Et_fypj.pj_sgtz(DbHelper._DataBaseEtbj, pjff, xb, sg, tz, csrq1, pjrq1, ref sgtz_lcpj1, ref sgtz_lcpj2, 
                            ref sgtz_lcpj6);
                        model.sgtz_lcpj1 = sgtz_lcpj1;
                        model.sgtz_lcpj2 = sgtz_lcpj2;
                        model.sgtz_lcpj6 = sgtz_lcpj6;
                        if (yzb)
                        {
                            Et_fypj.pj_sgtz(DbHelper._DataBaseEtbj, yzpjff, xb, sg, tz, csrq1, pjrq1, ref sgtz_lcpj1_2, ref sgtz_lcpj2_2, 
                                ref sgtz_lcpj6_2);
                            model.sgtz_lcpj1_2 = sgtz_lcpj1_2;
                            model.sgtz_lcpj2_2 = sgtz_lcpj2_2;
                            model.sgtz_lcpj6_2 = sgtz_lcpj6_2;
                        }
                    }
                    // tgfypj is always computed and stored. tgfypj_2 is computed and stored only
                    // when yzb is true.
                    pjff_tgfypj =Et_fypj.pj_tgfypj(DbHelper._DataBaseEtbj,fpezdbzyz, pjff, tz_lcpj1, sg_lcpj1, sgtz_lcpj1, xb, yl, sg, tz); 
                    model.tgfypj = pjff_tgfypj;
                    if (yzb)
                    {
                        pjff2_tgfypj =Et_fypj.pj_tgfypj(DbHelper._DataBaseEtbj, fpezdbzyz, yzpjff, tz_lcpj1_2, sg_lcpj1_2, sgtz_lcpj1_2, xb, yl, sg, tz); 
                        model.tgfypj_2 = pjff2_tgfypj;
                    }
                    // yl is stored so that the report can call getPjbzz without recomputing the
                    // age. sznl keeps the age in 年月日 format.
                    model.yl = yl;
                    model.sznl = eroStandComm.dateTimeDiff.getAge(csrq1, pjrq1, eroStandComm.diffResultFormat.年月日);
                    // The row must be added before Et_getone_fypjbg runs, because that method
                    // reads it back by tjid. If the record is not found, resultMsg is an empty
                    // string.
                    bSjetjkfyzc.Add(model);
                    //result
                    resultMsg=Et_getone_fypjbg("jkzc",model.tjid);
                    resultKind = 1;
                    strCode = "200";
                    // As in Et_getfypj, a successful resultMsg is embedded unquoted as a JSON
                    // object, while a validation failure returns resultKind 0 with the messages
                    // quoted.
                    _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":" + resultMsg.TrimEnd(',') + "}");
                }
                else
                {
                    resultKind = 0;
                    strCode = "200";
                    resultMsg = strMsg;
                    _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg.TrimEnd(',') + "\"}");
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
                resultKind = -1;
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Builds the growth-report JSON for a stored evaluation. Only the ywb value "jkzc" is
        /// handled, and it reads a sj_etjk_fyzc row by tjid. Any other ywb, or a tjid with no row,
        /// returns an empty string.
        /// </summary>
        private string Et_getone_fypjbg(string ywb,string tjid)
        {
            string onemodel = string.Empty;
            string tgfypjbg = string.Empty;
            if (ywb=="jkzc")
            {
                #region
                db.sj_etjk_fyzc model = bSjetjkfyzc.GetModel(tjid);
                if (model != null)
                {
                    // The output matches Et_getfypj's shape but adds 测评时间, which is pjrq as a
                    // short date string. The age is recomputed from the stored csrq and pjrq.
                    tgfypjbg = "{\"性别\":\"" + model.xb + "\"," +
                        "\"测评时间\":\"" + model.pjrq.ToShortDateString() + "\"," +
                        "\"年龄\":\"" + eroStandComm.dateTimeDiff.getAge(model.csrq, model.pjrq, eroStandComm.diffResultFormat.年月日) + "\"," +
                        "\"fypj\":[";
                    // The stored name in pjff1 is converted back to a standard. That standard
                    // supplies the display name and is also passed to every getPjbzz lookup in the
                    // first block.
                    string fypjbzmc = Et_fypj.getPjmc_forpjbz(Et_fypj.getPjbz_forstrname(model.pjff1));
                    tgfypjbg += "{\"评价标准\":\"" + fypjbzmc + "\",\"pjjg\":[{";
                    // Stored sg and tz values that are not positive omit their fields, which
                    // matches the gating used when the row was written.
                    if (model.sg > 0)
                    {
                        tgfypjbg += "\"身高评价\":\"" + model.sg_lcpj6 + "\",";
                        tgfypjbg += "\"身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nlsg", Et_fypj.getPjbz_forstrname(model.pjff1), model.xb, model.yl, 0, 0) + "],";
                    }
                    if (model.tz > 0)
                    {
                        tgfypjbg += "\"体重评价\":\"" + model.tz_lcpj6 + "\",";
                        tgfypjbg += "\"体重标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nltz", Et_fypj.getPjbz_forstrname(model.pjff1), model.xb, model.yl, 0, 0) + "],";
                    }
                    if (model.sg > 0 && model.tz > 0)
                    {
                        tgfypjbg += "\"身高对体重评价\":\"" + model.sgtz_lcpj6 + "\",";
                        // The stored decimals are converted back to double for the bz_et_sgtz
                        // lookup, because that lookup depends on the actual measurements.
                        tgfypjbg += "\"体重对身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_sgtz", Et_fypj.getPjbz_forstrname(model.pjff1), model.xb, model.yl, Convert.ToDouble(model.sg), Convert.ToDouble(model.tz)) + "],";
                    }
                    tgfypjbg += "\"体格发育评价\":\"" + model.tgfypj + "\"";
                    tgfypjbg += "}]}";
                    #region
                    // A non-empty pjff2 is the only signal that a secondary standard was
                    // evaluated. Its block reads the _2 columns and tgfypj_2 from the row.
                    if (!string.IsNullOrEmpty(model.pjff2))
                    {
                        fypjbzmc = Et_fypj.getPjmc_forpjbz(Et_fypj.getPjbz_forstrname(model.pjff2));
                        tgfypjbg += ",{\"评价标准\":\"" + fypjbzmc + "\",\"pjjg\":[{";
                        if (model.sg > 0)
                        {
                            tgfypjbg += "\"身高评价\":\"" + model.sg_lcpj6_2 + "\",";
                            tgfypjbg += "\"身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nlsg", Et_fypj.getPjbz_forstrname(model.pjff2), model.xb, model.yl, 0, 0) + "],";
                        }
                        if (model.tz > 0)
                        {
                            tgfypjbg += "\"体重评价\":\"" + model.tz_lcpj6_2 + "\",";
                            tgfypjbg += "\"体重标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_nltz", Et_fypj.getPjbz_forstrname(model.pjff2), model.xb, model.yl, 0, 0) + "],";
                        }
                        if (model.sg > 0 && model.tz > 0)
                        {
                            tgfypjbg += "\"体重对身高评价\":\"" + model.sgtz_lcpj6_2 + "\",";
                            tgfypjbg += "\"体重对身高标准值\":[" + Et_fypj.getPjbzz(DbHelper._DataBaseEtbj, "bz_et_sgtz", Et_fypj.getPjbz_forstrname(model.pjff2), model.xb, model.yl, Convert.ToDouble(model.sg), Convert.ToDouble(model.tz)) + "],";
                        }
                        tgfypjbg += "\"体格发育评价\":\"" + model.tgfypj_2 + "\"";
                        tgfypjbg += "}]}";
                    }
                    #endregion
                    tgfypjbg += "]}";
                }
                #endregion
            }
            // The return value is a JSON object string, or empty when nothing matched. The caller
            // appends it unquoted.
            return tgfypjbg;
        }

        #endregion
        /// <summary>
        /// Books an appointment from the request's booking fields and stores it as a sj_ty_jcyy
        /// row. The stored record is returned through Et_ywsj_getonemodel("jcyy", sjid). All
        /// validation problems, including those from Et_yygl.ValidCheck, are collected in strMsg
        /// before the insert is attempted.
        /// </summary>
        public string Et_yygl_yy_submit()
        {
            strMsg = string.Empty;
            string userid = Context.Request["userid"];
            string stoken = Context.Request["stoken"];
            string etid = Context.Request["etid"];
            string model = Context.Request["model"];
            //公共
            string yyxxid = Context.Request["yyxxid"];//预约选项ID
            string yymc = Context.Request["yymc"];//预约名称
            string yyly = Context.Request["yyly"];//预约来源
            string fwdx_dyb = Context.Request["fwdx_dyb"];//服务对象取值表名
            string fwdxid = Context.Request["fwdxid"];//服务对象ID
            DateTime yyfwrq = DefaultValue.DefaultValueForNullDate;//服务日期
            try
            {
                // yyfwrq is parsed here first, before the validation block. A failure at this
                // point appends the raw exception message, and the date is parsed again further
                // down.
                yyfwrq = DateTime.Parse(Context.Request["yyfwrq"]);//服务日期
            }
            catch (Exception yyfwrqex)
            {
                strMsg += yyfwrqex.Message;
            }
            string sxw = Context.Request["sxw"];//上下午
            string yyfwdwid = Context.Request["yyfwdwid"];//预约服务队伍ID
            string yyfwdwmc = Context.Request["yyfwdwmc"];
          
            //校验信息
            int resultKind = -1;
            string resultMsg = string.Empty;
            // Each check appends its own message and nothing returns early, so a single reply can
            // list every missing field at once.
            if (string.IsNullOrEmpty(userid)) 
            {
                strMsg += "App用户身份不能为空；";
            }
            if (string.IsNullOrEmpty(yyxxid))
            {
                strMsg += "预约项目不能为穸；";
            }
            if (string.IsNullOrEmpty(stoken))
            {
                strMsg += "登录令牌不能为空；";
            }
            if (string.IsNullOrEmpty(sxw))
            {
                strMsg += "上下午不能为空；";
            }
            if (string.IsNullOrEmpty(yymc))
            {
                strMsg += "业务（预约）名称不能为空；";
            }
            if (string.IsNullOrEmpty(yyly))
            {
                strMsg += "来源不能为空；";
            }
            if (string.IsNullOrEmpty(fwdxid))
            {
                strMsg += "儿童身份不能为空；";
            }
            if (string.IsNullOrEmpty(fwdx_dyb))
            {
                strMsg += "服务对象来源不能为空；";
            }
            // yyly must be exactly "app", "pad" or "pczx", and the comparison is case-sensitive.
            // An empty yyly therefore fails both this check and the empty check above.
            if ((yyly != "app") && (yyly != "pad") && (yyly != "pczx"))
            {
                strMsg += "来源类别值不正确!";
            }
            if (string.IsNullOrEmpty(yyfwdwid))
            {
                strMsg += "预约单位不能为空；";
            }
            // On this second parse, a missing yyfwrq adds one message and a malformed one adds
            // another. When either happens, yyfwrq stays at DefaultValue.DefaultValueForNullDate.
            if (string.IsNullOrEmpty(Context.Request["yyfwrq"]))
            {
                strMsg += "预约日期不能空；";
            }
            else
            {
                try
                {
                    yyfwrq = DateTime.Parse(Context.Request["yyfwrq"]);
                }
                catch (Exception ex)
                {
                    strMsg += "预约日期格式不正确；";
                }
            }
            try
            {
                // The row is built even when validation has already failed, so that
                // Et_yygl.ValidCheck can still run and add its own warnings. Only the Add call is
                // gated on strMsg being empty.
                db.sj_ty_jcyy model1 = new db.sj_ty_jcyy();
                model1.sjid = JImportData.GetTableid();
                model1.yyxxid = yyxxid;
                model1.yymc = yymc;
                model1.yyfs = yyly;
                model1.fwdxid = fwdxid;
                model1.fwdx_dyb = fwdx_dyb;
                model1.yyfwrq = yyfwrq;
                model1.yysj = DateTime.Now;
                model1.yydwid = yyfwdwid;
                model1.yydw = yyfwdwmc;//实际预约服务队伍名称
                model1.sxw = sxw;//上下午
                model1.userid = userid;
                model1.zt = 0;
                model1.cjrq = DateTime.Now;
                model1.last_modified = DateTime.Now;
                //订单号
                model1.yyh = Etcommfunc.Et_yygl.Getorderno(model1);
                // The order number comes from Getorderno, which receives the filled model, so
                // every field it may read must be set before this call. ValidCheck reports its
                // problems through strWarning.
                string strWarning = string.Empty;
                if (!Etcommfunc.Et_yygl.ValidCheck(model1,ref strWarning))
                {
                    strMsg += strWarning;
                }
                // The insert happens only when no check at all produced a message. The reply body
                // is then fetched for the new sjid through Et_ywsj_getonemodel.
                if (string .IsNullOrEmpty (strMsg))
                {
                    dbll.bSjtyjcyy.Add(model1);
                    strCode = "200";
                    resultKind = 1;
                    resultMsg=Et_ywsj_getonemodel("jcyy", model1.sjid);
                }
                else
                {
                    strCode = "200";
                    resultKind = -1;
                    // A failure uses resultKind -1 and a fixed summary text. The detailed reasons
                    // are in strMsg, which reaches the client as the AppCallBackCode message.
                    resultMsg = "提交数据逻辑校验失败；" ;
                }
                
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            // resultKind decides the quoting. Value 1 embeds resultMsg as raw JSON, while any
            // other value quotes it as a string. If the insert block throws, resultKind stays -1
            // and resultMsg stays empty.
            if (resultKind == 1)
            {
                _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":" + resultMsg + "}");
            }
            else
            {
                _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\"}");
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
    }
}

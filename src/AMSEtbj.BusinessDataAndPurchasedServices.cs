/*
 * Two request handlers for the mobile app sit here, along with a helper that doubles single
 * quotes. The first reads a follow-up record and an optional list of risk-factor rows as JSON from
 * request fields and checks them. It recomputes age and growth evaluations, then runs every insert
 * or update as one SQL batch and returns the saved record. The second totals purchased-service
 * fees over a date range for one service unit, a township or a county, and builds the JSON reply
 * by hand into _json. Both handlers reset the shared strMsg field, add every error to it, and do
 * the real work only while it stays empty.
 */
using db;
using JDBGeneral;
using JGeneral;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        #region App，儿童保健业务数据提交Et_ywsj_submit
        /// <summary>
        /// App，儿童保健业务数据提交(规范)
        /// </summary>
        /// <returns></returns>
        public string Et_ywsj_submit()
        {
            #region 定义部分
            // All four parameters come from the raw request. A missing one adds a message in the
            // checks below rather than throwing, so the caller gets every missing field in one
            // reply.
            string ywdm = Context.Request["ywdm"];//业务代码
            string userid = Context.Request["userid"]; //App用户身份代码
            string czlx = Context.Request["czlx"];//操作类型
            string czyid = Context.Request["czyid"];//操作员身份
            // This stays empty unless the save succeeds. It is then replaced by the JSON of the
            // stored record and passed as the "data" part of the reply.
            string jsonObject = string.Empty;
            #endregion

            #region  检查参数
            try
            {
                // One builder collects every SQL statement, each ended with ";": the main record
                // first, then the detail rows. The whole text is then run as a single batch.
                StringBuilder sb = new StringBuilder();
                // strMsg is an instance field. It must be cleared here so that text from an
                // earlier call on the same instance cannot block the strMsg empty test further
                // down.
                strMsg = string.Empty;

                if (string.IsNullOrEmpty(ywdm)) strMsg += "业务类别不能为空！";
                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份代码不能为空！";
                if (string.IsNullOrEmpty(czlx)) strMsg += "操作类型不能为为空!";
                if (string.IsNullOrEmpty(czyid)) strMsg += "操作员身份不能为空！";


                //通过czyid来获取操作对象
                AMS_Login amslogin = new AMS_Login(Context);
                // This sets the shared Czy field. Its dwid is later copied onto new records as
                // both the unit and the follow-up unit.
                Czy = amslogin.GetOperator(Context.Request["czyid"]);


                //中间参数
                string Czy_dwid = string.Empty;//操作员身份
                string App_sjlx = string.Empty;//随访记录
                string strmsg1 = string.Empty;
                string qsraeserr = string.Empty;
                string error = string.Empty;
                string strerr = string.Empty;


                #region 儿童保健
                // Only this one business code is handled. Any other ywdm value falls through, so
                // the reply carries only the parameter messages, if there are any, and strCode
                // keeps its current value.
                if (ywdm == "sj_etbj_gweza_sfjl")
                {
                    strmsg1 = "sj_etbj_zagl_fz";
                    // Both request fields hold JSON text: gweza_sfjl is one record object and
                    // gweza_gwys is an optional array of risk-factor rows.
                    App_sjlx = Context.Request["gweza_sfjl"];
                    qsraeserr = Context.Request["gweza_gwys"];

                    if (string.IsNullOrEmpty(App_sjlx)) strMsg += "随访记录不能为空！";
                    else
                    {
                        // Because of the else-if, at most one character message is added per
                        // field. The risk-factor text is only checked when the record text is
                        // present.
                        if (App_sjlx.IndexOf(";") > 0) { strMsg += "随访记录中不能存在半角分号：“;”"; }
                        else if (App_sjlx.IndexOf("'") > 0) { strMsg += "随访记录中不能存在半角单引号“‘”"; }
                        if (!string.IsNullOrEmpty(qsraeserr))
                        {
                            if (qsraeserr.IndexOf(";") > 0) { strMsg += "高危因素中不能存在半角分号“;”"; }
                            else if (qsraeserr.IndexOf("'") > 0) { strMsg += "高危因素中不能存在半角单引号“'”"; }
                        }
                    }

                    // AppCheckOperator decides whether this operator may perform czlx on the given
                    // table. On refusal its text is added to strMsg, and that alone stops the
                    // save.
                    if (!AppCheckOperator(strmsg1, czlx, out Czy_dwid, out strerr)) strMsg += strerr; //对操作员进行检查
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        try
                        {
                            // If the JSON cannot be parsed, the exception is caught by the inner
                            // catch and its message becomes part of the reply.
                            sj_etbj_gweza_sfjl ETmodel = JsonHelper.DeserializeJsonToObject<sj_etbj_gweza_sfjl>(App_sjlx);
                            ETmodel.last_modified = System.DateTime.Now;

                            // The list starts empty, so with no risk-factor text the detail loop
                            // further down adds nothing to the batch.
                            List<sj_etbj_gweza_gwys> model2 = new List<sj_etbj_gweza_gwys>();
                            if (!string.IsNullOrEmpty(qsraeserr))
                                model2 = JsonHelper.DeserializeJsonToObject<List<sj_etbj_gweza_gwys>>(qsraeserr);

                            ETmodel.last_modified = System.DateTime.Now;

                            sj_etbj_gweza_sfjl model = null;

                            #region  生成ID和赋值
                            // The operation type is compared with the enum member's name. Any
                            // other non-empty czlx value takes the update path.
                            if (czlx == OperateMode10.Add.ToString())//新增
                            {

                                model = new sj_etbj_gweza_sfjl();

                                // A new id is made from the operator id. If it is longer than 40
                                // characters, only its last 40 are kept: a 45-character id drops
                                // its first 5.
                                string sjid = JImportData.GetTableid(czyid);
                                if (sjid.Length > 40)
                                {
                                    sjid = sjid.Substring(sjid.Length - 40);
                                }

                                model.sjid = sjid;
                                model.gwezaid = ETmodel.gwezaid;
                                model.sjmc = ETmodel.sjmc;
                                model.rq = ETmodel.rq;
                                model.nl = ETmodel.nl;
                                model.yl = ETmodel.yl;
                                model.sznl = ETmodel.sznl;
                                model.sffs = ETmodel.sffs;
                                model.tz = ETmodel.tz;
                                model.sc = ETmodel.sc;
                                model.zhg = ETmodel.zhg;
                                model.sfjl = ETmodel.sfjl;
                                model.jbzd = ETmodel.jbzd;
                                model.zdjy = ETmodel.zdjy;
                                model.xss = ETmodel.xss;
                                model.yyrq = ETmodel.yyrq;
                                model.yyrq_xingq = ETmodel.yyrq_xingq;
                                model.sfys = ETmodel.sfys;
                                model.sfdwmc = ETmodel.sfdwmc;
                                // Unit fields are taken from the logged-in operator, not from the
                                // client JSON, on both the add and the update path.
                                model.sfdwid = Czy.dwid;
                                model.cjrq = System.DateTime.Now;
                                model.last_modified = System.DateTime.Now;
                                model.dwid = Czy.dwid;
                                // A new record starts with status 0. The age lookup below also
                                // reads the parent record with the status filter zt=0.
                                model.zt = 0;

                            }
                            else//修改
                            {
                                // The update path loads the stored row by the client's sjid and
                                // overwrites only the fields listed. Fields not set here, such as
                                // sjmc, cjrq, dwid and zt, keep their stored values.
                                model = dbll.bSjetbjgwezasfjl.GetModel(ETmodel.sjid);

                                model.sjid = ETmodel.sjid;
                                model.gwezaid = ETmodel.gwezaid;
                                model.rq = ETmodel.rq;
                                model.nl = ETmodel.nl;
                                model.yl = ETmodel.yl;
                                model.sznl = ETmodel.sznl;
                                model.sffs = ETmodel.sffs;
                                model.tz = ETmodel.tz;
                                model.sc = ETmodel.sc;
                                model.zhg = ETmodel.zhg;
                                model.sfjl = ETmodel.sfjl;
                                model.jbzd = ETmodel.jbzd;
                                model.zdjy = ETmodel.zdjy;
                                model.xss = ETmodel.xss;
                                model.yyrq = ETmodel.yyrq;
                                model.yyrq_xingq = ETmodel.yyrq_xingq;
                                model.sfys = ETmodel.sfys;
                                model.sfdwmc = ETmodel.sfdwmc;
                                model.sfdwid = Czy.dwid;
                                model.last_modified = System.DateTime.Now;

                                ETmodel.gxrq = System.DateTime.Now;
                                ETmodel.gxczyxm = czyid;
                            }
                            #endregion
                            #region 前期将年龄重新计算，如果是添加模式也还是要
                            #region 获取年龄
                            // The child's sex and birth date are read by joining the child table
                            // to the parent record on gwezaid. The id is quoted through SqlText.
                            // If no row matches, Rows[0] throws and the message is added by the
                            // inner catch.
                            string strsql2 = "select xse.etid,xse.xm,xse.csrq,xse.xb from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza gweza on xse.etid=gweza.etid and gweza.gwezaid='" + SqlText(model.gwezaid) + "' and gweza.zt=0";
                            System.Data.DataTable dt2 = DbHelper.Query(strsql2).Tables[0];
                            dt2.Dispose();
                            string xb = dt2.Rows[0]["xb"].ToString();
                            DateTime dtcsrq = System.Convert.ToDateTime(dt2.Rows[0]["csrq"].ToString());
                            DateTime dtrq = model.rq;
                            
                            // Age at the visit is worked out from birth date to visit date.
                            // Whatever the client sent for nl and yl is replaced by the first two
                            // parts of the difference, and sznl by getAge.
                            int[] ints = eroStandComm.dateTimeDiff.toResult(dtcsrq, dtrq, eroStandComm.diffResultFormat.ymd);
                            model.nl=System.Convert.ToByte(ints[0]);
                            model.yl=System.Convert.ToByte(ints[1]);
                            model.sznl=eroStandComm.dateTimeDiff.getAge(dtcsrq, dtrq, eroStandComm.diffResultFormat.age);
                            #endregion
                            #region 1计算身高，体重，身高+体重的评价
                            Etcommfunc.Et_fypj.Kind_fypjbz fypjbz0 = new Etcommfunc.Et_fypj.Kind_fypjbz();
                            Etcommfunc.Et_fypj.Kind_fypjbz fypjbz_null = new Etcommfunc.Et_fypj.Kind_fypjbz();
                            Etcommfunc.Et_fypj.Kind_fpezdbz fpezdbz0 = Etcommfunc.Et_fypj.Kind_fpezdbz.T0007004;
                            Etcommfunc.Et_fypj.Kind_fypjbz fypjbz_dwd = new Etcommfunc.Et_fypj.Kind_fypjbz();
                            Etcommfunc.Et_fypj.Kind_fypjbz fypjbz_dwdjd = new Etcommfunc.Et_fypj.Kind_fypjbz();

                            bool boolXsbz = false;

                            // The evaluation standard depends on the record's unit. The same
                            // standard is passed as both the general and the unit standard to the
                            // height and weight evaluations.
                            fypjbz0 = Etcommfunc.Et_fypj.getPjbz_fordwid(DbHelper._DataBaseDm, model.dwid);//根据单位获取评价标准
                            fypjbz_dwd = fypjbz0;

                            double dsc = System.Convert.ToDouble(model.sc);//身高
                            double dtz = System.Convert.ToDouble(model.tz);//体重

                            string sc_lcpm1 = string.Empty;
                            string sc_lcpj1 = string.Empty;
                            string sc_lcpj5 = string.Empty;
                            string sc_lcpd1 = string.Empty;
                            string sc_lcpd2 = string.Empty;

                            string tz_lcpm1 = string.Empty;
                            string tz_lcpj1 = string.Empty;
                            string tz_lcpj5 = string.Empty;
                            string tz_lcpd1 = string.Empty;
                            string tz_lcpd2 = string.Empty;

                            string sgtz_lcpd1 = string.Empty;
                            string sgtz_lcpj1 = string.Empty;
                            string sgtz_lcpj5 = string.Empty;
                            //身高
                            if (dsc > 0)
                            {
                                // Height is evaluated only when it is positive. A zero or missing
                                // height leaves its result strings empty, and an update then
                                // stores those empty strings.
                                Etcommfunc.Et_fypj.pj_sg(DbHelper._DataBaseEtbj, fypjbz0, fypjbz_dwd, xb, dsc, dtcsrq, dtrq, ref sc_lcpm1, ref sc_lcpj1, ref sc_lcpj5, ref sc_lcpd1, ref sc_lcpd2);
                            }
                            //体重
                            if (dtz > 0)
                            {
                                Etcommfunc.Et_fypj.pj_tz(DbHelper._DataBaseEtbj, fypjbz0, fypjbz_dwd, xb, dtz, dtcsrq, dtrq, ref tz_lcpm1, ref tz_lcpj1, ref tz_lcpj5, ref tz_lcpd1, ref tz_lcpd2);
                            }
                            //身高+体重
                            if (dsc > 0 && dtz > 0)
                            {
                                // The combined height-for-weight evaluation needs both values to
                                // be positive.
                                Etcommfunc.Et_fypj.pj_sgtz(DbHelper._DataBaseEtbj, fypjbz0, xb, dsc, dtz, dtcsrq, dtrq, ref sgtz_lcpd1, ref sgtz_lcpj1, ref sgtz_lcpj5);
                            }
                            // Only some of the out values are kept: the first and fifth of each
                            // evaluation go into the columns ending in 1 and 6. The rest are
                            // discarded.
                            model.sc_lcpj1 = sc_lcpm1;
                            model.sc_lcpj6 = sc_lcpj5;
                            model.tz_lcpj1 = tz_lcpm1;
                            model.tz_lcpj6 = tz_lcpj5;
                            model.sgtz_lcpj1 = sgtz_lcpd1;
                            model.sgtz_lcpj6 = sgtz_lcpj5;
                            #endregion
                            #region 2 xss评价
                            string xss_pj = string.Empty;
                            // The integer default value marks an xss that was never entered. Its
                            // evaluation is stored as an empty string instead of being computed.
                            if (model.xss == eroStandComm.DefaultValue.DefaultValueForInt) xss_pj = string.Empty;//如果是默认值，就设置为空
                            else Etcommfunc.Et_fypj.pj_xss(model.xss, ref xss_pj);//评价结果通过xss_pj返回
                            model.xss_pj = xss_pj;
                            #endregion
                            #endregion
                            // The main record's statement must come first in the batch so that the
                            // detail statements follow it within the same execution.
                            if (czlx == OperateMode10.Add.ToString())
                                sb.Append(dbll.bSjetbjgwezasfjl.AddSql(model)).Append(";");
                            else
                                sb.Append(dbll.bSjetbjgwezasfjl.UpdateSql(model)).Append(";");

                            if (model2.Count > 0)
                            {
                                // xhs numbers the detail rows 1, 2, 3 in list order, and it counts
                                // every item, updated ones too. Being a byte, it wraps to 0 after
                                // 255 in the default unchecked context.
                                byte xhs = 0;
                                foreach (sj_etbj_gweza_gwys item in model2)
                                {
                                    xhs++;
                                    item.last_modified = System.DateTime.Now;//明细的modified

                                    // A detail row with no sjid is new and gets a fresh id made
                                    // from the operator's unit id. Any row that has an sjid is
                                    // loaded and updated in place.
                                    if (string.IsNullOrEmpty(item.sjid))//新增
                                    {
                                        sj_etbj_gweza_gwys gwezagwysForAdd = new sj_etbj_gweza_gwys();
                                        gwezagwysForAdd.sjid = JImportData.GetTableid(Czy.dwid);
                                        gwezagwysForAdd.gwezaid = item.gwezaid;
                                        gwezagwysForAdd.xh = xhs;
                                        gwezagwysForAdd.yslb = item.yslb;
                                        gwezagwysForAdd.gwys = item.gwys;
                                        gwezagwysForAdd.gwys_mx = item.gwys_mx;
                                        gwezagwysForAdd.fxsj = item.fxsj;
                                        gwezagwysForAdd.fxdwid = Czy.dwid;
                                        gwezagwysForAdd.fxdwmc = item.fxdwmc;
                                        gwezagwysForAdd.fxys = item.fxys;
                                        gwezagwysForAdd.ly = item.ly;
                                        // Rows added here are marked with the literal "app" plus
                                        // the calling app user id.
                                        gwezagwysForAdd.dyb = "app";
                                        gwezagwysForAdd.dybid = userid;
                                        gwezagwysForAdd.zhg = item.zhg;
                                        gwezagwysForAdd.dwid = Czy.dwid;
                                        gwezagwysForAdd.last_modified = DateTime.Now;
                                        sb.Append(dbll.bSjetbjgwezagwys.AddSql(gwezagwysForAdd)).Append(";");
                                    }
                                    else//更改
                                    {
                                        // An update copies only the descriptive fields. gwezaid,
                                        // xh, fxdwid and the unit of the stored row are left as
                                        // stored.
                                        sj_etbj_gweza_gwys gwezagwysForUpdate = dbll.bSjetbjgwezagwys.GetModel(item.sjid);

                                        gwezagwysForUpdate.yslb = item.yslb;
                                        gwezagwysForUpdate.gwys = item.gwys;
                                        gwezagwysForUpdate.gwys_mx = item.gwys_mx;
                                        gwezagwysForUpdate.fxsj = item.fxsj;
                                        gwezagwysForUpdate.fxdwmc = item.fxdwmc;
                                        gwezagwysForUpdate.fxys = item.fxys;
                                        gwezagwysForUpdate.ly = item.ly;
                                        gwezagwysForUpdate.zhg = item.zhg;
                                        gwezagwysForUpdate.last_modified = System.DateTime.Now;
                                        sb.Append(dbll.bSjetbjgwezagwys.UpdateSql(gwezagwysForUpdate)).Append(";");
                                    }
                                }
                            }

                            //处理端口服务提交数据：
                            ArrayList addList = new ArrayList();
                            // The whole batch goes in as one list element, so it runs as one
                            // multi-statement command.
                            addList.Add(sb.ToString());

                            // The batch is first passed to ExecuteSqlTranVal. Only when that
                            // returns true is it run through ExecuteSqlTran and success reported;
                            // otherwise the returned error text is added to strMsg.
                            if (!DbHelper.ExecuteSqlTranVal(addList, ref error)) strMsg += error;
                            else
                            {
                                //执行单位数据
                                DbHelper.ExecuteSqlTran(addList);
                                strCode = "200";
                                strMsg = "高危儿随访数据保存成功";
                                // The stored record is fetched again by its id, so the reply
                                // reflects what was saved.
                                jsonObject = Et_ywsj_getonemodel("gweza_sfjl", model.sjid);
                            }

                        }
                        catch (Exception e3)
                        { strMsg += e3.Message; }
                    };
                }
                #endregion

            }
            catch (Exception er)
            { strMsg += er.Message; }

            // Every path ends here. strCode is set to "200" only on success; otherwise the
            // accumulated strMsg explains the failure.
            return JString.CallBackCode(strCode, strMsg, "data", jsonObject);
            #endregion
        }
        #endregion

        #region 购买式服务统计表(规范)Et_ywsj_gmsfwtj
        /// <summary>
        /// 购买式服务统计表(规范)
        /// </summary>
        /// <returns></returns>
        public string Et_ywsj_gmsfwtj()
        {
            #region 1参数获取检查
            string userid = Context.Request["userid"];
            string czyid = Context.Request["czyid"];
            // tjfs picks the scope: "fwdw" for one service unit, "xiang" for a township, "xian"
            // for a county. Any other value is rejected.
            string strTjfs = Context.Request["tjfs"];
            string strFwsj1 = Context.Request["fwsj1"];//服务起始时间
            string strFwsj2 = Context.Request["fwsj2"];//服务结束时间
            string strHklbmc = Context.Request["hkmc"];//户口名称
            string strDqid = Context.Request["dqid"];//地区身份（根据县和乡来查）
            string strFwdwid = Context.Request["fwdwid"];//服务单位身份
            // These flags pick which unit levels are counted. The county branch matches them to
            // dwdm.xzjb values 4, 5 and 6, and the township branch uses only 5 and 6.
            bool boolXian = false;//是否包含县级
            bool boolXiang = false;//是否包含乡级
            bool boolCun = false;//是否包含村级

            strMsg = string.Empty;

            if (string.IsNullOrEmpty(userid)) strMsg += "移动端用户身份不能为空！";
            if (string.IsNullOrEmpty(czyid)) strMsg += "操作员身份不能为空！";
            if (string.IsNullOrEmpty(strTjfs)) strMsg += "统计方式不能为空！";
            if (string.IsNullOrEmpty(strFwsj1)) strMsg += "统计服务起始时间不能为空！";
            if (string.IsNullOrEmpty(strFwsj2)) strMsg += "统计服务结束时间不能为空！";
            if (string.IsNullOrEmpty(strHklbmc)) strMsg += "户口名称不能为空！";

            // In unit mode the area id is taken from the unit's own record, overriding any dqid
            // sent in the request.
            if (strTjfs == "fwdw")//按服务单位来查
            {
                if (string.IsNullOrEmpty(strFwdwid)) strMsg += "统计的服务单位身份不能为空！";
                else
                {
                    dm_dwdm dwModel = dbll.bDmdwdm.GetModel(strFwdwid);
                    strDqid = dwModel.dqid;
                }
            }
            else if (strTjfs == "xiang" || strTjfs == "xian")
            {
                if (string.IsNullOrEmpty(strDqid)) strMsg += "统计的辖区不能为空！";
                try
                {
                    // Convert.ToBoolean gives false for a missing value and reads "true" or
                    // "false" in any case. Any other text throws, and that exception is caught and
                    // added to strMsg.
                    if (strTjfs == "xian") boolXian = Convert.ToBoolean(Context.Request["xian"]);
                    if (strTjfs == "xian" || strTjfs == "xiang")
                    {
                        boolXiang = Convert.ToBoolean(Context.Request["xiang"]);
                        boolCun = Convert.ToBoolean(Context.Request["cun"]);
                    }
                    if (strTjfs == "xian")
                    {
                        // This check guarantees at least one level flag, which the county branch
                        // needs when it cuts the trailing "or" from its filter.
                        if (!boolXian && !boolXiang && !boolCun) strMsg += "县乡村级单位至少要选择一样！";
                    }
                    if (strTjfs == "xiang")
                    {
                        if (!boolXiang && !boolCun) strMsg += "乡村级单位至少要选择一样！";
                    }
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }
            else
            {
                strMsg += "统计类型没在合法范围内!";
            }
            //通过czyid来获取操作对象
            AMS_Login amslogin = new AMS_Login(Context);
            Czy = amslogin.GetOperator(Context.Request["czyid"]);

            string strWhere = string.Empty;

            // Unlike the submit handler, this one refuses to run without a resolved operator.
            if (Czy == null)
                strMsg += "操作员登录失败";

            string strFwdwmc = string.Empty;
            string strHkzbms = string.Empty;
            string strHklbmc1 = string.Empty;
            // The helper turns the registration-type name into a display name, a SQL fragment
            // (strHkzbms) and a unit name. A false return means the name is not valid for the
            // area.
            if (!getHklbForHklbmc(strDqid, strHklbmc, out strHklbmc1, out strHkzbms, out strFwdwmc))
            {
                strMsg += "户口名称没在合法范围！";
            }

            try
            {
                // Both dates are normalised to yyyy-MM-dd. The end is moved one day on, so a day D
                // becomes D+1 and the fwsj < end tests include all of day D.
                DateTime dtime = Convert.ToDateTime(strFwsj1);
                strFwsj1 = dtime.ToString("yyyy-MM-dd");
                dtime = Convert.ToDateTime(strFwsj2);
                dtime = dtime.AddDays(1);
                strFwsj2 = dtime.ToString("yyyy-MM-dd");
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            #endregion

            #region 没有错误就进行下面的业务
            // All the queries run only if every check above passed. Otherwise the reply carries
            // the collected messages.
            if (string.IsNullOrEmpty(strMsg))
            {
                StringBuilder sb = new StringBuilder();
                string strwh1 = string.Empty;
                string yyms = string.Empty;//单位级别说明
                #region 统计类型
                //1、按服务单位来统计：
                if (strTjfs == "fwdw")
                {
                    try
                    {
                        // The outer query groups services by unit, item name and fee. It yields
                        // the count sl and the amount je = count × fee; for example, 3 services at
                        // fee 20 give sl 3 and je 60.
                        sb.Append(" select fwxm.fwdwid as yyid,fwxm.fwdwmc as yymc, " +
                        " fwxm.mc, COUNT(*) as sl, " +
                        " fwxm.jf as jf, COUNT(*) * fwxm.jf as je" +
                        " from " +
                        " (");
                        sb.Append("     select xse.etid, xse.csrq, fwsj, fwdwid, fwdwmc, fwxmsj.xh, fwxmsj.xmid, fwxmsj.mc, fwxmdm.jf," +
                        "case when fwxmdm.sd1 > 35 then 35 else fwxmdm.sd1 end as yl1 " +
                        " ,case when fwxmdm.sd2 > 35 then 83 else fwxmdm.sd2 end as yl2," +
                        "case " +
                        " when fwxmdm.sd1 > 35 then " +
                        "'3岁—〈7岁' " +
                        "else fwxmdm.sd " +
                        "end as nld" +
                        ",fwxmdm.sddw,fwxmdm.dm as xmdm ");
                        sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_fwxm fwxmsj," + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse, " + DbHelper._DataBaseEtbj + ".dbo.dm_et_fwxm fwxmdm");
                        // Only the first six characters of the area id are compared with the fee
                        // table's county column. A shorter area id makes Substring throw, and that
                        // exception is caught below.
                        sb.Append(" where fwxmsj.xmid = fwxmdm.xmid and xse.etid = fwxmsj.etid and fwxmsj.zfxm = 0 and xse.zt = 0 and fwxmdm.rq = 'et' and zfxm = 0 and fwxmsj.zt = 0   and fwxmdm.dqid_xian = '" + SqlText(strDqid.Substring(0, 6)) + "'");
                        sb.Append(" and fwdwid = '" + SqlText(strFwdwid) + "'");
                        sb.Append(" and fwsj>= '" + strFwsj1 + "' and fwsj< '" + strFwsj2 + "'");
                        // The registration-type fragment from getHklbForHklbmc is added here to
                        // narrow the inner selection.
                        sb.Append(strHkzbms);
                        sb.Append(") fwxm");
                        sb.Append(" where fwsj >= '" + strFwsj1 + "' and fwsj<'" + strFwsj2 + "'");
                        sb.Append(" group by fwxm.fwdwid,fwxm.fwdwmc,fwxm.mc,fwxm.jf");
                        System.Data.DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                        dt.Dispose();
                        // The grand total is the sum of je over all groups, skipping null amounts.
                        double dje = 0;
                        foreach (System.Data.DataRow row in dt.Rows)
                        {
                            if (!(row["je"] is DBNull))
                                dje += Convert.ToDouble(row["je"]);
                        }

                        // The reply holds the total as a string in "hj" and the grouped rows,
                        // serialised by DataTableToJson, in "mx".
                        _json.Append("{\"hj\":\"" + dje.ToString() + "\",\"mx\":[" + JString.DataTableToJson(dt) + "]}");

                        strCode = "200";
                        strMsg = "基于服务单位的购买式服务统计完毕！";
                    }
                    catch (Exception ex)
                    {
                        strMsg = ex.Message;
                    }
                }
                //2、按辖区乡来统计:
                if (strTjfs == "xiang")
                {

                    strDqid = Context.Request["dqid"];

                    // Since the checks already ensured at least one flag, the last branch means
                    // that only the village level was chosen.
                    if (boolXiang && boolCun)
                    {
                        yyms += "（包含乡、村两级单位）";
                        strwh1 = "dwdm.xzjb=5 or dwdm.xzjb=6";
                    }
                    else if (boolXiang)
                    {
                        yyms += "（仅包含乡级单位）";
                        strwh1 = " dwdm.xzjb=5 ";
                    }
                    else
                    {
                        yyms = "（仅包含村级单位）";
                        strwh1 = " dwdm.xzjb=6";
                    }

                    try
                    {

                        // The batch holds three SELECTs, read back as ds.Tables[0..2]. The first
                        // gives the township name with the level note appended and a placeholder
                        // total.
                        sb.Append("select dqmc+'" + yyms + "' as xiang_mc,0.00 as hj from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where dqid='" + SqlText(strDqid) + "'  ");
                        // The always-false WHERE returns no rows. It exists to give dt2 the
                        // columns yyid, yymc and xj, so subtotal rows can be made with NewRow.
                        sb.Append("select '' as yyid,'' as yymc,0.00 as xj  where 1=2 ");

                        sb.Append(" select fwxm.dqid, fwxm.fwdwid as yyid,fwxm.fwdwmc as yymc, " +
                                       " fwxm.mc, COUNT(*) as sl, " +
                                       " fwxm.jf as jf , COUNT(*) * fwxm.jf as je" +
                                       " from " +
                                       " (");
                        sb.Append("     select  dwdm.dwid, dwdm.dqid, " +
                                          "xse.etid, xse.csrq, fwsj, fwdwid, fwdwmc, fwxmsj.xh, fwxmsj.xmid, fwxmsj.mc, fwxmdm.jf," +
                                          "case when fwxmdm.sd1 > 35 then 35 else fwxmdm.sd1 end as yl1 " +
                                          " ,case when fwxmdm.sd2 > 35 then 83 else fwxmdm.sd2 end as yl2," +
                                          "case " +
                                          " when fwxmdm.sd1 > 35 then " +
                                          "'3岁—〈7岁' " +
                                          "else fwxmdm.sd " +
                                          "end as nld" +
                                          ",fwxmdm.sddw,fwxmdm.dm as xmdm ");
                        sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_fwxm fwxmsj," + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse, " + DbHelper._DataBaseEtbj + ".dbo.dm_et_fwxm fwxmdm, " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm ");
                        sb.Append(" where fwxmsj.xmid = fwxmdm.xmid and xse.etid = fwxmsj.etid and fwxmsj.zfxm = 0 and xse.zt = 0 and fwxmdm.rq = 'et' and zfxm = 0 and fwxmsj.zt = 0   and fwxmdm.dqid_xian = '" + SqlText(strDqid.Substring(0, 6)) + "' ");
                        // Units are limited to those whose area id starts with the requested
                        // township id and whose level matches strwh1.
                        sb.Append(" and fwxmsj.fwdwid = dwdm.dwid and dwdm.dqid like '" + SqlText(strDqid) + "%' and (" + strwh1 + ")");
                        sb.Append(" and fwsj>= '" + strFwsj1 + "' and fwsj< '" + strFwsj2 + "' ");
                        sb.Append(strHkzbms);
                        sb.Append(" ) fwxm ,dm_dwdm dwdm ");
                        sb.Append(" where fwxm.fwdwid = dwdm.dwid and fwsj>= '" + strFwsj1 + "' and fwsj<'" + strFwsj2 + "' ");
                        // Ordering by unit code is meant to keep each unit's rows together, which
                        // the subtotal loop below relies on.
                        sb.Append(" group by fwxm.dqid,dwdm.dm,fwxm.fwdwid,fwxm.fwdwmc,fwxm.mc,fwxm.jf order by dwdm.dm ");
                        System.Data.DataSet ds = DbHelper.Query(sb.ToString());
                        System.Data.DataTable dt = ds.Tables[0];
                        System.Data.DataTable dt2 = ds.Tables[1];
                        System.Data.DataTable dt3 = ds.Tables[2];
                        ds.Dispose();
                        // If no service rows are found, nothing is written to _json and strCode is
                        // not set to "200".
                        if (dt3.Rows.Count > 0)
                        {
                            double ardj = 0;//总金额
                            double ardj1 = 0;//临时存储金额
                            string strdws = string.Empty;//当前单位身份
                            DataRow rows = null;
                            // The loop sums je over each run of consecutive rows with the same
                            // yyid. When the id changes, the finished run becomes a dt2 row, but
                            // only if its subtotal is positive. For example, A 10, A 5, B 0, C 3
                            // give A 15, skip B, and C 3 is added after the loop, for a total of
                            // 18.
                            foreach (DataRow row in dt3.Rows)
                            {
                                if (row["yyid"].ToString() != strdws)
                                {
                                    if (rows != null)
                                    {
                                        if (ardj1 > 0)//只有当ardj1大于0的时候才给表dt2增加一行
                                        {
                                            rows["xj"] = ardj1;
                                            ardj += ardj1;
                                            dt2.Rows.Add(rows);
                                        }
                                    }
                                    ardj1 = Convert.ToDouble(row["je"]);
                                    strdws = row["yyid"].ToString();
                                    rows = dt2.NewRow();
                                    rows["yyid"] = strdws;
                                    rows["yymc"] = row["yymc"];

                                }
                                else
                                {
                                    ardj1 += Convert.ToDouble(row["je"]);
                                }
                            }
                            // The last run is always added after the loop, even when its subtotal
                            // is 0.
                            rows["xj"] = ardj1;
                            ardj += ardj1;
                            dt2.Rows.Add(rows);

                            // If the area id matched no township, dt has no row and this throws.
                            // The catch below adds the message to strMsg.
                            dt.Rows[0]["hj"] = ardj;

                            //创建Json对象
                            string json = "{\"xiang\":\"" + dt.Rows[0]["xiang_mc"].ToString() + "\",\"hj\":\"" + dt.Rows[0]["hj"].ToString() + "\"";
                            string jsons = string.Empty;

                            foreach (DataRow row in dt2.Rows)
                            {
                                jsons += "{\"dwmc\":\"" + row["yymc"].ToString() + "\",\"xj\":\"" + row["xj"].ToString() + "\"";

                                // Each unit's detail lines are taken from dt3 with a
                                // DataTable.Select filter on its id, and each becomes one "mx"
                                // entry with name, fee, count and amount.
                                DataRow[] rowss = dt3.Select(" yyid='" + row["yyid"].ToString() + "'");
                                if (rowss.Count() > 0)
                                {
                                    string str = string.Empty;
                                    foreach (DataRow row1 in rowss)
                                    {
                                        str += "{\"mc\":\"" + row1["mc"].ToString() + "\",\"jf\":\"" + row1["jf"].ToString() + "\",\"sl\":\"" + row1["sl"].ToString() + "\",\"je\":\"" + row1["je"] + "\"},";
                                    }
                                    // TrimEnd(',') removes the trailing comma left by the last
                                    // appended object before the array is closed.
                                    jsons += ",\"mx\":[" + str.TrimEnd(',') + "]";
                                }
                                jsons += "},";
                            }
                            json += ",\"children\":[" + jsons.TrimEnd(',') + "]}";

                            //清理缓冲区
                            _json.Clear();
                            // _json is cleared first so the reply holds only this summary.
                            _json.Append(json);

                            strCode = "200";
                            strMsg = "基于乡的购买式服务统计完毕！";

                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                //3、按照辖区县来统计
                if (strTjfs == "xian")
                {
                    // The county branch builds the level filter as "... or" terms for each chosen
                    // flag.
                    strDqid = Context.Request["dqid"];
                    yyms = "（包含";

                    if (boolXian)
                    {
                        yyms += "县级、";
                        strwh1 += " dwdm.xzjb=4 or";
                    }
                    if (boolXiang)
                    {
                        yyms += "乡级、";
                        strwh1 += " dwdm.xzjb=5 or";
                    }
                    if (boolCun)
                    {
                        yyms += "村级、";
                        strwh1 += " dwdm.xzjb=6 or";
                    }
                    yyms.TrimEnd('、');
                    yyms += "）";

                    // The last two characters, the final "or", are cut off. With county and
                    // village chosen, " dwdm.xzjb=4 or dwdm.xzjb=6 or" becomes " dwdm.xzjb=4 or
                    // dwdm.xzjb=6 ".
                    strwh1 = strwh1.Substring(0, strwh1.Length - 2);
                    try
                    {
                        sb.Append(" select dqmc as xian_mc,0.00 as hj from dm_xzdq where dqid = '" + SqlText(strDqid) + "'");
                        sb.Append(" select '' as yyid,'' as yymc,0.00 as xj  where 1 = 2 ");

                        // In county mode rows are grouped by township area, not by unit, so yyid
                        // holds an area id and yymc an area name.
                        sb.Append(" select fwxm.dqid as yyid,fwxm.bm,fwxm.dqmc as yymc,fwxm.mc, COUNT(*) as sl," +
                                  " fwxm.jf as jf , COUNT(*) * fwxm.jf as je from ");
                        sb.Append("  ( ");
                        sb.Append("      select  dwdm.dwid,xzdq.bm, xzdq.dqid, xzdq.dqmc, xse.etid, xse.csrq, fwsj, fwdwid, fwdwmc, fwxmsj.xh, fwxmsj.xmid, fwxmsj.mc, fwxmdm.jf,case when fwxmdm.sd1 > 35 then 35 else fwxmdm.sd1 end as yl1  ,case when fwxmdm.sd2 > 35 then 83 else fwxmdm.sd2 end as yl2,case  when fwxmdm.sd1 > 35 then '3岁—〈7岁' else fwxmdm.sd end as nld,fwxmdm.sddw,fwxmdm.dm as xmdm ");
                        sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_fwxm fwxmsj," + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse, " + DbHelper._DataBaseEtbj + ".dbo.dm_et_fwxm fwxmdm, " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm," + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq ");
                        sb.Append(" where fwxmsj.xmid = fwxmdm.xmid and xse.etid = fwxmsj.etid and fwxmsj.zfxm = 0 and xse.zt = 0 and fwxmdm.rq = 'et' and zfxm = 0 and fwxmsj.zt = 0   and fwxmdm.dqid_xian = '" + SqlText(strDqid.Substring(0, 6)) + "' ");
                        // Each unit is mapped to its township by the first nine characters of its
                        // area id, matched against area records whose id is exactly nine
                        // characters long.
                        sb.Append(" and fwxmsj.fwdwid = dwdm.dwid and left(dwdm.dqid,9)= xzdq.dqid and LEN(xzdq.dqid)= 9 and dwdm.dqid like '" + SqlText(strDqid) + "%' and ( " + strwh1 + ")");
                        sb.Append(" and fwsj>= '" + strFwsj1 + "' and fwsj< '" + strFwsj2 + "' ");
                        sb.Append(" ) fwxm ");
                        sb.Append(" where fwsj >= '" + strFwsj1 + "' and fwsj<'" + strFwsj2 + "' ");
                        sb.Append(" group by fwxm.bm, fwxm.dqid,fwxm.dqmc,fwxm.mc,fwxm.jf order by fwxm.bm,  fwxm.dqid ");
                        System.Data.DataSet ds = DbHelper.Query(sb.ToString());
                        System.Data.DataTable dt = ds.Tables[0];
                        System.Data.DataTable dt2 = ds.Tables[1];
                        System.Data.DataTable dt3 = ds.Tables[2];
                        ds.Dispose();
                        if (dt3.Rows.Count > 0)
                        {
                            double ardj = 0;//总金额
                            double ardj1 = 0;//临时存储金额
                            string strdws = string.Empty;//当前地区身份
                            DataRow rows = null;
                            // Same run-based subtotalling as the township branch. Here each run is
                            // one township area, kept together by the ORDER BY on bm and dqid.
                            foreach (DataRow row in dt3.Rows)
                            {
                                if (row["yyid"].ToString() != strdws)
                                {
                                    if (rows != null)
                                    {
                                        if (ardj1 > 0)//只有当ardj1大于0的时候才给表dt2增加一行
                                        {
                                            rows["xj"] = ardj1;
                                            ardj += ardj1;
                                            dt2.Rows.Add(rows);
                                        }
                                    }
                                    ardj1 = Convert.ToDouble(row["je"]);
                                    strdws = row["yyid"].ToString();
                                    rows = dt2.NewRow();
                                    rows["yyid"] = strdws;
                                    rows["yymc"] = row["yymc"];

                                }
                                else
                                {
                                    ardj1 += Convert.ToDouble(row["je"]);
                                }
                            }
                            rows["xj"] = ardj1;
                            ardj += ardj1;
                            dt2.Rows.Add(rows);

                            dt.Rows[0]["hj"] = ardj;

                            //创建Json对象
                            string json = "{\"xian\":\"" + dt.Rows[0]["xian_mc"].ToString() + "\",\"hj\":\"" + dt.Rows[0]["hj"].ToString() + "\"";
                            string jsons = string.Empty;

                            foreach (DataRow row in dt2.Rows)
                            {
                                // In this reply the children use the key "xiang_mc" for the
                                // township name, where the township reply uses "dwmc".
                                jsons += "{\"xiang_mc\":\"" + row["yymc"].ToString() + "\",\"xj\":\"" + row["xj"].ToString() + "\"";

                                DataRow[] rowss = dt3.Select(" yyid='" + row["yyid"].ToString() + "'");
                                if (rowss.Count() > 0)
                                {
                                    string str = string.Empty;
                                    foreach (DataRow row1 in rowss)
                                    {
                                        str += "{\"mc\":\"" + row1["mc"].ToString() + "\",\"jf\":\"" + row1["jf"].ToString() + "\",\"sl\":\"" + row1["sl"].ToString() + "\",\"je\":\"" + row1["je"] + "\"},";
                                    }
                                    jsons += ",\"mx\":[" + str.TrimEnd(',') + "]";
                                }
                                jsons += "},";
                            }
                            json += ",\"children\":[" + jsons.TrimEnd(',') + "]}";

                            //清理缓冲区
                            _json.Clear();
                            _json.Append(json);

                            strCode = "200";
                            strMsg = "基于县的购买式服务统计完毕！";
                        }

                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                #endregion
            }
            // Whatever _json holds is returned, with a trailing comma removed. If no branch wrote
            // to it, it may be empty or hold text left from earlier use.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
            #endregion
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Each single quote is doubled so the value can sit inside a quoted SQL literal: a'b
            // becomes a''b. Null is passed through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}

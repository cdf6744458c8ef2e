/*
 * Saves and reads back sj_czrz records for the app. saveRz inserts a row with lx set to text, and
 * saveRzForFile inserts a row with uploaded files plus its sj_czrz_mx detail rows. getRzList
 * returns a paged list, and getRzForDay returns every record for one day. Each public method reads
 * request values and appends every validation problem to the shared strMsg. It touches the
 * database only when strMsg is still empty, then writes its JSON into the shared _json builder and
 * returns it through a JGeneral.JString wrapper together with strCode. saveRzForFile finishes by
 * calling getOnerz, so the new record comes back in nearly the same shape as a getRzList item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using JDBGeneral;
using JGeneral;

using String = System.String;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        #region 成长档案

        /// <summary>
        /// Validates the request and inserts one sj_czrz row with lx fixed to "text". It responds
        /// with JSON of the form {"sj": stored date, "lr": encoded text}.
        /// </summary>
        public string saveRz()
        {
            // Any exception raised below, such as an unconvertible jlsj or a failed insert, only
            // appends its message to strMsg and leaves strCode as it was.
            try
            {
                //用户及应用
                string _userid = Context.Request["userid"];              //用户标识
                string _appid = Context.Request["appid"];                //应用标识
                string _app_ip = Context.Request["app_ip"];              //APP IP地址
                string _model = Context.Request["model"];                //机型号
                //App业务来源
                string _sflx = Context.Request["sflx"];
                string _sfid = Context.Request["sfid"];

                //成长档案
                string _tianqi = Context.Request["tianqi"];             //天气情况
                string _add_mc = Context.Request["add_mc"];             //地理位置

                //第一步      
                string _lr = Context.Request["lr"];             //说说内容
                string _kjx = Context.Request["kjx"];           //可见性（三选一）
                string _dsj = Context.Request["dsj"];           // 定时控制（是否需要延期发布）
                string _jlsj = Context.Request["jlsj"];         //记录时间

                // _dyc becomes true only for the exact text "1". Any other value, including a
                // missing field, leaves it false.
                bool _dyc = false;
                if (_dsj == "1") _dyc = true;

                // Each check appends its own message, so several missing fields are reported
                // together in one response. The save step below runs only if none of these checks
                // added text.
                if (string.IsNullOrEmpty(_appid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(_userid)) strMsg += "App用户不能为空；";
                if (string.IsNullOrEmpty(_app_ip)) strMsg += "app_ip地址不能为空；";

                if (string.IsNullOrEmpty(_lr)) strMsg += "内容不能为空；";
                if (string.IsNullOrEmpty(_kjx)) strMsg += "可见性不能为空；";

                // kjx must parse as a byte no greater than 3. For example, "2" is stored as 2. "5"
                // parses but fails the range check. "-1" and "abc" make byte.Parse throw, and the
                // catch adds the same message.
                byte _rz_kjx = eroStandComm.DefaultValue.DefaultValueForByte;
                if (!string.IsNullOrEmpty(_kjx))
                {
                    try
                    {
                        _rz_kjx = byte.Parse(_kjx);
                        if (_rz_kjx > 3) strMsg += "可见性只能是0—3";
                    }
                    catch (Exception)
                    {
                        strMsg += "可见性只能是0—3";
                    }
                }
                //第二步 开始保存

                if (string.IsNullOrEmpty(strMsg))
                {
                    string strRootPath = System.Web.HttpContext.Current.Server.MapPath("./");
                    strRootPath = System.Web.HttpContext.Current.Server.MapPath("~/");
                    string url = GetRootURI();

                    //添加成长日志
                    db.sj_czrz czrz = new db.sj_czrz();
                    bool blnResult = true;

                    // This overload of GetTableid takes no argument, while saveRzForFile passes
                    // the appid.
                    czrz.sjid = JDBGeneral.JImportData.GetTableid();
                    czrz.zt = 0;
                    czrz.cjrq = DateTime.Now;
                    czrz.userid = _userid;

                    czrz.kjx = _rz_kjx;
                    czrz.dyc = _dyc;

                    // jlr is taken from the xm column of the dm_app_user row for this userid.
                    if (!string.IsNullOrEmpty(_userid))
                    {
                        db.dm_app_user appuser = dbll.bDmappuser.GetModel(_userid);
                        czrz.jlr = appuser.xm;
                    }
                    else czrz.jlr = _appid;

                    czrz.appid = _appid;
                    czrz.app_ip = _app_ip;
                    czrz.model = _model;
                    czrz.sflx = _sflx;
                    czrz.sfid = _sfid;

                    // When jlsj equals today's date in yyyy-MM-dd form, rq gets the current time,
                    // so the record keeps a time of day. Any other text is converted as given.
                    // Text that can't be converted throws into the outer catch, and nothing is
                    // saved.
                    if (_jlsj == DateTime.Now.ToString("yyyy-MM-dd")) czrz.rq = DateTime.Now;
                    else
                    {
                        czrz.rq = Convert.ToDateTime(_jlsj);
                    }
                    czrz.cjrq = DateTime.Now;
                    // xinqi is derived from rq, the record date, not from the creation time.
                    czrz.xinqi = eroStandComm.dateTimeDiff.getweek(czrz.rq, eroStandComm.weekKind.dayWeek);
                    // This runs only when sflx is exactly "et" and sfid is present. The age fields
                    // nl, yl and sznl are computed from xse.csrq up to the current moment, not up
                    // to rq. diffResult[0] goes into a byte, so a value above 255 throws
                    // OverflowException into the outer catch.
                    if (_sflx == "et" && !string.IsNullOrEmpty(_sfid))
                    {
                        db.sj_et_xse xse = dbll.bSjetxse.GetModel(_sfid);
                        if (xse != null)
                        {
                            int[] diffResult = eroStandComm.dateTimeDiff.toResult(xse.csrq, DateTime.Now, eroStandComm.diffResultFormat.formatAll);
                            czrz.nl = Convert.ToByte(diffResult[0]);
                            czrz.yl = Convert.ToInt16(diffResult[1]);
                            czrz.sznl = eroStandComm.dateTimeDiff.getAge(xse.csrq, DateTime.Now, eroStandComm.diffResultFormat.formatYear);
                        }
                    }

                    czrz.tianqi = _tianqi;
                    czrz.add_mc = _add_mc;
                    czrz.lx = "text";
                    czrz.lr = _lr;

                    if (blnResult)
                    {
                        dbll.bSjczrz.Add(czrz);

                        String _returnvalue = string.Empty;

                        // The JSON is built by hand. lr goes through JavaScriptStringEncode so
                        // quotes or line breaks in it can't end the string early. The date uses
                        // yyyy-MM-dd.
                        _returnvalue = "{\"sj\":\"" + czrz.rq.ToString("yyyy-MM-dd") + "\",\"lr\":\"" + HttpUtility.JavaScriptStringEncode(czrz.lr) + "\"}";

                        _json.Append(_returnvalue);


                        // strMsg was empty when this branch began, so the message ends up as just
                        // "OK".
                        strMsg += "OK";
                        strCode = "200";
                    }
                }
                else
                {
                    // Validation failures also return code 200. The caller has to read the
                    // messages in strMsg to tell a failure apart from a success.
                    strCode = "200";
                }
            }
            catch (Exception emsg)
            {
                strMsg += emsg.Message;
            }

            // TrimEnd removes any trailing comma left in _json before it is wrapped as the data
            // value.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// Reads only form fields and saves a record that can carry uploaded files. The record
        /// insert and one insert per detail row go into a single SQL batch. On success the method
        /// replies with the stored record as read back by getOnerz, and it sets resultKind and
        /// resultMsg to report the outcome.
        /// </summary>
        public string saveRzForFile()
        {
            try
            {
                //用户及应用
                string _userid = Context.Request.Form["userid"];               //用户标识
                string _appid = Context.Request.Form["appid"];                 //应用标识
                string _app_ip = Context.Request.Form["app_ip"];               //APP IP地址
                string _model = Context.Request.Form["model"];                 //机型号
                //App业务来源
                string _sflx = Context.Request.Form["sflx"];
                string _sfid = Context.Request.Form["sfid"];

                //成长档案
                string _tianqi = Context.Request.Form["tianqi"];                //天气情况
                string _add_mc = Context.Request.Form["add_mc"];                //地理位置

                //第一步
                string _wjlx = Context.Request.Form["lx"];                 //文件类型 ： image/video/audio/txt ...
                string _lr = Context.Request.Form["lr"];                   //内容
                string _kjx = Context.Request.Form["kjx"];                 //可见性（三选一）
                string _cd = Context.Request.Form["wjcd"];                 //文件长度
                string _dsj = Context.Request.Form["dsj"];                 // 定时控制（是否需要延期发布）
                string _jlsj = Context.Request.Form["jlsj"];               //记录时间
                // Convert.ToBoolean takes only "true" or "false" in any letter case, and a missing
                // field yields false. Text such as "1" throws FormatException, which the outer
                // catch turns into a message with resultKind 4.
                bool _yeq = Convert.ToBoolean(Context.Request.Form["yeq"]);    // 儿童词典
                bool _rz = Convert.ToBoolean(Context.Request.Form["rz"]);      // 成长日志
                bool _qz = Convert.ToBoolean(Context.Request.Form["qz"]);      // 家庭圈子


                bool _dyc = false;
                if (_dsj == "1") _dyc = true;

                // _cdv keeps its default unless wjcd parses as an int. A value that doesn't parse
                // adds a message and stops the save.
                int _cdv = eroStandComm.DefaultValue.DefaultValueForInt;
                string _wjsm = Context.Request.Form["wjsm"];             //文件说明
                byte _rz_kjx = eroStandComm.DefaultValue.DefaultValueForByte;

                if (string.IsNullOrEmpty(_appid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(_userid)) strMsg += "App用户不能为空；";
                if (string.IsNullOrEmpty(_app_ip)) strMsg += "app_ip地址不能为空；";
                // Unlike saveRz, this method also requires model and lx, and it does not require
                // lr.
                if (string.IsNullOrEmpty(_model)) strMsg += "model不能为空；";
                if (string.IsNullOrEmpty(_wjlx)) strMsg += "类型不能为空；";

                if (string.IsNullOrEmpty(_kjx)) strMsg += "可见性不能为空；";
                if (!string.IsNullOrEmpty(_cd))
                {
                    try
                    {
                        _cdv = int.Parse(_cd);
                    }
                    catch (Exception)
                    {
                        strMsg += "文件长度传递格式不对";
                    }
                }
                if (!string.IsNullOrEmpty(_kjx))
                {
                    try
                    {
                        _rz_kjx = byte.Parse(_kjx);
                        if (_rz_kjx > 3) strMsg += "可见性只能是0—3";
                    }
                    catch (Exception)
                    {
                        strMsg += "可见性只能是0—3";
                    }
                }
                //第二步 开始保存

                if (string.IsNullOrEmpty(strMsg))
                {
                    
                    // Uploads go under htzkUploadUrl. The subfolder is chosen by lx: "audio" gives
                    // rz/audio/, "img" gives rz/img/, "video" gives rz/video/, and any other value
                    // stays rz/.
                    string _saveUploadPath = htzkUploadUrl;

                    string _filePath = "rz/";
                    if (_wjlx == "audio") _filePath += "audio/";
                    else if (_wjlx == "img") _filePath += "img/";
                    else if (_wjlx == "video") _filePath += "video/";


                    //添加成长日志
                    db.sj_czrz czrz = new db.sj_czrz();
                    bool blnResult = true;

                    czrz.sjid = JDBGeneral.JImportData.GetTableid(_appid);
                    czrz.zt = 0;
                    czrz.cjrq = DateTime.Now;
                    czrz.userid = _userid;
                    if (!string.IsNullOrEmpty(_userid))
                    {
                        db.dm_app_user appuser = dbll.bDmappuser.GetModel(_userid);
                        // A userid with no dm_app_user row does not stop the save. A note is added
                        // to strMsg, and jlr falls back to the raw userid. A successful save later
                        // replaces strMsg with "ok", so the note is lost.
                        if (appuser == null)
                        {
                            strMsg += _userid + ": not found this user";
                            czrz.jlr = _userid;
                        }
                        else czrz.jlr = appuser.xm;
                    }
                    else czrz.jlr = _appid;

                    czrz.appid = _appid;
                    czrz.app_ip = _app_ip;
                    czrz.model = _model;
                    czrz.sflx = _sflx;
                    czrz.sfid = _sfid;

                    czrz.kjx = _rz_kjx;
                    czrz.lr = _lr;
                    czrz.dyc = _dyc;
                   

                    czrz.yeq = _yeq;
                    czrz.rz = _rz;
                    czrz.qz = _qz;

                    // This is the same date rule as in saveRz: today's date gives the current
                    // time, and any other text is converted as given.
                    if (_jlsj == DateTime.Now.ToString("yyyy-MM-dd")) czrz.rq = DateTime.Now;
                    else
                    {
                        czrz.rq = Convert.ToDateTime(_jlsj);
                    }
                    czrz.wjsm = _wjsm;
                    // wjcd is written only when the client sent it. A malformed value never gets
                    // this far, because it already failed validation.
                    if (!string.IsNullOrEmpty(_cd)) czrz.wjcd = _cdv;

                    czrz.xinqi = eroStandComm.dateTimeDiff.getweek(czrz.rq, eroStandComm.weekKind.dayWeek);
                    if (_sflx == "et" && !string.IsNullOrEmpty(_sfid))
                    {
                        db.sj_et_xse xse = dbll.bSjetxse.GetModel(_sfid);
                        if (xse != null)
                        {
                            int[] diffResult = eroStandComm.dateTimeDiff.toResult(xse.csrq, DateTime.Now, eroStandComm.diffResultFormat.formatAll);
                            czrz.nl = Convert.ToByte(diffResult[0]);
                            czrz.yl = Convert.ToInt16(diffResult[1]);
                            czrz.sznl = eroStandComm.dateTimeDiff.getAge(xse.csrq, DateTime.Now, eroStandComm.diffResultFormat.formatYear);
                        }
                    }

                    czrz.tianqi = _tianqi;
                    czrz.add_mc = _add_mc;
                    czrz.lx = _wjlx;

                    List<db.sj_czrz_mx> wjlist = new List<db.sj_czrz_mx>();
                    string strFile = string.Empty;
                    // For every type other than "text", SaveUploadfile receives the record, the
                    // upload root, the subfolder and wjlist. Its bool result replaces blnResult,
                    // and its out strFile is checked next.
                    if (_wjlx != "text")
                        blnResult = SaveUploadfile(czrz, _saveUploadPath, _filePath, wjlist, out strFile);
                    else blnResult = true;

                    // An empty strFile counts as a failure only when lx is neither "img" nor
                    // "text". For example, lx "audio" with no strFile sets blnResult false and
                    // adds a message. lx "img" with no strFile continues with whatever wjlist
                    // holds.
                    if (!string.IsNullOrEmpty(strFile))
                    {
                    }
                    else if (czrz.lx != "img" && czrz.lx != "text")
                    {
                        blnResult = false;
                        strMsg += "上传类型为文件，但没有成功获取以上传文件；";
                    }

                    string _rootURI = GetRootURI();
                    string jsonwj = string.Empty;

                    // The batch starts with the sj_czrz insert, followed by one sj_czrz_mx insert
                    // per wjlist item, all separated by semicolons. The whole batch is one string
                    // and goes in as a single ArrayList entry.
                    if (blnResult)
                    {
                        System.Text.StringBuilder sqllist = new System.Text.StringBuilder();
                        try
                        {
                            sqllist.Append(dbll.bSjczrz.AddSql(czrz)).Append(" ; ");
                            // The generated SQL is appended to strMsg. A successful save
                            // overwrites strMsg with "ok", so this text appears only in a failure
                            // response.
                            strMsg += sqllist.ToString();
                        }
                        catch (Exception ems)
                        {
                            strMsg += ems.Message;
                        }
                        // jsonwj lists one path per detail row. Without detail rows it falls back
                        // to the record's own wjlj plus wjm.
                        if (wjlist.Count > 0)
                        {
                            foreach (db.sj_czrz_mx mx in wjlist)
                            {
                                jsonwj += "{\"file\":\"" + mx.wjlj + mx.wjm + "\"},";
                                sqllist.Append(dbll.bSjczrzmx.AddSql(mx)).Append(";");
                            }
                        }
                        else
                        {
                            jsonwj += "{\"file\":\"" + czrz.wjlj + czrz.wjm + "\"},";
                        }

                        ArrayList al = new ArrayList();
                        al.Add(sqllist.ToString());
                        //执行添加文件上传记录及生成上传记录
                        string strmsg = string.Empty;
                        // When ExecuteSqlTranVal returns false, its strmsg text is appended, and
                        // resultKind 4 with resultMsg records the failure.
                        if (!DbHelper.ExecuteSqlTranVal(al, ref strmsg))
                        {
                            blnResult = false;
                            strMsg += strmsg;
                            resultKind = 4;
                            resultMsg = strMsg;
                        }
                        else
                        {
                            DbHelper.ExecuteSqlTran(al);
                            strMsg = "ok";
                            strCode = "200";
                            resultKind = 1;
                            // The payload is the newly saved row read back by sjid for this
                            // caller. It has the getRzList item shape, but without the rz, yeq, qz
                            // or gz fields. If the row can't be found, getOnerz throws into the
                            // outer catch.
                            _json.Append(getOnerz(czrz.sjid, _userid));
                        }
                    }
                    else
                    {
                        // A failed file step still reports code 200. It sets resultKind 4, and the
                        // explanation is carried in strMsg and resultMsg.
                        strCode = "200";
                        strMsg += "blnRsult is false";
                        resultKind = 4;
                        strMsg += " save file error";
                        resultMsg = strMsg;
                    }

                    // Every path through the save branch ends with strCode 200, whatever the
                    // outcome.
                    strCode = "200";
                }
                else
                {
                    strCode = "200";
                    resultKind = 4;
                    resultMsg = strMsg;
                }
            }
            catch (Exception emsg)
            {
                strMsg += emsg.Message;
                resultKind = 4;
            }

            // This endpoint answers through AppCallBackCode with getResult, while the other
            // endpoints in this file use CallBackCode.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", getResult(_json.ToString(), 1));
        }

        /// <summary>
        /// Loads one record by sjid through JGetDataSet, asking for bounds 0 to 1 sorted by rq
        /// descending. It then adds imgs and pls arrays to the row. The userid is used only in the
        /// sj_pj join that yields bezan. The method returns jsonDB[0], so it throws when no row
        /// matches.
        /// </summary>
        private string getOnerz(string sjid,string _userid)
        {
            string cWhere = string.Empty;
            // Text passed to JGetDataSet writes its literals with doubled quotes and escapes
            // values twice. For example, a'b becomes a''''b. A record is returned only if both
            // appuser.zt and czrz.zt are 0.
            cWhere += " and appuser.zt=0 and czrz.zt=0 and czrz.sjid= ''" + SqlText(SqlText(sjid)) + "''";
            // The CASE maps kjx values 0 to 3 to labels, and any other value gives null. isnull
            // turns a missing wjlj or wjm into an empty string before the two are joined.
            string cFields = "   czrz.sjid,czrz.userid,convert(varchar(10),rq,23) as rq,czrz.dyc,left(CONVERT(varchar(10),rq,8),5) as sj,lx,xinqi,tianqi,sznl,yl,nl,case when kjx=0 then ''仅自己可看'' when kjx=1 then ''仅亲友可见'' when kjx=2 then ''好友可见'' when kjx=3 then ''公开'' end as kjx,lr,jlr,wjcd,isnull(wjlj,'''')+isnull(wjm,'''') as wjlj ,isnull(sjpj.zan,0) as bezan  ";
            cFields += ","+DbHelper._DataBaseComm+ ".[dbo].[getpj_zan](''sj_czrz'',czrz.sjid) as pj_zan,appuser.face_img";
            // The sj_pj left join is limited to the caller's rows, so bezan is that user's zan, or
            // 0 when the caller has no row. The inner join drops records whose userid has no
            // dm_app_user row.
            string cTables = "   " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join "+DbHelper._DataBaseComm+".dbo.sj_czrz czrz on appuser.userid=czrz.userid  left join "+DbHelper._DataBaseComm+".dbo.sj_pj sjpj on sjpj.dyb=''sj_czrz'' and sjpj.dybid=czrz.sjid and sjpj.userid=''"+SqlText(SqlText(_userid))+"'' ";

            DataTable dt = JDBGeneral.JImportData.JGetDataSet("rq", cTables, cFields, 0,1, "rq", "desc", cWhere).Tables[0];
            dt.Dispose();

            string jsONstr = string.Empty;
            string strSql = string.Empty;
            string strwhere = string.Empty;

            Newtonsoft.Json.Linq.JArray jsonDB = new Newtonsoft.Json.Linq.JArray();
            // The DataTable is round-tripped into a JArray so that nested arrays can be added to
            // each row object.
            jsonDB = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt));

            foreach(Newtonsoft.Json.Linq.JObject jo in jsonDB)
            {
                Newtonsoft.Json.Linq.JArray jsonwj = new Newtonsoft.Json.Linq.JArray();
                // Only img records load their sj_czrz_mx rows with zt=0. Every other type gets an
                // empty imgs array.
                if (jo.Property("lx").Value.ToString()=="img")
                {
                    strSql = "select mxid,isnull(wjlj,'')+isnull(wjm,'') as wjlj from "+DbHelper._DataBaseComm+".dbo.sj_czrz_mx where zt=0 and rzid='" + jo.Property("sjid").Value.ToString() + "' ";
                    DataTable dtwj = DbHelper.Query(strSql).Tables[0];
                    dtwj.Dispose();
                    jsonwj = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dtwj));
                }

                // Rows of sj_pl with zt=0 for this record are read in plsj order. plr uses nc, or
                // xm when nc is null or empty.
                strSql = "  select sjpl.sjid,sjpl.sjid_f,sjpl.pl,case when ISNULL(appuser.nc,'')  = '' then appuser.xm else appuser.nc end as plr";
                strSql += " from "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser inner join "+DbHelper._DataBaseComm+ ".dbo.sj_pl sjpl on appuser.userid = sjpl.userid and sjpl.zt = 0 ";                
                strSql += " where sjpl.dyb = 'sj_czrz' and sjpl.dybid = '" + jo.Property("sjid").Value.ToString() + "' order by sjpl.plsj ";
                DataTable dtpl = DbHelper.Query(strSql).Tables[0];
                dtpl.Dispose();
                Newtonsoft.Json.Linq.JArray jsonpl = new Newtonsoft.Json.Linq.JArray();
                jsonpl = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dtpl));

                // The yyyy-MM-dd value produced by convert style 23 is shortened for display.
                // Today's date becomes "今天". A date in the current year keeps Substring(5,5),
                // which is the MM-dd part. Dates from other years stay unchanged.
                string v_rq = jo.Property("rq").Value.ToString();
                if(v_rq==DateTime.Now.ToString("yyyy-MM-dd")) v_rq = "今天";
                else
                {
                    if (v_rq.Substring(0, 4) == DateTime.Now.Year.ToString()) v_rq = v_rq.Substring(5, 5);
                }
                jo.Property("rq").Value = v_rq;

                jo.Add("imgs", jsonwj);
                jo.Add("pls", jsonpl);
            }            

            jsONstr = JGeneral.JsonHelper.SerializeObject(jsonDB[0]);

            return jsONstr;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. For
        /// example, it's becomes it''s. A null value stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the scheme, host and port of the current request, then appends ApplicationPath
        /// unless that is null or "/". The result has no trailing slash. Outside a request it
        /// returns an empty string.
        /// </summary>
        public static string GetRootURI()
        {
            string path = "";
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                HttpRequest req = context.Request;
                string authority = req.Url.GetLeftPart(UriPartial.Authority);
                if (req.ApplicationPath == null || req.ApplicationPath == "/")
                    path = authority; //Web应用程序位于此Web服务器的根目录中 
                else
                    path = authority + req.ApplicationPath;
            }
            return path;
        }

        /* 日志列表
         */
        public string getRzList()
        {
            // Returns one page of records as {count, index, list}. It filters by the lb value, the
            // optional flag and scope values, a text search and a date range. Each row gets imgs
            // and pls arrays, the same way getOnerz builds them.
            try
            {
                // The page size defaults to 15. If index is absent, _index keeps whatever value
                // the field already holds.
                if (string.IsNullOrEmpty(Context.Request["size"])) _size = 15;
                else _size = Convert.ToInt32(Context.Request["size"]);
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // The request index is the number of rows already shown, and -1 means the first
                // page. With size 15, -1 gives rows 1 to 15, and index 15 gives _index 16 and
                // _eindex 30.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index = _index + 1;
                }

                string _userid = Context.Request["userid"];
                string _appid = Context.Request["appid"];
                string _etid = Context.Request["etid"];        //儿童id
                string _appip = Context.Request["appip"];              //APP IP地址
                string _model = Context.Request["model"];              //机型号

                string _lb = Context.Request["lb"];    //类别：wd,gz,gc
                string _fw = Context.Request["fw"];    //范围：0，1
                string _rzrq = Context.Request["rzrq"];    //日志日期 
                string _rz = Context.Request["rz"];    //日志 0，1
                string _yeq = Context.Request["yeq"];    //教育圈 0，1
                string _qz = Context.Request["qz"];    //圈子 0，1
                string _fx = Context.Request["fx"];    //发现 0，1
                string _wdqz = Context.Request["wdqz"];    //只看我的圈子，0，1
                string _lr = Context.Request["lr"];    //内容，查询添加的内容
                string _qssj = Context.Request["qssj"];    //记录起始时间
                string _zzsj = Context.Request["zzsj"];    //记录终止时间

                if (string.IsNullOrEmpty(_appid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(_userid)) strMsg += "App用户不能为空；";
                if (string.IsNullOrEmpty(_appip)) strMsg += "app_ip地址不能为空；";
                if (string.IsNullOrEmpty(_lb)) strMsg += "类别不能为空！";
                // etid is required only when rzrq is given. "今天" becomes today's date. Text
                // shorter than 6 characters is treated as MM-dd and gets the current "yyyy-"
                // prefix.
                if (string.IsNullOrEmpty(_etid) && !string.IsNullOrEmpty(_rzrq)) strMsg += "指定儿童指定日期的成长档案日志来源，儿童不能为空！";
                else
                {
                    if (_rzrq == "今天")
                    {
                        _rzrq = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    else if (!string.IsNullOrEmpty(_rzrq) && _rzrq.Length < 6)
                    {
                        _rzrq = DateTime.Now.ToString("yyyy-MM-dd").Substring(0, 5) + _rzrq;
                    }
                }

                if (string.IsNullOrEmpty(strMsg))
                {
                    #region 获取儿童日志信息

                    string cWhere = string.Empty;
                    cWhere += " and appuser.zt=0 and czrz.zt=0 ";
                    // These flags go through Convert.ToInt32, so non-numeric text throws into the
                    // outer catch.
                    if (!string.IsNullOrEmpty(_rz)) cWhere += " and rz=" + Convert.ToInt32(_rz);
                    if (!string.IsNullOrEmpty(_yeq)) cWhere += " and yeq=" + Convert.ToInt32(_yeq);
                    if (!string.IsNullOrEmpty(_qz)) cWhere += " and qz=" + Convert.ToInt32(_qz);

                    //只筛选条件

                    string _fwz = string.Empty;
                    if (!string.IsNullOrEmpty(_fx))
                    {
                        if (_fx == "1")
                            _fwz += " (yeq=1 or (rz=1 and kjx>1)) or ";
                    }
                    if (!string.IsNullOrEmpty(_qz))
                    {
                        if (_qz == "1")
                            _fwz += " (qz = 1) or ";
                    }
                    if (!string.IsNullOrEmpty(_wdqz))
                    {
                        if (_wdqz == "1")
                            _fwz += " (qz =1 and not exists(select * from " + DbHelper._DataBaseComm + ".dbo.sj_pl where dyb=''sj_czrz'' and dybid=czrz.sjid  )) or";
                    }
                    // For example, fx=1 with qz=1 gives "and ( (yeq=1 or (rz=1 and kjx>1)) or  (qz
                    // = 1) )". When qz=1, this group is also combined with the separate "and qz=1"
                    // filter added earlier.
                    if (!string.IsNullOrEmpty(_fwz)) _fwz = "and ("+_fwz.Substring(0, _fwz.Length - 3) + ")";

                    //日志内容查询
                    if (!string.IsNullOrEmpty(_lr)) _fwz += " and czrz.lr like ''%" + SqlText(SqlText(_lr)) + "%'' ";
                    //记录时间查询
                    if (!string.IsNullOrEmpty(_qssj)) _fwz += " and czrz.rq>=''"+SqlText(SqlText(_qssj))+"'' ";
                    // The end date is inclusive. zzsj is moved to the next day and compared with
                    // <, so records at any time on the end day still match.
                    if (!string.IsNullOrEmpty(_zzsj)) _fwz += " and czrz.rq<''" + Convert.ToDateTime(_zzsj).AddDays(1).ToString("yyyy-MM-dd")+"''";

                    // This repeats the earlier normalization of rzrq and produces the same
                    // yyyy-MM-dd form.
                    if (!string.IsNullOrEmpty(_rzrq))
                    {
                        if (_rzrq == "今天")
                        {
                            _rzrq = DateTime.Now.Date.ToString("yyyy-MM-dd");
                        }
                        else if (_rzrq.Length < 6)
                        {
                            _rzrq = DateTime.Now.Year.ToString() + "-" + _rzrq;
                        }
                    }
                    // The day, sflx and sfid filter applies only when both rzrq and etid are
                    // present.
                    if (!string.IsNullOrEmpty(_rzrq) && !string.IsNullOrEmpty(_etid))
                        cWhere += " and (convert(varchar(10),czrz.rq,23)=''" + SqlText(SqlText(_rzrq)) + "'') and (czrz.sflx=''et'') and (czrz.sfid=''" + SqlText(SqlText(_etid)) + "'')";

                    // "wd" limits results to the caller's own records. "gz" keeps records with kjx
                    // 3 whose userid is a gzuserid in the caller's sj_gz rows with qx=0. "gc"
                    // keeps records with kjx above 0. Any other lb value adds no filter of its
                    // own.
                    if (_lb == "wd") cWhere += " and czrz.userid=''" + SqlText(SqlText(_userid)) + "''";
                    else if (_lb == "gz") cWhere += " and czrz.kjx = 3 and czrz.userid in (select gzuserid from " + DbHelper._DataBaseComm + ".dbo.sj_gz where  userid=''" + SqlText(SqlText(_userid)) + "'' and qx=0 )";
                    else if (_lb == "gc") cWhere += " and (czrz.kjx>0) ";
                    if (!string.IsNullOrEmpty(_fwz))
                        cWhere += _fwz;

                    // gz_wo and gz_df are non-null only when the caller has a qx=0 sj_gz row that
                    // points at the record's author.
                    string cFields = "   czrz.sjid,czrz.userid,convert(varchar(10),rq,23) as rq,czrz.dyc,left(CONVERT(varchar(10),rq,8),5) as sj,lx,xinqi,tianqi,sznl,yl,nl,case when kjx=0 then ''仅自己可看'' when kjx=1 then ''仅亲友可见'' when kjx=2 then ''好友可见'' when kjx=3 then ''公开'' end as kjx,lr,jlr,wjcd,isnull(wjlj,'''')+isnull(wjm,'''') as wjlj ,isnull(sjpj.zan,0) as bezan ,czrz.rz,czrz.yeq,czrz.qz ";
                    cFields += "," + DbHelper._DataBaseComm + ".[dbo].[getpj_zan](''sj_czrz'',czrz.sjid) as pj_zan,appuser.face_img,gz.userid as gz_wo,gz.gzuserid as gz_df";
                    string cTables = "   " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join " + DbHelper._DataBaseComm + ".dbo.sj_czrz czrz on appuser.userid=czrz.userid  left join " + DbHelper._DataBaseComm + ".dbo.sj_pj sjpj on sjpj.dyb=''sj_czrz'' and sjpj.dybid=czrz.sjid and sjpj.userid=''" + SqlText(SqlText(_userid)) + "'' ";
                    cTables += " left join "+ DbHelper._DataBaseComm + ".dbo.sj_gz gz on gz.userid=''" + SqlText(SqlText(_userid)) + "'' and qx=0 and gz.gzuserid=czrz.userid ";

                    // JGetDataSet receives the bounds _index to _eindex and sorts by rq
                    // descending. Tables[0] holds the page rows, and Tables[1] is read below for
                    // the total count.
                    DataSet ds = JDBGeneral.JImportData.JGetDataSet("rq", cTables, cFields, _index, _eindex, "rq", "desc", cWhere);
                    ds.Dispose();
                    DataTable dt = ds.Tables[0];
                    dt.Dispose();

                    string _returnvalue = string.Empty;
                    string strSql = string.Empty;
                    string strwhere = string.Empty;

                    Newtonsoft.Json.Linq.JArray jsonDB = new Newtonsoft.Json.Linq.JArray();

                    jsonDB = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt));

                    // Each row gets the same img and comment lookups as in getOnerz. The comments
                    // here also carry face_img, plrq, plsj and wld.
                    foreach (Newtonsoft.Json.Linq.JObject jo in jsonDB)
                    {
                        Newtonsoft.Json.Linq.JArray jsonwj = new Newtonsoft.Json.Linq.JArray();
                        if (jo.Property("lx").Value.ToString() == "img")
                        {
                            strSql = "select mxid,isnull(wjlj,'')+isnull(wjm,'') as wjlj from " + DbHelper._DataBaseComm + ".dbo.sj_czrz_mx where zt=0 and rzid='" + jo.Property("sjid").Value.ToString() + "' ";
                            DataTable dtwj = DbHelper.Query(strSql).Tables[0];
                            dtwj.Dispose();
                            jsonwj = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dtwj));
                        }

                        strSql = "  select sjpl.sjid,sjpl.sjid_f,sjpl.pl,case when ISNULL(appuser.nc,'')  = '' then appuser.xm else appuser.nc end as plr,appuser.face_img ";
                        strSql += ",convert(varchar(10),plsj,23) as plrq ,left(CONVERT(varchar(10),plsj,8),5) as plsj,wld ";
                        strSql += " from " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join " + DbHelper._DataBaseComm + ".dbo.sj_pl sjpl on appuser.userid = sjpl.userid and sjpl.zt = 0 ";
                        strSql += " where sjpl.dyb = 'sj_czrz' and sjpl.dybid = '" + jo.Property("sjid").Value.ToString() + "' order by sjpl.plsj ";
                        DataTable dtpl = DbHelper.Query(strSql).Tables[0];
                        dtpl.Dispose();
                        Newtonsoft.Json.Linq.JArray jsonpl = new Newtonsoft.Json.Linq.JArray();
                        jsonpl = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dtpl));

                        // Comment dates follow the same display rule as rq: today becomes "今天",
                        // and dates in the current year become MM-dd.
                        foreach(Newtonsoft.Json.Linq.JObject jop in jsonpl)
                        {
                            string v_plrq = jop.Property("plrq").Value.ToString();
                            if (v_plrq == DateTime.Now.ToString("yyyy-MM-dd")) v_plrq = "今天";
                            else
                            {
                                if (v_plrq.Substring(0, 4) == DateTime.Now.Year.ToString()) v_plrq = v_plrq.Substring(5, 5);
                            }
                            jop.Property("plrq").Value = v_plrq;
                        }

                        string _v_rq = jo.Property("rq").Value.ToString();
                        if (_v_rq == DateTime.Now.ToString("yyyy-MM-dd")) _v_rq = "今天";
                        else
                        {
                            if (_v_rq.Substring(0, 4) == DateTime.Now.Year.ToString()) _v_rq = _v_rq.Substring(5, 5);
                        }
                        jo.Property("rq").Value = _v_rq;

                        jo.Add("imgs", jsonwj);
                        jo.Add("pls", jsonpl);
                    }

                    int _count = 0;

                    // A single row in Tables[1] supplies AllCount. Several rows are counted
                    // directly. An empty table leaves count at 0.
                    if (ds.Tables[1].Rows.Count == 1)
                    {
                        _count = System.Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
                    }
                    else if (ds.Tables[1].Rows.Count > 1)
                    {
                        _count = System.Convert.ToInt32(ds.Tables[1].Rows.Count);
                    }
                    // The new index is the offset to send back for the next page. For example,
                    // request index 15 with size 15 gives _index 16, so _recno is 1, and a full
                    // page of 15 rows returns 30. A size of 0 throws DivideByZeroException here,
                    // which the outer catch reports.
                    int _recno = _index / _size;
                    _index = _recno * _size + ds.Tables[0].Rows.Count;

                    Newtonsoft.Json.Linq.JObject _value = new Newtonsoft.Json.Linq.JObject();
                    _value.Add("count", _count);
                    _value.Add("index", _index);
                    _value.Add("list", jsonDB);
                    _json.Append(JGeneral.JsonHelper.SerializeObject(_value));

                    strCode = "200";
                    strMsg = "数据获取成功";

                    #endregion
                    


                }
                else
                {
                }
            }
            catch (Exception emsg)
            {
                strMsg += emsg.Message;
            }

            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        /* 日志详情
         */
        public string getRzForDay()
        {
            // Returns every record with zt=0 on one date for the given etid, appid or userid,
            // newest first. The result is a JSON array of hand-built objects, and img records get
            // a nested imgs list.
            try
            {
                string _userid = Context.Request["userid"];             //用户标识
                string _appid = Context.Request["appid"];               //应用标识
                string _etid = Context.Request["etid"];
                string _app_ip = Context.Request["app_ip"];             //APP IP地址
                string _model = Context.Request["model"];               //机型号

                string _rq = Context.Request["rq"];                     //日期
                // rq has to pass DateTime.Parse, which follows the server's current culture. An
                // unparsable value adds a message and skips the query.
                DateTime _drq = eroStandComm.DefaultValue.DefaultValueForNullDate;
                if (string.IsNullOrEmpty(_appid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(_userid)) strMsg += "App用户不能为空；";
                if (string.IsNullOrEmpty(_app_ip)) strMsg += "app_ip地址不能为空；";
                if (string.IsNullOrEmpty(_rq)) strMsg += "日期不能为空；";
                else
                {
                    try
                    {
                        _drq = DateTime.Parse(_rq);
                    }
                    catch (Exception)
                    {
                        strMsg += "日期格式不正确；";
                    }
                }
                //列表查询
                if (string.IsNullOrEmpty(strMsg))
                {
                    string _returnvalue = string.Empty;
                    string strwhere = string.Empty;

                    // A record matches when it has sflx 'et' and sfid equals etid. It also matches
                    // when sflx is null and the appid, sfid or userid matches. A missing etid
                    // escapes to null and so compares sfid with an empty string.
                    strwhere = " and ( (sflx='et'  and  sfid='" + SqlText(_etid) + "') or ( sflx is null and  (appid='" + SqlText(_appid) + "' or sfid='" + SqlText(_userid) + "' or isnull(userid,'')='" + SqlText(_userid) + "')))";
                    // The day window runs from midnight of rq up to, but not including, midnight
                    // of the next day. Both bounds are written with DateTime.ToString in the
                    // current culture.
                    strwhere += " and (rq>='" + _drq.ToString() + "' and rq<'" + _drq.AddDays(1).ToString() + "') ";


                    string url = GetRootURI();
                    string edate = _drq.ToShortDateString();

                    string strSql = "select sjid,rq,sflx,sfid,nl,yl,sznl,lx,lr,isnull(wjlj,'')+isnull(wjm,'') as wjlj,wjcd,wjsm,jlr ";
                    strSql += " from " + DbHelper._DataBaseComm + ".dbo.sj_czrz where  zt=0" + strwhere + " order by rq desc";

                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    dt.Dispose();
                    // When no row matches, _json stays empty and the response is "[]".
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // rq is formatted with the first 'g' pattern, a short date and time in
                            // the current culture. jlr, wjsm and lr are JavaScript-encoded so that
                            // they stay valid inside the quotes.
                            _returnvalue += "{\"sjid\":\"" + dr["sjid"].ToString() + "\",\"rq\":\"" + Convert.ToDateTime(dr["rq"]).GetDateTimeFormats('g')[0].ToString() + "\",\"lx\":\"" + dr["lx"].ToString() + "\"";
                            _returnvalue += ",\"wjsm\":\"" + ((dr["wjsm"] is System.DBNull) ? string.Empty : HttpUtility.JavaScriptStringEncode(dr["wjsm"].ToString())) + "\",\"jlr\":\"" + HttpUtility.JavaScriptStringEncode(dr["jlr"].ToString()) + "\"";
                            _returnvalue += ",\"nl\":\"" + ((dr["nl"] is System.DBNull) ? string.Empty : dr["nl"].ToString()) + "\"";
                            _returnvalue += ",\"yl\":\"" + ((dr["yl"] is System.DBNull) ? string.Empty : dr["yl"].ToString()) + "\"";
                            _returnvalue += ",\"sznl\":\"" + ((dr["sznl"] is System.DBNull) ? string.Empty : dr["sznl"].ToString()) + "\"";
                            _returnvalue += ",\"lr\":\"" + ((dr["lr"] is System.DBNull) ? string.Empty : HttpUtility.JavaScriptStringEncode(dr["lr"].ToString())) + "\"";
                            // text and img records send an empty wjlj. Image paths travel in imgs
                            // instead.
                            if (dr["lx"].ToString() == "text" || dr["lx"].ToString() == "img")
                                _returnvalue += ",\"wjlj\":\"\"";
                            else
                                _returnvalue += ",\"wjlj\":\"" + dr["wjlj"].ToString() + "\"";

                            _returnvalue += ",\"wjcd\":\"" + ((dr["wjcd"] is System.DBNull) ? string.Empty : dr["wjcd"].ToString()) + "\"";
                            if (dr["lx"].ToString() == "img")
                            {
                                // The detail rows of an img record are serialized by
                                // DataTableToJson and wrapped in brackets to form the imgs array.
                                strSql = "select mxid,rzid,isnull(wjlj,'')+isnull(wjm,'') as wjlj,tpsm from " + DbHelper._DataBaseComm + ".dbo.sj_czrz_mx where zt=0 and rzid='" + dr["sjid"].ToString() + "' ";
                                DataTable dt1 = DbHelper.Query(strSql).Tables[0];
                                dt1.Dispose();
                                _returnvalue += ",\"imgs\":[" + JGeneral.JString.DataTableToJson(dt1) + "]";
                            }
                            // Every object ends with "},". The last comma is removed when the
                            // response is assembled.
                            _returnvalue += "},";
                        }
                    }


                    _json.Append(_returnvalue);


                    strCode = "200";
                    strMsg = "数据获取成功";

                }
                else
                {
                }
            }
            catch (Exception emsg)
            {
                strMsg += emsg.Message;
            }

            // Trailing commas are trimmed, and the joined objects are wrapped in [ ] to form the
            // array.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        #endregion

    }
}

/*
 * Serves app requests for notice records in sj_ggb, their push rows in sj_tsxx, chat records in
 * sj_ltjl and video records in sj_jksp, reading every input from Context.Request (or, in
 * JkspSaveOne, from the request body). The list methods accumulate validation text in strMsg,
 * build quoted SQL condition strings and pass them to JImportData.JGetDataSet for paging; the save
 * methods fill a model and run the SQL that dbsql or DbHelper produce for it. The methods share
 * class members: strMsg, strCode, resultKind, resultMsg, _json, _index, _eindex and _size. Each
 * method treats an empty strMsg as "valid", so strMsg must be empty on entry. Results are wrapped
 * by JString.AppCallBackCode or JString.CallBackCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using db;
using System.Data;
using System.Security.Cryptography;
using System.Collections;
using System.Web.Script.Serialization;
namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// 管管保发布通知群发
        /// </summary>
        /// <returns></returns>
        public String batchSavemsgForggb()
        {
            // Builds one sj_ltjl row per recipient in users_outline and saves them all in a single
            // BatchApeend call. Any exception (bad fdx, bad JSON, bad map value) lands in the
            // catch before anything is saved, because the batch is written only after the loop
            // finishes.
            try
            {
                string _userId = Context.Request["userid"];
                string _AppIp = Context.Request["appip"];
                string _xxlbid = Context.Request["xxlbid"];
                string _dxlx = Context.Request["dxlx"];
                string _dxid = Context.Request["dxid"];

                string _msg = Context.Request["msg"];
                string _bt = Context.Request["bt"];

                string _fbr = Context.Request["fbr"];
                string _fbjgmc = Context.Request["fbjgmc"];
                string _fbjgid = Context.Request["fbjgid"];
                string _jsywlb = Context.Request["jsywlb"];
                string _xxlx = Context.Request["xxlx"];
                // bool.Parse accepts only "true" or "false", ignoring case; a missing or other
                // value throws into the catch, which sets strMsg to the exception text.
                bool _fdx = bool.Parse(Context.Request["fdx"]);
                string _users_outlineStr = Context.Request["users_outline"];//{touserId:"chatId:outline"}
                JavaScriptSerializer jsSerialize = new JavaScriptSerializer();
                // Each entry maps a target user id to "chatId:onlineFlag", for example
                // {"u1":"c9:true"}.
                Dictionary<string, string> users_outline = jsSerialize.Deserialize<Dictionary<string, string>>(_users_outlineStr);

                // Rows are saved only when strMsg is empty; otherwise resultKind becomes 4 and
                // nothing is written.
                if (String.IsNullOrEmpty(strMsg))
                {
                    StringBuilder _sb = new StringBuilder();
                    // msg_model is a template holding the fields every recipient shares; the loop
                    // clones it so chatid, touserid and outline can differ per row without
                    // touching the template.
                    sj_ltjl msg_model = new sj_ltjl();
                    List<sj_ltjl> _modelList = new List<sj_ltjl>();
                    msg_model.groupchat = false;
                    msg_model.workguide = false;
                    msg_model.guidoperator = String.Empty;
                    msg_model.userid = Context.Request["userid"];
                    msg_model.username = Context.Request["fbr"];
                    msg_model.usertype = Context.Request["xxlx"];
                    msg_model.clientid = Context.Request["tzlx"];
                    msg_model.clientip = Context.Request["clientip"];

                    msg_model.tousername = string.Empty;
                    msg_model.tousertype = string.Empty;
                    msg_model.toclientid = string.Empty;
                    msg_model.toclientip = string.Empty;
                    msg_model.toclientport = string.Empty;
                    msg_model.createtime = DateTime.Now;
                    msg_model.kind = Context.Request["kind"];//类型
                    msg_model.fileurl = string.Empty;
                    msg_model.filename = Context.Request["bt"];
                    msg_model.msg = Context.Request["msg"];//消息类容
                    msg_model.retract = false;
                    msg_model.status = Context.Request["status"];
                    msg_model.statuscode = Context.Request["statuscode"];
                    foreach (string key in users_outline.Keys)
                    {
                        string val = users_outline[key];//chatid:是否在线
                        // "c9:true" splits into ["c9","true"]; a value without ':' fails at
                        // key_val[1], and a second part that is not a boolean fails in bool.Parse;
                        // parts after the second are ignored.
                        string[] key_val = val.Split(':');
                        sj_ltjl model = new sj_ltjl();
                        model = msg_model.Clone();
                        model.chatid = key_val[0];
                        model.touserid = key;
                        model.outline = bool.Parse(key_val[1]);//对方是否在线

                        // Every row in this batch gets touserType "4" and isSave true.
                        model.touserType = "4";
                        model.isSave = true;
                        //保存到消息列表
                        _modelList.Add(model);
                    }
                    // _tsql is passed by ref and, when the batch fails, holds the text that
                    // becomes resultMsg.
                    string _tsql = string.Empty;
                    //批量保存数据
                    bool isExec = dbsql.Sjltjl.BatchApeend(_modelList, ref _tsql);
                    if (isExec)
                    {
                        resultKind = 1;
                        resultMsg = "sucees";
                    }
                    else
                    {
                        resultKind = 4;
                        resultMsg = _tsql;
                    }
                }
                else
                {
                    resultKind = 4;
                }
                // strCode is "200" whether or not the save succeeded; the outcome is carried by
                // resultKind. The catch leaves strCode as it was.
                strCode = "200";
            }
            catch (Exception e)
            {
                strMsg = e.Message;
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", getResult().TrimEnd(','));
        }

        public string getGgbreceivelist()
        {
            try
            {
                // size defaults to 20. A missing index keeps whatever _index already holds.
                if (String.IsNullOrEmpty(Context.Request["size"])) _size = 20;
                else _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // index -1 asks for the first page: with size 20 the bounds become _index 1 and
                // _eindex 20. Otherwise index counts rows already received: index 20 gives _eindex
                // 40 and _index 21.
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

                String userid = Context.Request["userid"];
                string appIp = Context.Request["appip"];

                string jsrid = Context.Request["jsrid"];
                string fbjg = Context.Request["fbjg"];
                string fbr = Context.Request["fbr"];
                string fbsj1 = Context.Request["fbsj1"];
                string fbsj2 = Context.Request["fbsj2"];
                string lr = Context.Request["lr"];
                string xxlx = Context.Request["xxlx"];
                string yd = Context.Request["yd"];

                // Validation messages accumulate in strMsg; the query runs only if nothing was
                // appended.
                if (String.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (String.IsNullOrEmpty(appIp)) strMsg += "App ip不能为空；";
                if (String.IsNullOrEmpty(jsrid)) strMsg += "接收人不能为空；";
                // The parsed values are discarded; these calls act as format checks that throw
                // into the catch on bad dates or a bad yd flag.
                if (!String.IsNullOrEmpty(fbsj1)) DateTime.Parse(fbsj1);
                if (!String.IsNullOrEmpty(fbsj2)) DateTime.Parse(fbsj2);
                if (!String.IsNullOrEmpty(yd)) bool.Parse(yd);
                string jsrCondition = string.Empty;
                // A missing jsrid makes ToString throw, so the catch appends the exception text
                // after the validation messages. Several receivers are separated by ';'.
                string[] jsr_arr = jsrid.ToString().Split(';');
                foreach (var item in jsr_arr)
                {
                    // Quote escaping here is one level deeper than in getGgbone's direct query:
                    // literals are wrapped in '' and embedded quotes become ''''. Every condition
                    // passed to JGetDataSet in this class uses this form, so new conditions must
                    // too.
                    jsrCondition += " jsrid=''" + item.Replace("'", "''''") + "'' or ";
                }
                // Removes the trailing "or " (3 characters). For "a;b" the result is " jsrid=''a''
                // or  jsrid=''b'' " and the trailing space is kept.
                jsrCondition = jsrCondition.Substring(0, jsrCondition.Length - 3);

                if (String.IsNullOrEmpty(strMsg))
                {
                    // The OR group is wrapped in parentheses so that its ORs stay inside the AND
                    // chain with tsxx.zt=0.
                    string _cond = " and tsxx.zt=0  and(" + jsrCondition + ")";
                    string fields = "tsxx.sjid, ggb.fbsj,ggb.fbjgmc,ggb.fbr,ggb.bt,ggb.msg";
                    // Joins push rows in the _DataBaseFnbj database to notices in the _DataBaseDm
                    // database, matching tsxx.dybid to ggb.sjid.
                    string outtable = " " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_tsxx tsxx inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.sj_ggb ggb on tsxx.dybid=ggb.sjid ";

                    if (!String.IsNullOrEmpty(fbjg)) _cond += " and ggb.fbjgmc like ''%" + fbjg.Replace("'", "''''") + "%''";
                    if (!String.IsNullOrEmpty(fbr)) _cond += " and ggb.fbr like ''%" + fbr.Replace("'", "''''") + "%''";
                    if (!String.IsNullOrEmpty(lr)) _cond += " and ggb.msg like ''%" + lr.Replace("'", "''''") + "%''";
                    if (!String.IsNullOrEmpty(xxlx)) _cond += " and tsxx.xxlx=''" + xxlx.Replace("'", "''''") + "''";
                    if (!String.IsNullOrEmpty(yd))
                    {
                        // A yd of true keeps only rows with tsxx.yd=1; false keeps yd=0.
                        if (bool.Parse(yd)) _cond += " and tsxx.yd=1 ";
                        else _cond += " and tsxx.yd=0 ";
                    }
                    if (!String.IsNullOrEmpty(fbsj1)) _cond += " and ggb.fbsj>=''" + fbsj1.Replace("'", "''''") + "'' ";
                    if (!String.IsNullOrEmpty(fbsj2))
                    {
                        // fbsj2 is an inclusive day: the bound is the start of the following day,
                        // compared with <. ToString() here has no format argument, so the text
                        // follows the current culture; getGgblist passes "yyyy-MM-dd".
                        _cond += " and ggb.fbsj < ''" + DateTime.Parse(fbsj2).AddDays(1).ToString() + "'' ";
                    }


                    // Pages by the key tsxx.sjid, sorted by tssj descending, between _index and
                    // _eindex.
                    DataSet ds = JDBGeneral.JImportData.JGetDataSet("tsxx.sjid", outtable, fields, _index, _eindex, "tssj", "desc", _cond);
                    DataTable dt = ds.Tables[0];
                    ds.Dispose();
                    // An empty page gives resultKind 4 with a message rather than an empty array.
                    if (dt.Rows.Count == 0) { resultKind = 4; resultMsg = "没有满足条件数据"; }
                    else
                    {
                        resultMsg = JGeneral.JString.DataTableToJson(dt);
                        resultKind = 1;
                    }
                    strCode = "200";

                }
                else { resultMsg = strMsg; strCode = "200"; }
            }
            catch (Exception e)
            {
                // The catch does not set strCode, so the value it already held is returned.
                strMsg += e.Message;
                resultMsg = strMsg;
            }
            string result = string.Empty;
            // With resultKind 1, resultMsg is JSON text from DataTableToJson and is placed
            // unquoted inside [ ]. Any other kind places resultMsg inside a quoted string.
            if (resultKind == 1) result = "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":[" + resultMsg + "]}";
            else result = "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\"}";
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", result.TrimEnd(','));


        }

        public string getGgbsendlist()
        {
            try
            {
                // Same paging scheme as getGgbreceivelist, but size defaults to 15.
                if (String.IsNullOrEmpty(Context.Request["size"])) _size = 15;
                else _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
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

                String userid = Context.Request["userid"];
                string appIp = Context.Request["appip"];

                string fbjgid = Context.Request["fbjgid"];
                string fbr = Context.Request["fbr"];
                string fbsj1 = Context.Request["fbsj1"];
                string fbsj2 = Context.Request["fbsj2"];
                string lr = Context.Request["lr"];
                string xxlx = Context.Request["xxlx"];

                // No receiver is required here; notices are selected by their own columns only.
                if (String.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (String.IsNullOrEmpty(appIp)) strMsg += "App ip不能为空；";
                if (!String.IsNullOrEmpty(fbsj1)) DateTime.Parse(fbsj1);
                if (!String.IsNullOrEmpty(fbsj2)) DateTime.Parse(fbsj2);

                if (String.IsNullOrEmpty(strMsg))
                {
                    // zt needs no table prefix, because only sj_ggb is queried.
                    string _cond = " and zt=0  ";
                    // SQL Server style 23 formats fbsj as yyyy-mm-dd, dropping the time.
                    string fields = "ggb.sjid,convert(varchar(10),ggb.fbsj,23) as fbsj,ggb.fbjgmc,ggb.fbr,ggb.bt,ggb.msg";
                    string outtable = " " + JDBGeneral.DbHelper._DataBaseComm + ".dbo.sj_ggb ggb  ";

                    // fbjgid is an exact match; fbr and lr are substring matches.
                    if (!String.IsNullOrEmpty(fbjgid)) _cond += " and ggb.fbjgid = ''" + fbjgid.Replace("'", "''''") + "''";
                    if (!String.IsNullOrEmpty(fbr)) _cond += " and ggb.fbr like ''%" + fbr.Replace("'", "''''") + "%''";
                    if (!String.IsNullOrEmpty(lr)) _cond += " and ggb.msg like ''%" + lr.Replace("'", "''''") + "%''";

                    if (!String.IsNullOrEmpty(xxlx)) _cond += " and xxlx=''" + xxlx.Replace("'", "''''") + "''";
                    if (!String.IsNullOrEmpty(fbsj1)) _cond += " and ggb.fbsj>=''" + fbsj1.Replace("'", "''''") + "'' ";
                    if (!String.IsNullOrEmpty(fbsj2))
                    {
                        _cond += " and ggb.fbsj < ''" + DateTime.Parse(fbsj2).AddDays(1).ToString() + "'' ";
                    }


                    // Pages by sjid, newest fbsj first.
                    DataSet ds = JDBGeneral.JImportData.JGetDataSet("sjid", outtable, fields, _index, _eindex, "fbsj", "desc", _cond);
                    DataTable dt = ds.Tables[0];
                    ds.Dispose();
                    if (dt.Rows.Count == 0) { resultKind = 4; resultMsg = "没有满足条件数据"; }
                    else
                    {
                        resultMsg = JGeneral.JString.DataTableToJson(dt);
                        resultKind = 1;
                    }
                    strCode = "200";

                }
                else { resultMsg = strMsg; strCode = "200"; }
            }
            catch (Exception e)
            {
                strMsg += e.Message;
                resultMsg = strMsg;
            }
            string result = string.Empty;
            if (resultKind == 1) result = "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":[" + resultMsg + "]}";
            else result = "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\"}";
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", result.TrimEnd(','));


        }

        /// <summary>
        /// Returns one sj_ggb row by sjid. Validation runs outside the try, and on failure strCode
        /// is not set and _json stays empty.
        /// </summary>
        public string getGgbone()
        {
            String userid = Context.Request["userid"];
            string appId = Context.Request["appid"];
            string appIp = Context.Request["appip"];

            string _sjid = Context.Request["sjid"];
            string _czyid = Context.Request["czyid"];

            if (String.IsNullOrEmpty(userid)) strMsg += "用户身份不能为空！";
            if (String.IsNullOrEmpty(appId)) strMsg += "app身份不能为空！";
            if (String.IsNullOrEmpty(_sjid)) strMsg += "通知公告不能为空！";
            if (String.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空！";
            if (String.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // A direct query, so a single level of quote doubling is used here.
                    string _spsql = "select sjid,convert(varchar(10),fbsj,23) as fbsj,fbjgmc,fbr,bt,msg from " + JDBGeneral.DbHelper._DataBaseComm + ".dbo.sj_ggb where sjid='" + _sjid.Replace("'", "''") + "'";
                    DataTable dt = JDBGeneral.DbHelper.Query(_spsql).Tables[0];
                    dt.Dispose();
                    // No match gives resultKind 9, and the message is also appended to strMsg.
                    if (dt.Rows.Count == 0)
                    {
                        resultKind = 9; resultMsg = "没有满足条件数据!";
                        strCode = "200";
                        strMsg += resultMsg;
                    }
                    else
                    {
                        resultKind = 1;
                        strMsg = "成功返回";
                        // Newtonsoft serializes the DataTable as a JSON array of row objects,
                        // which is appended to the shared _json buffer.
                        _json.Append(Newtonsoft.Json.JsonConvert.SerializeObject(dt));
                        strCode = "200";
                    }
                }
                catch (Exception e)
                {
                    strCode = "200";
                    resultKind = 4;
                    resultMsg = e.Message;
                    strMsg += e.Message;
                }
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", getResult(_json.ToString(), 1));
        }
        public string getGgblist()
        {
            try
            {
                // size defaults to 20 and index follows the same -1 rule as the other list
                // methods.
                if (String.IsNullOrEmpty(Context.Request["size"])) _size = 20;
                else _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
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

                String userid = Context.Request["userid"];
                string appId = Context.Request["appid"];
                string appIp = Context.Request["appip"];
                string fbsj1 = Context.Request["fbsj1"];
                string fbsj2 = Context.Request["fbsj2"];
                string xxlx = Context.Request["xxlx"];
                string fbjgid = Context.Request["fbjgid"];
                string fbr = Context.Request["fbr"];

                if (String.IsNullOrEmpty(userid)) strMsg += "App身份不能为空；";
                if (String.IsNullOrEmpty(appId)) strMsg += "app身份不能为空；";
                // Both date bounds and xxlx are mandatory here, unlike the other list methods.
                if (String.IsNullOrEmpty(fbsj1)) strMsg += "发布时间不能为空！";
                if (String.IsNullOrEmpty(fbsj2)) strMsg += "发布时间不能为空！";
                if (String.IsNullOrEmpty(xxlx)) strMsg += "信息类型不能为空！";

                if (String.IsNullOrEmpty(strMsg))
                {
                    // The lower bound is used as given; the upper bound is the day after fbsj2,
                    // formatted yyyy-MM-dd and compared with <, so the whole fbsj2 day is
                    // included.
                    string _cond = " and fbsj >=''" + fbsj1.Replace("'", "''''") + "'' and fbsj<''" + DateTime.Parse(fbsj2).AddDays(1).ToString("yyyy-MM-dd") + "'' ";
                    // The value "不限" turns off the type filter.
                    if (xxlx != "不限") _cond += " and xxlx=''" + xxlx.Replace("'", "''''") + "'' ";
                    if (!String.IsNullOrEmpty(fbjgid)) _cond += " and fbjgid=''" + fbjgid.Replace("'", "''''") + "'' ";
                    if (!String.IsNullOrEmpty(fbr)) _cond += " and fbr=''" + fbr.Replace("'", "''''") + "''";

                    string fields = " sjid,convert(varchar(10),fbsj,23) as fbsj,fbjgid,fbjgmc,fbr,bt,msg   ";
                    string outtable = " " + JDBGeneral.DbHelper._DataBaseComm + ".dbo.sj_ggb  ";

                    DataSet ds = JDBGeneral.JImportData.JGetDataSet("sjid", outtable, fields, _index, _eindex, "fbsj", "desc", _cond);
                    // An empty page gives resultKind 9, but the list JSON is still built and
                    // returned.
                    if (ds.Tables[0].Rows.Count == 0) resultKind = 9;
                    else resultKind = 1;
                    //返回数据必须有3个table，index,count和list
                    _json.Append(JGeneral.JString.DataSetToAppList(ds, _index, _eindex, _size));
                    // Disposal comes after DataSetToAppList has read the data set.
                    ds.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else { strCode = "200"; resultKind = 4; resultMsg = strMsg; }
            }
            catch (Exception e)
            {
                strMsg += e.Message;
            }
            // Returns through CallBackCode, not AppCallBackCode.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", getResult(_json.ToString(), 1));
        }

        /// <summary>
        /// Creates a new sj_ggb when sjid is empty, otherwise loads the existing one; both paths
        /// then have their content and receiver fields overwritten and are saved with a single
        /// insert-or-update statement.
        /// </summary>
        public string saveGgbone()
        {
            try
            {
                string _sjid = Context.Request["sjid"];
                String userid = Context.Request["userid"];
                string appId = Context.Request["appid"];
                string appIp = Context.Request["appip"];

                string _bt = Context.Request["bt"];
                string _msg = Context.Request["msg"];

                string _xxlx = Context.Request["xxlx"];
                string _lxdm = Context.Request["jsz_lxdm"];

                string _fbjgid = Context.Request["fbjgid"];
                string _fbr = Context.Request["fbr"];

                string _dqid = Context.Request["jsz_dqid"];
                string _fwdxCode = Context.Request["jsz_fwdx_lxdm"];

                if (String.IsNullOrEmpty(userid)) strMsg += "App身份不能为空；";
                if (String.IsNullOrEmpty(appId)) strMsg += "app身份不能为空；";

                if (String.IsNullOrEmpty(_xxlx)) strMsg += "信息类型！";
                if (String.IsNullOrEmpty(_lxdm)) strMsg += "接收人不能为空";

                if (String.IsNullOrEmpty(_dqid)) strMsg += "接收人属地不能为空！";

                if (String.IsNullOrEmpty(_xxlx)) strMsg += "信息类型不能为空！";
                // Any receiver type other than "czy" must state which type of service object
                // receives the notice.
                if (_lxdm != "czy")
                {
                    if (String.IsNullOrEmpty(_fwdxCode)) strMsg += "发给服务对象的通知没有设置接收的对象类型!";
                }

                if (String.IsNullOrEmpty(strMsg))
                {
                    sj_ggb _ggb_model = null;

                    // Only new records get sjid, fbsj, the publisher fields, fdx, yfb and zt=0. An
                    // existing record keeps those values.
                    if (String.IsNullOrEmpty(_sjid))
                    {
                        _ggb_model = new sj_ggb();
                        // The new id comes from GetTableid, seeded with the publishing unit id.
                        _ggb_model.sjid = JDBGeneral.JImportData.GetTableid(_fbjgid);//自动生成通知ID
                        _ggb_model.fbsj = DateTime.Now;
                        _ggb_model.fbjgid = _fbjgid;
                        _ggb_model.fbr = _fbr;
                        _ggb_model.fbjgmc = Context.Request["fbjgmc"];
                        _ggb_model.fdx = true;
                        _ggb_model.yfb = true;
                        _ggb_model.zt = 0;
                    }
                    else
                        _ggb_model = dbll.bSjggb.GetModel(_sjid);

                    _ggb_model.bt = _bt;
                    _ggb_model.msg = _msg;
                    _ggb_model.xxlx = _xxlx;
                    // xxlbid and jsywlb are fixed values for every notice saved here.
                    _ggb_model.xxlbid = "sj_yw_tz";

                    _ggb_model.jsywlb = "ebxt";
                    // Exactly "czy" selects the staff receiver type; every other jsz_lxdm value is
                    // stored as "et" and also gets the jsz_fwdx_* fields.
                    if (_lxdm == "czy")
                    {
                        _ggb_model.jsz_lxdm = "czy";
                        _ggb_model.jsz_lxmc = "机构人员";
                    }
                    else
                    {
                        _ggb_model.jsz_lxdm = "et";
                        _ggb_model.jsz_lxmc = "儿童";
                        //发给服务对象时设置接收对象类型
                        _ggb_model.jsz_fwdx_lxdm = _fwdxCode;
                        _ggb_model.jsz_fwdx_lxmc = Context.Request["jsz_fwdx_lxmc"];
                        _ggb_model.jsz_fwdx_nlddm = Context.Request["jsz_fwdx_nlddm"];
                        _ggb_model.jsz_fwdx_nldmc = Context.Request["jsz_fwdx_nldmc"];
                    }

                    _ggb_model.jsz_dqid = _dqid;
                    _ggb_model.jsz_dqfhmc = Context.Request["jsz_dqfhmc"];

                    // jsz_dwid and jsz_dwmc are written only when sent, so an update without them
                    // keeps the stored values.
                    if (!String.IsNullOrEmpty(Context.Request["jsz_dwid"])) _ggb_model.jsz_dwid = Context.Request["jsz_dwid"];
                    if (!String.IsNullOrEmpty(Context.Request["jsz_dwmc"])) _ggb_model.jsz_dwmc = Context.Request["jsz_dwmc"];


                    StringBuilder sb = new StringBuilder();
                    // InsertUpdateSqlForValue yields one statement for both the new and the
                    // existing case.
                    sb.Append(dbsql.Sjggb.InsertUpdateSqlForValue(_ggb_model)).Append(";");
                    string _tsql = string.Empty;
                    ArrayList arrayList = new ArrayList();
                    arrayList.Add(sb.ToString());
                    // Only when ExecuteSqlTranVal returns true is the same statement list passed
                    // to ExecuteSqlTran. On false its _tsql text is appended to strMsg and strCode
                    // is left unchanged.
                    if (!JDBGeneral.DbHelper.ExecuteSqlTranVal(arrayList, ref _tsql)) strMsg += _tsql;
                    else
                    {
                        JDBGeneral.DbHelper.ExecuteSqlTran(arrayList);
                        strCode = "200";
                        strMsg = "通知/公告发布成功";
                        strCode = "200";
                        resultKind = 1;
                        // resultMsg carries the sjid, so the caller learns the generated id of a
                        // new notice.
                        resultMsg = _ggb_model.sjid;
                    }
                }
                else { strCode = "200"; resultKind = 9; resultMsg = strMsg; }
            }
            catch (Exception e)
            {
                strMsg = e.Message;
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", getResult(_json.ToString(), 1));
        }

        public String getJksplist()
        {
            try
            {
                // size defaults to 15 and index follows the same -1 rule as the other list
                // methods.
                if (String.IsNullOrEmpty(Context.Request["size"])) _size = 15;
                else _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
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

                String userid = Context.Request["userid"];
                string appIp = Context.Request["appip"];
                string appId = Context.Request["appid"];
                string fbjgid = Context.Request["fbjgid"];
                string fbsj1 = Context.Request["fbsj1"];
                string fbsj2 = Context.Request["fbsj2"];
                string lr = Context.Request["lr"];
                string xxlx = Context.Request["xxlx"];
                string czyid = Context.Request["czyid"];
                string gjz = Context.Request["gjz"];
                string shsf = Context.Request["shsf"];
                string fbsf = Context.Request["fbsf"];

                if (String.IsNullOrEmpty(appId)) strMsg += "App身份不能为空；";
                if (String.IsNullOrEmpty(appIp)) strMsg += "App ip不能为空；";
                bool bl_shsf = false; bool bl_fbsf = false;
                // An empty value or "0" gives false; any other text gives true.
                if (String.IsNullOrEmpty(shsf) || shsf == "0") bl_shsf = false; else bl_shsf = true;
                if (String.IsNullOrEmpty(fbsf) || fbsf == "0") bl_fbsf = false; else bl_fbsf = true;
                if (!String.IsNullOrEmpty(fbsj1)) DateTime.Parse(fbsj1);
                if (!String.IsNullOrEmpty(fbsj2)) DateTime.Parse(fbsj2);

                if (String.IsNullOrEmpty(strMsg))
                {
                    // Only rows with zt=0 and xj=0 are listed.
                    string _cond = " and jksp.zt=0 and jksp.xj=0  ";
                    // spwj and cover_img join the stored path and file name, with a null part
                    // treated as empty.
                    string fields = " jksp.spid,dwdm.mc as fbr,jksp.fbr_xm,convert(varchar(10),jksp.fbsj,23) as fbsj,ISNULL(wjlj,'''')+ISNULL(wjm,'''') as spwj,isnull(cover_img_lj,'''') +isnull(cover_img_wjm,'''') as cover_img,sh,bh,bhsm,bhxg,bt,lrjj ";
                    // spcd turns wjcd seconds into hh:mm:ss through a TIME value: 125 becomes
                    // 00:02:05. Because TIME keeps only the time of day, 90000 seconds shows as
                    // 01:00:00.
                    fields += ",null as fbr_logo,CONVERT(VARCHAR(8),CONVERT(TIME,DATEADD(ss,isnull(jksp.wjcd,0),''1900-01-01''))) as spcd ";
                    // bfl counts sj_jswk_zsyd rows for this video whose bk starts with "sp"; zan
                    // on the next line counts sj_jswk_zspj rows the same way.
                    fields += ",(select count(*) from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=jksp.spid and left(isnull(bk,''''),2)=''sp''  ) as bfl";
                    fields += ",(select count(*) from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=jksp.spid and left(isnull(bk,''''),2)=''sp'' ) as zan";
                    // bezan is the requesting user's own pj for the video, or 0 when that user has
                    // no row.
                    fields += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";

                    string outtable = JDBGeneral.DbHelper._DataBaseZsk + ".dbo.sj_jksp jksp left join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on jksp.fbrid=dwdm.dwid  ";
                    //加上本人是否点赞
                    outtable += " left join ";
                    outtable += " ( ";
                    // ROW_NUMBER keeps one sj_jswk_zspj row per user and item, the one with the
                    // highest pj, so the left join cannot multiply video rows.
                    outtable += " select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''''), 2) = ''sp''";
                    // The userid test sits in the ON clause, so videos without a rating from this
                    // user still appear. A null userid is matched as an empty string.
                    outtable += " ) zspj on jksp.spid = zspj.zsid and id = 1 and userid=''" + (userid ?? string.Empty).Replace("'", "''''") + "'' ";


                    if (!String.IsNullOrEmpty(fbjgid)) _cond += " and jksp.fbrid = ''" + fbjgid.Replace("'", "''''") + "''";
                    if (!String.IsNullOrEmpty(czyid)) _cond += " and jksp.fbr_grid =''" + czyid.Replace("'", "''''") + "''";
                    if (!String.IsNullOrEmpty(lr)) _cond += " and jksp.lrjj like ''%" + lr.Replace("'", "''''") + "%''";
                    if (!String.IsNullOrEmpty(fbsj1)) _cond += " and jksp.fbsj>=''" + fbsj1.Replace("'", "''''") + "'' ";
                    if (!String.IsNullOrEmpty(fbsj2))
                    {
                        _cond += " and jksp.fbsj < ''" + DateTime.Parse(fbsj2).AddDays(1).ToString() + "'' ";
                    }
                    // gjz matches either the title bt or the summary lrjj.
                    if (!String.IsNullOrEmpty(gjz)) _cond += " and (jksp.bt like ''%" + gjz.Replace("'", "''''") + "%'' or jksp.lrjj like ''%" + gjz.Replace("'", "''''") + "%'')";

                    DataSet ds = JDBGeneral.JImportData.JGetDataSet("spid", outtable, fields, _index, _eindex, "fbsj", "desc", _cond);
                    DataTable dt = ds.Tables[0];
                    ds.Dispose();
                    string AllCount = string.Empty;
                    Newtonsoft.Json.Linq.JArray ja = new Newtonsoft.Json.Linq.JArray();
                    int count = 0;
                    ja = Newtonsoft.Json.Linq.JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt));
                    // The second table gives the total: a single row is read from its AllCount
                    // column, several rows count themselves, and no rows leave count at 0.
                    if (ds.Tables[1].Rows.Count == 1)
                    {
                        count = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
                    }
                    else if (ds.Tables[1].Rows.Count > 1)
                    {
                        count = Convert.ToInt32(ds.Tables[1].Rows.Count);
                    }

                    // Converts the page back into a "rows received so far" index for the next
                    // call. With size 15, request index 15 gives _index 16, so pageindex is 1;
                    // with 15 rows the returned index is 15 + 15 = 30. For a first page requested
                    // with -1, _index 1 gives pageindex 0 and the index equals the row count.
                    int pageindex = _index / _size;
                    _index = pageindex * _size + ds.Tables[0].Rows.Count;
                    Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
                    jo.Add("count", count);
                    jo.Add("index", _index);
                    jo.Add("list", ja);
                    // The response object always has count, index and list, even when list is
                    // empty.
                    _json.Append(JGeneral.JsonHelper.SerializeObject(jo));
                    strCode = "200";
                    strMsg = "数据获取成功";
                    strCode = "200";
                }
                else
                {
                    resultMsg = strMsg;
                }
            }
            catch (Exception e)
            {
                strMsg += e.Message;
                resultMsg = strMsg;
            }
            // Returns _json directly, without getResult.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        public String JkspSaveOne()
        {
            try
            {
                // The whole input is one JSON body: operator fields at the top level and the video
                // record under oJksp.
                string datas = BodyInfoLoad(Context.Request);
                Newtonsoft.Json.Linq.JObject json = JGeneral.JsonHelper.DeserializeJsonToObject<Newtonsoft.Json.Linq.JObject>(datas);
                Newtonsoft.Json.Linq.JObject body = null;
                string czyid = string.Empty; string czyxm = string.Empty; string czymm = string.Empty; string dwid = string.Empty;

                // The error is raised only when czyid, czyxm and czymm are all empty. A missing
                // key gives null, whose ToString throws into the catch.
                if (String.IsNullOrEmpty(json["czyid"].ToString()) && String.IsNullOrEmpty(json["czyxm"].ToString()) && String.IsNullOrEmpty(json["czymm"].ToString())) strMsg += "操作员身份不能为空";
                else
                {
                    czyid = json["czyid"].ToString();
                    czyxm = json["czyxm"].ToString();
                    czymm = json["czymm"].ToString();
                    dwid = json["dwid"].ToString();
                    // ToString of oJksp yields JSON text whether it was sent as a nested object or
                    // as a string, so both forms parse.
                    body = Newtonsoft.Json.Linq.JObject.Parse(json["oJksp"].ToString());
                }
                // body stays null only when the operator check failed.
                if (body == null) strMsg += "视频记录不能为空！";
                else
                {
                    if (String.IsNullOrEmpty(body["yljg"].ToString())) strMsg += "医疗机构不能为空！";
                    if (String.IsNullOrEmpty(body["grfb"].ToString())) strMsg += "是否个人发布不能为空！";
                    if (String.IsNullOrEmpty(body["kjx"].ToString())) strMsg += "可见性不能为空！";
                    if (String.IsNullOrEmpty(body["bt"].ToString())) strMsg += "标题不能为空！";
                    if (String.IsNullOrEmpty(body["lrjj"].ToString())) strMsg += "内容简介不能为空！";
                    if (String.IsNullOrEmpty(body["wjlj"].ToString())) strMsg += "视频路径不能为空！";
                    if (String.IsNullOrEmpty(body["wjm"].ToString())) strMsg += "视频文件不能为空！";
                    if (String.IsNullOrEmpty(body["cover_img_lj"].ToString())) strMsg += "封面路径不能为空！";
                    if (String.IsNullOrEmpty(body["cover_img_wjm"].ToString())) strMsg += "封面文件名不能为空！";
                    // A unit id is required only when grfb's text is "false".
                    if (body["grfb"].ToString() == "false" && String.IsNullOrEmpty(dwid)) strMsg += "单位发布时单位身份不能为空！";
                    if (String.IsNullOrEmpty(body["fbr_grid"].ToString()) || String.IsNullOrEmpty(body["fbr_xm"].ToString())) strMsg += "发布人身份不能为空！";
                }
                if (String.IsNullOrEmpty(strMsg))
                {
                    bool isInsert = false;
                    sj_jksp _model = null;
                    string _key = string.Empty;
                    DateTime _now = DateTime.Now;

                    // A new key is made when spid is empty and also when spid names no stored
                    // record, so an unknown spid is saved under a generated key, not the one sent.
                    if (String.IsNullOrEmpty(body["spid"].ToString()))
                    {
                        isInsert = true;
                        _model = new sj_jksp();
                        _key = JDBGeneral.JImportData.GetTableid(czyid);
                    }
                    else
                    {
                        _model = dbsql.Sjjksp.GetModel(body["spid"].ToString());
                        if (_model == null)
                        {
                            isInsert = true;
                            _model = new sj_jksp();
                            _key = JDBGeneral.JImportData.GetTableid(czyid);
                        }
                        else
                        {
                            _key = _model.spid;
                        }
                    }

                    // Fields set after this call take precedence over whatever it writes into
                    // _model.
                    eroStandComm.DJson.setModelvalue(body, _model);

                    if (isInsert)
                    {
                        _model.spid = _key;
                        _model.cjrq = _now;
                        _model.cjczyxm = czyxm;
                        _model.fbsj = DateTime.Now;
                        _model.zt = 0;
                    }
                    else
                    {
                        // Saving a record whose bh is true marks bhxg; every save then clears bh.
                        if (_model.bh) _model.bhxg = true;
                    }
                    _model.bh = false;
                    StringBuilder _sqlstr = new StringBuilder();

                    if (isInsert) _sqlstr.Append(dbsql.Sjjksp.AddSqlForValue(_model)).Append(";");
                    else _sqlstr.Append(dbsql.Sjjksp.UpdateSqlForValue(_model)).Append(";");

                    if (String.IsNullOrEmpty(strMsg))
                    {
                        string _tsql = string.Empty;
                        if (!String.IsNullOrEmpty(_sqlstr.ToString()))
                        {
                            // Runs the single statement in a transaction. Failure gives strCode
                            // "300" plus the _tsql text.
                            if (JDBGeneral.DbHelper.ExecuteSqlTran(_sqlstr.ToString(), ref _tsql))
                            {
                                strCode = "200";
                                strMsg += "ok";
                                Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
                                // The response carries spid, the generated key for an insert or
                                // the stored key for an update.
                                jo.Add("spid", _key);
                                _json.Append(JGeneral.JsonHelper.SerializeObject(jo));
                            }
                            else { strCode = "300"; strMsg += _tsql; }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要提交的数据";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is appended, and strCode keeps whatever value it already
                // held.
                strMsg += e.Message;
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


    }

}

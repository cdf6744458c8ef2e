/*
 * Handles mobile-app requests by reading parameters from the HttpContext given to the constructor,
 * building SQL text for DbHelper and returning a JSON envelope from JString.AppCallBackCode or
 * JString.CallBackCode. Each public method puts its payload into the shared _json builder
 * (GetXqYwDw uses a local builder) and sets strCode and strMsg. strCode starts at "300" and
 * becomes a success code only when a try block reaches its end, so a thrown exception returns
 * "300" with the exception text. None of these fields is reset, so a second call on the same
 * instance appends to the first payload and keeps the earlier code. UserSfdj queues write
 * statements and runs them in one DbHelper.ExecuteSqlTran call, then reuses AMS_userP to return
 * the refreshed rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using JGeneral;
using JDBGeneral;
using eroStandComm;
using db;
using dbll;
using dbsql;

namespace AppMobile
{
    //为了区分JPMI中的方法,所有App调用方法
    //走该类方法
    public class AMS_Index
    {
        private loginCzy Czy = new loginCzy();
        HttpContext Context = null;
        /// <summary>
        /// strCode "300" is what every method returns when it does not reach its success
        /// assignment. An empty strMsg is also UserSfdj's signal that no validation step has
        /// objected, so any text placed here before the final check cancels the batch.
        /// </summary>
        private string strCode = "300",strMsg=string.Empty;
        /// <summary>
        /// Output buffer shared by the public methods. Each method appends its JSON fragment here
        /// and trims a trailing comma before wrapping it in the response envelope.
        /// </summary>
        private StringBuilder _json = new StringBuilder();
        int _size = 15;
        private int _index=0,_eindex=0;

        /// <summary>
        /// Only stores the context. Every method reads Context.Request directly, so it must be
        /// non-null before any method is called.
        /// </summary>
        public AMS_Index(HttpContext _c)
        {
            this.Context = _c;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null input returns null, which string concatenation then
        /// inserts as an empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// App界面身份类型识别
        /// </summary>
        /// <returns></returns>
        public string AMS_user()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // AMS_userP lets database and indexing exceptions escape; the catch below turns
                // them into the message while the code stays "300".
                _json.Append(this.AMS_userP());
                strCode = "200";
                strMsg = "数据获取成功!";
            }
            catch (Exception ex)
            {
                // The exception text becomes the response message. strCode keeps its previous
                // value, which is "300" unless an earlier call on this instance changed it.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// Runs three SELECTs in one batch against dm_app_user_mx for the kdwid parameter with
        /// zt=0, one each for yslx 'ycf', 'czy' and 'et'. Each row becomes a six-field object, and
        /// the three lists become arrays under keys of the same names. For example, two ycf rows
        /// and nothing else gives {"ycf":[{..},{..}],"czy":[],"et":[]}.
        /// </summary>
        private string AMS_userP()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder ycf = new StringBuilder();
            StringBuilder czy = new StringBuilder();
            StringBuilder et = new StringBuilder();
            string kdwid = SqlEscape(this.Context.Request["kdwid"]);
            // The DataSet holds one table per statement, in statement order. Tables[0], [1] and
            // [2] are read by position below, so reordering these statements would move rows under
            // the wrong JSON key.
            DataSet ds = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + kdwid + "' and zt=0 and yslx='ycf';" +
                "select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + kdwid + "' and zt=0 and yslx='czy';" +
                "select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + kdwid + "' and zt=0 and yslx='et'");
            ds.Dispose();
            // Each object ends with a comma; TrimEnd(',') in the final format removes the last one
            // before the list is wrapped in brackets.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                ycf.AppendFormat("{{\"mxid\":\"{0}\",\"userid\":\"{1}\",\"yslx\":\"{2}\",\"ys_1\":\"{3}\",\"ys_2\":\"{4}\",\"ysid\":\"{5}\"}},", ds.Tables[0].Rows[i]["mxid"], ds.Tables[0].Rows[i]["userid"], ds.Tables[0].Rows[i]["yslx"], ds.Tables[0].Rows[i]["ys_1"], ds.Tables[0].Rows[i]["ys_2"], ds.Tables[0].Rows[i]["ysid"]);
            }
            for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                czy.AppendFormat("{{\"mxid\":\"{0}\",\"userid\":\"{1}\",\"yslx\":\"{2}\",\"ys_1\":\"{3}\",\"ys_2\":\"{4}\",\"ysid\":\"{5}\"}},", ds.Tables[1].Rows[i]["mxid"], ds.Tables[1].Rows[i]["userid"], ds.Tables[1].Rows[i]["yslx"], ds.Tables[1].Rows[i]["ys_1"], ds.Tables[1].Rows[i]["ys_2"], ds.Tables[1].Rows[i]["ysid"]);
            }
            for (int i = 0; i < ds.Tables[2].Rows.Count; i++)
            {
                et.AppendFormat("{{\"mxid\":\"{0}\",\"userid\":\"{1}\",\"yslx\":\"{2}\",\"ys_1\":\"{3}\",\"ys_2\":\"{4}\",\"ysid\":\"{5}\"}},", ds.Tables[2].Rows[i]["mxid"], ds.Tables[2].Rows[i]["userid"], ds.Tables[2].Rows[i]["yslx"], ds.Tables[2].Rows[i]["ys_1"], ds.Tables[2].Rows[i]["ys_2"], ds.Tables[2].Rows[i]["ysid"]);
            }
            // An empty set becomes "[]" because trimming an empty builder leaves an empty string
            // between the brackets.
            sb.AppendFormat("{{\"ycf\":{0},\"czy\":{1},\"et\":{2}}}",
                "[" + ycf.ToString().TrimEnd(',') + "]",
                "[" + czy.ToString().TrimEnd(',') + "]",
                "[" + et.ToString().TrimEnd(',') + "]");

            return sb.ToString().TrimEnd(',');
        }
        /// <summary>
        /// App界面-》获得User信息
        /// </summary>
        /// <returns></returns>
        public string AMS_userMsg()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Reads the active dm_app_user row for kdwid. If no row matches, dt.Rows[0] below
                // throws, and the catch returns the exception text with code "300".
                DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where zt=0 and userid='" + SqlEscape(this.Context.Request["kdwid"]) + "'").Tables[0];
                dt.Dispose();
                // Only the first matching row is used. The lxdh key is filled from the lxdh_sj
                // column.
                _json.AppendFormat("{{\"xm\":\"{0}\",\"lxdh\":\"{1}\"}}", dt.Rows[0]["xm"], dt.Rows[0]["lxdh_sj"]);

                strCode = "200";
                strMsg = "数据获取成功!";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// App界面-》保存登记User身份信息
        /// </summary>
        /// <returns></returns>
        public string UserSfdj()
        {
            StringBuilder sb = new StringBuilder();
            // Every write produced below is queued here. Nothing reaches the database until
            // ExecuteSqlTran at the end, and that runs only if strMsg is still empty, so one
            // failed check cancels all queued statements.
            ArrayList strSql = new ArrayList();
            string lx = string.Empty;
            string mxid = string.Empty;
            dm_app_user user = new dm_app_user();
            // The kdwid value is kept in the local mxid and written as userid on every newly
            // created dm_app_user_mx row. When kdwid is missing, new rows get an empty userid.
            if (!string.IsNullOrEmpty(Context.Request["kdwid"]))
            {
                mxid = Context.Request["kdwid"];
                user = bDmappuser.GetModel(mxid);
            }
            // lx selects the branch: "ycf" and "et" have their own paths, and any other value,
            // including a missing one, takes the operator-login path.
            if (!string.IsNullOrEmpty(Context.Request["lx"]))
            {
                lx = Context.Request["lx"];
            }
            try
            {
                dm_app_user_mx mx = new dm_app_user_mx();
                if (lx == "ycf")
                {
                    // Registration requires an active sj_ycf_jbzl row whose sfz_hm and mcyj both
                    // match. Convert.ToDateTime throws on unparsable text, which ends in the
                    // catch; a missing mcyj becomes DateTime.MinValue. The date is written into
                    // the SQL using the current culture's format.
                    object _sfzh = DbHelper.GetSingle("select sfz_hm from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl where zt=0 and sfz_hm='" + SqlEscape(Context.Request["sfzh"]) + "' and mcyj='" + Convert.ToDateTime(Context.Request["mcyj"]) + "'");
                    if (_sfzh != null)
                    {
                        // An incoming mxid updates an existing row. Otherwise a new row is built
                        // with a generated id, this user, ywlx = lx and zt 0.
                        if (!string.IsNullOrEmpty(Context.Request["mxid"]))
                        {
                            mx = bDmappusermx.GetModel(Context.Request["mxid"]);
                        }
                        else
                        {
                            mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                            mx.userid = mxid;
                            mx.ywlx = lx;
                            mx.zt = 0;
                            mx.last_modified = System.DateTime.Now;
                        }
                        // An empty sfzh sets strMsg. The statement below is still queued, but the
                        // final check then skips the whole batch.
                        if (!string.IsNullOrEmpty(Context.Request["sfzh"]))
                        {
                            mx.sfid = Context.Request["sfzh"];
                        }
                        else
                        {
                            strMsg = "身份证号不能为空";
                        }
                        strSql.Add(bDmappusermx.InsertUpdateSqlForValue(mx));

                        // dm_dyxx rows are queued only when no active row already exists for dyb
                        // 'sj_ycf_jbzl' and this sfzh, so a repeat registration adds none.
                        object _isSfzh = DbHelper.GetSingle("select dybid from " + DbHelper._DataBaseFnbj + ".dbo.dm_dyxx where zt=0 and dyb='sj_ycf_jbzl' and dybid='" + SqlEscape(Context.Request["sfzh"]) + "'");
                        if (_isSfzh == null)
                        {
                            // One dy instance is reused: it is passed to bDmdyxx.Add six times,
                            // and the value returned each time is queued. Fields set by an earlier
                            // block carry over, so tdsj stays unset until the sixth call.
                            dm_dyxx dy = new dm_dyxx();
                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "sj_ycf_jbzl";
                            dy.dybid = Context.Request["sfzh"];
                            dy.dysj = System.DateTime.Now;
                            // The sixth queued entry is the only one in this branch with td true
                            // and a tdsj timestamp.
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));
                        }
                    }
                    else
                    {
                        // No match means nothing was queued in this branch. The message set here
                        // also blocks the final transaction.
                        strMsg = "身份证或末次月经有误，请确认后再次输入！";
                    }
                }
                else if (lx == "et")
                {
                    // The data parameter must be a JSON array of {mxid, kh, csrq}. If it is
                    // missing, the UTF-8 conversion inside List_et throws, and malformed JSON
                    // throws during deserialization; both end in the catch.
                    List<ListEt> list = this.List_et(Context.Request["data"]);
                    foreach (ListEt et in list)
                    {
                        // Looks for another active row of the same user that already carries this
                        // card number in ys_1, excluding the entry's own mxid. This check filters
                        // on the userid parameter, while new rows take their userid from kdwid.
                        object _isket = DbHelper.GetSingle("select mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where ys_1='" + SqlEscape(et.kh) + "' and mxid !='" + SqlEscape(et.mxid) + "' and userid='" + SqlEscape(Context.Request["userid"]) + "' and zt=0");
                        if (_isket == null)
                        {
                            // Four cases: existing mxid with empty kh queues a delete; existing
                            // mxid with kh queues an update; new entry with kh queues an insert;
                            // new entry with empty kh queues nothing.
                            if (!string.IsNullOrEmpty(et.mxid))
                            {
                                mx = bDmappusermx.GetModel(et.mxid);
                                if (string.IsNullOrEmpty(et.kh))
                                {
                                    strSql.Add(bDmappusermx.Delete(et.mxid));
                                }
                            }
                            else
                            {
                                mx = new dm_app_user_mx();
                                mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                mx.userid = mxid;
                                mx.ywlx = lx;
                                mx.zt = 0;
                                mx.last_modified = System.DateTime.Now;
                            }
                            if (!string.IsNullOrEmpty(et.kh))
                            {
                                mx.ys_1 = et.kh;
                                mx.ys_2 = et.csrq;
                                strSql.Add(bDmappusermx.InsertUpdateSqlForValue(mx));
                            }
                        }
                        else
                        {
                            // The loop keeps going after a duplicate, but the non-empty strMsg
                            // stops every statement queued for this request from running.
                            strMsg = "儿童卡号不能相同！";
                        }

                    }
                }
                else
                {
                    // Operator path: the row is loaded or created as in the ycf path, but it is
                    // only queued after zh and mm log in.
                    if (!string.IsNullOrEmpty(Context.Request["mxid"]))
                    {
                        mx = bDmappusermx.GetModel(Context.Request["mxid"]);
                    }
                    else
                    {
                        mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                        mx.userid = mxid;
                        mx.ywlx = lx;
                        mx.zt = 0;
                        mx.last_modified = System.DateTime.Now;
                    }
                    bool isb = true;
                    // strMsg is passed by ref, so any text Login leaves in it blocks the final
                    // transaction just as a local validation message would.
                    loginCzy czy = bloginCzy.Login(Context.Request["zh"], Context.Request["mm"], ref isb, ref strMsg);
                    if (isb)
                    {
                        // sfid holds the logged-in operator's czyid, where the ycf path stores the
                        // sfzh number.
                        mx.sfid = czy.czyid;
                        strSql.Add(bDmappusermx.InsertUpdateSqlForValue(mx));
                        dm_dyxx dy = new dm_dyxx();
                        // The same pattern as the ycf path, keyed on dyb 'dm_qxgl_czy' and the
                        // operator id. Entries are queued only when no active row exists, and the
                        // single reused dy is passed to bDmdyxx.Add sixteen times.
                        object _isczy = DbHelper.GetSingle("select dybid from " + DbHelper._DataBaseFnbj + ".dbo.dm_dyxx where zt=0 and dyb='dm_qxgl_czy' and dybid='" + SqlEscape(czy.czyid) + "'");
                        if (_isczy == null)
                        {
                            // The first eight queued entries carry td false.
                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = false;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            // From here the last eight entries set td true and stamp tdsj, and
                            // these values persist on the shared dy for each later call.
                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));

                            dy.dyb = "dm_qxgl_czy";
                            dy.dybid = czy.czyid;
                            dy.dysj = System.DateTime.Now;
                            dy.td = true;
                            dy.tdsj = System.DateTime.Now;
                            dy.zt = 0;
                            dy.last_modified = System.DateTime.Now;
                            strSql.Add(bDmdyxx.Add(dy));
                        }
                    }
                }
                // This is the only gate to the database. For example, an et request with one
                // duplicate card returns "300" and the duplicate-card message, and nothing is
                // written, including the rows queued before the duplicate was found.
                if (string.IsNullOrEmpty(strMsg))
                {
                    // All queued statements run in one call, so the registration row and its
                    // dm_dyxx entries are committed together. A thrown exception skips the success
                    // assignments below.
                    DbHelper.ExecuteSqlTran(strSql);
                    strCode = "200";
                    strMsg = "User身份登记成功,重新登录后加载对应功能!";
                    // Re-reads the user's ycf, czy and et rows after the commit, so the response
                    // reflects the new registration state.
                    _json.Append(this.AMS_userP());
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// Builds ListEt objects from the JSON text using the DataMember names mxid, kh and csrq.
        /// The text is encoded as UTF-8 before it is read, and deserialization failures propagate
        /// to the caller's catch.
        /// </summary>
        List<ListEt> List_et(string jsonString)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<ListEt>));
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonString));
            List<ListEt> cr = (List<ListEt>)serializer.ReadObject(stream);
            return cr;
        }
        #region 登记界面相关下拉列表方法
        /// <summary>
        /// 登记界面获得具体的队伍
        /// </summary>
        /// <returns></returns>
        public string GetDwry()
        {
            try
            {
                // Returns the staff of one unit as value/text pairs (ryid and xm) for a dropdown.
                // The result is wrapped in brackets, so the output of DataTableToJson becomes the
                // body of a JSON array.
                string dwid = Context.Request["dwid"];
                DataTable dt = DbHelper.Query("select ryid as value,xm as text from " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm where zt=0 and dwid='" + SqlEscape(dwid) + "'").Tables[0];
                dt.Dispose();
                // JString._ok is used as the success code here, and the response goes through
                // CallBackCode rather than the AppCallBackCode used by the App methods above.
                strCode = JString._ok;
                strMsg = "数据获取成功";
                _json.Append(JString.DataTableToJson(dt));
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        /// <summary>
        /// 登记界面获得辖区医院
        /// </summary>
        /// <returns></returns>
        public string GetXqdw()
        {
            try
            {
                // Selects units whose dqid starts with the value JString.ShorDqid returns for the
                // dqid parameter; the trailing % makes it a prefix match. Results are ordered by
                // xzjb ascending.
                DataTable dt = DbHelper.Query("select dwid as value,mc as text from " + DbHelper._DataBaseDm + ".dbo.dm_dwdm where zt=0 and dqid like '" + SqlEscape(JString.ShorDqid(Context.Request["dqid"])) + "%' order by xzjb asc").Tables[0];
                dt.Dispose();
                strCode = JString._ok;
                strMsg = "数据获取成功";
                _json.Append(JString.DataTableToJson(dt));
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        /// <summary>
        /// 登记界面获得登记类型对应医院
        /// </summary>
        /// <returns></returns>
        public string GetXqYwDw()
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // Units linked to one xzdqid through dm_xzdq_pqyy for the given pqyylb, with both
                // the unit and the area active. DISTINCT keeps a unit once even when several pqyy
                // rows point to it.
                DataTable dt = DbHelper.Query("select distinct dwdm.mc as text,dwdm.dwid as value from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq_pqyy pqyy inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on pqyy.dwid=dwdm.dwid inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.xzdqid=xzdq.xzdqid where pqyylb='" + SqlEscape(Context.Request["pqyylb"]) + "' and dwdm.zt=0 and xzdq.zt=0 and xzdq.xzdqid='" + SqlEscape(Context.Request["xzdqid"]) + "'").Tables[0];
                dt.Dispose();
                // This method builds its output in a local builder, so it does not add to the
                // shared _json payload.
                sb.Append(JString.DataTableToJson(dt));
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "[" + sb.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 孕产妇，儿童分类指导服务
        /// </summary>
        /// <returns></returns>
        public string GetGwys()
        {
            try
            {
                DataTable dt = DbHelper.Query("select gsysid,jb,mc,pf from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys17 where zt=0").Tables[0];
                dt.Dispose();
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");

        }
        #endregion
        /// <summary>
        /// One child entry posted in UserSfdj's data array. An empty mxid means a new row, an empty
        /// kh on an existing mxid means delete, and csrq is stored in ys_2 next to the card number
        /// in ys_1.
        /// </summary>
        [DataContractAttribute]
        public class ListEt
        {
            [DataMemberAttribute]
            public string mxid { get; set; }
            [DataMemberAttribute]
            public string kh { get; set; }
            [DataMemberAttribute]
            public string csrq { get; set; }
        }

    }
}

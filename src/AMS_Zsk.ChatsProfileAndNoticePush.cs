/*
 * Serves mobile-app requests for chat records, friend links, user profile fields and notice or
 * announcement publishing. It reads parameters from Context.Request and answers with the JSON
 * envelope built by JString.CallBackCode or JString.AppCallBackCode. Each public method reads and
 * checks its inputs and appends any complaint to the shared strMsg, and it touches the database
 * only while strMsg is still empty. It then sets strCode, puts the payload in the shared _json or
 * in resultKind and resultMsg (read back through getResult), and returns the envelope. SQL text is
 * built by string concatenation against tables in DbHelper._DataBaseComm (sj_ltjl, sj_ky) and
 * DbHelper._DataBaseDm (dm_app_user and others). Caught exceptions add their message to strMsg.
 */
using db;
using dbll;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal; for
            // example O'Neil becomes O''Neil. Null passes through unchanged, so the callers'
            // IsNullOrEmpty checks still see a missing parameter.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 设置聊天列表消息为已读
        /// </summary>
        /// <returns></returns>
        public string setChatyd()
        {
            // In sj_ltjl the reader is touserid (userid here) and the friend who sent the messages
            // is userid (dfid here); syd is a semicolon-separated list of chat ids to mark as
            // read.
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strDfId = EscapeSql(Context.Request["dfid"]);
            string strAppId=Context.Request["appid"];
            string strSyd = EscapeSql(Context.Request["syd"]);

            // Validation messages accumulate in the shared strMsg, and any non-empty strMsg skips
            // all database work below.
            if (string.IsNullOrEmpty(strUserId)) strMsg += "App用户不能为空！";
            if (string.IsNullOrEmpty(strDfId)) strMsg += "好友不能为空！";
            if (string.IsNullOrEmpty(strSyd)) strMsg += "阅读信息不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // Splits on the ASCII ';'; empty pieces, such as the one left by a trailing
                    // separator, are skipped in the loop.
                    string[] Chatids = JGeneral.JString.SplitString(strSyd, ";");
                    string strWhere = string.Empty;
                    for (var i = 0; i < Chatids.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(Chatids[i]))
                        {
                            // Only the first id is added without an "or". For example, "a;b;"
                            // builds " chatid='a'  or chatid='b' ".
                            if (string.IsNullOrEmpty(strWhere))
                                strWhere = strWhere + " chatid='" + Chatids[i] + "' ";
                            else
                                strWhere = strWhere + " or chatid='" + Chatids[i] + "' ";
                        }
                    }

                    // If syd held only separators, no id is collected, nothing is updated, and
                    // strCode keeps whatever value it had before.
                    if (!string.IsNullOrEmpty(strWhere))
                    {
                        // The parentheses keep the OR list from escaping the touserid, userid and
                        // yd filters in the update and leave them ANDed with it.
                        strWhere = " and (" + strWhere + " )";
                        //1、更新已读字段
                        string strSql = " update " + DbHelper._DataBaseComm + ".dbo.sj_ltjl set yd=1,ydsj=getdate() where touserid='" + strUserId + "' and userid='" + strDfId + "' and yd=0 " + strWhere;
                        // Marks only unread (yd=0) messages from this friend to this reader and
                        // stamps ydsj. It must run before the count query so the counts below
                        // already reflect it.
                        DbHelper.ExecuteSql(strSql);
                        //2、在获取当前人对当前聊天人的阅读情况
                        strSql = " select '" + strUserId + "' as userid,'" + strDfId + "' as dfid, ";
                        strSql += " (select COUNT(*) as dyd_cur from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl where touserid = '" + strUserId + "' and userid = '" + strDfId + "' and yd = 0 and bedelete = 0 ) as dyd_cur";
                        strSql += " ,(select COUNT(*) as dyd_all from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl ltjl inner join " + DbHelper._DataBaseComm + ".dbo.sj_ky ky on ltjl.userid=ky.dfid and ky.userid=ltjl.touserid and ky.yz=1 and ky.tg=1 and ky.zt=0  where touserid = '" + strUserId + "' and yd = 0 and bedelete = 0 ) as dyd_all ";

                        DataTable dt = DbHelper.Query(strSql).Tables[0];
                        dt.Dispose();

                        if (dt.Rows.Count > 0)
                        {
                            // The row is round-tripped through JSON so its count values can be
                            // replaced by name with strings or nulls before serialising.
                            JArray jaLtjl = JArray.Parse(JsonHelper.SerializeObject(dt));
                            if (jaLtjl.Count > 0)
                            {
                                JObject jo = (JObject)jaLtjl[0];
                                // Badge rule for dyd_cur: a count of 0 becomes null, a count above
                                // 99 becomes the string "99+", and any other value stays numeric.
                                // For example 0 gives null, 5 stays 5 and 150 gives "99+".
                                string strTmp = jo.Property("dyd_cur").Value.ToString();
                                if (string.IsNullOrEmpty(strTmp)) jo.Property("dyd_cur").Value = null;
                                else if (strTmp == "null") jo.Property("dyd_cur").Value = null;
                                if (Convert.ToInt16(strTmp) == 0) jo.Property("dyd_cur").Value = null;
                                else if (Convert.ToInt32(strTmp) > 99) jo.Property("dyd_cur").Value = "99+";

                                // The same badge rule is applied to dyd_all, the total across all
                                // active friends.
                                strTmp = jo.Property("dyd_all").Value.ToString();
                                if (string.IsNullOrEmpty(strTmp)) jo.Property("dyd_all").Value = null;
                                else if (strTmp == "null") jo.Property("dyd_all").Value = null;
                                if (Convert.ToInt16(strTmp) == 0) jo.Property("dyd_all").Value = null;
                                else if (Convert.ToInt32(strTmp) > 99) jo.Property("dyd_all").Value = "99+";
                            }
                            // Only the first row is sent; the query shape always yields exactly
                            // one row.
                            _json.Append(JsonHelper.SerializeObject(jaLtjl[0]));
                        }
                        // Success is reported even if no record was actually changed by the
                        // update.
                        strCode = "200";
                        strMsg = "ok";
                    }
                }
                catch (Exception er)
                {
                    // On an exception the message is appended, strCode is not set here, and _json
                    // may already hold partial output.
                    strMsg += er.Message;
                }
            }

            // This method uses CallBackCode, unlike the AppCallBackCode used elsewhere in this
            // class; trailing commas are trimmed from the payload.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获取全部的聊天未读数目
        /// </summary>
        /// <returns></returns>
        public string getAllchatdyd()
        {
            // Either userid or appid must be present; the query needs only one of them.
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strAppId = EscapeSql(Context.Request["appid"]);
            if (string.IsNullOrEmpty(strUserId) && string.IsNullOrEmpty(strAppId))
                strMsg += "用户身份或App身份不能同时为空";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // When userid is missing, appid is used as the touserid value in the count.
                    if (string.IsNullOrEmpty(strUserId))
                        strUserId = strAppId;

                    // Uses the same total as dyd_all in setChatyd: unread, not-deleted messages
                    // from friends whose sj_ky link is active (yz=1, tg=1, zt=0).
                    string strSql = "select COUNT(*) as dyd_all " +
                                                        " from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl ltjl " +
                                                        " inner join " + DbHelper._DataBaseComm + ".dbo.sj_ky ky " +
                                                        " on ltjl.userid=ky.dfid and ky.userid=ltjl.touserid and ky.yz=1 and ky.tg=1 and ky.zt=0 " +
                                                        " where touserid = '" + strUserId + "' and yd = 0 and bedelete = 0";
                    // GetSingle yields the first column of the first row, which for a COUNT query
                    // is the total.
                    object objret = DbHelper.GetSingle(strSql);
                    // The payload defaults to the JSON literal null and is otherwise a quoted
                    // string. For example 0 gives null, 7 gives "7" and 250 gives "99+".
                    string strret="null";
                    if (objret != null)
                    {
                        int ict = Convert.ToInt32(objret);
                        if (ict > 99) strret = "\"99+\"";
                        else if (ict > 0) strret = "\"" + ict .ToString()+ "\"";
                    }
                    strCode = "200";
                    _json.Append(strret);
                }
                catch (Exception er)
                {
                    strMsg += er.Message;
                }
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// 获取离线消息
        /// </summary>
        /// <returns></returns>
        public string getOulineChatmsg()
        {
            // Every step sits inside the try, so a failure while reading the request also lands in
            // strMsg.
            try
            {
                string strUserId = EscapeSql(Context.Request["userid"]);
                if (string.IsNullOrEmpty(strUserId)) strMsg += "用户身份不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    // Returns at most the 500 newest messages addressed to the user that still
                    // carry outline=1 and that the recipient has not deleted. A retracted message
                    // has its text replaced by a fixed notice, and filename is fileurl followed by
                    // filename with nulls treated as empty.
                    string strSql = "select top 500 chatid,groupchat,userid as fromuserid,username as fromusername,clientaddmc as fromclientaddmc,createtime,kind,"+
                                                "retract,case when retract=1 then '撤回了一条消息' else msg end as msg,isnull(fileurl,'')+isnull(filename,'') as filename from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl ";
                    strSql += " where touserid='" + strUserId + "' and outline=1 and tobedelete=0 order by createtime desc";
                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    // Code 200 is returned whether or not rows were found; an empty result gives
                    // the payload [].
                    if (dt.Rows.Count > 0)
                    {
                        strCode = "200";
                        _json.Append(JGeneral.JString.DataTableToJson(dt));
                    }
                    else
                    {
                        strCode = "200";
                    }
                    dt.Dispose();
                }
                else
                {
                    // Even a validation failure reports code 200, and the reason travels in
                    // strMsg.
                    strCode = "200";
                }
            }
            catch (Exception er)
            {
                strMsg += er.Message;
            }
            // The payload is always wrapped in square brackets after trailing commas are trimmed.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 将离线消息标记为已发送
        /// </summary>
        /// <returns></returns>
        public string changeOutlineChatMsgState()
        {
            try
            {
                // These values are not escaped here; each chat id is escaped individually when the
                // condition is built.
                string userid = Context.Request["userid"];
                string chatid = Context.Request["chatid"];

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(chatid)) strMsg += "需要更新的消息列表不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    string strwhere = string.Empty;
                    // Splits on the full-width semicolon '；', not on the ASCII ';' that setChatyd
                    // uses. Empty pieces are kept, so "a；" also adds a chatid='' condition.
                    string[] chatids = chatid.Split(new string[] { "；" }, StringSplitOptions.None);
                    foreach (string id in chatids)
                    {
                        // Each id adds a condition followed by a trailing " or", which is removed
                        // after the loop.
                        strwhere += " chatid='" + EscapeSql(id) + "' or";
                    }
                    if (!string.IsNullOrEmpty(strwhere))
                    {
                        // Drops the final "or". For example "a；b" gives " chatid='a' or chatid='b'
                        // or", which is cut to " chatid='a' or chatid='b' ".
                        strwhere = strwhere.Substring(0, strwhere.Length - 2);
                        // Clears the offline flag only on rows that still have outline=1 and
                        // records when they were delivered; getOulineChatmsg stops returning those
                        // rows afterwards.
                        string strsql = "update " + DbHelper._DataBaseComm + ".dbo.sj_ltjl set outline=0,outline_sendtime=getdate() where outline=1 and (" + strwhere + ")";
                        DbHelper.ExecuteSql(strsql);

                        strCode = "200";
                    }
                    else
                    {
                        strCode = "200";
                    }

                }
                else
                {
                    strCode = "200";
                }
            }
            catch (Exception er)
            {
                strMsg += er.Message;
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        
        /// <summary>
        /// 撤回消息
        /// </summary>
        /// <returns></returns>
        public string retractOneChat()
        {
            try
            {
                // Both values are passed to bSjltjl as they are, with no quote escaping in this
                // method.
                string userid = Context.Request["userid"];
                string chatid = Context.Request["chatid"];

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(chatid)) strMsg += "返回App的标识不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    // The chat record is loaded through the bSjltjl model layer by its chat id
                    // rather than with inline SQL.
                    sj_ltjl model = bSjltjl.GetModel(chatid);
                    if (model == null)
                    {
                        resultKind = (byte)ECodeAndResult.UnknowError;
                        strMsg += "没有找到对应的聊天记录；";
                    }
                    else
                    {
                        // Only the sender of a message may retract it; the recipient gets
                        // ErrInformation.
                        if (model.userid != userid)
                        {
                            resultKind = (byte)ECodeAndResult.ErrInformation;
                            strMsg += "该聊天记录不是你的，你不能撤回；";
                        }
                        else
                        {
                            // The age is measured from createtime to the server's current local
                            // time. A message sent 90 seconds ago can be retracted; one sent 121
                            // seconds ago cannot.
                            TimeSpan ts = DateTime.Now.Subtract(model.createtime);
                            double second=ts.TotalSeconds;
                            if (second > 120f)
                            {
                                resultKind = (byte)ECodeAndResult.ErrInformation;
                                strMsg += "消息提交超过2分钟后不能撤回；";
                            }
                            else
                            {
                                // Sets the retract flag and time; getOulineChatmsg then returns
                                // the fixed retraction notice instead of the text.
                                model.retract = true;
                                model.retracttime = DateTime.Now;
                                bSjltjl.Update(null, model);
                                resultKind = (byte)ECodeAndResult.OK;
                            }
                        }
                    }
                }
                else
                {
                    resultKind = (byte)ECodeAndResult.ErrInformation;
                }
                // Every path without an exception reports code 200; the real outcome is carried by
                // resultKind and resultMsg through getResult.
                strCode = "200";
                resultMsg = strMsg;
            }
            catch (Exception er)
            {
                strMsg += er.Message;
            }
            // getResult is appended even after an exception, so the payload reflects whatever
            // resultKind and resultMsg hold at that point.
            _json.Append(getResult());
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// 删除消息
        /// </summary>
        /// <returns></returns>
        public string deleteOneChat()
        {
            try
            {
                string userid = Context.Request["userid"];
                string chatid = Context.Request["chatid"];

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(chatid)) strMsg += "聊天记录标识不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    sj_ltjl model = bSjltjl.GetModel(chatid);
                    if (model == null)
                    {
                        resultKind = (byte)ECodeAndResult.UnknowError;
                        strMsg += "没有找到对应的聊天记录；";
                    }
                    else
                    {
                        // Deletion is allowed for either party to the message; anyone else gets
                        // ErrInformation.
                        if (model.userid != userid&&model.touserid!=userid)
                        {
                            resultKind = (byte)ECodeAndResult.ErrInformation;
                            strMsg += "该聊天记录不是你发的，也不是发给你的，你不能删除；";
                        }
                        else
                        {
                            // This is a soft delete per side. The sender sets bedelete, which the
                            // unread counts in this class exclude. The recipient sets tobedelete,
                            // which the offline-message query excludes. If the same user is both
                            // sender and recipient, only the sender flag is set.
                            if (model.userid == userid)
                            {
                                model.bedelete = true;
                                model.deletetime = DateTime.Now;
                            }
                            else
                            {
                                model.tobedelete = true;
                                model.todeletetime = DateTime.Now;
                            }
                                
                            // The row itself stays in sj_ltjl with only the flag and time changed.
                            bSjltjl.Update(null, model);
                            resultKind = (byte)ECodeAndResult.OK;
                        }
                    }
                }
                else
                {
                    resultKind = (byte)ECodeAndResult.ErrInformation;
                }
                strCode = "200";
                resultMsg = strMsg;
            }
            catch (Exception er)
            {
                strMsg += er.Message;
            }
            _json.Append(getResult());
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }



        /// <summary>
        /// 删除一个好友
        /// </summary>
        /// <returns></returns>
        public string deleteOnekangyou()
        {
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strDfId = EscapeSql(Context.Request["dfid"]);
            string strAppId = Context.Request["appid"];
            string strModel = Context.Request["model"];
            string strToken = Context.Request["token"];
            if (string.IsNullOrEmpty(strUserId)) strMsg += "用户身份不能为空！";
            if (string.IsNullOrEmpty(strDfId)) strMsg += "被删除的好友不能为空！";
            if (string.IsNullOrEmpty(strAppId)) strMsg += "appid不能为空！";

            try
            {
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Soft-deletes the friend link in one direction only (userid to dfid) by
                    // setting zt=1 and recording who deleted it and when. Because the unread
                    // totals join sj_ky on zt=0, messages from dfid drop out of this user's
                    // dyd_all. A repeat call matches no row and still reports ok.
                    string strSql = "update " + DbHelper._DataBaseComm + ".dbo.sj_ky set zt=1 ,sc_userid='" + strUserId + "', sc_rq=getdate() where userid='" + strUserId + "' and dfid='"+strDfId+"' and zt=0";
                    DbHelper.ExecuteSql(strSql);
                    strCode = "200";
                    strMsg = "ok";
                }
            }
            catch (Exception er)
            {
                // Exceptions still report code 200, with the error text in strMsg.
                strCode = "200";
                strMsg += er.Message;
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        #region 个人信息


        /// <summary>
        /// 根据出单点获取获取服务器url
        /// </summary>
        /// <param name="dyb"></param>
        /// <param name="cdid"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool getTcxxForet(string dyb, out  string cdid, out string url)
        {
            // Looks up one dm_app_tcdz row by its id, escaping dyb for the literal.
            string strSql = "select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_tcdz where id='" + EscapeSql(dyb) + "'";
            DataSet ds = DbHelper.Query(strSql);
            ds.Dispose();
            // Both out values start empty, so a caller gets empty strings whenever the result is
            // false.
            cdid = string.Empty;
            url = string.Empty;
            if (ds.Tables[0].Rows.Count > 0)
            {
                 // Only the first matching row is used, and it supplies cdid and url.
                 cdid = ds.Tables[0].Rows[0]["cdid"].ToString();
                 url = ds.Tables[0].Rows[0]["url"].ToString();
                 return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取个人信息
        /// </summary>
        /// <returns></returns>
      public string getGrxx()
        {
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strAppId = Context.Request["appid"];
            string strAppIp = Context.Request["appip"];
          
            
            if (string.IsNullOrEmpty(strUserId)) strMsg += "用户名不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                // Selects a fixed list of profile columns for the user from dm_app_user.
                string strSql = "select userid,xm,xb,nc,jkh,gxqm,sd_dqid,sd_dqfhmc,face_img,cover_img from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where userid='" + strUserId + "'";
                DataTable dt = DbHelper.Query(strSql).Tables[0];
                // A user with no row still gets code 200 and the success message.
                _json.Append(JString.DataTableToJson(dt));
                dt.Dispose();
                strCode = "200";
                strMsg = "个人信息获取成功";
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 更新个人信息
        /// </summary>
        /// <returns></returns>
        public string updateGrxx()
        {
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strAppId = Context.Request["appid"];
            string strAppIp = Context.Request["appip"];
            string strFieldName = Context.Request["fieldname"];//更新的字段
            string strFieldValue = Context.Request["fieldvalue"];//更新后的内容

            if (string.IsNullOrEmpty(strUserId)) strMsg += "用户名不能为空！";
            // The field name is placed in the update as a bare column name, so only these listed
            // profile columns are accepted; any other name is rejected with a message.
            if (string.IsNullOrEmpty(strFieldName)) strMsg += "更新项目不能为空！";
            else if (Array.IndexOf(new string[] { "xm", "xb", "nc", "jkh", "gxqm", "sd_dqid", "sd_dqfhmc", "face_img", "cover_img" }, strFieldName) < 0) strMsg += "更新项目不正确！";

            if (string.IsNullOrEmpty(strMsg))
            {
                // An empty fieldvalue writes SQL NULL instead of an empty string.
                string strtmp = "null";
                if (!string.IsNullOrEmpty(strFieldValue)) strtmp = "'" + EscapeSql(strFieldValue) + "'";
                string strSql;
                bool bUsed = false;
                // jkh must be unique among active (zt=0) users other than the caller. When the new
                // value is NULL, the comparison isnull(jkh,'')=null is never true in SQL, so
                // clearing jkh never counts as a conflict.
                if (strFieldName == "jkh")
                {
                    strSql = "select top 1 userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where zt=0 and isnull(jkh,'')=" + strtmp + " and userid<>'" + strUserId + "'";
                    object obj = DbHelper.GetSingle(strSql);
                    if (obj != null)
                    {
                        // On a conflict nothing is updated and strCode is not set to 200; the
                        // reason goes out through resultMsg.
                        bUsed = true;
                        resultKind = (byte)ECodeAndResult.ErrInformation;           
                        resultMsg = "你输入的健康号已经被别人使用啦，请重新设置一个！";
                    }
                }
                if (!bUsed)
                {
                    // Updates only the single chosen column for this user.
                    strSql = "update " + DbHelper._DataBaseDm + ".dbo.dm_app_user set " + strFieldName + " = " + strtmp + " where userid='" + strUserId + "'";
                    DbHelper.ExecuteSql(strSql);
                    strCode = "200";
                    strMsg += "更新完毕!";
                    resultKind = (byte)ECodeAndResult.OK;
                }
            }
            // The payload comes from getResult rather than from _json.
            return JString.AppCallBackCode(strCode, strMsg, "data", getResult().TrimEnd(','));
        }
        #endregion

        #region 好友相关信息
        /// <summary>
        /// 获取好友信息
        /// </summary>
        /// <returns></returns>
        public string getKyxx()
        {
            string strUserId = EscapeSql(Context.Request["userid"]);
            string strAppId = Context.Request["appid"];
            string strAppIp = Context.Request["appip"];
            string strKyId = EscapeSql(Context.Request["kyid"]);
            if (string.IsNullOrEmpty(strUserId)) strMsg += "用户身份不能为空！";
            if (string.IsNullOrEmpty(strKyId)) strMsg += "好友身份不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                StringBuilder strSql = new StringBuilder();
                // Combines the friend's profile from dm_app_user with the per-link settings (ymc
                // and the qx columns) stored on the caller's sj_ky row.
                strSql.Append(" select ky.sjid, appuser.userid as kyid,ky.ymc,appuser.xm,appuser.nc,appuser.xb,appuser.jkh,appuser.gxqm,appuser.sd_dqid,appuser.sd_dqfhmc,appuser.face_img,ky.qx,ky.qx_yeq_bkt,ky.qx_yeq_brtk,ky.qx_ymb_bkt,ky.qx_ymb_brtk,ky.qx_kyq_brtk,ky.qx_kyq_bkt,ky.qx_rz_bkt,ky.qx_rz_brtk,ky.qx_xc_bkt,ky.qx_xc_brtk ");
                strSql.Append(" from  " + DbHelper._DataBaseComm + ".dbo.sj_ky ky," + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser ");
                // The link is looked up in one direction only: from the caller (userid) to the
                // friend (dfid).
                strSql.Append(" where ky.userid='" + strUserId + "' and ky.dfid='" + strKyId + "' and ky.dfid=appuser.userid ");
                DataTable dt = DbHelper.Query(strSql.ToString()).Tables[0];
                dt.Dispose();

                // With no matching link, only resultKind and resultMsg are set, and strCode keeps
                // its previous value.
                if(dt.Rows.Count<1)
                {
                    resultKind = (byte)ECodeAndResult.ErrInformation;
                    resultMsg="没有找到对应的好友！";
                }
                else
                {
                    _json.Append(JString.DataTableToJson(dt));
                    resultKind = (byte)ECodeAndResult.OK;
                    strCode = "200";
                    strMsg = "返回好友数据";
                    
                }
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", getResult(_json.ToString(),(byte)ECodeAndResult.OK).TrimEnd(','));
        }

       
        #endregion



        #region --通知公告
        /// <summary>
        /// 通知或公告推送
        /// </summary>
        /// <returns></returns>
        public string pushMsgforggb()
        {

            try
            {
                // Most of these values are used unescaped here. dxid and some of the values used
                // in queries are escaped separately.
                string UserId = Context.Request["userid"];//1、用户名 ，App或设备身份+用户身份
                string AppIp = Context.Request["appip"];//2、请求服务器的IP地址
                string xxlbid = Context.Request["xxlbid"];//3、消息类别id
                string dxlx = Context.Request["dxlx"];//4、接收者信息（json）
                string dxid = EscapeSql(Context.Request["dxid"]);  //4、发布机构对象标识
                string msg = Context.Request["msg"];//5、消息内容
                string bt = Context.Request["bt"];//6、消息标题
                string fbr = Context.Request["fbr"];//7、发布人姓名
                string fbjgmc = Context.Request["fbjgmc"];//6、发布机构姓名
                string fbjgid = Context.Request["fbjgid"];//15、发布机构全局标识
                string jsywlb = Context.Request["jsywlb"];//16、接受业务类别
                string xxlx = Context.Request["xxlx"];//8、消息类型（tz,zh等）
                // bool.Parse throws when fdx is missing or is not "true" or "false". The exception
                // is caught below and its message is returned.
                bool fdx = bool.Parse(Context.Request["fdx"]);  //13、是否发布短信
                if (string.IsNullOrEmpty(UserId)) strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(AppIp)) strMsg += "Appip 不能为空；";
                if (string.IsNullOrEmpty(xxlbid)) strMsg += "消息类别不能为空；";
                if (string.IsNullOrEmpty(dxlx)) strMsg += "对象类型不能为空；";
                if (string.IsNullOrEmpty(msg)) strMsg += "消息内容不能为空；";
                if (string.IsNullOrEmpty(bt)) strMsg += "消息标题不能为空；";
                if (string.IsNullOrEmpty(fbr)) strMsg += "发布人姓名不能为空；";
                if (string.IsNullOrEmpty(fbjgmc)) strMsg += "发布单位不能为空；";
                if (string.IsNullOrEmpty(jsywlb)) strMsg += "业务类别不能为空；";
                if (string.IsNullOrEmpty(xxlx)) strMsg += "消息类型不能为空；";
                // xxlx must be exactly "通知" or "公告"; the check only compares these two literals.
                if (xxlx != "通知" && xxlx != "公告") strMsg += "消息只能是tz和gg两种类型之一；";


                string strdqid = string.Empty;
                ggb_jsz jsz = null;
                // dxlx is a JSON description of the recipients. If it is empty, jsz stays null,
                // but the earlier message has already filled strMsg, so the recipient queries
                // below never run.
                if (!string.IsNullOrEmpty(dxlx))
                {
                    jsz = JsonHelper.DeserializeJsonToObject<ggb_jsz>(dxlx);
                    if (string.IsNullOrEmpty(jsz.jsz_lxdm)) strMsg += "接收者类型不能为空！";
                    if (string.IsNullOrEmpty(jsz.jsz_lxmc)) strMsg += "接收者名称不能为空！";
                    // The region id is shortened by bDmxzdq.GetShortDqid and then used as a LIKE
                    // prefix to match units in that region and below.
                    if (string.IsNullOrEmpty(jsz.jsz_dqid)) strMsg += "接收者地区不能为空！";
                    else strdqid = bDmxzdq.GetShortDqid(jsz.jsz_dqid);
                }



                if (string.IsNullOrEmpty(strMsg))
                {
                    // The id is generated before the recipient search and becomes the sjid of the
                    // saved sj_ggb record.
                    string strTableid = JImportData.GetTableid();
                    //查询需要发短消息的人员列表
                    StringBuilder dxsj = new StringBuilder();
                    string sqlYwlb = EscapeSql(jsywlb);
                    string sqlDqid = EscapeSql(strdqid);
                    // For type czy with a unit id, the first part finds active operators of that
                    // unit whose module list contains jsywlb, left-joined to their bound app
                    // account. The union adds subscribed app users with a gzry binding who are
                    // staff of the unit given by dxid.
                    if (!string.IsNullOrEmpty(jsz.jsz_dwid) && jsz.jsz_lxdm == "czy")
                    {
                        dxsj.Append("select distinct appmx.userid,rydm.xm, rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + DbHelper._DataBaseDm + ".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx like '%" + sqlYwlb + "%'");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid and rydm.zt=0");
                        dxsj.Append(" left join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on ywlx = 'czy' and sfid = czy.czyid and appmx.bd = 1 and appmx.zt = 0 ");
                        dxsj.Append(" where czy.zt = 0 and czy.dwid = '" + EscapeSql(jsz.jsz_dwid) + "'");
                        dxsj.Append(" union ");
                        dxsj.Append(" select appmx.userid,rydm.xm, rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.bz_dyxx xxbz inner join " + DbHelper._DataBaseDm + ".dbo.dm_dyxx xxdy on xxbz.xxlbid = xxdy.xxlbid and xxdy.td = 0");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser on appuser.userid = xxdy.dybid");
                        dxsj.Append(" inner join  " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on appmx.userid = appuser.userid and ywlx = 'gzry' ");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on appmx.sfid = rydm.ryid and rydm.zt = 0 and appmx.bd = 1 and appmx.zt = 0  and rydm.dwid='" + dxid + "'");
                    }

                    //发布到地区的人员
                    else if (jsz.jsz_lxdm == "czy")
                    {
                        dxsj.Append("select distinct appmx.userid,rydm.xm,rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + DbHelper._DataBaseDm + ".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx like '%" + sqlYwlb + "%'");
                        dxsj.Append(" inner join dm_dw_rydm rydm on czy.ryid=rydm.ryid and rydm.zt=0 inner join dm_dwdm dwdm on rydm.dwid=dwdm.dwid and dwdm.zt=0 and dwdm.dqid like '" + sqlDqid + "%'");
                        dxsj.Append(" left join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on ywlx = 'czy' and sfid = czy.czyid and appmx.bd = 1 and appmx.zt = 0 ");
                        dxsj.Append(" where czy.zt = 0 ");
                        dxsj.Append(" union ");
                        dxsj.Append(" select distinct appmx.userid,rydm.xm,rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.bz_dyxx xxbz inner join " + DbHelper._DataBaseDm + ".dbo.dm_dyxx xxdy on xxbz.xxlbid = xxdy.xxlbid and xxdy.td = 0");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser on appuser.userid = xxdy.dybid");
                        dxsj.Append(" inner join  " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on appmx.userid = appuser.userid and ywlx = 'gzry' ");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on appmx.sfid = rydm.ryid and rydm.zt = 0 and appmx.bd = 1 and appmx.zt = 0");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid and dwdm.zt=0  and dwdm.dqid like '" + sqlDqid + "%'");
                    }
                    //发布到地区的人员
                    else if (jsz.jsz_lxdm == "allczy")
                    {
                        dxsj.Append("select distinct appmx.userid,rydm.xm,rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + DbHelper._DataBaseDm + ".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx like '%" + sqlYwlb + "%'");
                        dxsj.Append(" inner join dm_dw_rydm rydm on czy.ryid=rydm.ryid and rydm.zt=0 inner join dm_dwdm dwdm on rydm.dwid=dwdm.dwid and dwdm.zt=0 and dwdm.dqid like '" + sqlDqid + "%'");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_xtsz xtsz on xtsz.dqid=left(dwdm.dqid,6) and xtsz.dm='etbj_useapp' and LOWER(xtsz.dqz)='ture'");
                        dxsj.Append(" left join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on ywlx = 'czy' and sfid = czy.czyid and appmx.bd = 1 and appmx.zt = 0 ");
                        dxsj.Append(" where czy.zt = 0 ");
                        dxsj.Append(" union ");
                        dxsj.Append(" select distinct appmx.userid,rydm.xm,rydm.lxdh,appmx.sfid,appmx.ywlx ");
                        dxsj.Append(" from " + DbHelper._DataBaseDm + ".dbo.bz_dyxx xxbz inner join " + DbHelper._DataBaseDm + ".dbo.dm_dyxx xxdy on xxbz.xxlbid = xxdy.xxlbid and xxdy.td = 0");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser on appuser.userid = xxdy.dybid");
                        dxsj.Append(" inner join  " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx on appmx.userid = appuser.userid and ywlx = 'gzry' ");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on appmx.sfid = rydm.ryid and rydm.zt = 0 and appmx.bd = 1 and appmx.zt = 0");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid and dwdm.zt=0  and dwdm.dqid like '" + sqlDqid + "%'");
                        dxsj.Append(" inner join " + DbHelper._DataBaseDm + ".dbo.dm_xtsz xtsz on xtsz.dqid=left(dwdm.dqid,6) and xtsz.dm='etbj_useapp' and LOWER(xtsz.dqz)='ture'");

                    }

                    string strms = string.Empty;
                    string strssr = string.Empty;
                    string strjsr = string.Empty;
                    // Because of the left join, userid is DBNull for operators with no bound app
                    // account; such rows go down the SMS branch.
                    DataTable dt = DbHelper.Query(dxsj.ToString()).Tables[0];
                    dt.Dispose();
                    int dxrs = 0;
                    int xxrs = 0;

                    if (dt.Rows.Count > 0)
                    {
                        //第二步：分别发送给相关人员
                        StringBuilder sbUserList = new StringBuilder();
                        List<sj_tsxx> listUser = new List<sj_tsxx>();
                        ArrayList al = new ArrayList();
                        string x = string.Empty;
                        string y = string.Empty;
                        string cardno = string.Empty;
                        string userid = string.Empty;
                        Dictionary<string, string> list = new Dictionary<string, string>();
                        sj_ggb ggb;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // A recipient without an app account gets an SMS only when fdx is true
                            // and a phone number is present. The SMS text includes the download
                            // address from bSjtsxx.AppDownAddress.
                            if (dr["userid"] is DBNull)
                            {
                                if (!(dr["lxdh"] is DBNull))
                                {
                                    if (fdx)
                                    {
                                        string mlxdh = dr["lxdh"].ToString();
                                        string strRets = string.Empty;
                                        if (!string.IsNullOrEmpty(mlxdh))
                                        {
                                            APPSjyz app = new APPSjyz();
                                            strRets = app.SendDx(mlxdh, fbjgmc + "有重要内容，因你尚未安装绑定相应健康App，因此无法接收此信息，请前往 " + bSjtsxx.AppDownAddress + " 下载相应App安装使用，避免遗漏重要信息（该App专为妇女、儿童和老年人提供贴心健康服务，安装使用均免费）【" + fbjgmc + "】");
                                            // dxrs counts SMS send attempts; the result of SendDx
                                            // is not checked before counting.
                                            dxrs++;

                                        }
                                    }
                                }
                            }
                            else if (!(dr["userid"] is DBNull))
                            {
                                // Each recipient with an app account is counted in xxrs and
                                // appended to strjsr, followed by a full-width semicolon.
                                xxrs++;
                                
                                strjsr += dr["userid"].ToString() + "；";
                            }
                        }
                        // A single sj_ggb record stores the notice, both counts and the recipient
                        // description. The recipient list itself is not stored here; it is
                        // returned in resultMsg.
                        ggb = new sj_ggb();
                        ggb.sjid = strTableid;
                        ggb.fbsj = DateTime.Now;
                        ggb.xxlx = xxlx;
                        ggb.xxlbid = xxlbid;
                        ggb.jsywlb = jsywlb;
                        ggb.bt = bt;
                        ggb.msg = msg;
                        ggb.fbjgid = fbjgid;
                        ggb.fbjgmc = fbjgmc;
                        ggb.fbr = fbr;
                        ggb.fdx = fdx;
                        ggb.yfb = true;
                        ggb.xxrs = xxrs;
                        ggb.dxrs = dxrs;
                        ggb.zt = 0;
                        ggb.jsz_lxdm = jsz.jsz_lxdm;
                        ggb.jsz_lxmc = jsz.jsz_lxmc;
                        ggb.jsz_dqid = jsz.jsz_dqid;
                        ggb.jsz_dqfhmc = jsz.jsz_dqfhmc;
                        ggb.jsz_dwid = jsz.jsz_dwid;
                        ggb.jsz_dwmc = jsz.jsz_dwmc;
                        ggb.jsz_fwdx_lxdm = jsz.jsz_fwdx_lxdm;
                        ggb.jsz_fwdx_lxmc = jsz.jsz_fwdx_lxmc;
                        ggb.jsz_fwdx_nlddm = jsz.jsz_fwdx_nldm;
                        ggb.jsz_fwdx_nldmc = jsz.jsz_fwdx_nlmc;
                        bSjggb.Add(ggb);
                        
                        resultKind = (byte)ECodeAndResult.OK;
                        resultMsg = strjsr;
                        strCode = "200";
                        // On success strMsg holds the value returned by
                        // JImportData.GetTableid(fbjgid) instead of a text message.
                        strMsg = JImportData.GetTableid(fbjgid);
                    }
                    else
                    {
                        // When the search finds nobody, no record is saved, no SMS is sent, and
                        // strCode is not set.
                        resultKind = (byte)ECodeAndResult.ErrInformation;
                        resultMsg += "没有需要接收通知的人员";
                    }
                }
                else
                {
                    resultKind = (byte)ECodeAndResult.ErrInformation;
                    resultMsg = strMsg;
                }
            }
            catch (Exception er)
            {
                // The error also goes to resultMsg, so it appears both in the envelope message and
                // in the getResult payload.
                strMsg += er.Message;
                resultMsg = strMsg;
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", getResult().TrimEnd(','));
        }
        #endregion
      
    }

    
}

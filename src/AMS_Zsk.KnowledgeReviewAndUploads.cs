/*
 * Handles mobile-client HTTP requests for a knowledge base and for uploads: it saves an article
 * with its tags, approves or rejects articles in batches, looks up an operator at login, stores
 * uploaded files, and lists rows from a record view with their log entries attached. Each public
 * method reads its parameters from Context.Request and validates them by appending text to strMsg.
 * It touches the database only while strMsg is still empty. It then returns strCode, strMsg and
 * _json wrapped by JString.CallBackCode. Write actions first pass CheckOperator, and every SQL
 * string is built by concatenation with values passed through EscapeSqlLiteral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using JDBGeneral;
using JGeneral;
using System.Data;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using db;
using dbsql;
using eroStandComm;
namespace AppMobile
{
    public partial class AMS_Zsk
    {
        //知识库
        //知识保存未知saveMedia
        public string ZskSaveOne()
        {
            // All failures, including a missing JSON key (ToString on a null token throws), end in
            // the catch below. The catch appends the message but leaves strCode at whatever value
            // it already had.
            try
            {
                string strBody = BodyInfoLoad(Context.Request);
                // The request body is read as raw text and parsed as one JSON object holding the
                // operator fields, the article (oZskjl) and the tag list (oZsktag).
                JObject objBody = (JObject)JsonHelper.DeserializeJsonToObject<JObject>(strBody);
                JObject jzsjl = null;
                JArray jbq = null;
                string czyid = string.Empty;
                string czyxm = string.Empty;
                string czymm = string.Empty;
                // All three operator fields must be non-empty before anything else is parsed;
                // otherwise jzsjl and jbq stay null and the two checks below add their messages
                // too.
                if (string.IsNullOrEmpty(objBody["czyid"].ToString()) || string.IsNullOrEmpty(objBody["czyxm"].ToString()) || string.IsNullOrEmpty(objBody["czymm"].ToString()))
                    strMsg += "操作员身份不能为空";
                else
                {
                    czyid = objBody["czyid"].ToString();
                    czyxm = objBody["czyxm"].ToString();
                    czymm = objBody["czymm"].ToString();
                    // A failed check only adds a message; parsing continues, but the non-empty
                    // strMsg later stops the save.
                    if (!CheckOperator(czyid, czymm))
                        strMsg += "操作员身份验证失败！";
                    // The value is turned into text and parsed again, so the field can arrive
                    // either as a JSON string or as a nested object. JObject.Parse throws rather
                    // than returning null on bad input.
                    jzsjl = JObject.Parse(objBody["oZskjl"].ToString());
                    jbq = JArray.Parse(objBody["oZsktag"].ToString());
                }
                if (jzsjl == null)
                    strMsg += "知识记录不能为空！";
                if (jbq == null)
                    strMsg += "知识标签不能为空！";

                // strMsg is the only gate: any message from validation above skips the whole save.
                if (string.IsNullOrEmpty(strMsg))
                {
                    bool isAdd = false;
                    dm_jswk_zsk model = null;
                    string strZsid = string.Empty;
                    // One timestamp is used for the creation date, last_modified and every new tag
                    // row, so they match exactly.
                    DateTime dt = DateTime.Now;
                    // An empty zsid means a new article. A zsid that finds no stored record is
                    // also treated as new, but gets a freshly generated id rather than the one
                    // supplied.
                    if (string.IsNullOrEmpty(jzsjl["zsid"].ToString()))
                    {
                        isAdd = true;
                        model = new dm_jswk_zsk();
                        strZsid = JImportData.GetTableid(czyid);
                    }
                    else
                    {
                        model = Dmjswkzsk.GetModel(jzsjl["zsid"].ToString());
                        if (model == null)
                        {
                            isAdd = true;
                            model = new dm_jswk_zsk();
                            strZsid = JImportData.GetTableid(czyid);
                        }
                        else
                        {
                            strZsid = model.zsid;
                        }
                    }
                    // This runs before the assignments below, so the server-set id, creation
                    // fields and zt=0 on a new record, and last_modified on every save, take
                    // precedence over anything this call put on those members.
                    DJson.setModelvalue(jzsjl, model);
                    if (isAdd)
                    {
                        model.zsid = strZsid;
                        model.cjrq = dt;
                        model.cjczyid = czyid;
                        model.cjczyxm = czyxm;
                        model.zt = 0;
                    }
                    else
                    {
                        if (model.bh)//如果是驳回的文章修改的话  则标识为驳回修改
                            model.bhxg = true;

                    }
                    model.last_modified = dt;
                    // Statements are collected here, each ending in ";", so the article row and
                    // its tag links go to the database in one ExecuteSqlTran call.
                    StringBuilder sb = new StringBuilder();
                    if (isAdd)
                        sb.Append(Dmjswkzsk.AddSqlForValue(model)).Append(";");
                    else
                        sb.Append(Dmjswkzsk.UpdateSqlForValue(model)).Append(";");
                    if (jbq != null)
                    {
                        foreach (JObject obj in jbq)//循环保存标签数据
                        {
                            // A single empty tagid adds a message, and the check after the loop
                            // then cancels the whole save, including the article itself.
                            if (string.IsNullOrEmpty(obj["tagid"].ToString()))
                                strMsg += "标签id不能为空！";
                            else
                            {
                                // Tags already linked to this article are skipped, so saving again
                                // only adds new links. Links missing from the request are not
                                // removed.
                                if (!Dmjswkzsktag.IfExists(strZsid, obj["tagid"].ToString()))
                                {
                                    dm_jswk_zsktag modeltag = new dm_jswk_zsktag();
                                    modeltag.zsid = strZsid;
                                    modeltag.tagid = obj["tagid"].ToString();
                                    modeltag.cjrq = dt;
                                    modeltag.cjczyxm = czyxm;
                                    modeltag.zt = 0;
                                    sb.Append(Dmjswkzsktag.Add(modeltag)).Append(";");
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        string strErr = "";
                        // The builder is never empty at this point, because the article statement
                        // is always appended first; the "nothing to submit" branch covers an empty
                        // batch.
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            // On success the id is returned so a client creating an article learns
                            // its generated zsid; on failure strErr is reported with code 300.
                            if (DbHelper.ExecuteSqlTran(sb.ToString(), ref strErr))
                            {
                                strCode = "200";
                                strMsg += "ok";
                                JObject objJson = new JObject();
                                objJson.Add("zsid", strZsid);
                                _json.Append(JsonHelper.SerializeObject(objJson));
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += strErr;
                            }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要提交的数据";
                        }

                    }
                }

            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            // TrimEnd removes trailing commas left in _json by callers that append comma-separated
            // items.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));

        }
        //知识审核
        public string ZskAudiBatch()
        {
            try
            {
                // Unlike ZskSaveOne, parameters come from the query string or form rather than
                // from a JSON body.
                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string czymm = Context.Request["czymm"];
                string strZsid = Context.Request["zsid"];
                if (string.IsNullOrEmpty(czyid))
                    strMsg += "操作员身份不有为宽 ；";
                if (string.IsNullOrEmpty(czyxm))
                    strMsg += "操作员姓名不能为空；";
                if (string.IsNullOrEmpty(czymm))
                    strMsg += "操作员密码；";
                if (string.IsNullOrEmpty(strZsid))
                    strMsg += "审核文章不能为空；";
                // The database check runs only when all four fields are present, so a request with
                // missing fields makes no query.
                if (string.IsNullOrEmpty(strMsg) && !CheckOperator(czyid, czymm))
                    strMsg += "操作员身份验证失败；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder sb = new StringBuilder();
                    DateTime dt = DateTime.Now;
                    // This timestamp goes straight into the SQL text with a colon before the
                    // hundredths, and the same value is used for every article in the batch.
                    string strDate = dt.ToString("yyyy-MM-dd HH:mm:ss:ff");
                    // zsid is a ";"-separated list. For "a; b;" the parts are "a", " b" and "";
                    // trimming gives "a" and "b", and the empty part is skipped.
                    string[] strArrzsids = strZsid.Split(';');
                    string strZSids = string.Empty;
                    foreach (string str in strArrzsids)
                    {
                        string strszsid = str.TrimEnd(' ').TrimStart(' ');
                        if (!string.IsNullOrEmpty(strszsid))
                        {
                            // Each kept id adds one clause such as " zsid='a' or ", which later
                            // becomes the filter for reading the updated rows back.
                            strZSids += " zsid='" + EscapeSqlLiteral(strszsid) + "' or ";
                            // Approval clears the rejection flag bh and sets sh=1 with the
                            // reviewer and time. ZskTurndownBatch does the reverse, so an article
                            // holds only one of the two states.
                            sb.Append(" update ").Append(DbHelper._DataBaseZsk).Append(".dbo.dm_jswk_zsk set bh=0, sh=1,shsj='" + strDate + "',shczyid='" + EscapeSqlLiteral(czyid) + "',shczyxm='" + EscapeSqlLiteral(czyxm) + "' where zsid='" + EscapeSqlLiteral(strszsid) + "' ").Append("; ");
                        }
                    }
                    // Split always returns at least one element, so whether there is work is
                    // decided by the empty-builder check below.
                    if (strArrzsids.Count() > 0)
                    {
                        string strErr = string.Empty;
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            if (DbHelper.ExecuteSqlTran(sb.ToString(), ref strErr))
                            {
                                // The read-back joins img_url and img1 with "/" when img_url is
                                // set, and adds four counts per article from related tables;
                                // zan_count counts only rows with pj=1.
                                string strFields = " zsid,lbid,xh,bt,tps,bj,case when img_url IS NULL then '' else RTRIM(img_url)+'/' end +ISNULL(img1,'') as  img1,img2,img3,jj,last_modified,'来源网络' as author,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zsyd where zsid=zsk.zsid) as zsyd,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspl where zsid=zsk.zsid) as zspl,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zssc where zsid=zsk.zsid) as zssc,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspj where zsid=zsk.zsid and pj=1) as zan_count ,sh,shsj,shczyxm,bh,bhsj,bhczyxm,ty,tyrq,tyczyxm,cjczyxm,bhsm,bhxg ";
                                string strEtbj = _dataBaseName + ".dbo.dm_jswk_zsk zsk";
                                string strSql = "select " + strFields + " from " + strEtbj;
                                // Removing the last three characters drops the final "or " from
                                // the clause list. For ids a and b this gives " where zt=0 and (
                                // zsid='a' or  zsid='b' )".
                                strZSids = " where zt=0 and (" + strZSids.Substring(0, strZSids.Length - 3) + ")";
                                // Only rows with zt=0 are returned, so an approved article with
                                // another zt is updated but not sent back.
                                DataTable dt1 = DbHelper.Query(strSql + strZSids).Tables[0];
                                _json.Append(JsonHelper.SerializeObject(dt1));
                                dt1.Dispose();
                                strCode = "200";
                                strMsg += "审核成功";
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += strErr;
                            }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要审核的数据";
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //知识库驳回
        public string ZskTurndownBatch()
        {

            try
            {
                // This follows the same flow as ZskAudiBatch, with a required rejection reason
                // (bhsm) stored on every article in the batch.
                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string czymm = Context.Request["czymm"];
                string strZsid = Context.Request["zsid"];
                string strReason = Context.Request["bhsm"];
                if (string.IsNullOrEmpty(czyid))
                    strMsg += "操作员身份不有为宽 !";
                if (string.IsNullOrEmpty(czyxm))
                    strMsg += "操作员姓名不能为空!";
                if (string.IsNullOrEmpty(czymm))
                    strMsg += "操作员密码!";
                if (string.IsNullOrEmpty(strZsid))
                    strMsg += "审核文章不能为空!";
                if (string.IsNullOrEmpty(strReason))
                    strMsg += "驳回说明不能为空!";
                if (string.IsNullOrEmpty(strMsg) && !CheckOperator(czyid, czymm))
                    strMsg += "操作员身份验证失败!";

                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder sb = new StringBuilder();
                    DateTime dt = DateTime.Now;
                    string strDate = dt.ToString("yyyy-MM-dd HH:mm:ss:ff");
                    string[] strArrzsids = strZsid.Split(';');
                    string strZSids = string.Empty;
                    foreach (string str in strArrzsids)
                    {
                        string strszsid = str.TrimEnd(' ').TrimStart(' ');
                        if (!string.IsNullOrEmpty(strszsid))
                        {
                            strZSids += " zsid='" + EscapeSqlLiteral(strszsid) + "' or ";
                            // Rejection sets bh=1, clears sh, and resets bhxg. ZskSaveOne sets
                            // bhxg again when a rejected article is edited, which marks it as
                            // revised since this rejection.
                            sb.Append(" update ").Append(DbHelper._DataBaseZsk).Append(".dbo.dm_jswk_zsk set bhxg=0,sh=0, bh=1,bhsj='" + strDate + "',bhczyid='" + EscapeSqlLiteral(czyid) + "',bhczyxm='" + EscapeSqlLiteral(czyxm) + "',bhsm='" + EscapeSqlLiteral(strReason) + "' where zsid='" + EscapeSqlLiteral(strszsid) + "' ").Append("; ");
                        }
                    }
                    if (strArrzsids.Count() > 0)
                    {
                        string strErr = string.Empty;
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            if (DbHelper.ExecuteSqlTran(sb.ToString(), ref strErr))
                            {
                                string strFields = " zsid,lbid,xh,bt,tps,bj,case when img_url IS NULL then '' else RTRIM(img_url)+'/' end +ISNULL(img1,'') as  img1,img2,img3,jj,last_modified,'来源网络' as author,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zsyd where zsid=zsk.zsid) as zsyd,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspl where zsid=zsk.zsid) as zspl,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zssc where zsid=zsk.zsid) as zssc,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspj where zsid=zsk.zsid and pj=1) as zan_count ,sh,shsj,shczyxm,bh,bhsj,bhczyxm,ty,tyrq,tyczyxm,cjczyxm,bhsm,bhxg ";
                                string strEtbj = _dataBaseName + ".dbo.dm_jswk_zsk zsk";
                                string strSql = "select " + strFields + " from " + strEtbj;
                                // As in the approval path, the trailing "or " is cut off before
                                // the id clauses are wrapped in the where filter.
                                strZSids = " where zt=0 and (" + strZSids.Substring(0, strZSids.Length - 3) + ")";
                                DataTable dt1 = DbHelper.Query(strSql + strZSids).Tables[0];
                                _json.Append(JsonHelper.SerializeObject(dt1));
                                dt1.Dispose();
                                strCode = "200";
                                strMsg += "驳回成功";
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += strErr;
                            }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要驳回的数据";
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        //客户端获取文章审核操作员
        public string ZskGetOneOperator()
        {
            try
            {
                // appid, yhid, yymc and dwid are only checked for presence; the lookup uses only
                // czydm and czymm.
                string appid = Context.Request["appid"];  //应用身份验证
                string yhid = Context.Request["yhid"];  //用户身份验证
                string yymc = Context.Request["yymc"]; //应用名称
                string dwid = Context.Request["dwid"]; //单位身份
                string czydm = Context.Request["czydm"];
                string czymm = Context.Request["czymm"];//操作员密码

                if (string.IsNullOrEmpty(appid))
                    strMsg += "应用身份不能为空 !";
                if (string.IsNullOrEmpty(yhid))
                    strMsg += "接口调用身份不能空!";
                if (string.IsNullOrEmpty(yymc))
                    strMsg += "应用名称不能为空!";
                if (string.IsNullOrEmpty(dwid))
                    strMsg += "单位身份不能为空 !";
                if (string.IsNullOrEmpty(czydm))
                    strMsg += "登录代码不能空!";
                if (string.IsNullOrEmpty(czymm))
                    strMsg += "操作员密码不能为空!";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The operator is found by login code (bm) rather than by czyid, and only the
                    // first matching row with zt=0 is considered.
                    string strSql = "select czyid,dwid,rq,xm,czqx_klb,czqx_tag,czqx_zsk,czqx_scjl,czqx_sssp,czqx_jksp,czqx_sh,ty,tysj,mm from " + DbHelper._DataBaseZsk + ".dbo.dm_czmm";
                    strSql += " where zt=0 and bm='" + EscapeSqlLiteral(czydm) + "' ";
                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    // Disposing a DataTable does not clear its rows, so reading dt below still
                    // works.
                    dt.Dispose();
                    if (dt.Rows.Count == 0)
                    {
                        // Every outcome, including not found, stopped operator and wrong password,
                        // returns code 200; the client tells them apart only by the message and
                        // whether data is present.
                        strCode = "200";
                        strMsg += "没有找到对应的操作员!";
                    }
                    else
                    {
                        // A stopped operator (ty true) is rejected before the password is
                        // compared.
                        if (Convert.ToBoolean(dt.Rows[0]["ty"]))
                        {
                            strCode = "200";
                            strMsg += "该操作员已停用！";
                        }
                        else if (dt.Rows[0]["mm"].ToString() != czymm)
                        {
                            strCode = "200";
                            strMsg += "密码不正确！ ";
                        }
                        else
                        {
                            // On success the whole row is returned, including czyid and the
                            // permission columns the client needs for later calls.
                            _json.Append(JsonHelper.SerializeObject(dt));
                            strCode = "200";
                            strMsg += "ok";
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// getCurrMedir gives the physical folder uploads are written to, and getRootUrl gives the
        /// URL prefix that saveUpFile returns to the client.
        /// </summary>
        private string getCurrMedir()
        {
            return htzkUploadDir;
        }
        private string getRootUrl()
        {
            return htzkUploadUrl;
        }
        private string getZskCurrMedir()
        {
            return htzkZskDir;
        }
        private string getZskRootUrl()
        {
            return htzkZskUrl;
        }
        /// <summary>
        /// Returns true only if a row with zt=0 and this czyid exists, is not stopped, and its mm
        /// equals czymm exactly as a string. An unknown id yields no rows and therefore false.
        /// </summary>
        private bool CheckOperator(string czyid, string czymm)
        {
            string strSql = "select mm,ty from " + DbHelper._DataBaseZsk + ".dbo.dm_czmm where zt=0 and czyid='" + EscapeSqlLiteral(czyid) + "' ";
            DataTable dt = DbHelper.Query(strSql).Tables[0];
            dt.Dispose();
            return dt.Rows.Count > 0 && !Convert.ToBoolean(dt.Rows[0]["ty"]) && dt.Rows[0]["mm"].ToString() == czymm;
        }
        /// <summary>Whether the web server would run a file of this name instead of serving it.</summary>
        private static bool IsServerFile(string fileName)
        {
            // The extension is lowercased before lookup, so "A.ASPX" matches. For "x.aspx.jpg"
            // only ".jpg" is checked, and a name with no extension gives "" and is allowed.
            return Array.IndexOf(new string[] { ".aspx", ".ashx", ".asmx", ".asax", ".ascx", ".asp", ".axd", ".svc", ".cshtml", ".config", ".dll", ".exe" }, System.IO.Path.GetExtension(fileName).ToLowerInvariant()) >= 0;
        }
        private static string EscapeSqlLiteral(string value)
        {
            // Doubling each single quote keeps a value inside a '...' SQL literal: it's becomes
            // it''s. null is passed through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
        #region 方法
        /// <summary>
        /// 保存上传的文件，图片写入明细列表，其他文件的路径和文件名写入日志对象
        /// </summary>
        /// <param name="objRz">日志信息</param>
        /// <param name="rootPath">文件根路径</param>
        /// <param name="localPath">文件保存的本地相对路径</param>
        /// <param name="arrCzmx">图片明细列表</param>
        /// <param name="strFile">返回保存的文件名</param>
        /// <returns>是否保存了文件</returns>
        public bool SaveUploadfile(db.sj_czrz objRz, string rootPath, string localPath, List<db.sj_czrz_mx> arrCzmx, out string strFile)
        {
            bool blnRet = false;
            strFile = string.Empty;
            try
            {
                string fileSaveUrl = string.Empty;
                // Files always go under the upload folder, but localPath is added to the save path
                // only when rootPath is non-empty. The stored wjlj, however, is always rootPath
                // plus localPath.
                fileSaveUrl = getCurrMedir();
                if (!string.IsNullOrEmpty(rootPath))
                    fileSaveUrl += localPath;
                System.Web.HttpFileCollection files = Context.Request.Files;
                for (int i = 0; i < files.Count; i++)
                {
                    System.Web.HttpPostedFile file = files[i];
                    string strUpName = System.IO.Path.GetFileName(file.FileName);
                    // A blocked extension throws and aborts the loop. Files saved earlier in the
                    // loop stay on disk, and the catch below reports the message.
                    if (IsServerFile(strUpName))
                        throw new Exception("文件类型不支持；");
                    // The stored name is the log id followed by the uploaded name.
                    strFile = objRz.sjid + strUpName;
                    // Names longer than 70 characters are replaced by a short one. For sjid "R1",
                    // file index 2 and a long name ending ".png", the result is "sj_czrqR12.png".
                    if (strFile.Length > 70)
                    {
                        // This takes the text after the last dot. For a name with no dot,
                        // LastIndexOf gives -1, so the whole name becomes the extension: "abc"
                        // gives "sj_czrqR10.abc".
                        string strExtnm = strUpName.Substring(strUpName.LastIndexOf(".") + 1, strUpName.Length - strUpName.LastIndexOf(".") - 1);
                        strFile = "sj_czrq" + objRz.sjid + i.ToString() + "." + strExtnm;
                    }
                    file.SaveAs(fileSaveUrl + strFile);
                    // Image logs get one detail row per file, keyed by sjid plus the file index,
                    // and the out name is cleared. Any other type writes path and name onto the
                    // log itself, so the last file wins.
                    if (objRz.lx == "img")
                    {
                        db.sj_czrz_mx modelMx = new db.sj_czrz_mx();
                        modelMx.mxid = objRz.sjid + i.ToString();
                        modelMx.rzid = objRz.sjid;
                        modelMx.wjlj = rootPath + localPath;
                        modelMx.wjm = strFile;
                        modelMx.tpsm = objRz.wjsm;
                        modelMx.zt = 0;
                        arrCzmx.Add(modelMx);
                        strFile = string.Empty;
                    }
                    else
                    {
                        objRz.wjlj = rootPath + localPath;
                        objRz.wjm = strFile;
                    }

                }

                // Code 200 is set even when no file arrived. Only the return value (true when at
                // least one file was saved) tells the caller whether anything was stored.
                strCode = "200";
                if (files.Count == 0)
                    strMsg += "没有获取到任何文件；";
                else
                {
                    strMsg += "获取并保存了 " + files.Count + " 个文件：" + fileSaveUrl + strFile;
                    blnRet = true;
                }
            }
            catch (System.Exception e)
            {
                // An exception replaces strMsg instead of appending to it, and the method returns
                // false.
                strMsg = e.Message;
            }
            return blnRet;
        }
        public string saveUpFile()
        {

            try
            {
                // Only form fields are read, because the files arrive in a multipart form post.
                string userid = Context.Request.Form["userid"];
                string appid = Context.Request.Form["appid"];
                string app_ip = Context.Request.Form["app_ip"];
                string dl = Context.Request.Form["dl"];
                string filekind = Context.Request.Form["lx"];
                if (string.IsNullOrEmpty(userid))
                    strMsg += "App用户身份不能为空；";
                if (string.IsNullOrEmpty(appid))
                    strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(app_ip))
                    strMsg += "App ip不能为空；";
                if (string.IsNullOrEmpty(dl))
                    strMsg += "大类不能为空；";
                if (string.IsNullOrEmpty(filekind))
                    strMsg += "文件类型不能为空；";

                // Any dl other than "lt", including an empty one, adds this message, so a missing
                // dl reports two problems.
                if (dl != "lt")
                    strMsg += "目前大类只支持聊天类型";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // On the success path the caller's identity is prefixed to strMsg before the
                    // file count is appended.
                    strMsg = strMsg + "userid:" + userid + "；appid：" + appid + "；app_ip：" + app_ip;

                    string fileSaveUrl = string.Empty;
                    string fileName = string.Empty; ;
                    string filerooturl = getRootUrl();
                    string localPath = dl + "/";
                    // An lx other than audio, img or video leaves files directly under "lt/".
                    if (filekind == "audio")
                        localPath += "audio/";
                    else if (filekind == "img")
                        localPath += "img/";
                    else if (filekind == "video")
                        localPath += "video/";
                    fileSaveUrl = getCurrMedir();
                    fileSaveUrl += localPath;
                    System.Web.HttpFileCollection files = Context.Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        System.Web.HttpPostedFile file = files[i];
                        // A generated id is prefixed to the original name so that uploads with the
                        // same name do not overwrite each other; the extension check is done on
                        // this combined name.
                        fileName = JImportData.GetTableid() + System.IO.Path.GetFileName(file.FileName);
                        if (IsServerFile(fileName))
                            throw new Exception("文件类型不支持；");
                        // fileName is overwritten by each file, so the response below names only
                        // the last one saved.
                        file.SaveAs(fileSaveUrl + fileName);
                    }
                    if (files.Count == 0)
                    {
                        strCode = "200";
                        resultKind = 9;
                        strMsg += "没有获取到任何文件；";
                    }
                    else
                    {
                        strCode = "200";
                        resultKind = 1;
                        strMsg += "获取并保存了 " + files.Count + " 个文件；";
                        // The response carries the kind, the public folder URL (root URL plus
                        // localPath) and the file name. The key "fileulr" is spelled as the client
                        // expects it.
                        string strbody = "{\"filekind\":\"" + filekind + "\",\"fileulr\":\"" + filerooturl + localPath + "\",\"filename\":\"" + fileName + "\"}";
                        _json.Append(strbody);
                    }

                }
                else
                {
                    // Validation failures still return code 200; the messages are also copied to
                    // resultMsg and flagged by resultKind 4.
                    resultKind = 4;
                    resultMsg = strMsg;
                    strCode = "200";
                }
            }
            catch (System.Exception e)
            {
                strMsg = e.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        public string getCzdaList()
        {

            try
            {

                // size defaults to 10 rows per page.
                if (string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = 10;  //默认查询10条记录
                }
                else
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // index -1 asks for the first page: rows 1 to size. Any other index is the number
                // of rows the client already has. For index 20 and size 10, _index becomes 21 and
                // _eindex 30.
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
                string userid = Context.Request["userid"];
                string appid = Context.Request["appid"];
                string etid = Context.Request["etid"];
                string appip = Context.Request["appip"];
                string model = Context.Request["model"];
                if (string.IsNullOrEmpty(appid))
                    strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(appip))
                    strMsg += "app-ip地址不能为空；";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The clause uses doubled quotes and escapes the value twice, which suits one
                    // extra level of SQL string quoting; an id a'b becomes a''''b here.
                    string strWhere = " and ( etid=''" + EscapeSqlLiteral(EscapeSqlLiteral(appid)) + "''";
                    if (!string.IsNullOrEmpty(etid))
                        strWhere += " or etid=''" + EscapeSqlLiteral(EscapeSqlLiteral(etid)) + "''";
                    strWhere += " )";
                    string strFields = " dyb,jclb,jcmc,etid,sjid,jcsj,yl,nl,jcys,sznl,jcz,jl,pj,pf,yqr,qrsj   ";
                    string strDbzh = DbHelper._DataBaseEtbj + ".dbo.vw_et_czda ";
                    // Rows are fetched by position range in the order jcsj desc. Table 0 holds the
                    // page, and table 1 is read below for the total count.
                    DataSet ds = JImportData.JGetDataSet("sjid", strDbzh, strFields, _index, _eindex, "jcsj", "desc", strWhere);
                    DataTable dt = ds.Tables[0];
                    ds.Dispose();
                    string strrzlb = string.Empty;
                    JArray strjson = new JArray();
                    if (dt.Rows.Count > 0)
                    {
                        strjson = JArray.Parse(JsonHelper.SerializeObject(dt));
                        foreach (JObject o in strjson)
                        {
                            int rztxt_sl = 0;
                            string rzTxt_lr = string.Empty;
                            string rz_jlr = string.Empty;
                            string rz_lrsm = string.Empty;
                            int rz_imgsl = 0;
                            string img_url = string.Empty;
                            int rz_videosl = 0;
                            string video_url = string.Empty;
                            int rz_audiosl = 0;
                            string audio_url = string.Empty;
                            // Only rows whose source (dyb) is sj_czrz are enriched with their
                            // logs; other rows pass through unchanged.
                            if (o.Property("dyb").Value.ToString() == "sj_czrz")
                            {
                                string strJcsj=o["jcsj"].ToString();
                                // Logs are matched by calendar day, using CONVERT style 23
                                // (yyyy-mm-dd), and by the row's etid. This uses jcsj before it is
                                // rewritten for display further down.
                                string strRz = "select  sjid,left(convert(varchar(10),rq,24),5) as sj,sflx,sfid,lx,lr,isnull(wjlj,'')+isnull(wjm,'') as wjlj ,jlr,wjsm from " + DbHelper._DataBaseComm + ".dbo.sj_czrz where ltrim(rtrim(CONVERT(varchar(100), rq, 23)))='" + EscapeSqlLiteral(strJcsj) + "' and sfid='" + EscapeSqlLiteral(o["etid"].ToString()) + "' and zt=0";
                                DataTable dtrz = DbHelper.Query(strRz).Tables[0];
                                dtrz.Dispose();
                                string txtMs = string.Empty;
                                JArray jaMtUrls = new JArray();
                                if (dtrz.Rows.Count > 0)
                                {
                                    jaMtUrls = JArray.Parse(JsonHelper.SerializeObject(dtrz));
                                    foreach (JObject jaMtUrl in jaMtUrls)
                                    {
                                        // For image logs, the detail rows are attached as "imgs"
                                        // and counted. img_url takes the first detail path of the
                                        // last image log that has details.
                                        if (jaMtUrl.Property("lx").Value.ToString() == "img")//说明是媒体文件
                                        {
                                            strRz = "select mxid,rzid,isnull(wjlj,'')+isnull(wjm,'') as wjlj,tpsm from " + DbHelper._DataBaseComm + ".dbo.sj_czrz_mx where zt=0 and rzid='" + EscapeSqlLiteral(jaMtUrl["sjid"].ToString()) + "' ";
                                            DataTable dtmx = DbHelper.Query(strRz).Tables[0];
                                            dtmx.Dispose();
                                            JArray jarzmx = new JArray();
                                            jarzmx = JArray.Parse(JsonHelper.SerializeObject(dtmx));
                                            jaMtUrl.Add("imgs", jarzmx);
                                            rz_imgsl = rz_imgsl + dtmx.Rows.Count;
                                            if (dtmx.Rows.Count > 0)
                                                img_url = dtmx.Rows[0]["wjlj"].ToString();

                                        }
                                        // jlr comes from the last log of the day, and every
                                        // non-null lr is counted and joined with "；".
                                        rz_jlr = jaMtUrl["jlr"].ToString();
                                        if (jaMtUrl["lr"] != null && jaMtUrl["lr"].Type != JTokenType.Null)//日志非空
                                        {
                                            rztxt_sl = rztxt_sl + 1;
                                            rzTxt_lr = rzTxt_lr + jaMtUrl["lr"].ToString() + "；";
                                        }
                                        if (jaMtUrl["lx"].ToString() == "video")//说明是媒体文件
                                        {
                                            rz_videosl = rz_videosl + 1;
                                            video_url = jaMtUrl["wjlj"].ToString();
                                        }
                                        if (jaMtUrl["lx"].ToString() == "audio")//说明是媒体文件
                                        {
                                            rz_audiosl = rz_audiosl + 1;
                                            audio_url = jaMtUrl["wjlj"].ToString();
                                        }

                                    }
                                }

                                // The summary lists only non-zero counts. For 2 text logs and 3
                                // images, it becomes "(共有2个文字动态；3张图片)" once the final "；" is
                                // trimmed.
                                string strLrsm = string.Empty;
                                if (rztxt_sl > 0)
                                    strLrsm = strLrsm + rztxt_sl.ToString() + "个文字动态；";
                                if (rz_imgsl > 0)
                                    strLrsm = strLrsm + rz_imgsl.ToString() + "张图片；";
                                if (rz_videosl > 0)
                                    strLrsm = strLrsm + rz_videosl.ToString() + "个视频；";
                                if (rz_audiosl > 0)
                                    strLrsm = strLrsm + rz_audiosl.ToString() + "个录声音；";
                                if (!string.IsNullOrEmpty(strLrsm))
                                    rz_lrsm = rz_lrsm + "(共有" + strLrsm.TrimEnd('；') + ")";
                                if (string.IsNullOrEmpty(rzTxt_lr))
                                    rzTxt_lr = "本日志为纯媒体文件！";
                                // One preview medium is chosen in the order image, then video,
                                // then audio, based on which URL is set.
                                string mtlx = string.Empty;
                                string mtlj = string.Empty;
                                if (!string.IsNullOrEmpty(img_url))
                                {
                                    mtlx = "img";
                                    mtlj = img_url;
                                }
                                else if (!string.IsNullOrEmpty(video_url))
                                {
                                    mtlx = "video";
                                    mtlj = video_url;
                                }
                                else if (!string.IsNullOrEmpty(audio_url))
                                {
                                    mtlx = "audio";
                                    mtlj = audio_url;
                                }
                                o.Add("rz_jlr", rz_jlr);
                                o.Add("rz_txtsl", rztxt_sl);
                                o.Add("rz_txtlr", rzTxt_lr);
                                o.Add("rzsm", rz_lrsm);
                                o.Add("rz_imgsl", rz_imgsl);
                                o.Add("rz_imgurl", img_url);
                                o.Add("rz_videosl", rz_videosl);
                                o.Add("rz_videourl", video_url);
                                o.Add("rz_audiosl", rz_audiosl);
                                o.Add("rz_audiourl", audio_url);
                                o.Add("mtlx", mtlx);
                                o.Add("mtlj", mtlj);
                                o.Add("rz", jaMtUrls);
                                //对日期进行特殊处理
                                string rz_jcsj = o.Property("jcsj").Value.ToString();
                                if (rz_jcsj == System.DateTime.Now.ToString("yyyy-MM-dd"))
                                    rz_jcsj = "今天";
                                else
                                {
                                    if (rz_jcsj.Substring(0, 4) == System.DateTime.Now.Year.ToString())
                                        rz_jcsj = rz_jcsj.Substring(5, 5);
                                }
                                o.Property("jcsj").Value = rz_jcsj;
                            }

                        }
                    }
                    int count = 0;
                    // A single count row gives AllCount; several rows are counted directly; no
                    // rows leave count at 0.
                    if (ds.Tables[1].Rows.Count == 1)
                    {
                        count = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
                    }
                    else if (ds.Tables[1].Rows.Count > 1)
                    {
                        count = Convert.ToInt32(ds.Tables[1].Rows.Count);
                    }
                    // The returned index is how many rows the client will hold after this page.
                    // For index 20 and size 10: _index 21, 21/10 = 2, and 2*10 + 10 rows = 30. A
                    // size of 0 divides by zero here and lands in the catch.
                    int eindex = (_index / _size);
                    _index = eindex * _size + ds.Tables[0].Rows.Count;
                    JObject objData = new JObject();
                    objData.Add("count", count);
                    objData.Add("index", _index);
                    objData.Add("list", strjson);
                    _json.Append(JsonHelper.SerializeObject(objData));
                    strCode = "200";
                    // Assignment rather than append drops any earlier text in strMsg.
                    strMsg = "数据获取成功";
                }
                else
                {
                }
            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));

        }
        public string getCzdaCatalog()
        {
            try
            {
                string userid = Context.Request["userid"];
                string appid = Context.Request["appid"];
                string etid = Context.Request["etid"];
                // This reads app_ip, while getCzdaList reads appip, so clients must send the key
                // each method expects.
                string app_ip = Context.Request["app_ip"];
                string model = Context.Request["model"];
                if (string.IsNullOrEmpty(appid))
                    strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(app_ip))
                    strMsg += "app-ip地址不能为空；";
                if (string.IsNullOrEmpty(strMsg))
                {
                    string strWhere = " and ( etid=''" + EscapeSqlLiteral(EscapeSqlLiteral(appid)) + "''";
                    if (!string.IsNullOrEmpty(etid))
                        strWhere += " or etid=''" + EscapeSqlLiteral(EscapeSqlLiteral(etid)) + "''";
                    strWhere += " )";
                    string strFields = " dyb,jclb,lbmc,etid,sjid,jcsj,yl,nl,sznl,jcys,jcz,jl   ";
                    string strDbzh = DbHelper._DataBaseEtbj + ".dbo.vw_et_czda ";
                    // The fixed range 1 to 100000 returns the whole catalog in one response,
                    // without paging or log enrichment.
                    _index = 1;
                    _eindex = 100000;
                    DataTable dt = JImportData.JGetDataSet("sjid", strDbzh, strFields, _index, _eindex, "jcsj", "desc", strWhere).Tables[0];
                    dt.Dispose();
                    string strrzlb = JString.DataTableToJson(dt);
                    _json.Append(strrzlb);
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                }
            }
            catch (System.Exception e)
            {
                strMsg += e.Message;
            }
            // The JSON from DataTableToJson is wrapped in brackets here, so the client receives an
            // array.
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");

        }
        #endregion

    }
}

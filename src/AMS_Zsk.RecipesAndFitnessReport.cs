/*
 * Serves the knowledge-base requests for healthy recipes and for a child fitness test report. Each
 * public method returns the text that JString.CallBackCode builds from the shared strCode, strMsg
 * and _json members. Recipe save reads a JSON body holding a main record and two detail arrays,
 * then validates it and checks the operator. It then runs one batch of insert or update statements
 * through DbHelper.ExecuteSqlTran. Audit and reject take semicolon-separated recipe ids, run one
 * update per id as a single batch, and read the updated rows back as JSON. The fitness report
 * loads one test record and its eight item scores and composes text from helper methods, and later
 * steps run only while strMsg is still empty.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using HtmlAgilityPack;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using db;
using dbsql;
using eroStandComm;
using System.Linq;
using JGeneral;
using JDBGeneral;
namespace AppMobile
{
    /// <summary>
    /// 知识库接口处理
    /// </summary>
    #region
    public partial class AMS_Zsk
    {
        /// <summary>
        /// 健康食谱保存功能
        /// 新增与修改合并
        /// </summary>
        /// <returns></returns>
        public string SsspSaveOne()
        {
            // Any exception is caught below and its message appended to strMsg. For example, if
            // the body has no "czyid" key, ojson["czyid"] is null and calling ToString on it
            // throws.
            try
            {
                // The request body text is expected to be one JSON object holding the operator
                // fields plus oSp (recipe), oSw (ingredients) and oPr (cooking steps).
                string jsonresult = BodyInfoLoad(Context.Request);
                JObject ojson = JsonHelper.DeserializeJsonToObject<JObject>(jsonresult);
                #region 必填验证
                // These stay null when the identity check fails, so the three emptiness checks
                // below also add their messages in that case.
                JObject mSp = null;
                JArray mSw = null;
                JArray mPr = null;
              
                string czyid = string.Empty;
                string czyxm = string.Empty;
                string czymm = string.Empty;
                string dwid = string.Empty;
                // dwid is not part of this required check. It is read only in the else branch and
                // can be empty.
                if (string.IsNullOrEmpty(ojson["czyid"].ToString()) || string.IsNullOrEmpty(ojson["czyxm"].ToString()) || string.IsNullOrEmpty(ojson["czymm"].ToString()))
                {
                    strMsg += "操作员身份不能为空";
                }
                else
                {
                    czyid= ojson["czyid"].ToString();
                    czyxm = ojson["czyxm"].ToString();
                    czymm = ojson["czymm"].ToString();
                    dwid = ojson["dwid"].ToString();
                    // Each part is turned back into text and parsed again. A nested object or
                    // array therefore works, and so does a string that contains JSON. Parse throws
                    // if oSp is not an object or oSw/oPr are not arrays.
                    mSp = JObject.Parse(ojson["oSp"].ToString());
                    mSw = JArray.Parse(ojson["oSw"].ToString());
                    mPr = JArray.Parse(ojson["oPr"].ToString());
                }
                if ( mSp == null)
                    strMsg += "食谱记录不能为空！";
                if (mSw == null || mSw.Count == 0)
                    strMsg += "食物构成不能为空！";
                if (mPr == null || mPr.Count == 0)
                    strMsg += "烹饪方法不能为空！";
                // The field checks run only when all three parts exist and are non-empty, so mSp,
                // mSw and mPr are not null inside this block.
                if (string.IsNullOrEmpty(strMsg)) 
                {
                    //主表验证
                    if (string.IsNullOrEmpty(mSp["rqid"].ToString()))
                        strMsg += "适宜人群不能为空！";
                    if (string.IsNullOrEmpty(mSp["mc"].ToString()))
                        strMsg += "名称不能为空！";
                    if (string.IsNullOrEmpty(mSp["ts"].ToString()))
                        strMsg += "食谱提示不能为空！";
                    if (string.IsNullOrEmpty(mSp["sm"].ToString()))
                        strMsg += "食谱说明（简介）不能为空！";
                    if (string.IsNullOrEmpty(mSp["zy"].ToString()))
                        strMsg += "食谱与烹饪特别说明（注意）事项！";
                    if (string.IsNullOrEmpty(mSp["cover_img"].ToString()))
                        strMsg += "封面图片不能为空！";
                    if (string.IsNullOrEmpty(mSp["sc"].ToString()))
                        strMsg += "烹饪时长不能为空！";
                    // Each array element is cast to JObject, so a non-object element throws.
                    // Messages repeat per item: two ingredients missing sx add that message twice.
                    foreach (JObject pt in mSw)
                    {
                        if (string.IsNullOrEmpty(pt["sx"].ToString()))
                            strMsg += "食材顺序不能为空！";
                        if (string.IsNullOrEmpty(pt["mc"].ToString()))
                            strMsg += "食材名称不能为空！";
                        // The quantity check passes if either sl or sl_mx is filled; it fails only
                        // when both are empty.
                        if (string.IsNullOrEmpty(pt["sl"].ToString()) && string.IsNullOrEmpty(pt["sl_mx"].ToString()))
                            strMsg += "食材数量不能为空！";
                    }
                    foreach (JObject iz in mPr)
                    {
                        if (string.IsNullOrEmpty(iz["sx"].ToString()))
                            strMsg += "烹饪步骤顺序不能为空！";
                        if (string.IsNullOrEmpty(iz["lb"].ToString()))
                            strMsg += "烹饪内容类别不能为空！";
                        if (string.IsNullOrEmpty(iz["lr"].ToString()))
                            strMsg += "烹饪内容不能为空！";
                    }
                }
                #endregion
                // The operator is checked only after every field check has passed, so an invalid
                // body never reaches CheckOperator.
                if (string.IsNullOrEmpty(strMsg) && !CheckOperator(czyid, czymm))
                    strMsg += "操作员身份验证失败！";
                if (string.IsNullOrEmpty(strMsg))
                {
                    bool isNew = false;//是否新增
                    sj_ss_sp spModel = null;
                    string PkId = string.Empty;//spid
                    // One timestamp is shared by the recipe and all new detail rows, so their
                    // creation times match exactly.
                    DateTime now = DateTime.Now;//统一时间
                    // A blank spid means a new recipe. A non-blank spid that loads no row is also
                    // treated as new and gets a freshly generated id, so the client's spid is not
                    // kept.
                    if (string.IsNullOrEmpty(mSp["spid"].ToString()))
                    {
                        isNew = true;//没有获取到数据包中的 自增id，表示为空 新增
                        spModel = new db.sj_ss_sp();
                        PkId = JImportData.GetTableid(czyid);
                    }
                    else
                    {
                        spModel = dbsql.Sjsssp.GetModel(mSp["spid"].ToString());
                        if (spModel == null)//没有获取到当前编号的实体，表示新增
                        {
                            isNew = true;
                            spModel = new db.sj_ss_sp();
                            PkId = JImportData.GetTableid(czyid);
                        }
                        else
                        {
                             // For an existing recipe PkId keeps the stored id, so the response
                             // reports the same spid the client sent.
                             PkId = spModel.spid;
                        }
                    }
                    #region 主表操作 
                    // The JSON values are applied before the fixed assignments below, so for a new
                    // recipe the generated id, creation time, operator name, zt = 0 and dwid take
                    // precedence over anything of the same name in oSp.
                    DJson.setModelvalue(mSp, spModel);
                    if (isNew)
                    {
                        spModel.spid = PkId;//食谱编号
                        spModel.cjrq = now;//创建时间
                        spModel.cjczyxm = czyxm;//发布人员姓名（操作员 姓名）
                        spModel.zt = 0;
                        spModel.dwid = dwid;
                    }
                    else if (spModel.bh)//是否为驳回修改过,修改过的置为1
                        spModel.bhxg = true;
                    spModel.bh = false;
                    #endregion
                    #region 批量提交
                    // All statements are joined with ";" into one string and handed to a single
                    // ExecuteSqlTran call, so the recipe and its details are written together.
                    StringBuilder sbsql = new StringBuilder();
                    //主表 
                    if (isNew)
                        sbsql.Append(dbsql.Sjsssp.AddSqlForValue(spModel)).Append(";");
                    else
                        sbsql.Append(dbsql.Sjsssp.UpdateSqlForValue(spModel)).Append(";");

                    #region 明细
                    #region 食物构成明细
                    // xh is the 1-based position of the item in the array, not its sx value, and
                    // it only matters for new rows.
                    int xh = 0;//询号，自添加自增为美谱编号前3位 “美谱编号+xh” 
                    bool IsAddM1 = false;//是否添加【默认为否（直接使用）】
                    foreach (JObject dt in mSw)
                    {
                        xh = xh + 1;
                        IsAddM1 = true;//新增
                        sj_ss_sp_sw model = null;
                        // A detail is updated only when its mxid both exists and loads. Otherwise
                        // a new row is built, even when the client supplied an mxid.
                        if (!dbsql.Sjssspsw.Exists(dt["mxid"].ToString()))
                            model = new sj_ss_sp_sw();
                        else
                        {
                          model = dbsql.Sjssspsw.GetModel(dt["mxid"].ToString());
                            if (model == null)
                                model = new sj_ss_sp_sw();
                            else
                                IsAddM1 = false;
                        }
                        DJson.setModelvalue(dt, model);
                        if (IsAddM1)
                        {
                            // New detail ids are the recipe id plus a zero-padded position. With
                            // spid "A12" the second ingredient gets "A12002"; a position past 999
                            // gives four digits, since PadLeft only pads.
                            model.mxid = spModel.spid + xh.ToString().PadLeft(3, '0');
                            // An existing detail row keeps its loaded mxid, spid, cjrq and zt,
                            // apart from what setModelvalue copied from the JSON.
                            model.spid = spModel.spid;
                            model.cjrq = now;
                            model.zt = 0;
                        }
                        if (IsAddM1)
                            sbsql.Append(dbsql.Sjssspsw.AddSqlForValue(model)).Append(";");
                        else
                            sbsql.Append(dbsql.Sjssspsw.UpdateSqlForValue(model)).Append(";");
                    }
                    #endregion
                    #region 烹饪方法明细
                    // The counter restarts so cooking steps are numbered from 001 on their own.
                    // The same suffix can therefore occur in both detail tables.
                    xh = 0;//询号，自添加自增为美谱编号前3位 “美谱编号+xh” 
                    bool IsAddM2 = false;//是否添加【默认为否（直接使用）】
                    foreach (JObject dt in mPr)
                    {
                        xh = xh + 1;
                        IsAddM2 = true;//新增
                        sj_ss_sp_pr model = null;
                        if (!dbsql.Sjsssppr.Exists(dt["mxid"].ToString()))
                            model = new sj_ss_sp_pr();
                        else
                        {
                            model = dbsql.Sjsssppr.GetModel(dt["mxid"].ToString());
                            if (model == null)
                                model = new sj_ss_sp_pr();
                            else
                                IsAddM2 = false;
                        }
                        DJson.setModelvalue(dt, model);
                        if (IsAddM2)
                        {
                            model.mxid = spModel.spid + xh.ToString().PadLeft(3, '0');
                            model.spid = spModel.spid;
                            model.cjrq = now;
                            model.zt = 0;
                        }
                        if (IsAddM2)
                            sbsql.Append(dbsql.Sjsssppr.AddSqlForValue(model)).Append(";");
                        else
                            sbsql.Append(dbsql.Sjsssppr.UpdateSqlForValue(model)).Append(";");
                    }
                    #endregion
                    
                    #endregion
                    #endregion
                    #region 批量提交
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        string terr = string.Empty;
                        if (!string.IsNullOrEmpty(sbsql.ToString()))
                        {
                          
                            // If the transaction reports success, the response data is {"spid":
                            // PkId}. On failure, code "300" is returned with the error text from
                            // terr appended to strMsg.
                            if (DbHelper.ExecuteSqlTran(sbsql.ToString(), ref terr))
                            {
                                strCode = "200";
                                strMsg += "ok";
                                JObject o = new JObject();
                                o.Add("spid", PkId);
                            
                                _json.Append(JsonHelper.SerializeObject(o));
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += terr;
                            }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要提交的数据";
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // strCode is not changed here, so an exception returns whatever code was set
                // before it.
                strMsg += ex.Message;
            }
            // TrimEnd removes any trailing commas from the accumulated _json text before it is
            // wrapped in the reply.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 健康食谱审核
        /// </summary>
        /// <returns></returns>
        public string SsspAudiBatch()
        {
            try
            {
                // HttpRequest's indexer looks these names up in the query string, form, cookies
                // and server variables, so they can come from GET or POST.
                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string czymm = Context.Request["czymm"];
                string spids = Context.Request["spid"];
                if (string.IsNullOrEmpty(czyid))
                    strMsg += "操作员身份不有为宽 ；";
                if (string.IsNullOrEmpty(czyxm))
                    strMsg += "操作员姓名不能为空；";
                if (string.IsNullOrEmpty(czymm))
                    strMsg += "操作员密码；";
                if (string.IsNullOrEmpty(spids))
                    strMsg += "审核文章不能为空；";
                // The operator is verified only when all four parameters are present.
                if (string.IsNullOrEmpty(strMsg) && !CheckOperator(czyid, czymm))
                    strMsg += "操作员身份验证失败；";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Single quotes are doubled because these values are placed inside quoted SQL
                    // string literals below.
                    czyid = czyid.Replace("'", "''");
                    czyxm = czyxm.Replace("'", "''");
                    DateTime dtime = System.DateTime.Now;
                    // The time is written as text with a colon before the two-digit fraction of a
                    // second.
                    string sj = dtime.ToString("yyyy-MM-dd HH:mm:ss:ff");
                    // Ids are separated by ";". With "a; b;" the parts are "a", " b" and "".
                    // Spaces are trimmed and empty parts skipped, leaving a and b.
                    string[] zss = spids.Split(';');
                    StringBuilder sql = new StringBuilder();
                    string sqlwhere = string.Empty;
                    foreach (string zsid in zss)
                    {
                        string zsid1 = zsid.TrimEnd(' ').TrimStart(' ');
                        if (!string.IsNullOrEmpty(zsid1))
                        {
                            // sqlwhere grows as "spid='a' or spid='b' or ", and the trailing "or "
                            // is removed when the final WHERE clause is built.
                            sqlwhere += " spid='" + zsid1.Replace("'", "''") + "' or ";

                            // Approval sets sh = 1, records the time and operator, and clears both
                            // bh and bhxg.
                            sql.Append(" update "+DbHelper._DataBaseZsk+ ".dbo.sj_ss_sp set sh=1,shsj='" + sj + "',shczyid='" + czyid + "',shczyxm='" + czyxm + "',bh=0,bhxg=0 where spid='" + zsid1.Replace("'", "''") + "' ").Append("; ");
                        }
                    }
                    if (zss.Count() > 0)
                    {
                        string tmsg = string.Empty;
                        // If every id part was blank, no statements were built and the reply is
                        // code "200" with a "nothing to audit" message.
                        if (!string.IsNullOrEmpty(sql.ToString()))
                        {
                            if (DbHelper.ExecuteSqlTran(sql.ToString(), ref tmsg))
                            {
                                // fbsj uses CONVERT style 23, which gives yyyy-mm-dd. gl joins gl
                                // and ts with a comma when gl is non-blank, and is ts alone
                                // otherwise.
                                string cl = " sp.spid,dwdm.mc as fbr,sp.fbr_xm,convert(varchar(10),sp.cjrq,23) as fbsj,cover_img,sh,bh,bhsm,bhxg,sp.mc as bt,case when isnull(sp.gl,'')<>'' then sp.gl+','+isnull(sp.ts,'') else ts end as gl,sp.sm ";
                                cl += ",null as fbr_logo ";
                                // ydl and zan count reading and rating rows for the recipe,
                                // limited to rows whose bk starts with "ss".
                                cl += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=sp.spid and left(isnull(bk,''),2)='ss'  ) as ydl";
                                cl += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=sp.spid and left(isnull(bk,''),2)='ss' ) as zan";
                                cl += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";
                                string cf1 = DbHelper._DataBaseZsk + ".dbo.sj_ss_sp sp ";
                                cf1 += " left join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on sp.fbrid=dwdm.dwid  ";
                                cf1 += " left join ";
                                cf1 += " ( ";
                                // ROW_NUMBER keeps, for each user and item, the row with the
                                // highest pj. The join does not filter by user, so a recipe rated
                                // by several users returns one row per such user.
                                cf1 += " select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''), 2) = 'ss'";
                                cf1 += " ) zspj on sp.spid = zspj.zsid and id = 1 ";
                                string sql1 = "select " + cl + " from " + cf1;
                                // Only rows with zt = 0 whose spid is in the submitted list are
                                // returned. Removing 3 characters drops the final "or " and leaves
                                // a trailing space.
                                sqlwhere = " where sp.zt=0 and (" + sqlwhere.Substring(0, sqlwhere.Length - 3) + ")";
                                DataTable dt = DbHelper.Query(sql1 + sqlwhere).Tables[0];
                                // The returned rows are the updated recipes in list form, so the
                                // caller can refresh its display from this reply.
                                _json.Append(JsonHelper.SerializeObject(dt));
                                dt.Dispose();
                                strCode = "200";
                                strMsg += "审核成功";
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += tmsg;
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
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 健康食谱批量驳回
        /// </summary>
        /// <returns></returns>
        public string SsspTurndownBatch()
        {
            try
            {
                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string czymm = Context.Request["czymm"];
                string spids = Context.Request["spid"];
                // Reject also requires bhsm, the reason text. It is written to the bhsm column
                // after its quotes are doubled.
                string bhsm = Context.Request["bhsm"];
                if (string.IsNullOrEmpty(czyid))
                    strMsg += "操作员身份不有为宽 !";
                if (string.IsNullOrEmpty(czyxm))
                    strMsg += "操作员姓名不能为空!";
                if (string.IsNullOrEmpty(czymm))
                    strMsg += "操作员密码!";
                if (string.IsNullOrEmpty(spids))
                    strMsg += "审核文章不能为空!";
                if (string.IsNullOrEmpty(bhsm))
                    strMsg += "驳回说明不能为空!";
                if (string.IsNullOrEmpty(strMsg) && !CheckOperator(czyid, czymm))
                    strMsg += "操作员身份验证失败!";
                if (string.IsNullOrEmpty(strMsg))
                {
                    czyid = czyid.Replace("'", "''");
                    czyxm = czyxm.Replace("'", "''");
                    bhsm = bhsm.Replace("'", "''");
                    DateTime dtime = System.DateTime.Now;
                    string sj = dtime.ToString("yyyy-MM-dd HH:mm:ss:ff");
                    string[] zss = spids.Split(';');
                    StringBuilder sql = new StringBuilder();
                    string sqlwhere = string.Empty;
                    foreach (string zsid in zss)
                    {
                        string zsid1 = zsid.TrimEnd(' ').TrimStart(' ');
                        if (!string.IsNullOrEmpty(zsid1))
                        {
                            sqlwhere += " spid='" + zsid1.Replace("'", "''") + "' or ";
                            // Rejection sets bh = 1, resets sh to 0 and bhxg to 0, and records the
                            // time, operator and reason. A later save then turns bh into bhxg =
                            // true.
                            sql.Append(" update " + DbHelper._DataBaseZsk + ".dbo.sj_ss_sp set bh=1,bhsj='" + sj + "',bhczyid='" + czyid + "',bhczyxm='" + czyxm + "',bhsm='" + bhsm + "',sh=0,bhxg=0 where spid='" + zsid1.Replace("'", "''") + "' ").Append("; ");
                        }
                    }
                    if (zss.Count() > 0)
                    {
                        string tmsg = string.Empty;
                        if (!string.IsNullOrEmpty(sql.ToString()))
                        {
                            // On success the same column set as in audit is queried, so the client
                            // gets identical row shapes from both calls.
                            if (DbHelper.ExecuteSqlTran(sql.ToString(), ref tmsg))
                            {
                                string cl = " sp.spid,dwdm.mc as fbr,sp.fbr_xm,convert(varchar(10),sp.cjrq,23) as fbsj,cover_img,sh,bh,bhsm,bhxg,sp.mc as bt,case when isnull(sp.gl,'')<>'' then sp.gl+','+isnull(sp.ts,'') else ts end as gl,sp.sm ";
                                cl += ",null as fbr_logo ";
                                cl += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=sp.spid and left(isnull(bk,''),2)='ss'  ) as ydl";
                                cl += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=sp.spid and left(isnull(bk,''),2)='ss' ) as zan";
                                cl += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";
                                string cf1 = DbHelper._DataBaseZsk + ".dbo.sj_ss_sp sp ";
                                cf1 += " left join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on sp.fbrid=dwdm.dwid  ";
                                cf1 += " left join ";
                                cf1 += " ( ";
                                cf1 += " select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''), 2) = 'ss'";
                                cf1 += " ) zspj on sp.spid = zspj.zsid and id = 1 ";
                                string sql1 = "select " + cl + " from " + cf1;
                                sqlwhere = " where sp.zt=0 and (" + sqlwhere.Substring(0, sqlwhere.Length - 3) + ")";
                                DataTable dt = DbHelper.Query(sql1 + sqlwhere).Tables[0];
                                _json.Append(JsonHelper.SerializeObject(dt));
                                dt.Dispose();
                                strCode = "200";
                                strMsg += "驳回成功";
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += tmsg;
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
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 体质测评报告
        /// </summary>
        /// <returns></returns>
        public string getTzcpbg()
        {
            try
            {
                string userid = Context.Request["userid"];
                string appid = Context.Request["appid"];
                string appip = Context.Request["appip"];
                string sjid = Context.Request["sjid"]; //指定body数据id（检查编码）
                // appid, appip and sjid are required. userid is read but not checked.
                if (string.IsNullOrEmpty(appid))
                    strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(appip))
                    strMsg += "App ip不能为空；";
                if (string.IsNullOrEmpty(sjid))
                    strMsg += "指定检查数据不能为空;";
                if (string.IsNullOrEmpty(strMsg))
                {
                    #region
                    sjid = sjid.Replace("'", "''");
                    // Loads the single test record whose jcid equals sjid from the database named
                    // by DbHelper._DataBaseEtbj.
                    string CmdText = "select jcid,etid,nf,jj,xq,yeymc,bjmc,CONVERT(varchar(10),jcsj,23) as jcsj,xm,xb,jcnl,yl,nl,sznl,tyhd,xzb,stzk,xl,sc,sc_pf,sc_pj,tz,tz_pf,tz_pj,pzh_jjxp,pzh_sb,pzh_fb,sz_sjt,sz_zwtqq,sz_ldty,sz_wqzy,sz_zfp,sz_phm_fs,sz_phm,sz_sjt_pf,sz_sjt_pj,sz_zwtqq_pf,sz_zwtqq_pj,sz_ldty_pf,sz_ldty_pj,sz_wqzy_pf,sz_wqzy_pj,sz_zfp_pf,sz_zfp_pj,sz_phm_pf,sz_phm_pj,jcwb,zpf,zpj,jcdwmc,jcys_zj,zdyj from " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc where jcid='" + sjid + "'";
                    DataTable etdt = DbHelper.Query(CmdText).Tables[0];
                    etdt.Dispose();
                    if (etdt.Rows.Count == 0)
                    {
                        // Assignment here replaces strMsg rather than appending, so only this
                        // message is returned.
                        strMsg = "没有找到对应的体质测评检查记录！";
                    }
                    else
                    {
                        #region
                        // panduan tracks whether all eight measured values are present. panduanpf
                        // tracks whether all eight score (_pf) columns are present, and only
                        // panduanpf decides which report text is produced.
                        bool panduan = true;//检查项目是否评价完毕
                        bool panduanpf = true;//检查项目是否已经评分
                        // jcxmlen counts measured values present. With sz_phm null it ends at 7,
                        // so panduan becomes false through both the direct check and the count
                        // below.
                        int jcxmlen = 0;
                        if (etdt.Rows[0]["sc"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sc_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["tz"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["tz_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_sjt"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_sjt_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_zwtqq"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_zwtqq_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_ldty"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_ldty_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_wqzy"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_wqzy_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_zfp"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_zfp_pf"] is DBNull)
                            panduanpf = false;
                        if (etdt.Rows[0]["sz_phm"] is DBNull)
                            panduan = false;
                        else
                            jcxmlen++;
                        if (etdt.Rows[0]["sz_phm_pf"] is DBNull)
                            panduanpf = false;
                        // The whole record is passed back unchanged as jcjg.
                        JArray jcjg = JArray.Parse(JGeneral.JsonHelper.SerializeObject(etdt));
                        if (jcxmlen < 8)
                            panduan = false;
                        #endregion

                        #region 检查评分
                        StringBuilder ssql = new StringBuilder();
                        // Each SELECT returns constant columns from every table row, and UNION
                        // removes duplicates, so the result is one row per item as long as the
                        // table has at least one row.
                        ssql.Append("    select 1 as x,'身高' as x_mc,3 as jg,4 as lh,5 as yx  from " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" union select 2 as x,'体重' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 3 as x,'折返跑' as x_mc,3 as jg,4 as lh,5 as yx from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 4 as x,'立定跳远' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 5 as x,'平衡木' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 6 as x,'双脚跳' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 7 as x,'网球掷远' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        ssql.Append(" union select 8 as x,'体前倾' as x_mc,3 as jg,4 as lh,5 as yx  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc");
                        DataTable bgjgdt = DbHelper.Query(ssql.ToString()).Tables[0];
                        bgjgdt.Dispose();
                        JArray jglb = JArray.Parse(JGeneral.JsonHelper.SerializeObject(bgjgdt));
                        #endregion
                        #region 得分
                        ssql.Clear();
                        // Scores for this record, one row per item, sorted by y ascending so the
                        // lowest scores come first. Rows 0 to 2 are used below as the three
                        // weakest items.
                        ssql.Append("  select 1 as x,'身高' as x_mc,sc_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 2 as x,'体重' as x_mc,tz_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append("     where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 3 as x,'折返跑' as  x_mc,sz_zfp_pf as y from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" 	where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 4 as x,'立定跳远' as x_mc,sz_ldty_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" 	where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 5 as x,'平衡木' as x_mc,sz_phm_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 6 as x,'双脚跳' as x_mc,sz_sjt_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 7 as x,'网球掷远' as x_mc,sz_wqzy_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" where  jcid='" + sjid + "' ");
                        ssql.Append(" union select 8 as x,'体前倾' as x_mc,sz_zwtqq_pf as y  from  " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc ");
                        ssql.Append(" where  jcid='" + sjid + "' ");
                        ssql.Append(" order by y ");
                        DataTable zpgjcjgdt = DbHelper.Query(ssql.ToString()).Tables[0];
                        zpgjcjgdt.Dispose();
                        JArray df = JArray.Parse(JGeneral.JsonHelper.SerializeObject(zpgjcjgdt));
                        #endregion
                        #region 评价意见
                        JObject jcpgrus = new JObject();

                        // The stored procedure is called with the child's etid, the fixed category
                        // 'jtet_tzcp' and the record id. Its rows are returned as myddc.
                        string CmdText2 = "exec " + DbHelper._DataBaseEtbj + ".dbo.eap_etjkfw_myddc '" + etdt.Rows[0]["etid"].ToString() + "','jtet_tzcp','" + sjid + "'";
                        DataTable dt2 = DbHelper.Query(CmdText2).Tables[0];
                        JArray myddcjl = JArray.Parse(JGeneral.JsonHelper.SerializeObject(dt2));
                        dt2.Dispose();
                        jcpgrus.Add("myddc", myddcjl);
                        jcpgrus.Add("jcjg", jcjg);
                        jcpgrus.Add("jcpf", df);
                        string zhpj = string.Empty;
                        string zdgz = string.Empty;
                        string ydcf = string.Empty;
                        // The text report is built only when every item score is present;
                        // otherwise the three fixed messages below are used.
                        if (panduanpf)//评分完毕
                        {
                            //综合评价
                            zhpj = "  你的综合评分为【";
                            // zpf and zpj are inserted only when non-null, so a missing total
                            // leaves the brackets empty.
                            if (!(etdt.Rows[0]["zpf"] is DBNull))
                                zhpj += etdt.Rows[0]["zpf"].ToString();
                            zhpj += "】分，根据国民体质学龄前儿童组（3—6岁）测定标准，你的综合评级为【";
                            if (!(etdt.Rows[0]["zpj"] is DBNull))
                                zhpj += etdt.Rows[0]["zpj"];
                            zhpj += "】。";
                            List<string> lylist = new List<string>();
                            List<string> hlist = new List<string>();
                            List<string> jglist = new List<string>();
                            // tzcp_get_flpj is called with levels 5, 4 and 3 on the score table.
                            // The jglist entries go into the low-score sentence, and lylist plus
                            // hlist go into the high-score sentence.
                            tzcp_get_flpj("x_mc", "y", 5, zpgjcjgdt, lylist);
                            tzcp_get_flpj("x_mc", "y", 4, zpgjcjgdt, hlist);
                            tzcp_get_flpj("x_mc", "y", 3, zpgjcjgdt, jglist);
                            string jcxms = string.Empty;
                            if (jglist.Count > 0)
                            {
                                zhpj += "尤其值得关注是【";
                                // Names are joined with "、", so ["体重","平衡木"] becomes "体重、平衡木".
                                foreach(string jgjcjb in jglist)
                                {
                                    if (string.IsNullOrEmpty(jcxms))
                                        jcxms = jgjcjb;
                                    else
                                        jcxms = jcxms + "、" + jgjcjb;
                                }
                                zhpj = zhpj + jcxms + "】项目评分较低，处于不及格状态，应引起你的重视。";
                            }
                                
                            if (lylist.Count > 0 || hlist.Count > 0)
                            {
                                // jcxms is reset so the high-score list does not include the
                                // low-score names. lylist entries come first, then hlist.
                                jcxms = string.Empty;
                                foreach (string ylylb in lylist)
                                {
                                    if (string.IsNullOrEmpty(jcxms))
                                        jcxms = ylylb;
                                    else
                                        jcxms = jcxms + "、" + ylylb;
                                }
                                foreach (string hylb in hlist)
                                {
                                    if (string.IsNullOrEmpty(jcxms))
                                        jcxms = hylb;
                                    else
                                        jcxms = jcxms + "、" + hylb;
                                }
                                zhpj = zhpj + "同时，你的【" + jcxms + "】项目得分较高，处于优良状态，希望继续保持。";
                            }
                            // The suggested main exercise direction comes from tzcp_get_maindlfx
                            // over the item-name column of the score table.
                            zhpj = zhpj + "根据你的体质状况，我们建议你采用以【" + tzcp_get_maindlfx(zpgjcjgdt, "x_mc") + "】为主的锻炼方案，通过适度的锻炼，达到增强体质、促进健康水平的目的。";
                            //重点关注
                            zdgz = string.Empty;
                            string szdlguanzhu = string.Empty;
                            string sfzulguanzhu = string.Empty;
                            string dilguanzhu = string.Empty;
                            // Because the score table is sorted ascending, these three rows are
                            // the three lowest-scoring items. Their texts are concatenated in that
                            // order into zdgz.
                            szdlguanzhu=tzcp_getonepjy(etdt, zpgjcjgdt.Rows[0]);
                            zdgz += szdlguanzhu;
                            sfzulguanzhu= tzcp_getonepjy(etdt, zpgjcjgdt.Rows[1]);
                            zdgz += sfzulguanzhu;
                            dilguanzhu = tzcp_getonepjy(etdt, zpgjcjgdt.Rows[2]);
                            zdgz += dilguanzhu;
                            //运动处方
                            ydcf = string.Empty;
                            string ydcfcs = string.Empty;
                            // Each of five category codes fetches up to two random plans. A
                            // category heading is added only when the helper returns text, and
                            // each plan line already ends in a newline.
                            ydcfcs= tzcp_get_ydcfforfx("szll");
                            if (!string.IsNullOrEmpty(ydcfcs))
                                ydcf = ydcf + "上肢力量练习" + Environment.NewLine + ydcfcs;
                            ydcfcs = string.Empty;
                            ydcfcs = tzcp_get_ydcfforfx("ybll");
                            if (!string.IsNullOrEmpty(ydcfcs))
                                ydcf = ydcf + "腰部力量练习" + Environment.NewLine + ydcfcs;
                            ydcfcs = string.Empty;
                            ydcfcs = tzcp_get_ydcfforfx("xtx");
                            if (!string.IsNullOrEmpty(ydcfcs))
                                ydcf = ydcf + "协调性练习" + Environment.NewLine + ydcfcs;
                            ydcfcs = string.Empty;
                            ydcfcs = tzcp_get_ydcfforfx("fynl");
                            if (!string.IsNullOrEmpty(ydcfcs))
                                ydcf = ydcf + "反应能力练习" + Environment.NewLine + ydcfcs;
                            ydcfcs = string.Empty;
                            ydcfcs = tzcp_get_ydcfforfx("phx");
                            if (!string.IsNullOrEmpty(ydcfcs))
                                ydcf = ydcf + "平衡性练习" + Environment.NewLine + ydcfcs;
                        }
                        else
                        {
                            zhpj = "检查项目没有评价完毕，不能进行综合评价";
                            zdgz = "检查项目没有评价完毕，无法给出重点关注";
                            ydcf = "检查项目没有评价完毕，无法给出运动处方";
                        }
                        jcpgrus.Add("zhpj", zhpj);
                        jcpgrus.Add("zdgz", zdgz);
                        jcpgrus.Add("ydcf", ydcf);
                        // The result object has keys myddc, jcjg, jcpf, zhpj, zdgz and ydcf,
                        // serialized once into _json.
                        _json.Append(JGeneral.JsonHelper.SerializeObject(jcpgrus));
                        #endregion
                        strCode = "200";
                        strMsg = "数据获取成功";
                    }
                    #endregion
                }
                else
                {
                    // On validation failure resultMsg gets the same text as strMsg.
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
                // resultMsg mirrors strMsg here too, including the exception message.
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 体质测评建议
        /// </summary>
        /// <param name="lbdm"></param>
        /// <returns></returns>
        private string tzcp_get_ydcfforfx(string lbdm)
        {
            string ydcfms = "";
            // Selects every plan row for one category code. Callers pass fixed codes such as
            // "szll" and "phx".
            string sqlstr = "select * from  " + DbHelper._DataBaseEtbj + ".dbo.dm_jtet_tzlxfa where lbdm='" + lbdm + "'";
            DataTable dt = DbHelper.Query(sqlstr).Tables[0];
            dt.Dispose();
            List<int> lxs = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                // lxs collects every faxh value of the category so plans can be drawn by number.
                lxs.Add(Convert.ToInt32(dr["faxh"]));
            }
            // A new Random is created on each call, and both draws below use it.
            Random rd = new Random();
            // Next(0, Count) gives an index from 0 to Count - 1, so any plan in the list can be
            // picked.
            int wz = rd.Next(0, lxs.Count);
            int fazz = lxs[wz];
            // DataTable.Select filters the loaded rows by faxh in memory, and only the first match
            // is used.
            DataRow[] farows = dt.Select("faxh=" + fazz.ToString());
            if (farows.Length > 0)
                ydcfms = "  【" + farows[0]["famc"].ToString() + "】：" + farows[0]["fa"].ToString() + Environment.NewLine;
            // Removing the first pick means the second draw comes from the rest. With faxh {1,2,3}
            // and 2 drawn first, the second pick is 1 or 3.
            lxs.Remove(fazz);
            wz = rd.Next(0, lxs.Count);
            fazz = lxs[wz];
            DataRow[] farows1 = dt.Select("faxh=" + fazz.ToString());
            if (farows1.Length > 0)
                ydcfms = ydcfms + "  【" + farows1[0]["famc"].ToString() + "】：" + farows1[0]["fa"].ToString() + Environment.NewLine;
            return ydcfms;
        }
        /// <summary>
        /// 删除一个值后，后边的元素自动向前移一位
        /// </summary>
        /// <param name="A">数组名</param>
        /// <param name="index">要操作的元素下标</param>
        /// <param name="Count">删除个数</param>
        private void DynArrayDelete(int[] A, int index, int Count)
        {
            // Copies A[i + Count] into A[i] for i from index up to index + Count - 2, leaving the
            // array length unchanged. With length 6, index 1 and Count 3: A[1] = A[4] and A[2] =
            // A[5].
            for (int i = index; i < (index + Count - 1); i++)
            {
                // The loop stops as soon as i + Count passes the last index A.Length - 1, so it
                // never reads past the end of the array.
                if (i + Count > A.Length - 1)
                    return;
                A[i] = A[i + Count];
            }
        }
    }
    #endregion
}

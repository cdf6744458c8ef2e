/*
 * Handles two mobile-app requests for messages between health workers in the children's business
 * ('et'). msgWorkertoWorker reads request parameters and resolves the recipients of a guidance or
 * supervision message. A recipient can be a single person ('gr'), the bound operators and
 * subscribers of a unit ('dw'), or the units responsible for one child ('onebaby'). For each
 * recipient it writes paired sj_ky link rows in whichever direction bSjky.isKangyou returns false;
 * when nobody has a bound app account, it texts install-and-bind notices instead. getChatList
 * returns one page of the stored chat between two app identities. Both methods report through
 * fields shared across the partial class (strMsg, strCode, resultMsg, resultKind, _json and the
 * paging fields) and return the JSON envelope built from them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web;
using JGeneral;
using dbsql;
using dbll;
using db;
using JDBGeneral;
using System.Data;
using Etcommfunc;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// Resolves the recipients of one message and links the caller to each, in a branch chosen
        /// by dxlx. Each branch reads the recipient rows and either inserts link rows and returns
        /// the recipient ids in resultMsg, or, when no recipient has a bound account, sends SMS
        /// notices. resultKind ends as 1 for a normal result or validation text, 2 when notices
        /// were sent, and 4 when no notice was possible or the insert batch failed. A dxlx other
        /// than the three handled values sets no result field.
        /// </summary>
        public string msgWorkertoWorker()
        {                        
           // arealink accumulates recipient userids, each followed by a full-width semicolon, and
           // becomes resultMsg on the success paths. tel holds the recipient's phone found in the
           // 'gr' branch.
           string arealink = string.Empty;
           string tel = string.Empty;
            try
            {
                string userid = Context.Request["userid"];//APp身份
                string ywlx = Context.Request["ywlx"];
                string dxid = Context.Request["dxid"];//指导|督导对象
                string msg = Context.Request["msg"];
                string dxlx = Context.Request["dxlx"];//对象类型gr|dw
                string jsfsdm = Context.Request["dyxxdm"];
                string yycx = Context.Request["yycx"];
                string dddx = Context.Request["dddx"];//需要指导的对象guidee：如果是部分,是几级，逗号分割

                // Each failed check appends its own message to strMsg, so all problems are
                // reported together, and any non-empty strMsg skips the work below.
                if (string.IsNullOrEmpty(ywlx))
                    strMsg += "业务类型不能为空；";

                if (string.IsNullOrEmpty(dxid))
                    strMsg += "指导/督导对象不能为空；";

                if (string.IsNullOrEmpty(msg))
                    strMsg += "推送消息不能为空；";

                // Only the value 'et' passes; any other value, including a missing one, adds a
                // message here.
                if (ywlx != "et")
                    strMsg += "当前只针对儿童业务进行指导与督导；";

                if (string.IsNullOrEmpty(dxlx))
                    strMsg += "指导/督导对象类型不能为空；";

                if (string.IsNullOrEmpty(jsfsdm))
                    strMsg += "订阅消息代码；";

                if (string.IsNullOrEmpty(yycx))
                    strMsg += "应用程序不能为空；";

                // dddx is required only for 'onebaby', whose branch searches it for level
                // keywords; the other branches never read it.
                if (dxlx == "onebaby" && string.IsNullOrEmpty(dddx))
                    strMsg += "针对指定儿童督导时，督导对象不能为空！";

       

                if (string.IsNullOrEmpty(strMsg))
                {
                    // sb collects the INSERT statements produced by Sjky.AddSqlForValue, each
                    // followed by ';'. scmd builds the recipient query of whichever branch runs.
                    StringBuilder sb = new StringBuilder();          
                    StringBuilder scmd = new StringBuilder();
                    // czydw and czr hold the caller's unit name and person name, and cxydw and cxr
                    // hold the same for the single 'gr' recipient. They feed the display names of
                    // the link rows and the SMS text.
                    string czydw = string.Empty;
                    string czr = string.Empty;
                    string cxydw = string.Empty;
                    string cxr = string.Empty; 


                    if (ywlx == "et")
                    {
                        // 'gr' targets one person: dxid may be either an operator id (czyid) or a
                        // person id (ryid), since the recipient query below accepts both.
                        if (dxlx == "gr")
                        {
                            string sqlgr = string.Empty;
                            // Finds the caller's own person and unit by joining the app identity
                            // rows of userid to a person, either through an operator identity
                            // ('czy') or directly through a staff identity ('gzry'). Only the
                            // first matching row is read.
                            sqlgr = "select rydm.ryid,rydm.xm,rydm.zc,rydm.zw,rydm.lxdh,dwdm.dwid,dwdm.mc  from "+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx ,"+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy ,"+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm,"+DbHelper._DataBaseDm+".dbo.dm_dwdm dwdm " +
                            " where userid='" + EscapeSqlLiteral(userid) + "' and rydm.dwid=dwdm.dwid ";
                            sqlgr += " and ((appmx.ywlx='czy' and appmx.sfid=czy.czyid and czy.ryid=rydm.ryid)or(appmx.ywlx='gzry' and appmx.sfid=rydm.ryid))";//保障关注
                            DataTable czdt = DbHelper.Query(sqlgr).Tables[0];
                            czdt.Dispose();
                            // If the caller has no matching row, czydw and czr stay empty and the
                            // link names and SMS text are built with empty parts.
                            if (czdt.Rows.Count > 0)
                            {
                                if(!(czdt.Rows[0]["mc"] is DBNull))
                                czydw = czdt.Rows[0]["mc"].ToString();
                                if(!(czdt.Rows[0]["xm"] is DBNull))
                                czr = czdt.Rows[0]["xm"].ToString();
                            }

                            // Looks up the recipient's person and unit. The left join to operators
                            // lets a person with no operator record still be found.
                            sqlgr = "select distinct rydm.ryid,rydm.xm,rydm.zc,rydm.zw,dwdm.dwid,dwdm.mc,rydm.lxdh  from "+DbHelper._DataBaseDm+".dbo.dm_dwdm dwdm "+
                            "inner join "+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm on dwdm.dwid=rydm.dwid and rydm.zt=0 ";
                            sqlgr += " left join "+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy on rydm.ryid=czy.ryid and czy.zt=0 ";
                            // A person without an operator record has a null czyid, which isnull
                            // turns into ''. That cannot equal the validated, non-empty dxid, so
                            // such a person matches only through ryid.
                            sqlgr += " where (isnull(czy.czyid,'')='" + EscapeSqlLiteral(dxid) + "' or rydm.ryid='"+EscapeSqlLiteral(dxid)+"' )";

                            DataTable cxdt = DbHelper.Query(sqlgr).Tables[0];
                            cxdt.Dispose();
                            if (cxdt.Rows.Count > 0)
                            {
                                if(!(cxdt.Rows[0]["mc"] is DBNull))
                                cxydw = cxdt.Rows[0]["mc"].ToString();
                                if (!(cxdt.Rows[0]["xm"] is DBNull))
                                cxr = cxdt.Rows[0]["xm"].ToString();
                                // The recipient's phone is used as stored in lxdh, and only when
                                // no app account turns out to be bound.
                                if (!(cxdt.Rows[0]["lxdh"] is DBNull))
                                    tel = cxdt.Rows[0]["lxdh"].ToString();
                            }
                            //20180204-查询被督导或被指导对象是否已经安装在应用端绑定
                            scmd.Append("select appuser.userid,appuser.xm,appuser.nc,appuser.lxdh_sj,appmx.sfid from "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser,"+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx");
                            // Lists the app accounts bound to dxid as an operator or staff
                            // identity. Several accounts can match, and each gets its own pair of
                            // link rows.
                            scmd.Append(" where appmx.bd=1 and appmx.ty=0 and  appuser.zt=0 and appuser.userid=appmx.userid and (ywlx='czy' or ywlx='gzry') and sfid='" + EscapeSqlLiteral(dxid) + "'");

                            DataTable gzdt = DbHelper.Query(scmd.ToString()).Tables[0];
                            gzdt.Dispose();
                            // No bound account: instead of links, an SMS asks the recipient to
                            // install and bind the app. Without a phone number nothing is sent,
                            // but the result kind is 2 in both cases and only the message text
                            // differs.
                            if (gzdt.Rows.Count == 0)
                            {
                                //20191022 开发未绑定账户时的通知提醒。
                                string mobileTel = tel;
                                string sendresultMsg=string.Empty;
                                if (!string.IsNullOrEmpty(mobileTel))
                                {
                                    //短信通知对方绑定账户
                                    APPSjyz ytzxx = new APPSjyz();
                                    // The notice names the caller's unit and person and points to
                                    // bSjtsxx.AppDownAddress.
                                    sendresultMsg = ytzxx.SendDx(mobileTel, czydw + czr + "医生给你发送了重要内容，因你尚未安装绑定相应健康App，因此无法接收此信息，请前往 " + bSjtsxx.AppDownAddress + " 下载相应App安装使用，避免遗漏重要信息（该App专为妇女、儿童和老年人提供贴心健康服务，安装使用均免费）【quarerex】");
                                    resultMsg = "操作员" + cxr + "还未绑定App身份，已发安装并绑定App的通知；";
                                }
                                else
                                {
                                    resultMsg = "操作员" + cxr + "还未绑定App身份，也没有电话号码，尚未安装并绑定App的通知；";
                                }
                                strCode = "200";
                                resultKind = 2;
                            }
                            else
                            {

                                // One iteration per bound account. Each direction of the link is
                                // checked separately, so an account already linked one way only
                                // gets the missing direction.
                                sb.Clear();
                                foreach (DataRow gzdtr in gzdt.Rows)
                                {                                  

                                    // Fresh flags for each row are passed by ref to both isKangyou
                                    // calls.
                                    bool isKy_to_dw = false;
                                    bool isdk_dw = false;
                                    bool issx_dw = false;                                    
                                    //判断 c非重复督导
                                    if (!bSjky.isKangyou(userid, gzdtr["userid"].ToString(), ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        // Caller-to-recipient row: userid owns it, dfid is the
                                        // recipient, and ymc shows the recipient's name with the
                                        // recipient's unit. fqr_wo is true on this side and false
                                        // on the reverse row.
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("1");
                                        hxky.userid = userid;
                                        hxky.dfid = gzdtr["userid"].ToString();
                                        hxky.ymc = gzdtr["xm"].ToString() + "(" + cxydw + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "督：gr";
                                        hxky.fqr_wo = true;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "督-gr-auto";
                                        hxky.ms = cxydw;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";");                                       
                                    }
                                    // Reverse row, owned by the recipient and pointing back at the
                                    // caller, with the caller's name and unit as ymc; its sjid
                                    // comes from GetTableid("2") rather than "1".
                                    if (!bSjky.isKangyou(gzdtr["userid"].ToString(), userid, ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("2");
                                        hxky.userid = gzdtr["userid"].ToString();
                                        hxky.dfid = userid;
                                        hxky.ymc = czr + "(" + czydw + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "督：gr";
                                        hxky.fqr_wo = false;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "督-gr-auto";
                                        hxky.ms = czydw;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";");                                      
                                    }

                                    // The caller is left out of the returned list. Example: rows
                                    // for accounts a, b and the caller give arealink 'a；b；'.
                                    if (gzdtr["userid"].ToString() != userid)
                                    { arealink += gzdtr["userid"].ToString() + "；"; }

                                }//查询被督导人。
               
                                // All statements are joined into one string and passed as a single
                                // ArrayList entry, so every insert of this request goes through
                                // one ExecuteSqlTranVal call.
                                string scdml = sb.ToString();
                                // A batch of 10 characters or fewer is treated as nothing to
                                // write, and the recipient list is still returned with resultKind
                                // 1.
                                if (scdml.Length > 10)
                                {
                                    ArrayList dmllist = new ArrayList();
                                    dmllist.Add(scdml);

                                    string dmerro = string.Empty;
                                    // On failure the text in dmerro is appended to both resultMsg
                                    // and strMsg and resultKind becomes 4. On success the same
                                    // list is passed to ExecuteSqlTran and resultMsg is replaced
                                    // by the id list.
                                    if (!DbHelper.ExecuteSqlTranVal(dmllist, ref dmerro))
                                    {
                                        strCode = "200";
                                        resultKind = 4;
                                        resultMsg += dmerro;
                                        strMsg += dmerro;
                                    }
                                    else
                                    {
                                        DbHelper.ExecuteSqlTran(dmllist);
                                        resultKind = 1;
                                        resultMsg = arealink;
                                        strCode = "200";
                                    }
                                }
                                else
                                {
                                    resultKind = 1;
                                    resultMsg = arealink;
                                    strCode = "200";
                                } 
                            }
                        }
                        else if (dxlx == "dw")
                        {
                            // 'dw' targets a whole unit. The first half of the union finds
                            // operators of unit dxid who hold module yycx and have a bound 'czy'
                            // app identity. The second half finds app users subscribed to message
                            // code jsfsdm whose bound 'gzry' staff identity belongs to that unit.
                            // UNION drops duplicate rows, so a user found both ways appears once.
                            scmd.Append("select distinct appmx.userid,appuser.nc,appuser.xm");
                            scmd.Append(" from "+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy inner join "+DbHelper._DataBaseDm+".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx = '" + EscapeSqlLiteral(yycx) + "'");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx on ywlx = 'czy' and sfid = czy.czyid and appmx.bd = 1 and appmx.zt = 0 ");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser on appuser.userid = appmx.userid ");
                            scmd.Append(" where czy.zt = 0 and czy.dwid = '" + EscapeSqlLiteral(dxid) + "'");
                            scmd.Append(" union ");
                            scmd.Append(" select distinct appuser.userid,appuser.nc,appuser.xm ");
                            scmd.Append(" from "+DbHelper._DataBaseDm+".dbo.bz_dyxx xxbz inner join "+DbHelper._DataBaseDm+".dbo.dm_dyxx xxdy on xxbz.xxlbid = xxdy.xxlbid and xxdy.td = 0");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser on appuser.userid = xxdy.dybid");
                            scmd.Append(" inner join  "+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx on appmx.userid = appuser.userid and ywlx = 'gzry' ");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm on appmx.sfid = rydm.ryid and rydm.zt = 0 and appmx.bd = 1 and appmx.zt = 0  and rydm.dwid='" + EscapeSqlLiteral(dxid) + "'");
                            scmd.Append(" where xxbz.syzt = 1 and xxbz.xxdm = '" + EscapeSqlLiteral(jsfsdm) + "'");
                            DataTable dxdt = DbHelper.Query(scmd.ToString()).Tables[0];
                            dxdt.Dispose();
                            // Nobody to link: the branch falls back to texting every operator of
                            // the unit who holds module yycx and has a phone, asking them to
                            // install and bind the app.
                            if (dxdt.Rows.Count == 0)
                            {
                                //20191022 开发提醒警告方式
                                string sqldw = string.Empty;
                                // Same caller lookup as in the 'gr' branch; here it only supplies
                                // the sender text of the SMS.
                                sqldw = "select rydm.ryid,rydm.xm,rydm.zc,rydm.zw,rydm.lxdh,dwdm.dwid,dwdm.mc  from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx ,"+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy ,"+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm," + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm " +
                                " where userid='" + EscapeSqlLiteral(userid) + "' and rydm.dwid=dwdm.dwid ";
                                sqldw += " and ((appmx.ywlx='czy' and appmx.sfid=czy.czyid and czy.ryid=rydm.ryid)or(appmx.ywlx='gzry' and appmx.sfid=rydm.ryid))";//保障关注
                                DataTable czdt = DbHelper.Query(sqldw).Tables[0];
                                czdt.Dispose();
                                if (czdt.Rows.Count > 0)
                                {
                                    if (!(czdt.Rows[0]["mc"] is DBNull))
                                        czydw = czdt.Rows[0]["mc"].ToString();
                                    if (!(czdt.Rows[0]["xm"] is DBNull))
                                        czr = czdt.Rows[0]["xm"].ToString();
                                }
                                //根据单位查询绑定了本模块操作权限的账户的电话号码。
                                sqldw = "select rydm.ryid,rydm.dm,rydm.xm,rydm.lxdh  from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + DbHelper._DataBaseDm + ".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx = '" + EscapeSqlLiteral(yycx) + "'";
                                sqldw += " inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid and rydm.zt=0";
                                sqldw += " where czy.zt = 0 and czy.dwid = '" + EscapeSqlLiteral(dxid) + "'";
                                DataTable preTeldt = DbHelper.Query(sqldw).Tables[0];
                                preTeldt.Dispose();
                                // preTelnum counts the rows for which SendDx was called, and
                                // chooses between resultKind 2 (at least one notice) and 4 (no
                                // usable number).
                                int preTelnum = 0;
                                if (preTeldt.Rows.Count > 0)
                                {
                                    foreach (DataRow row in preTeldt.Rows)
                                    {
                                        //短信通知对方绑定账户
                                        if (!(row["lxdh"] is DBNull))
                                        {
                                            //微康版用户的注册手机号和接收短信的手机号不同，不一定是一个，已查得医务人员没有加密保护的。
                                            string mobileTel = row["lxdh"].ToString();
                                            string sendresultMsg = string.Empty;
                                            if (!string.IsNullOrEmpty(mobileTel))
                                            {
                                                
                                                APPSjyz ytzxx = new APPSjyz();
                                                sendresultMsg = ytzxx.SendDx(mobileTel,  czydw + czr + " 给你发送了重要内容，因你尚未安装绑定相应健康App，因此无法接收此信息，请前往 " + bSjtsxx.AppDownAddress + " 下载相应App安装使用，避免遗漏重要信息（该App专为妇女、儿童和老年人提供贴心健康服务，安装使用均免费）【quarerex】");
                                                preTelnum++;//全部发送
                                            }
                                        }
                                    }
                                    if (preTelnum == 0)
                                    {
                                        //发送短信失败
                                        resultKind = 4;
                                        strCode = "200";
                                        resultMsg += "该单位已定义使用本模块的操作员，但没有提供正确的电话号码，无法发送通知短信；";
                                    }
                                    else
                                    {
                                        resultKind = 2;
                                        resultMsg = "该单位还没有操作员还未绑定App身份，也无人订阅本次消息，已发安装并绑定App的通知；";
                                        strCode = "200";
                                    }
                                   

                                }
                                else
                                {
                                    // No operator of this unit holds the module at all, so no
                                    // notice can be sent and resultKind 4 is reported.
                                    resultKind = 4;
                                    strCode = "200";                                    
                                    resultMsg = "该单位还没有定义使用本模块的操作！";
                                }
                                //20191022 结束开发提醒警告方式
                            }
                            else
                            {
                                // Same paired link creation as in the 'gr' branch. Here ms is set
                                // to dxid, and ymc uses the nc and xm of each recipient account.
                                sb.Clear();
                                foreach (DataRow dwdtr in dxdt.Rows)
                                {
                                    bool isKy_to_dw = false;
                                    bool isdk_dw = false;
                                    bool issx_dw = false;
                                  
                                    //判断是否非重复督导                
                                    if (!bSjky.isKangyou(userid, dwdtr["userid"].ToString(), ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("1");
                                        hxky.userid = userid;
                                        hxky.dfid = dwdtr["userid"].ToString();
                                        hxky.ymc = dwdtr["nc"].ToString() + "(" + dwdtr["xm"].ToString() + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "grid:追";
                                        hxky.fqr_wo = true;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "gr-追-auto";
                                        hxky.ms = dxid;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";");                                       
                                    }
                                    if (!bSjky.isKangyou(dwdtr["userid"].ToString(), userid, ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("2");
                                        hxky.userid = dwdtr["userid"].ToString();
                                        hxky.dfid = userid;
                                        hxky.ymc = czr + "(" + czydw + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "grid:追";
                                        hxky.fqr_wo = false;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "et-追-auto";
                                        hxky.ms = dxid;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";");                                       
                                    }

                                    // Ids already present in arealink are skipped by a Contains
                                    // check on the accumulated string, and the caller is left out.
                                    if (!arealink.Contains(dwdtr["userid"].ToString()))
                                    {
                                        if (dwdtr["userid"].ToString() != userid)
                                        { arealink += dwdtr["userid"].ToString() + "；"; }                                        
                                    }
                                } // 查询被督导人                                                      
                                string scdml = sb.ToString();
                                // Unlike the 'gr' branch, any non-empty batch is executed here.
                                if (scdml.Length > 0)
                                {
                                    ArrayList dmllist = new ArrayList();
                                    dmllist.Add(scdml);

                                    string dmerro = string.Empty;
                                    // A failed batch appends dmerro to resultMsg and strMsg; a
                                    // successful one is passed on to ExecuteSqlTran and resultMsg
                                    // becomes the id list.
                                    if (!DbHelper.ExecuteSqlTranVal(dmllist, ref dmerro))
                                    {
                                        strCode = "200";
                                        resultKind = 4;
                                        resultMsg += dmerro;
                                        strMsg += dmerro;
                                    }
                                    else
                                    {
                                        DbHelper.ExecuteSqlTran(dmllist);
                                        resultMsg = arealink;
                                    }  
                                }
                                else                                    
                                    resultMsg =arealink;
                                resultKind = 1;
                                strCode = "200";
                            }
                        }
                        else if (dxlx == "onebaby")
                        {                            
                            //指定督导选择范围进行督导
                            string pointareaids = string.Empty;

                            // Builds a subquery of unit ids from the keywords found in dddx. 'cun'
                            // gives the unit the child (etid = dxid) is registered to through
                            // gsdwid. 'xiang' and 'xian' map that unit to another unit with gl = 1
                            // whose dqid_xq equals the first 9 or first 6 characters of its dqid,
                            // with gl_jb 5 or 4 respectively. Each fragment ends in ' union ' so
                            // the fragments can be chained.
                            if (dddx.Contains("cun"))
                                pointareaids += " select dwdm.dwid from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on xse.gsdwid=dwdm.dwid and xse.etid='" + EscapeSqlLiteral(dxid) + "' union ";

                            if (dddx.Contains("xiang"))
                            {
                                pointareaids += " select dwdm_xiang.dwid from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm_cun on xse.gsdwid=dwdm_cun .dwid and xse.etid='" + EscapeSqlLiteral(dxid) + "'";
                                pointareaids += " inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm_xiang on dwdm_xiang.dqid_xq = left(dwdm_cun.dqid, 9) and dwdm_xiang.gl = 1 and dwdm_xiang.gl_jb = 5 union ";
                            }
                            if (dddx.Contains("xian"))
                            {
                                pointareaids += " select dwdm_xian.dwid from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm_cun on xse.gsdwid = dwdm_cun.dwid and xse.etid = '" + EscapeSqlLiteral(dxid) + "'";
                                pointareaids += " inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm_xian on dwdm_xian.dqid_xq = left(dwdm_cun.dqid, 6) and dwdm_xian.gl = 1 and dwdm_xian.gl_jb = 4 union ";
                            }
                           
                                              
                            // Drops the last six characters ('union ') and wraps the fragments in
                            // parentheses for use after 'in'. Example: dddx 'cun,xian' yields
                            // '(select … union select … )'. If dddx contains none of the keywords,
                            // the string is empty, Substring gets a negative length and throws,
                            // and the catch adds the exception message to strMsg.
                            pointareaids ="   ("+ pointareaids.Substring(0, pointareaids.Length - 6) + " )";

                            // Same two-part recipient query as 'dw', with the single unit replaced
                            // by the unit ids from the subquery.
                            scmd.Append("select distinct appmx.userid,appuser.nc,appuser.xm");
                            scmd.Append(" from "+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy inner join "+DbHelper._DataBaseDm+".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx = '" + EscapeSqlLiteral(yycx) + "'");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx on ywlx = 'czy' and sfid = czy.czyid and appmx.bd = 1 and appmx.zt = 0 ");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser on appuser.userid = appmx.userid ");
                            scmd.Append(" where czy.zt = 0 ").Append("and czy.dwid in ").Append(pointareaids);
                            scmd.Append(" union ");
                            scmd.Append(" select distinct appuser.userid,appuser.nc,appuser.xm ");
                            scmd.Append(" from "+DbHelper._DataBaseDm+".dbo.bz_dyxx xxbz inner join "+DbHelper._DataBaseDm+".dbo.dm_dyxx xxdy on xxbz.xxlbid = xxdy.xxlbid and xxdy.td = 0");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_app_user appuser on appuser.userid = xxdy.dybid");
                            scmd.Append(" inner join  "+DbHelper._DataBaseDm+".dbo.dm_app_user_mx appmx on appmx.userid = appuser.userid and ywlx = 'gzry' ");
                            scmd.Append(" inner join "+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm on appmx.sfid = rydm.ryid and rydm.zt = 0 and appmx.bd = 1 and appmx.zt = 0 ");
                            // The subscriber half checks the subscriber's own unit (rydm.dwid)
                            // against the same subquery.
                            scmd.Append(" where xxbz.syzt = 1 and xxbz.xxdm = '" + EscapeSqlLiteral(jsfsdm) + "'").Append(" and rydm.dwid in ").Append(pointareaids);

                            DataTable dxdt = DbHelper.Query(scmd.ToString()).Tables[0];
                            dxdt.Dispose();
                            // No bound recipient in those units: the same notice fallback as 'dw',
                            // now spread over all units in the subquery.
                            if (dxdt.Rows.Count == 0)
                            {

                                string sqlone = string.Empty;
                                sqlone = "select rydm.ryid,rydm.xm,rydm.zc,rydm.zw,rydm.lxdh,dwdm.dwid,dwdm.mc  from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx ,"+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy ,"+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm," + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm " +
                                " where userid='" + EscapeSqlLiteral(userid) + "' and rydm.dwid=dwdm.dwid ";
                                // Adds an explicit appmx.userid filter on top of the userid
                                // condition used in the other branches.
                                sqlone += " and ((appmx.ywlx='czy' and appmx.sfid=czy.czyid and czy.ryid=rydm.ryid)or(appmx.ywlx='gzry' and appmx.sfid=rydm.ryid)) and appmx.userid='" + EscapeSqlLiteral(userid) + "' ";

                                DataTable czdt = DbHelper.Query(sqlone).Tables[0];
                                czdt.Dispose();                               
                                if (czdt.Rows.Count > 0)
                                {
                                    if (!(czdt.Rows[0]["mc"] is DBNull))
                                        czydw = czdt.Rows[0]["mc"].ToString();
                                    if (!(czdt.Rows[0]["xm"] is DBNull))
                                        czr = czdt.Rows[0]["xm"].ToString();
                                }
                       
                                sqlone = "select rydm.ryid,rydm.dm,rydm.xm,rydm.lxdh  from "+DbHelper._DataBaseDm+".dbo.dm_qxgl_czy czy inner join "+DbHelper._DataBaseDm+".dbo.vw_dm_qxgl_czy_glmk glmk on czy.czyid = glmk.czyid and glmk.yycx = '" + EscapeSqlLiteral(yycx) + "'";
                                sqlone += " inner join "+DbHelper._DataBaseDm+".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid and rydm.zt=0";
                                // The same subquery limits which operators receive a notice.
                                sqlone += " where czy.zt = 0 and czy.dwid in " + pointareaids + "";
                                DataTable preTeldt = DbHelper.Query(sqlone).Tables[0];
                                preTeldt.Dispose();
                                //本监控范围内有多个操作员待督导
                                int preTelnum = 0;
                                if (preTeldt.Rows.Count > 0)
                                {
                                    foreach (DataRow row in preTeldt.Rows)
                                    {
                                        //短信通知对方绑定账户
                                        if (!(row["lxdh"] is DBNull))
                                        {
                                            // Here the stored lxdh passes through
                                            // _remotDecry.DencTel before sending, unlike in the
                                            // 'gr' and 'dw' branches; an empty result skips the
                                            // row.
                                            string mobileTel = _remotDecry.DencTel(row["lxdh"].ToString());
                                            string sendresultMsg = string.Empty;
                                            if (!string.IsNullOrEmpty(mobileTel))
                                            {
                                                APPSjyz ytzxx = new APPSjyz();
                                                // The message ends with the caller's unit name in
                                                // brackets instead of the fixed tag used by the
                                                // other branches.
                                                sendresultMsg = ytzxx.SendDx(mobileTel, czydw + czr + " 给你发送了重要内容，因你尚未安装绑定相应健康App，因此无法接收此信息，请前往 " + bSjtsxx.AppDownAddress + " 下载相应App安装使用，避免遗漏重要信息（该App专为妇女、儿童和老年人提供贴心健康服务，安装使用均免费）【'" + czydw + "'】");
                                                preTelnum++;
                                            }
                                        }
                                    }
                                    // Zero means no row yielded a usable number, so resultKind 4
                                    // is reported; otherwise the result is kind 2.
                                    if (preTelnum == 0)
                                    {
                                        //发送短信失败
                                        resultKind = 4;
                                        strCode = "200";
                                        resultMsg += "该单位已定义使用本模块的操作员，但没有提供正确的电话号码，无法发送通知短信；";
                                    }
                                    else
                                    {
                                        resultKind = 2;
                                        resultMsg = "该单位还没有操作员还未绑定App身份，也无人订阅本次消息，已发安装并绑定App的通知；";
                                        strCode = "200";
                                    }

                                }
                                else
                                {
                                    resultKind = 4;
                                    strCode = "200";
                                    resultMsg = "该单位还没有定义使用本模块的操作员！";
                                }
                            }
                            else
                            {
                                // Link creation as in 'dw', with its own app_ip and lbmc values;
                                // ms again holds dxid, which here is the child id.
                                sb.Clear();//不止一个人督导被督导者
                                foreach (DataRow dwdtr in dxdt.Rows)
                                {
                                    bool isKy_to_dw = false;
                                    bool isdk_dw = false;
                                    bool issx_dw = false;
                                    //判断是否非重复督导                
                                    if (!bSjky.isKangyou(userid, dwdtr["userid"].ToString(), ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("1");
                                        hxky.userid = userid;
                                        hxky.dfid = dwdtr["userid"].ToString();
                                        hxky.ymc = dwdtr["nc"].ToString() + "(" + dwdtr["xm"].ToString() + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "grid:督";
                                        hxky.fqr_wo = true;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "gr-督-auto";
                                        hxky.ms = dxid;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";"); 
                                    }
                                    if (!bSjky.isKangyou(dwdtr["userid"].ToString(), userid, ref isKy_to_dw, ref isdk_dw, ref issx_dw))
                                    {
                                        sj_ky hxky = new sj_ky();
                                        hxky.sjid = JImportData.GetTableid("2");
                                        hxky.userid = dwdtr["userid"].ToString();
                                        hxky.dfid = userid;
                                        hxky.ymc = czr + "(" + czydw + ")";
                                        hxky.sqrq = DateTime.Now;
                                        hxky.app_ip = "grid:督";
                                        hxky.fqr_wo = false;
                                        hxky.yz = true;
                                        hxky.tg = true;
                                        hxky.yzrq = DateTime.Now;
                                        hxky.lbmc = "et-督-auto";
                                        hxky.ms = dxid;
                                        hxky.zt = 0;
                                        sb.Append(Sjky.AddSqlForValue(hxky)).Append(";");
                                    }

                                    if (!arealink.Contains(dwdtr["userid"].ToString()))
                                    {
                                        if (dwdtr["userid"].ToString() != userid)
                                        { arealink += dwdtr["userid"].ToString() + "；"; }
                                    }
                                } // 查询被督导人
                                string scdml = sb.ToString();
                                if (scdml.Length > 0)
                                {
                                    ArrayList dmllist = new ArrayList();
                                    dmllist.Add(scdml);
                                    string dmerro = string.Empty;
                                    if (!DbHelper.ExecuteSqlTranVal(dmllist, ref dmerro))
                                    {
                                        strCode = "200";
                                        resultKind = 4;
                                        resultMsg += dmerro;
                                        strMsg += dmerro;
                                    }
                                    else
                                    {
                                        DbHelper.ExecuteSqlTran(dmllist);
                                        resultMsg = arealink;
                                    } 
                                }
                                else                                    
                                    resultMsg =arealink;
                                resultKind = 1;
                                strCode = "200";
                            }
                        }
                    }
                    else     //异常噢
                    {
                        resultKind = 4;

                        resultMsg += "目前只针对儿保类型";
                        strCode = "200";
                    }   
                }
                else
                {
                    // Validation failed: the collected messages are returned as resultMsg with
                    // resultKind 1.
                    strCode = "200";
                    resultKind = 1;
                    resultMsg = strMsg; 

                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a bad Substring or a failed query, only adds its message
                // to strMsg. Fields already set keep their values, and strCode keeps whatever it
                // held.
                strMsg += ex.Message;
            }
            // The response combines strCode and strMsg with the data from getResult, with a
            // trailing comma trimmed.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", getResult().TrimEnd(','));
        }

        /// <summary>
        /// Returns one page of the chat between the caller (userid) and the other side (dfid),
        /// newest first, from sj_ltjl rows sent in either direction.
        /// </summary>
        public string getChatList()
        {
            try
            {
                // A missing size defaults to 20. A non-numeric size or index makes Convert.ToInt32
                // throw, which ends in the catch.
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 20;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                // Without an index parameter, _index keeps whatever value the field already holds.
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // Index -1 asks for the first page, rows 1 to size; otherwise the page starts
                // right after index. Example: index 20 with size 20 gives _index 21 and _eindex
                // 40, and index 0 gives 1 and 20.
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

                //APP身份
                string userid = Context.Request["userid"];
                //接收对方身份
                string dfid = Context.Request["dfid"];

                // Both ids are required; each missing one adds its own message and the query is
                // skipped.
                if (string.IsNullOrEmpty(userid))
                    strMsg += "App身份不能为空；";

                if (string.IsNullOrEmpty(dfid))
                    strMsg += "对方身份不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    // The where clause and field list below write every quote doubled, as inside a
                    // SQL string literal, and the ids are escaped twice to match that extra level
                    // of quoting.
                    string safeUserid = EscapeSqlLiteral(EscapeSqlLiteral(userid));
                    string safeDfid = EscapeSqlLiteral(EscapeSqlLiteral(dfid));
                    // Matches messages in either direction between the two ids.
                    string wheresql = " and( (userid=''" + safeUserid + "'' and touserid=''" + safeDfid + "'') or (userid=''" + safeDfid + "'' and touserid=''" + safeUserid + "''))";
                    // isme is 1 for rows sent by userid. createtime is formatted with style 120
                    // (yyyy-mm-dd hh:mi:ss), and filename joins fileurl and filename, treating a
                    // missing part as empty.
                    string fieldString = " chatid, CONVERT(varchar(100), createtime, 120) as chattime,groupchat,workguide, case when userid=''" + safeUserid + "'' then 1 else 0 end as isme,kind,msg,isnull(fileurl,'''')+isnull(filename,'''') as filename,retract,yd   ";
                    string tablename = DbHelper._DataBaseComm + ".dbo.sj_ltjl";
                    // chatid is the key, rows are ordered by createtime descending, and _index and
                    // _eindex bound the page.
                    DataSet ds = JImportData.JGetDataSet("chatid", tablename, fieldString, _index, _eindex, "createtime", "desc", wheresql);

                    // The page is appended to the shared _json builder, which the return statement
                    // reads.
                    _json.Append(JGeneral.JString.DataSetToAppList(ds, _index, _eindex, _size));
                    ds.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    // Validation failed: strCode is still "200" and strMsg holds the messages, so
                    // the caller must read the message to see the failure.
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            // The response uses CallBackCode with _json as its data, whereas msgWorkertoWorker
            // uses AppCallBackCode with getResult.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));

        }
    }
}

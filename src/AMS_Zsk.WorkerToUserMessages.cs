/*
 * Handles a worker's request to send a message about a child, identified by dxid, for the "et"
 * business type. It validates the request fields and collects every problem in strMsg. If there
 * are none, it reads the sender's staff name and unit. It then looks for active app users bound to
 * that child. For each bound user other than the sender, it queues insert statements for
 * relationship rows in both directions, can push a notice through AMSEtbj, and then runs the
 * queued batch. If no bound user exists, it loads the child record and sends a text through SendDx
 * to each of up to three decrypted phone numbers. The shared fields strCode, strMsg, resultKind
 * and resultMsg carry the outcome into the final AppCallBackCode response.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using db;
using JDBGeneral;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// 执业码针对儿童进行的交流互动
        /// </summary>
        /// <returns></returns>
        public string msgWorkertoUser()
        {
            // Everything runs inside one try block, so any exception still produces a response,
            // built from whatever state fields were set before the throw.
            try
            {
                // A key missing from Context.Request gives null. Only ywlx, dxid, msg and bt are
                // checked below; userid is used unchecked.
                string userid = Context.Request["userid"], ywlx = Context.Request["ywlx"], dxid = Context.Request["dxid"], msg = Context.Request["msg"], ywkind = Context.Request["ywkind"], ywsjid = Context.Request["ywsjid"], bt = Context.Request["bt"];
                // The checks do not return early: each failing one appends its own message. For
                // example, a null ywlx fails both the empty check and the "et" check, so strMsg
                // gets two messages.
                if (string.IsNullOrEmpty(ywlx))
                    strMsg += "业务类型不能为空；";
                if (string.IsNullOrEmpty(dxid))
                    strMsg += "服务对象不能为空；";
                if (string.IsNullOrEmpty(msg))
                    strMsg += "推送消息不能为空；";
                if (ywlx != "et")
                    strMsg += "当前只针对儿童业务进行追访；";
                if (string.IsNullOrEmpty(bt))
                    strMsg += "消息标题不能为空；";
                // resultKind is set to 4 first and only raised to 1 when validation passes.
                resultKind = 4;

                // Success is judged by strMsg being empty. strMsg is a shared field, so any text
                // already in it also sends the request down the failure branch.
                if (string.IsNullOrEmpty(strMsg))
                {
                    strCode = "200";
                    resultKind = 1;

                    string sqlStr = string.Empty;
                    sqlStr = "select ";

                    string yggsjc = string.Empty, ygxm = string.Empty;
                    switch (ywlx)
                    {
                        case "et":
                            sqlStr = "select rydm.ryid,rydm.xm,rydm.zc,rydm.zw,dwdm.dwid,dwdm.mc  "
                       + " from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx appmx ,"
               + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy ,"
               + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm,"
               + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm "
               + " where userid='" + EscapeSqlLiteral(userid) + "' and rydm.dwid=dwdm.dwid ";
                            // The sender's app account links to a staff row in one of two ways:
                            // through the operator table when ywlx is 'czy', or directly when it
                            // is 'gzry'. Only the first matching row is read.
                            sqlStr += " and ((appmx.ywlx='czy' and appmx.sfid=czy.czyid and czy.ryid=rydm.ryid)or(appmx.ywlx='gzry' and appmx.sfid=rydm.ryid))";
                            DataTable dt_yggxx = DbHelper.Query(sqlStr).Tables[0];
                            dt_yggxx.Dispose();
                            // With no row, or with DBNull columns, yggsjc and ygxm stay empty, so
                            // later labels built from them come out as "()".
                            if (dt_yggxx.Rows.Count > 0)
                            {
                                if (!(dt_yggxx.Rows[0]["mc"] is DBNull))
                                    yggsjc = dt_yggxx.Rows[0]["mc"].ToString();
                                if (!(dt_yggxx.Rows[0]["xm"] is DBNull))
                                    ygxm = dt_yggxx.Rows[0]["xm"].ToString();
                            }

                            // This finds active app users (zt = 0) whose detail row is active,
                            // bound (bd = 1), of type 'et' and points at dxid, and joins the child
                            // record with the same id. distinct collapses duplicate joins.
                            sqlStr = "select distinct appuser.userid,appuser.xm,isnull(appuser.nc,''),xse.etid,xse.xm as etxm,xse.xb,appuser.lxdh_sj,xse.lxdh ";
                            sqlStr += " from " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser "
                            + " inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx usermx "
                            + " on appuser.userid = usermx.userid and appuser.zt = 0 and usermx.zt = 0 and usermx.bd = 1 and usermx.ywlx = 'et' and usermx.sfid = '" + EscapeSqlLiteral(dxid) + "' "
                            + " inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on xse.etid = '" + EscapeSqlLiteral(dxid) + "' ";
                            sqlStr += " where appuser.zt = 0  ";

                            DataTable dt_yzuser = DbHelper.Query(sqlStr).Tables[0];
                            dt_yzuser.Dispose();
                            // If at least one bound user is found, the code queues relationship
                            // rows. Otherwise it falls back to texting the child's stored phone
                            // numbers.
                            if (dt_yzuser.Rows.Count > 0)
                            {
                                StringBuilder sb_Sql = new StringBuilder();
                                string sendsta = string.Empty;

                                foreach (DataRow dr in dt_yzuser.Rows)
                                {
                                    // The sender's own account is skipped if it is also bound to
                                    // the child.
                                    if (userid != dr["userid"].ToString())
                                    {
                                        // Each recipient id is appended followed by "；". For two
                                        // recipients A and B, resultMsg becomes "A；B；".
                                        sendsta += dr["userid"].ToString() + "；";
                                        //绑定都在亲人中添加例外的
                                        bool bscy = false, bscyff = false, bacy = false;
                                        // isKangyou is checked separately for each direction. When
                                        // it returns false for sender to recipient, a row is built
                                        // with the sender as owner and the recipient as dfid. That
                                        // row is labelled with the recipient's name and the
                                        // child's name, and fqr_wo is true.
                                        if (!dbll.bSjky.isKangyou(userid, dr["userid"].ToString(), ref bscy, ref bscyff, ref bacy))
                                        {
                                            sj_ky sj_ky = new sj_ky();
                                            sj_ky.sjid = JImportData.GetTableid("1");
                                            sj_ky.userid = userid;
                                            sj_ky.dfid = dr["userid"].ToString();
                                            sj_ky.ymc = dr["xm"].ToString() + "(儿童：" + dr["etxm"].ToString() + ")";
                                            sj_ky.sqrq = DateTime.Now;
                                            sj_ky.app_ip = "etid:追";
                                            sj_ky.fqr_wo = true;
                                            sj_ky.yz = true;
                                            sj_ky.tg = true;
                                            sj_ky.yzrq = DateTime.Now;
                                            sj_ky.lbmc = "et-追-auto";
                                            sj_ky.ms = "儿童追访业务自动添加";
                                            sj_ky.zt = 0;
                                            // The statements are only collected here. They all run
                                            // together in one batch after the loop.
                                            sb_Sql.Append(dbsql.Sjky.AddSqlForValue(sj_ky)).Append(";");
                                        }
                                        // This is the reverse direction: a row owned by the
                                        // recipient, pointing back to the sender. It is labelled
                                        // with the staff name and unit from the first query, and
                                        // fqr_wo is false.
                                        if (!dbll.bSjky.isKangyou(dr["userid"].ToString(), userid, ref bscy, ref bscyff, ref bacy))
                                        {
                                            sj_ky sj_ky = new sj_ky();
                                            sj_ky.sjid = JImportData.GetTableid("2");
                                            sj_ky.userid = dr["userid"].ToString();
                                            sj_ky.dfid = userid;
                                            sj_ky.ymc = ygxm + "(" + yggsjc + ")";
                                            sj_ky.sqrq = DateTime.Now;
                                            sj_ky.app_ip = "etid:追";
                                            sj_ky.fqr_wo = false;
                                            sj_ky.yz = true;
                                            sj_ky.tg = true;
                                            sj_ky.yzrq = DateTime.Now;
                                            sj_ky.lbmc = "et-追-auto";
                                            sj_ky.ms = ygxm + "(" + yggsjc + ")";
                                            sj_ky.zt = 0;
                                            sb_Sql.Append(dbsql.Sjky.AddSqlForValue(sj_ky)).Append(";");
                                        }
                                        // These are set per recipient. If the only row is the
                                        // sender's own, resultMsg is left untouched and resultKind
                                        // keeps the 1 set earlier.
                                        strCode = "200";
                                        resultMsg = sendsta;
                                        resultKind = 1;
                                    }
                                }
                                // The push is attempted only when both ywkind and ywsjid are
                                // supplied. ywsjid is passed on as the JSON payload string.
                                if (!string.IsNullOrEmpty(ywkind) && !string.IsNullOrEmpty(ywsjid))
                                {
                                    //追踪消息的方式，中间表记录好ywsjid，追踪时，直接取过来
                                    db.ywKind _ywkind = dbll.bSjtsxx.StrToywKind(ywkind);
                                    // The gw_max_over30day kind skips the push entirely.
                                    if (_ywkind != db.ywKind.gw_max_over30day)
                                    {
                                        string _obj = string.Empty;
                                        string _jsonStr = ywsjid;
                                        string _sqlStr = string.Empty;
                                        string _hzckey = string.Empty, _valid = string.Empty;
                                        // Build_tsxx_etjcsjtoet fills _obj through ref. The push
                                        // runs only when it returns true.
                                        if (dbll.bSjtsxx.Build_tsxx_etjcsjtoet(_ywkind, ref _obj, ref _hzckey, ref _valid))
                                        {
                                            //推送消息给儿童，告知发生了异常情况
                                            AppMobile.AMSEtbj etbj = new AMSEtbj();
                                            bool isdjsjbj = false;
                                            // strMsg is an out argument, so its previous content
                                            // is replaced by what AppPushJcsj returns.
                                            etbj.AppPushJcsj(dxid, _obj, _jsonStr, bt, msg, out isdjsjbj, out strMsg);
                                        }
                                    }
                                }

                                // The batch runs only if something was appended. An empty builder
                                // has length 0 and is skipped.
                                if (sb_Sql.ToString().Length > 10)
                                {
                                    //批量添加亲友
                                    ArrayList sqlhzff = new ArrayList();
                                    // The whole semicolon-joined string is added as a single
                                    // element, so all inserts go in one command.
                                    sqlhzff.Add(sb_Sql.ToString());
                                    string sqlMsg = string.Empty;
                                    // On failure, resultKind drops to 4 and the error text is
                                    // appended to both resultMsg and strMsg.
                                    if (!DbHelper.ExecuteSqlTranVal(sqlhzff, ref sqlMsg))
                                    {
                                        strCode = "200";
                                        resultKind = 4;

                                        resultMsg += sqlMsg;
                                        strMsg += sqlMsg;
                                    }
                                    else
                                    {
                                        DbHelper.ExecuteSqlTran(sqlhzff);
                                    }

                                }
                            }
                            else
                            {
                                //未绑定app的用户匹配下
                                db.sj_et_xse mx_xse = dbll.bSjetxse.GetModel(dxid);
                                // A null model means no child record matches dxid, which ends in
                                // the "没有找到对应的儿童" result.
                                if (mx_xse != null)
                                {
                                    bool isSendWeixin = false;
                                    string txtmsg = string.Empty;
                                    string sjhm = string.Empty;
                                    //优先联系人
                                    if (!string.IsNullOrEmpty(mx_xse.lxdh))
                                    {
                                        // The primary contact, then lxdh_fq, then lxdh_mq are each
                                        // tried independently. Each number that decrypts to a
                                        // non-empty value gets the same text, and each send
                                        // appends "已发送微信通知" to strMsg again.
                                        sjhm = _remotDecry.DencTel(mx_xse.lxdh);
                                        //根据登录的手机号获取微信的信
                                        if (!string.IsNullOrEmpty(sjhm))
                                        {
                                            //微信推送相应的消息到对应的userid上

                                            AppMobile.APPSjyz yz = new APPSjyz();
                                            // The text combines the names for ywlx and ywkind, the
                                            // app system name and the sender's unit name. txtmsg
                                            // is overwritten by each later send.
                                            txtmsg = yz.SendDx(sjhm, ywlxName.GetYwnameBywlx(ywlx) + ywkindName.GetserviceKindNameStr(ywkind) + "需要您关注一项" + ywkindName.GetYwnameBywlx(ywkind) + "，请关注【" + dbll.bSjtsxx.App_MinSystemName + "】公众号查看详情，完成后请及时反馈医生，避免耽误医生了解情况。【" + yggsjc + "】");
                                            strCode = JGeneral.JString._ok;
                                            strMsg += "已发送微信通知";
                                            isSendWeixin = true;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(mx_xse.lxdh_fq))
                                    {
                                        sjhm = _remotDecry.DencTel(mx_xse.lxdh_fq);
                                        //根据登录的手机号获取微信的信
                                        if (!string.IsNullOrEmpty(sjhm))
                                        {
                                            //微信推送相应的消息到对应的userid上
                                            AppMobile.APPSjyz yz = new APPSjyz();
                                            txtmsg = yz.SendDx(sjhm, ywlxName.GetYwnameBywlx(ywlx) + ywkindName.GetserviceKindNameStr(ywkind) + "需要您关注一项" + ywkindName.GetYwnameBywlx(ywkind) + "，请关注【" + dbll.bSjtsxx.App_MinSystemName + "】公众号查看详情，完成后请及时反馈医生，避免耽误医生了解情况。【" + yggsjc + "】");
                                            strCode = JGeneral.JString._ok;
                                            strMsg += "已发送微信通知";
                                            isSendWeixin = true;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(mx_xse.lxdh_mq))
                                    {
                                        sjhm = _remotDecry.DencTel(mx_xse.lxdh_mq);
                                        //根据登录的手机号获取微信的信
                                        if (!string.IsNullOrEmpty(sjhm))
                                        {
                                            //微信推送相应的消息到对应的userid上
                                            AppMobile.APPSjyz yz = new APPSjyz();
                                            txtmsg = yz.SendDx(sjhm, ywlxName.GetYwnameBywlx(ywlx) + ywkindName.GetserviceKindNameStr(ywkind) + "需要您关注一项" + ywkindName.GetYwnameBywlx(ywkind) + "，请关注【" + dbll.bSjtsxx.App_MinSystemName + "】公众号查看详情，完成后请及时反馈医生，避免耽误医生了解情况。【" + yggsjc + "】");
                                            strCode = JGeneral.JString._ok;
                                            strMsg += "已发送微信通知";
                                            isSendWeixin = true;
                                        }
                                    }
                                    // These values are set no matter how many sends happened,
                                    // including none. strCode is reset to "200" after any earlier
                                    // _ok.
                                    strCode = "200";
                                    resultKind = 2;
                                    resultMsg = "儿童还未绑定App身份，已发安装并绑定App的通知；";
                                }
                                else
                                {
                                    // The child was found neither through a bound app user nor in
                                    // the child table.
                                    strCode = "200";
                                    resultKind = 4;

                                    resultMsg += "没有找到对应的儿童；";
                                }
                            }
                            break;

                        default:
                            strCode = "200";
                            resultKind = 4;

                            resultMsg = "目前只支持‘et’的业务类型；";
                            break;
                    }
                }
                else
                {
                    resultKind = 4;
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to strMsg, while strCode and resultKind keep
                // whatever values they had when it was thrown.
                strMsg += ex.Message;
            }
            // The reply combines strCode, strMsg and the output of getResult with its trailing
            // commas removed.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", getResult().TrimEnd(','));
        }
    }
}

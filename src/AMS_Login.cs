/*
 * Serves the mobile app's account endpoints. These cover login, registration with SMS codes,
 * password reset, session checks, reference-data packages with incremental updates, version
 * checks, and binding an app account to operator, pregnancy and child records. Each public method
 * reads its parameters from the HttpContext given to the constructor, runs string-built SQL
 * through DbHelper and the dbll model helpers, and returns a JSON envelope from
 * JString.AppCallBackCode or CallBackCode. The fields strCode, strMsg, _json and _resultKind are
 * shared scratch state that methods preset, append to and test, so each call expects a fresh
 * instance. Helpers that return JSON fragments trim their trailing comma, and callers wrap the
 * result in brackets or braces. The private binding helpers set strCode to "300" on entry and to
 * "200" on completion, and callers read a leftover "300" as failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using db;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Collections;
using JDBGeneral;
using Newtonsoft.Json.Linq;
using JGeneral;

namespace AppMobile
{
    /// <summary>
    /// One instance handles one request: every public method reads Context.Request and writes its
    /// outcome into the shared strCode and strMsg fields before formatting the reply, so results
    /// from an earlier call on the same instance would leak into the next.
    /// </summary>
    public class AMS_Login
    {
        /// <summary>
        /// Operator model. GetOperator replaces it, and AMS_RegSave reads its dwid and czyid when
        /// it looks up an existing login row.
        /// </summary>
        private db.loginCzy Czy = new db.loginCzy();
        /// <summary>
        /// Set only by the constructor. Every public method reads request parameters through it, so
        /// a null context makes them throw on first access.
        /// </summary>
        private System.Web.HttpContext Context = null;
        /// <summary>
        /// Starts at the library's error code, so any path that never assigns a success code
        /// reports failure; success paths set JString._ok or the literal "200".
        /// </summary>
        private string strCode = JGeneral.JString._error;
        /// <summary>
        /// Several methods append to this with += and only continue when it is still empty
        /// (AMS_ForgetPassword, Sf_getalletforbind, AMS_autologin, AMS_appclose, Checkidentpower),
        /// so a message left by an earlier call would stop them.
        /// </summary>
        private string strMsg = string.Empty;
        /// <summary>
        /// Shared response body. Methods append JSON objects that end in a comma, and the return
        /// statements trim the last comma before passing the text on.
        /// </summary>
        private System.Text.StringBuilder _json = new StringBuilder();
        /// <summary>
        /// Stays 0 until AMS_UserBindforet sets 1 on a successful bind or -1 on an exception, or
        /// Sf_getalletforbind sets 4 on failure; AMS_UserBindforet appends its placeholder payload
        /// only while the value is still 0.
        /// </summary>
        private Int16 _resultKind = 0;

        /// <summary>
        /// 调用HttpContext
        /// </summary>
        /// <param name="_c"></param>
        public AMS_Login(System.Web.HttpContext _c)
        {
            // Only the context is stored; all other fields keep their initializers, so strCode
            // begins as the error code and strMsg as empty.
            this.Context = _c;
        }

        /// <summary>
        /// 执行APP登录
        /// </summary>
        public string AMS_LoginTap()
        {
            // Phone-and-password login. It finds the active app account by phone, compares the
            // decrypted stored password, then writes the login row and a login log in one
            // transaction. It replies with a new session token plus the latest pregnancy and
            // operator binding ids. Every failure leaves strCode at its initial error value, and
            // the reason goes into strMsg.
            ArrayList arr = new ArrayList();
            StringBuilder json = new StringBuilder();
            // Absent parameters become "" rather than null, so the SQL text and the later string
            // comparisons never receive null.
            string lxdh = string.IsNullOrEmpty(Context.Request["lxdh"]) ? "" : Context.Request["lxdh"];
            string mm = string.IsNullOrEmpty(Context.Request["mm"]) ? "" : Context.Request["mm"];
            string model = string.IsNullOrEmpty(Context.Request["model"]) ? "" : Context.Request["model"];
            string uuid = string.IsNullOrEmpty(Context.Request["uuid"]) ? "" : Context.Request["uuid"];
            string cid = string.IsNullOrEmpty(Context.Request["cid"]) ? "" : Context.Request["cid"];
            bool loginResult = true;
            try
            {
                //登录方法
                loginCzy loginCzy = dbll.bloginCzy.Login(lxdh, mm, ref loginResult, ref strMsg);

                // Placeholder model; it is replaced by the stored record when the phone lookup
                // below finds an account.
                dm_app_user appUser = new dm_app_user();
                // Only accounts with zt=0 count. GetSingle yields the first column of the first
                // row, or null when no row matches, and null leads to the account-not-found
                // message with nothing written.
                object mqusrid = DbHelper.GetSingle("select userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where lxdh_sj='" + SqlStr(lxdh) + "' and zt=0");
                if (mqusrid != null)
                {
                    // The account is loaded by the userid returned above, so its stored mm is the
                    // DES hex written at registration or password reset.
                    appUser = dbll.bDmappuser.GetModel(mqusrid.ToString());
                    // The stored hex is decrypted with the shared DES key and compared to the
                    // plaintext request value. A mismatch sets the wrong-password message, and no
                    // login row or log is written.
                    if (mm == EncryDec.endDESDecryptStrFromHex(appUser.mm, eroStandComm.DefaultValue.const_deskey))
                    {
                        //更新登录创建Model与在线状态更新
                        String stoken = JString.GetStoken();
                        dm_yh_login yh_login = new dm_yh_login();
                        // The existing login row is looked up by the dwid and czyid of the
                        // operator returned by dbll.bloginCzy.Login, not by the app account.
                        yh_login = dbll.bDmyhlogin.GetModel(loginCzy.dwid, loginCzy.czyid);
                        // An existing row keeps its keys and only has the token, device details,
                        // cid and status refreshed; the token replaces any earlier one, which is
                        // what AMS_TODO compares to detect a login on another device.
                        if (yh_login != null)
                        {
                            yh_login.app_stoken = stoken;
                            yh_login.app_model = model;
                            yh_login.app_uuid = uuid;
                            yh_login.cid = cid;
                            yh_login.zt = 0;
                            yh_login.last_modified = System.DateTime.Now;
                        }
                        else
                        {
                            // With no existing row, a new one is keyed by the app user id as dwid
                            // and the phone number as czyid; AMS_TODO later finds it again by that
                            // phone number.
                            yh_login = new dm_yh_login();
                            yh_login.dwid = appUser.userid;
                            yh_login.czyid = appUser.lxdh_sj;
                            yh_login.app_stoken = stoken;
                            yh_login.app_model = model;
                            yh_login.app_uuid = uuid;
                            yh_login.cid = cid;
                            yh_login.zt = 0;
                            yh_login.last_modified = System.DateTime.Now;
                        }
                        // InsertUpdateSqlForValue produces a single statement. Collecting it with
                        // the log insert in arr lets ExecuteSqlTran apply both together, and any
                        // exception jumps to the catch before the success payload is built.
                        arr.Add(dbll.bDmyhlogin.InsertUpdateSqlForValue(yh_login));
                        //创建登录日志
                        rz_yh_login rzYh = new rz_yh_login();
                        rzYh.dwid = appUser.userid;
                        rzYh.czyid = appUser.lxdh_sj;
                        // "mb" tags the log entry as a mobile login. The ip and address columns
                        // receive the device uuid and model, not a network address.
                        rzYh.lx = "mb";
                        rzYh.rq = DateTime.Now;
                        rzYh.ip = uuid;
                        rzYh.address = model;
                        rzYh.zt = 0;
                        arr.Add(dbll.bRzyhlogin.AddSql(rzYh));

                        //执行
                        JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                        // Each builder holds a single {"sfid":...} object that is spliced into the
                        // main reply as a nested object.
                        StringBuilder ycfJson = new StringBuilder();
                        StringBuilder czyJson = new StringBuilder();

                        //获取绑定到的身份数量
                        object bdnum = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0");

                        // Sorting by ty first puts rows with ty=0 ahead, and the newest of those
                        // comes first; GetSingle keeps only that first sfid.
                        object ycfsfid = JDBGeneral.DbHelper.GetSingle("select sfid from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='ycf' and zt=0 order by ty,last_modified desc ");
                        // Latest active operator binding for the account, or null when none
                        // exists.
                        object czysfid = JDBGeneral.DbHelper.GetSingle("select sfid from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='czy' and zt=0 order by last_modified desc ");
                        object etsfid = JDBGeneral.DbHelper.GetSingle("select sfid from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='et' and zt=0 order by last_modified desc ");

                        // String.Format renders a null argument as an empty string, so an account
                        // without a binding yields {"sfid":""} rather than failing.
                        ycfJson.AppendFormat("{{\"sfid\":\"{0}\"}},", ycfsfid);
                        czyJson.AppendFormat("{{\"sfid\":\"{0}\"}},", czysfid);
                        // The reply echoes the stored token, model and uuid with the account's bd
                        // flag, name, phone and id, plus the count of active bindings; the
                        // trailing comma is trimmed in the return statement.
                        json.AppendFormat("{{\"app_stoken\":\"{0}\",\"app_model\":\"{1}\",\"app_uuid\":\"{2}\",\"bd\":\"{3}\",\"bd_num\":\"{4}\",\"xm\":\"{5}\",\"lxdh\":\"{6}\",\"userid\":\"{7}\",\"ycf\":{8},\"czy\":{9}}},", 
                                   yh_login.app_stoken, yh_login.app_model, yh_login.app_uuid, appUser.bd, bdnum, appUser.xm, appUser.lxdh_sj, appUser.userid, ycfJson.ToString().TrimEnd(','), czyJson.ToString().TrimEnd(','));
                        // Success code and message are set only after the transaction and all
                        // lookups have completed without an exception.
                        strCode = JGeneral.JString._ok;
                        strMsg = "登录成功!";
                    }
                    else
                    {
                        strMsg = "密码不正确";
                    }
                }
                else
                {
                    strMsg = "账号不存在";
                }
            }
            catch (Exception ex)
            {
                // The exception text, passed through JString.ReplaceAll, becomes the message, and
                // strCode keeps its error value.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // The payload goes under "state"; it is empty text on every failure path because json
            // was only filled on success.
            return JString.AppCallBackCode(strCode, strMsg, "state", json.ToString().TrimEnd(','));
        }

        private enum Strength
        {
            Invalid = 0,    // Empty string
            Weak = 1,       // Contains only one character type and has length <= 6
            Normal = 2,     // Contains two character types or has length > 6
            Strong = 3      // Contains three character types or has length > 10
        }

        private static Strength PasswordStrength(string password)
        {
            if (password == "")
                return Strength.Invalid;

            int numbers = 0, letters = 0, others = 0;
            // Track number, letter, and other character counts
            foreach (char c in password)
            {
                if (c >= '0' && c <= '9')
                    ++numbers;
                else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                    ++letters;
                else
                    ++others;
            }

            // If it's a single character type, call it weak or invalid
            if (letters == 0 && others == 0)
                return Strength.Weak;
            if (numbers == 0 && letters == 0)
                return Strength.Weak;
            if (numbers == 0 && others == 0)
                return Strength.Weak;
            if (password.Length <= 6)
                return Strength.Weak;

            // We're two types, so it's normal
            if (letters == 0)
                return Strength.Normal;
            if (others == 0)
                return Strength.Normal;
            if (numbers == 0)
                return Strength.Normal;
            if (password.Length <= 10)
                return Strength.Normal;

            // Otherwise strong...
            return Strength.Strong;
        }

        /// <summary>
        /// 移动手机用户注册
        /// </summary>
        public string AMS_RegSave()
        {
            // Registers a new app account from a name, phone number, SMS code and password. It
            // requires an unexpired code, rejects a phone that already has an active account,
            // inserts the account, then writes a login row and a login log. It expires the phone's
            // codes and replies with a fresh token and empty bindings.
            StringBuilder backJson = new StringBuilder();
            ArrayList arr = new ArrayList();

            string json = "faile";
            string Msg = string.Empty;

            try
            {
                // These four values are read without null defaults; SqlStr passes null through, so
                // an absent phone or code makes the check query compare against an empty literal.
                string regCname = Context.Request["regCname"];
                string regNumber = Context.Request["regNumber"];
                string regYzm = Context.Request["regYzm"];
                string regPsd = Context.Request["regPsd"];
                string model = string.IsNullOrEmpty(Context.Request["model"]) ? "" : Context.Request["model"];
                string uuid = string.IsNullOrEmpty(Context.Request["uuid"]) ? "" : Context.Request["uuid"];
                string cid = string.IsNullOrEmpty(Context.Request["cid"]) ? "" : Context.Request["cid"];

                // Only a code row matching phone and code whose expiry dqsj is at or after the
                // current time passes; the time is formatted as yyyy-MM-dd HH:mm:ss inside the SQL
                // text.
                string sql = "select * from " + DbHelper._DataBaseDm + ".dbo.dm_yzm where yhdm='" + SqlStr(regNumber) + "' and yzm='" + SqlStr(regYzm) + "' and dqsj>='" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                object ck = DbHelper.GetSingle(sql);
                // A missing or expired code sets Msg, and the registration block below is skipped
                // entirely, so nothing is written.
                if (ck == null)
                {
                    Msg = "验证码已过期!";
                }

                //添加基本信息表
                string gsrdm = string.Empty;
                string ip = string.Empty;
                string address = string.Empty;
                // Msg doubles as the error flag: every later step runs only while it is still
                // empty.
                if (string.IsNullOrEmpty(Msg))
                {
                    dm_app_user app_User = new dm_app_user();
                    try
                    {
                        // The new account id comes from JImportData.GetTableid applied to a
                        // 10-character random string.
                        app_User.userid = JDBGeneral.JImportData.GetTableid(JString.GetRandom(10));
                        app_User.lxdh_sj = regNumber;
                        app_User.xm = regCname;
                        // The password is stored as DES hex with the same key AMS_LoginTap uses to
                        // decrypt it, so both places must use that key.
                        app_User.mm = EncryDec.encDESEncryptStrToHex(regPsd, eroStandComm.DefaultValue.const_deskey);
                        // zt=0 marks the account active, which is the state every phone lookup in
                        // this class filters on.
                        app_User.zt = (Byte)0;
                        app_User.bd = false;
                        app_User.last_modified = System.DateTime.Now;
                        // The insert statement is queued before the duplicate check; if RegVal
                        // reports the phone as taken, arr is discarded without being executed.
                        arr.Add(dbll.bDmappuser.AddSql(app_User));

                        // RegVal returns "" when no active account has this phone, so a non-empty
                        // result both blocks registration and becomes the reply message.
                        Msg = RegVal(regNumber);
                        if (string.IsNullOrEmpty(Msg))
                        {
                            //执行
                            JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                            //更新登录状态
                            string stoken = JString.GetStoken();
                            dm_yh_login yh_login = new dm_yh_login();
                            // The login-row lookup uses the operator held in the Czy field rather
                            // than the new account.
                            yh_login = dbll.bDmyhlogin.GetModel(Czy.dwid, Czy.czyid);
                            if (yh_login != null)
                            {
                                yh_login.app_stoken = stoken;
                                yh_login.app_model = model;
                                yh_login.app_uuid = uuid;
                                yh_login.cid = cid;
                                yh_login.zt = 0;
                                yh_login.last_modified = System.DateTime.Now;
                            }
                            else
                            {
                                // A new login row is keyed by the new account id and the phone
                                // number, matching the keys AMS_LoginTap uses for app accounts.
                                yh_login = new dm_yh_login();
                                yh_login.dwid = app_User.userid;
                                yh_login.czyid = app_User.lxdh_sj;
                                yh_login.app_stoken = stoken;
                                yh_login.app_model = model;
                                yh_login.app_uuid = uuid;
                                yh_login.cid = cid;
                                yh_login.zt = 0;
                                yh_login.last_modified = System.DateTime.Now;
                            }
                            // This write and the log insert below run as separate statements
                            // outside the earlier transaction; by now the account insert is
                            // already committed, so a failure here leaves the account in place and
                            // reports the exception.
                            JDBGeneral.DbHelper.ExecuteSql(dbll.bDmyhlogin.InsertUpdateSqlForValue(yh_login));
                            //创建登录日志
                            rz_yh_login rzYh = new rz_yh_login();
                            rzYh.dwid = app_User.userid;
                            rzYh.czyid = app_User.lxdh_sj;
                            // Same "mb" tag and uuid/model columns as the login path, so
                            // registration also counts as a mobile login in the log.
                            rzYh.lx = "mb";
                            rzYh.rq = DateTime.Now;
                            rzYh.ip = uuid;
                            rzYh.address = model;
                            rzYh.zt = 0;
                            JDBGeneral.DbHelper.ExecuteSql(dbll.bRzyhlogin.AddSql(rzYh));

                            // This local json flag is assigned but the reply is built from
                            // backJson.
                            json = "success";
                            strCode = JGeneral.JString._ok;
                            Msg = "注册成功！";

                            // Setting dqsj to the current time makes every code for this phone
                            // fail the dqsj >= now test from then on, so a code cannot register
                            // twice.
                            JDBGeneral.DbHelper.GetSingle("update " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_yzm set dqsj=getdate() where yhdm='" + SqlStr(regNumber) + "'");

                            StringBuilder _YCF_int = new StringBuilder();
                            StringBuilder _CZY_int = new StringBuilder();
                            // A brand-new account has no bindings, so both nested objects carry an
                            // empty sfid and bd_num is sent as "0".
                            _YCF_int.AppendFormat("{{\"sfid\":\"{0}\"}},", "");
                            _CZY_int.AppendFormat("{{\"sfid\":\"{0}\"}},", "");

                            backJson.AppendFormat("{{\"app_stoken\":\"{0}\",\"app_model\":\"{1}\",\"app_uuid\":\"{2}\",\"bd\":\"{3}\",\"bd_num\":\"{4}\",\"xm\":\"{5}\",\"lxdh\":\"{6}\",\"userid\":\"{7}\",\"ycf\":{8},\"czy\":{9}}},",
                                         yh_login.app_stoken, yh_login.app_model, yh_login.app_uuid, app_User.bd, "0", app_User.xm, app_User.lxdh_sj, app_User.userid, _YCF_int.ToString().TrimEnd(','), _CZY_int.ToString().TrimEnd(','));

                            // The request thread pauses for two seconds before the success reply
                            // is sent.
                            System.Threading.Thread.Sleep(2000);
                            // Success returns here; every other outcome falls through to the final
                            // return with strCode still at its initial error value.
                            return JString.AppCallBackCode(strCode, Msg, "state", backJson.ToString().TrimEnd(','));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures during account creation or the later writes land here, and
                        // their text replaces Msg.
                        Msg = JString.ReplaceAll(ex.Message.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as the code-check query.
                Msg = JString.ReplaceAll(ex.Message.ToString());
            }

            // On failure backJson is empty, so the payload under "state" is empty text.
            return JString.AppCallBackCode(strCode, Msg, "state", backJson.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 校验账号是否存在
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public static string RegVal(string dm)
        {
            // Static check shared with registration. It returns "" when no active (zt=0) account
            // has this phone, otherwise the account-exists message, and callers treat empty as
            // "phone is free".
            StringBuilder sb = new StringBuilder();
            object ck = DbHelper.GetSingle("select userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where zt=0 and lxdh_sj='" + SqlStr(dm) + "'");
            if (ck != null)
            {
                sb.AppendFormat("账号已存在!");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        public string AMS_ForgetPassword()
        {
           // Password reset by SMS code. A valid code for the phone leads to a random six-digit
           // temporary password, which is stored encrypted, sent by SMS and confirmed in the
           // message; the phone's codes are then expired. The SMS gateway's reply is returned as
           // data.
           string back = string.Empty;
           ArrayList arr = new ArrayList();
            try
            {
                string yzm = Context.Request["yzm"];
                string lxdh = Context.Request["lxdh"];

                // The code must match the phone and have a dqsj not earlier than the current time,
                // which here is concatenated using DateTime's default string form.
                object ck = DbHelper.GetSingle("select * from " + DbHelper._DataBaseDm + ".dbo.dm_yzm where yhdm='" + SqlStr(lxdh) + "' and yzm='" + SqlStr(yzm) + "' and dqsj>='" + System.DateTime.Now + "'");
                if (ck == null)
                {
                    strMsg = "验证码已过期!";
                }

                // Relies on strMsg being empty on entry, so only the failed code check above can
                // stop the reset.
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Only an active account can be reset; otherwise the user-not-found message is
                    // returned and nothing is changed.
                    object user = DbHelper.GetSingle("select userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where lxdh_sj='" + SqlStr(lxdh) + "' and  zt=0");
                    if (user != null)
                    {
                        dm_app_user appUser = dbll.bDmappuser.GetModel(user.ToString());

                        //产生随机密码
                        long rdnum = SecureRandomNumber(100000, 999999);
                        // SecureRandomNumber(100000, 999999) returns a value from 100000 to
                        // 999998, so the temporary password always has six digits; it is encrypted
                        // the same way as at registration.
                        appUser.mm = EncryDec.encDESEncryptStrToHex(rdnum.ToString(), eroStandComm.DefaultValue.const_deskey);
                        appUser.last_modified = System.DateTime.Now;
                        // The new password is saved before the SMS is sent, so if SendDx throws,
                        // the stored password has already changed while the reply reports the
                        // error.
                        DbHelper.ExecuteSql(dbll.bDmappuser.UpdateSql(appUser));

                        APPSjyz appYz = new APPSjyz();
                        // The SMS text includes the temporary password; SendDx's return string is
                        // passed back as the reply's data.
                        back = appYz.SendDx(lxdh, "您的临时密码为:" + rdnum.ToString() + ",请登录系统后重新设置。【welvalia】");

                        strCode = JGeneral.JString._ok;
                        strMsg = "密码更新成功,新密码已发送到手机" + lxdh;

                        // Expires all codes for this phone by setting dqsj to now, the same way
                        // registration does.
                        DbHelper.GetSingle("update " + DbHelper._DataBaseDm + ".dbo.dm_yzm set dqsj=getdate() where yhdm='" + SqlStr(lxdh) + "'");
                    }
                    else
                    {
                        strMsg = "用户不存在!";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", back);
        }

        /// <summary>
        /// 忘记密码验证码
        /// </summary>
        public string YzmSend()
        {
            // Sends an SMS verification code to the phone given as "number". The code and its
            // expiry are stored in dm_yzm, which registration and password reset check against.
            string lxdh = Context.Request["number"];

            string ztt = string.Empty;

            try
            {
                // Six-digit code in the range 100000 to 999998.
                long rdnum = SecureRandomNumber(100000, 999999);

                dm_yzm yzm = new dm_yzm();
                yzm.yhdm = lxdh;
                yzm.yzlx = "phone";
                yzm.yzm = rdnum.ToString();
                yzm.sendType = "验证码";
                // The expiry is one hour after now; AMS_RegSave and AMS_ForgetPassword accept the
                // code while their current time is not past dqsj.
                yzm.dqsj = System.DateTime.Now.AddHours(1);
                // InsertUpdateSqlForValue writes a single insert-or-update statement for this
                // phone's code record, executed on its own.
                DbHelper.ExecuteSql(dbll.bDmyzm.InsertUpdateSqlForValue(yzm));

                APPSjyz appYz = new APPSjyz();
                // The SMS is sent only after the code is stored, so a failed send still leaves a
                // valid code in the table.
                ztt = appYz.SendDx(lxdh, "您的验证码为:" + rdnum.ToString() + ",有效期10分钟。【welvalia】");

                // Success is reported once SendDx returns without throwing; its result string goes
                // back as data.
                strCode = JGeneral.JString._ok;
                strMsg = "验证码已发送至您的手机";
            }
            catch (Exception ex)
            {
                // The failure message prefixes the exception text and ends with a stray quote
                // character taken literally from the code.
                strMsg = "发送失败！失败原因:" + JString.ReplaceAll(ex.Message.ToString()) + "'";
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", ztt);
        }

        /// <summary>
        /// AMS初始化数据
        /// </summary>
        public string AMS_Init()
        {
            try
            {
                // Builds the first-run data package. Every caller gets regions, units and the
                // dictionary; a dxlb containing "czy" adds operator-scoped units and staff, and
                // one containing "fn" adds the care-guidance texts. For example, dxlb "czy,fn"
                // gets all five parts.
                StringBuilder json = new StringBuilder();
                string dxlb = Context.Request["dxlb"];
                // The first object is written straight into _json; dxlb selects which timestamps
                // AMS_Init_Xzdq and AMS_Init_Sydw report.
                _json.AppendFormat("{{\"dm_xzdq\":{0},\"dm_dwdm\":{1},\"dm_sjzd\":{2}}},", AMS_Init_Xzdq(dxlb), AMS_Init_Sydw(dxlb), AMS_Init_Sjzd());
                // A null dxlb makes IndexOf throw; the catch then reports the error while _json
                // still holds the first object.
                if (dxlb.IndexOf("czy") > -1)
                {
                    // The operator comes from the czyid parameter and the unit from that
                    // operator's dwid, so an unknown czyid throws on the next line and is caught.
                    dm_qxgl_czy czyModel = dbll.bDmqxglczy.GetModel(Context.Request["czyid"]);
                    dm_dwdm dwm = dbll.bDmdwdm.GetModel(czyModel.dwid);
                    string czy_dwid = czyModel.dwid;
                    // JString.GetDqid_xq combines the operator level with the unit's region to get
                    // the region scope that AMS_Init_Xqdw filters on.
                    string czy_dqid = JString.GetDqid_xq(czyModel.czyjb, dwm.dqid);
                    // The extra parts are separate objects, so the data ends up as a
                    // comma-separated sequence such as
                    // {"dm_xzdq":...},{"dm_xqdw":...},{"dm_ycf_bjzd_yq_yz":...}.
                    json.AppendFormat("{{\"dm_xqdw\":{0},\"dm_dw_rydm\":{1}}},", AMS_Init_Xqdw(JString.ShorDqid(czy_dqid)), AMS_Init_Rydm(czy_dwid));
                }
                if (dxlb.IndexOf("fn") > -1)
                {
                    json.AppendFormat("{{\"dm_ycf_bjzd_yq_yz\":{0}}},", AMS_Init_Ycf_Bjzd());
                }
                // The extras are appended after the base object's trailing comma, which is why
                // only the final comma is trimmed at the return.
                _json.Append(json.ToString().TrimEnd(','));
                strCode = JGeneral.JString._ok;
                strMsg = "数据包获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// APP检测更新
        /// </summary>
        public string AMS_Data_Update()
        {
            // Answers whether any cached table on the device is stale. The client sends a JSON
            // list of table names with its last_modified times; the first table whose server time
            // is more than three seconds newer turns the reply to "update", otherwise it stays
            // "none".
            string update = "none";
            try
            {
                // An empty or absent data parameter skips the check, leaving strCode at the error
                // value and _json empty.
                if (!string.IsNullOrEmpty(Context.Request["data"]))
                {
                    //检测是否需要升级数据
                    List<ListUpdate> listUpdate = AMS_Data(Context.Request["data"]);
                    // dxlb picks the row set in dm_app_update, so the same table name can have
                    // different timestamps for different client kinds.
                    string dxlb = Context.Request["dxlb"];
                    foreach (ListUpdate list in listUpdate)
                    {
                        string bm = list.bm;
                        // An empty client time counts as now; only a server timestamp more than
                        // three seconds in the future would then trigger an update. A malformed
                        // time makes Convert.ToDateTime throw into the catch.
                        DateTime modifed = string.IsNullOrEmpty(list.last_modified) ? System.DateTime.Now : Convert.ToDateTime(list.last_modified);
                        // Tables with no dm_app_update row for this dxlb are ignored.
                        dm_app_update _appUpdate = dbll.bDmappupdate.GetModel(dxlb, list.bm);
                        if (_appUpdate != null)
                        {
                            // Example: client 10:00:00 plus three seconds is 10:00:03; a server
                            // time of 10:00:02 means current, and 10:00:05 means stale.
                            if (System.DateTime.Compare(modifed.AddSeconds(3), _appUpdate.last_modified) < 0)
                            {
                                update = "update";
                                // The loop stops at the first stale table because one is enough to
                                // answer "update".
                                break;
                            }
                        }
                    }
                    strCode = JGeneral.JString._ok;
                    strMsg = "检测成功";
                    // Reply shape is {"update":"none"} or {"update":"update"}.
                    _json.AppendFormat("{{\"update\":\"{0}\"}},", update);
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获取JSON
        /// </summary>
        /// <param name="jsonString">json文本</param>
        /// <returns></returns>
        private List<ListUpdate> AMS_Data(string jsonString)
        {
            // DataContractJsonSerializer maps a JSON array such as
            // [{"bm":"dm_sjzd","last_modified":"..."}] onto ListUpdate items; malformed text
            // throws, and each caller's catch turns that into an error reply.
            DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(List<ListUpdate>));
            // The JSON text is UTF-8 encoded into an in-memory stream because the serializer reads
            // from a stream.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            List<ListUpdate> ob = (List<ListUpdate>)json.ReadObject(stream);
            return ob;
        }


        /// <summary>
        /// App执行更新
        /// </summary>
        public string AMS_Data_DoUpdate()
        {
            // Rebuilds only the stale tables. hashs and sqls are parallel lists: index i in hashs
            // names a table, and index i in sqls holds that table's fresh JSON, so additions must
            // always go in pairs.
            ArrayList hashs = new ArrayList();
            ArrayList sqls = new ArrayList();
            try
            {
                // Without a data parameter nothing is built and strCode stays at the error value.
                if (!string.IsNullOrEmpty(Context.Request["data"]))
                {
                    string dxlb = Context.Request["dxlb"];
                    List<ListUpdate> listUpdate = AMS_Data(Context.Request["data"]);
                    foreach (ListUpdate list in listUpdate)
                    {
                        string bm = list.bm;
                        // Same staleness test as AMS_Data_Update, with an empty client time
                        // treated as now and a three-second tolerance.
                        DateTime modifed = string.IsNullOrEmpty(list.last_modified) ? System.DateTime.Now : Convert.ToDateTime(list.last_modified);
                        dm_app_update _appUpdate = dbll.bDmappupdate.GetModel(dxlb, list.bm);
                        if (_appUpdate != null)
                        {
                            if (System.DateTime.Compare(modifed.AddSeconds(3), _appUpdate.last_modified) < 0)
                            {
                                // The three shared tables are rebuilt here, and continue skips the
                                // rest of the loop body for them.
                                switch (bm)
                                {
                                    case "dm_xzdq":
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Xzdq(dxlb).TrimEnd(','));
                                        continue;
                                    case "dm_dwdm":
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Sydw(dxlb).TrimEnd(','));
                                        continue;
                                    case "dm_sjzd":
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Sjzd().TrimEnd(','));
                                        continue;
                                }

                                // Other table names reach the operator- and maternal-specific
                                // checks; a name that matches none of the branches adds nothing.
                                if (dxlb.IndexOf("czy") > -1)
                                {
                                    // GetOperator runs once per stale operator table and replaces
                                    // the Czy field with the operator for the "key" parameter.
                                    loginCzy appCzy = GetOperator(Context.Request["key"]); //时间复杂
                                    string czy_dwid = appCzy.dwid;
                                    // The region scope for AMS_Init_Xqdw comes from the operator
                                    // level and region, as in AMS_Init.
                                    string czy_dqid = JString.GetDqid_xq(appCzy.czyjb, appCzy.dqid);
                                    if (bm == "dm_xqdw")
                                    {
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Xqdw(JString.ShorDqid(czy_dqid)).TrimEnd(','));
                                    }
                                    if (bm == "dm_dw_rydm")
                                    {
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Rydm(czy_dwid).TrimEnd(','));
                                    }
                                }
                                if (dxlb.IndexOf("fn") > -1)
                                {
                                    // The guidance table is only served when dxlb contains "fn".
                                    if (bm == "dm_ycf_bjzd_yq_yz")
                                    {
                                        hashs.Add(bm);
                                        sqls.Add(AMS_Init_Ycf_Bjzd().TrimEnd(','));
                                    }
                                }
                            }
                        }
                    }

                    // The pairs become one object: for example, stale dm_xzdq and dm_sjzd give
                    // {"dm_xzdq":{...},"dm_sjzd":{...}}.
                    StringBuilder js = new StringBuilder();
                    for (int i = 0; i < hashs.Count; i++)
                    {
                        js.Append("\"" + hashs[i] + "\":" + sqls[i] + ",");
                    }

                    // With nothing stale the reply data is an empty object "{}", still with a
                    // success code.
                    _json.Append("{"+js.ToString().TrimEnd(',')+"},");

                    strCode = JGeneral.JString._ok;
                    strMsg = "检测成功";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// AMS初始化行政大区
        /// </summary>
        private string AMS_Init_Xzdq(string dxlb)
        {
            // Builds the region tree with its timestamp: level-2 regions at the root, each nesting
            // levels 3, 4 and 5 through the AMS_Init_Xzdq_3/4/5 helpers. Every node below the root
            // costs one further query, so the query count grows with the number of regions.
            StringBuilder json = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            // The layer count is sent as the string "3" next to the data.
            int glayer = 3;
            // The timestamp comes from dm_app_update for this dxlb and table, the value
            // AMS_Data_Update later compares with the client's copy.
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified(dxlb, "dm_xzdq");
            // Root nodes are level-2 regions that are enabled (zt equal to Status.rule.qy) and
            // have ty=0, in dqid order.
            DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where xzjb=2 and zt=" + (Byte)Status.rule.qy + " and ty=0 order by dqid asc").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // Each root carries xzdqid as value and dqmc as text; its children array is built
                // by AMS_Init_Xzdq_3 for level 3.
                sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"dqid\":\"{2}\",\"dqfhmc\":\"{3}\",\"xzjb\":\"{4}\",\"jb\":\"{5}\",\"children\":{6}}},",
                    dr["xzdqid"], dr["dqmc"], dr["dqid"], dr["dqfhmc"], dr["xzjb"], dr["jb"], "[" + AMS_Init_Xzdq_3(dr["dqid"].ToString(), 3).TrimEnd(',') + "]");
            }
            dt.Dispose();
            // The result is {"last_modified":...,"layer":"3","data":[...]} with no trailing comma.
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"layer\":\"{1}\",\"data\":{2}}},", lastmodifed, glayer, "[" + sb.ToString().TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }
        private string AMS_Init_Xzdq_3(string dqid, byte xzjb)
        {
            // Returns the comma-separated child nodes of one region for the given level, each with
            // its own level-4 children; the caller adds the brackets.
            StringBuilder json = new StringBuilder();
            DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where xzjb='" + xzjb + "' and zt=" + (Byte)Status.rule.qy + " and dqid_f='" + SqlStr(dqid) + "' and ty=0 order by dqid asc").Tables[0];
            // A blank entry always comes first, so even a region without children yields one item
            // and pickers start with an empty choice.
            json.Append("{\"value\":\"\",\"text\":\" \",\"dqid\":\"\",\"dqfhmc\":\"\",\"xzjb\":\"\",\"jb\":\"\"},");
            foreach (DataRow dr in dt.Rows)
            {
                StringBuilder sb = new StringBuilder();
                // Same fields as the root nodes, with children taken from the level-4 helper.
                json.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"dqid\":\"{2}\",\"dqfhmc\":\"{3}\",\"xzjb\":\"{4}\",\"jb\":\"{5}\",\"children\":{6}}},",
                    dr["xzdqid"], dr["dqmc"], dr["dqid"], dr["dqfhmc"], dr["xzjb"], dr["jb"], "[" + AMS_Init_Xzdq_4(dr["dqid"].ToString(), 4).TrimEnd(',') + "]");
            }
            dt.Dispose();
            return json.ToString().TrimEnd(',');
        }
        private string AMS_Init_Xzdq_4(string dqid, byte xzjb)
        {
            // Level-4 children of one region, each nesting its level-5 children, with the same
            // leading blank entry.
            StringBuilder json = new StringBuilder();
            DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where xzjb='" + xzjb + "' and zt=" + (Byte)Status.rule.qy + " and dqid_f='" + SqlStr(dqid) + "' and ty=0 order by dqid asc").Tables[0];
            json.Append("{\"value\":\"\",\"text\":\" \",\"dqid\":\"\",\"dqfhmc\":\"\",\"xzjb\":\"\",\"jb\":\"\"},");
            foreach (DataRow dr in dt.Rows)
            {
                StringBuilder sb = new StringBuilder();
                json.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"dqid\":\"{2}\",\"dqfhmc\":\"{3}\",\"xzjb\":\"{4}\",\"jb\":\"{5}\",\"children\":{6}}},",
                    dr["xzdqid"], dr["dqmc"], dr["dqid"], dr["dqfhmc"], dr["xzjb"], dr["jb"], "[" + AMS_Init_Xzdq_5(dr["dqid"].ToString(), 5).TrimEnd(',') + "]");
            }
            dt.Dispose();
            return json.ToString().TrimEnd(',');
        }
        private string AMS_Init_Xzdq_5(string dqid, byte xzjb)
        {
            // Level-5 children are leaves: they have no children key, which ends the nesting.
            StringBuilder json = new StringBuilder();
            DataTable dt = DbHelper.Query("select * from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where xzjb='" + xzjb + "' and zt=" + (Byte)Status.rule.qy + " and dqid_f='" + SqlStr(dqid) + "' and ty=0 order by dqid asc").Tables[0];
            // The blank leading entry appears at this level too, so every child list in the tree
            // begins with it.
            json.Append("{\"value\":\"\",\"text\":\" \",\"dqid\":\"\",\"dqfhmc\":\"\",\"xzjb\":\"\",\"jb\":\"\"},");
            foreach (DataRow dr in dt.Rows)
            {
                StringBuilder sb = new StringBuilder();
                json.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"dqid\":\"{2}\",\"dqfhmc\":\"{3}\",\"xzjb\":\"{4}\",\"jb\":\"{5}\"}},",
                    dr["xzdqid"], dr["dqmc"], dr["dqid"], dr["dqfhmc"], dr["xzjb"], dr["jb"]);
            }
            dt.Dispose();
            return json.ToString().TrimEnd(',');
        }

        /// <summary>
        /// AMS初始化所属范围单位
        /// </summary>
        private string AMS_Init_Xqdw(string dqid)
        {
            // Units under the operator's region scope: dqid LIKE prefix% matches every unit whose
            // region code starts with the shortened scope passed in, ordered by level.
            StringBuilder sb = new StringBuilder();
            StringBuilder json = new StringBuilder();
            // The timestamp is always read for client kind "czy", whatever the caller's dxlb.
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified("czy", "dm_dwdm");
            sb.Append("select dwid as value,mc as text from " + DbHelper._DataBaseDm + ".dbo.dm_dwdm where zt=" + (Byte)Status.rule.qy + " and dqid like '" + SqlStr(dqid) + "%' order by xzjb asc;");
            DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
            dt.Dispose();
            // Reply shape {"last_modified":...,"data":[{"value":dwid,"text":mc},...]}.
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"data\":{1}}},", lastmodifed, "[" + JString.DataTableToJson(dt).TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }

        /// <summary>
        /// AMS初始化单位
        /// </summary>
        private string AMS_Init_Sydw(string dxlb)
        {
            // All enabled units with no region filter; the timestamp follows the caller's dxlb,
            // unlike AMS_Init_Xqdw.
            StringBuilder sb = new StringBuilder();
            StringBuilder json = new StringBuilder();
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified(dxlb, "dm_dwdm");
            sb.Append("select dwid as value,mc as text from " + DbHelper._DataBaseDm + ".dbo.dm_dwdm where zt=" + (Byte)Status.rule.qy + " order by xzjb asc;");
            DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
            dt.Dispose();
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"data\":{1}}},", lastmodifed, "[" + JString.DataTableToJson(dt).TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }

        /// <summary>
        /// AMS初始化人员
        /// </summary>
        private string AMS_Init_Rydm(string dwid)
        {
            // Staff of one unit as value/text pairs (ryid, xm), with the timestamp read under
            // "czy".
            StringBuilder sb = new StringBuilder();
            StringBuilder json = new StringBuilder();
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified("czy", "dm_dw_rydm");
            sb.Append("select ryid as value,xm as text from " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm where zt=" + (Byte)Status.rule.qy + " and dwid='" + SqlStr(dwid) + "'");
            DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
            dt.Dispose();
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"data\":{1}}},", lastmodifed, "[" + JString.DataTableToJson(dt).TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }

        /// <summary>
        /// AMS初始化数据字典
        /// </summary>
        private string AMS_Init_Sjzd()
        {
            // Dictionary categories whose parent zdlbid_f is not '-1', ordered by parent, each
            // nesting its items from AMS_Init_SjzdXm.
            StringBuilder sb = new StringBuilder();
            StringBuilder json = new StringBuilder();
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified("czy", "dm_sjzd");
            DataTable dt = DbHelper.Query("select sjid as value,zdlbid,lb,mc as text from " + DbHelper._DataBaseDm + ".dbo.dm_sjzd_lb where zt=" + (Byte)Status.rule.qy + " and zdlbid_f<>'-1'  order by zdlbid_f asc").Tables[0];
            dt.Dispose();
            foreach (DataRow dr in dt.Rows)
            {
                // Each category carries sjid as value, mc as text, its own zdlbid and lb, and a
                // children array of its items.
                sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"zdlbid\":\"{2}\",\"lb\":\"{3}\",\"children\":{4}}},",
                                dr["value"], dr["text"], dr["zdlbid"], dr["lb"], "[" + AMS_Init_SjzdXm(dr["zdlbid"].ToString()).TrimEnd(',') + "]");
            }
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"data\":{1}}},", lastmodifed, "[" + sb.ToString().TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }
        private string AMS_Init_SjzdXm(string zdlbid)
        {
            // Enabled items of one category ordered by dm; the raw DataTableToJson text is
            // returned so the caller can trim and bracket it.
            StringBuilder json = new StringBuilder();
            DataTable dt = DbHelper.Query("select zdxmid as value,mc as text from " + DbHelper._DataBaseDm + ".dbo.dm_sjzd_xm where zt=" + (Byte)Status.rule.qy + " and zdlbid='" + SqlStr(zdlbid) + "' order by dm asc").Tables[0];
            dt.Dispose();
            return JString.DataTableToJson(dt);
        }

        /// <summary>
        /// 围产保健指导知识
        /// </summary>
        /// <returns></returns>
        private string AMS_Init_Ycf_Bjzd()
        {
            // Builds the care-guidance package from the maternal database: one group per category
            // code found, each holding its yz, xh and lr rows, plus the timestamp read under
            // client kind "fn".
            StringBuilder sb = new StringBuilder();
            StringBuilder json = new StringBuilder();
            DateTime lastmodifed = dbll.bDmappupdate.GetLastModified("fn", "dm_ycf_bjzd_yq_yz");
            // Only the eight listed category codes are read. DISTINCT without ORDER BY leaves the
            // group order to the database.
            DataTable dt = DbHelper.Query("select distinct lb from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_bjzd_yq_yz where lb in ('yfbj','tbb','tjsp','ysyy','yqbj','zmm','zbb','tjys')").Tables[0];
            dt.Dispose();
            DataTable dtWord = new DataTable();
            foreach (DataRow dr in dt.Rows)
            {
                // Each category's enabled rows are read again, ordered by yz.
                dtWord = DbHelper.Query("select yz,xh,lr from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_bjzd_yq_yz where lb='" + SqlStr(dr["lb"].ToString()) + "' and zt=" + (Byte)Status.rule.qy + " order by yz asc").Tables[0];
                // Each code becomes a fixed client value and label; most values differ from the
                // code, for example tbb is sent as tjzd and tjys as tbb, so renaming one side
                // needs the client changed as well.
                switch (dr["lb"].ToString())
                {
                    case "yfbj":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "yfzd", "孕妇指导", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "tbb":   //取胎宝宝
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "tjzd", "胎教知识", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "tjsp":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "yysc", "推荐食谱", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "ysyy":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "ysyy", "营养膳食", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "yqbj":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "yqyd", "孕期运动", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "zmm":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "mmxz", "妈妈须知", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "zbb":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "bbxz", "爸爸须知", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                    case "tjys":
                        sb.AppendFormat("{{\"value\":\"{0}\",\"text\":\"{1}\",\"children\":{2}}},", "tbb", "胎宝宝", "[" + JString.DataTableToJson(dtWord) + "]");
                        break;
                }
            }
            dt.Dispose();
            dtWord.Dispose();
            // Reply shape
            // {"last_modified":...,"data":[{"value":...,"text":...,"children":[...]}]}.
            json.AppendFormat("{{\"last_modified\":\"{0}\",\"data\":{1}}},", lastmodifed, "[" + sb.ToString().TrimEnd(',') + "]");
            return json.ToString().TrimEnd(',');
        }

        /// <summary>
        /// APP升级
        /// </summary>
        public string AppUpdate()
        {
            // Version check for the app named by yymc and user group yhz. It finds the newest
            // enabled release for the platform that is newer than the client's version, decides
            // whether it applies, and replies with its type, description, download link, file name
            // and version. lx "n" means no update.
            StringBuilder sb = new StringBuilder();
            string lx = string.Empty;
            string mc = string.Empty;
            string url = string.Empty;
            string name = string.Empty;
            string bbh = string.Empty;
            // Defaults used when the request leaves yhz or yymc empty.
            string yhz = "GS";
            string yymc = "SQT";
            try
            {
                string version = Context.Request["bbh"];
                string type = Context.Request["name"];
                if (!string.IsNullOrEmpty(Context.Request["yhz"]))
                {
                    yhz = Context.Request["yhz"];
                }
                if (!string.IsNullOrEmpty(Context.Request["yymc"]))
                {
                    yymc = Context.Request["yymc"];
                }

                #region 检测版本是否是最新版本
                //当前版本信息
                dm_pt_appupdate appupdate = dbll.bDmptappupdate.GetModel(version, yymc, yhz);
                //设置最后更新日期
                DateTime lastmodified = Convert.ToDateTime("2016-01-01");
                // If the client's version has no record, the cutoff stays at the fixed fallback
                // date, so any release after it qualifies.
                if (appupdate != null)
                {
                    lastmodified = appupdate.last_modified;
                }

                //查询最新版本的SQL
                string newbbxxsql = string.Empty;
                // The platform picks the flag column: "IOS" requires ipa=1 and "Android" requires
                // apk=1; any other name builds no query and the reply says already latest.
                if (type == "IOS")
                {
                    // yhz matches with LIKE '%group%', so a release listing several groups in one
                    // field still matches; the newest by last_modified wins.
                    newbbxxsql = "select top 1 bbh from " + DbHelper._DataBaseZsk + ".dbo.dm_pt_appupdate where zt=" + (Byte)Status.rule.qy + " and last_modified>'" + lastmodified.ToString("yyyy-MM-dd HH:mm:ss") + "' and yymc='" + SqlStr(yymc) + "' and yhz like '%" + SqlStr(yhz) + "%' and ipa=1 order by last_modified desc";
                }
                else if (type == "Android")
                {
                    newbbxxsql = "select top 1 bbh from " + DbHelper._DataBaseZsk + ".dbo.dm_pt_appupdate where zt=" + (Byte)Status.rule.qy + " and last_modified>'" + lastmodified.ToString("yyyy-MM-dd HH:mm:ss") + "' and yymc='" + SqlStr(yymc) + "' and yhz like '%" + SqlStr(yhz) + "%' and apk=1 order by last_modified desc";
                }
                //最新版本信息
                if (!string.IsNullOrEmpty(newbbxxsql))
                {
                    // No newer release means the client is current.
                    object newbbxx = DbHelper.GetSingle(newbbxxsql);
                    //检测是否有新的版本
                    if (newbbxx != null)
                    {
                        // If the newest release's version equals the client's, there is nothing to
                        // offer.
                        if (newbbxx.ToString() != version) //表示当前不是最新版本
                        {
                            dm_pt_appupdate appupdateNew = dbll.bDmptappupdate.GetModel(newbbxx.ToString(), yymc, yhz);
                            if (appupdateNew != null)
                            {
                                // A "wgtu" release is offered only to clients whose version equals
                                // its wgtu_bbh. Example: a wgtu package built on version A reaches
                                // clients on A, while clients on B are told they are current.
                                if (appupdateNew.lx != "wgtu" || (appupdateNew.lx == "wgtu" && appupdateNew.wgtu_bbh == version))//非wgt升级或符合wgt的升级逻辑
                                {

                                    bbh = appupdateNew.bbh;
                                    lx = appupdateNew.lx;
                                    //描述
                                    mc = appupdateNew.mc;
                                    //下载链接
                                    url = appupdateNew.apk_url;
                                    // The reply's yhz is replaced by the release record's group
                                    // value.
                                    yhz = appupdateNew.yhz;
                                    //下载文件
                                    if (type == "IOS")
                                    {
                                        // The download file name depends on the platform; the link
                                        // always comes from apk_url.
                                        name = appupdateNew.ipa_name;
                                    }
                                    else
                                    {
                                        name = appupdateNew.apk_name;
                                    }



                                    // The literal "200" is used here rather than JString._ok.
                                    strCode = "200";
                                    strMsg = "发现新版本";
                                }
                                else
                                {
                                    strCode = "200";
                                    lx = "n";
                                    strMsg = "当前版本已是最新";
                                }

                            }
                            else
                            {
                                strCode = "200";
                                lx = "n";
                                strMsg = "当前版本已是最新";
                            }

                        }
                        else
                        {
                            strCode = "200";
                            lx = "n";
                            strMsg = "当前版本已是最新";
                        }
                    }
                    else
                    {
                        strCode = "200";
                        lx = "n";
                        strMsg = "当前版本已是最新";
                    }

                }
                else
                {
                    strCode = "200";
                    lx = "n";
                    strMsg = "当前版本已是最新";
                }
                #endregion
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // This object is built on every path, including exceptions; apart from yhz and lx,
            // fields left unset stay empty strings.
            sb.AppendFormat("{{\"lx\":\"{0}\",\"mc\":\"{1}\",\"url\":\"{2}\",\"name\":\"{3}\",\"bbh\":\"{4}\",\"yhz\":\"{5}\"}},", lx, mc, url, name, bbh, yhz);

            return JString.AppCallBackCode(strCode, strMsg, "data", sb.ToString().TrimEnd(','));
        }

        /// <summary>
        /// APP升级补充
        /// </summary>
        public string AppUpdateBz()
        {
            try
            {
                // Returns the release notes of the version in bbh as a list of {"text":...} items,
                // using the same app and group defaults as AppUpdate.
                string yymc = "SQT";
                string yhz = "GS";
                if (!string.IsNullOrEmpty(Context.Request["yymc"]))
                {
                    yymc = Context.Request["yymc"];
                }
                if (!string.IsNullOrEmpty(Context.Request["yhz"]))
                {
                    yhz = Context.Request["yhz"];
                }
                dm_pt_appupdate updateBz = dbll.bDmptappupdate.GetModel(Context.Request["bbh"], yymc, yhz);
                if (updateBz != null)
                {
                    if (!string.IsNullOrEmpty(updateBz.bz))
                    {
                        // Notes are stored in one field separated by '|': "a|b" becomes two items,
                        // after JString.ReplaceAll processes the text.
                        string[] bz = JString.ReplaceAll(updateBz.bz).Split('|');
                        for (int i = 0; i < bz.Length; i++)
                        {
                            _json.AppendFormat("{{\"text\":\"{0}\"}},", bz[i]);
                        }
                    }
                    else
                    {
                        // A release with empty notes gets one fixed default line.
                        _json.AppendFormat("{{\"text\":\"{0}\"}},", "1.修复了部分用户提交的BUG");
                    }
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    // An unknown version leaves strCode at the error value and the list empty.
                    strMsg = "当前更新版本已失效";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // Items are wrapped in brackets here, so the data is always a JSON array, "[]" when
            // nothing was added.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 绑定信息
        /// </summary>
        public string GetBindList()
        {
            // Lists a woman's maternal records by ID number: the pregnancy file (sj_yqgl_jbzl) and
            // the perinatal file (sj_ycf_jbzl) are unioned into one list, newest first.
            StringBuilder json = new StringBuilder();
            try
            {
                string sfz_hm = Context.Request["sfz_hm"];

                StringBuilder sb = new StringBuilder();
                sb.Append(" select* from (");
                sb.Append(" select");
                // The status CASE tests gl_zz before gl, so a terminated file shows as terminated
                // even if gl is still 1; a null image becomes the default avatar path.
                sb.Append(" ycfid, xm, cjrq, sfz_hm, CONVERT(varchar, ycq,23) as ycq,'孕情档案' as dalx,case when gl_zz = 1 then '终止管理' when gl = 1 then '在管' when gl = 0 then '待管' end as dazt,case when img is null then '../images/tx.png' else img end as url,gwyq as gw,lxdh,isnull(glys,cjczyxm) as jdys");
                // Only pregnancy files with jd=0 are listed here.
                sb.Append(" from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where zt = 0 and jd = 0 and sfz_hm = '" + SqlStr(sfz_hm) + "'");
                sb.Append(" union all");
                sb.Append(" select");
                // The perinatal branch reads jdrq under the first branch's column name cjrq, and
                // bz supplies its image path.
                sb.Append(" ycfid, xm, jdrq, sfz_hm,CONVERT(varchar, ycq, 23) as ycq,'围产保健' as dalx,case when ja = 1 then '已结案' else '在管' end as dazt,case when bz is null then '../images/tx.png' else bz end as url,gwycf as gw,lxdh,jdys");
                sb.Append(" from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl where zt = 0 and sfz_hm = '" + SqlStr(sfz_hm) + "'");
                // The outer ORDER BY uses cjrq, which in a union takes its name from the first
                // SELECT, so both kinds sort together by date.
                sb.Append(" ) a order by a.cjrq desc");

                DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                dt.Dispose();
                json.Append(JString.DataTableToJson(dt));
                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 移动端绑定
        /// </summary>
        /// <returns></returns>
        public string AMS_UserBind()
        {
            try
            {
                // Binds an app account to a staff operator account. The operator login code and
                // password must match an active operator. That operator must not already be bound
                // to this account, and its unit must have a registration row whose by1 contains
                // "911". The new binding and the account's bd flag are then written in one
                // transaction, and the operator's details are returned.
                string userid = Context.Request["userid"];
                string dm = Context.Request["dm"];
                string mm = Context.Request["mm"];
                dm_app_user appUser = dbll.bDmappuser.GetModel(userid);
                // The operator password is tried in two stored forms: DES hex with the shared key
                // first, then the form produced by gsehrpubws.StrToPassword.
                string pswSTR = EncryDec.encDESEncryptStrToHex(mm, eroStandComm.DefaultValue.const_deskey);
                gspubws.gsehrpubws isOldPassword = new gspubws.gsehrpubws();
                string psNewOldSTR = isOldPassword.StrToPassword(mm);

                object czyid = DbHelper.GetSingle("select top 1 czyid from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy where zt=0 and dm='" + SqlStr(dm) + "' and mm='" + SqlStr(pswSTR) + "'");
                if (czyid == null)
                    czyid = DbHelper.GetSingle("select top 1 czyid from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy where zt=0 and dm='" + SqlStr(dm) + "' and mm='" + SqlStr(psNewOldSTR) + "'");
                if (czyid != null)
                {
                    // This finds the same operator already bound to this same account and returns
                    // that account's name and phone in the message.
                    DataTable tr = DbHelper.Query("select u.xm,u.lxdh_sj from " + DbHelper._DataBaseDm + ".dbo.dm_app_user u inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx m on u.userid=m.userid where u.zt=0 and m.zt=0 and u.userid='" + SqlStr(userid) + "' and m.sfid='" + SqlStr(czyid.ToString()) + "' and m.ywlx='czy'").Tables[0];
                    if (tr.Rows.Count > 0)//绑定到自己了
                    {
                        strMsg = "该帐号已经有" + tr.Rows[0]["xm"] + "(" + tr.Rows[0]["lxdh_sj"] + ")绑定";
                    }
                    else
                    {
                        // The operator record supplies the unit id for the registration check.
                        dm_qxgl_czy Czy = dbll.bDmqxglczy.GetModel(czyid.ToString());
                        //查询该单位是否开通移动护理
                        object xlhid = DbHelper.GetSingle("select top 1 xlhid from " + DbHelper._DataBaseDm + ".dbo.dm_yh_xlh where zt=0 and dwid='" + SqlStr(Czy.dwid) + "' and by1 like '%911%'");
                        if (xlhid != null)
                        {
                            dm_yh_xlh xlh = dbll.bDmyhxlh.GetModel(xlhid.ToString());
                            if (xlh != null)
                            {
                                // by1 is tested again on the loaded record; the empty-result and
                                // not-found branches give different messages.
                                if (xlh.by1.IndexOf("911") > -1)  //查询是否开通移动护理
                                {
                                    //开启事务
                                    ArrayList arr = new ArrayList();

                                    //更新绑定状态
                                    dm_app_user_mx appuserMx = new dm_app_user_mx();
                                    // The binding row id is derived from the account's phone
                                    // number through JImportData.GetTableid.
                                    appuserMx.mxid = JDBGeneral.JImportData.GetTableid(appUser.lxdh_sj);
                                    appuserMx.userid = appUser.userid;
                                    appuserMx.sfid = czyid.ToString();
                                    // ywlx "czy" marks an operator binding, the type AMS_LoginTap
                                    // and Czy_getallsfforbind read back.
                                    appuserMx.ywlx = "czy";
                                    appuserMx.zt = 0;
                                    appuserMx.bd = true;
                                    appuserMx.ty = false;
                                    appuserMx.last_modified = System.DateTime.Now;
                                    arr.Add(dbll.bDmappusermx.AddSql(appuserMx));

                                    appUser.bd = true;
                                    arr.Add(dbll.bDmappuser.UpdateSql(appUser));

                                    // Inserting the binding and updating the account's bd flag
                                    // happen together; if either fails, the exception skips the
                                    // success message.
                                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                                    strCode = JGeneral.JString._ok;
                                    strMsg = "身份绑定成功";
                                    //获取绑定到的身份数量
                                    object bdnum = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0");

                                    //字段信息
                                    tr = JDBGeneral.DbHelper.Query("select top 1 '" + appuserMx.sfid + "' as sfid,czy.czyid,czy.czyjb,czy.czyjbmc,dwdm.gl,dwdm.gl_jb,dwdm.gl_jbmc,dwdm.mc,dwdm.dwid,rydm.ryid,xzdq.dqid,xzdq.xzdqid,xzdq.dqmc,xzdq.dqfhmc,case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end as dqid_xq," + JDBGeneral.DbHelper._DataBaseDm + ".dbo.GetDqfhmc(case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end) as dqfhmc_xq from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid where czy.zt=0 and rydm.zt=0 and dwdm.zt=0 and czy.ty=0 and xzdq.zt=0 and czy.czyid='" + appuserMx.sfid + "'").Tables[0];
                                    // The operator query derives its region scope from czyjb by
                                    // keeping a prefix of dqid; see the worked example in
                                    // getCzyJson.
                                    tr.Dispose();
                                    // Reply fields: bd flag, binding count, yycx "yw" and the
                                    // operator row as JSON under czy.
                                    _json.AppendFormat("{{\"bd\":\"{0}\",\"bd_num\":\"{1}\",\"yycx\":\"{2}\",\"czy\":{3}}},", appUser.bd, bdnum, "yw", JString.DataTableToJson(tr));
                                }
                                else
                                {
                                    strMsg = "当前机构未开通APP模块,请联系上级管理机构";
                                }
                            }
                            else
                            {
                                strMsg = "当前机构尚未成功注册对移动应用的使用,请联系软件公司进行注册";
                            }
                        }
                        else
                        {
                            strMsg = "当前机构尚未注册,请联系软件公司进行注册";
                        }
                    }
                    // Disposes the table from the duplicate check, or the operator query if that
                    // reassigned tr.
                    tr.Dispose();
                }
                else
                {
                    // Neither password form matched an active operator with this login code.
                    strMsg = "没有找到对应的操作员";
                }



            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // This method replies through CallBackCode, not AppCallBackCode as the login methods
            // do.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 手机登录时绑定职员身份以登录
        /// </summary>
        /// <returns></returns>
        public string AMS_UserBindforet()
        {
            try
            {
                // Binds an operator to an app account as part of logging in. It differs from
                // AMS_UserBind in reusing an unbound leftover row and always returning a payload
                // whose resultKind tells the client whether binding happened (1) or not (0).
                string userid = Context.Request["userid"];
                string dm = Context.Request["dm"];
                string mm = Context.Request["mm"];
                dm_app_user appUser = dbll.bDmappuser.GetModel(userid);
                string pswSTR = EncryDec.encDESEncryptStrToHex(mm, eroStandComm.DefaultValue.const_deskey);
                gspubws.gsehrpubws isOldPassword = new gspubws.gsehrpubws();
                string psNewOldSTR = isOldPassword.StrToPassword(mm);

                object czyid = DbHelper.GetSingle("select top 1 czyid from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy where zt=0 and dm='" + SqlStr(dm) + "' and mm='" + SqlStr(pswSTR) + "'");
                if (czyid == null)
                    czyid = DbHelper.GetSingle("select top 1 czyid from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy where zt=0 and dm='" + SqlStr(dm) + "' and mm='" + SqlStr(psNewOldSTR) + "'");
                if (czyid != null)
                {
                    // Only rows with bd=1 count as already bound, so a row left after unbinding
                    // falls through and is reused below.
                    DataTable tr = DbHelper.Query("select u.xm,u.lxdh_sj from " + DbHelper._DataBaseDm + ".dbo.dm_app_user u inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx m on u.userid=m.userid where u.zt=0 and m.bd=1 and m.zt=0 and u.userid='" + SqlStr(userid) + "' and m.sfid='" + SqlStr(czyid.ToString()) + "' and m.ywlx='czy'").Tables[0];
                    if (tr.Rows.Count > 0)//绑定到自己了
                    {
                        strMsg = "该帐号已经有" + tr.Rows[0]["xm"] + "(" + tr.Rows[0]["lxdh_sj"] + ")绑定";
                    }
                    else
                    {
                        dm_qxgl_czy Czy = dbll.bDmqxglczy.GetModel(czyid.ToString());
                        //查询该单位是否开通移动护理
                        object xlhid = DbHelper.GetSingle("select top 1 xlhid from " + DbHelper._DataBaseDm + ".dbo.dm_yh_xlh where zt=0 and dwid='" + SqlStr(Czy.dwid) + "' and by1 like '%911%'");
                        if (xlhid != null)
                        {
                            dm_yh_xlh xlh = dbll.bDmyhxlh.GetModel(xlhid.ToString());
                            if (xlh != null)
                            {
                                if (xlh.by1.IndexOf("911") > -1)  //查询是否开通移动护理
                                {
                                    //开启事务
                                    ArrayList arr = new ArrayList();

                                    //更新绑定状态
                                    dm_app_user_mx appuserMx = null;
                                    // Looks for an active operator row for this user and operator
                                    // whatever its bd value; if found it is updated, otherwise a
                                    // new row is built.
                                    string _s = "select top 1 mxid from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(userid) + "' and ywlx='czy' and sfid='" + SqlStr(czyid.ToString()) + "' and zt=0";
                                    object o = DbHelper.GetSingle(_s);
                                    if (o == null)
                                    {
                                         appuserMx = new dm_app_user_mx();
                                        appuserMx.mxid = JDBGeneral.JImportData.GetTableid(appUser.lxdh_sj);
                                        appuserMx.userid = appUser.userid;
                                        appuserMx.sfid = czyid.ToString();
                                        appuserMx.ywlx = "czy";

                                    }
                                    else
                                        appuserMx = dbll.bDmappusermx.GetModel(Convert.ToString(o));
                                    // Status, bound flag, bind time and timestamp are reset in
                                    // both cases, so a reused row becomes active and bound again.
                                    appuserMx.zt = 0;
                                    appuserMx.bd = true;
                                    appuserMx.ty = false;
                                    appuserMx.bdsj = System.DateTime.Now;
                                    appuserMx.last_modified = System.DateTime.Now;
                                    // InsertUpdateSqlForValue handles both the new row and the
                                    // reused one with a single statement.
                                    arr.Add(dbll.bDmappusermx.InsertUpdateSqlForValue(appuserMx));

                                    appUser.bd = true; 
                                    arr.Add(dbll.bDmappuser.UpdateSql(appUser));

                                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                                    strCode = JGeneral.JString._ok;
                                    // Marks success so the placeholder below is not appended.
                                    _resultKind = 1;
                                    strMsg = "身份绑定成功";
                                    //获取绑定到的身份数量
                                    object bdnum = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0");

                                    //字段信息
                                    tr = JDBGeneral.DbHelper.Query("select top 1 '" + appuserMx.sfid + "' as sfid,czy.czyid,czy.czyjb,czy.czyjbmc,dwdm.gl,dwdm.gl_jb,dwdm.gl_jbmc,dwdm.mc as dwmc,dwdm.dwid,rydm.ryid ,rydm.xm,xzdq.dqid,xzdq.xzdqid,xzdq.dqmc,xzdq.dqfhmc,case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end as czdqid, " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.GetDqfhmc(case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end) as czdqfhmc from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid where czy.zt=0 and rydm.zt=0 and dwdm.zt=0 and czy.ty=0 and xzdq.zt=0 and czy.czyid='" + appuserMx.sfid + "'").Tables[0];
                                    tr.Dispose();
                                    // resultKind "1" tells the client the binding took place.
                                    _json.AppendFormat("{{\"bd\":\"{0}\",\"bd_num\":\"{1}\",\"yycx\":\"{2}\",\"resultKind\":\"{3}\",\"czy\":{4}}},",
                                        appUser.bd,
                                        bdnum,
                                        "yw",
                                        "1",
                                        JString.DataTableToJson(tr));
                                }
                                else
                                {
                                    strMsg = "当前机构未开通APP模块,请联系上级管理机构";
                                }
                            }
                            else
                            {
                                strMsg = "当前机构尚未成功注册对移动应用的使用,请联系软件公司进行注册";
                            }
                        }
                        else
                        {
                            strMsg = "当前机构尚未注册,请联系软件公司进行注册";
                        }
                    }
                    tr.Dispose();
                }
                else
                {
                    strMsg = "没有找到对应的操作员或密码错误！";
                }

                // On every non-exception path without a bind, a success code is set and a payload
                // with bd false, count 0, resultKind "0" and an empty czy object is appended.
                if (_resultKind == 0)
                {
                    strCode = JGeneral.JString._ok;
                    _json.AppendFormat("{{\"bd\":\"{0}\",\"bd_num\":\"{1}\",\"yycx\":\"{2}\",\"resultKind\":\"{3}\",\"czy\":{4}}},", false, 0, "yw","0", "{ }");
                }
            }
            catch (Exception ex)
            {
                // An exception sets -1, so no placeholder is added and strCode keeps whatever
                // value it had reached.
                _resultKind = -1;
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 移动端孕妇绑定
        /// </summary>
        /// <returns></returns>
        public string AMS_YcfBind()
        {
            try
            {
                // Binds an app account to a perinatal record (ywlx "ycf"). When dyb is
                // "sj_ycf_jbzl" and no active pregnancy file exists for that record, it also
                // creates one copied from the perinatal record, all in one transaction.
                string userid = Context.Request["userid"];
                string ycfid = Context.Request["ycfid"];//相应define的ycfid

                string dyb = Context.Request["dyb"];
                bool isExist = false;
                // Only the exact table name "sj_ycf_jbzl" in dyb enables the pregnancy-file copy.
                if (dyb == "sj_ycf_jbzl")
                {
                    isExist = true;
                }

                dm_app_user appUser = dbll.bDmappuser.GetModel(userid);

                if (appUser != null)
                {
                    //开启事务
                    ArrayList arr = new ArrayList();

                    //更新绑定状态
                    dm_app_user_mx appuserMx = new dm_app_user_mx();
                    // A new binding row is always inserted here, with no check for an existing
                    // one.
                    appuserMx.mxid = JDBGeneral.JImportData.GetTableid(appUser.lxdh_sj);
                    appuserMx.userid = appUser.userid;
                    appuserMx.sfid = ycfid;
                    appuserMx.ywlx = "ycf";
                    appuserMx.zt = 0;
                    appuserMx.ty = false;
                    appuserMx.last_modified = System.DateTime.Now;
                    arr.Add(dbll.bDmappusermx.AddSql(appuserMx));
                    appUser.bd = true;
                    // The account's bd flag is set in the same transaction as the binding.
                    arr.Add(dbll.bDmappuser.UpdateSql(appUser));
                    //同步是否绑定孕检档案
                    if (isExist)
                    {
                        sj_ycf_jbzl ycfModel = dbll.bSjycfjbzl.GetModel(ycfid);
                        if (ycfModel != null)
                        {
                            // If any enabled pregnancy file already has this ycfid, no copy is
                            // made.
                            object isex = DbHelper.GetSingle("select * from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where zt=" + (Byte)Status.rule.qy + " and ycfid='" + SqlStr(ycfModel.ycfid) + "'");
                            if (isex == null)
                            {
                                sj_yqgl_jbzl yqgl_jbzlmodel = new sj_yqgl_jbzl();
                                yqgl_jbzlmodel.ycfid = ycfModel.ycfid;
                                yqgl_jbzlmodel.dwid = ycfModel.dwid;
                                yqgl_jbzlmodel.cjrq = ycfModel.cjrq;
                                yqgl_jbzlmodel.cjczyxm = string.IsNullOrEmpty(ycfModel.cjczyxm) ? "system" : ycfModel.cjczyxm;
                                yqgl_jbzlmodel.cjczyid = string.IsNullOrEmpty(ycfModel.cjczyid) ? "system" : ycfModel.cjczyid;
                                // When the source has no jdm, a new one is made from the time as
                                // yyMMddhhmmssfff (15 characters) plus 5 random characters, 20
                                // characters in all.
                                if (string.IsNullOrEmpty(ycfModel.jdm))
                                {
                                    string _a = System.DateTime.Now.ToString("yyMMddhhmmssfff");
                                    string _b = JGeneral.JString.GetRandom(5);
                                    yqgl_jbzlmodel.jdm = _a + _b;
                                    // The generated jdm is written back to the perinatal record in
                                    // the same transaction, so both files share it.
                                    ycfModel.jdm = yqgl_jbzlmodel.jdm;//同步再此上一份
                                    arr.Add(dbll.bSjycfjbzl.UpdateSql(ycfModel));
                                }
                                else
                                {
                                    yqgl_jbzlmodel.jdm = ycfModel.jdm;
                                }


                                // The copied file is enabled, marked managed (gl), built (jd) and
                                // confirmed (qr), with sjzd "SJBD" as its source tag.
                                yqgl_jbzlmodel.zt = (Byte)Status.rule.qy;


                                yqgl_jbzlmodel.gwyq = ycfModel.gwycf;

                                yqgl_jbzlmodel.sjzd = "SJBD";


                                yqgl_jbzlmodel.xm = ycfModel.xm;
                                yqgl_jbzlmodel.sfz_hm = ycfModel.sfz_hm;
                                yqgl_jbzlmodel.csrq = ycfModel.csrq;
                                yqgl_jbzlmodel.nl = ycfModel.nl;
                                yqgl_jbzlmodel.lxdh = ycfModel.lxdh;
                                yqgl_jbzlmodel.mcyj = ycfModel.mcyj;

                                yqgl_jbzlmodel.ycq = ycfModel.ycq;
                                yqgl_jbzlmodel.hk_gw = ycfModel.hk_gw;
                                yqgl_jbzlmodel.hk_wsheng = ycfModel.hk_wsheng;
                                yqgl_jbzlmodel.hk_bsheng = ycfModel.hk_bsheng;
                                yqgl_jbzlmodel.hk_bshi = ycfModel.hk_bshi;
                                yqgl_jbzlmodel.hk_bxian = ycfModel.hk_bxian;
                                yqgl_jbzlmodel.hk_bxiang = ycfModel.hk_bxiang;
                                yqgl_jbzlmodel.hk_bcun = ycfModel.hk_bcun;
                                dm_xzdq xzdq = new dm_xzdq();
                                yqgl_jbzlmodel.hkdz_dqid = ycfModel.hkdz_dqid;
                                yqgl_jbzlmodel.hkdz_dqfhmc = ycfModel.hkdz_dqfhmc;
                                yqgl_jbzlmodel.jtzz_dqid = ycfModel.jtzz_dqid;
                                yqgl_jbzlmodel.jtzz_dqfhmc = ycfModel.jtzz_dqfhmc;
                                // yz takes the perinatal record's jdyz, and yz2 its jdyz2 cast to
                                // byte.
                                yqgl_jbzlmodel.yz = ycfModel.jdyz;
                                yqgl_jbzlmodel.yz2 = (byte)ycfModel.jdyz2;
                                yqgl_jbzlmodel.gl = true;
                                // Management unit, doctor and date come from the perinatal
                                // record's gsdwid, gsdwmc, jdys and jdrq.
                                yqgl_jbzlmodel.gldwid = ycfModel.gsdwid;
                                yqgl_jbzlmodel.gldw = ycfModel.gsdwmc;
                                yqgl_jbzlmodel.glys = ycfModel.jdys;
                                yqgl_jbzlmodel.gl_rq = ycfModel.jdrq;
                                yqgl_jbzlmodel.gl_zz = false;

                                yqgl_jbzlmodel.jd = true;
                                yqgl_jbzlmodel.qr = true;
                                // Confirmation fields reuse the perinatal record's jdyy, jdrq and
                                // jdys.
                                yqgl_jbzlmodel.qr_dwmc = ycfModel.jdyy;
                                yqgl_jbzlmodel.qr_sj = ycfModel.jdrq;
                                yqgl_jbzlmodel.qr_ys = ycfModel.jdys;

                                arr.Add(dbll.bSjyqgljbzl.AddSql(yqgl_jbzlmodel));
                            }
                        }
                    }
                    // All queued statements run together, so the binding, the flag update, any jdm
                    // write-back and the new pregnancy file succeed or fail as one.
                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                    strCode = JGeneral.JString._ok;
                    strMsg = "身份绑定成功";
                    //获取绑定到的身份数量
                    object bdnum = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0");

                    //字段信息

                    StringBuilder sbYcf = new StringBuilder();
                    sbYcf.AppendFormat("{{\"sfid\":\"{0}\"}},", ycfid);

                    // Reply fields: bd flag, binding count, yycx "fn" and the bound record id
                    // under ycf.
                    _json.AppendFormat("{{\"bd\":\"{0}\",\"bd_num\":\"{1}\",\"yycx\":\"{2}\",\"ycf\":{3}}},", appUser.bd, bdnum, "fn", sbYcf.ToString().TrimEnd(','));

                }
                else
                {
                    // No app account with this userid.
                    strMsg = "没有找到注册信息";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 移动端孕妇绑定
        /// </summary>
        /// <returns></returns>
        public string AMS_YcfBindAgin()
        {
            try
            {
                // Rebinds the account's perinatal identity. Any active "ycf" row of the account is
                // repointed to the new ycfid; only an account without one gets a new row. The
                // optional pregnancy-file copy works as in AMS_YcfBind, except that jdm is always
                // freshly generated.
                string userid = Context.Request["userid"];
                string ycfid = Context.Request["ycfid"];//相应define的ycfid

                string dyb = Context.Request["dyb"];
                bool isExist = false;
                if (dyb == "sj_ycf_jbzl")
                {
                    isExist = true;
                }

                dm_app_user appUser = dbll.bDmappuser.GetModel(userid);

                if (appUser != null)
                {
                    //开启事务
                    ArrayList arr = new ArrayList();


                    //更新绑定状态
                    dm_app_user_mx appuserMx = new dm_app_user_mx();
                    // Finds any active ycf binding of the account whatever its sfid; if several
                    // exist, GetSingle keeps the first row returned.
                    object o = DbHelper.GetSingle("select mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where zt=0 and ywlx='ycf' and userid='" + SqlStr(userid) + "'");
                    bool isnew = false;
                    if (o != null)
                    {
                        appuserMx = dbll.bDmappusermx.GetModel(o.ToString());
                    }
                    else
                    {
                        // New rows get their id from the phone number and are marked active with
                        // ty false.
                        appuserMx.mxid = JDBGeneral.JImportData.GetTableid(appUser.lxdh_sj);
                        appuserMx.userid = appUser.userid;
                        appuserMx.ywlx = "ycf";
                        appuserMx.zt = 0;
                        appuserMx.ty = false;
                        isnew = true;
                    }
                    // Repointing sfid means the account keeps a single perinatal binding row
                    // instead of adding another one.
                    appuserMx.sfid = ycfid;
                    appuserMx.last_modified = System.DateTime.Now;
                    // isnew chooses between insert and update for the same model.
                    if (isnew)
                    {
                        arr.Add(dbll.bDmappusermx.AddSql(appuserMx));
                    }
                    else
                    {
                        arr.Add(dbll.bDmappusermx.UpdateSql(appuserMx));
                    }
                    appUser.bd = true;
                    arr.Add(dbll.bDmappuser.UpdateSql(appUser));
                    //同步是否绑定孕检档案
                    if (isExist)
                    {
                        sj_ycf_jbzl ycfModel = dbll.bSjycfjbzl.GetModel(ycfid);
                        if (ycfModel != null)
                        {
                            object isex = DbHelper.GetSingle("select * from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where zt=" + (Byte)Status.rule.qy + " and ycfid='" + SqlStr(ycfModel.ycfid) + "'");
                            if (isex == null)
                            {
                                sj_yqgl_jbzl yqgl_jbzlmodel = new sj_yqgl_jbzl();
                                yqgl_jbzlmodel.ycfid = ycfModel.ycfid;
                                yqgl_jbzlmodel.dwid = ycfModel.dwid;
                                yqgl_jbzlmodel.cjrq = ycfModel.cjrq;
                                yqgl_jbzlmodel.cjczyxm = string.IsNullOrEmpty(ycfModel.cjczyxm) ? "system" : ycfModel.cjczyxm;
                                yqgl_jbzlmodel.cjczyid = string.IsNullOrEmpty(ycfModel.cjczyid) ? "system" : ycfModel.cjczyid;

                                // A new 20-character jdm is always made here, and the perinatal
                                // record is not updated with it.
                                string _aa = System.DateTime.Now.ToString("yyMMddhhmmssfff");
                                string _ba = JGeneral.JString.GetRandom(5);
                                yqgl_jbzlmodel.jdm = _aa + _ba;

                                yqgl_jbzlmodel.zt = (Byte)Status.rule.qy;


                                yqgl_jbzlmodel.gwyq = ycfModel.gwycf;

                                yqgl_jbzlmodel.sjzd = "SJBD";


                                yqgl_jbzlmodel.xm = ycfModel.xm;
                                yqgl_jbzlmodel.sfz_hm = ycfModel.sfz_hm;
                                yqgl_jbzlmodel.csrq = ycfModel.csrq;
                                yqgl_jbzlmodel.nl = ycfModel.nl;
                                yqgl_jbzlmodel.lxdh = ycfModel.lxdh;
                                yqgl_jbzlmodel.mcyj = ycfModel.mcyj;

                                yqgl_jbzlmodel.ycq = ycfModel.ycq;
                                yqgl_jbzlmodel.hk_gw = ycfModel.hk_gw;
                                yqgl_jbzlmodel.hk_wsheng = ycfModel.hk_wsheng;
                                yqgl_jbzlmodel.hk_bsheng = ycfModel.hk_bsheng;
                                yqgl_jbzlmodel.hk_bshi = ycfModel.hk_bshi;
                                yqgl_jbzlmodel.hk_bxian = ycfModel.hk_bxian;
                                yqgl_jbzlmodel.hk_bxiang = ycfModel.hk_bxiang;
                                yqgl_jbzlmodel.hk_bcun = ycfModel.hk_bcun;
                                dm_xzdq xzdq = new dm_xzdq();
                                yqgl_jbzlmodel.hkdz_dqid = ycfModel.hkdz_dqid;
                                yqgl_jbzlmodel.hkdz_dqfhmc = ycfModel.hkdz_dqfhmc;
                                yqgl_jbzlmodel.jtzz_dqid = ycfModel.jtzz_dqid;
                                yqgl_jbzlmodel.jtzz_dqfhmc = ycfModel.jtzz_dqfhmc;
                                yqgl_jbzlmodel.yz = ycfModel.jdyz;
                                yqgl_jbzlmodel.yz2 = (byte)ycfModel.jdyz2;
                                yqgl_jbzlmodel.gl = true;
                                yqgl_jbzlmodel.gldwid = ycfModel.gsdwid;
                                yqgl_jbzlmodel.gldw = ycfModel.gsdwmc;
                                yqgl_jbzlmodel.glys = ycfModel.jdys;
                                yqgl_jbzlmodel.gl_rq = ycfModel.jdrq;
                                yqgl_jbzlmodel.gl_zz = false;

                                yqgl_jbzlmodel.jd = true;
                                yqgl_jbzlmodel.qr = true;
                                yqgl_jbzlmodel.qr_dwmc = ycfModel.jdyy;
                                yqgl_jbzlmodel.qr_sj = ycfModel.jdrq;
                                yqgl_jbzlmodel.qr_ys = ycfModel.jdys;
                                arr.Add(dbll.bSjyqgljbzl.AddSql(yqgl_jbzlmodel));
                            }
                        }
                    }
                    // Binding, flag and optional pregnancy file are applied as one transaction.
                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                    strCode = JGeneral.JString._ok;
                    strMsg = "身份绑定成功";
                    //获取绑定到的身份数量
                    object bdnum = JDBGeneral.DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0");

                    //字段信息

                    StringBuilder sbYcf = new StringBuilder();
                    sbYcf.AppendFormat("{{\"sfid\":\"{0}\"}},", ycfid);

                    _json.AppendFormat("{{\"bd\":\"{0}\",\"bd_num\":\"{1}\",\"yycx\":\"{2}\",\"ycf\":{3}}},", appUser.bd, bdnum, "fn", sbYcf.ToString().TrimEnd(','));

                }
                else
                {
                    strMsg = "没有找到注册信息";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获取操作员信息
        /// </summary>
        /// <returns></returns>
        private string getCzyJson(out bool _bSuc)
        {
            // Loads the identity details for sfid as JSON. lx "ycf" chooses between the perinatal
            // and pregnancy files and computes gestational week and day; lx "czy" loads operator,
            // unit and region details. _bSuc is false only when lx is "ycf" and neither file
            // exists.
            StringBuilder json = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            string lx = Context.Request["lx"];
            string sfid = Context.Request["sfid"];
            // Starts true; only the no-record case of lx "ycf" clears it.
            _bSuc = true;
            if (lx == "ycf")
            {
                // Both files are looked up by the same id; which query runs depends on which exist
                // and on the pregnancy file's jd flag.
                sj_yqgl_jbzl zlj = dbll.bSjyqgljbzl.GetModel(sfid);
                sj_ycf_jbzl sycf = dbll.bSjycfjbzl.GetModel(sfid);
                //同时存在，绑定的是孕情
                if (zlj != null)
                {
                    //在用孕情管理
                    if (zlj.jd)
                    {
                        // With a built pregnancy file and a perinatal record both present, the
                        // perinatal record is read, with gl and gl_zz forced to 1 and ja forced to
                        // 0.
                        if (sycf != null)
                        {
                            // DATEDIFF(WEEK) counts week boundaries crossed rather than whole
                            // seven-day spans, so dy can be negative. Example: 8 days from a
                            // Saturday crosses 2 boundaries, dy = 8 - 14 = -6, and the CASE turns
                            // this into week 1, day 1.
                            sb.Append("select 'fn' as yycx,'" + SqlStr(sfid) + "' as sfid,a.ycfid,a.img,a.gl,a.jd,a.ja,a.gl_zz,a.gwycf,a.gwjb,a.gwys,a.mcyj,a.yts as ycqts,case when a.dy<0 then a.wk-1 else a.wk end as yz,case when a.dy<0 then 7+a.dy else a.dy end as ts from (select top 1 jbzl.ycfid,ISNULL(jbzl.bz,'../images/tx.png') as img,CONVERT(bit,1) as gl,jbzl.jd,CONVERT(bit,0) as ja,CONVERT(bit,1) as gl_zz,jbzl.gwycf,gwtz.gwjb," + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwys(jbzl.ycfid) as gwys,CONVERT(varchar,jbzl.mcyj,23) as mcyj,DATEDIFF(day,jbzl.mcyj,getdate())-(DATEDIFF(WEEK,jbzl.mcyj,getdate())*7) as dy,DATEDIFF(WEEK,jbzl.mcyj,getdate()) as wk,DATEDIFF(DAY,GETDATE(),jbzl.ycq) as yts from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl left join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.zt=0 where jbzl.zt=0 and jbzl.ycfid='" + SqlStr(sfid) + "') a");
                        }
                        else
                        {
                            // With a built pregnancy file but no perinatal record, the pregnancy
                            // file is read, with its gwyq renamed to gwycf.
                            sb.Append("select 'fn' as yycx,'" + SqlStr(sfid) + "' as sfid,a.ycfid,a.img,a.gl,a.jd,a.ja,a.gl_zz,a.gwycf,a.gwjb,a.gwys,a.mcyj,a.yts as ycqts,case when a.dy<0 then a.wk-1 else a.wk end as yz,case when a.dy<0 then 7+a.dy else a.dy end as ts from (select top 1 jbzl.ycfid,ISNULL(jbzl.img,'../images/tx.png') as img,jbzl.gl,jbzl.jd,CONVERT(bit,0) as ja,jbzl.gl_zz,jbzl.gwyq as gwycf,gwtz.gwjb," + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqGwys(jbzl.ycfid) as gwys,CONVERT(varchar,jbzl.mcyj,23) as mcyj,DATEDIFF(day,jbzl.mcyj,getdate())-(DATEDIFF(WEEK,jbzl.mcyj,getdate())*7) as dy,DATEDIFF(WEEK,jbzl.mcyj,getdate()) as wk,DATEDIFF(DAY,GETDATE(),jbzl.ycq) as yts from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl left join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.zt=0 where jbzl.zt=0 and jbzl.ycfid='" + SqlStr(sfid) + "') a");
                        }
                    }
                    else {
                        // A pregnancy file without jd is always read from itself, without TOP 1.
                        sb.Append("select 'fn' as yycx,'" + SqlStr(sfid) + "' as sfid,a.ycfid,a.img,a.gl,a.jd,a.ja,a.gl_zz,a.gwycf,a.gwjb,a.gwys,a.mcyj,a.yts as ycqts,case when a.dy<0 then a.wk-1 else a.wk end as yz,case when a.dy<0 then 7+a.dy else a.dy end as ts from (select jbzl.ycfid,ISNULL(jbzl.img,'../images/tx.png') as img,jbzl.gl,jbzl.jd,CONVERT(bit,0) as ja,jbzl.gl_zz,jbzl.gwyq as gwycf,gwtz.gwjb," + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqGwys(jbzl.ycfid) as gwys,CONVERT(varchar,jbzl.mcyj,23) as mcyj,DATEDIFF(day,jbzl.mcyj,getdate())-(DATEDIFF(WEEK,jbzl.mcyj,getdate())*7) as dy,DATEDIFF(WEEK,jbzl.mcyj,getdate()) as wk,DATEDIFF(DAY,GETDATE(),jbzl.ycq) as yts from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl left join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.zt=0 where jbzl.zt=0 and jbzl.ycfid='" + SqlStr(sfid) + "') a");
                    }
                }
                else if (sycf != null)
                {
                    // Only a perinatal record exists, so the same forced-flag perinatal query is
                    // used.
                    sb.Append("select 'fn' as yycx,'" + SqlStr(sfid) + "' as sfid,a.ycfid,a.img,a.gl,a.jd,a.ja,a.gl_zz,a.gwycf,a.gwjb,a.gwys,a.mcyj,a.yts as ycqts,case when a.dy<0 then a.wk-1 else a.wk end as yz,case when a.dy<0 then 7+a.dy else a.dy end as ts from (select top 1 jbzl.ycfid,ISNULL(jbzl.bz,'../images/tx.png') as img,CONVERT(bit,1) as gl,jbzl.jd,CONVERT(bit,0) as ja,CONVERT(bit,1) as gl_zz,jbzl.gwycf,gwtz.gwjb," + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwys(jbzl.ycfid) as gwys,CONVERT(varchar,jbzl.mcyj,23) as mcyj,DATEDIFF(day,jbzl.mcyj,getdate())-(DATEDIFF(WEEK,jbzl.mcyj,getdate())*7) as dy,DATEDIFF(WEEK,jbzl.mcyj,getdate()) as wk,DATEDIFF(DAY,GETDATE(),jbzl.ycq) as yts from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl left join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.zt=0 where jbzl.zt=0 and jbzl.ycfid='" + SqlStr(sfid) + "') a");
                }
                else
                {
                    // Neither file exists: no query runs and the caller reports an authentication
                    // failure.
                    _bSuc = false;
                }
            }
            else if (lx == "czy")
            {
                // Scope region by czyjb, for a dqid of 123456789012: level 2 gives 120000, level 3
                // gives 123400, level 4 gives 123456, level 5 gives 123456789, and other levels
                // keep the full code. The image falls back to the default avatar.
                sb.Append("select top 1 '" + SqlStr(sfid) + "' as sfid,czy.czyid,czy.czyjb,czy.czyjbmc,dwdm.gl,dwdm.gl_jb,dwdm.gl_jbmc,dwdm.mc,dwdm.dwid,rydm.ryid,xzdq.dqid,xzdq.xzdqid,xzdq.dqmc,xzdq.dqfhmc,case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end as dqid_xq," + JDBGeneral.DbHelper._DataBaseDm + ".dbo.GetDqfhmc(case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end) as dqfhmc_xq,isnull(" + JDBGeneral.DbHelper._DataBaseDm + ".dbo.JC_GetImgUrl('ry',czy.czyid),'../images/tx.png') as img from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid where czy.zt=0 and rydm.zt=0 and dwdm.zt=0 and czy.ty=0 and xzdq.zt=0 and czy.czyid='" + SqlStr(sfid) + "'");
            }

            // Only runs when a query was chosen; a failed ycf lookup returns empty text.
            if (_bSuc)
            {
                DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                dt.Dispose();
                // The JSON is taken from the table after Dispose has been called on it.
                json.Append(JString.DataTableToJson(dt));
            }
            return json.ToString();
        }

        /// <summary>
        /// 获取指定操作员信息(json)
        /// </summary>
        /// <returns></returns>
        public string getCzyMsg()
        {
            
            // Wraps getCzyJson in an envelope: "100" with a please-log-in-again message when no
            // record was found, otherwise "200". The local _json hides the field of the same name,
            // so the shared builder is not touched.
            bool _b = true;
            string _json = getCzyJson(out _b);
            if (!_b)
            {
                strCode = "100";
                strMsg = "身份验证失败,请重新登录";
            }
            else {
                strCode = "200";
                strMsg = "数据获取成功";
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.TrimEnd(','));
        }

        /// <summary>
        /// 根据czyid获取用户
        /// </summary>
        public loginCzy GetOperator(string czyid)
        {
            // Replaces the Czy field with the operator loaded for this id and returns that same
            // object.
            Czy = dbll.bloginCzy.Login(czyid);
            return Czy;
        }


        /// <summary>
        /// 移动端系统是否主账户有登录，是否允许多终端登录
        /// </summary>
        public bool AMS_TODO(out string Msg)
        {
            // Session check run before other calls. It returns true when the client must log in
            // again and writes a small JSON object (statusCode, message, and "login.html" as id)
            // to Msg. The session stays valid only if the latest login row for the account's phone
            // holds the same token and device model the client sent.
            bool Out = true;
            // strCode starts at the offline code and becomes _ok only when token and model both
            // match.
            strCode = JGeneral.JString._outline;
            StringBuilder back = new StringBuilder();
            Msg = string.Empty;

            string stoken = Context.Request["stoken"];
            string uuid = Context.Request["uuid"];
            string model = Context.Request["model"];
            string userid = Context.Request["userid"];
            string key = Context.Request["key"];


            // Maps userid to the phone number, which is the czyid app login rows are keyed by.
            object lxdh = DbHelper.GetSingle("select top 1 lxdh_sj from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where zt=0 and userid='" + SqlStr(userid) + "'");
            if (lxdh != null)
            {
                // Takes the dwid of the most recently modified active login row for that phone.
                object dwid = DbHelper.GetSingle("select top 1 dwid from " + DbHelper._DataBaseDm + ".dbo.dm_yh_login where zt=0 and czyid='" + SqlStr(lxdh.ToString()) + "' order by last_modified desc ");
                // The full login row is loaded by that dwid and the phone number.
                dm_yh_login entity = dbll.bDmyhlogin.GetModel(dwid.ToString(), lxdh.ToString());

                if (entity != null)
                {
                    // A different token means a later login replaced this one; the message names
                    // when and on which model that login happened.
                    if (entity.app_stoken != stoken)
                    {
                        strMsg = "您的账号于" + entity.last_modified + "在" + entity.app_model + "上登录";
                    }
                    else if (entity.app_model != model)
                    {
                        // Same token but a different model also ends the session.
                        strMsg = "你的手机型号发生变化,请重新登录!";
                    }
                    else
                    {
                        Out = false;
                        strCode = JGeneral.JString._ok;
                    }
                }
                else
                {
                    strMsg = "登录已过期,请重新登录";
                }

            }
            else
            {
                strMsg = "登录已过期,请重新登录";
            }

            // The JSON carries the final strCode and strMsg; "login.html" is sent as the id.
            back.AppendFormat("{{\"statusCode\":\"{0}\",\"message\":\"{1}\",\"id\":\"{2}\"}},", strCode, strMsg, "login.html");
            Msg = back.ToString().TrimEnd(',');
            return Out;
        }

        //生儿监控
        public string Et_getbindlist()
        {
            // Searches child records for binding. A grdm alone is enough; otherwise the birth date
            // is required together with an ID number, a card number, or the child's name with the
            // mother's or father's name. At most ten rows are read, and duplicates of the same
            // child are collapsed.
            StringBuilder json = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            try
            {
                // Every parameter is escaped once here, so the WHERE fragments below embed them
                // directly.
                string sfz_hm = SqlStr(Context.Request["sfz_hm"]);
                string kh = SqlStr(Context.Request["kh"]);
                string xm = SqlStr(Context.Request["xm"]);
                string mq_xm = SqlStr(Context.Request["mq_xm"]);
                string fq_xm = SqlStr(Context.Request["fq_xm"]);
                string csrq = SqlStr(Context.Request["csrq"]);
                string grdm = SqlStr(Context.Request["grdm"]);

                bool canQuery = true;
                if (string.IsNullOrEmpty(grdm))
                {
                    // Without grdm, the query is refused unless an ID or card number is given or
                    // the child's name comes with a parent's name. For example, a name plus
                    // mother's name passes, while a name alone does not.
                    if ((string.IsNullOrEmpty(sfz_hm) && string.IsNullOrEmpty(kh)) && ((string.IsNullOrEmpty(xm) || string.IsNullOrEmpty(fq_xm)) && (string.IsNullOrEmpty(xm) || string.IsNullOrEmpty(mq_xm))))
                    {
                        canQuery = false;
                    }
                }

                if (canQuery)
                {
                    string _w = string.Empty;
                    if (string.IsNullOrEmpty(grdm))
                    {
                        // Criteria are OR-joined, so a row matching any one of them is returned.
                        if (!string.IsNullOrEmpty(sfz_hm))
                            _w = " (isnull(sfz_hm,'没有身份证号码')='" + sfz_hm + "')";
                        if (!string.IsNullOrEmpty(kh))
                        {
                            if (string.IsNullOrEmpty(_w))
                                _w = " isnull(kxx.kh,'没有卡')='" + kh + "'";
                            else
                                _w = _w + " or (isnull(kxx.kh,'')='" + kh + "') ";  //因为保存时用的15个空格，15个空格不等于空，应该使用左右截取空格的函数控制
                        }
                        if (!string.IsNullOrEmpty(xm) && !string.IsNullOrEmpty(mq_xm))
                        {
                            if (string.IsNullOrEmpty(_w))
                                _w = " xse.xm='" + xm + "' and (xse.mq_xm='" + mq_xm + "' or isnull(xse.lxdh,'')='" + mq_xm + "' or isnull(xse.lxdh_mq,'')='" + mq_xm + "' or isnull(xse.lxdh_fq,'')='" + mq_xm + "')";
                            else
                                _w = _w + " or (xse.xm='" + xm + "' and xse.mq_xm='" + mq_xm + "')";
                        }
                        if (!string.IsNullOrEmpty(xm) && !string.IsNullOrEmpty(fq_xm))
                        {
                            if (string.IsNullOrEmpty(_w))
                                _w = " (xse.xm='" + xm + "' and xse.fq_xm='" + fq_xm + "')";
                            else
                                _w = _w + " or (xse.xm='" + xm + "' and xse.fq_xm='" + fq_xm + "')";
                        }
                    }
                    else
                        _w = " (isnull(grdm,'')='" + grdm + "')";
                    // The inner query joins active cards of the two listed types (not cancelled)
                    // and built child-care files to each child.
                    sb.Append("select * from (");
                    sb.Append("select top 10 kxx.klx, kxx.kh,convert(varchar, kxx.fkrq, 23) as fkrq,kxx.fkdwmc,xse.etid,xse.grid,xse.xm,xse.xb,CONVERT(varchar, xse.csrq, 23) as csrq,xse.sfz_hm,xse.jkda_bh,jbzl.jdyy,CONVERT(varchar, jdrq, 23) as jdrq,xse.hkdz_dqfhmc,ISNULL(xse.jtzz_dqfhmc, '') + ISNULL(xse.jtzz_mx, '') as jtzz,xse.fq_xm,xse.mq_xm,case when ISNULL(jbzl.jd,0)=0 then 0 else 1 end as yjd,xse.scczyid  ");
                    // ROW_NUMBER groups rows by name, birth date and mother's name and puts the
                    // row with a built file first; keeping etidx=1 leaves one row per child.
                    sb.Append(" ,row_number() over (partition by xse.xm,xse.csrq,isnull(mq_xm,'') order by jbzl.jd desc) as etidx ");
                    sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid = kxx.grid and kxx.zt = 0 and(kxx.klx = 'xtspk' or kxx.klx = 'xtck') and kxx.zxk = 0 ");
                    sb.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo. sj_etbj_jbzl jbzl on xse.etid = jbzl.etid and jbzl.zt = 0 and jbzl.jd = 1 ");
                    // Without grdm the birth date is mandatory; with grdm only active status is
                    // required.
                    if (string.IsNullOrEmpty(grdm))
                        sb.Append(" where (xse.zt = 0 and xse.csrq='" + csrq + "')");
                    else
                        sb.Append("where xse.zt=0 ");
                    sb.Append(" and("+_w+")");
                    sb.Append(") etbind");
                    sb.Append(" where  etidx=1");
                    // Children with a built file come first, then by birth date and build date.
                    sb.Append(" order by yjd desc, csrq,jdrq");


                    DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                    dt.Dispose();
                    // Zero rows still count as success, but with a no-match message.
                    if (dt.Rows.Count > 0)
                    {
                        json.Append(JString.DataTableToJson(dt));
                        strMsg = "儿童列表获取成功";
                    }
                    else
                    {
                        strMsg = "没有的到符合条件的儿童";
                    }
                    strCode = JGeneral.JString._ok;
                }
                else
                {
                    strCode = JGeneral.JString._ok;
                    // Insufficient criteria return the success code with a message asking for a
                    // parent's name alongside the child's name.
                    strMsg = "用儿童姓名查询时，必须同时输入母亲或父亲姓名！";
                }
            }
            catch (Exception ex)
            {
                // The error message includes the SQL text built so far.
                strMsg = JString.ReplaceAll(ex.Message.ToString() + "：" + sb.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 移动端儿童绑定
        /// </summary>
        /// <returns></returns>
        public string Et_appbind()
        {
            try
            {
                // Binds an app account to a child record (ywlx "et"). An existing active row for
                // the pair is marked bound again with a new bind time; otherwise a new row is
                // inserted. The account's bd flag is set in the same transaction. The reply nests
                // the identity list from Pt_getsflist and the binding summary from
                // User_getallsfforbind.
                string userid = Context.Request["userid"];
                string etid = Context.Request["etid"];

                dm_app_user appUser = dbll.bDmappuser.GetModel(userid);
                bool isnew = false;
                if (appUser != null)
                {
                    //开启事务
                    ArrayList arr = new ArrayList();

                    // Null bind times sort as a fixed early date, so rows with a real bdsj come
                    // first and the most recent one is taken.
                    string _s = "select top 1 mxid,bd,bdsj from " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(userid) + "' and sfid='" + SqlStr(etid) + "' and ywlx='et' and zt=0 order by isnull(bdsj,'1990-1-1') desc";
                    DataSet sqlds = DbHelper.Query(_s); 
                    sqlds.Dispose();
                    string id = string.Empty;
                    if (sqlds.Tables[0].Rows.Count > 0)
                    {
                        // isnew becomes true when a row already exists, and that branch updates
                        // the existing row.
                        isnew = true;
                        id = sqlds.Tables[0].Rows[0]["mxid"].ToString();
                    }
                    dm_app_user_mx etmxModel;

                    if (isnew)
                    {
                        etmxModel = dbll.bDmappusermx.GetModel(id);
                        // Only bd and bdsj are changed on the existing row; its status and
                        // last_modified are left as loaded.
                        etmxModel.bd = true;
                        etmxModel.bdsj = System.DateTime.Now;
                        arr.Add(dbll.bDmappusermx.UpdateSql(etmxModel));                    
                    }
                    else
                    {
                        // The new row is active, not ty, bound, and gets its id from the account's
                        // phone number.
                        etmxModel = new dm_app_user_mx();
                        etmxModel.mxid = JDBGeneral.JImportData.GetTableid(appUser.lxdh_sj);
                        etmxModel.userid = appUser.userid;
                        etmxModel.sfid = etid;
                        etmxModel.ywlx = "et";
                        etmxModel.zt = 0;
                        etmxModel.ty = false;
                        etmxModel.bd = true;
                        etmxModel.bdsj = System.DateTime.Now;
                        etmxModel.last_modified = System.DateTime.Now;
                        arr.Add(dbll.bDmappusermx.AddSql(etmxModel));                    
                    }


                    appUser.bd = true;
                    arr.Add(dbll.bDmappuser.UpdateSql(appUser));

                    // Binding row and account flag are written together.
                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                    strCode = JGeneral.JString._ok;
                    strMsg = "身份绑定成功";

                    string jsonjson = string.Empty;
                    // Both calls return complete envelopes of their own, which are embedded as
                    // values; they also set strCode and strMsg, so the outer envelope carries
                    // whatever those calls last left there.
                    string sflist = Pt_getsflist();
                    if (!string.IsNullOrEmpty(sflist))
                        jsonjson += "\"usersflist\":" + sflist + ",";
                    string sfallist = User_getallsfforbind();
                    if (!string.IsNullOrEmpty(sfallist))
                        jsonjson += "\"userallsf\":" + sfallist + ",";
                    // Reply data looks like {"usersflist":<envelope>,"userallsf":<envelope>}.
                    return JString.AppCallBackCode(strCode, strMsg, "data", "{" + jsonjson.TrimEnd(',') + "}");
                }
                else
                {
                    strMsg = "没有找到注册信息";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // The not-found and exception paths reply through CallBackCode with the shared _json.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        //获取用户所有绑定身份
        public string User_getallsfforbind()
        {
            // Returns the account's bound operator and child identities in one envelope:
            // {"czy":[...],"et":{...}}, with each part present only when non-empty.
            string jsonjson = string.Empty;

            // Without a userid only the message is set, and strCode keeps its current value.
            if (string.IsNullOrEmpty(Context.Request["userid"]))
                strMsg = "没有提供用户身份";
            else
            {
                try
                {
                    string _userid = Context.Request["userid"];

                    // Czy_getallsfforbind sets strCode to "300" first and to "200" at the end, so
                    // a remaining "300" means its query threw and the part is left out.
                    string sfcsrq = Czy_getallsfforbind(_userid);     //获取操作员的
                    if (!string.IsNullOrEmpty(sfcsrq) && strCode != "300")
                    {
                        jsonjson += "\"czy\":" + sfcsrq + ",";
                    }

                    // The child fragment has no braces of its own, so it is wrapped in {} here.
                    string sfetl = Et_getallsfforbind(_userid);      //获取儿童的
                    if (!string.IsNullOrEmpty(sfetl) && strCode != "300")
                    {
                        jsonjson += "\"et\":{" + sfetl + "},";
                    }

                    // "200" is set even if a helper failed; the failure only shows as a missing
                    // part and a message.
                    strCode = "200";
                }
                catch (Exception ex)
                {
                    // Uses the raw exception text, without the ReplaceAll processing other methods
                    // apply.
                    strMsg = ex.Message;
                }

            }
            // Data is always an object, "{}" when nothing was found.
            return JString.AppCallBackCode(strCode, strMsg, "data", "{" + jsonjson.ToString().TrimEnd(',') + "}");
        }

        /// <summary>
        /// Login that returns every bound identity at once. Password check, token refresh and the
        /// login-log transaction are the same as in AMS_LoginTap; the reply adds the profile images
        /// and the operator and child binding details from Czy_getallsfforbind and
        /// Et_getallsfforbind.
        /// </summary>
        public string AMS_LoginBindallsf()
        {
            ArrayList arr = new ArrayList();
            StringBuilder json = new StringBuilder();
            // Absent parameters become "" as in AMS_LoginTap.
            string lxdh = string.IsNullOrEmpty(Context.Request["lxdh"]) ? "" : Context.Request["lxdh"];
            string mm = string.IsNullOrEmpty(Context.Request["mm"]) ? "" : Context.Request["mm"];
            string model = string.IsNullOrEmpty(Context.Request["model"]) ? "" : Context.Request["model"];
            string uuid = string.IsNullOrEmpty(Context.Request["uuid"]) ? "" : Context.Request["uuid"];
            string cid = string.IsNullOrEmpty(Context.Request["cid"]) ? "" : Context.Request["cid"];
            bool loginResult = true;
            string allsfs = string.Empty;
            try
            {
                //登录方法
                loginCzy loginCzy = dbll.bloginCzy.Login(lxdh, mm, ref loginResult, ref strMsg);

                dm_app_user appUser = new dm_app_user();
                object mqusrid = DbHelper.GetSingle("select userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user where lxdh_sj='" + SqlStr(lxdh) + "' and zt=0");
                if (mqusrid != null)
                {
                    string userid = mqusrid.ToString();
                    appUser = dbll.bDmappuser.GetModel(mqusrid.ToString());
                    // Plaintext comparison against the decrypted stored password, as in
                    // AMS_LoginTap.
                    if (mm == EncryDec.endDESDecryptStrFromHex(appUser.mm, eroStandComm.DefaultValue.const_deskey))
                    {
                        //更新登录创建Model与在线状态更新
                        String stoken = JString.GetStoken();
                        dm_yh_login yh_login = new dm_yh_login();
                        // Login row lookup uses the operator returned by dbll.bloginCzy.Login;
                        // otherwise a new row is keyed by account id and phone.
                        yh_login = dbll.bDmyhlogin.GetModel(loginCzy.dwid, loginCzy.czyid);
                        if (yh_login != null)
                        {
                            yh_login.app_stoken = stoken;
                            yh_login.app_model = model;
                            yh_login.app_uuid = uuid;
                            yh_login.cid = cid;
                            yh_login.zt = 0;
                            yh_login.last_modified = System.DateTime.Now;
                        }
                        else
                        {
                            yh_login = new dm_yh_login();
                            yh_login.dwid = appUser.userid;
                            yh_login.czyid = appUser.lxdh_sj;
                            yh_login.app_stoken = stoken;
                            yh_login.app_model = model;
                            yh_login.app_uuid = uuid;
                            yh_login.cid = cid;
                            yh_login.zt = 0;
                            yh_login.last_modified = System.DateTime.Now;
                        }
                        // Login row and log are written in one transaction, as in AMS_LoginTap.
                        arr.Add(dbll.bDmyhlogin.InsertUpdateSqlForValue(yh_login));
                        //创建登录日志
                        rz_yh_login rzYh = new rz_yh_login();
                        rzYh.dwid = appUser.userid;
                        rzYh.czyid = appUser.lxdh_sj;
                        rzYh.lx = "mb";
                        rzYh.rq = DateTime.Now;
                        rzYh.ip = uuid;
                        rzYh.address = model;
                        rzYh.zt = 0;
                        arr.Add(dbll.bRzyhlogin.AddSql(rzYh));

                        //执行
                        JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                        StringBuilder ycfJson = new StringBuilder();
                        StringBuilder czyJson = new StringBuilder();
                        StringBuilder etJson = new StringBuilder();

                        //获取绑定到的身份数量
                        object bdnum = DbHelper.GetSingle("select count(*) from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and zt=0 and bd=1");

                        object ycfsfid = DbHelper.GetSingle("select sfid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='ycf' and zt=0 order by ty,last_modified desc ");
                        object czysfid = DbHelper.GetSingle("select sfid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='czy' and zt=0 order by last_modified desc ");
                        object etsfid = DbHelper.GetSingle("select sfid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + SqlStr(appUser.userid) + "' and ywlx='et' and zt=0 order by last_modified desc ");

                        ycfJson.AppendFormat("{{\"sfid\":\"{0}\"}},", ycfsfid);
                        czyJson.AppendFormat("{{\"sfid\":\"{0}\"}},", czysfid);
                        etJson.AppendFormat("{{\"sfid\":\"{0}\"}},", etsfid);
                        // The object is opened here and left unclosed on purpose: the czy and et
                        // parts are appended next, and the closing brace is added at 1932. Unlike
                        // AMS_LoginTap, bd_num counts only rows with bd=1.
                        json.AppendFormat("{{\"app_stoken\":\"{0}\",\"app_model\":\"{1}\",\"app_uuid\":\"{2}\",\"bd\":\"{3}\",\"bd_num\":\"{4}\",\"xm\":\"{5}\",\"lxdh\":\"{6}\",\"userid\":\"{7}\",\"face_img\":\"{8}\",\"cover_img\":\"{9}\",",
                                   yh_login.app_stoken, yh_login.app_model, yh_login.app_uuid, appUser.bd, bdnum, appUser.xm, appUser.lxdh_sj, appUser.userid, appUser.face_img, appUser.cover_img);
                        // The helper resets strCode to "300" and sets it to "200" when it
                        // finishes; the part is skipped if it failed or found nothing.
                        string czydatasock = Czy_getallsfforbind(userid);     //获取操作员的
                        if (!string.IsNullOrEmpty(czydatasock) && strCode != "300")
                        {
                            json.Append("\"czy\":" + czydatasock + ",");
                        }

                        // The child fragment is a list of properties, so it is wrapped in braces
                        // to form the "et" object.
                        string etdatasock = Et_getallsfforbind(userid);      //获取儿童的
                        if (!string.IsNullOrEmpty(etdatasock) && strCode != "300")
                        {
                            json.Append("\"et\":{" + etdatasock + "},");
                        }
                        // The last comma is trimmed before the closing brace so the object stays
                        // valid JSON.
                        allsfs = json.ToString().TrimEnd(',') + "}";
                        // The success code is set after the helpers, so their "300"/"200" values
                        // do not reach the reply.
                        strCode = JGeneral.JString._ok;
                        strMsg = "登录成功!";
                    }
                    else
                    {
                            strMsg = "密码不正确";
                    }
                }
                else
                {
                    strMsg = "账号不存在";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // On failure allsfs is still empty, so the state payload is empty text.
            return JString.AppCallBackCode(strCode, strMsg, "state", allsfs);
        }

        //获取用户指定身份全部绑定信息
        public string Sf_getalletforbind()
        {
            // Returns only the child bindings of an account under the "et" key.
            string userid = Context.Request["userid"];

            // Appends rather than assigns, so a message already present on the instance also
            // blocks the lookup.
            if (string.IsNullOrEmpty(userid))
                strMsg += "用户身份不能为空";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string etjson = Et_getallsfforbind(userid);
                    // The fragment is wrapped in braces to form a complete object; if it is empty
                    // or the helper failed, nothing is added.
                    if (!string.IsNullOrEmpty(etjson) && strCode != "300")
                        _json.Append("{" + etjson + "}");

                    strCode = JGeneral.JString._ok;
                    strMsg = "登录成功!";
                }
                catch (Exception ex)
                {
                    // Exceptions and an empty userid both reply with "200" and set _resultKind to
                    // 4, with the explanation in strMsg.
                    strCode = "200";
                    _resultKind = 4;
                    strMsg += ex.Message;
                }
            }
            else
            {
                strCode = "200";
                _resultKind = 4;
            }

            // The payload goes under "et" and is the raw builder text, not trimmed.
            return JString.AppCallBackCode(strCode, strMsg, "et", _json.ToString());
        }

        //获取用户所有生儿监控绑定身份
        private string Et_getallsfforbind(string _userid)
        {
            // Builds the child-binding fragment
            // "bd":"True","sfid":...,"ets":count,"children":[...] without surrounding braces; it
            // is empty when nothing is bound. strCode is "300" while running and becomes "200" on
            // normal completion.
            StringBuilder ety = new StringBuilder();
            // A leftover "300" tells callers the query threw.
            strCode = "300";
            string backjson = string.Empty;
            try
            {
                StringBuilder sb1 = new StringBuilder();

                sb1.Append("select 'et' as yycx,usermx.sfid, kxx.klx, kxx.kh,convert(varchar(10), kxx.fkrq, 23) as fkrq,kxx.fkdwmc,xse.xm,xse.xb,CONVERT(varchar(10), xse.csrq, 23) as csrq,xse.sfz_hm,xse.gsdwmc,xse.gsd_dqfhmc,jbzl.jdyy,CONVERT(varchar(10), jbzl.jdrq, 23) as jdrq,xse.hkdz_dqfhmc,ISNULL(xse.jtzz_dqfhmc, '') + ISNULL(xse.jtzz_mx, '') as jtzz,xse.fq_xm,xse.mq_xm,xse.scczyid ");
                sb1.Append(",case when ISNULL(gweza.gwezaid,'')='' then 0 else 1 end as gwe, gweza.gwlb ," + DbHelper._DataBaseEtbj + ".dbo.etbj_getgwys(gweza.gwezaid) as gwys," + DbHelper._DataBaseEtbj + ".dbo.fun_sznl(xse.csrq, GETDATE(),'2') as sznl,case when isnull(jbzl.jd,0)=0 then 0 else jbzl.jd end as jd,usermx.bd,convert(varchar(10),usermx.bdsj,23) as bdsj, face_img,cover_img");
                // For each user, type and identity, ROW_NUMBER orders by bdsj ascending (SQL
                // Server puts nulls first) and id=1 keeps one row; only active, bound rows enter.
                // The table name has no database prefix, so it resolves in the connection's
                // current database.
                sb1.Append(" from (select ROW_NUMBER() over (partition  by userid,ywlx,sfid order by  userid,ywlx,bdsj ) as id,userid,ywlx,sfid,bd,bdsj,face_img,cover_img  from dm_app_user_mx where zt=0 and bd=1 ) usermx ");
                // Only children with an active record in the child database appear.
                sb1.Append("  inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on usermx.sfid=xse.etid and xse.zt=0 ");

                // Card data is limited to active, uncancelled cards of the two listed types; a
                // child without one still appears with null card fields.
                sb1.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt= 0 and (kxx.klx= 'xtspk' or kxx.klx= 'xtck') and kxx.zxk=0");
                sb1.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid= jbzl.etid and jbzl.zt= 0 and jbzl.jd= 1");
                // gwe is 1 when an open high-risk record exists (ja=0), and gwys is computed from
                // that record's id.
                sb1.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza gweza on gweza.etid= xse.etid and gweza.zt= 0 and gweza.ja= 0");
                // The user filter applies after the numbering, so the numbering spans all users
                // but only this user's rows are kept.
                sb1.Append(" where usermx.id = 1 and usermx.userid='" + SqlStr(_userid) + "'");
                sb1.Append(" order by bdsj desc");
                // The first run only tests for rows; the query is run again below to build the
                // JSON.
                DataSet dsSql = DbHelper.Query(sb1.ToString());
                dsSql.Dispose();
                if (dsSql.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DbHelper.Query(sb1.ToString()).Tables[0];
                    ety.Append(JString.DataTableToJson(dt));
                    backjson = "\"bd\":\"True\"";
                    // sfid is taken from the first row, the most recently bound child given the
                    // bdsj DESC ordering.
                    backjson = backjson + ",\"sfid\":\"" + dt.Rows[0]["sfid"].ToString() + "\"";
                    // ets is the number of bound children, as a string. For example, two children
                    // give "ets":"2" and two objects in children.
                    backjson = backjson + ",\"ets\":\"" + dt.Rows.Count.ToString() + "\"";
                    backjson = backjson + ",\"children\":[" + ety + "]";

                    strCode = "200";
                }
                else
                {
                    // No bound children still counts as completion, and the empty string is
                    // returned.
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // strCode stays "300" and the exception text replaces strMsg.
                strMsg = ex.Message;
            }

            return backjson;
        }

        //获取操作员所有绑定身份
        private string Czy_getallsfforbind(string _userid)
        {
            // Returns the bound operator as a JSON row without a trailing comma, or "" when none;
            // strCode follows the same "300" then "200" pattern as Et_getallsfforbind.
            strCode = "300";
            StringBuilder czys = new StringBuilder();
            string backjson = string.Empty;
            try
            {
                //执行找到操作员身份
                StringBuilder sb = new StringBuilder();

                // TOP 1 without ORDER BY returns a single operator even if several are bound. The
                // scope region follows the same czyjb prefix rule shown in getCzyJson, for example
                // level 3 on 123456789012 gives 123400.
                sb.Append("select top 1 'True' as bd, usermx.sfid,czy.czyid,czy.czyjb,czy.czyjbmc,dwdm.gl,dwdm.gl_jb,dwdm.gl_jbmc,dwdm.mc as dwmc,dwdm.dwid,rydm.ryid,rydm.xm,rydm.xb,rydm.csrq,czy.dm as dldm,xzdq.dqid,xzdq.xzdqid,xzdq.dqmc,xzdq.dqfhmc,case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end as czdqid," + DbHelper._DataBaseDm + ".dbo.GetDqfhmc(case when czy.czyjb=2 then LEFT(xzdq.dqid,2)+'0000' when czy.czyjb=3 then LEFT(xzdq.dqid,4)+'00' when czy.czyjb=4 then LEFT(xzdq.dqid,6) when czy.czyjb=5 then LEFT(xzdq.dqid,9) when czy.czyjb=6 then LEFT(xzdq.dqid,12) else xzdq.dqid end) as czdqfhmc,isnull(" + DbHelper._DataBaseDm + ".dbo.JC_GetImgUrl('ry',czy.czyid),'../images/tx.png') as img ");
                sb.Append(" ,usermx.bdsj from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx usermx ");
                sb.Append(" inner join  " +
                    DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy on usermx.sfid=czy.czyid and czy.zt=0 " +
                    "inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid " +
                    "inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on rydm.dwid=dwdm.dwid " +
                    "inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid ");
                // The row must be bound (bd=1) and active, and the operator, person, unit and
                // region must all be active, with the operator not marked ty.
                sb.Append(" where usermx.bd=1 and rydm.zt=0 and dwdm.zt=0 and czy.ty=0 and xzdq.zt=0 and  usermx.zt=0 and usermx.userid='" + SqlStr(_userid) + "'");

                // As in the child helper, the first query only tests for rows and the second
                // supplies the data.
                DataSet dsSql = DbHelper.Query(sb.ToString());
                dsSql.Dispose();
                if (dsSql.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                    czys.Append(JString.DataTableToJson(dt));
                    // A single row is returned as its object text, which callers place directly
                    // after "czy":.
                    backjson = czys.ToString().TrimEnd(',');
                    strCode = "200";
                }
                else
                {
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
            }

            return backjson;
        }

        //获取孕妇所有绑定身份
        private string Ycf_getallsfforbind()
        {
            _json.Clear();
            strCode = "300";
            return string.Empty;
        }

        //获取婴幼儿保健所有绑定身份
        private string Pt_getallsfforbind()
        {
            _json.Clear();
            strCode = "300";
            return string.Empty;
        }

        //获取幸福之家所有绑定身份
        private string Hzf_getallsfforbind()
        {
            _json.Clear();
            strCode = "300";
            return string.Empty;
        }

        /// <summary>
        /// AMS自动登录更新在线状态
        /// </summary>
        public string AMS_autologin()
        {
            // Records an app start for a phone number and returns the session id to pass later to
            // AMS_appclose. lxdh, ly and dllx are required, and each absent one appends its own
            // message.
            ArrayList arr = new ArrayList();
            StringBuilder json = new StringBuilder();
            string lxdh = string.IsNullOrEmpty(Context.Request["lxdh"]) ? "" : Context.Request["lxdh"];
            string ly = string.IsNullOrEmpty(Context.Request["ly"]) ? "" : Context.Request["ly"];
            string dllx = string.IsNullOrEmpty(Context.Request["dllx"]) ? "" : Context.Request["dllx"];
            string ip = string.IsNullOrEmpty(Context.Request["ip"]) ? "" : Context.Request["ip"];
            // The unit id defaults to "gr" when the client sends none.
            string dwid = string.IsNullOrEmpty(Context.Request["dwid"]) ? "gr" : Context.Request["dwid"];
            string model = string.IsNullOrEmpty(Context.Request["model"]) ? "" : Context.Request["model"];
            string datarun = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(lxdh))
                    strMsg += "身份不能为空！";

                if (string.IsNullOrEmpty(ly))
                    strMsg += "来源不能为空！";

                if (string.IsNullOrEmpty(dllx))
                    strMsg += "运行方式不能为空！";

                // Continues only if none of the three checks appended a message (and strMsg was
                // empty on entry).
                if (string.IsNullOrEmpty(strMsg))
                {
                    //创建登录日志
                    rz_yh_login rzYh = new rz_yh_login();
                    rzYh.dwid = dwid;
                    rzYh.czyid = lxdh;
                    rzYh.lx = ly;
                    rzYh.rq = DateTime.Now;
                    rzYh.ip = ip;
                    rzYh.address = model;
                    rzYh.zt = 0;
                    // dllx is stored with the log entry, which the other login paths do not set.
                    rzYh.dllx = dllx;
                    arr.Add(dbll.bRzyhlogin.AddSql(rzYh));

                    //执行
                    JDBGeneral.DbHelper.ExecuteSqlTran(arr);

                    //返回最后一次登录
                    string sql = "select top 1 sjid from " + DbHelper._DataBaseDm + ".dbo.rz_yh_login where czyid='" + SqlStr(lxdh) + "' and csj is null order by rq desc ";
                    // Picks the newest open entry (csj still null) for this phone, which is the
                    // row just written unless a later open row exists.
                    object o = DbHelper.GetSingle(sql);
                    StringBuilder Runingid = new StringBuilder();
                    // A null result formats as an empty runingid.
                    json.AppendFormat("{{\"runingid\":\"{0}\"}},", o);

                    strCode = JGeneral.JString._ok;
                    strMsg = "登录成功!";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "runinfo", json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// AMS退出更新在线状态
        /// </summary>
        public string AMS_appclose()
        {
            // Closes a session opened by AMS_autologin. The log row must match the session id,
            // phone and source together; the reply message reports how many rows were closed.
            string runingid = string.IsNullOrEmpty(Context.Request["runingid"]) ? "" : Context.Request["runingid"];
            string lxdh = string.IsNullOrEmpty(Context.Request["lxdh"]) ? "" : Context.Request["lxdh"];
            string ly = string.IsNullOrEmpty(Context.Request["ly"]) ? "" : Context.Request["ly"];
            // Each absent parameter appends its own message, and any message stops the update.
            if (string.IsNullOrEmpty(runingid))
                strMsg += "App运行身份不能为空！";

            if (string.IsNullOrEmpty(lxdh))
                strMsg += "用户身份不能为空！";

            if (string.IsNullOrEmpty(ly))
                strMsg += "来源不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    // csj is set to now and usj to the session length in seconds: a start at
                    // 10:00:00 closed at 10:05:30 gives usj = 330. The table has no database
                    // prefix, so it resolves in the connection's current database.
                    string sql = "update rz_yh_login set csj=GETDATE(),usj=DATEDIFF (SECOND,rq,GETDATE()) where sjid='" + SqlStr(runingid) + "' and czyid='" + SqlStr(lxdh) + "' and lx='" + SqlStr(ly) + "' ; ";
                    // Appending SELECT @@ROWCOUNT in the same batch lets GetSingle return the
                    // number of rows the update changed.
                    sql += "select @@ROWCOUNT as 'resRows'";
                    object o = JDBGeneral.DbHelper.GetSingle(sql);
                    if (o == null)
                        strMsg += "没有执行语句";
                    else
                    {
                        // 0 means no matching open entry, 1 is the expected case, and more than 1
                        // means the parameters matched several entries; each case appends a
                        // different message.
                        int count = Convert.ToInt32(o);
                        if (count == 0)
                            strMsg += "异常：被更改行数为0 ，说明传入的参数与登录的参数不一致或没有相一致的登录信息";
                        else if (count == 1)
                            strMsg += "正常：一条登录信息被退出信息标识！";
                        else if (count > 1)
                            strMsg += "异常：多条登录信息被退出信息标识，说明传入参数与记录的登录参数有问题！";
                    }
                    // The success code is set whatever the count, so clients must read the message
                    // to tell the cases apart.
                    strCode = JGeneral.JString._ok;
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }
            return JString.AppCallBackCode(strCode, strMsg, "state", _json.ToString().TrimEnd(','));
        }


        //获取移动端注册用户可用的操作文件,拼装成Json {"data":{...},"items":[]}
        public string Pt_getsflist()
        {
            // Lists the identity types available to an account. The stored procedure dap_user_sf
            // returns one result set per identity type, and each non-empty set becomes
            // {"sflx":...,"sfdm":...,"children":[rows]}.
            StringBuilder sb = new StringBuilder();
            try
            {
                string _userid = Context.Request["userid"];
                string strSql = string.Empty;
                // The userid is embedded as a quoted argument in an exec statement.
                strSql = "exec " + DbHelper._DataBaseDm + ".dbo.dap_user_sf '" + SqlStr(_userid) + "'";
                DataSet dsSql = DbHelper.Query(strSql);
                dsSql.Dispose();

                // Empty result sets are skipped, so only identity types with rows appear.
                foreach (DataTable dt in dsSql.Tables)
                {
                    if (dt.Rows.Count > 0)
                    {
                        string _data = string.Empty;
                        _data = JString.DataTableToJson(dt);
                        StringBuilder rootSb = new StringBuilder();
                        rootSb.Append("{");
                        // sflx and sfdm come from the first row, so every result set must include
                        // both columns; otherwise the lookup throws into the catch.
                        rootSb.Append("\"sflx\":\"" + dt.Rows[0]["sflx"].ToString() + "\",");
                        rootSb.Append("\"sfdm\":\"" + dt.Rows[0]["sfdm"].ToString() + "\",");
                        rootSb.Append("\"children\":[" + _data + "]},");
                        sb.Append(rootSb.ToString());
                    }
                }

                strCode = JGeneral.JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // The list goes under "items" as a JSON array, "[]" when no set had rows.
            return JString.AppCallBackCode(strCode, strMsg, "items", "[" + sb.ToString().TrimEnd(',') + "]");
        }

        //移除指定userid与sfid之间的绑定状态（删除历史数据）
        public string Eraseusersfbind()
        {
            // Unbinds one identity from an account by clearing bd and setting the unbind time
            // jbsj; rows are kept. It then replies with the refreshed identity list and binding
            // summary.
            string _userid = Context.Request["userid"];
            string _sflx = Context.Request["sflx"];
            string _sfid = Context.Request["sfid"];
            // Every row matching user, type and identity is updated, whatever its zt. The table
            // name has no database prefix, so it resolves in the connection's current database.
            string sql = "update dm_app_user_mx set bd=0,jbsj=getdate() where userid='" + SqlStr(_userid) + "' and ywlx='" + SqlStr(_sflx) + "' and sfid='" + SqlStr(_sfid) + "'";
            try
            {
                JDBGeneral.DbHelper.ExecuteSql(sql);
                strCode = JGeneral.JString._ok;
                strMsg = "解除身份绑定成功!";

                string jsonjson = string.Empty;
                // Both nested calls return complete envelopes and overwrite strCode and strMsg, as
                // in Et_appbind.
                string sflist = Pt_getsflist();
                if (!string.IsNullOrEmpty(sflist))
                    jsonjson += "\"usersflist\":" + sflist + ",";
                string sfallist = User_getallsfforbind();
                if (!string.IsNullOrEmpty(sfallist))
                    jsonjson += "\"userallsf\":" + sfallist + ",";
                return JString.AppCallBackCode(strCode, strMsg, "data", "{" + jsonjson.TrimEnd(',') + "}");
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
                // Failures reply with the data "[null]".
                return JString.AppCallBackCode(strCode, strMsg, "data", "[null]");
            }
        }

        //提供给移动端验证身份对应权限
        public string Checkidentpower()
        {
            // Checks whether an account holds a permission: the dm_app_user_qx row for userid,
            // ywlx, czdm and dxdm decides, and the reply data is {"power":true|false}. All four
            // parameters are required, and each absent one appends its own message.
            string userid = string.IsNullOrEmpty(Context.Request["userid"]) ? "" : Context.Request["userid"];
            string ywlx = string.IsNullOrEmpty(Context.Request["ywlx"]) ? "" : Context.Request["ywlx"];
            string dxdm = string.IsNullOrEmpty(Context.Request["dxdm"]) ? "" : Context.Request["dxdm"];
            string czdm = string.IsNullOrEmpty(Context.Request["czdm"]) ? "" : Context.Request["czdm"];
            if (string.IsNullOrEmpty(userid))
                strMsg += "注册身份不能为空！";
            if (string.IsNullOrEmpty(ywlx))
                strMsg += "功能类别！";
            if (string.IsNullOrEmpty(dxdm))
                strMsg += "权限对象为空！";
            if (string.IsNullOrEmpty(czdm))
                strMsg += "来源不能为空！";

            bool isPower = false;
            // The query runs only when no required parameter was absent.
            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string sql = "select xk from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_qx  where userid='" + SqlStr(userid) + "' and ywlx='" + SqlStr(ywlx) + "' and czdm='" + SqlStr(czdm) + "' and dxdm='" + SqlStr(dxdm) + "' and zt=0 ";
                    object o = DbHelper.GetSingle(sql);
                    // With no matching active row, power stays false but the success code is still
                    // set below.
                    if (o == null)
                        strMsg += "没有对应的授权记录";
                    else
                    {
                        // Only an xk value of 1 grants the permission; any other number, such as
                        // 0, means the record exists without permission, and a non-numeric value
                        // throws into the catch.
                        int count = Convert.ToInt32(o);
                        if (count == 1)
                        {
                            isPower = true;
                            strMsg += "已授权";
                        }
                        else
                            strMsg += "有对应记录但未授权许可";
                    }

                    //返回组
                    JObject back = new JObject();
                    // Newtonsoft's JObject gives {"power":false} or {"power":true}, which
                    // JsonHelper serializes into _json.
                    back.Add("power", isPower);
                    _json.Append(JsonHelper.SerializeObject(back));

                    strCode = "200";
                    // This final assignment wins, so the success code is JString._ok, not "200".
                    strCode = JGeneral.JString._ok;
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }

            return JString.AppCallBackCode(strCode, strMsg, "state", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlStr(string value)
        {
            // Doubles each single quote so values can sit inside '...' SQL literals: O'Neil
            // becomes O''Neil. Null stays null and is concatenated as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 产生安全随机数
        /// </summary>
        private static long SecureRandomNumber(int minValue, int maxValue)
        {
            // Draws four bytes from the crypto generator and reduces them to the range minValue
            // through maxValue - 1. With (100000, 999999), a value of 1000000 gives 1000000 %
            // 899999 = 100001, and the result is 200001.
            byte[] bytes = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            uint value = BitConverter.ToUInt32(bytes, 0);
            // Subtracting first and casting to uint keeps the modulo unsigned; the result is cast
            // to long before adding, so the sum cannot overflow int.
            return minValue + (long)(value % (uint)(maxValue - minValue));
        }

        private static string _yh_dm = string.Empty;

        /// <summary>
        /// One entry of the client's update list, filled by DataContractJsonSerializer in AMS_Data;
        /// only members marked DataMember are read from the JSON.
        /// </summary>
        [DataContract]
        public class ListUpdate
        {
            /// <summary>
            /// Table name, matched against dm_app_update and, in AMS_Data_DoUpdate, against the
            /// table cases in the switch.
            /// </summary>
            [DataMember]
            public string bm { get; set; }

            /// <summary>
            /// Kept as text and parsed later with Convert.ToDateTime under the server's current
            /// culture; an empty value is treated as the current time.
            /// </summary>
            [DataMember]
            public string last_modified { get; set; }
        }
    }
}

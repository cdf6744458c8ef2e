/*
 * Handles mobile-app requests for child health records. Two save methods create or update a child
 * across three linked entities (child, basic-situation and card), check required fields and
 * duplicate ID-card numbers, and then bind the child to the requesting app user through a
 * user-detail row. A statistics method counts pending tasks for an operator's region or unit,
 * using one four-part UNION query and then one stored-procedure call. All three methods write
 * their results into the class fields strMsg, strCode and _json and wrap them with
 * JString.AppCallBackCode. SQL text is built by concatenation, and string values pass through
 * EscapeSqlText or an equivalent Replace first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using JGeneral;
using JDBGeneral;
using eroStandComm;
using dbll;
using db;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        #region 儿童信息提交
        /// <summary>
        /// 儿童信息提交
        /// </summary>
        public string ebdaJbzlSave()
        {
            // Holds the requested etid in edit mode and is set to the saved id on success, but the
            // returned JSON reads model.etid directly instead.
            string etid = string.Empty;

            try
            {
                strMsg = string.Empty;

                //声明实体
                db.sj_et_xse model;
                db.sj_et_xse_jbqk etxsejbzlmodel;
                db.sj_ty_kxx kxxmodel;

                // flag stays true for a new child; any non-empty "etid" request value switches the
                // whole method to edit mode, and later branches test flag again to pick insert or
                // update statements and the binding path.
                bool flag = true;
                if (!string.IsNullOrEmpty(Context.Request["etid"]))
                {
                    flag = false;

                    etid = Context.Request["etid"].ToString();
                }

                strMsg = string.Empty;
                if (flag)
                {
                    model = new sj_et_xse();
                    etxsejbzlmodel = new sj_et_xse_jbqk();
                    kxxmodel = new sj_ty_kxx();

                    // SetDefaultValue fills each new entity with defaults from the bz_zdsmgs table
                    // for the named table; a non-empty return is treated as an error text.
                    string xse_strMsg = SetDefaultValue(model, DbHelper._DataBaseEtbj+".dbo.bz_zdsmgs", "sj_et_xse");
                    string xsejbzl_strMsg = SetDefaultValue(etxsejbzlmodel, DbHelper._DataBaseEtbj + ".dbo.bz_zdsmgs", "sj_et_xse_jbqk");
                    string kxx_strMsg = SetDefaultValue(kxxmodel, DbHelper._DataBaseEtbj + ".dbo.bz_zdsmgs", "sj_ty_kxx");

                    // The texts are appended only when all three calls return one; if any call
                    // returns empty, the else branch runs and strMsg stays empty. For example,
                    // only xse_strMsg set still leads to id generation.
                    if (!string.IsNullOrEmpty(xse_strMsg) && !string.IsNullOrEmpty(xsejbzl_strMsg) && !string.IsNullOrEmpty(kxx_strMsg))
                    {
                        if (!string.IsNullOrEmpty(xse_strMsg))
                            strMsg += xse_strMsg;
                        if (!string.IsNullOrEmpty(xsejbzl_strMsg))
                            strMsg += xsejbzl_strMsg;
                        if (!string.IsNullOrEmpty(kxx_strMsg))
                            strMsg += kxx_strMsg;
                    }
                    else
                    {
                        // One generated id is reused as etid, ycfid, grid and kxxid, so the child,
                        // basic-situation and card rows share a single key and the card can later
                        // be found by model.grid.
                        model.etid = JImportData.GetTableid(JString.GetRandom(10));
                        model.ycfid = model.etid;
                        model.grid = model.etid;
                        // New records get the fixed unit "000000", the creator "etapp" and zt 0;
                        // the duplicate checks below only count rows with zt=0.
                        model.dwid = "000000";
                        model.cjrq = System.DateTime.Now;
                        model.cjczyid = "etapp";
                        model.cjczyxm = "etapp";
                        model.zt = 0;
                        model.last_modified = System.DateTime.Now;

                        etxsejbzlmodel.etid = model.etid;

                        kxxmodel.kxxid = model.etid;
                        kxxmodel.grid = model.grid;
                        kxxmodel.zt = 0;
                        // The card row is filled with fixed literal type values and an issue date
                        // of now, with no card number issued yet.
                        kxxmodel.rylb = "fy";
                        kxxmodel.klx = "mnk";
                        kxxmodel.kh = "未发卡";
                        kxxmodel.fkdwid = "000000";
                        kxxmodel.fkrq = System.DateTime.Now;
                        kxxmodel.last_modified = System.DateTime.Now;
                        kxxmodel.tb_ysc = false;
                    }
                }
                else
                {
                    // In edit mode the three rows are loaded by etid, and the card is loaded
                    // through the child's grid. A missing child makes model null, and the next
                    // line throws into the catch below.
                    model = bSjetxse.GetModel(etid);
                    etxsejbzlmodel = bSjetxsejbqk.GetModel(etid);
                    kxxmodel = bSjtykxx.GetModel(model.grid);
                    model.gxczyxm = "app_ebda";
                    model.gxrq = System.DateTime.Now;
                }

                // Name and sex are always overwritten, even with null when absent. A missing csrq
                // converts to DateTime.MinValue, and a malformed one throws FormatException into
                // the catch.
                model.xm = Context.Request["xm"];
                model.xb = Context.Request["xb"];
                model.csrq = Convert.ToDateTime(Context.Request["csrq"]);
                // scczyid is cleared on every full save; the simple save instead marks new records
                // with "simpleinfo".
                model.scczyid = string.Empty;
                if (!string.IsNullOrEmpty(Context.Request["yz"]))
                {
                    model.yz = Context.Request["yz"];
                    // yz2 needs a whole number from 0 to 255, so "40" gives 40, while "4.5" or
                    // "300" throws into the catch.
                    model.yz2 = Convert.ToByte(Context.Request["yz"]);
                }
                // Optional fields overwrite the model only when supplied, so an edit that omits a
                // field keeps the stored value.
                if (!string.IsNullOrEmpty(Context.Request["lxdh"]))
                    model.lxdh = Context.Request["lxdh"];
                if (!string.IsNullOrEmpty(Context.Request["sfz_hm"]))
                    model.sfz_hm = Context.Request["sfz_hm"];

                // The request keys hkdz_xzdqid and jtzz_xzdqid feed the model fields hkdz_dqid and
                // jtzz_dqid, which the required-field checks below test.
                if (!string.IsNullOrEmpty(Context.Request["hkdz_xzdqid"]))
                    model.hkdz_dqid = Context.Request["hkdz_xzdqid"];
                if (!string.IsNullOrEmpty(Context.Request["hkdz_dqfhmc"]))
                    model.hkdz_dqfhmc = Context.Request["hkdz_dqfhmc"];
                if (!string.IsNullOrEmpty(Context.Request["hkdz_mx"]))
                    model.hkdz_mx = Context.Request["hkdz_mx"];
                if (!string.IsNullOrEmpty(Context.Request["jtzz_xzdqid"]))
                    model.jtzz_dqid = Context.Request["jtzz_xzdqid"];
                if (!string.IsNullOrEmpty(Context.Request["jtzz_dqfhmc"]))
                    model.jtzz_dqfhmc = Context.Request["jtzz_dqfhmc"];
                if (!string.IsNullOrEmpty(Context.Request["jtzz_mx"]))
                    model.jtzz_mx = Context.Request["jtzz_mx"];
                if (!string.IsNullOrEmpty(Context.Request["fq_xm"]))
                    model.fq_xm = Context.Request["fq_xm"];
                if (!string.IsNullOrEmpty(Context.Request["lxdh_fq"]))
                    model.lxdh_fq = Context.Request["lxdh_fq"];
                if (!string.IsNullOrEmpty(Context.Request["mq_xm"]))
                    model.mq_xm = Context.Request["mq_xm"];
                if (!string.IsNullOrEmpty(Context.Request["lxdh_mq"]))
                    model.lxdh_mq = Context.Request["lxdh_mq"];
                if (!string.IsNullOrEmpty(Context.Request["gj"]))
                    model.gj = Context.Request["gj"];
                if (!string.IsNullOrEmpty(Context.Request["mz"]))
                    model.mz = Context.Request["mz"];
                if (!string.IsNullOrEmpty(Context.Request["cxfl"]))
                    model.cxfl = Context.Request["cxfl"];
                if (!string.IsNullOrEmpty(Context.Request["fmfs"]))
                    model.fmfs = Context.Request["fmfs"];
                if (!string.IsNullOrEmpty(Context.Request["cfts"]))
                    model.cfts = Context.Request["cfts"];
                if (!string.IsNullOrEmpty(Context.Request["xx"]))
                    model.xx = Context.Request["xx"];

                // Parent nationality, ethnicity, occupation and education go to the
                // basic-situation entity; only the father also has an ethnicity field here.
                if (!string.IsNullOrEmpty(Context.Request["fq_gj"]))
                    etxsejbzlmodel.fq_gj = Context.Request["fq_gj"];
                if (!string.IsNullOrEmpty(Context.Request["fq_mz"]))
                    etxsejbzlmodel.fq_mz = Context.Request["fq_mz"];
                if (!string.IsNullOrEmpty(Context.Request["fq_zy"]))
                    etxsejbzlmodel.fq_zy = Context.Request["fq_zy"];
                if (!string.IsNullOrEmpty(Context.Request["fq_whcd"]))
                    etxsejbzlmodel.fq_whcd = Context.Request["fq_whcd"];
                if (!string.IsNullOrEmpty(Context.Request["mq_gj"]))
                    etxsejbzlmodel.mq_gj = Context.Request["mq_gj"];
                if (!string.IsNullOrEmpty(Context.Request["mq_zy"]))
                    etxsejbzlmodel.mq_zy = Context.Request["mq_zy"];
                if (!string.IsNullOrEmpty(Context.Request["mq_whcd"]))
                    etxsejbzlmodel.mq_whcd = Context.Request["mq_whcd"];

                // Only the first missing required field is reported. Because the chain checks the
                // merged model, an edit passes if the stored record already has the value.
                if (string.IsNullOrEmpty(model.xm))
                {
                    strMsg = "姓名不能为空";
                }
                else if (string.IsNullOrEmpty(model.xb))
                {
                    strMsg = "性别不能为空";
                }
                else if (string.IsNullOrEmpty(model.lxdh))
                {
                    strMsg = "联系电话不能为空";
                }
                else if (model.csrq == DefaultValue.DefaultValueForNullDate)
                {
                    strMsg = "出生时间不能为空";
                }
                else if (string.IsNullOrEmpty(model.jtzz_dqid))
                {
                    strMsg = "家庭住址不能为空";
                }
                else if (string.IsNullOrEmpty(model.hkdz_dqid))
                {
                    strMsg = "户口住址不能为空";
                }

                // For a new child, any active record with the same ID-card number blocks the save.
                // In edit mode the child's own etid is excluded so the record does not match
                // itself. Either message replaces an earlier validation message, and both stop the
                // save.
                if (flag && !string.IsNullOrEmpty(model.sfz_hm))
                {
                    //重复身份证判断
                    object objsfz = DbHelper.GetSingle("select xm from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where sfz_hm='" + model.sfz_hm.Replace("'", "''") + "' and zt=0");
                    if (objsfz != null)
                    {
                        strMsg = "当前身份证已由" + objsfz + "建立儿童档案,请通过身份证号码进行绑定";
                    }
                }
                else if (!string.IsNullOrEmpty(model.sfz_hm))
                {
                    //重复身份证判断
                    object objsfz = DbHelper.GetSingle("select xm from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where sfz_hm='" + model.sfz_hm.Replace("'", "''") + "' and zt=0 and etid<>'"+EscapeSqlText(model.etid)+"'");
                    if (objsfz != null)
                    {
                        strMsg = "当前身份证已由" + objsfz + "建立儿童档案,请通过身份证号码进行绑定";
                    }
                }

                // Nothing is written unless every check above left strMsg empty.
                if (string.IsNullOrEmpty(strMsg))
                {
                    db.dm_app_user_mx appUser_mx = new db.dm_app_user_mx();
                    // The app user comes from the request's userid. When it is null, the child
                    // rows are still saved and the binding block is skipped.
                    db.dm_app_user appUser = bDmappuser.GetModel(Context.Request["userid"]);

                    //提交表单
                    ArrayList strList = new ArrayList();
                    // A new child inserts all three rows. An edit updates only the child and
                    // basic-situation rows, so the loaded card row is not written back.
                    if (flag)
                    {
                        strList.Add(bSjetxse.AddSql(model));
                        strList.Add(bSjetxsejbqk.AddSql(etxsejbzlmodel));
                        strList.Add(bSjtykxx.AddSql(kxxmodel));
                    }
                    else
                    {
                        strList.Add(bSjetxse.UpdateSql(model));
                        strList.Add(bSjetxsejbqk.UpdateSql(etxsejbzlmodel));
                    }
                    // The binding writes that follow are separate calls made after this statement
                    // list has run.
                    DbHelper.ExecuteSqlTran(strList);
                    // This bd value only survives on paths that keep this instance, meaning the
                    // ones that Add a new detail row.
                    appUser_mx.bd = true;

                    //绑定
                    if (appUser != null)
                    {
                        if (flag)   //新建
                        {
                            // Looks for the most recent active detail row with business type "et"
                            // that already links this user to the new etid. If one is found it is
                            // re-marked as bound with the current time; otherwise a new row is
                            // created.
                            object appUsermxid = DbHelper.GetSingle("select top 1 mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + EscapeSqlText(appUser.userid) + "' and ywlx='et' and zt=0 and sfid='" + EscapeSqlText(model.etid) + "' order by last_modified desc");
                            if (appUsermxid != null)
                            {
                                appUser_mx = bDmappusermx.GetModel(appUsermxid.ToString());
                                appUser_mx.bd = true;
                                appUser_mx.bdsj = System.DateTime.Now;
                                appUser_mx.last_modified = System.DateTime.Now;
                                if (appUser_mx != null)
                                {
                                    appUser_mx.sfid = model.etid;
                                    bDmappusermx.Update(appUser_mx);
                                }
                                else
                                {
                                    appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                    appUser_mx.userid = appUser.userid;
                                    appUser_mx.ywlx = "et";
                                    appUser_mx.sfid = model.etid;
                                    appUser_mx.ty = false;
                                    appUser_mx.zt = 0;
                                    appUser_mx.last_modified = System.DateTime.Now;
                                    bDmappusermx.Add(appUser_mx);
                                }
                            }
                            else
                            {
                                // Builds a fresh detail row with a newly generated mxid that binds
                                // this user to the child with ty false and zt 0.
                                appUser_mx.bd = true;
                                appUser_mx.bdsj = System.DateTime.Now;
                                appUser_mx.last_modified = System.DateTime.Now;
                                appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Add(appUser_mx);
                            }
                        }
                        else    //编辑
                        {
                            // An edit looks up any active detail row for this child, whatever its
                            // user. If none exists, one is added for the current user with bd and
                            // bdsj set. If one exists, the loaded row replaces this instance and
                            // is reassigned to the current user, so bd and bdsj set here do not
                            // carry over.
                            appUser_mx.bd = true;
                            appUser_mx.bdsj = System.DateTime.Now;
                            appUser_mx.last_modified = System.DateTime.Now;
                            object appUsermxidNew = DbHelper.GetSingle("select mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where sfid='" + EscapeSqlText(model.etid) + "' and zt=0");
                            if (appUsermxidNew == null)
                            {
                                appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Add(appUser_mx);
                            }
                            else
                            {
                                appUser_mx = bDmappusermx.GetModel(appUsermxidNew.ToString());
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Update(appUser_mx);
                            }
                        }

                        // After any binding path, the user itself is marked as bound and saved.
                        appUser.bd = true;
                        bDmappuser.Update(appUser);
                    }

                    etid = model.etid;

                    // Appends {"sfid":"<etid>"} with a trailing comma, which the return trims off.
                    _json.AppendFormat("{{\"sfid\":\"{0}\"}},", model.etid);
                    // strCode is set to success only here; on validation failure or exception it
                    // keeps whatever value the field already held.
                    strCode = JString._ok;
                    strMsg = "数据提交成功";
                }
            }
            catch (Exception ex)
            {
                // The exception text is passed through JString.ReplaceAll before it is returned as
                // the message.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // Packs code, message and the trimmed JSON under the key "data" into the app response.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion

        #region 儿童简洁信息提交
        /// <summary>
        /// 儿童简洁信息提交
        /// </summary>
        public string appSimpleInfoSave()
        {
            // Same flow as the full save above; the comments below note only where this method
            // differs.
            string etid = string.Empty;

            try
            {
                strMsg = string.Empty;

                //声明实体
                db.sj_et_xse model;
                db.sj_et_xse_jbqk etxsejbzlmodel;
                db.sj_ty_kxx kxxmodel;

                bool flag = true;
                if (!string.IsNullOrEmpty(Context.Request["etid"]))
                {
                    flag = false;

                    etid = Context.Request["etid"].ToString();
                }

                strMsg = string.Empty;
                if (flag)
                {
                    model = new sj_et_xse();
                    etxsejbzlmodel = new sj_et_xse_jbqk();
                    kxxmodel = new sj_ty_kxx();

                    // Default filling and the all-three error condition behave exactly as in the
                    // full save.
                    string xse_strMsg = SetDefaultValue(model, DbHelper._DataBaseEtbj + ".dbo.bz_zdsmgs", "sj_et_xse");
                    string xsejbzl_strMsg = SetDefaultValue(etxsejbzlmodel, DbHelper._DataBaseEtbj + ".dbo.bz_zdsmgs", "sj_et_xse_jbqk");
                    string kxx_strMsg = SetDefaultValue(kxxmodel, DbHelper._DataBaseEtbj + ".dbo.bz_zdsmgs", "sj_ty_kxx");

                    if (!string.IsNullOrEmpty(xse_strMsg) && !string.IsNullOrEmpty(xsejbzl_strMsg) && !string.IsNullOrEmpty(kxx_strMsg))
                    {
                        if (!string.IsNullOrEmpty(xse_strMsg))
                            strMsg += xse_strMsg;
                        if (!string.IsNullOrEmpty(xsejbzl_strMsg))
                            strMsg += xsejbzl_strMsg;
                        if (!string.IsNullOrEmpty(kxx_strMsg))
                            strMsg += kxx_strMsg;
                    }
                    else
                    {
                        model.etid = JImportData.GetTableid(JString.GetRandom(10));
                        model.ycfid = model.etid;
                        model.grid = model.etid;
                        model.dwid = "000000";

                        model.cjrq = System.DateTime.Now;
                        model.cjczyid = "etapp";
                        model.cjczyxm = "etapp";
                        model.zt = 0;
                        model.last_modified = System.DateTime.Now;
                        // Marks records created through this short form with "simpleinfo"; edits
                        // leave scczyid unchanged.
                        model.scczyid = "simpleinfo";

                        etxsejbzlmodel.etid = model.etid;

                        kxxmodel.kxxid = model.etid;
                        kxxmodel.grid = model.grid;

                        kxxmodel.zt = 0;
                        kxxmodel.rylb = "fy";
                        kxxmodel.klx = "mnk";
                        kxxmodel.kh = "未发卡";
                        kxxmodel.fkdwid = "000000";
                        kxxmodel.fkrq = System.DateTime.Now;
                        kxxmodel.last_modified = System.DateTime.Now;
                        kxxmodel.tb_ysc = false;
                    }
                }
                else
                {
                    // Edit mode loads the same three rows, and a missing child again throws into
                    // the catch.
                    model = bSjetxse.GetModel(etid);
                    etxsejbzlmodel = bSjetxsejbqk.GetModel(etid);
                    kxxmodel = bSjtykxx.GetModel(model.grid);
                    model.gxczyxm = "app_ebda";
                    model.gxrq = System.DateTime.Now;
                }

                model.xm = Context.Request["xm"];
                model.xb = Context.Request["xb"];
                model.csrq = Convert.ToDateTime(Context.Request["csrq"]);
                // The phone number is always taken from the request, so an edit without lxdh
                // clears it and then fails the phone check.
                model.lxdh = Context.Request["lxdh"];

                // New simple records get fixed region ids "000000" with matching names and fixed
                // nationality, household type and birth-count literals. That lets the address
                // checks below pass for new records, while edits keep their stored addresses.
                if (flag)
                {
                    model.lxdh = Context.Request["lxdh"];
                    model.hkdz_dqid = "000000";
                    model.hkdz_dqfhmc = "全部";
                    model.jtzz_dqid = "000000";
                    model.jtzz_dqfhmc = "全部";
                    model.gj = "中国";
                    model.cxfl = "非农籍";
                    model.cfts = "单胎";
                }

                if (string.IsNullOrEmpty(model.xm))
                {
                    strMsg = "姓名不能为空";
                }
                else if (string.IsNullOrEmpty(model.xb))
                {
                    strMsg = "性别不能为空";
                }
                else if (string.IsNullOrEmpty(model.lxdh))
                {
                    strMsg = "联系电话不能为空";
                }
                else if (model.csrq == DefaultValue.DefaultValueForNullDate)
                {
                    strMsg = "出生时间不能为空";
                }
                else if (string.IsNullOrEmpty(model.jtzz_dqid))
                {
                    strMsg = "家庭住址不能为空";
                }
                else if (string.IsNullOrEmpty(model.hkdz_dqid))
                {
                    strMsg = "户口住址不能为空";
                }

                // sfz_hm is never read from the request here, so these checks only see the value
                // already on the model: the default for a new child or the stored one in edit
                // mode.
                if (flag && !string.IsNullOrEmpty(model.sfz_hm))
                {
                    //重复身份证判断
                    object objsfz = DbHelper.GetSingle("select xm from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where sfz_hm='" + model.sfz_hm.Replace("'", "''") + "' and zt=0");
                    if (objsfz != null)
                    {
                        strMsg = "当前身份证已由" + objsfz + "建立儿童档案,请通过身份证号码进行绑定";
                    }
                }
                else if (!string.IsNullOrEmpty(model.sfz_hm))
                {
                    //重复身份证判断
                    object objsfz = DbHelper.GetSingle("select xm from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where sfz_hm='" + model.sfz_hm.Replace("'", "''") + "' and zt=0 and etid<>'" + EscapeSqlText(model.etid) + "'");
                    if (objsfz != null)
                    {
                        strMsg = "当前身份证已由" + objsfz + "建立儿童档案,请通过身份证号码进行绑定";
                    }
                }

                if (string.IsNullOrEmpty(strMsg))
                {
                    db.dm_app_user_mx appUser_mx = new db.dm_app_user_mx();
                    db.dm_app_user appUser = bDmappuser.GetModel(Context.Request["userid"]);

                    //提交表单
                    ArrayList strList = new ArrayList();
                    // Inserts all three rows for a new child; an edit updates only the child and
                    // basic-situation rows.
                    if (flag)
                    {
                        strList.Add(bSjetxse.AddSql(model));
                        strList.Add(bSjetxsejbqk.AddSql(etxsejbzlmodel));
                        strList.Add(bSjtykxx.AddSql(kxxmodel));
                    }
                    else
                    {
                        strList.Add(bSjetxse.UpdateSql(model));
                        strList.Add(bSjetxsejbqk.UpdateSql(etxsejbzlmodel));
                    }
                    DbHelper.ExecuteSqlTran(strList);
                    appUser_mx.bd = true;

                    //绑定
                    if (appUser != null)
                    {
                        // The binding logic matches the full save: reuse or create a detail row
                        // for a new child, and reassign or create one for an edited child.
                        if (flag)   //新建
                        {
                            object appUsermxid = DbHelper.GetSingle("select top 1 mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where userid='" + EscapeSqlText(appUser.userid) + "' and ywlx='et' and zt=0 and sfid='" + EscapeSqlText(model.etid) + "' order by last_modified desc");
                            if (appUsermxid != null)
                            {
                                appUser_mx = bDmappusermx.GetModel(appUsermxid.ToString());
                                appUser_mx.bd = true;
                                appUser_mx.bdsj = System.DateTime.Now;
                                appUser_mx.last_modified = System.DateTime.Now;
                                if (appUser_mx != null)
                                {
                                    appUser_mx.sfid = model.etid;
                                    bDmappusermx.Update(appUser_mx);
                                }
                                else
                                {
                                    appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                    appUser_mx.userid = appUser.userid;
                                    appUser_mx.ywlx = "et";
                                    appUser_mx.sfid = model.etid;
                                    appUser_mx.ty = false;
                                    appUser_mx.zt = 0;
                                    appUser_mx.last_modified = System.DateTime.Now;
                                    bDmappusermx.Add(appUser_mx);
                                }
                            }
                            else
                            {
                                appUser_mx.bd = true;
                                appUser_mx.bdsj = System.DateTime.Now;
                                appUser_mx.last_modified = System.DateTime.Now;
                                appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Add(appUser_mx);
                            }
                        }
                        else    //编辑
                        {
                            appUser_mx.bd = true;
                            appUser_mx.bdsj = System.DateTime.Now;
                            appUser_mx.last_modified = System.DateTime.Now;
                            // Matches the detail row by child id alone, so an existing binding is
                            // moved to the current user.
                            object appUsermxidNew = DbHelper.GetSingle("select mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where sfid='" + EscapeSqlText(model.etid) + "' and zt=0");
                            if (appUsermxidNew == null)
                            {
                                appUser_mx.mxid = JImportData.GetTableid(JString.GetRandom(10));
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Add(appUser_mx);
                            }
                            else
                            {
                                appUser_mx = bDmappusermx.GetModel(appUsermxidNew.ToString());
                                appUser_mx.userid = appUser.userid;
                                appUser_mx.ywlx = "et";
                                appUser_mx.sfid = model.etid;
                                appUser_mx.ty = false;
                                appUser_mx.zt = 0;
                                appUser_mx.last_modified = System.DateTime.Now;
                                bDmappusermx.Update(appUser_mx);
                            }
                        }

                        appUser.bd = true;
                        bDmappuser.Update(appUser);
                    }

                    etid = model.etid;

                    // The response carries the child id as sfid, just as in the full save.
                    _json.AppendFormat("{{\"sfid\":\"{0}\"}},", model.etid);
                    strCode = JString._ok;
                    strMsg = "数据提交成功";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, and
        /// turns null into an empty string. For example, O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 儿童数统计
        /// </summary>
        public string Et_getswzx()
        {
            // The three missing-parameter messages are concatenated, so more than one can be
            // reported at once.
            strMsg = string.Empty;
            if (string.IsNullOrEmpty(Context.Request["czyid"])) strMsg += "缺少操作员";
            if (string.IsNullOrEmpty(Context.Request["czyjb"])) strMsg += "缺少操作员级别";
            if (string.IsNullOrEmpty(Context.Request["dqid"])) strMsg += "缺少属地";

            if (string.IsNullOrEmpty(strMsg))
            {
                string czyid = Context.Request["czyid"];
                string czyjb = Context.Request["czyjb"];
                string dqid = Context.Request["dqid"];
                string jsyydq = string.Empty;

                // The operator must exist. This lookup and the prefix logic below run outside the
                // try, so a null operator or a short dqid throws out of the method.
                db.dm_qxgl_czy czyinfo = bDmqxglczy.GetModel(czyid);
                string dwid = czyinfo.dwid;
                //变更dqid
                if (czyjb == "6")
                {
                    // The operator level decides how many leading dqid characters form a LIKE
                    // prefix: 6 uses 12, 5 uses 9, 4 uses 6, 3 uses 4 and 2 uses 2. For example,
                    // level 4 with "123456789012" gives "123456%" and a lookup id of "123456".
                    dqid = dqid.Substring(0, 12) + "%";
                    jsyydq = dqid.Substring(0, 12);
                }
                if (czyjb == "5")
                {
                    dqid = dqid.Substring(0, 9) + "%";
                    jsyydq = dqid.Substring(0, 9);
                }
                if (czyjb == "4")
                {
                    dqid = dqid.Substring(0, 6) + "%";
                    jsyydq = dqid.Substring(0, 6);
                }
                if (czyjb == "3")
                {
                    dqid = dqid.Substring(0, 4) + "%";
                    // For levels 3 and 2 the lookup id is padded with zeros to six characters.
                    // Level 3 with "123456" gives the pattern "1234%" and the lookup id "123400".
                    jsyydq = dqid.Substring(0, 4) + "00";
                }
                if (czyjb == "2")
                {
                    dqid = dqid.Substring(0, 2) + "%";
                    jsyydq = dqid.Substring(0, 2) + "0000";
                }

                //获取名称
                string fwmc = string.Empty;
                // A level above 98 names the scope after the operator's unit; anything else uses
                // the region name. A non-numeric czyjb throws here.
                if (Convert.ToInt16(czyjb) > 98)
                {
                    dm_dwdm dwdm = bDmdwdm.GetModel(dwid);
                    if (dwdm != null)
                        fwmc = dwdm.mc;
                }
                else
                {
                    dm_xzdq dqinfo = bDmxzdq.GetModel(jsyydq);
                    if (dqinfo != null)
                        fwmc = dqinfo.dqfhmc;
                }

                //获取数据内容
                string fwmcSql = EscapeSqlText(fwmc);
                string dqidSql = EscapeSqlText(dqid);
                string dwidSql = EscapeSqlText(dwid);
                StringBuilder strSql = new StringBuilder();
                // Each of the four SELECTs aggregates without GROUP BY and so returns exactly one
                // row. Their swlb codes differ, so the UNION keeps all four rows. This first part
                // counts active newborns with fmdj = 1, more than 7 days old and under 7 by
                // month_yl, that have no active sj_etbj_jbzl row with jd = 1.
                strSql.Append("select '" + fwmcSql + "' as fwmc, 'et_djd' as swlb,'新生儿待建档' as swmc, COUNT(*) as swsl from "+DbHelper._DataBaseEtbj+".dbo.sj_et_xse xse where xse.zt = 0 and xse.fmdj = 1 and DATEDIFF(day, xse.csrq, getdate()) > 7 and  dbo.month_yl(xse.csrq,getdate())<7 ");
                // Levels below 98 filter by household or gsd region prefix; levels 98 and above
                // filter by the operator's unit. A level of exactly 98 therefore uses the region
                // name above but the unit filter here.
                if(Convert.ToInt16(czyjb)<98)
                    strSql.Append(" and(hkdz_dqid like '" + dqidSql + "' or gsd_dqid like '" + dqidSql + "') ");
                else
                    strSql.Append("and (xse.jsyyid = '" + dwidSql + "' or xse.gsdwid ='" + dwidSql + "')");
                strSql.Append(" and xse.etid not in (select etid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where zt = 0 and jd = 1) union ");
                // The second part counts active newborns aged 8 to 44 days by DATEDIFF that have
                // no active sj_et_jtfs row.
                strSql.Append("select\t'" + fwmcSql + "' as fwmc,'et_xsefs' as swlb,'新生儿待访视' as swmc, COUNT(*) as swsl from "+DbHelper._DataBaseEtbj+".dbo.sj_et_xse xse where xse.zt = 0  and DATEDIFF(day, xse.csrq, getdate()) > 7 and DATEDIFF(day, xse.csrq, getdate()) < 45 ");
                if(Convert.ToInt16(czyjb)<98)
                    strSql.Append(" and(hkdz_dqid like '" + dqidSql + "' or gsd_dqid like '" + dqidSql + "') ");
                else
                    strSql.Append("and (xse.jsyyid = '" + dwidSql + "' or xse.gsdwid ='" + dwidSql + "')");
                strSql.Append(" and xse.etid not in (select etid from "+DbHelper._DataBaseEtbj+".dbo.sj_et_jtfs where zt = 0 ) union ");
                // The third part counts open high-risk entries (zt 0, ja 0, month_yl of jdrq under
                // 7) whose child and sj_etbj_jbzl rows are active and that have no active
                // follow-up row. The unit variant here matches gsdwid only.
                strSql.Append("select '" + fwmcSql + "' as fwmc,'et_gwesf' as swlb,'高危儿待访视' as swmc, COUNT(*) as swsl from "+DbHelper._DataBaseEtbj+".dbo.sj_etbj_gweza gweza inner join "+DbHelper._DataBaseEtbj+".dbo.sj_et_xse xse on xse.etid = gweza.etid and xse.zt = 0 inner join "+DbHelper._DataBaseEtbj+".dbo.sj_etbj_jbzl jbzl on jbzl.etid = xse.etid and jbzl.zt = 0 ");
                strSql.Append(" where gweza.zt = 0 and gweza.ja = 0 and dbo.month_yl(gweza.jdrq,getdate())<7");
                if (Convert.ToInt16(czyjb) < 98)
                    strSql.Append(" and(hkdz_dqid like '" + dqidSql + "' or gsd_dqid like '" + dqidSql + "') ");
                else
                    strSql.Append("and (xse.gsdwid ='" + dwidSql + "')");
                strSql.Append(" and gwezaid not in (select gwezaid from "+DbHelper._DataBaseEtbj+".dbo.sj_etbj_gweza_sfjl where zt = 0) union ");
                // The fourth part counts service rows for the operator's unit since the start date
                // from Getmydpj_kssj, within 6 by month_yl, that have no uncancelled satisfaction
                // survey. This part filters by unit at every level.
                string kssj = Getmydpj_kssj(dwid);
                strSql.Append("select '" + fwmcSql + "' as fwmc,'et_dpjfw' as swlb,'待评价服务' as swmc,count(*) as swsl from " + DbHelper._DataBaseEtbj + ".dbo.vw_et_jkda_sjz fwsj left join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc myddc on  myddc.dyb = fwsj.dyb and fwsj.sjid = myddc.dybid and myddc.qxqr = 0 ");
                strSql.Append(" where fwsj.jcdwid='" + dwidSql + "' and  fwsj.jcsj>='" + EscapeSqlText(kssj) + "' and " + DbHelper._DataBaseEtbj + ".dbo.month_yl(fwsj.jcsj,getdate())<=6 and isnull(myddc.dybid,'')='' ");

                //获取数据内容
                try
                {
                    DataSet b = DbHelper.Query(strSql.ToString());
                    // The four count rows become the first JSON content of the response.
                    _json.Append(JString.DataTableToJson(b.Tables[0]));
                    b.Dispose();

                    string from_nl = "";
                    string to_nl = "";
                    string dwidid = "";
                    // The raw request dqid is read again, because the value above now ends in "%".
                    // Levels below 6 keep 9 characters when it is longer than 8 and 6 otherwise;
                    // other levels keep 12, 9 or 6. For example, "123456789012" at level 4 gives
                    // "123456789".
                    dqid = Context.Request["dqid"];
                    if (Convert.ToInt16(czyjb) < 6)
                    {
                        if (dqid.Length > 8) dqid = dqid.Substring(0, 9); else dqid = dqid.Substring(0, 6);
                    }
                    else
                    {
                        if (dqid.Length > 11)
                            dqid = dqid.Substring(0, 12);
                        else if (dqid.Length > 8)
                            dqid = dqid.Substring(0, 9);
                        else
                            dqid = dqid.Substring(0, 6);
                    }
                    // Only operators above level 98 pass their unit to the procedure; all others
                    // pass an empty unit.
                    if (Convert.ToInt16(czyjb) > 98) dwidid = czyinfo.dwid;

                    dm_xzdq dqinfo2 = bDmxzdq.GetModel(dqid);

                    strSql.Clear();
                    // Calls the procedure with empty age bounds, the truncated dqid twice, the
                    // unit, today's date in the current culture's short format, fixed filter
                    // literals and the first six dqid characters.
                    strSql.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.sp180_etbj_gmsfwgf_yy '" + from_nl + "','" + to_nl + "','" + EscapeSqlText(dqid) + "','" + EscapeSqlText(dqid) + "','" + EscapeSqlText(dwidid) + "','" + System.DateTime.Now.ToShortDateString().ToString() + "','all','0','不限','" + EscapeSqlText(dqid.Substring(0, 6)) + "','1'");
                    DataSet dsYymb = DbHelper.Query(strSql.ToString());
                    dsYymb.Dispose();
                    // When the procedure returns rows, their count becomes an extra health-check
                    // task. It is named after the truncated region when no unit was passed and
                    // after fwmc otherwise; a null region lookup throws into the catch.
                    if (dsYymb.Tables.Count > 0)
                    {
                        if (dsYymb.Tables[0].Rows.Count > 0)
                        {
                            string one = "\"fwmc\":";
                            if (dwidid == "") one = one + "\"" + dqinfo2.dqfhmc + "\","; else one = one + "\"" + fwmc + "\",";
                            one += "\"swlb\":\"et_jkjc\",";
                            one += "\"swmc\":\"健康检查待服务\",";
                            one = one + "\"swsl\":" + dsYymb.Tables[0].Rows.Count.ToString();
                            // The leading comma joins this object to the count rows appended
                            // above, and the return wraps everything in square brackets.
                            _json.Append(",{" + one + "}");
                        }
                    }

                    // This method reports success with the literal "200" instead of JString._ok.
                    strCode = "200";
                    strMsg = "数据获取成功!";
                }
                catch (Exception ex)
                {
                    strMsg = JString.ReplaceAll(ex.Message.ToString());
                }
            }
            // Also runs after missing-parameter or query failures, returning the message together
            // with whatever JSON has been collected so far.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

    }
}

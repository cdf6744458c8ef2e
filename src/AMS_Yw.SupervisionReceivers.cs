/*
 * Serves mobile app requests about supervision records, receiver lookup, user settings, account
 * binding and a paged list of sj_yqgl_jbzl records. Each public handler reads parameters from
 * Context.Request and acts for the current operator in Czy. It writes its outcome into the class's
 * strCode, strMsg and _json members, then returns them through JString.CallBackCode. The private
 * receiver builders load a record by ycfid, choose an area prefix from its address ids, and ask a
 * lookup for matching operators, turning each row into an objJsr. The two escape helpers double
 * single quotes for values placed inside SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using JGeneral;
using JDBGeneral;
using dbll;
using System.Collections;
using Newtonsoft.Json;
using eroStandComm;
using Newtonsoft.Json.Linq;
using HtmlAgilityPack;
using dbsql;
namespace AppMobile
{
    #region 扩展AMS_YwAppNew类
    public partial class AMS_Yw
    {
        #region 督导申请
        /// <summary>
        /// Confirms supervision feedback for each id in the comma-separated ddid parameter. A
        /// record is changed only when cl is true, cl_qr is false and dd_czyid is the current
        /// operator; other ids are skipped without any message. The handler still reports success
        /// when no id qualified.
        /// </summary>
        public string AppDdxxOk()
        {
            try
            {
                ArrayList array = new ArrayList();
                // AppCheckOperator fills strCode and strMsg through its out parameters. When the
                // check fails, those values go back to the caller unchanged.
                if (AppCheckOperator("sj_swzx_ddcx", "audition", out strCode, out strMsg))
                {
                    // Starting from the error code means an exception thrown after this point
                    // returns an error with the exception text.
                    strCode = JString._error;
                    strMsg = string.Empty;
                    string qrfs = Context.Request["qrfs"];
                    // TrimEnd drops a trailing comma, so "a,b," yields two ids rather than a third
                    // empty one. A missing ddid parameter throws here and is caught below.
                    string[] ddid = Context.Request["ddid"].TrimEnd(',').Split(',');
                    string where = string.Empty;
                    foreach (string dd_id in ddid)
                    {
                        db.sj_dd_ddjl model = bSjddddjl.GetModel(dd_id);
                        // A null model would throw and be caught below before ExecuteSqlTran runs,
                        // so no statement from this request is written.
                        if (model.cl == true && model.cl_qr == false && model.dd_czyid == Czy.czyid)
                        {
                            // Each qualifying record queues two statements in order: the update
                            // that sets cl_qr, then the insert of a notice.
                            model.cl_qr = true;
                            array.Add(bSjddddjl.UpdateSql(model));
                            db.sj_ycf_tips tips = new db.sj_ycf_tips();
                            tips.sjid = JImportData.GetTableid(Czy.dwid);
                            tips.sjmc = model.dd_zmbc;
                            tips.lb = "fnbj_tips";
                            tips.sjjb = 0;
                            tips.dyb = "sj_dd_ddjl";
                            tips.dybid = model.ddid;
                            // The notice goes from the supervising operator (dd_czyid) to the
                            // record's receiver (js_czyid), and starts unread with js false.
                            tips.send_czyid = model.dd_czyid;
                            tips.send_czyxm = model.dd_czyxm;
                            tips.send_lr = model.xm + "的" + model.dd_zmbc + "的督导反馈已经于" + DateTime.Now + "由" + model.dd_czyxm + "确认";
                            tips.send_rq = DateTime.Now;
                            tips.js_czyid = model.js_czyid;
                            tips.js_czyxm = model.js_czyxm;
                            tips.js = false;
                            tips.zt = 0;
                            tips.last_modified = DateTime.Now;
                            array.Add(bSjycftips.AddSql(tips));
                        }
                    }
                    // All queued statements are handed to ExecuteSqlTran only after the loop has
                    // finished. Every id is therefore loaded and checked before anything is
                    // written.
                    DbHelper.ExecuteSqlTran(array);
                    strCode = JString._ok;
                    strMsg = "数据确认完成";
                    // In detail mode only the first id in the list is read back, and only when the
                    // current operator owns both the rz_dy_xx header and the supervision row.
                    if (qrfs == "明细确认")
                    {
                        // Joins the rz_dy_xx header, its mx detail rows and sj_dd_ddjl on business
                        // type and ids. It requires ddjl.dd_czyid to equal the header's dybid. The
                        // gljbmc column takes rgjbmc when rgszjb is 1 and gljbmc otherwise.
                        DataTable mdt = DbHelper.Query("select mx.rzid,mx.sjid,mx.ycfid,mx.xm,mx.yz,mx.gwycf,mx.gwys,mx.pfzf,mx.gwjb,case when mx.rgszjb=1 then mx.rgjbmc else mx.gljbmc end as gljbmc,mx.ddcs,CONVERT(varchar,mx.m_rq,23) as m_rq,mx.ts,mx.bzts,mx.zbmc,case when ddjl.ddid is not null then CONVERT(bit,1) else CONVERT(bit,0) end sh,ddjl.js_czyxm,ddjl.js_dwmc,ddjl.cl,convert(varchar,ddjl.cl_rq,23) as cl_rq,ddjl.cl_sm,ddjl.cl_qr,mx.lxdh,mx.last_modified,ddjl.dd_rq,ddjl.dd_czyxm,ddjl.ddid,ddjl.dd_sm,xx.dybid from " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx xx inner join " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx_mx mx on xx.rzid=mx.rzid inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_dd_ddjl ddjl on mx.lx=ddjl.ywlx and mx.ycfid=ddjl.yw_dybid and mx.sjid=ddjl.ts_dybid and ddjl.ts_dyb='rz_dy_xx_mx' and ddjl.zt=0 and ddjl.dd_czyid=xx.dybid where 1=1 and xx.zt=0 and mx.zt=0 and xx.dyb='dm_qxgl_czy' and xx.dybid='" + Czy.czyid + "' and ddjl.ddid='" + EscapeSqlText(ddid[0]) + "'").Tables[0];
                        // The rows of a DataTable can still be read after Dispose, so the table
                        // can be serialized on the next line.
                        mdt.Dispose();
                        _json.Append(JString.DataTableToJson(mdt));
                    }
                }
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            // Unlike UserDyxx, this handler passes the JSON without surrounding brackets. Trailing
            // commas are trimmed first.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        
        #endregion

        #region 对外用户相关类

        #region 对外接收人确定
        /// <summary>
        /// Finds receivers from the sj_yqgl_jbzl record's gldwid and glys. It looks for active
        /// operators whose active person record is in unit gldwid and has the name glys. Each match
        /// becomes one receiver. If several people share that name, the list has several entries. A
        /// missing record or an empty gldwid gives an empty list.
        /// </summary>
        private List<objJsr> MYqgl(string ycfid)
        {
            List<objJsr> MyJsr = new List<objJsr>();
            db.sj_yqgl_jbzl model = bSjyqgljbzl.GetModel(ycfid);
            if (model != null)
            {
                if (!string.IsNullOrEmpty(model.gldwid))
                {
                    DataTable jrs = DbHelper.Query("select czyid from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy czy inner join " + DbHelper._DataBaseDm + ".dbo.dm_dw_rydm rydm on czy.ryid=rydm.ryid where czy.zt=0 and rydm.zt=0 and rydm.dwid='" + model.gldwid + "' and rydm.xm='" + model.glys + "'").Tables[0];
                    foreach (DataRow row in jrs.Rows)
                    {
                        objJsr jr = new objJsr();
                        jr.js_dwmc = model.gldw;
                        jr.js_dwid = model.gldwid;
                        jr.js_czyid = row["czyid"].ToString();
                        jr.js_czyxm = model.glys;
                        MyJsr.Add(jr);
                    }
                }
            }
            return MyJsr;
        }
        /// <summary>
        /// Only zbid values 10101/10102 and 10103/10104 produce receivers; any other zbid returns
        /// an empty list. The first pair reads sj_yqgl_jbzl and the second reads sj_ycf_jbzl, so
        /// the same ycfid is looked up in different tables.
        /// </summary>
        private List<objJsr> MYqzz(string zbid, string ycfid)
        {
            List<objJsr> MyJsr = new List<objJsr>();
            #region 10101 10102 乡镇处理管理员
            if (zbid == "10101" || zbid == "10102")
            {
                db.sj_yqgl_jbzl model = bSjyqgljbzl.GetModel(ycfid);
                if (model != null)
                {
                    DataTable dt = new DataTable();
                    // The hkdz prefix is taken before the jtzz test, so hkdz_dqid must have at
                    // least 9 characters even when the jtzz path is used. A shorter value throws
                    // ArgumentOutOfRangeException, and that exception reaches the caller.
                    string hkdz_dm = model.hkdz_dqid.Substring(0, 9);
                    // jtzz is used when jtzz_dqid is longer than 6 characters and contains 5301
                    // anywhere. For example, "530100123456" qualifies and gives the prefix
                    // "530100123".
                    if (model.jtzz_dqid.Length > 6 && model.jtzz_dqid.IndexOf("5301") > -1)
                    {
                        // Rows from GetORYcfZzFzr carry js_* column names. The area lookup in the
                        // fallback returns mc, dwid, czyid and xm instead, so the two mappings
                        // differ.
                        dt = bSjycfzz.GetORYcfZzFzr(ycfid);
                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                objJsr jr = new objJsr();
                                jr.js_dwmc = dr["js_dwmc"].ToString();
                                jr.js_dwid = dr["js_dwid"].ToString();
                                jr.js_czyid = dr["js_czyid"].ToString();
                                jr.js_czyxm = dr["js_czyxm"].ToString();
                                MyJsr.Add(jr);
                            }
                        }
                        else
                        {

                            hkdz_dm = model.jtzz_dqid.Substring(0, 9);
                            dt = new DataTable();
                            // The fallback takes its prefix from jtzz_dqid instead of hkdz_dqid.
                            // When GetCzyByJs returns false, no receivers are added.
                            if (bDmqxglczy.GetCzyByJs(hkdz_dm, "05001", ref dt))
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    objJsr jr = new objJsr();
                                    jr.js_dwmc = dr["mc"].ToString();
                                    jr.js_dwid = dr["dwid"].ToString();
                                    jr.js_czyid = dr["czyid"].ToString();
                                    jr.js_czyxm = dr["xm"].ToString();
                                    MyJsr.Add(jr);
                                }
                            }
                        }
                    }
                    else
                    {
                        dt = new DataTable();
                        // This branch covers a jtzz_dqid that does not qualify, and it uses the
                        // hkdz prefix.
                        if (bDmqxglczy.GetCzyByJs(hkdz_dm, "05001", ref dt))
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                objJsr jr = new objJsr();
                                jr.js_dwmc = dr["mc"].ToString();
                                jr.js_dwid = dr["dwid"].ToString();
                                jr.js_czyid = dr["czyid"].ToString();
                                jr.js_czyxm = dr["xm"].ToString();
                                MyJsr.Add(jr);
                            }
                        }
                    }
                }
            }
            #endregion
            #region 10103 10104 农村村处理员
            else if (zbid == "10103" || zbid == "10104")
            {
                db.sj_ycf_jbzl model = bSjycfjbzl.GetModel(ycfid);
                if (model != null)
                {
                    DataTable jc = new DataTable();
                    // Rows returned for the record's pycf under "ycflx_10_4" take priority. The
                    // area lookup below runs only when GetYcfJc returns false.
                    if (bSjycfjc.GetYcfJc(model.pycf, "ycflx_10_4", out jc))
                    {
                        foreach (DataRow dr in jc.Rows)
                        {
                            objJsr jr = new objJsr();
                            jr.js_dwmc = dr["js_dwmc"].ToString();
                            jr.js_dwid = dr["js_dwid"].ToString();
                            jr.js_czyid = dr["js_czyid"].ToString();
                            jr.js_czyxm = dr["js_czyxm"].ToString();
                            MyJsr.Add(jr);
                        }
                    }
                    else
                    {
                        string hkdz_dm = model.hkdz_dqid.Substring(0, 9);
                        if (model.jtzz_dqid.Length > 6 && model.jtzz_dqid.IndexOf("5301") > -1)
                        {
                            // When GetORYcfPhZzFzr returns false, the jtzz prefix is looked up
                            // with GetCzyByDqJs. This branch uses GetCzyByDqJs rather than the
                            // GetCzyByJs used for 10101/10102.
                            if (!bSjycfphzz.GetORYcfPhZzFzr(ycfid, out jc))
                            {
                                hkdz_dm = model.jtzz_dqid.Substring(0, 9);
                                jc = new DataTable();
                                if (bDmqxglczy.GetCzyByDqJs(hkdz_dm, "05001", ref jc))
                                {
                                    foreach (DataRow dr in jc.Rows)
                                    {
                                        objJsr jr = new objJsr();
                                        jr.js_dwmc = dr["mc"].ToString();
                                        jr.js_dwid = dr["dwid"].ToString();
                                        jr.js_czyid = dr["czyid"].ToString();
                                        jr.js_czyxm = dr["xm"].ToString();
                                        MyJsr.Add(jr);
                                    }
                                }
                            }
                            else
                            {
                                // GetORYcfPhZzFzr returned true, so its js_* rows are used
                                // directly.
                                foreach (DataRow dr in jc.Rows)
                                {
                                    objJsr jr = new objJsr();
                                    jr.js_dwmc = dr["js_dwmc"].ToString();
                                    jr.js_dwid = dr["js_dwid"].ToString();
                                    jr.js_czyid = dr["js_czyid"].ToString();
                                    jr.js_czyxm = dr["js_czyxm"].ToString();
                                    MyJsr.Add(jr);
                                }
                            }
                        }
                        else
                        {
                            jc = new DataTable();
                            if (bDmqxglczy.GetCzyByDqJs(hkdz_dm, "05001", ref jc))
                            {
                                foreach (DataRow dr in jc.Rows)
                                {
                                    objJsr jr = new objJsr();
                                    jr.js_dwmc = dr["mc"].ToString();
                                    jr.js_dwid = dr["dwid"].ToString();
                                    jr.js_czyid = dr["czyid"].ToString();
                                    jr.js_czyxm = dr["xm"].ToString();
                                    MyJsr.Add(jr);
                                }
                            }
                        }
                    }

                }
            }
            #endregion
            return MyJsr;
        }
        /// <summary>
        /// Maps gwgljb to a role code, takes an area prefix from whichever record table the zbid
        /// selects, and returns the operators holding that role in that area.
        /// </summary>
        private List<objJsr> MGwsf(string zbid, string ycfid, byte gwgljb)
        {
            DataTable dt = new DataTable();
            List<objJsr> MyJsr = new List<objJsr>();
            string hkdz_dm = string.Empty;
            #region 确定群众角色
            string dwlx = string.Empty;
            // 6 and 5 map to "05002", 4 maps to "04002", and 3 and 2 map to "03002". Any other
            // level leaves dwlx empty, and the empty code is still passed to GetCzyByDqJs.
            switch (gwgljb)
            {
                case 6:
                    dwlx = "05002";
                    break;
                case 5:
                    dwlx = "05002";
                    break;
                case 4:
                    dwlx = "04002";
                    break;
                case 3:
                    dwlx = "03002";
                    break;
                case 2:
                    dwlx = "03002";
                    break;
                default:

                    break;
            }
            #endregion

            // These four codes read sj_yqgl_jbzl, and the twelve codes below read sj_ycf_jbzl.
            // Both use the same rule: the hkdz prefix, replaced by the jtzz prefix when jtzz_dqid
            // is longer than 6 characters and contains 5301.
            if (zbid == "10201" || zbid == "10401" || zbid == "10501" || zbid == "10601")
            {
                db.sj_yqgl_jbzl model = bSjyqgljbzl.GetModel(ycfid);
                if (model != null)
                {
                    hkdz_dm = model.hkdz_dqid.Substring(0, 9);
                    if (model.jtzz_dqid.Length > 6 && model.jtzz_dqid.IndexOf("5301") > -1)
                    {
                        hkdz_dm = model.jtzz_dqid.Substring(0, 9);
                    }
                }
            }
            else if (zbid == "10202" || zbid == "10203" || zbid == "10204" || zbid == "10402" || zbid == "10403" || zbid == "10404" || zbid == "10502" || zbid == "10503" || zbid == "10504" || zbid == "10602" || zbid == "10603" || zbid == "10604")
            {
                db.sj_ycf_jbzl model = bSjycfjbzl.GetModel(ycfid);
                if (model != null)
                {
                    hkdz_dm = model.hkdz_dqid.Substring(0, 9);
                    if (model.jtzz_dqid.Length > 6 && model.jtzz_dqid.IndexOf("5301") > -1)
                    {
                        hkdz_dm = model.jtzz_dqid.Substring(0, 9);
                    }
                }
            }
            // hkdz_dm stays empty when the zbid matches neither group or the record is missing,
            // and then the method returns an empty list.
            if (!string.IsNullOrEmpty(hkdz_dm))
            {
                if (bDmqxglczy.GetCzyByDqJs(hkdz_dm, dwlx, ref dt))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        objJsr jr = new objJsr();
                        jr.js_dwmc = dr["mc"].ToString();
                        jr.js_dwid = dr["dwid"].ToString();
                        jr.js_czyid = dr["czyid"].ToString();
                        jr.js_czyxm = dr["xm"].ToString();
                        MyJsr.Add(jr);
                    }
                }
            }
            return MyJsr;
        }
        #endregion

        #region 事件分派
        /// <summary>
        /// Lists the operators who hold "permit" on sj_ycf_zz for every responsible unit (zrdwid)
        /// in the ycfid's active sj_ycf_zz rows with jz=0. The zbid argument plays no part in the
        /// result. An operator returned for two units appears twice, because the list is not
        /// deduplicated.
        /// </summary>
        private List<objJsr> MYcfZz(string zbid, string ycfid)
        {
            List<objJsr> MyJsr = new List<objJsr>();
            DataTable dt = new DataTable();
            DataTable zres = DbHelper.Query("select zrdwid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_zz where ycfid='" + ycfid + "' and zt=0 and jz=0").Tables[0];
            if (zres.Rows.Count > 0)
            {
                foreach (DataRow row in zres.Rows)
                {
                    if (bDmqxglczy.GetCzyByQx(row["zrdwid"].ToString(), "sj_ycf_zz", "permit", ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objJsr jr = new objJsr();
                            jr.js_dwmc = dr["mc"].ToString();
                            jr.js_dwid = dr["dwid"].ToString();
                            jr.js_czyid = dr["czyid"].ToString();
                            jr.js_czyxm = dr["xm"].ToString();
                            MyJsr.Add(jr);
                        }
                    }
                }
            }
            return MyJsr;
        }
        #endregion
        #endregion

        #region 用户设置
        /// <summary>
        /// 获取系统表单页面小人配置，主要是更新需要直接进行督导的项目
        /// </summary>
        /// <returns></returns>
        public string UserDyxx()
        {
            try
            {
                // The left join keeps every active bz_dyxx item for dyrlb gzry_gwgl. ISNULL makes
                // an item the operator has never saved report dy as true.
                DataTable dt = DbHelper.Query("select bz.xxlbid,bz.mc,ISNULL(dyxx.td,CONVERT(bit,1)) as dy from " + DbHelper._DataBaseDm + ".dbo.bz_dyxx bz left join " + DbHelper._DataBaseDm + ".dbo.dm_dyxx dyxx on bz.xxlbid=dyxx.xxlbid and dyxx.dyb='dm_qxgl_czy' and dyxx.dybid='" + Czy.czyid + "' where bz.syzt=1 and bz.dyrlb='gzry_gwgl'").Tables[0];
                dt.Dispose();
                strCode = JString._ok;
                strMsg = "数据获取成功";
                _json.Append(JString.DataTableToJson(dt));
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            // The table JSON is wrapped in brackets here, so the client receives an array.
            return JString.CallBackCode(strCode, strMsg, "data", "[" + (_json.ToString().TrimEnd(',')) + "]");
        }
        /// <summary>
        /// 具体设置项的保存
        /// </summary>
        /// <returns></returns>
        public string UserDyxxSave()
        {
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and turns a
                // missing value into false. Any other text throws FormatException, which is caught
                // below.
                string xxlbid = Context.Request["xxlbid"];
                bool dy = Convert.ToBoolean(Context.Request["dy"]);
                db.dm_dyxx model = bDmdyxx.GetModel(xxlbid, "dm_qxgl_czy", Czy.czyid);
                // The first save for an item creates the setting row, with dysj set to now and
                // jqid set to "-". Later saves only change td and the timestamps.
                if (model == null)
                {
                    model = new db.dm_dyxx();
                    model.xxlbid = xxlbid;
                    model.dyb = "dm_qxgl_czy";
                    model.dybid = Czy.czyid;
                    model.dysj = DateTime.Now;
                    model.zt = 0;
                    model.jqid = "-";
                }
                model.last_modified = DateTime.Now;
                model.td = dy;
                // tdsj is updated only when the item is switched on. Switching it off keeps the
                // earlier tdsj.
                if (model.td)
                {
                    model.tdsj = DateTime.Now;
                }
                // One statement built from the model is executed for both newly created and loaded
                // records.
                DbHelper.ExecuteSql(bDmdyxx.InsertUpdateSqlForValue(model));
                strCode = JString._ok;
                strMsg = "数据提交成功";
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", "[" + (_json.ToString().TrimEnd(',')) + "]");
        }
        #endregion

        #region 单位用户账户信息操作
        /// <summary>
        /// 移动端密码修改操作（目前只暂时针对单位用户账户）
        /// </summary>
        /// <returns></returns>
        public string UserUpdate()
        {
            try
            {
                string om = Context.Request["om"];
                string nm = Context.Request["nm"];
                // GetSingle returns the first column of the first row. This gives the app user
                // that the current operator is linked to through an active czy detail row.
                object result = DbHelper.GetSingle("select userid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where ywlx='czy' and sfid='" + Czy.czyid + "' and zt=0");
                if (result != null)
                {
                    db.dm_app_user model = bDmappuser.GetModel(result.ToString());
                    // The old password is checked by encrypting it with the same key and comparing
                    // the hex text with the stored mm. The check relies on the same input and key
                    // always producing the same output.
                    if (EncryDec.encDESEncryptStrToHex(om, DefaultValue.const_deskey) != model.mm)
                    {
                        strMsg = "原始密码不对";
                    }
                    else
                    {
                        // The new password is stored encrypted in the same way, so the next check
                        // of the old password matches it.
                        model.mm = EncryDec.encDESEncryptStrToHex(nm, DefaultValue.const_deskey);
                        model.last_modified = System.DateTime.Now;
                        bDmappuser.Update(model);
                        strCode = JString._ok;
                        strMsg = "密码重置成功";
                    }
                }
                else
                {
                    strMsg = "没有找到对应的操作员";
                }
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            // The payload key in this response is "dat", and clients must read it under that name.
            return JString.CallBackCode(strCode, strMsg, "dat", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 帐号绑定身份
        /// </summary>
        /// <returns></returns>
        public string UserBind()
        {
            // Rebinds the app account to another operator. It verifies that operator's login code
            // and password, then finds the active link row for userid that currently points at the
            // signed-in operator, and re-points its sfid to the verified operator.
            try
            {
                string userid = Context.Request["userid"];
                string dm = Context.Request["dm"];
                string mm = Context.Request["mm"];
                DataTable czyDt = DbHelper.Query("select top 1 czyid,ty,mm from " + DbHelper._DataBaseDm + ".dbo.dm_qxgl_czy where zt=0 and dm='" + EscapeSqlText(dm) + "'").Tables[0];
                czyDt.Dispose();
                if (czyDt.Rows.Count > 0)
                {
                    string czyid = czyDt.Rows[0]["czyid"].ToString();
                    string czymm = czyDt.Rows[0]["mm"].ToString();
                    // A null ty value throws InvalidCastException here, and the catch below
                    // returns the exception message.
                    bool czy_ty = Convert.ToBoolean(czyDt.Rows[0]["ty"]);
                    if (czy_ty)
                    {
                        strMsg = "该操作员已被停用";
                    }
                    else
                    {
                        // The password check compares encrypted hex text with the operator's
                        // stored mm, in the same way as UserUpdate.
                        if (czymm == EncryDec.encDESEncryptStrToHex(mm, DefaultValue.const_deskey))
                        {
                            // The link row must still point at the current Czy.czyid. After a
                            // successful rebind the same request no longer finds it and fails with
                            // the identity message.
                            object result = DbHelper.GetSingle("select mxid from " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx where zt=0 and ty=0 and userid='" + EscapeSqlText(userid) + "' and ywlx='czy' and sfid='" + Czy.czyid + "'");
                            if (result != null)
                            {
                                db.dm_app_user_mx mx_model = bDmappusermx.GetModel(result.ToString());
                                mx_model.sfid = czyid;
                                bDmappusermx.Update(mx_model);
                                strCode = JString._ok;
                                strMsg = "身份绑定成功";
                            }
                            else
                            {
                                strMsg = "当前绑定的身份异常";
                            }
                        }
                        else
                        {
                            strMsg = "密码输入错误";
                        }
                    }

                }
                else
                {
                    strMsg = "没有找到对应才操作员";
                }
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion

        #region 外网舆情相关接口
        public string yqtzGrid()
        {
            try
            {
                // Paging reads size and index. An index of -1 asks for the first page; any other
                // index is the number of rows the client already holds.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // With size 10, index -1 gives rows 1 to 10. Index 20 gives _index 21 and _eindex
                // 30. These two values are the range handed to JGetDataSet.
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
                StringBuilder sbWhere = new StringBuilder();
                // The fragments use doubled quotes, so each '' becomes one quote once the whole
                // text sits inside a quoted SQL literal. For the same reason, request values go
                // through EscapeNestedSqlText.
                sbWhere.Append(" and jbzl.zt=0 ");
                #region 查询条件
                #region 个案类型判断
                if (!string.IsNullOrEmpty(Context.Request["gl"]))
                {
                    sbWhere.Append(" and jbzl.gl =''" + EscapeNestedSqlText(Context.Request["gl"]) + "''");
                }
                #endregion
                //姓名搜索
                if (!string.IsNullOrEmpty(Context.Request["xm"]))
                {
                    sbWhere.Append(" and jbzl.xm like ''%" + EscapeNestedSqlText(Context.Request["xm"]) + "%''");
                }
                //年级搜索
                if (!string.IsNullOrEmpty(Context.Request["jd"]))
                {
                    sbWhere.Append(" and jbzl.jd =''" + EscapeNestedSqlText(Context.Request["jd"]) + "''");
                }
                //管理类型搜索
                if (!string.IsNullOrEmpty(Context.Request["gl_zz"]))
                {
                    sbWhere.Append(" and jbzl.gl_zz =''" + EscapeNestedSqlText(Context.Request["gl_zz"]) + "''");
                }
                //舆情状态
                if (!string.IsNullOrEmpty(Context.Request["gwyq"]))
                {
                    sbWhere.Append(" and jbzl.gwyq =''" + EscapeNestedSqlText(Context.Request["gwyq"]) + "''");
                }
                //当前责任单位
                if (!string.IsNullOrEmpty(Context.Request["gldwid"]))
                {
                    sbWhere.Append(" and jbzl.gldwid =''" + EscapeNestedSqlText(Context.Request["gldwid"]) + "''");
                }
                string filter = Context.Request["dqlx"];
                string filter_id = EscapeNestedSqlText(Context.Request["dqid"]);
                // dqlx chooses how dqid is matched as a prefix: hkdz matches the registered
                // address only, jtzz the home address only, or either column, and both columns.
                // Any other value, including a missing one, adds no area filter.
                switch (filter)
                {
                    case "hkdz":
                        sbWhere.Append(" and jbzl.hkdz_dqid like ''" + JString.ShorDqid(filter_id) + "%''");
                        break;
                    case "jtzz":
                        sbWhere.Append(" and jbzl.jtzz_dqid like ''" + JString.ShorDqid(filter_id) + "%''");
                        break;
                    case "or":
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + JString.ShorDqid(filter_id) + "%'') or (jbzl.jtzz_dqid like ''" + JString.ShorDqid(filter_id) + "%''))");
                        break;
                    case "and":
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + JString.ShorDqid(filter_id) + "%'') and (jbzl.jtzz_dqid like ''" + JString.ShorDqid(filter_id) + "%''))");
                        break;
                    default:
                        break;
                }
                //创建时间
                if (!string.IsNullOrEmpty(Context.Request["cjrq1"]))
                {
                    sbWhere.Append(" and jbzl.cjrq >=''" + EscapeNestedSqlText(Context.Request["cjrq1"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["cjrq2"]))
                {
                    // The upper bound is midnight after cjrq2 and excludes that moment, so records
                    // from the whole end day are included. Text that is not a date throws and is
                    // caught below.
                    sbWhere.Append(" and jbzl.cjrq <''" + Convert.ToDateTime(Context.Request["cjrq2"]).AddDays(1) + "''");
                }
                #endregion

                #region sql
                // gwyq_color is computed through GetGwyqColor only for rows with gwyq=1. img falls
                // back to a fixed image path, and _gllx is repeated on every row as gwgllx.
                string fields = " jbzl.ycfid,jbzl.xm,convert(varchar,jbzl.csrq,23) as csrq,jbzl.qr,convert(varchar,jbzl.mcyj,23) as mcyj,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc,convert(varchar,jbzl.ycq,23) as ycq,convert(varchar,jbzl.cjrq,23) as cjrq,jbzl.yz,jbzl.gl,jbzl.gl_zz,jbzl.gldw,jbzl.glys,jbzl.jd,jbzl.gwyq,ISNULL(img,''../../images/tx.png'') as img,isnull(gwtz.gwjb,'''') as gwjb,case when jbzl.gwyq=1 then " + DbHelper._DataBaseFnbj + ".dbo.GetGwyqColor(''" + _gllx + "'',jbzl.ycfid) else '''' end as gwyq_color,''" + _gllx + "'' as gwgllx  ";
                string table = DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl left join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.ja=0 and gwtz.zt=0";
                // Rows are keyed by ycfid and ordered by cjrq with the newest first. The gwtz left
                // join keeps records that have no open gwtz row.
                DataSet gridDs = JImportData.JGetDataSet("jbzl.ycfid", table, fields, _index, _eindex, "jbzl.cjrq", "desc", sbWhere.ToString());
                _json.Append(JGeneral.JString.DataSetToAppList(gridDs, _index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
                #endregion
            }
            catch (Exception Exp)
            {
                strMsg = JString.ReplaceAll(Exp.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion

        #region SQL文本转义
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal, for
            // example O'Neil becomes O''Neil. A null value stays null.
            return value == null ? null : value.Replace("'", "''");
        }
        private static string EscapeNestedSqlText(string value)
        {
            // Escaping twice turns O'Neil into O''''Neil. When the outer literal is read, this
            // becomes O''Neil, which is still one quote inside the inner literal.
            return EscapeSqlText(EscapeSqlText(value));
        }
        #endregion
    }
    #endregion
}

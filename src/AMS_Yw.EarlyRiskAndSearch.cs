/*
 * Serves mobile requests for two groups of records: xj follow-up records tied to jbzl rows (paged
 * search, read, soft delete, save) and zqsc screening records (paged grid), plus lookups of a
 * single person by jdm, a name-prefix search and a gwys passthrough. Each handler reads
 * Context.Request, builds SQL text, and answers through JString.CallBackCode using strCode and
 * strMsg. All handlers append output to the shared _json buffer, and the paged ones share the
 * _size, _index and _eindex fields. Writing handlers collect statements in a list and hand it to
 * ExecuteSqlTran once at the end, so validation failures leave the database untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using System.Collections;
using System.Threading;

using db;
using dbll;
using AppPublic;
using eroStandComm;
using Newtonsoft.Json;
using JGeneral;
using JDBGeneral;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        #region 早期风险
        //孕情追踪检索
        public string zqzfSearch()
        {
            try
            {
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                    _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                    _index = Convert.ToInt32(Context.Request["index"]);
                // index arrives as the number of rows already shown and becomes a 1-based window:
                // index 0 with size 10 gives _index 1 and _eindex 10, index 10 gives 11 and 20,
                // and -1 is read as a first-page request, giving 1 and size.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index += 1;
                }
                // Filters accumulate as " and ..." fragments on a base that keeps only rows whose
                // zt is 0 in both jbzl and xj; each optional parameter adds its fragment only when
                // it is non-empty.
                StringBuilder whereString = new StringBuilder();
                whereString.Append(" and jbzl.zt=0 and xj.zt=0 ");
                // Values sit between doubled quotes because the whole clause is carried inside
                // another quoted string, which is why every value goes through NestedSqlValue's
                // two levels of escaping.
                if (!String.IsNullOrEmpty(Context.Request["gl"]))
                    whereString.Append(" and jbzl.gl =''" + NestedSqlValue(Context.Request["gl"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["xm"]))
                    whereString.Append(" and jbzl.xm like ''%" + NestedSqlValue(Context.Request["xm"]) + "%''");
                // gwycf and gwyq both filter jbzl.gwyq; when both are sent, both conditions are
                // appended, so two different values match no row.
                if (!String.IsNullOrEmpty(Context.Request["gwycf"]))
                    whereString.Append(" and jbzl.gwyq =''" + NestedSqlValue(Context.Request["gwycf"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["lx"]))
                    whereString.Append(" and xj.lx =''" + NestedSqlValue(Context.Request["lx"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["gwyq"]))
                    whereString.Append(" and jbzl.gwyq =''" + NestedSqlValue(Context.Request["gwyq"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["xjfs"]))
                    whereString.Append(" and xj.xjfs =''" + NestedSqlValue(Context.Request["xjfs"]) + "''");
                string dqlx = Context.Request["dqlx"];
                // A dqid parameter narrows the search within the operator's own area; without one,
                // or with one outside it, the search is the operator's own area.
                string dqid = Czy.dqid_xq;
                if (InOwnArea(Context.Request["dqid"], dqid))
                    dqid = Context.Request["dqid"];
                // hkdz and jtzz test one area column by prefix, "or" accepts a match in either and
                // "and" needs both; any other or missing dqlx adds no area condition at all, even
                // though dqid has been resolved.
                switch (dqlx)
                {
                    case "hkdz":
                        whereString.Append(" and jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "jtzz":
                        whereString.Append(" and jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "or":
                        whereString.Append(" and ((jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%'') or (jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''))");
                        break;
                    case "and":
                        whereString.Append(" and ((jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%'') and (jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''))");
                        break;
                }
                // rq1 is an inclusive lower bound on xj.rq.
                if (!String.IsNullOrEmpty(Context.Request["rq1"]))
                    whereString.Append(" and xj.rq >=''" + NestedSqlValue(Context.Request["rq1"]) + "''");
                // rq2 gets one day added and a strict < is used, so records at any time on the rq2
                // day still match; a value Convert.ToDateTime cannot parse throws and the catch
                // returns its message.
                if (!String.IsNullOrEmpty(Context.Request["rq2"]))
                    whereString.Append(" and xj.rq <''" + Convert.ToDateTime((string)Context.Request["rq2"]).AddDays(1) + "''");
                // img falls back to a default picture path, missing text columns become empty
                // strings, gwyq_color is only computed by GetGwyqColor when jbzl.gwyq is 1, and
                // each address column joins its area name with its detail part.
                string fileString = " ISNULL(jbzl.img,''../../images/tx.png'') as img,jbzl.xm,xj.xjid,xj.ycfid,xj.scxj,CONVERT(varchar,xj.rq,23) as rq,xj.yz,xj.xjfs,isnull(xj.ycqk_sm,'''') as ycqk,xj.xjlr,xj.xjdw,xj.xjys,jbzl.gwyq,isnull(gwtz.gwjb,'''') as gwjb,case when jbzl.gwyq=1 then " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqColor(''" + _gllx + "'',jbzl.ycfid) else '''' end as gwyq_color,''" + _gllx + "'' as gwgllx ,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc  ";
                // gwtz is right-joined with zt=0 in the join condition rather than the where
                // clause, so jbzl rows without an active gwtz row are kept; the inner join with xj
                // then gives one row per xj record.
                string tableString = DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz right join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl on jbzl.ycfid=gwtz.ycfid and gwtz.zt=0 inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_xj xj on jbzl.ycfid=xj.ycfid ";
                // Rows are keyed on jbzl.ycfid, ordered by xj.rq newest first and cut to the
                // _index.._eindex window computed above.
                DataSet ds = JImportData.JGetDataSet("jbzl.ycfid", tableString, fileString, _index, _eindex, "xj.rq", "desc", whereString.ToString());
                _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            // The reply carries whatever strCode and strMsg hold at this point; on an exception
            // only strMsg is replaced, with the error text passed through ReplaceAll.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //孕情追踪读取
        public string zqzfRead()
        {
            try
            {
                // Only xjid is read; when no record is found, _json stays empty and the not-found
                // message comes back with an empty array.
                sj_yqgl_xj model = bSjyqglxj.GetModel(Context.Request["xjid"]);
                if (model != null)
                {
                    _json.Append(JString.ModelToJson("ycfid", model.ycfid, "text", ""));
                    _json.Append(JString.ModelToJson("xjid", model.xjid, "text", ""));
                    _json.Append(JString.ModelToJson("rq", JString.DefulteValue(model.rq), "text", ""));
                    _json.Append(JString.ModelToJson("xjfs", model.xjfs, "select", "value"));
                    _json.Append(JString.ModelToJson("ycqk", JString.ReplaceAll(model.ycqk_sm), "textarea", ""));
                    _json.Append(JString.ModelToJson("xjlr", JString.ReplaceAll(model.xjlr), "textarea", ""));
                    // The ordering puts the newest gwtz row for the same ycfid with zt and ja both
                    // 0 first; when none exists, the gwtzid, pfzf and gwjb entries are simply left
                    // out.
                    object pfid = JDBGeneral.DbHelper.GetSingle("select gwtzid from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where ycfid='" + model.ycfid + "' and zt=0 and ja=0 order by rq desc");
                    if (pfid != null)
                    {
                        sj_yqgl_gwtz gwtz = bSjyqglgwtz.GetModel(pfid.ToString());
                        if (gwtz != null)
                        {
                            _json.Append(JString.ModelToJson("gwtzid", gwtz.gwtzid, "text", ""));
                            _json.Append(JString.ModelToJson("pfzf", JString.DefulteValue(gwtz.pfzf), "text", ""));
                            _json.Append(JString.ModelToJson("gwjb", JString.DefulteValue(gwtz.gwjb), "text", ""));
                        }
                    }
                    strCode = JString._ok;
                    strMsg = "数据读取成功";
                }
                else
                    strMsg = "没有找到对应的数据";

            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            // The collected entries are wrapped into one JSON array after any trailing comma is
            // trimmed.
            return JString.CallBackCode(strCode, strMsg, "data", @"[" + _json.ToString().TrimEnd(',') + "]");
        }
        //孕情追踪删除
        public string zqzfDelete()
        {
            try
            {
                ArrayList strSqlList = new ArrayList();
                // When AppCheckOperator refuses, its own strCode and strMsg are returned and
                // nothing is changed.
                if (AppCheckOperator("sj_yqgl_xj", "delete", out strCode, out strMsg))
                {
                    // Once the permission check passes, the code is reset to _error so that every
                    // branch below that stops early reports failure with its own message.
                    strCode = JString._error;
                    strMsg = String.Empty;
                    sj_yqgl_xj model = bSjyqglxj.GetModel(Context.Request["xjid"]);
                    if (model != null)
                    {
                        // Only the operator stored as cjczyid may delete; the comparison is on
                        // operator id, not on name.
                        if (model.cjczyid != Czy.czyid)
                            strMsg = "非本人录入数据不能删除";
                        else
                        {
                            // The xj row is not removed: zt is set to the deleted state and the
                            // deleting operator and time are stored, which the zt=0 filters in the
                            // searches rely on to hide it.
                            model.zt = (byte)DataZt.数据删除;
                            model.scczyid = Czy.czyid;
                            model.scczyxm = Czy.xm;
                            model.scrq = DateTime.Now;
                            strSqlList.Add(bSjyqglxj.UpdateSql(model));
                            //对应预约删除
                            object yYsjID = JDBGeneral.DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where zt=0 and dyb='sj_yqgl_xj' and dybid='" + model.xjid + "'");
                            // The sj_ycf_yytz reminder that points back at this xj record through
                            // dyb and dybid is closed with gb, closer, time and reason rather than
                            // deleted.
                            if (yYsjID != null)
                            {
                                sj_ycf_yytz modeltz = bSjycfyytz.GetModel(yYsjID.ToString());
                                if (modeltz != null)
                                {
                                    modeltz.gb = true;
                                    modeltz.gbr = Czy.xm;
                                    modeltz.gbrq = DateTime.Now;
                                    modeltz.gbyy = "孕情追踪删除";
                                    strSqlList.Add(bSjycfyytz.UpdateSql(modeltz));
                                }
                            }
                            // The xj update and, when found, the reminder update go to
                            // ExecuteSqlTran as one list before success is reported; an exception
                            // there is caught and only its message is returned.
                            JDBGeneral.DbHelper.ExecuteSqlTran(strSqlList);
                            strCode = JString._ok;
                            strMsg = "数据删除成功";
                        }
                    }
                    else
                        strMsg = "没有找到对应的数据";
                }
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //孕情宣教保存
        public string zqzfSave()
        {
            try
            {
                // An empty xjid means a new record and a present one means an edit; the same flag
                // picks the permission AppCheckOperator checks, through boolToCzfs.
                bool isAdd = true;
                ArrayList strSqlList = new ArrayList();
                if (!String.IsNullOrEmpty(Context.Request["xjid"]))
                    isAdd = false;
                if (AppCheckOperator("sj_yqgl_xj", JString.boolToCzfs(isAdd), out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = String.Empty;
                    // The jbzl row for ycfid supplies mcyj for the week count and the name and
                    // phone for the reminder, and it is the row marked with gwyq when gwys is
                    // sent.
                    sj_yqgl_jbzl model_jbzl = bSjyqgljbzl.GetModel(Context.Request["ycfid"]);
                    sj_yqgl_xj model = new sj_yqgl_xj();
                    sj_ycf_yytz model_tz = new sj_ycf_yytz();

                    if (isAdd)
                    {
                        model.xjid = JImportData.GetTableid(Czy.dwid);
                        model.zt = (byte)DataZt.数据正常;
                        model.cjrq = DateTime.Now;
                        model.cjczyid = Czy.czyid;
                        model.cjczyxm = Czy.xm;
                        model.cjjqid = "--";
                        model.dwid = Czy.dwid;
                        model.ycfid = model_jbzl.ycfid;
                        // xjcs is the count of existing zt=0 xj rows for this ycfid plus one, so
                        // the first record gets 1 and scxj true; Convert.ToByte throws once the
                        // count passes 255, which ends in the catch.
                        object objxjcs = JDBGeneral.DbHelper.GetSingle("select count(*) from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_xj where ycfid='" + model.ycfid + "' and zt=0");
                        int xjcs = Convert.ToByte(objxjcs);
                        xjcs += 1;
                        model.xjcs = Convert.ToByte(xjcs);
                        if (model.xjcs == 1)
                            model.scxj = true;
                        else
                            model.scxj = false;
                    }
                    else
                    {
                        // An edit reloads the stored record and only stamps the update fields;
                        // creation fields and xjcs keep their stored values.
                        model = bSjyqglxj.GetModel(Context.Request["xjid"]);
                        model.gxczyid = Czy.czyid;
                        model.gxczyxm = Czy.xm;
                        model.gxrq = DateTime.Now;
                    }
                    model.lx = Context.Request["lx"];
                    // A missing rq defaults to now, which then passes the not-in-the-future check
                    // below.
                    if (!String.IsNullOrEmpty(Context.Request["rq"]))
                        model.rq = Convert.ToDateTime(Context.Request["rq"]);
                    else
                        model.rq = DateTime.Now;
                    model.xjfs = Context.Request["xjfs"];
                    // ycqk is a flag set by whether ycqk text was sent, and ycqk_sm is cleared
                    // when it was not.
                    if (!String.IsNullOrEmpty(Context.Request["ycqk"]))
                    {
                        model.ycqk = true;
                        model.ycqk_sm = Context.Request["ycqk"];
                    }
                    else
                    {
                        model.ycqk = false;
                        model.ycqk_sm = String.Empty;
                    }
                    model.xjlr = Context.Request["xjlr"];
                    // xjdw and xjys come from the current operator on edits as well, so the empty
                    // xjys check below fails only when Czy.xm is empty.
                    model.xjdw = Czy.mc;
                    model.xjys = Czy.xm;
                    // The days between mcyj and rq become whole weeks and leftover days: 45 days
                    // gives yz2 6 and yz "6+3", while 42 days gives yz "6" with no suffix.
                    TimeSpan ts = model.rq - model_jbzl.mcyj;
                    int d = ts.Days;
                    int weekcount = d / 7;
                    int leftday = d % 7;
                    model.yz2 = Convert.ToByte(weekcount);
                    if (leftday == 0)
                        model.yz = weekcount.ToString();
                    else
                        model.yz = weekcount.ToString() + "+" + leftday.ToString();

                    // The next appointment is 30 days after rq; DayOfWeek formatted with "d"
                    // yields its numeric value, 0 for Sunday through 6 for Saturday, which is
                    // stored in yy_xqi.
                    model.yyrq = model.rq.AddDays(30);
                    model.yy_xqi = Convert.ToByte(model.yyrq.DayOfWeek.ToString("d"));
                    // issaveSjgl records that a new gwtz row was built, and later decides whether
                    // the push thread starts.
                    bool issaveSjgl = false;
                    string gwys = Context.Request["gwys"];//高危因素
                    sj_yqgl_gwtz model_gwtz = new sj_yqgl_gwtz();
                    // Sending gwys marks jbzl.gwyq true and either reuses the active gwtz row
                    // (zt=0 and ja=0) or builds a new one with zeroed scores and flags.
                    if (!String.IsNullOrEmpty(gwys))
                    {
                        bool isadd = false;
                        model_jbzl.gwyq = true;
                        object gwtzObj = JDBGeneral.DbHelper.GetSingle("select gwtzid from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where zt=0 and ja=0 and ycfid='" + model_jbzl.ycfid + "'");
                        if (gwtzObj != null)
                            model_gwtz = bSjyqglgwtz.GetModel(gwtzObj.ToString());
                        else
                            model_gwtz = null;
                        if (model_gwtz == null)
                        {
                            isadd = true;
                            model_gwtz = new sj_yqgl_gwtz();
                            model_gwtz.gwtzid = JImportData.GetTableid(Czy.dwid);
                            model_gwtz.ycfid = model_jbzl.ycfid;
                            // The new row's scys and scyy take jdys and jdyy from jbzl when
                            // present, otherwise the operator's xm and mc.
                            if (String.IsNullOrEmpty(model_jbzl.jdys))
                                model_gwtz.scys = Czy.xm;
                            else
                                model_gwtz.scys = model_jbzl.jdys;
                            if (String.IsNullOrEmpty(model_jbzl.jdyy))
                                model_gwtz.scyy = Czy.mc;
                            else
                                model_gwtz.scyy = model_jbzl.jdyy;
                            // yz and yz2 are copied from jbzl, not from the values just computed
                            // for this xj record.
                            model_gwtz.yz = model_jbzl.yz;
                            model_gwtz.yz2 = model_jbzl.yz2;
                            model_gwtz.rq = DateTime.Now;
                            model_gwtz.zfcs = (Byte)0;
                            model_gwtz.pfa = (Byte)0;
                            model_gwtz.pfb = (Byte)0;
                            model_gwtz.pfc = (Byte)0;
                            model_gwtz.pfd = (Byte)0;
                            model_gwtz.pfzf = (Byte)0;
                            model_gwtz.rgszjb = false;
                            model_gwtz.rgjb = (Byte)0;
                            model_gwtz.cl = false;
                            model_gwtz.ja = false;
                            model_gwtz.zg = false;
                            model_gwtz.zt = (byte)DataZt.数据正常;
                            model_gwtz.dwid = Czy.dwid;
                            model_gwtz.jqid = "-";
                            model_gwtz.cjrq = DateTime.Now;
                            model_gwtz.cjczyid = Czy.czyid;
                            model_gwtz.cjczyxm = Czy.xm;
                            model_gwtz.cjjqid = "-";
                            model_gwtz.last_modified = DateTime.Now;
                            issaveSjgl = true;
                        }
                        else
                        {
                            model_gwtz.yz = model_jbzl.yz;
                            model_gwtz.yz2 = model_jbzl.yz2;
                        }
                        // ParsegGwys returns the parsed items and fills gwysNew through ref;
                        // WriteGwtz then receives strSqlList, so anything it adds joins the same
                        // batch and runs only if validation below passes.
                        string gwysNew = String.Empty;
                        List<dm_ycf_gwys_fsfj> gwysfsfjs = _AppIndex.ParsegGwys(gwys, ref gwysNew);
                        _AppIndex.WriteGwtz(model_jbzl, model_gwtz, isadd, gwysNew, "sj_yqgl_xj", model.xjid, "孕" + model_jbzl.yz + "周", _yyjb, gwysfsfjs, strSqlList);
                    }
                    //数据校验
                    if (model.rq == DefaultValue.DefaultValueForNullDate)
                        strMsg = "日期不能为空";
                    else if (String.IsNullOrEmpty(model.xjfs))
                        strMsg = "宣教方式不能为空";
                    else if (String.IsNullOrEmpty(model.xjlr))
                        strMsg = "宣教内容不能为空";
                    else if (String.IsNullOrEmpty(model.xjys))
                        strMsg = "宣教医生不能为空";
                    else if (DateTime.Compare(model.rq, DateTime.Now) > 0)
                        strMsg = "宣教日期不能大于当前日期";
                    //检查当天是否有宣教记录
                    if (isAdd)
                    {
                        // This check runs even when an earlier check already set strMsg, and a hit
                        // replaces that message; it looks for a zt=0 xj row of the same ycfid
                        // whose rq equals the new record's rq.
                        object obj = JDBGeneral.DbHelper.GetSingle("select xjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_xj where zt=0 and ycfid='" + model.ycfid + "' and rq='" + model.rq + "'");
                        if (obj != null)
                            strMsg = "当天已进行过宣教";
                    }
                    else
                    {
                        // On an edit, a record outside the operator's scope per CheckGxdw can
                        // still be changed when DataEditCheck accepts the ycfid; only when both
                        // refuse is the edit rejected.
                        if (!JDBGeneral.JImportData.CheckGxdw(Czy.czyid, model.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, false))
                        {
                            if (!DataEditCheck(model_jbzl.ycfid, true))
                            {
                                strMsg = "非本单位(辖区单位)数据不能修改";
                            }
                        }
                    }
                    //返回结果
                    if (String.IsNullOrEmpty(strMsg))
                    {
                        // Nothing queued so far has run; every statement, including any added by
                        // WriteGwtz, is executed together at the end of this block.
                        if (isAdd)
                        {
                            // A new record is queued together with a reminder pointing back at it
                            // and an arrival mark on the previous record's reminder.
                            strSqlList.Add(bSjyqglxj.AddSql(model));
                            //写入预约访视提醒
                            object objYY = JDBGeneral.DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where zt=0 and lb='sj_yqgl_xj' and dyb='sj_yqgl_xj' and dybid='" + model.xjid + "' and ycfid='" + model.ycfid + "'");
                            bool isAddYY = true;
                            // An existing reminder for this xjid and ycfid is reused and only
                            // stamped as updated; otherwise a new one is filled, with lb and dyb
                            // set to sj_yqgl_xj and dybid to the new xjid.
                            if (objYY != null)
                            {
                                model_tz = bSjycfyytz.GetModel(objYY.ToString());
                                model_tz.gxczyxm = Czy.xm;
                                model_tz.gxrq = DateTime.Now;
                                isAddYY = false;
                            }
                            else
                            {
                                model_tz.sjid = JImportData.GetTableid(Czy.dwid);
                                model_tz.ycfid = model.ycfid;
                                model_tz.lb = "sj_yqgl_xj";
                                model_tz.lbmc = "孕情宣教";
                                model_tz.dyb = "sj_yqgl_xj";
                                model_tz.dybid = model.xjid;
                                model_tz.zt = (byte)DataZt.数据正常;
                                model_tz.dwid = Czy.dwid;
                                model_tz.bbh = DateTime.Now;
                                model_tz.cjrq = DateTime.Now;
                                model_tz.cjczyid = Czy.czyid;
                                model_tz.cjczyxm = Czy.xm;
                                model_tz.cjjqid = "--";
                                model_tz.jqid = "--";
                                model_tz.last_modified = DateTime.Now;
                                model_tz.tb_ysc = true;
                                isAddYY = true;
                            }
                            // Whether reused or new, the reminder's dates, unit and doctor are
                            // overwritten from this record, so its yyrq is rq plus 30 days.
                            model_tz.jcrq = model.rq;
                            model_tz.jcdwid = model.dwid;
                            model_tz.jcdwmc = model.xjdw;
                            model_tz.jcys = model.xjys;
                            model_tz.yyrq = model.yyrq;
                            model_tz.yyrq_xqi = model.yy_xqi.ToString();
                            model_tz.yydwid = Czy.dwid;
                            model_tz.yyfz = string.Empty;
                            model_tz.yydwmc = model.xjdw;
                            model_tz.yyys = model.xjys;
                            model_tz.xm = model_jbzl.xm;
                            model_tz.lxdh = model_jbzl.lxdh;
                            // The reminder text numbers the next visit as xjcs plus one: saving
                            // the second record announces the third.
                            int xjcs = Convert.ToInt16(model.xjcs);
                            xjcs += 1;
                            model_tz.tzlr = model_jbzl.xm + "您好," + model_tz.yyys + "将于" + model_tz.yyrq + "进行第" + xjcs + "次宣教,届时请保持手机畅通";
                            if (isAddYY)
                                strSqlList.Add(bSjycfyytz.AddSql(model_tz));
                            else
                                strSqlList.Add(bSjycfyytz.UpdateSql(model_tz));
                            //标记上一次预约已到
                            object linkxjid = JDBGeneral.DbHelper.GetSingle("select xjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_xj where zt=0 and ycfid='" + model.ycfid + "' and xjcs='" + (Convert.ToInt16(model.xjcs) - 1) + "'");
                            // The previous record is the zt=0 xj row with xjcs one lower; for a
                            // first record that is 0, nothing is found and no arrival is marked.
                            if (linkxjid != null)
                            {
                                object linkTzId = JDBGeneral.DbHelper.GetSingle("select top 1 sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where dyb='sj_yqgl_xj' and dybid='" + linkxjid.ToString() + "' and ycfid='" + model.ycfid + "' and zt=0");
                                if (linkTzId != null)
                                {
                                    sj_ycf_yytz linkmodel = bSjycfyytz.GetModel(linkTzId.ToString());
                                    if (linkmodel != null)
                                    {
                                        linkmodel.yd = true;
                                        // DateTime.Compare above -1 means yyrq is on or after rq,
                                        // so yd_yyqn is true when this visit came no later than
                                        // the booked date; yd_yydw tells whether it happened at
                                        // the unit the appointment was booked with.
                                        if (DateTime.Compare(linkmodel.yyrq, model.rq) > -1)
                                            linkmodel.yd_yyqn = true;
                                        else
                                            linkmodel.yd_yyqn = false;
                                        linkmodel.yd_ddsj = model.rq;
                                        linkmodel.yd_dwid = model.dwid;
                                        linkmodel.yd_dwmc = model.xjdw;
                                        linkmodel.yd_dyb = "sj_yqgl_xj";
                                        linkmodel.yd_dybid = model.xjid;
                                        if (model.dwid == linkmodel.yydwid)
                                            linkmodel.yd_yydw = true;
                                        else
                                            linkmodel.yd_yydw = false;
                                        strSqlList.Add(bSjycfyytz.UpdateSql(linkmodel));
                                    }
                                }
                            }
                        }
                        else
                            strSqlList.Add(bSjyqglxj.UpdateSql(model));
                        // The push runs only for a new xj record that also built a new gwtz row;
                        // it starts on its own thread with an objGwgl filled from jbzl and gwtz
                        // before the batch below has run, and failures while starting it are
                        // swallowed so the save proceeds.
                        try
                        {
                            if (issaveSjgl && isAdd)
                            {
                                objGwgl gwgl = new objGwgl();
                                gwgl.hkdz_dqid = model_jbzl.hkdz_dqid;
                                gwgl.jtzz_dqid = model_jbzl.jtzz_dqid;
                                gwgl.dyb = "sj_yqgl_zqsc";
                                gwgl.dybid = model_gwtz.gwtzid;
                                gwgl.name = model_gwtz.gwjb + "(早期高危孕情)";
                                gwgl.rgszjb = model_gwtz.rgszjb;
                                gwgl.rgjb = model_gwtz.rgjb;
                                gwgl.gljb = model_gwtz.gljb;
                                gwgl.gwjbmc = model_gwtz.gwjb;
                                _tsThread = new Thread(new ParameterizedThreadStart(AppPushGwgl));
                                _tsThread.Start(gwgl);
                            }
                        }
                        catch (Exception)
                        { }
                        // Success is reported once ExecuteSqlTran returns; an exception there
                        // reaches the outer catch with strCode still _error.
                        JDBGeneral.DbHelper.ExecuteSqlTran(strSqlList);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";
                    }
                }
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion 早期风险

        #region 早期筛查
        //早期筛查
        public string zqscGrid()
        {
            try
            {
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                    _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                    _index = Convert.ToInt32(Context.Request["index"]);
                // Same paging window as the follow-up search: index 20 with size 10 becomes rows
                // 21 to 30, and -1 becomes the first page.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index += 1;
                }
                StringBuilder whereString = new StringBuilder();
                // The base filter keeps only jbzl and zqsc rows whose zt is 0.
                whereString.Append(" and jbzl.zt=0 and zqsc.zt=0 ");
                if (!String.IsNullOrEmpty(Context.Request["gl"]))
                    whereString.Append(" and jbzl.gl =''" + NestedSqlValue(Context.Request["gl"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["jd"]))
                    whereString.Append(" and jbzl.jd =''" + NestedSqlValue(Context.Request["jd"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["gl_zz"]))
                    whereString.Append(" and jbzl.gl_zz =''" + NestedSqlValue(Context.Request["gl_zz"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["gwyq"]))
                    whereString.Append(" and jbzl.gwyq =''" + NestedSqlValue(Context.Request["gwyq"]) + "''");
                string dqlx = Context.Request["dqlx"];
                // When no dqid is sent, or one outside the operator's own area, the operator's own
                // area is used, the same as in the follow-up search.
                string dqid = Context.Request["dqid"];
                if (!InOwnArea(dqid, Czy.dqid_xq))
                    dqid = Czy.dqid_xq;
                // Each case tests the area columns by prefix exactly as in the follow-up search;
                // an unknown or missing dqlx adds no area condition.
                switch (dqlx)
                {
                    case "hkdz":
                        whereString.Append(" and jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "jtzz":
                        whereString.Append(" and jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "or":
                        whereString.Append(" and ((jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%'') or (jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''))");
                        break;
                    case "and":
                        whereString.Append(" and ((jbzl.hkdz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%'') and (jbzl.jtzz_dqid like ''" + NestedSqlValue(JString.ShorDqid(dqid)) + "%''))");
                        break;
                }
                // cjrq1 and cjrq2 bound zqsc.rq; cjrq2 gets one day added with a strict < so its
                // whole day is included.
                if (!String.IsNullOrEmpty(Context.Request["cjrq1"]))
                    whereString.Append(" and zqsc.rq >=''" + NestedSqlValue(Context.Request["cjrq1"]) + "''");
                if (!String.IsNullOrEmpty(Context.Request["cjrq2"]))
                    whereString.Append(" and zqsc.rq <''" + Convert.ToDateTime((string)Context.Request["cjrq2"]).AddDays(1) + "''");
                string fileString = " zqsc.scid,CONVERT(varchar,zqsc.rq,23) as rq,zqsc.yz,zqsc.sfgw,zqsc.scdw,zqsc.scys,zqsc.bz,jbzl.ycfid,jbzl.xm,jbzl.gl,jbzl.gl_zz,jbzl.jd,ISNULL(img,''../../images/tx.png'') as img,isnull(gwtz.gwjb,'''') as gwjb,case when jbzl.gwyq=1 then " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqColor(''" + _gllx + "'',jbzl.ycfid) else '''' end as gwyq_color,''" + _gllx + "'' as gwgllx,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc,jbzl.gwyq ";
                // The join keeps every jbzl row whether or not it has an active gwtz row, and each
                // zqsc record gives one row.
                string tableString = DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz right join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl on gwtz.ycfid=jbzl.ycfid and gwtz.zt=0 inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_zqsc zqsc on jbzl.ycfid=zqsc.ycfid ";
                // Rows are keyed on zqsc.scid and ordered by jbzl.cjrq newest first, that is by
                // the jbzl row's creation time rather than by zqsc.rq.
                DataSet ds = JImportData.JGetDataSet("zqsc.scid", tableString, fileString, _index, _eindex, "jbzl.cjrq", "desc", whereString.ToString());
                _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //通过姓名建档码获取孕妇
        public string getYcfByJdm()
        {
            try
            {
                // SqlValue escapes only once because this statement is run directly rather than
                // carried inside a paging string.
                string sql = "select top 1 * from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl where zt=0 and jdm='" + SqlValue(Context.Request["jdm"]) + "'";
                DataTable dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    _json.Append(JString.DataTableToJson(dt));
                    strCode = JString._ok;
                    strMsg = "数据获取成功";
                }
                else
                {
                    // When no sj_yqgl_jbzl row has that jdm, the same value is tried as ycfbh in
                    // sj_ycf_jbzl; either way at most one row is returned.
                    sql = "select top 1 * from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl where zt=0 and ycfbh='" + SqlValue(Context.Request["jdm"]) + "'";
                    dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        _json.Append(JString.DataTableToJson(dt));
                        strCode = JString._ok;
                        strMsg = "数据获取成功";
                    }
                    else
                        strMsg = "没有找到对应的孕情信息";
                }
                dt.Dispose();
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //高危孕妇检索
        public string getYcfBySearch()
        {
            #region 参数设置
            try
            {
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                    _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                    _index = Convert.ToInt32(Context.Request["index"]);
                // Same paging window as the other searches.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index += 1;
                }
                #endregion
                string pFile;
                string pTable;
                DataSet ds = new DataSet();
                pFile = " jbzl.ycfid,jbzl.xm,convert(varchar,jbzl.csrq,23) as csrq,convert(varchar,jbzl.mcyj,23) as mcyj,convert(varchar,jbzl.ycq,23) as ycq,convert(varchar,jbzl.cjrq,23) as cjrq,jbzl.yz,jbzl.gl,jbzl.gl_zz,jbzl.gldw,jbzl.glys,jbzl.jd,jbzl.gwyq,ISNULL(img,''../images/tx.png'') as img,isnull(gwtz.gwjb,'''') as gwjb,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc,jbzl.sfz_hm,jbzl.lxdh,gwtz.gwtzid,gwtz.gwbz,gwtz.pfzf," + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqColor(''" + _gllx + "'',gwtz.ycfid) as gwyq_color,''" + _gllx + "'' as gwgllx";
                // gwtz is left-joined with ja=0 and zt=0 in the join condition, so people without
                // such a row still appear, with null gwtz columns.
                pTable = JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl left join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid and gwtz.ja=0 and gwtz.zt=0";
                // v is a name prefix; an empty or missing v leaves only the % wildcard and matches
                // every jbzl row whose zt is 0.
                ds = JDBGeneral.JImportData.JGetDataSet("jbzl.ycfid", pTable, pFile, _index, _eindex, "jbzl.cjrq", "desc", " and jbzl.zt=0 and jbzl.xm like ''" + NestedSqlValue(Context.Request["v"]) + "%''");
                ds.Dispose();
                _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                strCode = JString._ok;
                strMsg = "数据提交成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        //高危孕妇高危因素
        public string getYcfGwys()
        {
            try
            {
                // name, ycfid and lx go straight to GetGwys, and whatever it returns is wrapped in
                // a JSON array.
                _json.Append(GetGwys(Context.Request["name"], Context.Request["ycfid"], Context.Request["lx"]));
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", @"[" + _json.ToString().TrimEnd(',') + "]");
        }
        #endregion 早期筛查

        //SQL 字符串值转义
        private static string SqlValue(string value)
        {
            // Null passes through unchanged; otherwise each single quote is doubled, so a'b
            // becomes a''b.
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        //嵌套在分页语句中的 SQL 字符串值转义
        private static string NestedSqlValue(string value)
        {
            // Applying SqlValue twice quadruples each quote, so a'b becomes a''''b; after the
            // outer quoted string is unwrapped once, the value still reads a''b inside its own
            // literal.
            return SqlValue(SqlValue(value));
        }
    }
}

/*
 * Serves the mobile app's early-screening records (sj_yqgl_zqsc) and the high-risk ledger
 * (sj_yqgl_gwtz). Each public method reads its parameters from Context.Request and works on db
 * models through the dbll helpers and raw SQL against the database named by
 * DbHelper._DataBaseFnbj. It answers through JString.CallBackCode, using the shared strCode,
 * strMsg and _json fields. Saving a screening can also create or refresh an open ledger row and
 * its risk factors through _AppIndex.WriteGwtz, gathering all statements into one list that runs
 * as a single transaction, and a newly created ledger is then pushed on a background thread.
 * Deleting a screening only sets its zt to 1, and the two ledger methods page a joined search or
 * assemble one ledger with its factors and follow-ups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using System.Threading;
using db;
using AppPublic;
using dbsql;
using dbll;
using eroStandComm;
using JDBGeneral;
using JGeneral;
using System.Web;

namespace AppMobile
{
    /// <summary>
    /// 孕情管理应用
    /// </summary>
    public partial class AMS_Yw
    {
        #region 早期筛查
        #region 增加(修改)早期筛查
        /// <summary>
        /// Adds a screening when no scid is posted and updates the row with that scid otherwise.
        /// Each validation failure only sets strMsg, and the SQL list is executed only if strMsg is
        /// still empty after every check, so a rejected request writes nothing.
        /// </summary>
        public string YqglZqscSave()
        {
            try
            {
                // The add flag picks the operation passed to the permission check and chooses
                // between the add and update branches below.
                bool add = true;
                if (!String.IsNullOrEmpty(Context.Request["scid"]))
                {
                    add = false;
                }
                db.sj_yqgl_gwtz objGwtz = new db.sj_yqgl_gwtz();
                // Collects the SQL statements from WriteGwtz and the screening insert or update,
                // so that ExecuteSqlTran commits the ledger and the screening together or not at
                // all.
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                // AppCheckOperator fills strCode and strMsg; when it returns false, those values
                // go back unchanged.
                if (AppCheckOperator("sj_yqgl_sc", JString.boolToCzfs(add), out strCode, out strMsg))
                {
                    // Starts from the error code with an empty message, so the later checks can
                    // mark failure just by setting strMsg; only the successful write sets the ok
                    // code.
                    strCode = JString._error;
                    strMsg = String.Empty;
                    db.sj_yqgl_zqsc objZqsc = new db.sj_yqgl_zqsc();
                    if (add == true)
                    {
                        // A new screening gets a table id from the operator's unit, status 0 and
                        // the creator fields.
                        objZqsc.scid = JImportData.GetTableid(Czy.dwid);
                        objZqsc.ycfid = Context.Request["ycfid"];
                        objZqsc.zt = 0;
                        objZqsc.dwid = Czy.dwid;
                        objZqsc.cjrq = DateTime.Now;
                        objZqsc.cjczyxm = Czy.xm;
                        objZqsc.cjczyid = Czy.czyid;
                        // Counts every earlier screening of this ycfid, deleted rows included
                        // since zt is not filtered, and the next number becomes sccs. For example,
                        // 2 existing rows give sccs 3. A count above 255 makes Convert.ToByte
                        // throw, and the outer catch reports that exception.
                        object obj = DbHelper.GetSingle("select count(*) from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_zqsc where ycfid='" + (objZqsc.ycfid ?? String.Empty).Replace("'", "''") + "'");
                        int count = Convert.ToInt16(obj);
                        count++;
                        objZqsc.sccs = Convert.ToByte(count);
                    }
                    else
                    {
                        // An update starts from the stored model and only stamps the updating
                        // operator and time. Fields not set below keep their stored values.
                        objZqsc = dbll.bSjyqglzqsc.GetModel(Context.Request["scid"]);
                        objZqsc.gxczyid = Czy.czyid;
                        objZqsc.gxczyxm = Czy.xm;
                        objZqsc.gxrq = DateTime.Now;
                    }
                    // rq is taken only when posted; otherwise a new row keeps the default date and
                    // an update keeps its stored date, and the date check below rejects the
                    // default.
                    if (!String.IsNullOrEmpty(Context.Request["rq"]))
                    {
                        objZqsc.rq = Convert.ToDateTime(Context.Request["rq"]);
                    }
                    objZqsc.mzh = Context.Request["mzh"];

                    // sfgw is true whenever any gwys text is posted, regardless of its content.
                    if (!String.IsNullOrEmpty(Context.Request["gwys"]))
                    {
                        objZqsc.sfgw = true;
                    }
                    else
                    {
                        objZqsc.sfgw = false;
                    }

                    // The screening unit and doctor are always set to the current operator, on
                    // updates as well.
                    objZqsc.scdw = Czy.mc;
                    objZqsc.scys = Czy.xm;
                    // Gestational age is counted in whole days from the base record's mcyj to now.
                    // For example, 45 days gives yz "6+3" and yz2 6. Math.Abs makes a future mcyj
                    // count the same way, and more than 1791 days overflows the byte conversion.
                    db.sj_yqgl_jbzl Jbzl = dbll.bSjyqgljbzl.GetModel(objZqsc.ycfid);
                    int day = Math.Abs((DateTime.Now - Jbzl.mcyj).Days);
                    objZqsc.yz = (day / 7) + "+" + (day % 7);
                    objZqsc.yz2 = Convert.ToByte(day / 7);
                    // BWrite stays false unless a new ledger row is created, and only then is the
                    // push at the end started.
                    bool BWrite = false; string gwys = Context.Request["gwys"];
                    if (!String.IsNullOrEmpty(gwys))
                    {
                        // Marks the base record as high-risk on the Jbzl object that is handed to
                        // WriteGwtz.
                        bool isNew = false; Jbzl.gwyq = true;
                        // Looks for this woman's open ledger (zt=0 and ja=0). If one exists it is
                        // reused; otherwise a new one is built.
                        object obj = JDBGeneral.DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where zt=0 and ja=0 and ycfid='" + Jbzl.ycfid+ "'");
                        if (obj != null)
                        {
                            objGwtz = dbll.bSjyqglgwtz.GetModel(obj.ToString());
                        }
                        else
                        {
                            objGwtz = null;
                        }
                        if (objGwtz == null)
                        {
                            // A new ledger starts with every score, count and flag at zero or
                            // false. The doctor and hospital fall back to the operator when Jbzl
                            // has no jdys or jdyy.
                            isNew = true;
                            objGwtz = new sj_yqgl_gwtz();
                            objGwtz.gwtzid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            objGwtz.ycfid = Jbzl.ycfid;
                            objGwtz.scys = string.IsNullOrEmpty(Jbzl.jdys) ? Czy.xm : Jbzl.jdys;
                            objGwtz.scyy = string.IsNullOrEmpty(Jbzl.jdyy) ? Czy.mc: Jbzl.jdyy;
                            objGwtz.yz = Jbzl.yz;
                            objGwtz.yz2 = Jbzl.yz2;
                            objGwtz.rq = DateTime.Now;
                            objGwtz.zfcs = 0;
                            objGwtz.pfa = 0;
                            objGwtz.pfb = 0;
                            objGwtz.pfc = 0;
                            objGwtz.pfd = 0;
                            objGwtz.pfzf = 0;
                            objGwtz.rgszjb = false;
                            objGwtz.rgjb = 0;
                            objGwtz.cl = false;
                            objGwtz.ja = false;
                            objGwtz.zg = false;
                            objGwtz.zt = 0;
                            objGwtz.dwid = Czy.dwid;
                            objGwtz.jqid = "-";
                            objGwtz.cjrq = DateTime.Now;
                            objGwtz.cjczyid = Czy.czyid;
                            objGwtz.cjczyxm = Czy.xm;
                            objGwtz.cjjqid = "-";
                            objGwtz.last_modified = DateTime.Now;
                            BWrite = true;
                        }
                        else
                        {
                            // An existing ledger only has its gestational age refreshed from the
                            // base record.
                            objGwtz.yz = Jbzl.yz;
                            objGwtz.yz2 = Jbzl.yz2;
                        }
                        string ysidList = String.Empty;
                        // ParsegGwys returns the parsed factor list and fills ysidList through
                        // ref. WriteGwtz receives both, plus the source table name and this
                        // screening's scid, and appends its statements to al.
                        List<dm_ycf_gwys_fsfj> listFsfj = _AppIndex.ParsegGwys(gwys, ref ysidList);
                        _AppIndex.WriteGwtz(Jbzl, objGwtz, isNew, ysidList, "sj_yqgl_zqsc", objZqsc.scid, "孕" + Jbzl.yz + "周", _yyjb, listFsfj, al);
                    }
                    // The date must be set and must not be later than now. WriteGwtz has already
                    // added statements to al at this point, but they run only if strMsg stays
                    // empty.
                    if (objZqsc.rq == DefaultValue.DefaultValueForNullDate)
                    {
                        strMsg = "筛查日期不能为空";
                    }
                    else if (System.DateTime.Compare(objZqsc.rq, DateTime.Now) > 0)
                    {
                        strMsg = "筛查日期不能大于当前日期";
                    }
                    // Later checks overwrite strMsg, so only the last failing message is returned,
                    // but any single failure stops the write.
                    if (add)
                    {
                        // On add, any existing row for this ycfid with the same rq value, deleted
                        // or not, blocks a second screening.
                        object obj = DbHelper.GetSingle("select scid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_zqsc where ycfid='" + (objZqsc.ycfid ?? String.Empty).Replace("'", "''") + "' and rq='" + objZqsc.rq + "'");
                        if (obj != null)
                        {
                            strMsg = "当天已有筛查数据";
                        }
                    }
                    else
                    {
                        // On update, an operator outside the row's unit or jurisdiction, as judged
                        // by CheckGxdw, can still edit if DataEditCheck allows it for this ycfid.
                        // The edit is refused only when both checks fail.
                        if (JImportData.CheckGxdw(Czy.czyid, objZqsc.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, false) == false)
                        {
                            if (this.DataEditCheck(Jbzl.ycfid, true) == false)
                            {
                                strMsg = "非本单位(辖区单位)数据不能修改";
                            }
                        }
                        // Any ledger of this ycfid that is already cl, zg or ja locks the
                        // screening against edits.
                        object obj = DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where ycfid='" + (objZqsc.ycfid ?? String.Empty).Replace("'", "''") + "' and (cl=1 or zg=1 or ja=1)");
                        if (obj != null)
                        {
                            strMsg = "早期高危台帐已管理不能修改";
                        }
                    }
                    if (String.IsNullOrEmpty(strMsg))
                    {
                        if (add)
                        {
                            al.Add(dbll.bSjyqglzqsc.AddSql(objZqsc));
                        }
                        else
                        {
                            al.Add(dbll.bSjyqglzqsc.UpdateSql(objZqsc));
                        }
                        // Runs the ledger statements, if any, and the screening insert or update
                        // as one transaction. If it throws, the catch reports the message and
                        // strCode stays at error.
                        DbHelper.ExecuteSqlTran(al);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";
                        #region 推送伴随孕情
                        // The push runs after the commit, and its exceptions are swallowed, so a
                        // failed push never changes the success already reported.
                        try
                        {
                            if(Jbzl!=null)
                            {
                                if(BWrite==true)
                                {
                                    // The push payload copies the new ledger's address regions,
                                    // levels and risk grade; the source table and gwtzid identify
                                    // the row.
                                    objGwgl obj = new objGwgl();
                                    obj.hkdz_dqid = Jbzl.hkdz_dqid;
                                    obj.jtzz_dqid = Jbzl.jtzz_dqid;
                                    obj.dyb = "sj_yqgl_gwtz";
                                    obj.dybid = objGwtz.gwtzid;
                                    obj.name = objGwtz.gwjb + "(早期高危孕情)";
                                    obj.rgszjb = objGwtz.rgszjb;
                                    obj.rgjb = objGwtz.rgjb;
                                    obj.gljb = objGwtz.gljb;
                                    obj.gwjbmc = objGwtz.gwjb;
                                    // The thread is stored in the shared _tsThread field and is
                                    // not joined, so the response returns without waiting for the
                                    // push.
                                    _tsThread = new Thread(new ParameterizedThreadStart(AppPushGwgl));
                                    _tsThread.Start(obj);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text goes through ReplaceAll into strMsg. strCode keeps the last
                // value set, which is error after the permission check or whatever
                // AppCheckOperator gave.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // This method appends nothing to _json, so the data part is whatever the shared field
            // already holds.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 早期筛查读取
        /// <summary>
        /// Returns one screening with the woman's name, ID number and ycfid. When she is flagged
        /// gwyq, it also returns the newest open ledger's id, score and grade. An unknown scid
        /// still reports success, with an empty mx array.
        /// </summary>
        public string YqglZqscRead()
        {
            try
            {
                StringBuilder sbMx = new StringBuilder();
                StringBuilder sbGwys = new StringBuilder();
                db.sj_yqgl_zqsc objZqsc = dbll.bSjyqglzqsc.GetModel(Context.Request["scid"]);
                if (objZqsc != null)
                {
                    db.sj_yqgl_jbzl Jbzl = dbll.bSjyqgljbzl.GetModel(objZqsc.ycfid);
                    sbMx.Append(JString.ModelToJson("xm", Jbzl.xm));
                    sbMx.Append(JString.ModelToJson("sfz_hm", Jbzl.sfz_hm));
                    sbMx.Append(JString.ModelToJson("ycfid", Jbzl.ycfid));
                    sbMx.Append(JString.ModelToJson("scid", objZqsc.scid));
                    sbMx.Append(JString.ModelToJson("sfgw", objZqsc.sfgw ? "是" : "否", "select", "text"));
                    sbMx.Append(JString.ModelToJson("rq", JString.DefulteValue(objZqsc.rq)));
                    sbMx.Append(JString.ModelToJson("scdw", objZqsc.scdw));
                    sbMx.Append(JString.ModelToJson("scys", objZqsc.scys));
                    sbMx.Append(JString.ModelToJson("mzh", objZqsc.mzh));
                    if (Jbzl.gwyq == true)
                    {
                        // The open ledger (zt=0 and ja=0) with the latest rq is chosen, since
                        // GetSingle takes the first column of the first row.
                        object obj = DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where ycfid='" + Jbzl.ycfid + "' and zt=0 and ja=0 order by rq desc");
                        if (obj != null)
                        {
                            db.sj_yqgl_gwtz objGwtz = dbll.bSjyqglgwtz.GetModel(obj.ToString());
                            if (objGwtz != null)
                            {
                                sbMx.Append(JString.ModelToJson("gwtzid", objGwtz.gwtzid));
                                sbMx.Append(JString.ModelToJson("pfzf", JString.DefulteValue(objGwtz.pfzf)));
                                sbMx.Append(JString.ModelToJson("gwjb", JString.DefulteValue(objGwtz.gwjb)));
                            }
                        }
                    }
                }
                strCode = JString._ok;
                strMsg = "数据获取成功";
                // Output shape is {"mx":[...],"gwys":[...]}. TrimEnd strips any trailing comma so
                // each array and the final data text end cleanly.
                _json.AppendFormat("{{\"mx\":{0},\"gwys\":{1}}},",
                    "[" + sbMx.ToString().TrimEnd(',') + "]",
                    "[" + sbGwys.ToString().TrimEnd(',') + "]");
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 早期筛查删除
        /// <summary>
        /// Removes a screening by setting zt to 1 and stamping who removed it and when; the row
        /// itself stays in the table.
        /// </summary>
        public string YqglScDelete()
        {
            try
            {
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                // The permission check runs with the delete operation; a false result returns its
                // code and message unchanged.
                if (AppCheckOperator("sj_yqgl_sc", "delete", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = String.Empty;

                    db.sj_yqgl_zqsc objZqsc = dbll.bSjyqglzqsc.GetModel(Context.Request["scid"]);
                    if (objZqsc != null)
                    {
                        // Any ledger of this woman that is already cl, zg or ja blocks the
                        // deletion.
                        object obj = DbHelper.GetSingle("select gwtzid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz where ycfid='" + objZqsc.ycfid + "' and (cl=1 or zg=1 or ja=1)");
                        if (obj != null)
                        {
                            strMsg = "早期高危台帐已管理不能修改";
                        }
                        else if (objZqsc.dwid != Czy.dwid)
                        {
                            strMsg = "非本单位数据不能删除";
                        }
                        else
                        {
                            objZqsc.zt = 1;
                            objZqsc.scczyid = Czy.czyid;
                            objZqsc.scrq = DateTime.Now;
                            objZqsc.scczyxm = Czy.xm;
                            // The posted bz is appended to the existing note with no separator.
                            objZqsc.bz = objZqsc.bz + Context.Request["bz"];
                            // Saved with a direct Update call rather than through a SQL list and
                            // transaction.
                            dbll.bSjyqglzqsc.Update(objZqsc);
                            strCode = JString._ok;
                            strMsg = "数据删除成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // Always returns an empty data part.
            return JString.CallBackCode(strCode, strMsg, "data", "");
        } 
        #endregion
        #endregion
        #region 高危台帐
        #region 高危台帐查询
        /// <summary>
        /// Pages through open ledgers joined to their base records, newest base record first, with
        /// optional filters.
        /// </summary>
        public string yqglGwtzSearch()
        {
            try
            {
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 means the first page, giving the range 1 to size. Otherwise,
                // index 20 with size 10 gives _index 21 and _eindex 30.
                if (_index == -1)
                {
                    _eindex = _size; _index = 1;
                }
                else
                {
                    _eindex = _index + _size; _index++;
                }
                StringBuilder sbWhere = new StringBuilder();
                // Only active base records and active ledger rows are listed.
                sbWhere.Append(" and jbzl.zt=0 and gwtz.zt=0 ");
                if (!String.IsNullOrEmpty(Context.Request["gwjb"]))
                {
                    // Literals in this where text are written with doubled quotes, and quotes
                    // inside user values are quadrupled; every added condition must keep the same
                    // doubling.
                    sbWhere.Append(" and gwtz.gwjb =''" + Context.Request["gwjb"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["ja"]))
                {
                    sbWhere.Append(" and gwtz.ja =''" + Context.Request["ja"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["xm"]))
                {
                    sbWhere.Append(" and jbzl.xm like ''%" + Context.Request["xm"].Replace("'", "''''") + "%''");
                }
                if (!String.IsNullOrEmpty(Context.Request["jd"]))
                {
                    sbWhere.Append(" and jbzl.jd =''" + Context.Request["jd"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["gljb"]))
                {
                    // The gljb filter compares gljb when the grade was not set by hand (rgszjb=0)
                    // and rgjb when it was.
                    sbWhere.Append(" and ((gwtz.rgszjb=0 and gwtz.gljb =''" + Context.Request["gljb"].Replace("'", "''''") + "'') or (gwtz.rgszjb=1 and gwtz.rgjb=''" + Context.Request["gljb"].Replace("'", "''''") + "''))");
                }

                string dqlx= Context.Request["dqlx"];
                string dqid = Context.Request["dqid"];
                // dqid gets the same quadrupled quoting before ShorDqid shortens it into a LIKE
                // prefix.
                if (dqid != null)
                    dqid = dqid.Replace("'", "''''");
                // hkdz filters on the registered address, jtzz on the home address, or on either
                // one, and on both. A missing or other dqlx adds no region filter.
                switch (dqlx)
                {
                    case "hkdz":
                        sbWhere.Append(" and jbzl.hkdz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%''");
                        break;
                    case "jtzz":
                        sbWhere.Append(" and jbzl.jtzz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%''");
                        break;
                    case "or":
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%'') or (jbzl.jtzz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%''))");
                        break;
                    case "and":
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%'') and (jbzl.jtzz_dqid like ''" + JGeneral.JString.ShorDqid(dqid) + "%''))");
                        break;
                }

                if (!String.IsNullOrEmpty(Context.Request["rq1"]))
                {
                    sbWhere.Append(" and gwtz.rq >=''" + Context.Request["rq1"].Replace("'", "''''") + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["rq2"]))
                {
                    // rq2 is parsed as a date and moved one day ahead with a strict less-than, so
                    // the whole rq2 day is included; an unparsable value throws into the catch.
                    sbWhere.Append(" and gwtz.rq <''" + Convert.ToDateTime(Context.Request["rq2"]).AddDays(1) + "''");
                }

                // The field list uses the same doubled quoting. gljbmc shows rgjbmc when the grade
                // was set by hand, and _gllx is passed to GetGwyqColor and echoed as gwgllx.
                string fields = " isnull(jbzl.img,''../../images/tx.png'') as img,jbzl.ycfid,gwtz.gwtzid,jbzl.xm,convert(varchar,gwtz.rq,23) as rq,gwtz.gwjb," +
                   "" + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqGwys(gwtz.ycfid) as gwys," +
                   "gwtz.pfzf,case when gwtz.rgszjb=1 then gwtz.rgjbmc else gwtz.gljbmc end as gljbmc,gwtz.zg,gwtz.ja,jbzl.lxdh,gwtz.scyy as jdyy," +
                   "" + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwyqColor(''" + this._gllx + "'',gwtz.ycfid) as gwyq_color,''" + this._gllx + "'' as gwgllx," +
                   "isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc  ";
                string table = JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_jbzl jbzl inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid ";
                // Paged on jbzl.ycfid over the _index and _eindex range, ordered by jbzl.cjrq
                // descending.
                DataSet ds = JDBGeneral.JImportData.JGetDataSet("jbzl.ycfid", table, fields, _index, _eindex, "jbzl.cjrq", "desc", sbWhere.ToString());

                this._json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 高危台帐信息
        /// <summary>
        /// Returns one ledger with its header fields, its four status flags, its factor list shaped
        /// by _gllx and its active follow-ups. An unknown gwtzid leaves strCode, strMsg and _json
        /// as they were on entry.
        /// </summary>
        public string yqglGwtzRead()
        {
            try
            {
                StringBuilder sbMx = new StringBuilder();
                StringBuilder sbGwys = new StringBuilder();
                db.sj_yqgl_gwtz objGwtz = dbll.bSjyqglgwtz.GetModel(Context.Request["gwtzid"]);
                if (objGwtz != null)
                {
                    db.sj_yqgl_jbzl Jbzl = dbll.bSjyqgljbzl.GetModel(objGwtz.ycfid);
                    sbMx.Append(JString.ModelToJson("xm", Jbzl.xm));
                    sbMx.Append(JString.ModelToJson("gwtzid", objGwtz.gwtzid));
                    sbMx.Append(JString.ModelToJson("ycfid", objGwtz.ycfid));
                    sbMx.Append(JString.ModelToJson("jdyy", objGwtz.scyy));
                    sbMx.Append(JString.ModelToJson("lxdh", Jbzl.lxdh));
                    sbMx.Append(JString.ModelToJson("rq",JString.DefulteValue(objGwtz.rq)));
                    sbMx.Append(JString.ModelToJson("zfcs", JString.DefulteValue(objGwtz.zfcs)));
                    sbMx.Append(JString.ModelToJson("pfzf", JString.DefulteValue(objGwtz.pfzf)));
                    sbMx.Append(JString.ModelToJson("gwjb", JString.DefulteValue(objGwtz.gwjb)));
                    sbMx.Append(JString.ModelToJson("yz", JString.DefulteValue(objGwtz.yz)));

                    // The grade name shown is rgjbmc when the grade was set by hand and gljbmc
                    // otherwise.
                    if (objGwtz.rgszjb)
                    {
                        sbMx.Append(JString.ModelToJson("gljbmc", JString.DefulteValue(objGwtz.rgjbmc)));
                    }
                    else
                    {
                        sbMx.Append(JString.ModelToJson("gljbmc", JString.DefulteValue(objGwtz.gljbmc)));
                    }

                    // These four flags end up in the gwzt array of the output, while the factor
                    // list becomes gwys.
                    sbGwys.Append(JString.ModelToJson("rgszjb", objGwtz.rgszjb, "radio"));
                    sbGwys.Append(JString.ModelToJson("cl", objGwtz.cl, "radio"));
                    sbGwys.Append(JString.ModelToJson("ja", objGwtz.ja, "radio"));
                    sbGwys.Append(JString.ModelToJson("zg", objGwtz.zg, "radio"));

                    StringBuilder sbGwysList = new StringBuilder();
                    StringBuilder sbZf = new StringBuilder();
                    string sql = string.Empty;
                    DataTable dt = new DataTable();
                    // For fsfj, the batch returns two tables. The first holds top-level factors
                    // (zx=0, hc=0). The second holds parent factors (hc=1), which are not listed
                    // themselves and only drive the child query below.
                    if(_gllx=="fsfj")
                    {
                        sql = "select gwys.gwysid,gwys.gwtzid,gwys.lb1,gwys.lb2,gwys.gwys,gwys.jb,gwys.pf,gwys.zg," +
                            "fsfj.ys,fsfj.ys_font,fsfj.dm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj " +
                            "on gwys.ysid=fsfj.dm where gwys.gwtzid='" + objGwtz.gwtzid + "' and gwys.zt=0 and fsfj.zt=0 and fsfj.yz=1 and fsfj.zx=0 and fsfj.hc=0;";

                        sql = sql + "select gwys.gwysid,gwys.gwtzid,gwys.lb1,gwys.lb2,gwys.gwys,gwys.jb,gwys.pf,gwys.zg,"+
                            "fsfj.ys,fsfj.ys_font,fsfj.dm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj " +
                            "on gwys.ysid=fsfj.dm where gwys.gwtzid='" + objGwtz.gwtzid + "' and gwys.zt=0 and fsfj.zt=0 and fsfj.yz=1 and fsfj.zx=0 and fsfj.hc=1";

                        DataSet dsfj = JDBGeneral.DbHelper.Query(sql);
                        dsfj.Dispose();
                        if (dsfj.Tables[0].Rows.Count > 0)
                        {
                            sbGwysList.Append(JString.DataTableToJson(dsfj.Tables[0]) + ",");
                        }

                        // Each child factor (zx=1, dm_f equal to the parent's dm) is listed with
                        // the parent's gwys in parentheses in front. For example, parent "A" and
                        // child "B" give "(A)B".
                        foreach (DataRow dr in dsfj.Tables[1].Rows)
                        {
                            string gwysfj = "(" + dr["gwys"] + ")";
                            dt = JDBGeneral.DbHelper.Query("select gwys.gwysid,gwys.gwtzid,gwys.lb1,gwys.lb2,'" + gwysfj.Replace("'", "''") + "'+gwys.gwys as gwys,gwys.jb,gwys.pf,gwys.zg," +
                            "fsfj.ys,fsfj.ys_font,fsfj.dm from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj " +
                            "on gwys.ysid=fsfj.dm where gwys.gwtzid='" + objGwtz.gwtzid + "' and gwys.zt=0 and fsfj.zt=0 and fsfj.yz=1 and fsfj.zx=1 and fsfj.hc=0 and fsfj.dm_f='" + dr["dm"].ToString().Replace("'", "''") + "'").Tables[0];
                            if (dt.Rows.Count > 0)
                            {
                                // Each non-empty table's JSON is followed by a comma, and the
                                // final TrimEnd removes the last one.
                                sbGwysList.Append(JString.DataTableToJson(dt) + ",");
                            }
                        }
                    }
                    else if (_gllx == "fs")
                    {
                        // For fs, the fsgl code table supplies ys, and the font is always black.
                        sql = "select gwys.gwysid,gwys.gwtzid,gwys.lb1,gwys.lb2,gwys.gwys,gwys.jb,gwys.pf,gwys.zg," +
                            "fsgl.ys,'black' as ys_font from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsgl fsgl " +
                            "on gwys.ysid=fsgl.dm where gwys.gwtzid='" + objGwtz.gwtzid + "' and gwys.zt=0 and fsgl.zt=0;";
                        dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                        sbGwysList.Append(JString.DataTableToJson(dt));
                    }
                    else
                    {
                        // Any other _gllx joins no code table, giving an empty ys and a black
                        // font.
                        sql = "select gwys.gwysid,gwys.gwtzid,gwys.lb1,gwys.lb2,gwys.gwys,gwys.jb,gwys.pf,gwys.zg," +
                            "'' as ys,'black' as ys_font from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys where gwtzid='" + objGwtz.gwtzid + "' and zt=0;";
                        dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                        sbGwysList.Append(JString.DataTableToJson(dt));
                    }


                    // Follow-ups are the ledger's active rows in sj_yqgl_gwtz_zf.
                    sql = "select zfid,yz,CONVERT(varchar,rq,23) as rq,gljbmc,zffs,gwzg,zfyy,zfys from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_zf where gwtzid='" + objGwtz.gwtzid + "' and zt=0;";
                    dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                    sbZf.Append(JString.DataTableToJson(dt));
                    dt.Dispose();
                    // Output shape is {"gwtz":[...],"gwys":[...],"zf":[...],"gwzt":[...]}, with a
                    // trailing comma that the return's TrimEnd removes.
                    _json.AppendFormat("{{\"gwtz\":{0},\"gwys\":{1},\"zf\":{2},\"gwzt\":{3}}},",
                        "[" + sbMx.ToString().TrimEnd(',') + "]",
                        "[" + sbGwysList.ToString().TrimEnd(',') + "]",
                        "[" + sbZf.ToString().TrimEnd(',') + "]",
                        "[" + sbGwys.ToString().TrimEnd(',') + "]");
                    strCode = JString._ok;
                    strMsg = "数据获取成功";
                }


            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        } 
        #endregion
        #endregion
    }
}

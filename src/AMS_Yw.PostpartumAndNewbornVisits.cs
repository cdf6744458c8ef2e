/*
 * Serves mobile app requests for mother and child postpartum visit records. It reads one mother's
 * visit record as JSON, soft-deletes such a record along with linked notice and archive rows,
 * lists child visit rows with paging and filters, and adds or updates a child visit. The four
 * handlers share state from the rest of the class: the `_json` buffer, the `strCode` and `strMsg`
 * result pair, the paging fields, the current operator `Czy` and the request `Context`. Writing
 * handlers queue their SQL statements in an `ArrayList` and run them in one `ExecuteSqlTran` call
 * at the end. Exceptions are caught into `strMsg`, and each handler returns the callback string
 * built from `strCode`, `strMsg` and any data.
 */
using System;
using System.Web;
using System.Data;
using JDBGeneral;
using System.Text;
using JGeneral;
using System.Collections;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Linq;
using db;
using System.Security.Cryptography;
namespace AppMobile
{
    public partial class AMS_Yw
    {
        /// <summary>
        /// Loads the mother's visit record named by the `sjid` request value and appends one JSON
        /// fragment per field to `_json`. It then adds the id of that mother's newest active
        /// `sj_ycf_gwycf` row when one exists. The response wraps the fragments in square brackets
        /// after trailing commas are trimmed.
        /// </summary>
        public string CffsRead()
        {
            try
            {
                // `GetModel` can yield null. The null check below then skips every fragment, so
                // the data array stays empty.
                db.sj_ycf_chfs_cffs m = dbll.bSjycfchfscffs.GetModel(Context.Request["sjid"]);
                if (m != null)
                {
                    // The first group of fields goes through `DefulteValue` with kind "text". The
                    // remaining fields are passed raw with kind "select" and a "text" display.
                    _json.Append(JString.ModelToJson("sjid", m.sjid, "text", ""));
                    _json.Append(JString.ModelToJson("ycfid", JString.DefulteValue(m.ycfid), "text", ""));
                    _json.Append(JString.ModelToJson("fsrq", JString.DefulteValue(m.fsrq), "text", ""));
                    _json.Append(JString.ModelToJson("tw", JString.DefulteValue(m.tw), "text", ""));
                    _json.Append(JString.ModelToJson("xy1", JString.DefulteValue(m.xy1), "text", ""));
                    _json.Append(JString.ModelToJson("xy2", JString.DefulteValue(m.xy2), "text", ""));
                    _json.Append(JString.ModelToJson("rt", m.rt, "select", "text"));
                    _json.Append(JString.ModelToJson("rz", m.rz, "select", "text"));
                    _json.Append(JString.ModelToJson("hysk", m.hysk, "select", "text"));
                    _json.Append(JString.ModelToJson("fbsk", m.fbsk, "select", "text"));
                    _json.Append(JString.ModelToJson("gjsk", m.gjsk, "select", "text"));
                    _json.Append(JString.ModelToJson("els", m.els, "select", "text"));
                    _json.Append(JString.ModelToJson("ell", m.ell, "select", "text"));
                    _json.Append(JString.ModelToJson("elx", m.elx, "select", "text"));
                    //查询最新的孕妇访视数据
                    object sjid = DbHelper.GetSingle("select top 1 gwycfid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf where zt=0 and ycfid='" + m.ycfid + "' order by jdrq desc");
                    // The `gwycfid` key is emitted only when a matching row exists, so clients
                    // must treat it as optional.
                    if (sjid != null)
                    {
                        _json.Append(JString.ModelToJson("gwycfid", sjid, "text", ""));
                    }
                }
                // The success code is set even when no record was found, which yields an ok
                // response with an empty array.
                strCode = JString._ok;
                strMsg = "数据获取成功";

            }
            catch (Exception err)
            {
                // `strCode` is left as it was before the exception, so the caller sees the error
                // text with whatever code was already set.
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        //删除产后访视
        public string CffsDelete()
        {
            try
            {
                // Every change below is a soft delete: `zt` is set to 1 and the deleting operator
                // and time are stamped. All updates are queued here and only run together at
                // `ExecuteSqlTran`.
                ArrayList alSql = new ArrayList();
                db.sj_ycf_chfs_cffs m = dbll.bSjycfchfscffs.GetModel(Context.Request["sjid"]);
                if (m != null)
                {
                    // The mother's base record supplies the closed flag `ja` checked below.
                    db.sj_ycf_jbzl jbzl = dbll.bSjycfjbzl.GetModel(m.ycfid);
                    // The unit check runs first, so a record from another unit is refused before
                    // the closed flag is looked at. Either refusal leaves `alSql` unexecuted.
                    if (m.dwid != Czy.dwid)
                    {
                        strMsg = "非单位数据不能删除";
                    }
                    else if (jbzl.ja)
                    {
                        strMsg = "已结案数据不能删除";
                    }
                    else
                    {
                        // Setting `zt` to 1 hides the row from the queries in this class, which
                        // filter on `zt=0`.
                        m.zt = 1;
                        m.scczyid = Czy.czyid;
                        m.scczyxm = Czy.xm;
                        m.scrq = System.DateTime.Now;
                        alSql.Add(dbll.bSjycfchfscffs.UpdateSql(m));

                        //关联删除预约日志
                        object tzid = JDBGeneral.DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where dyb='sj_ycf_chfs_cffs' and dybid='" + m.sjid + "'");
                        // The notice linked to this record through `dyb` and `dybid` is found
                        // first.
                        if (tzid != null)
                        {
                            db.sj_ycf_yytz yytz = dbll.bSjycfyytz.GetModel(tzid.ToString());
                            if (yytz != null)
                            {
                                // Only a notice with `yd` still false is soft-deleted. A notice
                                // already marked as attended is kept as history.
                                if (yytz.yd == false)
                                {
                                    yytz.zt = 1;
                                    yytz.scczyid = Czy.czyid;
                                    yytz.scczyxm = Czy.xm;
                                    yytz.scrq = System.DateTime.Now;
                                    alSql.Add(dbll.bSjycfyytz.UpdateSql(yytz));
                                }
                            }
                        }
                        // The matching archive row must be active (`zt=0`, `sd=0`), belong to the
                        // same `ycfid`, and have `rq` equal to this record's visit date. It is
                        // soft-deleted along with the record.
                        tzid = JDBGeneral.DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseJkda + ".dbo.sj_jkda_ycf_chfs where zt=0 and sd=0 and ycfid='" + m.ycfid + "' and rq='" + m.fsrq + "'");
                        if (tzid != null)
                        {
                            db.sj_jkda_ycf_chfs jkda = dbll.bSjjkdaycfchfs.GetModel(tzid.ToString());
                            if (jkda != null)
                            {
                                jkda.zt = 1;
                                jkda.scczyid = Czy.czyid;
                                jkda.scczyxm = Czy.xm;
                                jkda.scrq = System.DateTime.Now;
                                alSql.Add(dbll.bSjjkdaycfchfs.UpdateSql(jkda));
                            }
                        }
                        // The record, the notice and the archive row are submitted in one call, so
                        // they are written as a single batch.
                        JDBGeneral.DbHelper.ExecuteSqlTran(alSql);
                        strCode = JString._ok;
                        strMsg = "数据删除成功";
                    }
                }
                else
                {
                    // `strCode` is not changed here, so it keeps its earlier value.
                    strMsg = "没有找到对应的产后方式数据";
                }
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }

            return JString.CallBackCode(strCode, strMsg, "data", "");
        }
        /// <summary>
        /// Returns one page of child visit rows. The query joins region, unit, visit, child and
        /// mother tables, applies filters from request values, and orders by visit date descending.
        /// </summary>
        public string EtfsGrid()
        {
            try
            {
                if (!string.IsNullOrEmpty(Context.Request["size"])) _size = Convert.ToInt32(Context.Request["size"]);
                if (!string.IsNullOrEmpty(Context.Request["index"])) _index = Convert.ToInt32(Context.Request["index"]);
                // Converts the client's offset into a row window. An index of -1 or 0 with size 10
                // gives rows 1 to 10. An index of 10 with size 10 gives `_index` 11 and `_eindex`
                // 20.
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
                StringBuilder sbSql = new StringBuilder();
                // Every filter starts with " and" so it can be appended after the base condition.
                // Quotes are written doubled, and each quote in a request value becomes four, to
                // match the quoting level of the surrounding text.
                sbSql.Append(" and jbzl.zt=0  and chfs.zt=0 and xse.zt=0 and dwdm.zt=0 and xzdq.zt=0");
                if (!string.IsNullOrEmpty(Context.Request["ja"])) sbSql.Append(" and jbzl.ja =''" + Context.Request["ja"].Replace("'", "''''") + "''");
                if (!string.IsNullOrEmpty(Context.Request["xm"])) sbSql.Append(" and xse.xm like ''%" + Context.Request["xm"].Replace("'", "''''") + "%''");
                if (!string.IsNullOrEmpty(Context.Request["mq_xm"])) sbSql.Append(" and jbzl.xm like ''%" + Context.Request["mq_xm"].Replace("'", "''''") + "%''");
                if (!string.IsNullOrEmpty(Context.Request["sfz_hm"])) sbSql.Append(" and jbzl.sfz_hm =''" + Context.Request["sfz_hm"].Replace("'", "''''") + "''");
                if (!string.IsNullOrEmpty(Context.Request["ycfbh"])) sbSql.Append(" and jbzl.ycfbh =''" + Context.Request["ycfbh"].Replace("'", "''''") + "''");
                string dqlx = Context.Request["dqlx"];
                // The default area comes from the operator's level and area. A requested `dqid`
                // replaces it only when `InOwnArea` accepts it.
                string dqid = JString.GetDqid_xq(Czy.czyjb, Czy.dqid); ;
                if (InOwnArea(Context.Request["dqid"], dqid)) dqid = Context.Request["dqid"].Replace("'", "''''");
                //如果需要进行区域检索
                switch (dqlx)
                {
                    case "hkdz": sbSql.Append(" and xse.hkdz_dqid like ''" + JString.ShorDqid(dqid) + "%''"); break;
                    case "jtzz": sbSql.Append(" and xse.jtzz_dqid like ''" + JString.ShorDqid(dqid) + "%''"); break;
                    case "fsdd": sbSql.Append(" and xzdq.dqid like ''" + JString.ShorDqid(dqid) + "%''"); break;
                    case "or": sbSql.Append(" and ((xse.hkdz_dqid like ''" + JString.ShorDqid(dqid) + "%'') or (xse.jtzz_dqid like ''" + JString.ShorDqid(dqid) + "%'') or (xzdq.dqid like ''" + JString.ShorDqid(dqid) + "%''))");break;
                    case "and": sbSql.Append(" and ((xse.hkdz_dqid like ''" + JString.ShorDqid(dqid) + "%'') and (xse.jtzz_dqid like ''" + JString.ShorDqid(dqid) + "%'') and (xzdq.dqid like ''" + JString.ShorDqid(dqid) + "%''))");break;
                }
                if (!string.IsNullOrEmpty(Context.Request["dwid"])) sbSql.Append(" and chfs.dwid =''" + Context.Request["dwid"].Replace("'", "''''") + "''");
                if (!string.IsNullOrEmpty(Context.Request["fsys"])) sbSql.Append(" and chfs.fsys =''" + Context.Request["fsys"].Replace("'", "''''") + "''");
                if (!string.IsNullOrEmpty(Context.Request["fsrq1"])) sbSql.Append(" and chfs.fsrq >=''" + Context.Request["fsrq1"].Replace("'", "''''") + "''");
                // The upper bound is exclusive and moved one day later, so visits at any time on
                // the end date are included.
                if (!string.IsNullOrEmpty(Context.Request["fsrq2"])) sbSql.Append(" and chfs.fsrq <''" + Convert.ToDateTime(Context.Request["fsrq2"]).AddDays(1) + "''");
                // `csts` values above 50 are shown as 56. The visit label uses `fscs`, or 1 when
                // it is null. `img` falls back to a default image path when `bz` is null.
                string fields = " chfs.sjid,xse.etid,ISNULL(jbzl.bz,''../../images/tx.png'') as img,xse.xm,xse.ts,case when chfs.csts>50 then 56 else chfs.csts end as csts,jbzl.xm as mq_xm,''第''+isnull(convert(varchar,chfs.fscs),''1'')+''次产后访视'' as fsc,jbzl.ja,xse.cfts,chfs.fsyy,chfs.fsys,convert(varchar,chfs.fsrq,23) as fsrq ";

                // All joins are inner joins, so a visit missing its unit, region, child or mother
                // row does not appear in the list.
                string tables = DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq " +
                    " inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on xzdq.dqid=dwdm.dqid " +
                    "inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_xse_chfs chfs " +
                    "on dwdm.dwid=chfs.dwid " +
                    "inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse " +
                    "on xse.etid=chfs.etid " +
                    "inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl " +
                    "on xse.ycfid=jbzl.ycfid ";


                // Rows are keyed on `chfs.sjid`, sorted by `fsrq` descending, and limited to the
                // `_index` to `_eindex` window.
                DataSet ds = JImportData.JGetDataSet("chfs.sjid", tables, fields, _index, _eindex, "chfs.fsrq", "desc", sbSql.ToString());


                _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                // The literal "200" is used here, while the other handlers use `JString._ok`.
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }

            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));

        }
        //保存产后访视
        public string EtfsSave()
        {
            try
            {
                // Statements for the visit, the archive row, the notice, the previous notice and
                // the death details are queued here. They run only if validation passes at the
                // end; otherwise nothing is written.
                ArrayList alSql = new ArrayList();
                bool isadd = true;
                db.sj_xse_chfs chfs = new sj_xse_chfs();
                db.sj_et_xse ycfse = new sj_et_xse();
                db.sj_et_xse_jbqk ycfse_jbqk = new sj_et_xse_jbqk();
                db.sj_jkda_et_jtfs jkda_jtfs = new sj_jkda_et_jtfs();
                db.sj_etbj_yytz etyytz = new sj_etbj_yytz();
                // A non-empty `sjid` means an existing visit is being edited. Otherwise a new one
                // is created.
                if (!string.IsNullOrEmpty(Context.Request["sjid"])) isadd = false;

                // If `AppCheckOperator` refuses, its own code and message are returned. After it
                // passes, the code is reset to error so that any exit before the final commit
                // reports failure.
                if (AppCheckOperator("sj_ycf_chfs", JString.boolToCzfs(isadd), out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    if (isadd)
                    {
                        // A new visit gets an id generated for the operator's unit, and its child
                        // comes from the request's `etid`.
                        chfs.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        chfs.etid = Context.Request["etid"];
                        chfs.zt = 0;
                        chfs.dwid = Czy.dwid;
                        chfs.bbh = System.DateTime.Now;
                        chfs.cjrq = System.DateTime.Now;
                        chfs.cjczyxm = Czy.xm;
                        chfs.cjczyid = Czy.czyid;
                        chfs.cjjqid = "app";
                    }
                    else
                    {
                        // On edit, `etid` comes from the stored visit, so the request's `etid` is
                        // not used.
                        chfs = dbll.bSjxsechfs.GetModel(Context.Request["sjid"]);
                        chfs.gxczyxm = Czy.xm;
                        chfs.gxrq = System.DateTime.Now;
                    }

                    // The child and its base-info row are both loaded from the visit's `etid`.
                    ycfse = dbll.bSjetxse.GetModel(chfs.etid);
                    ycfse_jbqk = dbll.bSjetxsejbqk.GetModel(ycfse.etid);

                    // The visit date defaults to today's date string when the request gives none.
                    string fsrq = System.DateTime.Now.ToString("yyyy-MM-dd");
                    if (!string.IsNullOrEmpty(Context.Request["fsrq"]))
                    {
                        fsrq = Context.Request["fsrq"];
                    }
                    bool isaddjkda = false;
                    // The archive row is matched by child, visit date and `grid`. If found it is
                    // updated, otherwise a new row is built and `isaddjkda` records that it must
                    // be inserted.
                    object jkdaid = DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseJkda + ".dbo.sj_jkda_et_jtfs where etid='" + ycfse.etid + "' and fsrq='" + fsrq.Replace("'", "''") + "' and grid='" + ycfse.grid + "'");
                    if (jkdaid != null)
                    {
                        jkda_jtfs = dbll.bSjjkdaetjtfs.GetModel(jkdaid.ToString());
                        jkda_jtfs.gxczyxm = Czy.xm;
                        jkda_jtfs.gxrq = System.DateTime.Now;
                        jkda_jtfs.last_modified = System.DateTime.Now;
                    }
                    else
                    {
                        isaddjkda = true;
                        jkda_jtfs.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        jkda_jtfs.grid = ycfse.grid;
                        jkda_jtfs.etid = ycfse.etid;
                        jkda_jtfs.zt = 0;
                        jkda_jtfs.dwid = Czy.dwid;
                        jkda_jtfs.bbh = System.DateTime.Now;
                        jkda_jtfs.cjrq = System.DateTime.Now;
                        jkda_jtfs.cjczyxm = Czy.xm;
                        jkda_jtfs.jqid = "app";
                        jkda_jtfs.sy_ysc = false;
                        jkda_jtfs.last_modified = System.DateTime.Now;
                    }

                    // The `sy` record is only used later to compute `zlwzl` for the archive row.
                    db.sj_jkda_et_dasy sy = dbll.bSjjkdaetdasy.GetModel(ycfse.etid);
                    chfs.last_modified = System.DateTime.Now;
                    chfs.jqid = "app";
                    if (isadd)
                    {
                        // The count has no `zt` filter, so soft-deleted visits are counted too. A
                        // child with two earlier visits gets `fscs` 3.
                        object max_cs = JDBGeneral.DbHelper.GetSingle("select count(*) from " + DbHelper._DataBaseEtbj + ".dbo.sj_xse_chfs where etid='" + chfs.etid + "'");
                        if (max_cs != null)
                        {
                            int max = Convert.ToInt32(max_cs);
                            max++;
                            chfs.fscs = max;
                        }
                        else
                        {
                            chfs.fscs = 1;
                        }
                    }

                    //产后访视基础数据
                    ChfsEtfsWriteModel(chfs, jkda_jtfs, ycfse);
                    //写预约通知
                    object tzid = JDBGeneral.DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_yytz where zt=0 and lb in ('sj_xse_chfs','sj_ycf_chfs_etfs') and dyb in ('sj_xse_chfs','sj_ycf_chfs_etfs') and dybid='" + chfs.sjid + "' and etid='" + chfs.etid + "'");
                    // The lookup above finds an active notice for this visit under either table
                    // name. `a_tz` then picks insert or update. The notice fields below are copied
                    // from `chfs` after `ChfsEtfsWriteModel` has filled it, so that call must come
                    // first.
                    bool a_tz = true;
                    if (tzid != null)
                    {
                        etyytz = dbll.bSjetbjyytz.GetModel(tzid.ToString());
                        etyytz.gxczyxm = Czy.xm;
                        etyytz.gxrq = System.DateTime.Now;
                        a_tz = false;
                    }
                    else
                    {
                        // A new notice stores "sj_ycf_chfs_etfs" in both `lb` and `dyb`. That
                        // value is in the lookup's lists, so the next save of this visit updates
                        // the same notice.
                        etyytz.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        etyytz.etid = chfs.etid;
                        etyytz.lb = "sj_ycf_chfs_etfs";
                        etyytz.lbmc = "儿童产后访视";
                        etyytz.dyb = "sj_ycf_chfs_etfs";
                        etyytz.dybid = chfs.sjid;
                        etyytz.zt = 0;
                        etyytz.dwid = Czy.dwid;
                        etyytz.bbh = System.DateTime.Now;
                        etyytz.cjrq = System.DateTime.Now;
                        etyytz.cjczyid = Czy.czyid;
                        etyytz.cjczyxm = Czy.xm;
                        etyytz.cjjqid = "app";
                        etyytz.jqid = "app";
                        etyytz.last_modified = System.DateTime.Now;
                        etyytz.tb_ysc = true;
                        etyytz.sctx = "00000";
                        a_tz = true;
                    }
                    // These fields are overwritten on both the insert and update paths, so the
                    // notice always mirrors the latest visit data.
                    etyytz.jcrq = chfs.fsrq;
                    etyytz.jcdwid = chfs.fsyyid;
                    etyytz.jcdwmc = chfs.fsyy;
                    etyytz.jcys = chfs.fsys;
                    etyytz.yyrq = chfs.yyrq;
                    etyytz.yyrq_xqi = chfs.yy_xqi;
                    // The unit id comes straight from the request, while the unit name comes from
                    // the visit's `yy_dd`.
                    etyytz.yydwid = Context.Request["yy_dd"];
                    etyytz.yyfz = "1";
                    etyytz.yydwmc = chfs.yy_dd;
                    etyytz.yyys = chfs.yy_ys;
                    etyytz.xm = ycfse.xm;
                    etyytz.lxdh = ycfse.lxdh;
                    // The notice text joins the child's name, the appointment date, the unit, the
                    // notice type and the appointment doctor.
                    etyytz.tzlr = ycfse.xm + "您好,请您于" + etyytz.yyrq + "前往" + etyytz.yydwmc + "进行" + etyytz.lbmc + ",您的预约医生为" + etyytz.yyys;
                    if (a_tz)
                    {
                        alSql.Add(dbll.bSjetbjyytz.AddSql(etyytz));
                    }
                    else
                    {
                        alSql.Add(dbll.bSjetbjyytz.UpdateSql(etyytz));
                    }
                    //写预约通知结束
                    //开始注销预约(首先查找本次访视产后序次是否存在，如果存在则找出该访视序次如果没有登记再找出那些产后访视序次小于该次产后访视序次没有登记也没有预约的给于登记）
                    int last_count = 1;
                    // Both branches compute the same value: the previous visit number. For `fscs`
                    // 3 the code looks for visit 2. A first visit looks for visit 0.
                    if (isadd)
                    {
                        //如果是新增直接取当前序次减去一次
                        last_count = chfs.fscs - 1;
                    }
                    else
                    {
                        last_count = chfs.fscs - 1;
                    }
                    
                    // If an active previous visit exists, its newest active notice is marked as
                    // attended by this visit.
                    object lastfs = JDBGeneral.DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseEtbj + ".dbo.sj_xse_chfs where zt=0 and etid='" + chfs.etid + "' and fscs='" + last_count + "'");
                    if (lastfs != null)
                    {
                        object tzsj = DbHelper.GetSingle("select top 1 sjid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_yytz where dyb in ('sj_xse_chfs','sj_ycf_chfs_etfs') and dybid='" + lastfs.ToString() + "' and etid='" + chfs.etid + "' and zt=0");
                        if (tzsj != null)
                        {
                            db.sj_etbj_yytz tz = dbll.bSjetbjyytz.GetModel(tzsj.ToString());
                            if (tz != null)
                            {
                                tz.yd = true;
                                // `Compare` returns -1 only when the appointment date is earlier
                                // than the visit date. A visit on or before the appointment date
                                // therefore sets `yd_yyqn` true. An appointment on day 10 and a
                                // visit on day 8 gives true.
                                if (DateTime.Compare(tz.yyrq, chfs.fsrq) > -1)
                                {
                                    tz.yd_yyqn = true;
                                }
                                else
                                {
                                    tz.yd_yyqn = false;
                                }
                                tz.yd_ddsj = chfs.fsrq;
                                tz.yd_dwid = chfs.fsyyid;
                                tz.yd_dwmc = chfs.fsyy;
                                tz.yd_dyb = "sj_xse_chfs";
                                tz.yd_dybid = chfs.sjid;
                                // `yd_yydw` records whether this visit's unit is the unit the
                                // appointment was made with.
                                if (chfs.dwid == tz.yydwid)
                                {
                                    tz.yd_yydw = true;
                                }
                                else
                                {
                                    tz.yd_yydw = false;
                                }
                                alSql.Add(dbll.bSjetbjyytz.UpdateSql(tz));
                            }
                        }

                    }
                    //开始写死亡片情况
                    if (chfs.xsesw)
                    {
                        // When the visit records a death, the child's base info is updated.
                        // `xsesw_7t` is true when now is at least seven days after the visit date.
                        // A visit on day 1 saved on day 9 gives true.
                        ycfse_jbqk.xsesw = true;
                        if (!(System.DateTime.Compare(System.DateTime.Now, chfs.fsrq.AddDays(7)) < 0))
                        {
                            ycfse_jbqk.xsesw_7t = true;
                        }
                        else
                        {
                            ycfse_jbqk.xsesw_7t = false;
                        }
                        ycfse_jbqk.xsesw_swdd = chfs.xsesw_dd;
                        ycfse_jbqk.xsesw_swsj = chfs.xsesw_sj;
                        ycfse_jbqk.xsesw_yy = chfs.xsesw_yy;
                        alSql.Add(dbll.bSjetxsejbqk.UpdateSql(ycfse_jbqk));
                    }

                    //开始进行关键数据校验
                    strMsg = ChfsEtfsVal(chfs, isadd);
                    // `ChfsEtfsVal` returns an empty string when the visit is valid. Otherwise its
                    // message is returned with the error code, and every statement queued above,
                    // including notice and death updates, is dropped.
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        if (isadd)
                        {
                            alSql.Add(dbll.bSjxsechfs.AddSql(chfs));
                        }
                        else
                        {
                            alSql.Add(dbll.bSjxsechfs.UpdateSql(chfs));
                        }
                        // `zlwzl` is recomputed from the archive row and `sy` before the row is
                        // saved.
                        jkda_jtfs.zlwzl = dbll.bSjjkdaetjtfs.GetZlwzl(jkda_jtfs, sy);
                        if (isaddjkda)
                        {
                            alSql.Add(dbll.bSjjkdaetjtfs.AddSql(jkda_jtfs));
                        }
                        else
                        {
                            alSql.Add(dbll.bSjjkdaetjtfs.UpdateSql(jkda_jtfs));
                        }
                        // The visit, archive, notice and death statements are submitted together
                        // in one call.
                        DbHelper.ExecuteSqlTran(alSql);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";
                    }
                }
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            // `CallBackCode` returns no data. The client only receives the code and the message.
            return JString.CallBackCode(strCode, strMsg, "data", "");
        }
    }
}

/*
 * Handles triage records and follow-up visits for high-risk pregnancy cases on a mobile endpoint:
 * saving and soft-deleting triage records, searching follow-ups page by page, reading one for a
 * form, and saving and soft-deleting follow-ups. Each action reads its input from Context.Request.
 * Every action except search and read first passes AppCheckOperator. The writes collect SQL
 * statements in an ArrayList and hand them to DbHelper.ExecuteSqlTran only if strMsg is still
 * empty after validation. Results go back through the shared strCode, strMsg and _json fields into
 * JString.CallBackCode. Saves derive the pregnancy age through GetYz and keep the parent case's
 * visit counters (fzcs, sfcs) in step.
 */
using AppPublic;
using db;
using dbll;
using eroStandComm;
using JDBGeneral;
using JGeneral;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        /// <summary>
        /// 孕产妇高危分诊记录保存
        /// </summary>
        /// <returns></returns>
        public string gwycfFzSave()
        {
            // Any exception, including a failed date or number conversion, ends in the catch
            // below. Its message becomes strMsg, and strCode keeps whatever value it had when the
            // exception was thrown.
            try
            {
                bool isAdd = true;
                // A non-empty sjid means an existing triage record is being edited. Without one, a
                // new record is created.
                if (!string.IsNullOrEmpty(Context.Request["sjid"]))
                {
                    isAdd = false;
                }
                ArrayList SqlArray = new ArrayList();
                // When the permission check fails, strCode and strMsg keep the values it wrote,
                // and those values are returned unchanged.
                if (this.AppCheckOperator("sj_ycf_gwycf_fz", JString.boolToCzfs(isAdd), out strCode, out strMsg))
                {
                    // strCode is preset to the error code and only becomes ok after the statements
                    // have run. Every early exit therefore reports an error.
                    strCode = JString._error;
                    strMsg = "";
                    // The case header is loaded from the request's ycfid. Its ycfid and mcyj feed
                    // the new record and the age calculation, so a missing header throws and is
                    // caught.
                    sj_ycf_jbzl jbzl = bSjycfjbzl.GetModel(Context.Request["ycfid"]);
                    sj_ycf_gwycf_fz gwRg = new sj_ycf_gwycf_fz();
                    if (isAdd)
                    {
                        // Only a new record gets a generated id, the parent gwycfid from the
                        // request, zt 0 and creation stamps. An edit keeps all of these from the
                        // stored row.
                        gwRg.sjid = JImportData.GetTableid(Czy.dwid);
                        gwRg.ycfid = jbzl.ycfid;
                        gwRg.gwycfid = Context.Request["gwycfid"];
                        gwRg.zt = (byte)0;
                        gwRg.cjrq = System.DateTime.Now;
                        gwRg.cjczyxm = Czy.xm;
                    }
                    else
                    {
                        gwRg = bSjycfgwycffz.GetModel(Context.Request["sjid"]);
                    }
                    //基本信息
                    gwRg.rq = string.IsNullOrEmpty(Context.Request["rq"]) ? DateTime.Now : Convert.ToDateTime(Context.Request["rq"]);
                    gwRg.sjmc = Context.Request["sjmc"];
                    string yz = string.Empty;
                    int yz2 = 0;
                    string yzlx = "周";
                    // With a delivery record, the age is measured from fmrq. Otherwise it is
                    // measured from jbzl.mcyj, in weeks. In both cases GetYz returns the text form
                    // in yz and the number in yz2.
                    sj_ycf_ck_fmjl model = bSjycfckfmjl.GetModelByYcfid(jbzl.ycfid);
                    if (model != null)
                    {
                        yzlx = "天";
                        GetYz(model.fmrq, gwRg.rq, yzlx, out yz, out yz2);
                    }
                    else
                    {
                        GetYz(jbzl.mcyj, gwRg.rq, yzlx, out yz, out yz2);
                    }
                    // Convert.ToByte throws OverflowException when yz2 is outside 0..255. The
                    // catch turns that into the returned message.
                    gwRg.yz2 = Convert.ToByte(yz2);
                    gwRg.yz = yz;
                    // When a delivery record exists, the age is counted in days since delivery,
                    // and the record is marked postpartum.
                    if (yzlx == "天")
                    {
                        if (gwRg.yz2 > 42)
                        {
                            gwRg.sjlb = "产后";
                        }
                        else
                        {
                            gwRg.sjlb = "产后";
                        }
                    }
                    else
                    {
                        // Weeks map to a stage: below 13, 13 to 28, 29 to 40, and 41 to 42. For
                        // example, yz2 = 30 gives 孕晚期. At 43 weeks or more no branch matches and
                        // sjlb is left as it was.
                        if (gwRg.yz2 < 13)
                        {
                            gwRg.sjlb = "孕早期";
                        }
                        else if (gwRg.yz2 > 12 && gwRg.yz2 < 29)
                        {
                            gwRg.sjlb = "孕中期";
                        }
                        else if (gwRg.yz2 > 28 && gwRg.yz2 < 41)
                        {
                            gwRg.sjlb = "孕晚期";
                        }
                        else if (gwRg.yz2 > 40 && gwRg.yz2 < 43)
                        {
                            gwRg.sjlb = "临产";
                        }
                    }
                    // The unit fields are set from the current operator on both add and edit.
                    gwRg.dwid = Czy.dwid;
                    gwRg.dwmc = Czy.mc;
                    //分诊
                    gwRg.zzys = Context.Request["zzys"];
                    gwRg.cyry = Context.Request["cyry"];
                    gwRg.zs = Context.Request["zs"];
                    gwRg.zz = Context.Request["zz"];
                    gwRg.tz = Context.Request["tz"];
                    gwRg.cl = Context.Request["cl"];
                    gwRg.fzjc = Context.Request["fzjc"];
                    gwRg.jcjl = Context.Request["jcjl"];
                    // Request values are copied as given, including null when a field is absent.
                    gwRg.jqid = "--";
                    #region 要点子表
                    // Risk factors are processed only when gwys is a non-empty list. An empty
                    // string or the literal "[]" skips this block.
                    if (!string.IsNullOrEmpty(Context.Request["gwys"]) && Context.Request["gwys"] != "[]")
                    {
                        sj_ycf_gwycf gwIntoModel = bSjycfgwycf.GetModel(gwRg.gwycfid);
                        if (gwIntoModel != null)
                        {
                            string gllx = string.Empty;
                            //解析高危要点
                            List<dm_ycf_gwys_fsfj> sffjs = new List<dm_ycf_gwys_fsfj>();
                            // ParsegGwys turns the posted JSON into factor rows and returns the
                            // management type through gllx by ref.
                            sffjs = this._AppIndex.ParsegGwys(Context.Request["gwys"], ref gllx);
                            //高危决策和高危辅助评估
                            _AppIndex.WriteGwycf(jbzl, gwIntoModel, false, gllx, yz, yz2, yzlx, gwRg.dwmc, gwRg.dwid, gwRg.cjczyxm, yzlx == "天" ? ("产后" + yz + "天") : ("孕" + yz + "周"), _yyjb, sffjs, SqlArray);
                        }
                    }
                    #endregion 要点
                    //分诊时间
                    if (DateTime.Compare(System.DateTime.Now, gwRg.rq) < 0)
                    {
                        strMsg = "日期不能大于当前时间";
                    }
                    //临产和产妇不需要验证
                    if (gwRg.sjlb != "临产" && gwRg.sjlb != "产后" && string.IsNullOrEmpty(gwRg.yz))
                    {
                        strMsg = "孕周不能为空";
                    }
                    if (isAdd)
                    {

                    }
                    else
                    {
                        if (gwRg.dwid != Czy.dwid)
                        {
                            strMsg = "非本单位数据不能操作";
                        }
                    }
                    // An empty strMsg is the single signal that all checks passed.
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        if (isAdd)
                        {
                            //分诊记事
                            if (gwRg.sjmc == "复诊")
                            {
                                sj_ycf_gwycf model_gw = bSjycfgwycf.GetModel(gwRg.gwycfid);
                                if (model_gw != null)
                                {
                                    int fzcs = model_gw.fzcs;
                                    fzcs++;
                                    model_gw.fzcs = fzcs;
                                    SqlArray.Add(bSjycfgwycf.UpdateSql(model_gw));
                                }
                            }
                            SqlArray.Add(bSjycfgwycffz.AddSql(gwRg));
                        }
                        else
                        {
                            SqlArray.Add(bSjycfgwycffz.UpdateSql(gwRg));
                        }
                        // The statements are run only after all of them have been collected: the
                        // factor writes, the counter update and the record insert or update.
                        DbHelper.ExecuteSqlTran(SqlArray);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";
                    }
                }
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // The trailing comma that the builders leave in _json is trimmed before the payload is
            // wrapped.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 删除产前高危评估分诊记录
        /// </summary>
        /// <returns></returns>
        public string gwycfFzDelete()
        {
            try
            {
                ArrayList SqlArray = new ArrayList();
                // Deletion needs the "delete" right on the triage table, whatever the record's
                // state.
                if (AppCheckOperator("sj_ycf_gwycf_fz", "delete", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    // The record is looked up by sjid. When none is found, the method reports "not
                    // found" and changes nothing.
                    sj_ycf_gwycf_fz gwfz = bSjycfgwycffz.GetModel(Context.Request["sjid"]);
                    if (gwfz != null)
                    {
                        sj_ycf_gwycf gwIntoModel = bSjycfgwycf.GetModel(gwfz.gwycfid);
                        if (gwfz.dwid != Czy.dwid)
                        {
                            strMsg = "非本单位数据不能删除";
                        }
                        else
                        {
                            // Deletion is soft. zt becomes 1 and the deleter's name and time are
                            // stamped on the row, which stays in the table.
                            gwfz.zt = 1;
                            gwfz.scczyxm = Czy.xm;
                            gwfz.scrq = System.DateTime.Now;
                            SqlArray.Add(bSjycfgwycffz.UpdateSql(gwfz));
                            if (gwIntoModel != null)
                            {
                                // A closed (ja) parent sets strMsg. The update already queued is
                                // then never executed, so the whole delete is refused.
                                if (gwIntoModel.ja)
                                {
                                    strMsg = "已结案高危档案不能删除相关资料";
                                }
                                // Removing a 复诊 record lowers the parent's fzcs, undoing the
                                // increment made when it was saved.
                                if (gwfz.sjmc == "复诊")
                                {
                                    gwIntoModel.fzcs--;
                                    SqlArray.Add(bSjycfgwycf.UpdateSql(gwIntoModel));
                                }
                            }
                            if (string.IsNullOrEmpty(strMsg))
                            {
                                DbHelper.ExecuteSqlTran(SqlArray);
                                strCode = JString._ok;
                                strMsg = "数据删除成功";
                            }
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的数据";
                    }
                }
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 高危随访
        /// </summary>
        /// <returns></returns>
        public string gwsfSearch()
        {
            try
            {
                // size and index arrive as text. A non-numeric value throws FormatException and is
                // reported through the catch.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    this._size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    this._index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 asks for the first page: rows 1 through size. Otherwise index is
                // the last row already shown. For example, index 20 with size 10 passes 21 and 30
                // as the start and end row to JGetDataSet.
                if (this._index == -1)
                {
                    this._eindex = this._size;
                    this._index = 1;
                }
                else
                {
                    this._eindex = this._index + this._size;
                    this._index++;
                }
                StringBuilder sbWhere = new StringBuilder();
                // Only rows whose status zt is 0 in all five joined tables are listed.
                sbWhere.Append(" and jbzl.zt=0 and sf.zt=0 and dwdm.zt=0 and xzdq.zt=0 and gwycf.zt=0");
                if (!string.IsNullOrEmpty(Context.Request["xm"]))
                {
                    // Quotes are doubled because the finished condition is embedded again as a
                    // string literal during paging. For the same reason, user text goes through
                    // EscapeWhereValue.
                    sbWhere.Append(" and jbzl.xm like ''%" + EscapeWhereValue(Context.Request["xm"]) + "%''");
                }
                if (!string.IsNullOrEmpty(Context.Request["zffs"]))
                {
                    sbWhere.Append(" and sf.sffs =''" + EscapeWhereValue(Context.Request["zffs"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["gwjb"]))
                {
                    sbWhere.Append(" and gwycf.gwjb =''" + EscapeWhereValue(Context.Request["gwjb"]) + "''");
                }
                string dqid = string.Empty;
                dqid = Czy.dqid_xq;
                // A dqid in the request narrows the search within the operator's own area; without
                // one, or with one outside it, the search is the operator's own area. The area id
                // is shortened and matched as a prefix, so lower-level areas are included.
                if (InOwnArea(Context.Request["dqid"], dqid))
                {
                    dqid = Context.Request["dqid"];
                }
                sbWhere.Append(" and xzdq.dqid like ''" + EscapeWhereValue(JString.ShorDqid(dqid)) + "%''");
                if (!string.IsNullOrEmpty(Context.Request["rq1"]))
                {
                    // rq1 is matched as text against sf.rq, inclusive.
                    sbWhere.Append(" and sf.rq >=''" + EscapeWhereValue(Context.Request["rq1"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["rq2"]))
                {
                    // The end date is parsed, moved forward one day and compared with "<". This
                    // way every visit on the end day itself is included. The DateTime is written
                    // into the SQL in its default string form.
                    sbWhere.Append(" and sf.rq <''" + Convert.ToDateTime(Context.Request["rq2"]).AddDays(1) + "''");
                }
                // The columns supply a default image path when jbzl.bz is null. They also add a
                // colour computed by the database function GetGwZaColor for the current _gllx, and
                // join address parts with null parts treated as empty text.
                string strColumns = @" ISNULL(jbzl.bz,''../../images/tx.png'') as img,jbzl.xm,sf.sjid,sf.gwycfid,gwycf.gwjb,gwycf.pfzf,jbzl.ja,CONVERT(varchar,sf.rq,23) as rq,sf.yz,sf.sffs,sf.gwyxtz,sf.gljb_mc,sf.gwzg,sfyy,sfys," + DbHelper._DataBaseFnbj + ".dbo.GetGwZaColor(''" + _gllx + @"'',jbzl.ycfid) as gwycf_color,''" + _gllx + @"'' as gwgllx,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc";
                string strTable = DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwycf on jbzl.ycfid=gwycf.ycfid inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_sfb sf on gwycf.gwycfid=sf.gwycfid inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on sf.dwid=dwdm.dwid inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid ";
                // Rows are keyed by sf.sjid and sorted by visit date, newest first. Only the
                // requested window is returned.
                DataSet ds = JImportData.JGetDataSet("sf.sjid", strTable, strColumns, this._index, this._eindex, "sf.rq", "desc", sbWhere.ToString());
                this._json.Append(JString.DataSetToAppList(ds, this._index, this._eindex, this._size));
                // This method sets strCode to the literal "200" instead of JString._ok.
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 条件值中的单引号转义（条件在分页过程中再次拼接）
        /// </summary>
        private static string EscapeWhereValue(string value)
        {
            // Each single quote becomes four. The where text is unwrapped once more when it is
            // embedded, so each four become two, which SQL reads as one quote character. For
            // example, O'Neil ends up as O''Neil in the final statement. A null value passes
            // through unchanged.
            return value == null ? value : value.Replace("'", "''''");
        }

        /// <summary>
        /// 高危随访读取
        /// </summary>
        /// <returns></returns>
        public string gwsfRead()
        {
            try
            {
                string lx = Context.Request["lx"];
                string sjid = Context.Request["sjid"];
                string ycfid = Context.Request["ycfid"];
                string gwycfid = Context.Request["gwycfid"];
                StringBuilder mxjson = new StringBuilder();
                StringBuilder gwysjson = new StringBuilder();
                // The parent case is loaded before anything else. Its fields are written whatever
                // the mode is, so an unknown gwycfid throws and is reported through the catch.
                sj_ycf_gwycf gwintoModel = bSjycfgwycf.GetModel(gwycfid);
                // In edit mode the saved visit's fields come first. The parent record's fields are
                // then always appended, and today's date only for a new visit.
                if (lx == "edit")
                {
                    sj_ycf_gwycf_sfb gwsfModel = bSjycfgwycfsfb.GetModel(sjid);
                    if (gwsfModel != null)
                    {
                        mxjson.Append(JString.ModelToJson("sjid", gwsfModel.sjid));
                        mxjson.Append(JString.ModelToJson("rq", JString.DefulteValue(gwsfModel.rq)));
                        mxjson.Append(JString.ModelToJson("sffs", gwsfModel.sffs));
                        mxjson.Append(JString.ModelToJson("gwzg", gwsfModel.gwzg));
                        mxjson.Append(JString.ModelToJson("zjzz", gwsfModel.zjzz));
                        mxjson.Append(JString.ModelToJson("zyzz", gwsfModel.zyzz));
                        mxjson.Append(JString.ModelToJson("gwyxtz", gwsfModel.gwyxtz));
                        mxjson.Append(JString.ModelToJson("fzjc", gwsfModel.fzjc));
                        mxjson.Append(JString.ModelToJson("bjzd", gwsfModel.bjzd));
                        // The free-text qt field goes through ReplaceAll and is marked as a
                        // textarea for the form.
                        mxjson.Append(JString.ModelToJson("qt", JString.ReplaceAll(gwsfModel.qt), "textarea"));
                        mxjson.Append(JString.ModelToJson("gwycfid", gwsfModel.gwycfid));
                    }
                }
                mxjson.Append(JString.ModelToJson("gwycfid", gwintoModel.gwycfid));
                mxjson.Append(JString.ModelToJson("ycfid", gwintoModel.ycfid));
                if (lx != "edit") mxjson.Append(JString.ModelToJson("rq", DateTime.Now.ToString("yyyy-MM-dd")));
                mxjson.Append(JString.ModelToJson("gwjb", gwintoModel.gwjb));
                mxjson.Append(JString.ModelToJson("pfzf", gwintoModel.pfzf));
                strCode = JString._ok;
                strMsg = "数据读取成功";
                // The reply is a single object, {"mx":[...],"gwys":[...]}. Each array is built
                // from its fragments with the trailing comma removed.
                _json.AppendFormat("{{\"mx\":{0},\"gwys\":{1}}},", "[" + mxjson.ToString().TrimEnd(',') + "]", "[" + gwysjson.ToString().TrimEnd(',') + "]");
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 高危随访保存
        /// </summary>
        /// <returns></returns>
        public string gwsfSave()
        {
            try
            {
                // Without sjid the visit is new. With one, the stored visit is loaded and updated.
                bool isAdd = false;
                if (string.IsNullOrEmpty(Context.Request["sjid"]))
                {
                    isAdd = true;
                }
                ArrayList SqlArray = new ArrayList();
                if (this.AppCheckOperator("sj_ycf_gwycf_sfb", JString.boolToCzfs(isAdd), out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    // The parent case and its header are read from _dataBaseName. A gwycfid that
                    // matches nothing makes the next line throw.
                    db.sj_ycf_gwycf gwIntoModel = bSjycfgwycf.GetModel(Context.Request["gwycfid"], _dataBaseName);
                    db.sj_ycf_jbzl jbzlModel = bSjycfjbzl.GetModel(gwIntoModel.ycfid, _dataBaseName);
                    sj_ycf_gwycf_sfb sfbModel = new sj_ycf_gwycf_sfb();
                    #region 基本信息
                    if (!isAdd)
                    {
                        sfbModel = bSjycfgwycfsfb.GetModel(Context.Request["sjid"]);
                        sfbModel.gxczyxm = Czy.xm;
                        sfbModel.gxrq = System.DateTime.Now;
                    }
                    else
                    {
                        sfbModel.sjid = JImportData.GetTableid(Czy.dwid);
                        sfbModel.gwycfid = gwIntoModel.gwycfid;
                        // A level that was set by hand (rgszjb) wins over the computed level. Its
                        // label comes from the mapping 2 → 省级, 3 → 市级, 4 → 县级, 5 → 乡级; any other
                        // value leaves gljb_mc unset. Without a hand-set level, the stored gljbmc
                        // label is copied.
                        sfbModel.gljb = gwIntoModel.rgszjb ? gwIntoModel.rgjb : gwIntoModel.gljb;
                        if (gwIntoModel.rgszjb)
                        {
                            if (gwIntoModel.rgjb == 2)
                            {
                                sfbModel.gljb_mc = "省级";
                            }
                            if (gwIntoModel.rgjb == 3)
                            {
                                sfbModel.gljb_mc = "市级";
                            }
                            if (gwIntoModel.rgjb == 4)
                            {
                                sfbModel.gljb_mc = "县级";
                            }
                            if (gwIntoModel.rgjb == 5)
                            {
                                sfbModel.gljb_mc = "乡级";
                            }
                        }
                        else
                        {
                            sfbModel.gljb_mc = gwIntoModel.gljbmc;
                        }
                        sfbModel.zt = (byte)0;
                        sfbModel.dwid = Czy.dwid;
                        sfbModel.bbh = System.DateTime.Now;
                        sfbModel.cjrq = System.DateTime.Now;
                        sfbModel.cjczyid = Czy.czyid;
                        sfbModel.cjczyxm = Czy.xm;

                        sfbModel.cjjqid = "app";
                    }
                    sfbModel.jqid = "app";
                    // rq changes only when the request supplies one. An edit then keeps the stored
                    // date, and a new visit keeps the model's default, which is checked further
                    // down.
                    if (!string.IsNullOrEmpty(Context.Request["rq"]))
                    {
                        sfbModel.rq = Convert.ToDateTime(Context.Request["rq"]);
                    }
                    string yz = string.Empty;
                    int yz2 = 0;
                    string yzlx = "周";
                    // The age is derived as in gwycfFzSave: in days from the delivery date when
                    // there is a delivery record, and otherwise in weeks from mcyj.
                    sj_ycf_ck_fmjl model = bSjycfckfmjl.GetModelByYcfid(jbzlModel.ycfid);
                    if (model != null)
                    {
                        yzlx = "天";
                        GetYz(model.fmrq, sfbModel.rq, yzlx, out yz, out yz2);
                    }
                    else
                    {
                        GetYz(jbzlModel.mcyj, sfbModel.rq, yzlx, out yz, out yz2);
                    }
                    sfbModel.yz2 = Convert.ToByte(yz2);
                    sfbModel.yz = yz;
                    #endregion 基本信息
                    #region 要点
                    sfbModel.sffs = Context.Request["sffs"];
                    sfbModel.gwzg = Context.Request["gwzg"];
                    sfbModel.zjzz = Context.Request["zjzz"];
                    sfbModel.zyzz = Context.Request["zyzz"];
                    sfbModel.gwyxtz = Context.Request["gwyxtz"];
                    sfbModel.fzjc = Context.Request["fzjc"];
                    sfbModel.cjqk = Context.Request["cjqk"];
                    sfbModel.tsjc = Context.Request["tsjc"];
                    sfbModel.bjzd = Context.Request["bjzd"];
                    sfbModel.zlcs = Context.Request["zlcs"];
                    sfbModel.qt = Context.Request["qt"];
                    // ArrayToParam collects the posted glyd values into Param. They are stored as
                    // their looked-up names, or as an empty string when none were posted.
                    if (JString.ArrayToParam(Context, "glyd", ref Param))
                    {
                        sfbModel.glyd = bDmsjzdxm.GetMuSjzdZdxmMc(Param);
                    }
                    else
                    {
                        sfbModel.glyd = string.Empty;
                    }
                    #endregion
                    #region 预约
                    //预约
                    sfbModel.sfyy = Czy.mc;
                    sfbModel.sfys = Czy.xm;
                    // The next appointment is set 30 days after the visit. yyrq_xqi takes the
                    // DayOfWeek number as text, from "0" for Sunday to "6" for Saturday; a
                    // Wednesday gives "3".
                    sfbModel.yyrq = sfbModel.rq.AddDays(30);
                    sfbModel.yyrq_xqi = sfbModel.yyrq.DayOfWeek.ToString("d");
                    sfbModel.yyyy = Czy.mc;
                    sfbModel.yyys = Czy.xm;
                    //预约通知 预约通知的所属单位以log里面的dwid为主
                    object objTz = DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where zt=0 and lb='sj_ycf_gwycf_sfb' and dyb='sj_ycf_gwycf_sfb' and dybid='" + sfbModel.sjid + "' and ycfid='" + gwIntoModel.ycfid + "'");
                    bool addTz = true;
                    sj_ycf_yytz yytzModel = new sj_ycf_yytz();
                    if (objTz != null)
                    {
                        yytzModel = bSjycfyytz.GetModel(objTz.ToString());
                        yytzModel.gxczyxm = Czy.xm;
                        yytzModel.gxrq = System.DateTime.Now;
                        //下面不更新预约凭条，不需要重新发送，下次检查由数据服务更新
                        addTz = false;
                    }
                    else
                    {
                        yytzModel.sjid = JImportData.GetTableid(Czy.dwid);
                        yytzModel.ycfid = gwIntoModel.ycfid;
                        yytzModel.lb = "sj_ycf_gwycf_sfb";
                        yytzModel.lbmc = "高危孕产妇随访";
                        yytzModel.dyb = "sj_ycf_gwycf_sfb";
                        yytzModel.dybid = sfbModel.sjid;

                        yytzModel.zt = (byte)0;
                        yytzModel.dwid = Czy.dwid;
                        yytzModel.bbh = System.DateTime.Now;
                        yytzModel.cjrq = System.DateTime.Now;
                        yytzModel.cjczyid = Czy.czyid;
                        yytzModel.cjczyxm = Czy.xm;
                        yytzModel.cjjqid = "app";
                        yytzModel.jqid = "app";
                        yytzModel.last_modified = System.DateTime.Now;
                        yytzModel.tb_ysc = true;
                        addTz = true;
                    }
                    // The appointment fields are refreshed on both the new and the reused
                    // notification, so an edited visit date moves its appointment as well.
                    yytzModel.jcrq = sfbModel.rq;
                    yytzModel.jcdwid = Context.Request["sfyy"];
                    yytzModel.jcdwmc = sfbModel.sfyy;
                    yytzModel.jcys = sfbModel.sfys;
                    yytzModel.yyrq = sfbModel.yyrq;
                    yytzModel.yyrq_xqi = sfbModel.yyrq_xqi;
                    yytzModel.yydwid = Context.Request["yyyy"];
                    yytzModel.yyfz = "高危随访";
                    yytzModel.yydwmc = sfbModel.yyyy;
                    yytzModel.yyys = sfbModel.yyys;
                    yytzModel.xm = jbzlModel.xm;
                    yytzModel.lxdh = jbzlModel.lxdh;
                    // The message text embeds yyrq in DateTime's default string form, together
                    // with the unit and the doctor.
                    yytzModel.tzlr = yytzModel.xm + "您好,请您于" + yytzModel.yyrq + "前往" + yytzModel.yydwmc + "进行" + yytzModel.lbmc + ",您的预约医生为" + yytzModel.yyys;
                    //end
                    if (addTz)
                    {
                        SqlArray.Add(bSjycfyytz.AddSql(yytzModel));
                    }
                    else
                    {
                        SqlArray.Add(bSjycfyytz.UpdateSql(yytzModel));
                    }
                    //预约反馈
                    object objYd = DbHelper.GetSingle("select top 1 sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_sfb where zt=0 and gwycfid='" + gwIntoModel.gwycfid + "' and (yyrq>='" + sfbModel.rq.AddDays(-3) + "' and yyrq<='" + sfbModel.rq.AddDays(3) + "')");
                    if (objYd != null)
                    {
                        object obj = DbHelper.GetSingle("select top 1 sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yytz where dyb='sj_ycf_gwycf_sfb' and dybid='" + objYd.ToString() + "' and ycfid='" + gwIntoModel.ycfid + "' and zt=0");
                        if (obj != null)
                        {
                            sj_ycf_yytz yytz = bSjycfyytz.GetModel(obj.ToString());
                            if (yytz != null)
                            {
                                yytz.yd = true;
                                // An appointment date on or after the visit date counts as
                                // attending in time. For example, an appointment on day 10 and a
                                // visit on day 8 gives true; a visit on day 12 gives false.
                                if (DateTime.Compare(yytz.yyrq, sfbModel.rq) > -1)
                                {
                                    yytz.yd_yyqn = true;
                                }
                                else
                                {
                                    yytz.yd_yyqn = false;
                                }
                                yytz.yd_ddsj = sfbModel.rq;
                                yytz.yd_dwid = Context.Request["sfyy"];
                                yytz.yd_dwmc = sfbModel.sfyy;
                                yytz.yd_dyb = "sj_ycf_gwycf_sfb";
                                yytz.yd_dybid = sfbModel.sjid;
                                // yd_yydw records whether the visit took place at the unit that
                                // was booked.
                                if (sfbModel.dwid == yytz.yydwid)
                                {
                                    yytz.yd_yydw = true;
                                }
                                else
                                {
                                    yytz.yd_yydw = false;
                                }
                                SqlArray.Add(bSjycfyytz.UpdateSql(yytz));
                            }
                        }
                    }
                    #endregion
                    #region 要点子表
                    if (!string.IsNullOrEmpty(Context.Request["gwys"]) && Context.Request["gwys"] != "[]")
                    {
                        if (gwIntoModel != null)
                        {
                            string gllx = string.Empty;
                            //解析高危要点
                            List<dm_ycf_gwys_fsfj> sffjs = new List<dm_ycf_gwys_fsfj>();
                            sffjs = this._AppIndex.ParsegGwys(Context.Request["gwys"], ref gllx);
                            //高危决策和高危辅助评估
                            _AppIndex.WriteGwycf(jbzlModel, gwIntoModel, false, gllx, yz, yz2, yzlx, sfbModel.sfyy, sfbModel.dwid, sfbModel.sfys, yzlx == "天" ? ("产后" + yz + "天") : ("孕" + yz + "周"), _yyjb, sffjs, SqlArray);
                        }
                    }
                    #endregion 要点
                    
                    // These checks overwrite one another, so only the last failing one is
                    // reported. The notification and factor statements queued above are then
                    // discarded unexecuted.
                    if (sfbModel.rq == DefaultValue.DefaultValueForNullDate)
                    {
                        strMsg = "随访日期不能为空!";
                    }
                    if (DateTime.Compare(System.DateTime.Now, sfbModel.rq) < 0)
                    {
                        strMsg = "随访时间不能大于当前时间";
                    }
                    if (string.IsNullOrEmpty(sfbModel.sfys))
                    {
                        strMsg = "随访医生不能为空!";
                    }
                    if (string.IsNullOrEmpty(sfbModel.sffs))
                    {
                        strMsg = "随访方式不能为空!";
                    }
                    if (string.IsNullOrEmpty(sfbModel.gwzg))
                    {
                        strMsg = "高危情况不能为空!";
                    }
                    // Editing is allowed when the operator has authority over the unit (CheckGxdw)
                    // or passes DataEditCheck for the case. Failing both blocks the save.
                    if (!JImportData.CheckGxdw(Czy.czyid, sfbModel.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, false))
                    {
                        if (!this.DataEditCheck(jbzlModel.ycfid, true))
                        {
                            strMsg = "非本单位(辖区单位)数据不能修改";
                        }
                    }
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        // A new visit raises the parent's sfcs by one and queues the parent update
                        // before the visit insert.
                        if (isAdd)
                        {
                            int fzcs = gwIntoModel.sfcs;
                            fzcs++;
                            gwIntoModel.sfcs = fzcs;
                            SqlArray.Add(bSjycfgwycf.UpdateSql(gwIntoModel));
                            SqlArray.Add(bSjycfgwycfsfb.AddSql(sfbModel));
                        }
                        else
                        {
                            SqlArray.Add(bSjycfgwycfsfb.UpdateSql(sfbModel));
                        }
                        DbHelper.ExecuteSqlTran(SqlArray);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";
                    }
                }
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 高危随访删除
        /// </summary>
        /// <returns></returns>
        public string gwsfDelete()
        {
            try
            {
                ArrayList SqlArray = new ArrayList();
                if (AppCheckOperator("sj_ycf_gwycf_sfb", "delete", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    // The deletion is refused with a message when the visit is missing, belongs to
                    // another unit, or belongs to a closed (ja) case. The checks run in that
                    // order.
                    sj_ycf_gwycf_sfb infoModel = bSjycfgwycfsfb.GetModel(Context.Request["sjid"]);
                    if (infoModel != null)
                    {
                        sj_ycf_gwycf gwIntoModel = bSjycfgwycf.GetModel(infoModel.gwycfid);
                        if (infoModel.dwid != Czy.dwid)
                        {
                            strMsg = "非本单位数据不能删除";
                        }
                        else if (gwIntoModel.ja)
                        {
                            strMsg = "已结案高危档案不能删除相关信息";
                        }
                        else
                        {
                            // The visit is soft-deleted: zt becomes 1 and the deleter and time are
                            // stamped on it.
                            infoModel.zt = 1;
                            infoModel.scczyid = Czy.czyid;
                            infoModel.scczyxm = Czy.xm;
                            infoModel.scrq = System.DateTime.Now;
                            SqlArray.Add(bSjycfgwycfsfb.UpdateSql(infoModel));
                            //更新已到、日志和预约通知
                            object objTz = DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yytz where dyb='sj_ycf_gwycf_sfb' and dybid='" + infoModel.sjid + "' and yd=0 and gb=0");
                            if (objTz != null)
                            {
                                sj_ycf_yytz yytzModel = bSjycfyytz.GetModel(objTz.ToString());
                                if (yytzModel != null)
                                {
                                    yytzModel.zt = 1;
                                    yytzModel.scczyid = Czy.czyid;
                                    yytzModel.scczyxm = Czy.xm;
                                    yytzModel.scrq = System.DateTime.Now;
                                    yytzModel.gb = true;
                                    yytzModel.gbr = Czy.xm;
                                    yytzModel.gbrq = System.DateTime.Now;
                                    yytzModel.gbyy = "随访信息删除";
                                    SqlArray.Add(bSjycfyytz.UpdateSql(yytzModel));
                                }
                            }
                            // The visit update and any notification update run together. The
                            // parent's sfcs is not changed here.
                            DbHelper.ExecuteSqlTran(SqlArray);
                            strCode = JString._ok;
                            strMsg = "随访记录删除成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到需要删除的随访记录";
                    }
                }
            }
            catch (System.Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
    }
}

/*
 * Serves the prenatal check and postpartum visit endpoints of the partial AMS_Yw class. It reads
 * one check record into JSON, soft-deletes a record and its linked rows in one transaction, fills
 * and validates a check model from request fields, composes a diagnosis text and pages postpartum
 * visit rows. Request values come from Context.Request, and output builds up in the shared _json
 * builder and the shared strCode and strMsg fields, which each public method passes to
 * JString.CallBackCode. WriteModelYqjc calls FnbjYcfbjYqjcZdpd, which calls the Yqjc_gwys_*
 * helpers; these read reference ranges from bz_ycf_yq_bzz.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using JGeneral;
using JDBGeneral;
using db;
using dbll;
using System.Collections;
namespace AppMobile
{
    /// <summary>
    /// 公共类。
    /// </summary>
    public partial class AMS_Yw
    {
        #region 围产管理

        #region 围产孕期保健--孕期检查

        /// <summary>
        /// 孕期检查读取
        /// </summary>
        public string YqjcRead()
        {
            // strCode is set to ok even when no record matches sjid, so a missing record returns
            // success with an empty data array.
            try
            {
                sj_ycf_yqjc Yqjc = dbll.bSjycfyqjc.GetModel(Context.Request["sjid"]);
                if (Yqjc != null)
                {
                    // Each ModelToJson call appends one field fragment with a trailing comma,
                    // which is trimmed once at the return; the last two arguments are passed as
                    // type tags ("text", "select", "li").
                    _json.Append(JString.ModelToJson("sjid", Yqjc.sjid, "text", ""));
                    _json.Append(JString.ModelToJson("ycfid", JString.DefulteValue(Yqjc.ycfid), "text", ""));
                    _json.Append(JString.ModelToJson("rq", JString.DefulteValue(Yqjc.rq), "text", ""));
                    _json.Append(JString.ModelToJson("zjzz_td", Yqjc.zjzz_td, "select", "text"));
                    _json.Append(JString.ModelToJson("tgjc_tz", JString.DefulteValue(Yqjc.tgjc_tz), "text", ""));
                    _json.Append(JString.ModelToJson("tgjc_xy1", JString.DefulteValue(Yqjc.tgjc_xy1), "text", ""));
                    _json.Append(JString.ModelToJson("tgjc_xy2", JString.DefulteValue(Yqjc.tgjc_xy2), "text", ""));
                    _json.Append(JString.ModelToJson("ckjc_gg", JString.DefulteValue(Yqjc.ckjc_gg), "text", ""));
                    _json.Append(JString.ModelToJson("ckjc_fw", JString.DefulteValue(Yqjc.ckjc_fw), "text", ""));
                    _json.Append(JString.ModelToJson("tgjc_fz", JString.DefulteValue(Yqjc.tgjc_fz), "select", "text"));
                    _json.Append(JString.ModelToJson("ckjc_ysl", JString.DefulteValue(Yqjc.ckjc_ysl), "text", ""));
                    // The ckjc_* list fields are passed as raw strings, without the DefulteValue
                    // wrapping used for the scalar fields above.
                    _json.Append(JString.ModelToJson("ckjc_tejbtmd", Yqjc.ckjc_tejbtmd, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_tw", Yqjc.ckjc_tw, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_xj", Yqjc.ckjc_xj, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_tx", Yqjc.ckjc_tx, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_td", Yqjc.ckjc_td, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_tejh", Yqjc.ckjc_tejh, "li", ""));
                    _json.Append(JString.ModelToJson("ckjc_tejh_bz", Yqjc.ckjc_tejh_bz, "li", ""));

                    //高危类型加载
                    object gwycfid = JDBGeneral.DbHelper.GetSingle("select top 1 gwycfid from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf where zt=0 and ycfid='" + Yqjc.ycfid + "' order by jdrq desc");
                    // gwycfid is added only when an active (zt=0) high-risk row exists for this
                    // ycfid; "top 1 ... order by jdrq desc" picks the one with the newest jdrq.
                    if (gwycfid != null)
                    {
                        _json.Append(JString.ModelToJson("gwycfid", gwycfid, "text", ""));
                    }

                }
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                // On an exception strCode keeps whatever value it already held, and the message is
                // passed through JString.ReplaceAll before being returned.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // The fields are wrapped in square brackets, so the client gets a one-element array,
            // or [] when nothing was found.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 产前检查删除
        /// </summary>
        /// <returns></returns>
        public string YqjcDelete()
        {
            try
            {
                ArrayList listStr = new ArrayList();
                // AppCheckOperator fills strCode and strMsg through its out parameters; if it
                // returns false, those values are returned unchanged and nothing is deleted.
                if (AppCheckOperator("sj_ycf_yqjc", "delete", out strCode, out strMsg))
                {
                    // Resets to error so every exit below reports failure unless the transaction
                    // is reached and completes.
                    strCode = JString._error;
                    strMsg = string.Empty;
                    sj_ycf_yqjc Yqjc = dbll.bSjycfyqjc.GetModel(Context.Request["sjid"], _dataBaseName);
                    if (Yqjc != null)
                    {
                        // Only the unit that owns the record (record dwid equal to the operator's
                        // dwid) may delete it.
                        if (Yqjc.dwid != Czy.dwid)
                        {
                            strMsg = "非本单位数据不能删除";
                        }
                        else
                        {
                            // Deletion is soft: zt=1 plus the deleting operator and time.
                            // UpdateSql only yields SQL text, which is added to the batch instead
                            // of being run here.
                            Yqjc.zt = 1;
                            Yqjc.scczyid = Czy.czyid;
                            Yqjc.scczyxm = Czy.xm;
                            Yqjc.scrq = DateTime.Now;
                            listStr.Add(dbll.bSjycfyqjc.UpdateSql(Yqjc));

                            // fzjl is matched against fxsj in sj_ycf_jbsj. A follow-up visit (sz
                            // false) with jccs 3 gives "第3次复诊", and a first visit gives "首诊".
                            string fzjl = "首诊";
                            string jcsd = "hyjc_szjl";
                            if (!Yqjc.sz)
                            {
                                fzjl = "第" + Yqjc.jccs + "次复诊";
                                jcsd = "hyjc_fzjl";
                            }

                            //妇幼保健
                            listStr.Add("update " + _dataBaseName + ".dbo.sj_ycf_jbsj set zt=1,scczyid='" + Czy.czyid + "',scczyxm='" + Czy.xm + "',scrq='" + DateTime.Now + "' where ycfid='" + Yqjc.ycfid + "' and dyb='sj_ycf_scjc' and dybid='" + Yqjc.sjid + "' and fxsj='" + fzjl + "'");
                            // Linked appointment rows are found by ycfid, by dybid equal to this
                            // record's sjid, and by both dyb and lb equal to 'sj_ycf_yq_cqjc'.
                            listStr.Add("update " + _dataBaseName + ".dbo.sj_ycf_yytz set zt=1,scczyid='" + Czy.czyid + "',scczyxm='" + Czy.xm + "',scrq='" + DateTime.Now + "' where ycfid='" + Yqjc.ycfid + "' and dyb='sj_ycf_yq_cqjc' and dybid='" + Yqjc.sjid + "' and lb='sj_ycf_yq_cqjc'");
                            if (Yqjc.sz)
                            {
                                // Only first-visit records (sz true) cascade to sj_fybj_hyjc and
                                // its detail table, matched on ycfid, mzh and jcsd.
                                listStr.Add("update " + _dataBaseName + ".dbo.sj_fybj_hyjc set zt=1,scczyid='" + Czy.czyid + "',scczyxm='" + Czy.xm + "',scrq='" + DateTime.Now + "' where ycfid='" + Yqjc.ycfid + "' and mzh='" + Yqjc.mzh + "' and jcsd='" + jcsd + "'");
                                // jcid is read before the transaction runs, so it still finds the
                                // row that is about to be marked; if no row exists, the detail
                                // rows are left untouched.
                                object jcid = JDBGeneral.DbHelper.GetSingle("select jcid from " + _dataBaseName + ".dbo.sj_fybj_hyjc where ycfid='" + Yqjc.ycfid + "' and mzh='" + Yqjc.mzh + "' and jcsd='" + jcsd + "'");
                                if (jcid != null)
                                {
                                    listStr.Add("update " + _dataBaseName + ".dbo.sj_fybj_hyjc_mx set zt=1 where ycfid='" + Yqjc.ycfid + "' and jcid='" + jcid + "'");
                                }
                            }

                            // All collected statements run in one transaction, so the check and
                            // its linked rows are marked together; a failure goes to the catch
                            // with strCode still set to error.
                            JDBGeneral.DbHelper.ExecuteSqlTran(listStr);

                            strCode = JString._ok;
                            strMsg = "数据删除成功";
                        }
                    }
                    else
                    {
                        strMsg = "没有找到对应的产前检查数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // Unlike YqjcRead, the data value is not bracketed, and this method appends nothing to
            // _json itself.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 孕期检查数据校验
        /// </summary>
        /// <param name="_yqjc"></param>
        /// <param name="_b"></param>
        /// <returns></returns>
        private string FnbhFzjlVal(sj_ycf_yqjc _yqjc, bool _b)
        {
            // Appends one message per failed rule and returns their concatenation; an empty result
            // means every check passed.
            StringBuilder sbStr = new StringBuilder();

            // Unset numeric and date fields are detected by comparing them with the library's
            // default sentinel values rather than with null.
            if (_yqjc.tgjc_tz == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sbStr.Append("体重不能为空!");
            }
            if (_yqjc.tgjc_xy1 == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sbStr.Append("收缩压不能为空!");
            }
            if (_yqjc.tgjc_xy2 == eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                sbStr.Append("舒张压不能为空!");
            }
            if (_yqjc.rq == eroStandComm.DefaultValue.DefaultValueForNullDate)
            {
                sbStr.Append("首诊日期不能为空!");
            }
            if (string.IsNullOrEmpty(_yqjc.jcys))
            {
                sbStr.Append("检查医生不能为空!");
            }
            if (string.IsNullOrEmpty(_yqjc.jcyyid))
            {
                sbStr.Append("检查医院不能为空!");
            }
            if (_yqjc.yyrq == eroStandComm.DefaultValue.DefaultValueForNullDate)
            {
                sbStr.Append("预约日期不能为空!");
            }
            // The checks are independent, so a single record can collect several messages at once.
            if (DateTime.Compare(_yqjc.rq, DateTime.Now) > 0)
            {
                sbStr.Append("检查日期不能大于当前日期");
            }
            // A model filled by WriteModelYqjc has yyrq = rq + 30 days, so it always passes this
            // rule.
            if (DateTime.Compare(_yqjc.rq, _yqjc.yyrq) > 0)
            {
                sbStr.Append("检查日期不能大于预约日期");
            }

            // When _b is true, add-time rules run: no other active follow-up (sz=0) record may
            // share this rq for the same ycfid, and an active first visit (sz=1) must already
            // exist. Otherwise, edit-time rules run.
            if (_b)
            {
                // The query does not exclude the record's own sjid, so the duplicate rule only
                // fits records that are not yet saved.
                object single = DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yqjc where sz=0 and rq='" + _yqjc.rq + "' and zt=0 and ycfid='" + _yqjc.ycfid + "'");
                if (single != null)
                {
                    sbStr.Append(_yqjc.rq + "当天已有数据不能重复添加!");
                }
                single = DbHelper.GetSingle("select sjid from " + _dataBaseName + ".dbo.sj_ycf_yqjc where sz=1 and zt=0 and ycfid='" + _yqjc.ycfid + "'");
                if (single == null)
                {
                    sbStr.Append("当前孕产妇还没有首诊数据,请先添加首诊数据");
                }
            }
            else
            {
                // An edit is refused only when both CheckGxdw and DataEditCheck fail; either one
                // passing allows it.
                if (!JImportData.CheckGxdw(Czy.czyid, _yqjc.dwid, Czy.dwid, Czy.dqid, Czy.czyjb, true))
                {
                    if (!this.DataEditCheck(_yqjc.ycfid, false))
                    {
                        sbStr.Append("非本单位(辖区单位)数据不能修改");
                    }
                }

                //如果不是省平台地区不能修改1个月后的复诊记录数据
                dm_xtsz dm_xtsz_dqz = dbll.bDmxtsz.GetModel("0204_021", _configDqid);
                if (dm_xtsz_dqz != null)
                {
                    if (!Convert.ToBoolean(dm_xtsz_dqz.dqz))
                    {
                        // Example: for a check dated 35 days ago, rq + 30 lies 5 days in the past,
                        // so the edit is refused; a check dated 20 days ago is allowed.
                        if (DateTime.Compare(_yqjc.rq.AddDays(30), DateTime.Now) < 0)
                        {
                            sbStr.Append("复诊资料提交一个月后将不能进行修改");
                        }
                    }
                }
            }
            return sbStr.ToString();
        }

        /// <summary>
        /// 孕期检查写实体
        /// </summary>
        /// <param name="_yqjc"></param>
        /// <param name="_mcyj"></param>
        private void WriteModelYqjc(sj_ycf_yqjc _yqjc, DateTime _mcyj)
        {
            // rq is replaced only when the request carries one; otherwise the model keeps its
            // current rq, which also drives the gestational age below.
            if (!string.IsNullOrEmpty(Context.Request["rq"]))
            {
                _yqjc.rq = Convert.ToDateTime(Context.Request["rq"]);
            }
            _yqjc.gw = false;//是否国外
            // The absolute day gap to _mcyj gives weeks+days: 200 days yields yz "28+4" and yz2
            // 28. Because of Math.Abs, the order of the two dates does not matter.
            int datediff = Math.Abs((_yqjc.rq - _mcyj).Days);
            _yqjc.yz = (datediff / 7).ToString() + "+" + (datediff % 7).ToString();
            _yqjc.yz2 = Convert.ToByte(datediff / 7);
            // The examiner, hospital id and hospital name always come from the logged-in operator,
            // never from the request.
            _yqjc.jcys = Czy.xm;
            _yqjc.jcyyid = Czy.dwid;         
            _yqjc.jcyy = Czy.mc;

            // zjzz_td, tgjc_fz and ckjc_ysl are copied as received, so a missing key stores null.
            _yqjc.zjzz_td = Context.Request["zjzz_td"];
            // Numeric fields are converted only when present; an absent field keeps its prior
            // value, possibly the default sentinel that FnbhFzjlVal reports as empty, while
            // non-numeric text throws to the caller.
            if (!string.IsNullOrEmpty(Context.Request["tgjc_tz"]))
            {
                _yqjc.tgjc_tz = Convert.ToDecimal(Context.Request["tgjc_tz"]);
            }
            if (!string.IsNullOrEmpty(Context.Request["tgjc_xy1"]))
            {
                _yqjc.tgjc_xy1 = Convert.ToDecimal(Context.Request["tgjc_xy1"]);
            }
            if (!string.IsNullOrEmpty(Context.Request["tgjc_xy2"]))
            {
                _yqjc.tgjc_xy2 = Convert.ToDecimal(Context.Request["tgjc_xy2"]);
            }
            _yqjc.tgjc_fz = Context.Request["tgjc_fz"];
            if (!string.IsNullOrEmpty(Context.Request["ckjc_fw"]))
            {
                _yqjc.ckjc_fw = Convert.ToDecimal(Context.Request["ckjc_fw"]);
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_gg"]))
            {
                _yqjc.ckjc_gg = Convert.ToDecimal(Context.Request["ckjc_gg"]);
            }
            _yqjc.ckjc_ysl = Context.Request["ckjc_ysl"];
            // For each list field, trailing full-width semicolons are trimmed and a missing value
            // clears the field to an empty string instead of keeping the old one.
            if (!string.IsNullOrEmpty(Context.Request["ckjc_tw"]))
            {
                _yqjc.ckjc_tw = Context.Request["ckjc_tw"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_tw = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_tx"]))
            {
                _yqjc.ckjc_tx = Context.Request["ckjc_tx"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_tx = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_td"]))
            {
                _yqjc.ckjc_td = Context.Request["ckjc_td"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_td = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_xj"]))
            {
                _yqjc.ckjc_xj = Context.Request["ckjc_xj"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_xj = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_tejbtmd"]))
            {
                _yqjc.ckjc_tejbtmd = Context.Request["ckjc_tejbtmd"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_tejbtmd = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_tejh"]))
            {
                _yqjc.ckjc_tejh = Context.Request["ckjc_tejh"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_tejh = string.Empty;
            }
            if (!string.IsNullOrEmpty(Context.Request["ckjc_tejh_bz"]))
            {
                _yqjc.ckjc_tejh_bz = Context.Request["ckjc_tejh_bz"].TrimEnd('；');
            }
            else
            {
                _yqjc.ckjc_tejh_bz = string.Empty;
            }

            //下一次预约时间+30天
            _yqjc.yyrq = _yqjc.rq.AddDays(30);
            // yyrq has just been set to rq + 30 days; its DayOfWeek is stored as a number, with
            // Sunday as 0 through Saturday as 6.
            _yqjc.yyrq_xqi = ((int)_yqjc.yyrq.DayOfWeek).ToString("d");
            _yqjc.yyys = Czy.xm;

            //高危类型保存
            string gwlxid = string.Empty;
            // gwys holds comma-separated ids, and each is looked up in dm_ycf_gwys17; ids not
            // found are skipped, and the found names are joined with full-width semicolons. The
            // diagnosis text is then built from the values set above, so it must come after them.
            if (!string.IsNullOrEmpty(Context.Request["gwys"]))
            {
                string[] gwlx = Context.Request["gwys"].Split(',');
                foreach (string gwid in gwlx)
                {
                    dm_ycf_gwys17 dm_ycf_gwys17 = dbll.bDmycfgwys17.GetModel(gwid);
                    if (dm_ycf_gwys17 != null)
                    {
                        gwlxid += dm_ycf_gwys17.mc + "；";
                    }
                }
                _yqjc.gwys = gwlxid.TrimEnd('；');
            }
            else
            {
                _yqjc.gwys = string.Empty;
            }
            //判断诊疗
            _yqjc.bzzd = this.FnbjYcfbjYqjcZdpd(_yqjc.ycfid, _yqjc.tgjc_xy1.ToString(), _yqjc.tgjc_xy2.ToString(), _yqjc.ckjc_fw.ToString(), _yqjc.ckjc_gg.ToString(), _yqjc.ckjc_tx, _yqjc.yz, _yqjc.yz2.ToString());

            //编号控制
            string mzh = DateTime.Now.ToString("yyMMdd") + "001";
            // The visit number defaults to today's yyMMdd followed by 001. If an active record's
            // mzh contains today's yyMMdd, the newest one by cjrq is parsed and incremented, so
            // yyMMdd004 becomes yyMMdd005. A parse or query error is swallowed and the default is
            // kept.
            try
            {
                object obj_mzh = DbHelper.GetSingle("select top 1 mzh from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_yqjc where zt=0 and mzh like '%" + DateTime.Now.ToString("yyMMdd") + "%' order by cjrq desc");
                if (obj_mzh != null)
                {
                    long newmzh = Convert.ToInt64(obj_mzh);
                    newmzh = newmzh + 1;
                    mzh = newmzh.ToString();
                }
            }
            catch (Exception ex)
            {
            }
            _yqjc.mzh = mzh;

            // sy_ysc is always reset to false whenever the model is rewritten from a request.
            _yqjc.sy_ysc = false;
        }

        /// <summary>
        /// 判断诊疗
        /// </summary>
        /// <param name="_ycfid">孕产妇ID</param>
        /// <param name="_xy1">血压1</param>
        /// <param name="_xy2">血压2</param>
        /// <param name="_fw">腹围</param>
        /// <param name="_gg">宫高</param>
        /// <param name="_tx">胎心</param>
        /// <param name="_yz">孕周</param>
        /// <param name="_yz2">孕周值</param>
        /// <returns></returns>
        private string FnbjYcfbjYqjcZdpd(string _ycfid, string _xy1, string _xy2, string _fw, string _gg, string _tx, string _yz, string _yz2)
        {
            // Builds a multi-line text: a pregnancy summary line, the header "2.检查判断：", then the
            // blood pressure, abdominal and fundal lines. An exception stops the remaining lines,
            // but the text already built is still returned.
            StringBuilder sbText = new StringBuilder();//诊断
            try
            {
                sj_ycf_jbzl jbzl = bSjycfjbzl.GetModel(_ycfid, _dataBaseName);
                if (jbzl != null)
                {
                    // The summary line needs both an existing basic record for _ycfid and a
                    // non-empty gestational age string.
                    if (!string.IsNullOrEmpty(_yz))
                    {
                        sbText.AppendLine(Yqjc_gwys_yqpd(jbzl.yc, jbzl.cc, _yz, _tx));
                    }
                }
                sbText.AppendLine("2.检查判断：");


                if (!string.IsNullOrEmpty(_xy1) && !string.IsNullOrEmpty(_xy2))
                {
                    // Convert.ToByte parses whole numbers only, so text such as "120.5", or a
                    // value above 255, throws; the catch then ends the text after the lines
                    // already appended.
                    sbText.AppendLine(Yqjc_gwys_jcjg(Convert.ToByte(_xy1), Convert.ToByte(_xy2)));
                }
                // The abdominal and fundal lines also need yz2, because their reference lookup is
                // keyed by whole weeks.
                if ((!string.IsNullOrEmpty(_fw)) && (!string.IsNullOrEmpty(_yz)) && (!string.IsNullOrEmpty(_yz2)))
                {
                    sbText.AppendLine(Yqjc_gwys_fw(Convert.ToDecimal(_fw), _yz, _yz2));
                }
                if ((!string.IsNullOrEmpty(_gg)) && (!string.IsNullOrEmpty(_yz)) && (!string.IsNullOrEmpty(_yz2)))
                {
                    sbText.AppendLine(Yqjc_gwys_gg(Convert.ToDecimal(_gg), _yz, _yz2));
                }
            }
            catch (Exception ex)
            {
            }
            return sbText.ToString();
        }

        /// <summary>
        /// Produces "G{yc}P{cc} {yz}周宫内孕，" followed by one status per fetus taken from tx, with
        /// trailing semicolons replaced by a final "。".
        /// </summary>
        private string Yqjc_gwys_yqpd(byte yc, byte cc, string yz, string tx)
        {
            StringBuilder sbStr = new StringBuilder();

            string pjljg = "G" + yc + "P" + cc + " " + yz + "周宫内孕，";
            string ystp = string.Empty;
            // tx is read as comma-separated "n;value" entries. For example, "1;140,2;0" yields
            // "第1胎活胎；第2胎死胎". An entry without ';' throws, and the exception is caught by the
            // caller.
            string[] txlist = tx.TrimEnd(',').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (txlist.Length != 0)
            {
                foreach (string s in txlist)
                {
                    ystp += "第" + s.Split(';')[0] + "胎" + Yqjc_txpd(s.Split(';')[1]) + "；";
                }
            }
            else
            {
                ystp = "胎心不详";
            }
            sbStr.Append(pjljg + ystp);

            return sbStr.ToString().TrimEnd('；') + "。";
        }

        /// <summary>
        /// A value of 0 maps to 死胎 and a positive value to 活胎; an empty or negative value stays
        /// 胎心不详, and non-numeric text throws.
        /// </summary>
        private string Yqjc_txpd(string tx)
        {
            string ystp = "胎心不详";
            if (!string.IsNullOrEmpty(tx))
            {
                if (Convert.ToInt32(tx) == 0)
                {
                    ystp = "死胎";
                }
                else if (Convert.ToInt32(tx) > 0)
                {
                    ystp = "活胎";
                }
            }
            return ystp;
        }

        /// <summary>
        /// Each pressure is classified only when it differs from the default sentinel. If only xy2
        /// is set, the text starts with the diastolic part and has no range header.
        /// </summary>
        private string Yqjc_gwys_jcjg(decimal xy1, decimal xy2)
        {
            string xystr = string.Empty;

            if (xy1 != eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                xystr = "【血压】 血压正常值：[90 —140.25／60 —90mmHg]，血压实际值：【" + xy1.ToString() + "/" + xy2.ToString() + "】";

                // The comparison uses < 90 and > 140, so 90 through 140 count as normal; for
                // example, 141 is reported as high.
                if (xy1 < 90)
                {
                    xystr += ",收缩压小于90mmHg：偏低";
                }
                else if (xy1 > 140)
                {
                    xystr += ",收缩压大于140.25mmHg：偏高";
                }
                else
                {
                    xystr += ",收缩压介于90-140.25mmHg：正常";
                }
            }

            if (xy2 != eroStandComm.DefaultValue.DefaultValueForDecimal)
            {
                // Diastolic values below 60 are low and above 90 are high; 60 through 90 inclusive
                // are normal.
                if (xy2 < 60)
                {
                    xystr += ";舒张压小于60mmHg：偏低。";
                }
                else if (xy2 > 90)
                {
                    xystr += ";舒张压大于90mmHg：偏高。";
                }
                else
                {
                    xystr += ";舒张压介于60-90mmHg：正常。";
                }
            }
            return xystr;
        }

        private string Yqjc_gwys_fw(decimal fw, string yz, string yz2)
        {
            string fwstr = string.Empty;
            // The range row is keyed by lb='fwbz' and the whole-week yz2; when no row matches, an
            // empty string is returned and no line is added.
            DataTable dt = DbHelper.Query("select top 1 th10,th90 from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.bz_ycf_yq_bzz where lb='fwbz' and yz='" + yz2 + "'").Tables[0];
            dt.Dispose();
            if (dt.Rows.Count > 0)
            {
                fwstr = "【腹围】 " + yz + "孕周腹围正常值：[";
                // The bounds are converted to integers. Values between th10 and th90, both
                // included, are normal; for example, with 80 and 95, a measurement of 97 is
                // reported as high.
                int qxz = Convert.ToInt16(dt.Rows[0]["th10"]);
                int czz = Convert.ToInt16(dt.Rows[0]["th90"]);
                fwstr += qxz.ToString() + "-" + czz.ToString() + "]cm之间，实际值：" + fw + " cm";
                if (qxz > fw)
                {
                    fwstr += "低于" + qxz.ToString() + ":偏低。";
                }
                else if (czz < fw)
                {
                    fwstr += "高于" + czz.ToString() + ":偏高。";
                }
                else
                {
                    fwstr += "介于" + qxz.ToString() + "-" + czz.ToString() + "之间:正常。";
                }
            }
            return fwstr;
        }

        private string Yqjc_gwys_gg(decimal gg, string yz, string yz2)
        {
            string ggstr = string.Empty;
            // Same lookup and classification as the abdominal helper, but with lb='ggbz' and the
            // fundal height measurement.
            DataTable dt = DbHelper.Query("select top 1 th10,th90 from " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.bz_ycf_yq_bzz where lb='ggbz' and yz='" + yz2 + "'").Tables[0];
            dt.Dispose();
            if (dt.Rows.Count > 0)
            {
                ggstr = "【宫高】 " + yz + "孕周宫高正常值：[";
                int qxz = Convert.ToInt16(dt.Rows[0]["th10"]);
                int czz = Convert.ToInt16(dt.Rows[0]["th90"]);
                ggstr += qxz.ToString() + "-" + czz.ToString() + "]cm之间，实际值：" + gg + " cm";
                if (qxz > gg)
                {
                    ggstr += "低于" + qxz.ToString() + ":偏低。";
                }
                else if (czz < gg)
                {
                    ggstr += "高于" + czz.ToString() + ":偏高。";
                }
                else
                {
                    ggstr += "介于" + qxz.ToString() + "-" + czz.ToString() + "之间:正常。";
                }
            }
            return ggstr;
        }

        #endregion

        #region 产后访视

        /// <summary>
        /// 分页条件中的文本值转义
        /// </summary>
        private static string ChfsSqlValue(string value)
        {
            // Null passes through unchanged. Each apostrophe becomes four, applying once more the
            // doubling that the surrounding filters use for their own quotes ('' around each
            // value).
            return value == null ? value : value.Replace("'", "''''");
        }

        /// <summary>
        /// 产后访视列表
        /// </summary>
        /// <returns></returns>
        public string ChfsGrid()
        {
            // Paging: an index of -1 means the first page, rows 1 to size. Otherwise index is
            // taken as the rows already shown, so index 20 with size 10 requests rows 21 to 30.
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

                StringBuilder sbWhere = new StringBuilder();
                // The base filter keeps only active rows (zt=0) in all four joined tables.
                sbWhere.Append(" and jbzl.zt=0  and cffs.zt=0 and dwdm.zt=0 and xzdq.zt=0");
                if (!string.IsNullOrEmpty(Context.Request["ja"]))
                {
                    sbWhere.Append(" and jbzl.ja =''" + ChfsSqlValue(Context.Request["ja"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["xm"]))
                {
                    sbWhere.Append(" and jbzl.xm like ''%" + ChfsSqlValue(Context.Request["xm"]) + "%''");
                }
                if (!string.IsNullOrEmpty(Context.Request["sfz_hm"]))
                {
                    sbWhere.Append(" and jbzl.sfz_hm =''" + ChfsSqlValue(Context.Request["sfz_hm"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["ycfbh"]))
                {
                    sbWhere.Append(" and jbzl.ycfbh =''" + ChfsSqlValue(Context.Request["ycfbh"]) + "''");
                }
                //获取当前登录人员所属地区的最高地区进行数据判断
                string dqlx = Context.Request["dqlx"];
                // The area root comes from the operator's level and dqid; a requested dqid
                // replaces it only when InOwnArea accepts it.
                string czyzgdq = JGeneral.JString.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (InOwnArea(Context.Request["dqid"], czyzgdq))
                {
                    czyzgdq = Context.Request["dqid"];
                }
                // The root is shortened to a prefix and matched with LIKE 'prefix%'; a missing or
                // unrecognised dqlx adds no area filter at all.
                string dqPrefix = ChfsSqlValue(JGeneral.JString.ShorDqid(czyzgdq));
                switch (dqlx)
                {
                    case "hkdz"://户口所在地
                        sbWhere.Append(" and jbzl.hkdz_dqid like ''" + dqPrefix + "%''");
                        break;
                    case "jtzz"://居住地
                        sbWhere.Append(" and jbzl.jtzz_dqid like ''" + dqPrefix + "%''");
                        break;
                    case "fsdd"://服务机构地区
                        sbWhere.Append(" and xzdq.dqid like ''" + dqPrefix + "%''");
                        break;
                    case "or"://或地区
                        // "or" accepts a row when any of the household, residence or service-unit
                        // area matches, while "and" below requires all three to match.
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + dqPrefix + "%'') or (jbzl.jtzz_dqid like ''" + dqPrefix + "%'') or (xzdq.dqid like ''" + dqPrefix + "%''))");
                        break;
                    case "and"://且地区
                        sbWhere.Append(" and ((jbzl.hkdz_dqid like ''" + dqPrefix + "%'')" +
                                      " and (jbzl.jtzz_dqid like ''" + dqPrefix + "%'')" +
                                      " and (xzdq.dqid like ''" + dqPrefix + "%''))");
                        break;
                }

                if (!string.IsNullOrEmpty(Context.Request["dwid"]))
                {
                    sbWhere.Append(" and cffs.dwid =''" + ChfsSqlValue(Context.Request["dwid"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["fsys"]))
                {
                    sbWhere.Append(" and cffs.fsys =''" + ChfsSqlValue(Context.Request["fsys"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["fsrq1"]))
                {
                    sbWhere.Append(" and cffs.fsrq >=''" + ChfsSqlValue(Context.Request["fsrq1"]) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["fsrq2"]))
                {
                    // The end date is made inclusive by adding one day and using a strict
                    // less-than; text that is not a date throws and is reported through the catch.
                    sbWhere.Append(" and cffs.fsrq <''" + Convert.ToDateTime(Context.Request["fsrq2"]).AddDays(1) + "''");
                }

                // Literals in the field list use doubled quotes, like the filters above, so the
                // image fallback path and visit label are written as ''...''.
                string strField = " cffs.sjid,jbzl.ycfid,jbzl.xm" +
                 ",ISNULL(jbzl.bz,''../../images/tx.png'') as img" +
                 ",jbzl.ycfbh,cffs.chts,convert(varchar,cffs.fsrq,23) as fsrq,cffs.fsyy" +
                 ",cffs.fsys,jbzl.ja" +
                 ",''第''+isnull(convert(varchar,cffs.fscs),''1'')+''次产后访视'' as fscs" +
                 ",case when jbzl.gwycf=1 then " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.GetGwZaColor(''" + _gllx + "'',jbzl.ycfid) else '''' end as gwycf_color" +
                 ",''" + _gllx + "'' as gwgllx,jbzl.gwycf,gwycf.gwjb" +
                 ",isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc" +
                 ",isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc ";
                // The right join keeps basic records with no active high-risk row; for those rows
                // gwjb comes back null.
                string strTable = JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwycf right join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl on jbzl.ycfid=gwycf.ycfid and gwycf.zt=0" +
                                  " inner join " + JDBGeneral.DbHelper._DataBaseFnbj + ".dbo.sj_ycf_chfs_cffs cffs on jbzl.ycfid=cffs.ycfid" +
                                  " inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on cffs.dwid=dwdm.dwid" +
                                  " inner join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid ";
                // Rows are keyed by cffs.sjid and ordered by fsrq descending, and only the range
                // from _index to _eindex is fetched.
                DataSet ds = JImportData.JGetDataSet("cffs.sjid", strTable, strField, _index, _eindex, "cffs.fsrq", "desc", sbWhere.ToString());
                _json.Append(JGeneral.JString.DataSetToAppList(ds, _index, _eindex, _size));

                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // The paged list text from DataSetToAppList is returned as data after its trailing
            // comma is trimmed.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        #endregion
        #endregion
    }
}

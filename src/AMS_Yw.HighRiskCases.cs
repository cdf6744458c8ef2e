/*
 * Serves the mobile high-risk pregnancy case screens with three operations: a paged, filtered case
 * list, the detail of one case, and the actions a management unit takes on a case (accept, record
 * an outcome, close, push up a level). Each method reads its input from Context.Request and writes
 * into the shared class fields _json, strCode and strMsg, which JString.CallBackCode wraps into
 * the reply; none of the methods resets those fields before use. A case's effective level is rgjb
 * when rgszjb is set and gljb otherwise, and every filter, label and level check here follows that
 * rule. The push-up action files tips to upper-level operators at the new level, and the accept
 * action finds that tip by level to answer its sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using JGeneral;
using AppPublic;
using db;
using dbll;
using JDBGeneral;
using eroStandComm;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        /// <summary>
        /// Returns one page of active cases joined with their basic records, newest creation date
        /// first. Each filter comes from an optional request value, and an empty or missing value
        /// adds no condition. The SQL fragments and the row window computed below are passed as
        /// text to JImportData.JGetDataSet.
        /// </summary>
        public string ycfGwycfSearch()
        {
            try
            {
                // size and index are optional, and when absent the class's current _size and
                // _index are used. A non-numeric value makes Convert.ToInt32 throw, and the catch
                // returns that message.
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 asks for the first page; any other value is the count of rows
                // already shown. Example: size 10 and index 20 give _index 21 and _eindex 30, so
                // rows 21 to 30 are returned. Index -1 with size 10 gives rows 1 to 10.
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

                StringBuilder strWhere = new StringBuilder();
                // Only rows whose zt is 0 in both tables are listed. Literals in this fragment are
                // written between doubled quotes, the same form colList uses, so any added
                // condition has to use that form too.
                strWhere.Append(" and jbzl.zt=0 and gwycf.zt=0 ");
                if (!String.IsNullOrEmpty(Context.Request["gwjb"]))
                {
                    strWhere.Append(" and gwycf.gwjb =''" + EscapeWhereValue(Context.Request["gwjb"]) + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["ja"]))
                {
                    strWhere.Append(" and gwycf.ja =''" + EscapeWhereValue(Context.Request["ja"]) + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["xm"]))
                {
                    strWhere.Append(" and jbzl.xm like ''%" + EscapeWhereValue(Context.Request["xm"]) + "%''");
                }
                if (!String.IsNullOrEmpty(Context.Request["gljb"]))
                {
                    // The level filter matches the effective level: gljb when rgszjb is 0 and rgjb
                    // when it is 1. A case that was pushed up is therefore found under its new
                    // level.
                    strWhere.Append(" and ((gwycf.rgszjb=0 and gwycf.gljb =''" + EscapeWhereValue(Context.Request["gljb"]) + "'') or (gwycf.rgszjb=1 and gwycf.rgjb=''" + EscapeWhereValue(Context.Request["gljb"]) + "''))");
                }
                String dqlx = Context.Request["dqlx"];
                String dqid = Context.Request["dqid"];
                // dqlx chooses which area column is prefix-matched against the shortened dqid:
                // hkdz, jtzz, either one (or) or both (and). Any other value, including a missing
                // one, adds no area filter, and dqid is then ignored.
                switch (dqlx)
                {
                    case "hkdz":
                        strWhere.Append(" and jbzl.hkdz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "jtzz":
                        strWhere.Append(" and jbzl.jtzz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%''");
                        break;
                    case "or":
                        strWhere.Append(" and ((jbzl.hkdz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%'') or (jbzl.jtzz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%''))");
                        break;
                    case "and":
                        strWhere.Append(" and ((jbzl.hkdz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%'') and (jbzl.jtzz_dqid like ''" + EscapeWhereValue(JGeneral.JString.ShorDqid(dqid)) + "%''))");
                        break;
                    default:
                        break;
                }
                if (!String.IsNullOrEmpty(Context.Request["rq1"]))
                {
                    strWhere.Append(" and gwycf.jdrq >=''" + EscapeWhereValue(Context.Request["rq1"]) + "''");
                }
                if (!String.IsNullOrEmpty(Context.Request["rq2"]))
                {
                    // rq2 is parsed and moved one day ahead so that the whole end day is included.
                    // Example: an end day D gives jdrq < D+1 at 00:00. An unparsable value throws
                    // and is reported by the catch.
                    strWhere.Append(" and gwycf.jdrq <''" + Convert.ToDateTime(Context.Request["rq2"]).AddDays(1) + "''");
                }
                // These columns supply the fields of each app row. img falls back to a default
                // image path when bz is null. gljbmc gives the manual level name (2 province, 3
                // city, 4 county, 5 township) when rgszjb is 1 and the stored name otherwise.
                // gwgljb echoes _gllx, which is also passed to GetGwZaColor. Each address joins
                // the area name with its detail, and a null part counts as empty.
                string colList = " isnull(jbzl.bz,''../../images/tx.png'') as img,jbzl.ycfid,gwycf.gwycfid,jbzl.xm,convert(varchar,gwycf.jdrq,23) as rq,gwycf.gwjb," + DbHelper._DataBaseFnbj + ".dbo.GetGwys(gwycf.ycfid) as gwys,gwycf.pfzf,case when gwycf.rgszjb=1 and gwycf.rgjb=2 then ''省级'' when  gwycf.rgszjb=1 and gwycf.rgjb=3 then ''市级'' when gwycf.rgszjb=1 and gwycf.rgjb=4 then ''县级'' when gwycf.rgszjb=1 and gwycf.rgjb=5 then ''乡级'' else gwycf.gljbmc end as gljbmc,gwycf.zg,gwycf.ja,jbzl.lxdh,gwycf.jdyy,jbzl.gsd_dqfhmc," + DbHelper._DataBaseFnbj + ".dbo.GetGwZaColor(''" + _gllx + "'',jbzl.ycfid) as gwycf_color,''" + _gllx + "'' as gwgllx,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc ";
                string tableList = DbHelper._DataBaseFnbj + ".dbo.sj_ycf_jbzl jbzl inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwycf on jbzl.ycfid=gwycf.ycfid ";
                // Rows are keyed on jbzl.ycfid, sorted by jbzl.cjrq descending and cut to the
                // _index.._eindex window.
                DataSet YcfDs = JImportData.JGetDataSet("jbzl.ycfid", tableList, colList, _index, _eindex, "jbzl.cjrq", "desc", strWhere.ToString());
                // The list JSON is appended to _json, and its trailing comma is trimmed at return.
                _json.Append(JString.DataSetToAppList(YcfDs, _index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                // Only the message is set here; strCode keeps the value it already had.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // Trailing commas left by the appended JSON pieces are trimmed before CallBackCode
            // wraps the code, message and data.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// Returns the detail of the case named by the gwycfid request value as one object holding
        /// three arrays. gwycf carries display text fields, gwys is empty here, and gwzt carries
        /// the radio states used by the action screen.
        /// </summary>
        public string ycfGwycfRead()
        {
            try
            {
                StringBuilder gwqk = new StringBuilder();
                StringBuilder gwzt = new StringBuilder();
                // A missing or unknown gwycfid gives a null model and the not-found message below,
                // and in that case this method does not set strCode.
                sj_ycf_gwycf Item = dbll.bSjycfgwycf.GetModel(Context.Request["gwycfid"]);
                if (Item != null)
                {
                    // The basic record supplies name, phone and area, and the case record supplies
                    // every other field.
                    sj_ycf_jbzl jbzlItem = dbll.bSjycfjbzl.GetModel(Item.ycfid);
                    gwqk.Append(JString.ModelToJson("xm", jbzlItem.xm, "text", ""));
                    gwqk.Append(JString.ModelToJson("lxdh", jbzlItem.lxdh, "text", ""));
                    gwqk.Append(JString.ModelToJson("jdyy", Item.jdyy, "text", ""));
                    gwqk.Append(JString.ModelToJson("gsd_dqfhmc", jbzlItem.gsd_dqfhmc, "text", ""));
                    gwqk.Append(JString.ModelToJson("gwycfid", Item.gwycfid, "text", ""));
                    gwqk.Append(JString.ModelToJson("ycfid", Item.ycfid, "text", ""));
                    gwqk.Append(JString.ModelToJson("rq", JString.DefulteValue(Item.jdrq), "text", ""));
                    gwqk.Append(JString.ModelToJson("zfcs", JString.DefulteValue(Item.sfcs), "text", ""));
                    gwqk.Append(JString.ModelToJson("pfzf", JString.DefulteValue(Item.pfzf), "text", ""));
                    gwqk.Append(JString.ModelToJson("gwjb", JString.DefulteValue(Item.gwjb), "text", ""));
                    gwqk.Append(JString.ModelToJson("yz", JString.DefulteValue(Item.jdyz), "text", ""));
                    // When the level was set by hand, the label comes from rgjb. Both 5 and any
                    // value outside 2 to 5 read as township. Otherwise the stored gljbmc text is
                    // used.
                    if (Item.rgszjb)
                    {
                        string gljbmc = "乡级";
                        switch (Item.rgjb)
                        {
                            case 5:
                                gljbmc = "乡级";
                                break;
                            case 4:
                                gljbmc = "县级";
                                break;
                            case 3:
                                gljbmc = "市级";
                                break;
                            case 2:
                                gljbmc = "省级";
                                break;
                        }
                        gwqk.Append(JString.ModelToJson("gljbmc", JString.DefulteValue(gljbmc), "text", ""));
                    }
                    else
                    {
                        gwqk.Append(JString.ModelToJson("gljbmc", JString.DefulteValue(Item.gljbmc), "text", ""));
                    }
                    gwzt.Append(JString.ModelToJson("rgszjb", Item.rgszjb, "radio", ""));
                    // cl is reported as true when any one of the five per-level handled flags is
                    // set, so this reply does not show which level accepted the case.
                    if (Item.cl_sheng == true || Item.cl_shi == true || Item.cl_xian == true || Item.cl_xiang == true || Item.cl_cun == true)
                    {
                        gwzt.Append(JString.ModelToJson("cl", true, "radio", ""));
                    }
                    else
                    {
                        gwzt.Append(JString.ModelToJson("cl", false, "radio", ""));
                    }
                    gwzt.Append(JString.ModelToJson("ja", Item.ja, "radio", ""));
                    gwzt.Append(JString.ModelToJson("zg", Item.zg, "radio", ""));
                    // Trailing commas are trimmed from each list before it is wrapped in brackets.
                    // The comma after the whole object is trimmed at return.
                    _json.AppendFormat("{{\"gwycf\":{0},\"gwys\":{1},\"gwzt\":{2}}},", "[" + gwqk.ToString().TrimEnd(new char[] { ',' }) + "]", "[]", "[" + gwzt.ToString().TrimEnd(new char[] { ',' }) + "]");
                    strCode = JString._ok;
                    strMsg = "数据获取成功";
                }
                else
                {
                    // strCode is not touched on this path.
                    strMsg = "没有找到对应的数据";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// Applies the action named by the lx request value to the case found by gwycfid. gl
        /// accepts the case at the operator's level, zg records an outcome and closes the case, ja
        /// closes it, and ts pushes it one level up. Branches only queue SQL statements and push
        /// messages. Nothing is written unless a branch sets noClDyb; then the statements run
        /// together and the messages are sent. An unknown lx changes nothing and returns the
        /// current strCode and strMsg.
        /// </summary>
        public string ycfGwycfDo()
        {
            try
            {
                // sql gathers the statements for a single ExecuteSqlTran call. list2 gathers the
                // push messages, which are sent only after that call returns.
                ArrayList sql = new ArrayList();
                DataTable GwysDt = new DataTable();
                List<objTsxx> list2 = new List<objTsxx>();
                string gwycfid = Context.Request["gwycfid"];
                string lx = Context.Request["lx"];
                string sm = Context.Request["sm"];
                // Set only once a branch has passed its checks. It gates the database write, the
                // ok code and the push messages at the end.
                bool noClDyb = false;
                sj_ycf_gwycf Item2 = dbll.bSjycfgwycf.GetModel(gwycfid);
                if (Item2 != null)
                {
                    if (lx == "gl")
                    {
                        byte currentGljb=99;
                        // FnbjGwycfCzyGwgljb yields the operator's management level. When it
                        // returns false, its message stays in strMsg and the branch does nothing
                        // more.
                        if (FnbjGwycfCzyGwgljb(out currentGljb,out strMsg))
                        {
                            bool canClGw = false;
                            // The operator may accept only at the case's effective level: rgjb
                            // when it was set by hand, gljb otherwise.
                            if (Item2.rgszjb)
                            {
                                if (currentGljb != Item2.rgjb)
                                {
                                    strMsg = "当前管理级别和当前高危级别不一致";
                                }
                                else
                                {
                                    canClGw = true;
                                }
                            }
                            else
                            {
                                if (currentGljb != Item2.gljb)
                                {
                                    strMsg = "当前管理级别和当前高危级别不一致";
                                }
                                else
                                {
                                    canClGw = true;
                                }
                            }
                            if (canClGw)
                            {
                                sj_ycf_jbzl ycfItem = dbll.bSjycfjbzl.GetModel(Item2.ycfid);
                                // Levels 6 down to 2 map to village, township, county, city and
                                // province, and the matching handled flag, operator name and time
                                // are set. For any other level no flag is set, but the update is
                                // still queued.
                                switch (currentGljb)
                                {
                                    case 6:
                                        Item2.cl_cun = true;
                                        Item2.cl_cun_clczyxm = Czy.xm;
                                        Item2.cl_cun_clrq = DateTime.Now;
                                        break;
                                    case 5:
                                        Item2.cl_xiang = true;
                                        Item2.cl_xiang_clczyxm = Czy.xm;
                                        Item2.cl_xiang_clrq = DateTime.Now;
                                        break;
                                    case 4:
                                        Item2.cl_xian = true;
                                        Item2.cl_xian_clczyxm = Czy.xm;
                                        Item2.cl_xian_clrq = DateTime.Now;
                                        break;
                                    case 3:
                                        Item2.cl_shi = true;
                                        Item2.cl_shi_clczyxm = Czy.xm;
                                        Item2.cl_shi_clrq = DateTime.Now;
                                        break;
                                    case 2:
                                        Item2.cl_sheng = true;
                                        Item2.cl_sheng_clczyxm = Czy.xm;
                                        Item2.cl_sheng_clrq = DateTime.Now;
                                        break;
                                }
                                sql.Add(dbll.bSjycfgwycf.UpdateSql(Item2));
                                noClDyb = true;

                                // currentJb is the effective level again. gljg names the unit for
                                // the reply text and defaults to province for levels outside 2 to
                                // 5.
                                byte currentJb = Item2.gljb;
                                if (Item2.rgszjb)
                                {
                                    currentJb = Item2.rgjb;
                                }
                                string gljg="省级高危管理单位";
                                switch (currentJb)
                                {
                                    case 2:
                                        gljg = "省级高危管理单位";
                                        break;
                                    case 3:
                                        gljg = "市级高危管理单位";
                                        break;
                                    case 4:
                                        gljg = "县级高危管理单位";
                                        break;
                                    case 5:
                                        gljg = "乡级高危管理单位";
                                        break;
                                }

                                // Looks for an active tip on this case filed at the current level,
                                // which is the level where the ts branch files its requests. If
                                // one is found, a reply tip and a push message go back to the
                                // operator who sent it. If none exists, the acceptance is still
                                // saved, with no reply.
                                object objsyxsj = DbHelper.GetSingle("select sjid from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips where zt=0 and dyb='sj_ycf_gwycf' and dybid='"+Item2.gwycfid+"' and sjjb='"+currentJb+"'");
                                if (objsyxsj != null)
                                {
                                    sj_ycf_tips sycftipsItem = dbll.bSjycftips.GetModel(objsyxsj.ToString());
                                    sj_ycf_tips ycftipsItem = new sj_ycf_tips();
                                    ycftipsItem.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                    ycftipsItem.sjmc = "高危专案受理";
                                    ycftipsItem.lb = "fnbj_tips";
                                    // The reply is filed one level lower than the case's level,
                                    // which is the level the request came from. Example: a city
                                    // case (3) replies at county level, so 3 becomes 4.
                                    ycftipsItem.sjjb =Convert .ToByte (Convert.ToInt16(currentJb)+1);
                                    ycftipsItem.dyb = "sj_ycf_gwycf";
                                    ycftipsItem.dybid = Item2.gwycfid;
                                    ycftipsItem.send_czyid = Czy.czyid;
                                    ycftipsItem.send_czyxm = Czy.xm;
                                    ycftipsItem.send_lr = "高危孕产妇" + ycfItem.xm + "已于" + DateTime.Now.ToString( ) + "由"+gljg+"受理";
                                    ycftipsItem.send_rq = DateTime.Now;
                                    // The reply is addressed to the sender of the tip found above.
                                    ycftipsItem.js_czyid = sycftipsItem.send_czyid;
                                    ycftipsItem.js_czyxm = sycftipsItem.send_czyxm;
                                    ycftipsItem.js = false;
                                    ycftipsItem.zt = 0;
                                    ycftipsItem.last_modified = DateTime.Now;
                                    sql.Add(dbll.bSjycftips.AddSql(ycftipsItem));

                                    // The push message goes to that same sender as a plain ('pt')
                                    // message with the cdid 2003 used by every branch.
                                    objTsxx ts3 = new objTsxx();
                                    ts3.tslx = "zd";
                                    ts3.jsdx = "czy";
                                    ts3.dyb = "sj_ycf_gwycf";
                                    ts3.dybid = Item2.gwycfid;
                                    ts3.czyid = sycftipsItem.send_czyid;
                                    ts3.xxlx = "pt";
                                    ts3.xxlx_url = "";
                                    ts3.cdid = "2003";
                                    ts3.title = "高危专案受理";
                                    ts3.xx = "您发出的高危专案已经由上级管理";
                                    ts3.xxlx_xz_yymc = string.Empty;
                                    ts3.xxlx_xz_tkbt = string.Empty;
                                    ts3.xxlx_xz_xzdz = string.Empty;
                                    ts3.xxlx_xz_tkbt = string.Empty;
                                    list2.Add(ts3);
                                }
                            }
                        }
                        // These two statements are queued even when the level check failed, but
                        // they run only if noClDyb was set above. The first marks this operator's
                        // push records for the case as read and handled, with read model PC. The
                        // second marks tips to this operator for the case as received.
                        sql.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_tsxx set yd=1,yd_model='PC',ydsj=GETDATE(),cl=1,clsj=GETDATE() where jsrid='" + Czy.czyid + "' and jsdx='czy' and dyb='sj_ycf_gwycf' and dybid='" + Item2.gwycfid + "'");
                        sql.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips set js=1,js_rq=GETDATE() where js_czyid='"+Czy.czyid+"' and dyb='sj_ycf_gwycf' and dybid='" + Item2.gwycfid + "'");
                    }
                    else if (lx == "zg")
                    {
                        // strCode is set to error at the start, so every failed check below
                        // returns an error code.
                        byte currentGljb = 99;
                        strCode = JString._error;
                        strMsg = string.Empty;
                        if (FnbjGwycfCzyGwgljb(out currentGljb, out strMsg))
                        {
                            // The case's effective level must equal the operator's level.
                            byte gwgljb = Item2.gljb;
                            if (Item2.rgszjb)
                            {
                                gwgljb = Item2.rgjb;
                            }
                            if (currentGljb != gwgljb)
                            {
                                strMsg = "高危专案所处级别与当前高危管理单位级别不一致";
                            }
                            else
                            {
                                // Recording an outcome also closes the case, filling the ja fields
                                // the same way the ja branch does.
                                Item2.zg = true;
                                Item2.zgdw = Czy.mc;
                                Item2.zgrq = DateTime.Now;
                                Item2.zgys = Czy.xm;
                                Item2.zgyy = sm;
                                Item2.ja = true;
                                Item2.jarq = DateTime.Now;
                                Item2.jays = Czy.xm;
                                Item2.jayy = Czy.mc;
                                sql.Add(dbll.bSjycfgwycf.UpdateSql(Item2));

                                // Active risk-factor rows of the case that have no outcome yet are
                                // read from the _dataBaseName database. Each one is stamped with
                                // the same time and note sm.
                                GwysDt = DbHelper.Query("select gwycfysid from " + _dataBaseName + ".dbo.sj_ycf_gwycf_gwys where zt=0 and gwycfid='" + Item2.gwycfid + "' and zg=0").Tables[0];
                                GwysDt.Dispose();
                                foreach (DataRow gwysDr in GwysDt.Rows)
                                {
                                    // A row whose model does not load is skipped.
                                    sj_ycf_gwycf_gwys gwysItem = dbll.bSjycfgwycfgwys.GetModel(gwysDr["gwycfysid"].ToString());
                                    if (gwysItem != null)
                                    {
                                        gwysItem.zg = true;
                                        gwysItem.zgsj = DateTime.Now;
                                        gwysItem.zgsm = sm;
                                        sql.Add(dbll.bSjycfgwycfgwys.UpdateSql(gwysItem));
                                    }
                                }

                                // Clearing gwycf on the basic record removes the high-risk mark
                                // from the person.
                                sj_ycf_jbzl ycfjbItem = dbll.bSjycfjbzl.GetModel(Item2.ycfid);
                                if (ycfjbItem != null)
                                {
                                    ycfjbItem.gwycf = false;
                                    sql.Add(dbll.bSjycfjbzl.UpdateSql(ycfjbItem));
                                }
                                // The notice goes to the person the case belongs to: jsdx is ycf
                                // and the recipient id is the ycfid.
                                objTsxx ts3 = new objTsxx();
                                ts3.tslx = "zd";
                                ts3.jsdx = "ycf";
                                ts3.dyb = "sj_ycf_gwycf";
                                ts3.dybid = Item2.gwycfid;
                                ts3.czyid = Item2.ycfid;
                                ts3.xxlx = "pt";
                                ts3.xxlx_url = "";
                                ts3.cdid = "2003";
                                ts3.title = "高危专案转归通知";
                                ts3.xx = "您的高危情况经过管理,现在已经转归";
                                ts3.xxlx_xz_yymc = string.Empty;
                                ts3.xxlx_xz_tkbt = string.Empty;
                                ts3.xxlx_xz_xzdz = string.Empty;
                                ts3.xxlx_xz_tkbt = string.Empty;
                                list2.Add(ts3);
                                noClDyb = true;
                            }
                        }
                    }
                    else if (lx == "ja")
                    {
                        byte currentGljb = 99;
                        strCode = JString._error;
                        strMsg = string.Empty;
                        // This branch applies the same level rule but computes the effective level
                        // before calling the helper.
                        byte gwgljb = Item2.gljb;
                        if (Item2.rgszjb)
                        {
                            gwgljb = Item2.rgjb;
                        }
                        if (!FnbjGwycfCzyGwgljb(out currentGljb, out strMsg))
                        {
                            // The helper's message is returned.
                        }
                        else if (currentGljb != gwgljb)
                        {
                            strMsg = "高危档案所处级别与当前高危管理单位级别不一致";
                        }
                        else
                        {
                            // Closing fills the same ja fields as the zg branch, but it leaves the
                            // outcome fields and the risk-factor rows unchanged.
                            Item2.ja = true;
                            Item2.jarq = DateTime.Now;
                            Item2.jays = Czy.xm;
                            Item2.jayy = Czy.mc;
                            sql.Add(dbll.bSjycfgwycf.UpdateSql(Item2));

                            sj_ycf_jbzl ycfjbItem = dbll.bSjycfjbzl.GetModel(Item2.ycfid);
                            if (ycfjbItem != null)
                            {
                                ycfjbItem.gwycf = false;
                                // The note sm is appended to bz after a semicolon, so an empty bz
                                // gives a value that starts with the separator.
                                ycfjbItem.bz = ycfjbItem.bz + ";" + sm;
                                sql.Add(dbll.bSjycfjbzl.UpdateSql(ycfjbItem));
                            }
                            // As in zg, the notice goes to the person the case belongs to, with a
                            // closing title and text.
                            objTsxx ts3 = new objTsxx();
                            ts3.tslx = "zd";
                            ts3.jsdx = "ycf";
                            ts3.dyb = "sj_ycf_gwycf";
                            ts3.dybid = Item2.gwycfid;
                            ts3.czyid = Item2.ycfid;
                            ts3.xxlx = "pt";
                            ts3.xxlx_url = "";
                            ts3.cdid = "2003";
                            ts3.title = "高危孕情结案通知";
                            ts3.xx = "您的高危孕情经过管理,现在已经结案,高危已经排除";
                            ts3.xxlx_xz_yymc = string.Empty;
                            ts3.xxlx_xz_tkbt = string.Empty;
                            ts3.xxlx_xz_xzdz = string.Empty;
                            ts3.xxlx_xz_tkbt = string.Empty;
                            list2.Add(ts3);

                            noClDyb = true;
                        }
                    }
                    else if (lx == "ts")
                    {
                        byte currentGljb = 99;
                        if (FnbjGwycfCzyGwgljb(out currentGljb, out strMsg))
                        {
                            // nowgljb is the effective level. The 5 is only a starting value, and
                            // both branches below replace it.
                            byte nowgljb = 5;
                            if (Item2.rgszjb)
                            {
                                nowgljb = Item2.rgjb;
                            }
                            else
                            {
                                nowgljb = Item2.gljb;
                            }
                            // Level 2 is the top (province), so a province case cannot be pushed
                            // any further.
                            if (nowgljb == 2)
                            {
                                strMsg = "当前级别已是最高级";
                            }
                            else if (nowgljb != currentGljb)
                            {
                                strMsg = "当前高危管理单位级别和当前高危档案不在同一级";
                            }
                            else
                            {
                                // Moving up means subtracting one, and setting rgszjb makes the
                                // new value the effective level. Example: a county case at 4
                                // becomes 3 (city). Clearing every handled flag leaves the case
                                // unaccepted until the upper level runs the gl action.
                                Item2.rgjb = Convert.ToByte(Convert.ToInt16(nowgljb) - 1);
                                Item2.rgszjb = true;
                                Item2.last_modified = DateTime.Now;
                                Item2.cl_sheng = false;
                                Item2.cl_shi = false;
                                Item2.cl_xian = false;
                                Item2.cl_xiang = false;
                                Item2.cl_cun = false;
                                sql.Add(dbll.bSjycfgwycf.UpdateSql(Item2));

                                // Upper-level operators are found by an area prefix of the current
                                // operator's area id and a role list, both of which depend on the
                                // level being left. From city (3) the first 2 characters are used,
                                // from county (4) the first 4, and from township (5) the first 6.
                                // Any other level uses the whole id and the default role list.
                                string dqid = Czy.xzdqid;
                                string jsList = "05002";
                                switch (nowgljb)
                                {
                                    case 3:
                                        dqid = Czy.xzdqid.Substring(0, 2);
                                        jsList = "02002";
                                        break;
                                    case 4:
                                        dqid = Czy.xzdqid.Substring(0, 4);
                                        jsList = "03002";
                                        break;
                                    case 5:
                                        dqid = Czy.xzdqid.Substring(0, 6);
                                        jsList = "04002";
                                        break;
                                }
                                // GetCzyByDqJs fills GwysDt by reference with rows carrying czyid
                                // and xm. When it returns false nothing is written, and the
                                // not-found message is returned.
                                if (dbll.bDmqxglczy.GetCzyByDqJs(dqid, jsList, ref GwysDt))
                                {
                                    foreach (DataRow syDr in GwysDt.Rows)
                                    {
                                        sj_ycf_tips tipsItem = new sj_ycf_tips();
                                        tipsItem.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                        tipsItem.sjmc = "高危孕情管理申请";
                                        tipsItem.lb = "fnbj_msg";
                                        // rgszjb was just set, so this is the new, higher level.
                                        // The gl branch at that level finds the tip by this value.
                                        if (Item2.rgszjb)
                                        {
                                            tipsItem.sjjb = Item2.rgjb;
                                        }
                                        else
                                        {
                                            tipsItem.sjjb = Item2.gljb;
                                        }
                                        tipsItem.dyb = "sj_ycf_gwycf";
                                        tipsItem.dybid = Item2.gwycfid;
                                        tipsItem.send_czyid = Czy.czyid;
                                        tipsItem.send_czyxm = Czy.xm;
                                        tipsItem.send_lr = "高危孕情管理申请(" + sm + ")";
                                        tipsItem.send_rq = DateTime.Now;
                                        tipsItem.js_czyid = syDr["czyid"].ToString();
                                        tipsItem.js_czyxm = syDr["xm"].ToString();
                                        tipsItem.js = false;
                                        tipsItem.zt = 0;
                                        tipsItem.last_modified = DateTime.Now;
                                        sql.Add(dbll.bSjycftips.AddSql(tipsItem));

                                        // The popup ('tc') push tells each upper-level operator
                                        // that a request is waiting.
                                        objTsxx ts3 = new objTsxx();
                                        ts3.tslx = "zd";
                                        ts3.jsdx = "czy";
                                        ts3.dyb = "sj_ycf_gwycfl";
                                        ts3.dybid = Item2.gwycfid;
                                        ts3.czyid = syDr["czyid"].ToString();
                                        ts3.xxlx = "tc";
                                        ts3.xxlx_url = "";
                                        ts3.cdid = "2003";
                                        ts3.title = "高危专案管理申请";
                                        ts3.xx = "有新的高危专案管理申请,请及时管理";
                                        ts3.xxlx_xz_yymc = string.Empty;
                                        ts3.xxlx_xz_tkbt = string.Empty;
                                        ts3.xxlx_xz_xzdz = string.Empty;
                                        ts3.xxlx_xz_tkbt = string.Empty;
                                        list2.Add(ts3);

                                        // Because this is built inside the loop, one score
                                        // snapshot row is queued for every recipient operator.
                                        // Each row copies the case's current scores, factors and
                                        // grade.
                                        sj_ycf_gwycf_pf pfItem = new sj_ycf_gwycf_pf();
                                        pfItem.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                                        pfItem.ycfid = Item2.ycfid;
                                        pfItem.rq = DateTime.Now;
                                        pfItem.cs = false;
                                        pfItem.sjmc = "向上推送";
                                        pfItem.sjlb = JString.YzToStr(Item2.jdyz2);
                                        pfItem.yz = Item2.jdyz;
                                        // yz2 is set only when jdyz2 differs from the
                                        // DefaultValueForInt sentinel; otherwise the model keeps
                                        // its own default.
                                        if (Item2.jdyz2 != DefaultValue.DefaultValueForInt)
                                        {
                                            pfItem.yz2 = Convert.ToByte(Item2.jdyz2);
                                        }
                                        pfItem.dyb = "sj_ycf_gwycf";
                                        pfItem.dybid = Item2.ycfid;
                                        pfItem.gwjb = Item2.gwjb;
                                        pfItem.gwbz = Item2.gwbz;
                                        pfItem.pfa = Item2.pfa;
                                        pfItem.pfb = Item2.pfb;
                                        pfItem.pfc = Item2.pfc;
                                        pfItem.pfd = Item2.pfd;
                                        pfItem.pfzf = Item2.pfzf;
                                        pfItem.dwmc = Czy.mc;

                                        // The active risk-factor names of the case are joined with
                                        // commas and the trailing comma is dropped. Example: rows
                                        // A and B give A,B, and no rows give an empty string. This
                                        // query runs once per recipient.
                                        StringBuilder sb = new StringBuilder();
                                        DataTable TempDt = DbHelper.Query("select gwys from " + _dataBaseName + ".dbo.sj_ycf_gwycf_gwys where zt=0 and gwycfid='" + Item2.gwycfid + "'").Tables[0];
                                        TempDt.Dispose();
                                        foreach (DataRow tempdr in TempDt.Rows)
                                        {
                                            sb.Append(tempdr["gwys"] + ",");
                                        }
                                        pfItem.gwys = sb.ToString().TrimEnd(new char[] { ',' });

                                        pfItem.zt = 0;
                                        pfItem.cjrq = DateTime.Now;
                                        pfItem.cjczyxm = Czy.xm;
                                        pfItem.jqid = Item2.jqid;
                                        sql.Add(dbll.bSjycfgwycfpf.AddSql(pfItem));
                                    }
                                    // Set whenever the lookup returns true, so the level change is
                                    // saved even when GwysDt holds no rows.
                                    noClDyb = true;
                                }
                                else {
                                    // noClDyb stays false here, so the level change queued above
                                    // is not run.
                                    strMsg = "没有找到上级高危管理单位";
                                }
                            }
                        }
                    }
                    // All queued statements go to one ExecuteSqlTran call. If it throws, the catch
                    // reports the message and no push messages are sent.
                    if (noClDyb)
                    {
                        DbHelper.ExecuteSqlTran(sql);
                        strCode = JString._ok;
                        strMsg = "提交成功";
                        // Push messages are sent only after the statements have run.
                        AppLogin.SystemPushMsg(list2, true);
                    }
                }
                else
                {
                    // No branch runs when the case is not found.
                    strMsg = "没有找到对应的高危专案";
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            // This method appends nothing to _json itself, so the data part holds only what the
            // field already contained.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
    }
}

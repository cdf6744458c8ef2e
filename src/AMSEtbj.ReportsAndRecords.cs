/*
 * Serves mobile requests for child health records: report payloads, stored photos, a child's full
 * record set, and saving edited records. Every method reads its inputs from Context.Request,
 * builds SQL text by concatenation (doubling single quotes in each quoted value), and turns
 * DataSet tables into JArray values under fixed keys. Outcome is carried in the shared strCode,
 * strMsg, resultMsg and _json fields, which each string-returning method finally hands to
 * JString.CallBackCode. strMsg doubles as the validation flag: any missing input appends text to
 * it, and work proceeds only while it is still empty.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.SessionState;
using System.Data;
using System.Text;

using JGeneral;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JDBGeneral;
using HtmlAgilityPack;
using eroStandComm;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// Static, so one value is shared by every instance and every request in the process.
        /// </summary>
        private static string Param = string.Empty;

        /// <summary>
        /// 成长档案标准体检曲线
        /// </summary>
        /// <returns></returns>
        public string getJkjcbg()
        {
            // Any exception thrown below, including a missing first row, ends in the catch, which
            // appends the exception message to strMsg.
            try
            {
                string strUserid = Context.Request["userid"];   //用户身份
                string strAppId = Context.Request["appid"];
                string strAppIP = Context.Request["appip"];
                string strSjid = Context.Request["sjid"];
                // Each missing input appends its own text to strMsg, so the query block below runs
                // only when appid, appip and sjid are all present and strMsg was empty on entry.
                if (string.IsNullOrEmpty(strAppId)) strMsg = strMsg + "App身份不能为空；";
                if (string.IsNullOrEmpty(strAppIP)) strMsg = strMsg + "App ip不能为空；";
                if (string.IsNullOrEmpty(strSjid)) strMsg = strMsg + "指定检查数据不能为空;";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Doubling single quotes keeps the value inside its quoted literal in the tjid
                    // filter and in the later procedure call.
                    strSjid = strSjid.Replace("'", "''");
                    StringBuilder sb = new StringBuilder();
                    sb.Append(" select etid, rq,sznl,yl,yyrq,yyys,tz,tz_lcpj6 as tzpj,sc,sc_lcpj6 as sgpj,sgtz_lcpj6 as sgtzpj,tw,tw_pj,xss,xss_pj,ys,jcdwid,jcdwmc,jcys,lrr ");
                    sb.Append(" , tgfypj, fzjc_hxbjs as hxbjs, fzjc_hxbjs_pj as hxbjspj, fzjc_hxbyj as hxbyj, fzjc_hxbyj_pj as yxbyjpj, hyjc_vd as vd, hyjc_vd_jg as vdpj ");
                    sb.Append("  , fzjc_ddst as ddst, ddst_pj as ddstpj, sjfy, sjfy_zk as sjfypj, gmd_jc as gmd, gmd as gmdpj, jbsj, qdsj, bjzt ");
                    sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc where tjid = '" + strSjid + "'");
                    // Tables[0] is the only result set of this single SELECT; the row found drives
                    // every later query.
                    DataTable dt = DbHelper.Query(sb.ToString()).Tables[0];
                    // Rows[0] assumes tjid matched a row; with no match this throws and the
                    // request ends with the exception text.
                    string etid = dt.Rows[0]["etid"].ToString().Replace("'", "''");
                    // Convert.ToByte accepts only 0 to 255, so a larger or non-numeric yl throws
                    // here and ends in the catch.
                    byte yl = Convert.ToByte(dt.Rows[0]["yl"].ToString());
                    // rq is normalised to yyyy-MM-dd so it can be compared as a date literal in
                    // the history query.
                    string rq = Convert.ToDateTime(dt.Rows[0]["rq"].ToString()).ToString("yyyy-MM-dd");
                    string jcdwid = dt.Rows[0]["jcdwid"].ToString().Replace("'", "''");
                    // The whole row set is kept as JSON before the table is disposed; it becomes
                    // the "jcsj" key.
                    JArray jkjcarray = JArray.Parse(JsonHelper.SerializeObject(dt));
                    dt.Dispose();
                    sb.Clear();
                    //基本资料
                    sb.Append("select etid,xm,xb,csrq,mq_xm as mq,fq_xm as fq,gsdwmc from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + etid + "'");
                    // xb read from this row becomes the filter for all four standard tables, so
                    // this query must run before they are built.
                    DataTable dt1 = DbHelper.Query(sb.ToString()).Tables[0];
                    string xb = dt1.Rows[0]["xb"].ToString().Replace("'", "''");
                    JArray jbxxarray = JArray.Parse(JsonHelper.SerializeObject(dt1));
                    dt1.Dispose();
                    sb.Clear();
                    //获取当前地区
                    sb.Append("select dqz ");
                    // The join keeps a row only where the unit's dqid, cut to its first six
                    // characters, equals a xzjb 4 entry in dm_xzdq, and the dm_xtsz row has dm
                    // 'etbj_who'.
                    sb.Append("from " + DbHelper._DataBaseDm + ".dbo.dm_xtsz xtsz inner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on xtsz.dqid = xzdq.dqid and xzdq.xzjb = 4 ");
                    sb.Append("inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on dwdm.dwid = '" + jcdwid + "' and left(dwdm.dqid, 6) = xzdq.dqid ");
                    sb.Append("where xtsz.dm = 'etbj_who' ");
                    DataTable dt1x = DbHelper.Query(sb.ToString()).Tables[0];
                    // Default used when the lookup returns no row or a null dqz; otherwise the
                    // stored dqz replaces it.
                    string dldm = "WHO2006";
                    if (dt1x.Rows.Count > 0)
                    {
                        if (dt1x.Rows[0]["dqz"] is DBNull == false) dldm = dt1x.Rows[0]["dqz"].ToString().Replace("'", "''");
                    }
                    dt1x.Dispose();
                    string strnl = string.Empty;
                    string strYl = string.Empty;
                    // strYl bounds the rows taken from bz_et_nltz, nlsg and nltw; for example yl
                    // 30 gives " and yl<37" and yl 40 gives " and yl<109 ".
                    if (yl < 37) strYl = " and yl<37"; else strYl = " and yl<109 ";
                    // strnl picks the bz_et_sgtz band: yl 12 gives nl='0-2', while yl 30 or 40
                    // both give nl='2-5'.
                    if (yl < 24) strnl = "nl='0-2'"; else strnl = "nl='2-5'";
                    sb.Clear();
                    //获取百分位数标准
                    sb.Append("select yl,et_3,et_2,et_1,pjz,et1,et2,et3 from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_nltz where dl='" + dldm + "' and xb='" + xb + "' " + strYl + "; ");
                    sb.Append("select yl,et_3,et_2,et_1,pjz,et1,et2,et3 from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_nlsg where dl='" + dldm + "' and xb='" + xb + "' " + strYl + "; ");
                    sb.Append("select nl,sg,et_3,et_2,et_1,pjz,et1,et2,et3 from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz where dl = '" + dldm + "' and xb = '" + xb + "' and " + strnl + "; ");
                    sb.Append("select yl,et_3,et_2,et_1,pjz,et1,et2,et3 from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_nltw where dl='" + dldm + "' and xb='" + xb + "' " + strYl + "; ");
                    //获取到不晚于当前检查日期的历史体检记录
                    sb.Append("select etid,rq,yl,sc,tz,tjlb,jcdwid,jcdwmc from " + DbHelper._DataBaseEtbj + ".dbo.vw_etbj_tjzl_all where etid = '" + etid + "' and rq <=  '" + rq + "'; ");
                    //获取到不大于当前月龄的体温曲线
                    sb.Append("select etid,rq,yl,tw from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc where etid = '" + etid + "' and tw is not null and yl <=  " + yl.ToString() + " ; ");
                    // The procedure gets etid, the table name and the escaped sjid; its result set
                    // comes last in the batch.
                    sb.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.eap_etjkfw_myddc '" + etid + "','sj_etbj_jkjc','" + strSjid + "'");
                    // All seven statements run as one batch and the DataSet holds their results in
                    // statement order: 0 to 3 are the four standard tables, 4 the history view, 5
                    // the tw rows, 6 the procedure output. Adding or reordering an Append shifts
                    // these indices.
                    DataSet ds = DbHelper.Query(sb.ToString());
                    JArray myddczarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[6]));  //当前mydp体检情况
                    JArray tzbzarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    JArray sgbzarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
                    JArray sgtzarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[2]));
                    JArray twbzarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[3]));
                    JArray lcjcarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[4]));
                    JArray twjcarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[5]));
                    ds.Dispose();
                    // Output keys: myddc, jbxx, jcsj, tzbz, sgbz, sgtz, twbz, lcjc and twjc; each
                    // holds the matching table serialized as an array of row objects.
                    JObject jarranges = new JObject(); //数据包
                    jarranges.Add("myddc", myddczarray);
                    jarranges.Add("jbxx", jbxxarray);
                    jarranges.Add("jcsj", jkjcarray);
                    jarranges.Add("tzbz", tzbzarray);
                    jarranges.Add("sgbz", sgbzarray);
                    jarranges.Add("sgtz", sgtzarray);
                    jarranges.Add("twbz", twbzarray);
                    jarranges.Add("lcjc", lcjcarray);
                    jarranges.Add("twjc", twjcarray);
                    // Appended to _json, so text already in that buffer is kept ahead of this
                    // object.
                    _json.Append(JsonHelper.SerializeObject(jarranges));
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    // On validation failure the accumulated message is also copied into resultMsg,
                    // and strCode is left as it was.
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                strMsg = strMsg + ex.Message;
                resultMsg = strMsg;
            }
            // Trailing commas are trimmed from _json before it is passed as the "data" payload.
            return JString.CallBackCode(strCode, strMsg, "data", this._json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取图片，指定业务对象，业务对象索引,照片类型；
        /// </summary>
        /// <returns></returns>
        public byte[] getOneDBImage()
        {
            // Returns raw image bytes, or null on any missing input, unmatched row, null img or
            // exception; strMsg is only written for missing inputs.
            try
            {
                string strBm = Context.Request["bm"];
                string strZj = Context.Request["zj"];
                string strZdm = Context.Request["zdm"];
                if (string.IsNullOrEmpty(strBm)) strMsg = strMsg + "业务对象不能为空；";
                if (string.IsNullOrEmpty(strZj)) strMsg = strMsg + "业务对象索引不能为空；";
                if (string.IsNullOrEmpty(strZdm)) strMsg = strMsg + "项目名称不能为空； ";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Only rows with zt=0 are searched, matched on all three of bm, zj and zdm;
                    // only the first match is read.
                    string strSql = "select bm,zj,zdm,img from " + DbHelper._DataBasePhoto + ".dbo.sj_zp where zt=0 and bm='" + strBm.Replace("'", "''") + "' and zj='" + strZj.Replace("'", "''") + "' and zdm='" + strZdm.Replace("'", "''") + "' ";
                    MemoryStream ms = null;
                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    // With no rows, Rows[0] throws and the catch returns null.
                    if (dt.Rows[0]["img"] is DBNull == false)
                    {
                        var t = (byte[])dt.Rows[0]["img"];
                        // The stream wraps the stored byte array, covering its whole length.
                        ms = new MemoryStream(t, 0, t.Length);
                    }
                    dt.Dispose();
                    if (ms != null)
                    {
                        // Read copies the stream's full length into a new array, so the bytes
                        // returned are a separate copy of the column value.
                        int StreamLength = (int)ms.Length;
                        byte[] image = new byte[StreamLength];
                        int tempInt = ms.Read(image, 0, StreamLength);
                        return image;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取图片，指定业务对象，业务对象索引,照片类型；并转换为base64格式图片
        /// </summary>
        /// <returns></returns>
        public string getOneImageBase()
        {
            // Unlike getOneDBImage, this reports through strMsg and the JSON envelope instead of
            // returning null.
            try
            {
                string strBm = Context.Request["bm"];
                string strZj = Context.Request["zj"];
                string strZdm = Context.Request["zdm"];
                if (string.IsNullOrEmpty(strBm)) strMsg = strMsg + "业务对象不能为空；";
                if (string.IsNullOrEmpty(strZj)) strMsg = strMsg + "业务对象索引不能为空；";
                if (string.IsNullOrEmpty(strZdm)) strMsg = strMsg + "项目名称不能为空； ";
                if (string.IsNullOrEmpty(strMsg))
                {
                    string strSql = "select bm,zj,zdm,img from " + DbHelper._DataBasePhoto + ".dbo.sj_zp where zt=0 and bm='" + strBm.Replace("'", "''") + "' and zj='" + strZj.Replace("'", "''") + "' and zdm='" + strZdm.Replace("'", "''") + "' ";
                    MemoryStream ms = null;
                    DataTable dt = DbHelper.Query(strSql).Tables[0];
                    // An empty result and a null img column are told apart by their messages; in
                    // both cases no photo object is appended.
                    if (dt.Rows.Count == 0) strMsg = strMsg + "没有照片";
                    else if (dt.Rows[0]["img"] is DBNull == false)
                    {
                        var t = (byte[])dt.Rows[0]["img"];
                        ms = new MemoryStream(t, 0, t.Length);
                    }
                    else
                        strMsg = strMsg + "没有对应的照片数据";
                    dt.Dispose();
                    if (ms != null)
                    {
                        int StreamLength = (int)ms.Length;
                        byte[] image = new byte[StreamLength];
                        int tempInt = ms.Read(image, 0, StreamLength);
                        // The bytes are sent as Base64 inside a {"photo": ...} object appended to
                        // _json.
                        string strFacePhoto = Convert.ToBase64String(image);
                        _json.Append("{\"photo\":\"" + strFacePhoto + "\"}");
                    }
                    // strCode is 200 once inputs pass, even when no photo was found; only strMsg
                    // tells the two apart.
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // resultMsg is not set here or on failed validation, unlike the other methods.
                strMsg = strMsg + ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", this._json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 查询儿童体检报告
        /// </summary>
        /// <returns></returns>
        public string getYeytjbg()
        {
            // Builds the report from sj_jtet_kb_ettj plus any lab records linked to it, using the
            // same validation as getJkjcbg.
            try
            {
                string strUserid = Context.Request["userid"];   //用户身份
                string strAppId = Context.Request["appid"];
                string strAppIP = Context.Request["appip"];
                string strSjid = Context.Request["sjid"];
                if (string.IsNullOrEmpty(strAppId)) strMsg = strMsg + "App身份不能为空；";
                if (string.IsNullOrEmpty(strAppIP)) strMsg = strMsg + "App ip不能为空；";
                if (string.IsNullOrEmpty(strSjid)) strMsg = strMsg + "指定检查数据不能为空;";
                if (string.IsNullOrEmpty(strMsg))
                {
                    strSjid = strSjid.Replace("'", "''");
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select sjid, tjlb, xm, xb, csrq, yeymc, bjmc, tjrq, sznl, gms, jws, tz, tz_lcpj6, sc, sc_lcpj6, sgtz_lcpj6, tgfypj, wg_kq_ys ");
                    sb.Append(", qc, wg_yan_sl_zuo, wg_yan_sl_you, wg_er_tlsc, nk_xf, nk_fb, glb_tz, xss, xss_pj, fzjc_basajszym, fzjc_basajszym_pj ");
                    sb.Append(", fzjc_xcg_hxbjs, fzjc_xcg_hxbjs_pj, fzjc_xcg_hxbyj, fzjc_xcg_hxbyj_pj, hyjc_vd, hyjc_vd_jg ");
                    sb.Append(", jcjg, ysjl, jcdwmc, jcys_zj ");
                    sb.Append("from " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj where sjid = '" + strSjid + "';  ");
                    // The procedure receives an empty first argument and this table's name; its
                    // result set is Tables[1] because it follows the SELECT.
                    sb.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.eap_etjkfw_myddc '','sj_jtet_kb_ettj','" + strSjid + "'");

                    DataSet ds = DbHelper.Query(sb.ToString());
                    JArray ettjarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    JArray myddczarray = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
                    // With no matching sjid row, Rows[0] throws and the request ends in the catch.
                    string sjid = ds.Tables[0].Rows[0]["sjid"].ToString();
                    ds.Dispose();
                    sb.Clear();
                    //化验检查项目
                    sb.Append(" select mzh,jcdwmc,convert(varchar(10), cysj,23) as cysj,convert(varchar(10),hysj,23) AS jysj,hyys,shsj,shys,sjxm,bblx,bb_bh,dyb,dybid,jcdh  ");
                    // The lab queries filter on strSjid with dyb 'sj_jtet_ettj' and require a
                    // non-blank jcdh.
                    sb.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_hyjc where isnull(jcdh,'')<>'' and  dyb = 'sj_jtet_ettj' and dybid = '" + strSjid + "' ");
                    // No separator is needed before this second SELECT; T-SQL still returns it as
                    // its own result set.
                    sb.Append(" select hymx.jcdh,lbmc,xmdm,mc,jg,pj,dw,ckbz from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_hyjc hyjc, " + DbHelper._DataBaseEtbj + ".dbo.sj_et_hyjc_mx hymx ");
                    sb.Append(" where hyjc.zt = 0 and hymx.zt = 0 and hyjc.jcid = hymx.jcid and isnull(hyjc.jcdh,'')<>''  ");
                    sb.Append(" and dyb = 'sj_jtet_ettj' and dybid = '" + strSjid + "' ");
                    // Detail rows are ordered by jcid then sx so items stay grouped under their
                    // lab record.
                    sb.Append(" order by hymx.jcid, hymx.sx ");
                    DataSet dshydwhzt = DbHelper.Query(sb.ToString());
                    JArray hyjcarray = null;
                    JArray hymxarray = null;
                    // hyjc and hymx are filled only when both result sets exist and the header set
                    // has rows; otherwise both keys are left out of the output.
                    if (dshydwhzt.Tables.Count == 2 && dshydwhzt.Tables[0].Rows.Count > 0)
                    {
                        hyjcarray = JArray.Parse(JsonHelper.SerializeObject(dshydwhzt.Tables[0]));
                        hymxarray = JArray.Parse(JsonHelper.SerializeObject(dshydwhzt.Tables[1]));
                    }
                    dshydwhzt.Dispose();
                    // Output keys myddc and ettj are always present; hyjc and hymx appear together
                    // or not at all.
                    JObject jarranges = new JObject(); //数据包
                    jarranges.Add("myddc", myddczarray);  //儿童手册调查年龄段
                    jarranges.Add("ettj", ettjarray);
                    if (hyjcarray != null) jarranges.Add("hyjc", hyjcarray);
                    if (hymxarray != null) jarranges.Add("hymx", hymxarray);
                    _json.Append(JsonHelper.SerializeObject(jarranges));
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                strMsg = strMsg + ex.Message;
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", this._json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 获取一个，对应的儿童资料
        /// </summary>
        /// <returns></returns>
        public string getOneEt()
        {
            try
            {
                // dwid, czyid and mm must be non-empty, but only etid is put into the queries
                // below.
                string strDwid = Context.Request["dwid"];   //单位ID
                string strEtid = Context.Request["etid"];
                string strczyid = Context.Request["czyid"];
                string strmm = Context.Request["mm"];
                if (string.IsNullOrEmpty(strDwid)) strMsg = strMsg + "单位身份为空；";
                if (string.IsNullOrEmpty(strEtid)) strMsg = strMsg + "儿童身份不能为空；";
                if (string.IsNullOrEmpty(strczyid)) strMsg = strMsg + "操作员身份不能为空;";
                if (string.IsNullOrEmpty(strmm)) strMsg = strMsg + "口令不能为空;";
                if (string.IsNullOrEmpty(strMsg))
                {
                    strEtid = strEtid.Replace("'", "''");
                    StringBuilder sb = new StringBuilder();
                    // Three statements in one batch; tables 0, 1 and 2 follow this order, and jkjc
                    // rows are limited to zt=0 and sorted by rq.
                    sb.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + strEtid + "' ; ");
                    sb.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where etid='" + strEtid + "' ; ");
                    sb.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc where zt=0 and etid='" + strEtid + "' order by rq ; ");
                    DataSet ds = DbHelper.Query(sb.ToString());
                    JArray jxse = null;
                    JArray jjbzl = null;
                    JArray jtjzl = null;
                    // An empty table becomes an empty JArray, so each "Data" key is always an
                    // array.
                    if (ds.Tables[0].Rows.Count > 0)
                        jxse = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        jxse = new JArray();
                    if (ds.Tables[1].Rows.Count > 0)
                        jjbzl = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
                    else
                        jjbzl = new JArray();
                    if (ds.Tables[2].Rows.Count > 0)
                        jtjzl = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[2]));
                    else
                        jtjzl = new JArray();
                    ds.Dispose();

                    // These flags start true and are passed by ref; TbstrucToJson can clear them,
                    // which switches the success message below.
                    bool blXse = true;
                    bool blJbzl = true;
                    bool blJkjc = true;
                    //新生儿
                    DataTable dt_xsecsj = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where 1=2");
                    JArray xseColsjson = DJson.TbstrucToJson(dt_xsecsj, ref blXse);
                    dt_xsecsj.Dispose();
                    //基本资料
                    DataTable dt_jbzlcsj = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where 1=2");
                    JArray jbzlColsjson = DJson.TbstrucToJson(dt_jbzlcsj, ref blJbzl);
                    dt_jbzlcsj.Dispose();
                    //健康体检
                    DataTable dt_jkjccsj = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc where 1=2");
                    JArray jkjcColsjson = DJson.TbstrucToJson(dt_jkjccsj, ref blJkjc);
                    dt_jkjccsj.Dispose();


                    //返回使用，目前的列
                    StringBuilder sb1 = new StringBuilder();
                    // This top 10 query supplies the column list for "fhcx"; its layout is read
                    // through getTableStruct.
                    sb1.Append("select top  10  xse.etid,xse.xm,xse.xb,xse.csrq,xse.lxdh,jbzl.jd,jbzl.ja ,xse.sc,xse.grid,xse.hkdz_dqfhmc");
                    sb1.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and jbzl.zt=0 and jbzl.jd=1 ");
                    sb1.Append(" where xse.zt=0 ");
                    DataTable dtstruct = DbHelper.getTableStruct(sb1.ToString());
                    DataTable dt_fhcx = DbHelper.Query(sb1.ToString()).Tables[0];
                    // Rows[0] throws when the join finds no row with zt=0 and jd=1, which fails
                    // the whole request even if the child's data was found.
                    DataRow dr = dt_fhcx.Rows[0];
                    dt_fhcx.Dispose();
                    object[] vale = dr.ItemArray;
                    bool stype = false;
                    JArray FhcxColsjson = DJson.TbstrucToJson(dtstruct, ref stype);
                    //组装返回的JSON 字符串
                    JObject jarranges = new JObject();
                    JObject livebirthfiledtosjon = new JObject();
                    livebirthfiledtosjon.Add("Cols", xseColsjson);
                    livebirthfiledtosjon.Add("Data", jxse);
                    jarranges.Add("xse", livebirthfiledtosjon);  //新生儿字段对应JSON数据
                    JObject basicfiledtosjon = new JObject();
                    basicfiledtosjon.Add("Cols", jbzlColsjson);
                    basicfiledtosjon.Add("Data", jjbzl);
                    jarranges.Add("jbzl", basicfiledtosjon);  //基本资料字段对应JSON数据
                    JObject healthchecktojson = new JObject();
                    healthchecktojson.Add("Cols", jkjcColsjson);
                    healthchecktojson.Add("Data", jtjzl);
                    jarranges.Add("tjzl", healthchecktojson);  //健康体检字段对应JSON数据
                    jarranges.Add("fhcx", FhcxColsjson);
                    _json.Append(JsonHelper.SerializeObject(jarranges));
                    strCode = "200";

                    // strCode is already 200; only the message reports which column sets held an
                    // undefined type, for example "有未定义的段类型：基本资料；" when blJbzl alone is false.
                    if (blXse && blJbzl && blJkjc)
                        strMsg = "数据获取成功";
                    else
                    {
                        strMsg = "有未定义的段类型：";
                        if (!blXse) strMsg = strMsg + "新生儿；";
                        if (!blJbzl) strMsg = strMsg + "基本资料；";
                        if (!blJkjc) strMsg = strMsg + "健康体检；";
                    }
                }
                else
                {
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                strMsg = strMsg + ex.Message;
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", this._json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 修改保存数据
        /// </summary>
        /// <returns></returns>
        public string saveJbda()
        {
            try
            {
                // data is not checked for presence; it must be JSON whose optional xse and jbzl
                // keys each hold an object with a "Data" array.
                string strDwid = Context.Request["dwid"];
                string strczyid = Context.Request["czyid"];
                string strmm = Context.Request["mm"];
                string strData = Context.Request["data"];  //提交数据包
                if (string.IsNullOrEmpty(strDwid)) strMsg = strMsg + "单位身份为空；";
                if (string.IsNullOrEmpty(strczyid)) strMsg = strMsg + "操作员身份不能为空;";
                if (string.IsNullOrEmpty(strmm)) strMsg = strMsg + "口令不能为空;";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // A data value that does not parse throws and goes to the catch with no
                    // statements run.
                    JObject jsonrowdatas = JsonHelper.DeserializeJsonToObject<JObject>(strData);
                    bool blr = false;
                    StringBuilder sbaddsql = new StringBuilder();
                    // Each section is processed only when its key exists; a missing key adds no
                    // statements.
                    if (jsonrowdatas.Property("xse") != null)
                    {
                        var jarraydatas = jsonrowdatas["xse"]["Data"].ToString();  //构建的json数据
                        JArray jrowsdatas = JArray.Parse(jarraydatas);
                        // Each element must be a JSON object with an etid; otherwise the cast or
                        // ToString throws and nothing is submitted.
                        foreach (JObject jsonRow in jrowsdatas)
                        {
                            // blr is reset per row so one row's update choice never carries into
                            // the next.
                            blr = false;
                            string etid = jsonRow["etid"].ToString();
                            // A model found for etid turns the row into an UPDATE; otherwise a new
                            // model is filled and an INSERT is generated.
                            db.sj_et_xse xse = dbsql.Sjetxse.GetModel(etid);
                            if (xse == null)
                                xse = new db.sj_et_xse();
                            else
                                blr = true;
                            // JSON fields are copied onto the model before SQL is generated, so
                            // the statement reflects the submitted values.
                            DJson.setModelvalue(jsonRow, xse);
                            if (blr) sbaddsql.Append(dbsql.Sjetxse.UpdateSql(xse)).Append(" ; ");//修改
                            else sbaddsql.Append(dbsql.Sjetxse.AddSql(xse)).Append(" ; ");//增加 
                        }
                    }
                    if (jsonrowdatas.Property("jbzl") != null)
                    {
                        var jarraydatas = jsonrowdatas["jbzl"]["Data"].ToString();  //构建的json数据
                        JArray jrowsdatas = JArray.Parse(jarraydatas);
                        foreach (JObject jsonRow in jrowsdatas)
                        {
                            blr = false;
                            string etid = jsonRow["etid"].ToString();
                            // Same update-or-insert choice as the xse section, keyed on etid in
                            // sj_etbj_jbzl.
                            db.sj_etbj_jbzl xse = dbsql.Sjetbjjbzl.GetModel(etid);
                            if (xse == null)
                                xse = new db.sj_etbj_jbzl();
                            else
                                blr = true;
                            DJson.setModelvalue(jsonRow, xse);
                            if (blr) sbaddsql.Append(dbsql.Sjetbjjbzl.UpdateSql(xse)).Append(" ;");//修改
                            else sbaddsql.Append(dbsql.Sjetbjjbzl.AddSql(xse)).Append(" ; ");//增加 
                        }
                    }
                    //提交数据
                    string errMsg = string.Empty;
                    // Statements from both sections are collected first and run together in a
                    // single ExecuteSqlTran call.
                    if (string.IsNullOrEmpty(sbaddsql.ToString()) == false)
                    {
                        // ExecuteSqlTran reports failure through its return value and fills
                        // errMsg, which becomes strMsg with code 300.
                        if (DbHelper.ExecuteSqlTran(sbaddsql.ToString(), ref errMsg))
                        {
                            strCode = "200";
                            strMsg = strMsg + "提交成功";
                        }
                        else
                        {
                            strCode = "300";
                            strMsg = strMsg + errMsg;
                        }
                    }
                    else
                    {
                        // No rows in either section still returns 200, with a message saying there
                        // was nothing to submit.
                        strCode = "200";
                        strMsg = strMsg + "没有需要提交的数据";
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception sets no strCode here, so the code returned is whatever the field
                // already held.
                strMsg = strMsg + ex.Message;
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", this._json.ToString().TrimEnd(','));
        }
    }
}

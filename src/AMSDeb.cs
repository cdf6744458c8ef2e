/*
 * Answers mobile-client requests against several record databases. Each public method reads its
 * parameters from the HTTP request, collects missing-value messages, checks the operator's id and
 * password through CheckOperatorValid, builds T-SQL from fixed table names plus request fragments,
 * runs it through DbHelper or JImportData and returns the text of JString.CallBackCode. Readers
 * package rows with column metadata as {Cols, Data} pairs, while savers collect insert and update
 * statements into one batch for DbHelper.ExecuteSqlTran. Status code, message, JSON output and
 * paging live in instance fields that nothing resets, so each public method expects a fresh
 * instance built with the request's HttpContext.
 */
using db;
using dbsql;
using eroStandComm;
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Data;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace AppMobile
{
    /// <summary>
    /// The public methods need the HttpContext constructor, since each of them reads
    /// Context.Request. The parameterless constructor leaves Context null, so a call on such an
    /// instance throws inside the method's try and comes back only as a message.
    /// </summary>
    public class AMSDeb
    {
        private Thread _tsThread;
        //-----返回统一封装
        private string getResult(string data, byte zlx)
        {
            // Builds the envelope from resultKind and resultMsg with data inserted as is, so for
            // zlx 1 and 2 it must already be valid JSON text. zlx 1 places data as an object, zlx
            // 2 wraps it in square brackets and any other zlx quotes it as a string. Example: zlx
            // 2 with data {"a":1} gives resultData:[{"a":1}].
            if (zlx == 1)
            {
                // For zlx 1, an empty or null data would leave resultData with no value, so this
                // branch writes an empty object {} instead.
                if (string.IsNullOrEmpty(data))
                    return "{\"resultKind\":\"" + resultKind.ToString() + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":{" + data + "}}";
                else
                    return "{\"resultKind\":\"" + resultKind.ToString() + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":" + data + "}";
            }
            else if (zlx == 2)
                return "{\"resultKind\":\"" + resultKind.ToString() + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":[" + data + "]}";
            else
                return "{\"resultKind\":\"" + resultKind.ToString() + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":\"" + data + "\"}";
        }
        loginCzy Czy = new db.loginCzy();

        /// <summary>
        /// Set only by the one-argument constructor; every request read in this class goes through
        /// it.
        /// </summary>
        private System.Web.HttpContext Context = null;
        /// <summary>
        /// Status code handed to CallBackCode. It stays "300" unless a method reaches its success
        /// or nothing-to-submit branch, where it becomes "200"; a false result from ExecuteSqlTran
        /// sets it back to "300".
        /// </summary>
        private string strCode = "300";
        /// <summary>
        /// Validation messages are appended here, and each public method goes to the database only
        /// while it is still empty. Any message blocks the work, including one left by an earlier
        /// call on the same instance.
        /// </summary>
        private string strMsg = string.Empty;
        /// <summary>
        /// Receives the serialized result object of the reading methods. Its text, with trailing
        /// commas trimmed, becomes the data part of the reply, and it stays empty after a
        /// validation failure and in every save method.
        /// </summary>
        private StringBuilder _json = new StringBuilder();

        private string _sjly = "fnbj";
        private string _ywxt = "fnbj";
        private string _dataBaseName = DbHelper._DataBaseFnbj;
        private string _configDqid = string.Empty;
        private bool _ts = false;
        /// <summary>
        /// _size is the page size, default 30, and _index the offset sent by the client. The paging
        /// methods turn _index into a one-based first row and set _eindex to the last row, then
        /// setPages replaces _index with the running row count.
        /// </summary>
        private int _size = 30;
        private int _index = 0;
        private int _eindex = 0;
        private bool _lkts = false;
        private bool _ts_hkz = false;
        private bool _ts_jtzz = false;

        /// <summary>
        /// resultKind and resultMsg feed getResult. Several catch blocks copy strMsg into
        /// resultMsg, but the text returned by the public methods is built from strCode and strMsg.
        /// </summary>
        private byte resultKind = 0;
        private string resultMsg = string.Empty;

        /// <summary>
        /// Operator, unit, region and machine values. getCommParams fills them, and some methods
        /// also read them directly from the request; the save-one methods stamp them onto newly
        /// created records.
        /// </summary>
        private string _dqid = string.Empty;
        private string _dqfhmc = string.Empty;
        private string _dwid = string.Empty;
        private string _dwmc = string.Empty;
        private string _czyid = string.Empty;
        private string _czyxm = string.Empty;
        private string _mm = string.Empty;
        private string _jqid = string.Empty;
        private string _czdqid = string.Empty;
        private byte _czjb = 0;

        public AMSDeb(System.Web.HttpContext _c)
        {
            Context = _c;
        }
        public AMSDeb()
        {}
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' T-SQL literal. Example:
        /// O'Neil becomes O''Neil. A null input returns null, which string concatenation then
        /// treats as empty.
        /// </summary>
        private static string sqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Reads the total from the second result table: one row means a precomputed AllCount
        /// column, several rows means the row count itself, and no rows means zero. The returned
        /// index is the number of rows consumed so far. Example: request index 30 with size 30
        /// leaves _index at 31; 31 / 30 = 1 whole page, and a full page of 30 rows gives 1 * 30 +
        /// 30 = 60.
        /// </summary>
        private void setPages(DataSet ds,int locPagesize, out int locCount, out int locIndex)
        {
            if (ds.Tables[1].Rows.Count == 1)
            {
                locCount = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
            }
            else if (ds.Tables[1].Rows.Count > 1)
            {
                locCount = Convert.ToInt32(ds.Tables[1].Rows.Count);
            }
            else locCount = 0;

            // This is integer division by _size. A requested size of 0 throws
            // DivideByZeroException, which the caller's catch turns into a message.
            int eindex = _index / _size;
            locIndex = eindex * locPagesize + ds.Tables[0].Rows.Count;
        }
        /// <summary>
        /// 获取常用参数
        /// </summary>
        private void getCommParams()
        {
            // Only non-empty request values overwrite the fields, so absent parameters keep their
            // defaults: empty strings, and czjb 0.
            if (!string.IsNullOrEmpty(Context.Request["dqid"]))    _dqid = Context.Request["dqid"];          
            if (!string.IsNullOrEmpty(Context.Request["dqfhmc"]))  _dqfhmc = Context.Request["dqfhmc"];          
            if (!string.IsNullOrEmpty(Context.Request["dwid"]))    _dwid = Context.Request["dwid"];          
            if (!string.IsNullOrEmpty(Context.Request["dwmc"]))    _dwmc = Context.Request["dwmc"];          
            if (!string.IsNullOrEmpty(Context.Request["czyid"]))   _czyid = Context.Request["czyid"];         
            if (!string.IsNullOrEmpty(Context.Request["czyxm"]))   _czyxm = Context.Request["czyxm"];         
            if (!string.IsNullOrEmpty(Context.Request["mm"]))      _mm = Context.Request["mm"];              
            if (!string.IsNullOrEmpty(Context.Request["jqid"]))    _jqid = Context.Request["jqid"];
            // Convert.ToByte throws for text that is not a whole number from 0 to 255. The callers
            // run this inside their try, so the exception message lands in strMsg.
            if (!string.IsNullOrEmpty(Context.Request["czjb"]))    _czjb = Convert.ToByte(Context.Request["czjb"]);           
            if( !string.IsNullOrEmpty(Context.Request["czdqid"]))  _czdqid  = Context.Request["czdqid"];
        }
        /// <summary>
        /// 验证参数有效性
        /// </summary>
        private void validSubmitParams()
        {
            // Appends one message per empty field instead of stopping at the first, so the client
            // sees every gap at once. It reads the fields, so getCommParams has to run first.
            if (string.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空！";
            if (string.IsNullOrEmpty(_mm)) strMsg += "操作员密码不能为空！";
            if (string.IsNullOrEmpty(_dwid)) strMsg += "单位身份不能为空！";
            if (string.IsNullOrEmpty(_dwmc)) strMsg += "单位名称不能为空！";
            if (string.IsNullOrEmpty(_czyxm)) strMsg += "操作员姓名不能为空！";
            if (string.IsNullOrEmpty(_dqid)) strMsg += "属地代码不能为空！";
            if (string.IsNullOrEmpty(_dqfhmc)) strMsg += "属地名称不能为空！";
            if (string.IsNullOrEmpty(_jqid)) strMsg += "机器代码不为空！";
        }
        /// <summary>
        /// 验证操作员密码是否有效
        /// </summary>
        public bool CheckOperatorValid(string czyid, string mm, out string _errmsg)
        {
            _errmsg = string.Empty;
            // Fails in three cases: the operator id is unknown, the record's ty flag is set, or
            // the stored mm differs from the given password encrypted with DES under
            // DefaultValue.const_deskey and written as hex. The comparison is made on the
            // encrypted form, and success is signalled by an empty message.
            dm_qxgl_czy czy = dbll.bDmqxglczy.GetModel(czyid);
            if (czy == null || czy.ty || czy.mm != EncryDec.encDESEncryptStrToHex(mm, DefaultValue.const_deskey)) _errmsg = "操作员身份验证失败！";
            return _errmsg == string.Empty;
        }
        /// <summary>
        /// 验证操作员对代码有效性
        /// </summary>
        public bool CheckOperatorPoer(string czyid, string dxdm, string czdm, out string errmsg)
        {
            // Returns true with an empty message for every input; none of the arguments are read.
            errmsg = string.Empty;
            return true;
        }

        /// <summary>
        /// 活动子女综合查询(分页)
        /// </summary>
        public string getJdetzhcx()
        {
            // An exception anywhere below is appended to strMsg. Examples are non-numeric size or
            // index text, a missing fjtj, or a failed query; when it happens before the success
            // branch, strCode stays "300".
            try
            {
                string tablename = string.Empty;
                string swhere = string.Empty;
                string cardtypename = string.Empty;


                // zjzd, fidx, lidx and fname come from the request and reach JGetDataSet as given.
                // The exception is zhcx_etjbzl, which overrides the first three and appends to
                // fname.
                string cxlb = Context.Request["cxlb"];
                string zjzd = Context.Request["zjzd"];
                string fidx = Context.Request["fidx"];
                string lidx = Context.Request["lidx"];
                string fname = Context.Request["fname"];
                //---定义分页
                if (!string.IsNullOrEmpty(Context.Request["size"])) _size = Convert.ToInt32(Context.Request["size"]);
                if (!string.IsNullOrEmpty(Context.Request["index"])) _index = Convert.ToInt32(Context.Request["index"]);
                // An index of -1 asks for the first page, rows 1 to _size. Otherwise index is a
                // zero-based offset turned into a one-based range. Example with size 30: index 0
                // gives rows 1 to 30, and index 30 gives rows 31 to 60.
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
                if (!string.IsNullOrEmpty(Context.Request["swhere"]))
                {
                    swhere = Context.Request["swhere"];
                    // Each run of four single quotes in the client's where text becomes two;
                    // shorter runs pass through unchanged.
                    swhere = swhere.Replace("''''", "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["czdqid"])) _czdqid = Context.Request["czdqid"];
                if (!string.IsNullOrEmpty(Context.Request["cardtypename"])) cardtypename = Context.Request["cardtypename"];
                // A missing czyid or mm adds a message, but CheckOperatorValid still runs, so its
                // failure message is appended as well.
                if (!string.IsNullOrEmpty(Context.Request["czyid"])) _czyid = Context.Request["czyid"]; else strMsg += "操作员身份不能为空!";
                if (!string.IsNullOrEmpty(Context.Request["mm"])) _mm = Context.Request["mm"]; else strMsg += "操作员密码不能为空!";
                if (string.IsNullOrEmpty(cxlb)) strMsg += "查询类别不能为空！";

                string _errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out _errmsg)) strMsg += _errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The fragments in this chain write their literals with doubled single quotes,
                    // the form a quote takes inside a T-SQL string literal. swhere and fname
                    // therefore have to use the same form to fit into the text JGetDataSet
                    // receives.
                    if (cxlb == "zhcx_etjbzl")
                    {
                        // The card join compares klx with cardtypename followed by a space. SQL
                        // Server's = ignores trailing spaces, so the extra space does not change
                        // which card rows match.
                        tablename += " " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on jbzl.etid=xse.etid left join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm jddw on jbzl.jdyyid=jddw.dwid ";
                        tablename += " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename + " ''";

                        fname += " kxx.kxxid, klx, case when isnull(kxx.kh,'' '')='' '' then ''无卡'' else kxx.kh end as kh,xse.grid, xse.etid,xse.xm,xse.xb,xse.csrq," + DbHelper._DataBaseEtbj + ".dbo.fun_sznl(csrq,getdate(),2) as xznl,xse.fmfs,xse.csqk,jbzl.jdyy,jbzl.jdrq,xse.ebyy,xse.jsyy ";
                        fname += ",isnull(xse.jtzz_dqfhmc,'' '')+isnull(xse.jtzz_mx,'' '') as jtzz_dqfhmc ,xse.lxdh,jbzl.jdys,xse.hkdz_dqfhmc,jbzl.bjzh,xse.mq_xm,xse.fq_xm,xse.hkfl,xse.hjfl,xse.hkdz_dqid,xse.gsd_dqfhmc";
                        zjzd = "xse.etid";
                        fidx = "jbzl.jdrq";
                        lidx = "desc";
                    }
                    // Replaces tablename but keeps fname, zjzd, fidx and lidx exactly as the
                    // request sent them.
                    if (cxlb == "zhcx_etjkjc")
                    {
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and jbzl.zt=0 inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jkjc tjzl on jbzl.etid=tjzl.etid and tjzl.zt=0 ";
                    }
                    //-----选择统计
                    if (cxlb == "zhcx_sfzby")
                    {
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and jbzl.zt=0 and jbzl.jd=1 left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename+"''";
                        // This case requires fjtj, because IndexOf on an absent value throws and
                        // the catch reports it. The tzgl_qr and tzgl_qc joins refer to the tzda
                        // alias, which exists only when fjtj also contains tzgl_et.
                        string fjtj = Context.Request["fjtj"];
                        if (fjtj.IndexOf("tzgl_et") > -1) tablename += " inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_tzda tzda on tzda.etid=xse.etid and tzda.zt=0  ";
                        if (fjtj.IndexOf("tzgl_qr") > -1) tablename += " inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_dagljl dagljl on dagljl.etid=xse.etid and dagljl.zh_gsdwid=tzda.gsdwid and dagljl.zt=0  ";
                        if (fjtj.IndexOf("tzgl_qc") > -1) tablename += " inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_dagljl dagljl on dagljl.etid=xse.etid and dagljl.zq_gsdwid=tzda.gsdwid and dagljl.zt=0";
                    }
                    //---集团查询
                    if (cxlb == "jtet_zytj")
                    {
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj ettj inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on ettj.etid=xse.etid and xse.zt=0 inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_yey yey on ettj.yeyid=yey.yeyid ";
                        tablename += " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename + " ''";
                    }
                    if (cxlb == "jtet_rytj")
                    {
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj ettj inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on ettj.etid=xse.etid and xse.zt=0 left join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_yey yey on ettj.yeyid=yey.yeyid ";
                        tablename += " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename + " ''";
                    }
                    // These two cases select from a single table. Any cxlb not handled in this
                    // chain leaves tablename empty, and that empty text still goes to JGetDataSet.
                    if (cxlb == "slsc_one") tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_slsc ";
                    if (cxlb == "jtet_tzjc") tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_tzjc tzjc ";

                    //问题快报
                    if (cxlb == "xxb_sfyy")
                    {
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xxb_jbzl xxb inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on xxb.etid = xse.etid and xse.zt = 0 ";
                        // The derived table numbers each etid's zt=0 rows by sfsj, newest first,
                        // and the join keeps id=1. Each etid therefore carries only its latest
                        // follow-up row, or nulls when it has none.
                        tablename += " left join (select ROW_NUMBER() over (partition by etid order by etid,sfsj desc)id,sjid,etid,sfsj,nl,tz,sc,sfqk,xxb_xzcc,sfdwmc,sfys,yyrq,yyys from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xxb_sfb where zt=0 )  xxb_sf on xxb_sf.etid=xxb.etid and xxb_sf.id=1";
                    }
                    // JGetDataSet returns the page in table 0 and the count information in table
                    // 1, which is how setPages reads them. It hands back the result's column
                    // layout through v, which TbstrucToJson turns into the Cols list.
                    DataTable v;
                    //---取数据
                    DataSet ds = JImportData.JGetDataSet(zjzd, tablename, fname, _index, _eindex, fidx, lidx, swhere.ToString(), out v);
                    //---把数据集序列化成json数据
                    ds.Dispose();
                    // DataSet and DataTable keep their rows and columns after Dispose, so the
                    // reads below still see the page.
                    v.Dispose();
                    JArray locJaData = null;
                    // An empty page is sent as an empty JSON array rather than as a serialized
                    // empty table.
                    if (ds.Tables[0].Rows.Count > 0)
                        locJaData = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        locJaData = new JArray();

                    bool tableok = false;
                    // tableok reports whether TbstrucToJson handled every column type; this method
                    // does not check it.
                    JArray tblCols = DJson.TbstrucToJson(v, ref tableok);

                    JObject locJoData = new JObject();
                    locJoData.Add("Cols", tblCols);
                    locJoData.Add("Data", locJaData);
                    int PCount = 0;
                    // setPages overwrites _index with the running row count, which the client can
                    // send back as the next index. Example: the first page of 30 rows returns 30,
                    // and sending 30 then yields rows 31 to 60.
                    setPages(ds, _size, out PCount, out _index);

                    JObject jo2 = new JObject();
                    jo2.Add("count", PCount);
                    jo2.Add("index", _index);
                    jo2.Add("cxsj", locJoData);

                    // Reply shape: {zhcx:{count, index, cxsj:{Cols, Data}}}.
                    JObject jo3 = new JObject();
                    jo3.Add("zhcx", jo2);
                    strCode = "200";
                    strMsg = "查询完毕";

                    // The suffix depends only on whether this page had rows. A page past the end
                    // reports no matching data even when count is above zero.
                    if (ds.Tables[0].Rows.Count < 1) strMsg += "：没有满足条件的数据!";
                    else strMsg += "：成功获取数据！";
                    _json.Append(JsonHelper.SerializeObject(jo3));
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            // On a validation failure the data text is empty, and the reply carries strCode "300"
            // with the collected messages.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        /// 简单字段的保存内容
        /// </summary>
        public string saveSimpledata()
        {
            try
            {
                // These locals hide the fields with the same names, so the values read here never
                // reach the instance fields or CheckOperatorValid through them.
                string _dwid = Context.Request["dwid"];
                string _czyid = Context.Request["czyid"];
                string _mm = Context.Request["mm"];
                string _data = Context.Request["data"];
                string ywlb = Context.Request["ywlb"];
                if (string.IsNullOrEmpty(_dwid)) strMsg += "单位身份为空；";
                if (string.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空;";
                if (string.IsNullOrEmpty(_mm)) strMsg += "口令不能为空;";
                // ywlb selects which statements are built. Any value other than the two handled
                // below produces an empty batch and a "200" reply saying there is nothing to
                // submit.
                if (string.IsNullOrEmpty(ywlb)) strMsg += "业务类别不能为空！ ";
                if (string.IsNullOrEmpty(_data)) strMsg += "提交业务数据不能为空！";
                string _errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out _errmsg)) strMsg += _errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder locSBTB = new StringBuilder();
                    //---儿童数填报
                    if (ywlb == "etstj_sdjs")
                    {
                        // data is appended directly after the update target, so it must carry the
                        // rest of a statement from its SET clause on. No splitting on ';' happens
                        // for this case.
                        locSBTB.Append("update " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets " + _data);
                    }
                    if (ywlb == "sjpc_sfzby")
                    {
                        // Trailing semicolons are removed, the rest is split on ';', and each
                        // non-blank piece becomes one update of sj_et_xse. Example: set a=1 where
                        // x=1;set b=2 where x=2; yields two update statements.
                        _data = _data.TrimEnd(new char[] { ';' });
                        string[] locAryData = _data.ToString().Split(new char[] { ';' });

                        foreach (string _sql2 in locAryData)
                        {
                            if (!string.IsNullOrEmpty(_sql2.Trim()))
                                locSBTB.Append(" update " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse " + _sql2 + " ;");
                        }
                        // fjsj is optional and is handled the same way against sj_jkda_jbzl in
                        // another database. Its statements follow the sj_et_xse ones in the same
                        // batch.
                        string _data2 = Context.Request["fjsj"];
                        if (!string.IsNullOrEmpty(_data2))
                        {
                            string[] locAryData2 = _data2.ToString().Split(new char[] { ';' });
                            foreach (string _sql2 in locAryData2)
                            {
                                if (!string.IsNullOrEmpty(_sql2.Trim()))
                                {
                                    locSBTB.Append(" update " + JDBGeneral.DbHelper._DataBaseJkda + ".dbo.sj_jkda_jbzl " + _sql2 + "; ");
                                }
                            }
                        }
                    }
                    string fhx = string.Empty;
                    if (!string.IsNullOrEmpty(locSBTB.ToString()))
                    {
                        // The whole batch goes to DbHelper.ExecuteSqlTran in one call. A false
                        // result adds the message returned in fhx and sets code "300".
                        if (DbHelper.ExecuteSqlTran(locSBTB.ToString(), ref fhx))
                        {
                            strCode = "200";
                            strMsg += "提交成功";

                        }
                        else
                        {
                            strCode = "300";
                            strMsg += fhx;
                        }
                    }
                    else
                    {
                        strCode = "200";
                        strMsg += "没有需要提交的数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
                // resultMsg only feeds getResult; the reply below is still built from strMsg.
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }

        private static string Param = string.Empty;
        public static string mydpj_kssj = string.Empty;
        /// <summary>
        /// 获取一个儿童基本信息
        /// </summary>
        public string getOneEtBasic()
        {
            try
            {
                // data and ywlb only have to be present, since nothing after validation reads
                // them. etid is not checked, so an absent one is sent as etid=''.
                string _dwid = Context.Request["dwid"];
                string _czyid = Context.Request["czyid"];
                string _mm = Context.Request["mm"];
                string _data = Context.Request["data"];
                string ywlb = Context.Request["ywlb"];
                string _etid = Context.Request["etid"];
                string _cardtypename = Context.Request["cardtypename"];
                if (string.IsNullOrEmpty(_dwid)) strMsg += "单位身份为空；";
                if (string.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空;";
                if (string.IsNullOrEmpty(_mm)) strMsg += "口令不能为空;";
                if (string.IsNullOrEmpty(ywlb)) strMsg += "业务类别不能为空！ ";
                if (string.IsNullOrEmpty(_data)) strMsg += "提交业务数据不能为空！";
                if (string.IsNullOrEmpty(_cardtypename)) strMsg += "卡类型不能为空！";
                string errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder locSBTB = new StringBuilder();
                    // The three selects share one batch, so DbHelper.Query returns them as tables
                    // 0, 1 and 2 in this order. The table-index reads below depend on that order.
                    locSBTB.Append("select * from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + sqlText(_etid) + "' ; ");
                    locSBTB.Append("select * from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where etid='" + sqlText(_etid) + "' ; ");
                    locSBTB.Append("select * from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk where zt=0 and etid='" + sqlText(_etid) + "'  ; ");
                    DataSet ds = DbHelper.Query(locSBTB.ToString());
                    ds.Dispose();
                    JArray xseN = null;
                    JArray jbzlN = null;
                    JArray jbqkN = null;
                    JArray kxxN = null;
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        xseN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));

                        // The card lookup needs grid from the first sj_et_xse row, so it runs only
                        // when that row exists; otherwise kxxN is never assigned.
                        string grid_get = ds.Tables[0].Rows[0]["grid"].ToString();
                        locSBTB.Clear();
                        // Only cards whose klx equals the requested cardtypename are returned,
                        // with no zt filter, unlike the paging queries.
                        locSBTB.Append("select * From " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx where grid='" + sqlText(grid_get) + "' and klx='" + sqlText(_cardtypename) + "'");

                        DataSet locDsKXX = DbHelper.Query(locSBTB.ToString());
                        if (locDsKXX.Tables[0].Rows.Count > 0)
                            kxxN = JArray.Parse(JsonHelper.SerializeObject(locDsKXX.Tables[0]));
                        else
                            kxxN = new JArray();
                        locDsKXX.Dispose();
                    }
                    else
                        xseN = new JArray();
                    if (ds.Tables[1].Rows.Count > 0)
                        jbzlN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
                    else
                        jbzlN = new JArray();
                    if (ds.Tables[2].Rows.Count > 0)
                        jbqkN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[2]));
                    else
                        jbqkN = new JArray();
                    bool xseFlag = true;
                    bool jbzlFlag = true;
                    bool jbqkFlag = true;
                    bool kxxFlag = true;

                    // The 1=2 condition returns no rows, so getTableStruct yields only each
                    // table's column layout. Cols therefore lists every column even when Data is
                    // empty.
                    DataTable dt1 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where 1=2");
                    JArray jaXSE = DJson.TbstrucToJson(dt1, ref xseFlag);
                    dt1.Dispose();

                    DataTable dt2 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where 1=2");
                    JArray jaJBZL = DJson.TbstrucToJson(dt2, ref jbzlFlag);
                    dt2.Dispose();

                    DataTable dt3 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk where 1=2");
                    JArray jaJBQK = DJson.TbstrucToJson(dt3, ref jbqkFlag);
                    dt3.Dispose();

                    DataTable dt4 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx where 1=2");
                    JArray jaKXX = DJson.TbstrucToJson(dt4, ref kxxFlag);
                    dt4.Dispose();

                    JObject json_data = new JObject();
                    JObject jaXseD = new JObject();
                    jaXseD.Add("Cols", jaXSE);
                    jaXseD.Add("Data", xseN);
                    json_data.Add("xse", jaXseD);

                    JObject jaJBZLD = new JObject();
                    jaJBZLD.Add("Cols", jaJBZL);
                    jaJBZLD.Add("Data", jbzlN);
                    json_data.Add("jbzl", jaJBZLD);

                    JObject jaJBQKD = new JObject();
                    jaJBQKD.Add("Cols", jaJBQK);
                    jaJBQKD.Add("Data", jbqkN);
                    // The sj_et_xse_jbqk section is sent under the key tjzl.
                    json_data.Add("tjzl", jaJBQKD);

                    JObject jaKXXD = new JObject();
                    jaKXXD.Add("Cols", jaKXX);
                    jaKXXD.Add("Data", kxxN);
                    json_data.Add("kxx", jaKXXD);

                    _json.Append(JsonHelper.SerializeObject(json_data));

                    strCode = "200";
                    // Any false flag means TbstrucToJson met a column type it did not handle. The
                    // reply still has code "200" and the data, with a message naming the affected
                    // sections.
                    if (xseFlag & jbzlFlag & jbqkFlag & kxxFlag)
                        strMsg = "数据获取成功";
                    else
                    {
                        strMsg = "有未定义的段类型：";
                        if (!xseFlag) strMsg += "新生儿；";
                        if (!jbzlFlag) strMsg += "基本资料；";
                        if (!jbqkFlag) strMsg += "基本情况；";
                        if (!kxxFlag) strMsg += "卡信息";
                    }
                }
                else
                {
                    // On validation failure the messages are also copied to resultMsg, while
                    // strCode stays "300" and the data text stays empty.
                    resultMsg = strMsg;
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
                resultMsg = strMsg;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        /// 获取指定的儿童信息
        /// </summary>
        public string getOneXsejtfs()
        {
            try
            {
                // sjid is required, but etid, which keys every section of the reply, is not
                // checked.
                string _dwid = Context.Request["dwid"];
                string _czyid = Context.Request["czyid"];
                string _mm = Context.Request["mm"];
                string _etid = Context.Request["etid"];
                string _sjid = Context.Request["sjid"];
                string _cardtypename = Context.Request["cardtypename"];
                if (string.IsNullOrEmpty(_dwid)) strMsg += "单位身份为空；";
                if (string.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空;";
                if (string.IsNullOrEmpty(_mm)) strMsg += "口令不能为空;";
                if (string.IsNullOrEmpty(_sjid)) strMsg += "指定的数据不能为空";
                string errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;

                if (string.IsNullOrEmpty(strMsg))
                {

                    StringBuilder locSBTB = new StringBuilder();
                    // The sj_et_jtfs query by sjid runs first, so a failure there ends the method
                    // through the catch before the other selects run.
                    locSBTB.Append("select * from  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_jtfs where sjid='" + sqlText(_sjid) + "'");
                    DataTable zdb_xse= DbHelper.Query(locSBTB.ToString()).Tables[0];
                    zdb_xse.Dispose();
                    locSBTB.Clear();
                    // From here on the method repeats getOneEtBasic: three selects read by table
                    // position, the card lookup by grid, schema-only column queries, and the same
                    // xse, jbzl, tjzl and kxx sections.
                    locSBTB.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + sqlText(_etid) + "' ; ");
                    locSBTB.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where etid='" + sqlText(_etid) + "' ; ");
                    locSBTB.Append("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk where zt=0 and etid='" + sqlText(_etid) + "'  ; ");
                    DataSet ds = DbHelper.Query(locSBTB.ToString());
                    ds.Dispose();
                    JArray xseN = null;
                    JArray jbzlN = null;
                    JArray jbqkN = null;
                    JArray kxxN = null;
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        xseN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));

                        string grid_get = ds.Tables[0].Rows[0]["grid"].ToString();
                        locSBTB.Clear();
                        locSBTB.Append("select * From " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx where grid='" + sqlText(grid_get) + "' and klx='" + sqlText(_cardtypename) + "'");

                        DataSet locDsKXX = DbHelper.Query(locSBTB.ToString());
                        if (locDsKXX.Tables[0].Rows.Count > 0)
                            kxxN = JArray.Parse(JsonHelper.SerializeObject(locDsKXX.Tables[0]));
                        else
                            kxxN = new JArray();
                        locDsKXX.Dispose();
                    }
                    else
                        xseN = new JArray();
                    if (ds.Tables[1].Rows.Count > 0)
                        jbzlN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
                    else
                        jbzlN = new JArray();
                    if (ds.Tables[2].Rows.Count > 0)
                        jbqkN = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[2]));
                    else
                        jbqkN = new JArray();
                    bool xseFlag = true;
                    bool jbzlFlag = true;
                    bool jbqkFlag = true;
                    bool kxxFlag = true;

                    DataTable dt1 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where 1=2");
                    JArray jaXSE = DJson.TbstrucToJson(dt1, ref xseFlag);
                    dt1.Dispose();

                    DataTable dt2 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl where 1=2");
                    JArray jaJBZL = DJson.TbstrucToJson(dt2, ref jbzlFlag);
                    dt2.Dispose();

                    DataTable dt3 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk where 1=2");
                    JArray jaJBQK = DJson.TbstrucToJson(dt3, ref jbqkFlag);
                    dt3.Dispose();

                    DataTable dt4 = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx where 1=2");
                    JArray jaKXX = DJson.TbstrucToJson(dt4, ref kxxFlag);
                    dt4.Dispose();

                    JObject json_data = new JObject();
                    JObject jaXseD = new JObject();
                    jaXseD.Add("Cols", jaXSE);
                    jaXseD.Add("Data", xseN);
                    json_data.Add("xse", jaXseD);

                    JObject jaJBZLD = new JObject();
                    jaJBZLD.Add("Cols", jaJBZL);
                    jaJBZLD.Add("Data", jbzlN);
                    json_data.Add("jbzl", jaJBZLD);

                    JObject jaJBQKD = new JObject();
                    jaJBQKD.Add("Cols", jaJBQK);
                    jaJBQKD.Add("Data", jbqkN);
                    json_data.Add("tjzl", jaJBQKD);

                    JObject jaKXXD = new JObject();
                    jaKXXD.Add("Cols", jaKXX);
                    jaKXXD.Add("Data", kxxN);
                    json_data.Add("kxx", jaKXXD);

                    _json.Append(JsonHelper.SerializeObject(json_data));
                    strCode = "200";
                    // As in getOneEtBasic, columns that TbstrucToJson did not handle still give
                    // code "200", with a message naming the sections.
                    if (xseFlag & jbzlFlag & jbqkFlag & kxxFlag)
                        strMsg = "数据获取成功";
                    else
                    {
                        strMsg = "有未定义的段类型：";
                        if (!xseFlag) strMsg += "新生儿；";
                        if (!jbzlFlag) strMsg += "基本资料；";
                        if (!jbqkFlag) strMsg += "基本情况；";
                        if (!kxxFlag) strMsg += "卡信息";
                    }
                }
                else
                    resultMsg = strMsg;
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        #region  统计类
        /// <summary>
        /// 获取指定条件的儿童数统计
        /// </summary>
        public string getEtstjfortz()
        {
            try
            {
                string ets_where = string.Empty;
                string etstj_field = string.Empty;
                string etstj_where = string.Empty;
                string errmsg = string.Empty;
                // All six parameters are required. ets_where, etstj_field and etstj_where are
                // pasted into SQL, and czyid and mm go to CheckOperatorValid.
                if (!string.IsNullOrEmpty(Context.Request["ets_where"])) ets_where = Context.Request["ets_where"]; else strMsg += "儿童数查询条件不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["etstj_field"])) etstj_field = Context.Request["etstj_field"]; else strMsg += "儿童数统计字段不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["etstj_where"])) etstj_where = Context.Request["etstj_where"]; else strMsg += "儿童数统计条件不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["czyid"])) _czyid = Context.Request["czyid"]; else strMsg += "操作员身份不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["mm"])) _mm = Context.Request["mm"]; else strMsg += "操作员密码不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["dwid"])) _dwid = Context.Request["dwid"]; else strMsg += "单位身份不能为空！";
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;

                if (string.IsNullOrEmpty(strMsg))
                {
                    // ets_where follows the fixed condition bb.dqid=dwdm.dwid directly. It has to
                    // start with a connector such as and, or with order by, to extend the
                    // statement.
                    string ets_sql = "select bb.* from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets bb,"
                    + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm where bb.zt=0 and bb.dqid=dwdm.dwid " + ets_where;
                    // etstj_field opens the statement, so it must hold the select keyword and its
                    // column list. The fixed from clause and joins follow, then etstj_where, which
                    // has to start with where or a further join.
                    string etstj_sql = etstj_field;
                    etstj_sql += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid=jbzl.etid and jbzl.zt=0 and jbzl.jd=1  inner join  " + DbHelper._DataBaseEtbj + ".dbo.sj_et_tzda tz on xse.etid=tz.etid and tz.zt=0 ";
                    etstj_sql += " inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on tz.gsdwid=dwdm.dwid"
                    + "\tinner join " + DbHelper._DataBaseDm + ".dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid ";
                    etstj_sql += etstj_where;
                    bool locFlag = false;
                    DataTable locDtetsB;
                    // This Query overload also returns the column layout through its out table,
                    // which becomes the Cols list of the ets section.
                    DataSet ds = DbHelper.Query(ets_sql, out locDtetsB);
                    JArray etsC = DJson.TbstrucToJson(locDtetsB, ref locFlag);

                    JArray locJaTj;
                    if (ds.Tables[0].Rows.Count > 0)
                        locJaTj = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        locJaTj = new JArray();
                    // The yf column is marked not required in both column lists, whatever the
                    // schema says.
                    foreach (JObject jo in etsC)
                    {
                        if (jo["FieldName"].ToString() == "yf") jo["Required"] = false;
                    }
                    locDtetsB.Dispose();
                    ds.Dispose();

                    JObject ets = new JObject();
                    ets.Add("Cols", etsC);
                    ets.Add("Data", locJaTj);

                    bool locFlag2 = false;
                    DataTable locDtetstj;
                    DataSet ds2 = DbHelper.Query(etstj_sql, out locDtetstj);
                    JArray etstj = DJson.TbstrucToJson(locDtetstj, ref locFlag2);
                    foreach (JObject jo in etstj)
                    {
                        if (jo["FieldName"].ToString() == "yf") jo["Required"] = false;
                    }

                    int count = 0;
                    JArray locJaTj2;
                    if (ds2.Tables[0].Rows.Count > 0)
                    {
                        // count comes from the second query only; the ets rows affect neither
                        // count nor the message suffix.
                        count = ds2.Tables[0].Rows.Count;
                        locJaTj2 = JArray.Parse(JsonHelper.SerializeObject(ds2.Tables[0]));
                    }
                    else
                        locJaTj2 = new JArray();
                    locDtetsB.Dispose();
                    ds2.Dispose();

                    JObject etstj_json = new JObject();
                    etstj_json.Add("Cols", etstj);
                    etstj_json.Add("Data", locJaTj2);

                    // Reply shape: {tjsj:{count, ets:{Cols, Data}, etstj:{Cols, Data}}}.
                    JObject tjsj = new JObject();
                    tjsj.Add("count", count);
                    tjsj.Add("ets", ets);
                    tjsj.Add("etstj", etstj_json);

                    JObject total = new JObject();
                    total.Add("tjsj", tjsj);



                    strCode = "200";
                    strMsg = "统计完毕";
                    if (count < 1)
                        strMsg += "：没有满足条件的统计数据生成!";
                    else
                        strMsg += "：成功获取数据！";
                    _json.Append(JsonHelper.SerializeObject(total));
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        /// 获取指定条件的儿童数
        /// </summary>
        public string getEtstjcxfortz()
        {
            try
            {
                string ets_where = string.Empty;
                string etstj_field = string.Empty;
                string etstj_where = string.Empty;
                string errmsg = string.Empty;
                // Needs only ets_where and the operator fields. It runs the first query of
                // getEtstjfortz on its own, without the yf adjustment.
                if (!string.IsNullOrEmpty(Context.Request["ets_where"])) ets_where = Context.Request["ets_where"]; else strMsg += "儿童数查询条件不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["czyid"])) _czyid = Context.Request["czyid"]; else strMsg += "操作员身份不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["mm"])) _mm = Context.Request["mm"]; else strMsg += "操作员密码不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["dwid"])) _dwid = Context.Request["dwid"]; else strMsg += "单位身份不能为空！";
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;

                if (string.IsNullOrEmpty(strMsg))
                {
                    string ets_sql = "select bb.* from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets bb,"
                    + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm where bb.zt=0 and bb.dqid=dwdm.dwid " + ets_where;


                    bool locFlag = false;
                    DataTable locDtetsB;
                    DataSet ds = DbHelper.Query(ets_sql, out locDtetsB);
                    JArray etsC = DJson.TbstrucToJson(locDtetsB, ref locFlag);

                    JArray locJaTj;
                    if (ds.Tables[0].Rows.Count > 0)
                        locJaTj = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        locJaTj = new JArray();
                    locDtetsB.Dispose();
                    ds.Dispose();

                    JObject ets = new JObject();
                    ets.Add("Cols", etsC);
                    ets.Add("Data", locJaTj);

                    // Here count is the number of ets rows. Reply shape: {tjsj:{count, ets:{Cols,
                    // Data}}}.
                    int count = ds.Tables[0].Rows.Count;
                    JObject tjsj = new JObject();
                    tjsj.Add("count", count);
                    tjsj.Add("ets", ets);

                    JObject total = new JObject();
                    total.Add("tjsj", tjsj);



                    strCode = "200";
                    strMsg = "数据获取完毕";
                    if (count < 1)
                        strMsg += "：没有满足条件的儿童数据!";
                    else
                        strMsg += "：成功获取数据！";
                    _json.Append(JsonHelper.SerializeObject(total));
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        ///  保存统计数据
        /// </summary>
        public string saveEtstjsj()
        {
            try
            {
                string _dwid = Context.Request["dwid"];
                string _czyid = Context.Request["czyid"];
                string _mm = Context.Request["mm"];
                string _data = Context.Request["data"];
                if (string.IsNullOrEmpty(_dwid)) strMsg += "单位身份为空；";
                if (string.IsNullOrEmpty(_czyid)) strMsg += "操作员身份不能为空;";
                if (string.IsNullOrEmpty(_mm)) strMsg += "口令不能为空;";
                string errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder locSBTB = new StringBuilder();
                    // Expected data is an object whose bbsj property holds Data, an array of row
                    // objects each carrying sjid. Without bbsj the batch stays empty and the reply
                    // is "200" with a nothing-to-submit message.
                    JObject jaStr = JsonHelper.DeserializeJsonToObject<JObject>(_data);
                    bool flag = false;
                    //---提交儿童数
                    if (jaStr.Property("bbsj") != null)
                    {
                        string _data1 = jaStr["bbsj"]["Data"].ToString();
                        JArray jatsData = JArray.Parse(_data1);
                        foreach (JObject jo in jatsData)
                        {
                            flag = false;
                            string _sjid = jo["sjid"].ToString();
                            // Each row is an upsert keyed by sjid. GetModel loads any existing
                            // record, setModelvalue applies the row's values to it or to a new
                            // one, and flag chooses update SQL over insert SQL.
                            sj_etbj_bb_ets soul = Sjetbjbbets.GetModel(_sjid);
                            if (soul == null) soul = new sj_etbj_bb_ets();
                            else flag = true;
                            DJson.setModelvalue(jo, soul);
                            if (flag)
                                locSBTB.Append(Sjetbjbbets.UpdateSqlForValue(soul)).Append(" ; ");
                            else
                                locSBTB.Append(Sjetbjbbets.AddSqlForValue(soul)).Append(" ; "); 
                            
                        }
                    }

                    string fhx = string.Empty;
                    if (string.IsNullOrEmpty(locSBTB.ToString()) == false)
                    {
                        // The statements go to ExecuteSqlTran in one call, and a false result puts
                        // fhx in the message with code "300".
                        if (DbHelper.ExecuteSqlTran(locSBTB.ToString(), ref fhx))
                        {
                            strCode = "200";
                            strMsg += "提交成功";

                        }
                        else
                        {
                            strCode = "300";
                            strMsg += fhx;
                        }
                    }
                    else
                    {
                        strCode = "200";
                        strMsg += "没有需要提交的数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
                resultMsg = strMsg;
            }
            // Save replies carry no data, because _json is never filled in this method.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        /// 统计字段合计统计,上报统计数据查询
        /// </summary>
        public string getEtstjsjhz()
        {
            try
            {
                string sql = string.Empty;
                string sum1 = string.Empty;
                string sum2 = string.Empty;
                string tjdl = string.Empty;
                string hzfs = string.Empty;
                string where = string.Empty;
                string group = string.Empty;
                string errmsg = string.Empty;
                // All seven text parameters are required, including hzfs, even though it only
                // matters when tjdl is tzdw.
                if (!string.IsNullOrEmpty(Context.Request["sql"])) sql = Context.Request["sql"]; else strMsg += "统计条件0不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["sum1"])) sum1 = Context.Request["sum1"]; else strMsg += "统计条件1不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["sum2"])) sum2 = Context.Request["sum2"]; else strMsg += "统计条件2不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["tjdl"])) tjdl = Context.Request["tjdl"]; else strMsg += "统计条件3不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["hzfs"])) hzfs = Context.Request["hzfs"]; else strMsg += "统计条件6不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["where"])) where = Context.Request["where"]; else strMsg += "统计条件4不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["group"])) group = Context.Request["group"]; else strMsg += "统计条件5不能为空！";
                 if (!string.IsNullOrEmpty(Context.Request["czyid"])) _czyid =Context.Request["czyid"]; else strMsg += "操作员不能为空！";
                 if (!string.IsNullOrEmpty(Context.Request["mm"])) _mm = Context.Request["mm"]; else strMsg += "操作员密码不能为空！";
                 if (!string.IsNullOrEmpty(Context.Request["dwid"])) _dwid = Context.Request["dwid"]; else strMsg += "单位身份不能为空！";
                 
                if (!CheckOperatorValid(_czyid, _mm, out errmsg)) strMsg += errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder locSBTB = new StringBuilder();
                    string tz_sql = string.Empty;
                    // The statement is assembled as sql, sum1, sum2, the from clause, where and
                    // group, with no separators added. Each part must therefore carry its own
                    // leading space or comma.
                    locSBTB.Append(sql);
                    locSBTB.Append( sum1);
                    locSBTB.Append(sum2);
                    // Only tjdl tzdw adds a from clause. With any other value, sql, sum1, sum2,
                    // where and group must hold the whole statement between them.
                    if (tjdl == "tzdw")
                    {
                        // hzfs dw joins each ets row to its unit only. The other modes also join
                        // dm_xzdq, which has no database prefix and so resolves in the
                        // connection's current database. They match a prefix of the unit's dqid: 6
                        // characters at xzjb 4 for xian, 9 at xzjb 5 for xiang, and 12 at xzjb 6
                        // otherwise. Example: xiang with dqid ABCDEFGHIJKL matches region
                        // ABCDEFGHI.
                        if (hzfs == "dw")
                            tz_sql += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets as ets ," + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm "
                                + "where ets.zt=0 and ets.dqid=dwdm.dwid ";
                        else
                        {
                            tz_sql += " from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_bb_ets as ets ," + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm,dm_xzdq xzdq"
                                + " where ets.zt=0 and ets.dqid=dwdm.dwid  ";
                            if (hzfs == "xian")
                                tz_sql += "  and left(dwdm.dqid,6)=xzdq.dqid and xzdq.xzjb=4 ";
                            else if (hzfs == "xiang")
                                tz_sql += "  and left(dwdm.dqid,9)=xzdq.dqid and xzdq.xzjb=5  ";
                            else tz_sql += " and left(dwdm.dqid,12)=xzdq.dqid and xzdq.xzjb=6 ";
                        }
                    }
                    locSBTB.Append(tz_sql);
                    // For tjdl tzdw the from clause already ends in its own conditions, so where
                    // has to begin with and; group follows as given.
                    locSBTB.Append(where);
                    locSBTB.Append(group);
                    bool locFlag = false;
                    DataTable locDtSYHZ; 
                    DataSet ds = DbHelper.Query(locSBTB.ToString(), out locDtSYHZ);
                    JArray syhzC = DJson.TbstrucToJson(locDtSYHZ, ref locFlag);

                    JArray locJaTj;
                    if (ds.Tables[0].Rows.Count > 0)
                        locJaTj = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        locJaTj = new JArray();
                    locDtSYHZ.Dispose();
                    ds.Dispose();
                    JObject locJoTj = new JObject();
                    locJoTj.Add("Cols", syhzC);
                    locJoTj.Add("Data", locJaTj);

                    JObject locJoTj2 = new JObject();
                    // Reply shape: {list:{count, tjsj:{Cols, Data}}}, where count is the number of
                    // result rows.
                    int count = ds.Tables[0].Rows.Count;
                    locJoTj2.Add("count", count);
                    locJoTj2.Add("tjsj", locJoTj);

                    JObject list = new JObject();
                    list.Add("list", locJoTj2);



                    strCode = "200";
                    strMsg = "数据统计完毕";
                    if (count < 1)
                        strMsg += "：没有满足条件的统计数据!";
                    else
                        strMsg += "：成功获取数据！";

                    _json.Append(JsonHelper.SerializeObject(list));
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        #endregion
        #region  集团儿童

        /// <summary>
        /// 子女综合查询(分页)
        /// </summary>
        public string getJtettjzl()
        {
            try
            {
                string tablename = string.Empty;
                string swhere = string.Empty;
                string cardtypename = string.Empty;

                // Reads parameters and pages exactly as getJdetzhcx, but handles only the two jtet
                // cxlb values below and adds the related sj_et_slsc rows.
                string cxlb = Context.Request["cxlb"];
                string zjzd = Context.Request["zjzd"];
                string fidx = Context.Request["fidx"];
                string lidx = Context.Request["lidx"];
                string fname = Context.Request["fname"];
                //---定义分页
                if (!string.IsNullOrEmpty(Context.Request["size"])) _size = Convert.ToInt32(Context.Request["size"]);
                if (!string.IsNullOrEmpty(Context.Request["index"])) _index = Convert.ToInt32(Context.Request["index"]);
                // Same paging rule as getJdetzhcx: -1 asks for the first page, and any other value
                // is a zero-based offset.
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
                if (!string.IsNullOrEmpty(Context.Request["swhere"]))
                {
                    swhere = Context.Request["swhere"];
                    swhere = swhere.Replace("''''", "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["czdqid"])) _czdqid = Context.Request["czdqid"];
                if (!string.IsNullOrEmpty(Context.Request["cardtypename"])) cardtypename = Context.Request["cardtypename"];
                if (!string.IsNullOrEmpty(Context.Request["czyid"])) _czyid = Context.Request["czyid"]; else strMsg += "操作员身份不能为空!";
                if (!string.IsNullOrEmpty(Context.Request["mm"])) _mm = Context.Request["mm"]; else strMsg += "操作员密码不能为空!";
                if (string.IsNullOrEmpty(cxlb)) strMsg += "查询类别不能为空！";

                string _errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out _errmsg)) strMsg += _errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    // sql_where holds the filter for the related sj_et_slsc query: zt=0 plus the
                    // dyb value tied to the chosen cxlb.
                    string sql_where = string.Empty;
                    //---集团查询2(孕产情况)
                    if (cxlb == "jtet_zytj")
                    {
                        sql_where += " where (zt=0) and (dyb='sj_jtet_zyjc')";//转载条件
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj ettj inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on ettj.etid=xse.etid and xse.zt=0 inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_yey yey on ettj.yeyid=yey.yeyid ";
                        tablename += " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename + " ''";

                    }
                    if (cxlb == "jtet_rytj")
                    {
                        sql_where += " where (zt=0) and (dyb='sj_jtet_ryjc')";//转载条件
                        tablename = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_kb_ettj ettj inner join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on ettj.etid=xse.etid and xse.zt=0 left join " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_yey yey on ettj.yeyid=yey.yeyid ";
                        tablename += " left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid=kxx.grid and kxx.zt=0 and kxx.klx=''" + cardtypename + " ''";
                    }
                    // With any other cxlb, tablename and sql_where stay empty, and the page query
                    // still runs on the empty table text.
                    DataTable v = null;
                    //---取数据
                    DataSet ds = JImportData.JGetDataSet(zjzd, tablename, fname, _index, _eindex, fidx, lidx, swhere.ToString(), out v);
                    //---把数据集序列化成json数据
                    ds.Dispose();
                    v.Dispose();
                    JArray locJaData = null;
                    if (ds.Tables[0].Rows.Count > 0)
                        locJaData = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
                    else
                        locJaData = new JArray();

                    bool tableok = false;
                    JArray tblCols = DJson.TbstrucToJson(v, ref tableok);

                    JObject locJoData = new JObject();
                    locJoData.Add("Cols", tblCols);
                    locJoData.Add("Data", locJaData);
                    int PCount = 0;
                    setPages(ds, _size, out PCount, out _index);

                    JObject jo2 = new JObject();
                    jo2.Add("count", PCount);
                    jo2.Add("index", _index);
                    jo2.Add("cxsj", locJoData);

                    JArray relate = null;
                    //根据一个要查询的结果集，获取其子集
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        StringBuilder loc_etid = new StringBuilder();
                        string loc_etid_str;
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // Builds one OR chain over the page's sjid values, each quoted through
                            // sqlText, and Substring then drops the final or. Example with sjid a
                            // and b: (dybid='a') or(dybid='b') or becomes (dybid='a')
                            // or(dybid='b').
                            loc_etid.Append("(dybid='" + sqlText(dr["sjid"].ToString()) + "') or");
                        }
                        loc_etid_str = loc_etid.ToString();
                        loc_etid_str = loc_etid_str.Substring(0, loc_etid_str.Length - 2);
                        // The chain is appended after sql_where with and, so it needs one of the
                        // two cxlb values. With sql_where empty the text reads sj_et_slsc followed
                        // directly by and, the query fails, and the catch reports it.
                        tablename = " select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_slsc " + sql_where + " and (" + loc_etid_str + ")";
                        DataSet relt = DbHelper.Query(tablename);
                        relt.Dispose();

                        if (relt.Tables[0].Rows.Count > 0)
                            relate = JArray.Parse(JsonHelper.SerializeObject(relt.Tables[0]));
                        else
                            relate = new JArray();
                    }
                    else
                        relate = new JArray();

                    bool tableok2 = false;
                    // The slsc Cols come from a schema-only query, so they are filled even when
                    // relate is empty.
                    DataTable schemaTable = DbHelper.getTableStruct("select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_slsc where 1=2");
                    JArray sls_Cols = DJson.TbstrucToJson(schemaTable, ref tableok2);
                    schemaTable.Dispose();
                    JObject sls_json = new JObject();
                    sls_json.Add("Cols", sls_Cols);
                    sls_json.Add("Data", relate);

                    // Reply shape: {zhcx:{count, index, cxsj}, slsc:{Cols, Data}}. index carries
                    // the running row count, as in getJdetzhcx.
                    JObject jo_data = new JObject();
                    jo_data.Add("zhcx", jo2);
                    jo_data.Add("slsc", sls_json);

                    strCode = "200";
                    strMsg = "查询完毕";

                    if (ds.Tables[0].Rows.Count < 1) strMsg += "：没有满足条件的数据!";
                    else strMsg += "：成功获取数据！";
                    _json.Append(JsonHelper.SerializeObject(jo_data));
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' })); ;
        }
        /// <summary>
        /// 集团儿童新增儿童
        /// </summary>
        public string jtSaveOneEttj()
        {
            try
            {
                // getCommParams must run before validSubmitParams, which checks the fields it
                // fills; all eight common fields are required here.
                getCommParams();
                validSubmitParams();

                string _data = Context.Request["data"];
                string mjd = string.Empty;
                if (!string.IsNullOrEmpty(Context.Request["data"])) _data = Context.Request["data"]; else strMsg += "提交数据不能为空！";
                // mjd equal to "1" turns on creation or stamping of the linked sj_et_xse, jbqk,
                // jbzl and card records. Any other non-empty value saves only the posted rows.
                if (!string.IsNullOrEmpty(Context.Request["mjd"])) mjd = Context.Request["mjd"]; else strMsg += "建档条件不能为空！";
                string _errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out _errmsg)) strMsg += _errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    // Expected data is an object with ettj.Data, an array of rows carrying sjid,
                    // etid and the fields copied below, and optionally slsc.Data with rows keyed
                    // by scid. The commit sits inside the ettj branch, so without ettj nothing
                    // runs and the reply keeps code "300" with an empty message.
                    JObject jaStr = JsonHelper.DeserializeJsonToObject<JObject>(_data);
                    bool flag = false;
                    StringBuilder locSBTB = new StringBuilder();
                    string etid = string.Empty;
                    string fhx = string.Empty;
                    if (jaStr.Property("ettj") != null)
                    {
                        string _data1 = jaStr["ettj"]["Data"].ToString();
                        JArray jatsData = JArray.Parse(_data1);
                        foreach (JObject jo in jatsData)
                        {
                            // Each row is upserted by sjid through GetModel, setModelvalue and
                            // flag. etid is overwritten on every pass, so it ends as the last
                            // row's value.
                            flag = false;
                            string unid = jo["sjid"].ToString();
                            etid = jo["etid"].ToString();
                            sj_jtet_kb_ettj soul = Sjjtetkbettj.GetModel(unid);
                            if (soul == null) soul = new sj_jtet_kb_ettj();
                            else flag = true;
                            DJson.setModelvalue(jo, soul);
                            if (flag) locSBTB.Append(Sjjtetkbettj.UpdateSqlForValue(soul)).Append(" ; ");
                            else locSBTB.Append(Sjjtetkbettj.AddSqlForValue(soul)).Append(" ; ");
                        }
                        // The linked records are keyed by the last row's etid but filled from
                        // jatsData[0]; with a single row, both refer to the same record.
                        if (mjd == "1")
                        {
                            if (!string.IsNullOrEmpty(etid))
                            {
                                bool xse_jbqk_flag = false;
                                bool jbzl_flag = false;
                                bool kxx_flag = false;
                                bool xse_FlagAdd = false;
                                sj_et_xse xse_soul = Sjetxse.GetModel(etid);
                                // A new sj_et_xse record gets grid equal to etid plus fixed
                                // defaults. ebyyid and ebyy are first set from the row and then
                                // replaced by the operator's unit, so the unit values are what is
                                // saved.
                                if (xse_soul == null)
                                {
                                    xse_FlagAdd = true;
                                    xse_soul = new sj_et_xse();
                                    xse_soul.etid = etid;
                                    xse_soul.dwid = jatsData[0]["dwid"].ToString();
                                    xse_soul.ebyyid = jatsData[0]["dwid"].ToString();
                                    xse_soul.ebyy = jatsData[0]["jcdwmc"].ToString();
                                    xse_soul.jsyyid = jatsData[0]["jcdwid"].ToString();
                                    xse_soul.jsyy = "无";
                                    xse_soul.grid = etid;
                                    xse_soul.ts = 1;
                                    xse_soul.xb = jatsData[0]["xb"].ToString();
                                    xse_soul.gj = "未填";
                                    xse_soul.mz = "未填";
                                    xse_soul.zt = 0;
                                    xse_soul.ygjz = false;
                                    xse_soul.kjm = "不确定";
                                    xse_soul.lh = false;
                                    xse_soul.hkdz_dqid = _dqid;
                                    xse_soul.hkdz_dqfhmc = _dqfhmc;
                                    xse_soul.jtzz_dqid = _dqid; 
                                    xse_soul.jtzz_dqfhmc = _dqfhmc;
                                    xse_soul.gsd_dqid = _dqid;
                                    xse_soul.gsd_dqfhmc = _dqfhmc;
                                    xse_soul.gsdwid = _dwid;
                                    xse_soul.gsdwmc = _dwmc;
                                    xse_soul.ebyyid = _dwid;
                                    xse_soul.ebyy = _dwmc;
                                    xse_soul.tb_ysc = false;
                                    xse_soul.zt = 0;
                                    // Creation stamps use DateTime.Now, the server's local time,
                                    // together with the operator name and machine id taken from
                                    // the request.
                                    xse_soul.cjrq = DateTime.Now;
                                    xse_soul.cjczyxm = _czyxm;
                                    xse_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    // An existing record only gets update stamps here. The lines
                                    // after the branch overwrite xm, xb, lxdh, csrq and
                                    // last_modified in both cases.
                                    xse_soul.gxrq = DateTime.Now;
                                    xse_soul.gxczyxm = _czyxm;
                                    xse_soul.jqid = _jqid;
                                }
                                xse_soul.xm = jatsData[0]["xm"].ToString();
                                xse_soul.xb = jatsData[0]["xb"].ToString();
                                xse_soul.lxdh = jatsData[0]["lxdh"].ToString();
                                // Convert.ToDateTime throws for unparsable csrq or last_modified
                                // text, ending the save through the catch before any SQL runs.
                                xse_soul.csrq = Convert.ToDateTime(jatsData[0]["csrq"].ToString());
                                xse_soul.last_modified = Convert.ToDateTime( jatsData[0]["last_modified"]);
                                // jbqk and jbzl are looked up by etid, and the card by grid with
                                // type mnk. For each of them, SQL is appended below only when the
                                // record was newly created.
                                sj_et_xse_jbqk jbqk_soul = Sjetxsejbqk.GetModel(etid);
                                if (jbqk_soul == null)
                                {
                                    jbqk_soul = new sj_et_xse_jbqk();
                                    jbqk_soul.etid = etid;
                                    xse_jbqk_flag = true;
                                }
                                sj_etbj_jbzl jbzl_soul = Sjetbjjbzl.GetModel(etid);
                                if (jbzl_soul == null)
                                {
                                    jbzl_flag = true;
                                    jbzl_soul = new sj_etbj_jbzl();
                                    jbzl_soul.dxtz_yy = false;
                                    jbzl_soul.dxtz_bjzs = false;
                                    jbzl_soul.etid = etid;
                                    jbzl_soul.dwid = _dwid;
                                    jbzl_soul.jdys =  _czyxm;
                                    jbzl_soul.jdyy = _dwmc;
                                    jbzl_soul.jdyyid = _dwid;
                                    jbzl_soul.ja = false;
                                    jbzl_soul.zc = false;
                                    jbzl_soul.zd = false;
                                    jbzl_soul.jd = false;
                                    jbzl_soul.zt = 0;
                                    jbzl_soul.cjrq = DateTime.Now;
                                    jbzl_soul.cjczyxm =  _czyxm;
                                    jbzl_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    jbzl_soul.gxrq = DateTime.Now;
                                    jbzl_soul.gxczyxm =  _czyxm;
                                    jbzl_soul.jqid = _jqid;
                                }
                                jbzl_soul.jdrq = Convert.ToDateTime(jatsData[0]["tjrq"].ToString());
                                // yl and nl pass through Convert.ToInt16, so non-numeric text or
                                // values outside -32768 to 32767 throw and the whole save is
                                // abandoned.
                                jbzl_soul.yl = (int)Convert.ToInt16(jatsData[0]["yl"].ToString());
                                jbzl_soul.nl = (int)Convert.ToInt16(jatsData[0]["nl"]);
                                jbzl_soul.sznl = jatsData[0]["sznl"].ToString();
                                jbzl_soul.last_modified = Convert.ToDateTime(jatsData[0]["last_modified"]);
                                string grid = xse_soul.grid;
                                // A new card record gets a generated kxxid from
                                // JImportData.GetTableid, type mnk and a placeholder card number.
                                sj_ty_kxx kxx_soul = Sjtykxx.GetModel(grid, "mnk",true);
                                if (kxx_soul == null)
                                {
                                    kxx_flag = true;
                                    kxx_soul = new sj_ty_kxx();
                                    kxx_soul.kxxid = JImportData.GetTableid(_dwid);
                                    kxx_soul.grid = grid;
                                    kxx_soul.kh = "未发卡";
                                    kxx_soul.klx = "mnk";
                                    kxx_soul.fkrq = DateTime.Now;
                                    kxx_soul.fkr = _czyxm;
                                    kxx_soul.fkdwid = _dwid;
                                    kxx_soul.fkdwmc = _dwmc;
                                    kxx_soul.zxk = false;
                                    kxx_soul.rylb = "fy";
                                    kxx_soul.zt = 0;
                                    kxx_soul.cjrq = DateTime.Now;
                                    kxx_soul.cjczyxm =  _czyxm;
                                    kxx_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    kxx_soul.jqid = _jqid;
                                }
                                kxx_soul.last_modified = Convert.ToDateTime(jatsData[0]["last_modified"]);


                                // Batch order: the posted ettj rows, then the sj_et_xse insert or
                                // update, then any new jbqk, jbzl and card inserts, then the slsc
                                // rows.
                                if (xse_FlagAdd)
                                    locSBTB.Append(Sjetxse.AddSql(xse_soul)).Append(" ; ");
                                else
                                    locSBTB.Append(Sjetxse.UpdateSql(xse_soul)).Append(" ; ");
                                if (xse_jbqk_flag)
                                    locSBTB.Append(Sjetxsejbqk.AddSql(jbqk_soul)).Append(" ; ");
                                if (jbzl_flag)
                                    locSBTB.Append(Sjetbjjbzl.AddSql(jbzl_soul)).Append(" ; ");
                                if (kxx_flag)
                                    locSBTB.Append(Sjtykxx.AddSql(kxx_soul)).Append(" ; ");
                            }
                        }


                        //---提交儿童孕期数
                        if (jaStr.Property("slsc") != null)
                        {
                            // slsc rows are upserted by scid with the same GetModel, setModelvalue
                            // and flag pattern. This block runs only when ettj was present.
                            string _data2 = jaStr["slsc"]["Data"].ToString();
                            JArray jatsData1 = JArray.Parse(_data2);
                            foreach (JObject jo in jatsData1)
                            {
                                flag = false;
                                string unid = jo["scid"].ToString();
                                sj_et_slsc soul = Sjetslsc.GetModel(unid);
                                if (soul == null) soul = new sj_et_slsc();
                                else flag = true;
                                DJson.setModelvalue(jo, soul);
                                if (flag)
                                    locSBTB.Append(Sjetslsc.UpdateSql(soul)).Append(" ;");
                                else
                                    locSBTB.Append(Sjetslsc.AddSql(soul)).Append(" ; ");
                            }
                        }//---儿童孕期数:end~

                        // A non-empty batch goes to ExecuteSqlTran in one call. Success sets
                        // "200", and failure adds fhx with "300".
                        if (string.IsNullOrEmpty(locSBTB.ToString()) == false)
                        {
                            //---开启事务修改儿童档案 
                            if (DbHelper.ExecuteSqlTran(locSBTB.ToString(), ref fhx))
                            {
                                strCode = "200";
                                strMsg += "提交成功";
                            }
                            else
                            {
                                strCode = "300";
                                strMsg += fhx;
                            }
                        }
                        else
                        {
                            strCode = "200";
                            strMsg += "没有需要提交的数据";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }

            // Save replies carry no data, because _json is never filled here.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
      
        /// <summary>
        /// Saves posted tzjc rows keyed by jcid and, when mjd is "1", creates or stamps the linked
        /// records much as jtSaveOneEttj does. Here the commit sits outside the tzjc branch, so
        /// without tzjc the reply is "200" with a nothing-to-submit message.
        /// </summary>
        public string jtSaveOneTzjc()
        {
            try
            {
                getCommParams();
                validSubmitParams();
                string _data = Context.Request["data"];
                string mjd = string.Empty;
                if (!string.IsNullOrEmpty(Context.Request["data"])) _data = Context.Request["data"]; else strMsg += "提交数据不能为空！";
                if (!string.IsNullOrEmpty(Context.Request["mjd"])) mjd = Context.Request["mjd"]; else strMsg += "建档条件不能为空！";
                string _errmsg = string.Empty;
                if (!CheckOperatorValid(_czyid, _mm, out _errmsg)) strMsg += _errmsg;
                if (string.IsNullOrEmpty(strMsg))
                {
                    JObject jaStr = JsonHelper.DeserializeJsonToObject<JObject>(_data);
                    bool flag = false;
                    StringBuilder locSBTB = new StringBuilder();
                    string etid = string.Empty;
                    if (jaStr.Property("tzjc") != null)
                    {
                        string _data1 = jaStr["tzjc"]["Data"].ToString();
                        JArray jatsData = JArray.Parse(_data1);
                        foreach (JObject jo in jatsData)
                        {
                            flag = false;
                            string unid = jo["jcid"].ToString();
                            // etid ends as the last row's value, while the linked records below
                            // are filled from jatsData[0].
                            etid = jo["etid"].ToString();
                            sj_jtet_tzjc soul = Sjjtettzjc.GetModel(unid);
                            if (soul == null) soul = new sj_jtet_tzjc();
                            else flag = true;
                            DJson.setModelvalue(jo, soul);
                            if (flag) locSBTB.Append(Sjjtettzjc.UpdateSqlForValue(soul)).Append(" ; ");
                            else locSBTB.Append(Sjjtettzjc.AddSqlForValue(soul)).Append(" ; ");
                        }
                        if (mjd == "1")
                        {
                            if (!string.IsNullOrEmpty(etid))
                            {
                                bool xse_jbqk_flag = false;
                                bool jbzl_flag = false;
                                bool kxx_flag = false;
                                bool xse_FlagAdd = false;
                                sj_et_xse xse_soul = Sjetxse.GetModel(etid);
                                if (xse_soul == null)
                                {
                                    xse_FlagAdd = true;
                                    xse_soul = new sj_et_xse();
                                    xse_soul.etid = etid;
                                    xse_soul.dwid = jatsData[0]["dwid"].ToString();
                                    xse_soul.ebyyid = jatsData[0]["dwid"].ToString();
                                    xse_soul.ebyy = jatsData[0]["jcdwmc"].ToString();
                                    xse_soul.jsyyid = jatsData[0]["jcdwid"].ToString();
                                    xse_soul.jsyy = "无";
                                    xse_soul.grid = etid;
                                    xse_soul.ts = 1;
                                    xse_soul.xb = jatsData[0]["xb"].ToString();
                                    xse_soul.gj = "未填";
                                    xse_soul.mz = "未填";
                                    xse_soul.zt = 0;
                                    xse_soul.ygjz = false;
                                    xse_soul.kjm = "不确定";
                                    xse_soul.lh = false;
                                    xse_soul.hkdz_dqid = _dqid;
                                    xse_soul.hkdz_dqfhmc = _dqfhmc;
                                    xse_soul.jtzz_dqid = _dqid; 
                                    xse_soul.jtzz_dqfhmc = _dqfhmc;
                                    xse_soul.gsd_dqid = _dqid;
                                    xse_soul.gsd_dqfhmc = _dqfhmc;
                                    xse_soul.gsdwid = _dwid;
                                    xse_soul.gsdwmc = _dwmc;
                                    xse_soul.ebyyid = _dwid;
                                    xse_soul.ebyy = _dwmc;
                                    xse_soul.tb_ysc = false;
                                    xse_soul.zt = 0;
                                    xse_soul.cjrq = DateTime.Now;
                                    xse_soul.cjczyxm = _czyxm;
                                    xse_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    xse_soul.gxrq = DateTime.Now;
                                    xse_soul.gxczyxm = _czyxm;
                                    xse_soul.jqid = _jqid;
                                }
                                // Unlike jtSaveOneEttj, lxdh is not copied onto sj_et_xse here.
                                xse_soul.xm = jatsData[0]["xm"].ToString();
                                xse_soul.xb = jatsData[0]["xb"].ToString();
                                xse_soul.csrq = Convert.ToDateTime(jatsData[0]["csrq"].ToString());
                                xse_soul.last_modified = Convert.ToDateTime(jatsData[0]["last_modified"]);
                                sj_et_xse_jbqk jbqk_soul = Sjetxsejbqk.GetModel(etid);
                                if (jbqk_soul == null)
                                {
                                    jbqk_soul = new sj_et_xse_jbqk();
                                    jbqk_soul.etid = etid;
                                    xse_jbqk_flag = true;
                                }


                                sj_etbj_jbzl jbzl_soul = Sjetbjjbzl.GetModel(etid);
                                if (jbzl_soul == null)
                                {
                                    jbzl_flag = true;
                                    jbzl_soul = new sj_etbj_jbzl();
                                    jbzl_soul.dxtz_yy = false;
                                    jbzl_soul.dxtz_bjzs = false;
                                    jbzl_soul.etid = etid;
                                    jbzl_soul.dwid = _dwid;
                                    // For a new jbzl record, jdrq comes from the row's jcsj, and
                                    // yl, nl and sznl are set only in this branch. jtSaveOneEttj
                                    // sets them for existing records too.
                                    jbzl_soul.jdrq = Convert.ToDateTime(jatsData[0]["jcsj"].ToString());
                                    jbzl_soul.yl = (int)Convert.ToInt16(jatsData[0]["yl"].ToString());
                                    jbzl_soul.nl = (int)Convert.ToInt16(jatsData[0]["nl"]);
                                    jbzl_soul.sznl = jatsData[0]["sznl"].ToString();
                                    jbzl_soul.jdys =  _czyxm;
                                    jbzl_soul.jdyy = _dwmc;
                                    jbzl_soul.jdyyid = _dwid;
                                    jbzl_soul.ja = false;
                                    jbzl_soul.zc = false;
                                    jbzl_soul.zd = false;
                                    jbzl_soul.jd = false;
                                    jbzl_soul.zt = 0;
                                    jbzl_soul.cjrq = DateTime.Now;
                                    jbzl_soul.cjczyxm =  _czyxm;
                                    jbzl_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    jbzl_soul.gxrq = DateTime.Now;
                                    jbzl_soul.gxczyxm =  _czyxm;
                                    jbzl_soul.jqid = _jqid;
                                }
                                jbzl_soul.last_modified = Convert.ToDateTime(jatsData[0]["last_modified"]);
                                string grid = xse_soul.grid;
                                sj_ty_kxx kxx_soul = Sjtykxx.GetModel(grid, "mnk",true);
                                if (kxx_soul == null)
                                {
                                    kxx_flag = true;
                                    kxx_soul = new sj_ty_kxx();
                                    kxx_soul.kxxid = JImportData.GetTableid(_dwid);
                                    kxx_soul.kh = "未发卡";
                                    kxx_soul.klx = "mnk";
                                    kxx_soul.grid = grid;
                                    kxx_soul.fkrq = DateTime.Now;
                                    kxx_soul.fkr = _czyxm;
                                    kxx_soul.fkdwid = _dwid;
                                    kxx_soul.fkdwmc = _dwmc;
                                    kxx_soul.zxk = false;
                                    kxx_soul.rylb = "fy";
                                    kxx_soul.zt = 0;
                                    kxx_soul.cjrq = DateTime.Now;
                                    kxx_soul.cjczyxm =  _czyxm;
                                    kxx_soul.cjjqid = _jqid;
                                }
                                else
                                {
                                    kxx_soul.jqid = _jqid;
                                }
                                kxx_soul.last_modified = Convert.ToDateTime(jatsData[0]["last_modified"]);


                                // Same batch order as jtSaveOneEttj: the posted tzjc rows, then
                                // sj_et_xse, then any new jbqk, jbzl and card inserts.
                                if (xse_FlagAdd)
                                    locSBTB.Append(Sjetxse.AddSql(xse_soul)).Append( " ; ");
                                else
                                    locSBTB.Append(Sjetxse.UpdateSql(xse_soul)).Append( " ; ");
                                if (xse_jbqk_flag)
                                    locSBTB.Append(Sjetxsejbqk.AddSql(jbqk_soul)).Append( " ; ");
                                if (jbzl_flag)
                                    locSBTB.Append(Sjetbjjbzl.AddSql(jbzl_soul)).Append( " ; ");
                                if (kxx_flag)
                                    locSBTB.Append(Sjtykxx.AddSql(kxx_soul)).Append( " ; ");
                            }
                        }
                    }
                    string fhx = string.Empty;

                    if (string.IsNullOrEmpty(locSBTB.ToString()) == false)
                    {
                        // The whole batch goes to ExecuteSqlTran in one call, and a false result
                        // reports fhx with code "300".
                        if (DbHelper.ExecuteSqlTran(locSBTB.ToString(), ref fhx))
                        {
                            strCode = "200";
                            strMsg += "提交成功";

                        }
                        else
                        {
                            strCode = "300";
                            strMsg += fhx;
                        }
                    }
                    else
                    {
                        strCode = "200";
                        strMsg += "没有需要提交的数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        #endregion
    }
}

/*
 * Serves the mobile app's report and supervision requests, each returning a response string built
 * by CallBackCode. The constructor resolves the operator from the request's "key" value and loads
 * area settings before any request method runs. AppBbSearch and AppDdxxSearch page through rows
 * with JImportData.JGetDataSet, AppBbGrid returns one report's rows, and AppSwzxLoadData runs a
 * per-operator procedure. AppBbSh, AppDdxxSave and AppDdxxFk first call AppCheckOperator, which
 * writes its code and message into the shared strCode and strMsg fields. They then queue SQL
 * statements and run them together through DbHelper.ExecuteSqlTran.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Data;
using System.Text;
using JDBGeneral;
using db;
using JGeneral;
using AppPublic;
namespace AppMobile
{
    public partial class AMS_Yw
    {
        AppIndex _AppIndex;
        Thread _tsThread;
        /// <summary>
        /// Holds a default, empty operator until the constructor replaces it with the operator
        /// found for the request key. Its czyid, dwid, xm and mc are written into every query
        /// filter and record built below.
        /// </summary>
        db.loginCzy Czy = new db.loginCzy();
        HttpContext Context = null;
        /// <summary>
        /// Response status shared by all methods. The constructor resets it to JString._error, so
        /// any request method that fails or is denied returns an error code unless it sets a
        /// success code itself.
        /// </summary>
        string strCode = "300";
        string strMsg = string.Empty;
        /// <summary>
        /// Response payload shared by all methods. Methods only append to it, and nothing in this
        /// class clears it. Each method trims a trailing comma before handing it to CallBackCode.
        /// </summary>
        StringBuilder _json = new StringBuilder();
        string Param = string.Empty;
        bool _lkts = false;
        string _configDqid = string.Empty;
        bool _ts_hkz = false;
        bool _ts_jtzz = false;
        /// <summary>
        /// Paging state for the list searches. _size is the page length (default 15), and
        /// _index/_eindex become the first and last row numbers that are requested.
        /// </summary>
        int _size = 15;
        int _index = 0;
        int _eindex = 0;
        /// <summary>
        /// Constant written into every AppDdxxSearch row as the gwgllx column.
        /// </summary>
        string _gllx = "fsfj";
        /// <summary>
        /// Level label for the operator's unit. It keeps this default when the unit is not found or
        /// its yyjb is empty.
        /// </summary>
        string _yyjb = "其它";
        string _dataBaseName = DbHelper._DataBaseFnbj;//依据连接字符串获取模块数据库名称  2016-07-26
        /// <summary>
        /// AMS_Yw 的构造函数
        /// </summary>
        /// <param name="_c">Http上下文</param>
        public AMS_Yw(HttpContext _c)
        {
            Context = _c;
            _AppIndex = new AppIndex(_c);
            AMS_Login _AMSLogin = new AMS_Login(Context);
            // Resolves the operator from the "key" request value and keeps the empty default when
            // the lookup returns null. This must come first, because the area id and unit lookups
            // below read Czy.
            Czy = _AMSLogin.GetOperator(Context.Request["key"]) ?? Czy;
            _configDqid = dbll.bDmyhxlh.GetReDqid(Czy);
            // Area id used for configuration lookups, and the boolean setting 0204_039 read for
            // that area.
            _lkts = dbll.bDmxtsz.GetBoolDqz("0204_039", _configDqid);
            //判断户口在不在责任督导费分配范围内
            db.dm_xtsz _model_hkz = dbll.bDmxtsz.GetModel("0204_036", _configDqid);
            db.dm_xtsz _model_jtzz = dbll.bDmxtsz.GetModel("0204_037", _configDqid);
            // A setting counts as on only when its dqz text is exactly "True" or "true". Any other
            // text, including other casings, leaves the flag false.
            if (_model_hkz.dqz == "True" || _model_hkz.dqz == "true")
            {
                _ts_hkz = true;
            }
            if (_model_jtzz.dqz == "True" || _model_jtzz.dqz == "true")
            {
                _ts_jtzz = true;
            }
            strMsg = string.Empty;
            // Starts every response as an error, so that only an explicit success path reports OK.
            strCode = JString._error;
            dm_dwdm _dw = dbll.bDmdwdm.GetModel(Czy.dwid);
            if (_dw != null)
            {
                _yyjb = string.IsNullOrEmpty(_dw.yyjb) ? "其它" : _dw.yyjb;
            }
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so a value can sit inside a single-quoted SQL literal,
            // e.g. O'Neil becomes O''Neil. A null value is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>Whether a requested area id lies within the operator's own area own (matched as a prefix of its short form).</summary>
        private static bool InOwnArea(string dqid, string own)
        {
            // True only when dqid is non-empty and starts with the shortened form of own, compared
            // ordinally.
            return !string.IsNullOrEmpty(dqid) && dqid.StartsWith(JString.ShorDqid(own), StringComparison.Ordinal);
        }
        /// <summary>
        /// 检索操作权限
        /// </summary>
        /// <param name="dxdm"></param>
        /// <param name="czdm"></param>
        /// <returns></returns>
        public bool AppCheckOperator(string dxdm, string czdm, out string code, out string msg)
        {
            msg = string.Empty;
            // Denial is the default result. The code changes to _hvaccess only when the permission
            // procedure returns a row.
            code = JString._noaccess;
            StringBuilder _strSql = new StringBuilder();
            bool _HasRight = false;//操作员是否有该权限
            string czyid = Czy.czyid;
            
            // Checks run in a fixed order: missing login id gives _outline, then a missing object
            // code or operation code gives _error. An operation code that OperateMode does not
            // recognise also gives _error. Each check returns before any database call.
            if (string.IsNullOrEmpty(czyid))
            {
                msg = "登录信息已丢失！";
                _HasRight = false;
                code = JString._outline;
                return _HasRight;
            }
            if (string.IsNullOrEmpty(dxdm))
            {
                msg = "还没有指定操作对象！";
                _HasRight = false;
                code = JString._error;
                return _HasRight;
            }
            if (string.IsNullOrEmpty(czdm))
            {
                msg = "还没有指定操作方式!";
                _HasRight = false;
                code = JString._error;
                return _HasRight;
            }
            else if (OperateMode.GetOperateModeForCzfs(czdm) == OperateMode10.Unknown)
            {
                strMsg = "指定的操作方式<" + czdm + ">不存在";
                _HasRight = false;
                code = JString._error;
                return _HasRight;
            }
            else
            {
                // Asks the permission procedure in the code database whether this operator may
                // perform czdm on dxdm. Each argument is quote-escaped with SqlText.
                _strSql.Append("exec " + DbHelper._DataBaseDm + ".dbo.xtgl_qxgl_czyqx ");
                _strSql.Append(" @czyid='" + SqlText(czyid) + "'");
                _strSql.Append(",@dxdm='" + SqlText(dxdm) + "'");
                _strSql.Append(",@czdm='" + SqlText(czdm) + "'");
                DataTable DT = DbHelper.Query(_strSql.ToString()).Tables[0];

                // Any returned row grants access, and no rows leaves the code at _noaccess with a
                // refusal message.
                if (DT.Rows.Count < 1)
                {
                    _HasRight = false;
                    msg = "无权进行操作!";
                }
                else
                {
                    _HasRight = true;
                    msg = "操作允许";
                    code = JString._hvaccess;
                }
                DT.Dispose();
            }
          
            return _HasRight;
        }
        /// <summary>
        /// 市网中心分项信息
        /// </summary>
        /// <returns></returns>
        public string AppSwzxLoadData()
        {
            try
            {
                StringBuilder _strSql = new StringBuilder();
                _strSql.Append("exec " + DbHelper._DataBaseFnbj + ".dbo.proc_app_swzx ");
                // The procedure takes the operator id as its only argument. Its first result table
                // becomes the data array.
                _strSql.Append("'" + Czy.czyid + "'");
                DataTable dt = DbHelper.Query(_strSql.ToString()).Tables[0];
                dt.Dispose();
                _json.Append(dt.DataTableToJson());
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            // Wraps the table JSON in brackets as the "data" member. If the query threw, strCode
            // is still the error code set in the constructor, and the exception message is
            // returned.
            return strCode.CallBackCode(strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        /// <summary>
        /// 报表检索（mv1.0)
        /// </summary>
        /// <returns></returns>
        public string AppBbSearch()
        {
            try
            {

                // Absent or empty size and index keep their defaults. Text that is not a number
                // makes Convert.ToInt32 throw, which the catch turns into an error response.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // index -1 asks for the first page, rows 1 to size. Otherwise index is the count
                // already loaded: index 15 with size 15 yields rows 16 to 30.
                if (_index == -1)//是 -1 从1开始
                {
                    _eindex = _size;
                    _index = 1;
                }
                else//否则 从 _index +1 开始
                {
                    _eindex = _index + _size;
                    _index++;
                }
                StringBuilder _sqldata = new StringBuilder();
                string bblb = Context.Request["bblb"];
                // The filter writes its quotes doubled and escapes values twice, e.g. a'b becomes
                // a''''b. This suits a fragment that is itself embedded inside a quoted SQL
                // string. Results are limited to this operator's review rows for the requested
                // report category.
                _sqldata.Append(" and sh.czyid=''" + Czy.czyid + "'' and gwgl.bblb=''" + SqlText(SqlText(bblb)) + "''");
                if (!string.IsNullOrEmpty(Context.Request["sh"]))
                {
                    _sqldata.Append(" and sh.sh =''" + SqlText(SqlText(Context.Request["sh"])) + "''");

                }
                if (!string.IsNullOrEmpty(Context.Request["bblx"]))
                {
                    _sqldata.Append(" and gwgl.bblx =''" + SqlText(SqlText(Context.Request["bblx"])) + "''");

                }
                // Daily and weekly reports filter on the rq date, monthly reports on year and
                // month, and yearly reports on year. A date range or period only applies when bblx
                // matches its type.
                if (Context.Request["bblx"] == "rb" || Context.Request["bblx"] == "zb")
                {
                    if (!string.IsNullOrEmpty(Context.Request["rq1"]))
                    {
                        _sqldata.Append(" and gwgl.rq >=''" + Convert.ToDateTime(Context.Request["rq1"]) + "''");
                    }
                    if (!string.IsNullOrEmpty(Context.Request["rq2"]))
                    {
                        // The end date is moved forward one day and compared with <, so every row
                        // dated on rq2 itself is included.
                        _sqldata.Append(" and gwgl.rq <''" + Convert.ToDateTime(Context.Request["rq2"]).AddDays(1) + "''");
                    }
                }
                if (Context.Request["bblx"] == "nb")
                {
                    if (!string.IsNullOrEmpty(Context.Request["nf"]))
                    {
                        _sqldata.Append(" and gwgl.nf =''" + SqlText(SqlText(Context.Request["nf"])) + "''");
                    }
                }
                if (Context.Request["bblx"] == "yb")
                {
                    if (!string.IsNullOrEmpty(Context.Request["yf"]))
                    {
                        // yf is expected as year, '年', month, '月'. The text before 年 becomes the
                        // year and the text between 年 and 月 becomes the month. Input without 年
                        // makes the [1] index throw, which the catch turns into an error response.
                        string nf = Context.Request["yf"].Split('年')[0];
                        string yf = (Context.Request["yf"].Split('年')[1]).Split('月')[0];
                        _sqldata.Append(" and gwgl.nf =''" + SqlText(SqlText(nf)) + "'' and yf=''" + SqlText(SqlText(yf)) + "''");
                    }
                }
                // The filter above still compares against the requested value "gwbb". Only the
                // joined table name uses "gwgl", so the review row must point at rz_bb_gwgl. Other
                // categories map directly, e.g. gwfxb joins on rz_bb_gwfxb.
                if(bblb=="gwbb")
                {
                    bblb = "gwgl";
                }
                // Select list for the paging helper. CASE expressions turn category and period
                // codes into display labels, and build a display date whose form depends on the
                // report period type.
                string _sql =
                        @" sh.sjid,gwgl.rzid,case when gwgl.bblb=''gwbb'' then ''高危管理台帐'' when gwgl.bblb=''gwfxb'' then ''高危业务指标分析'' when gwgl.bblb=''gwtz'' then ''高危个案明细'' end as bblb,case when bblx=''rb'' then ''日报'' when bblx=''zb'' then ''周报'' when bblx=''yb'' then ''月报'' when bblx=''nb'' then ''年报'' end bblx,case when gwgl.bblx=''rb'' or gwgl.bblx=''zb'' then CONVERT(varchar,gwgl.rq,23) when gwgl.bblx=''nb'' then CONVERT(varchar,gwgl.nf)+''年'' when gwgl.bblx=''yb'' then CONVERT(varchar,gwgl.nf)+''年''+CONVERT(varchar,gwgl.yf)+''月'' end as rq,sh.sh,gwgl.last_modified  ";
                string _field =
                @"" + DbHelper._DataBaseFnbj + ".dbo.rz_bb_sh sh inner join " + DbHelper._DataBaseFnbj + ".dbo.rz_bb_gwgl gwgl on sh.dyb=''rz_bb_" + SqlText(SqlText(bblb)) + "'' and sh.dybid=gwgl.rzid";
                // Pages on gwgl.rzid, newest last_modified first, between rows _index and _eindex,
                // with the filter built above.
                DataSet ds = JImportData.JGetDataSet("gwgl.rzid", _field, _sql, _index, _eindex, "gwgl.last_modified", "desc", _sqldata.ToString());
                // Converts the page to the app's list format using the same row bounds and page
                // size.
                _json.Append(ds.DataSetToAppList(_index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 数据列表(非分析报表)
        /// </summary>
        /// <returns></returns>
        public string AppBbGrid()
        {
            try
            {
                string rzid = Context.Request["rzid"];
                string bblb=Context.Request["bblb"];
                // Keeps the level range between 2 and 6 and spans two consecutive levels. Level 3
                // gives 3 to 4, level 6 or above gives 5 to 6, and level 1 or below gives 2 to 3.
                int czyjb = Czy.czyjb;
                int czyjb2 = czyjb + 1;
                if (czyjb > 5)//当czyjb为6时只查询市级的
                {
                    czyjb = 5;
                    czyjb2 = 6;
                }
                else if (czyjb < 2)
                {
                    czyjb = 2;
                    czyjb2 = 3;
                }
                // Takes the operator's area id at the clamped level. It is padded to six
                // characters so it can be looked up by name, e.g. a 2-character id becomes id +
                // "0000".
                string dqid = JString.GetDqid_xq(Convert.ToByte(czyjb), Czy.dqid);
                if (dqid.Length == 2)
                {
                    dqid = dqid + "0000";
                }
                else if (dqid.Length == 4)
                {
                    dqid = dqid + "00";
                }
                // Area name reported in the response as "xq". The lookup only matches active areas
                // (zt=0).
                object dqmc = DbHelper.GetSingle("select dqmc from " + DbHelper._DataBaseDm + ".dbo.dm_xzdq where dqid='" + dqid + "' and zt=0");
                StringBuilder _sql = new StringBuilder();
                    // Each report category reads its own table, limited to this rzid and to areas
                    // whose id starts with the shortened area id. If bblb matches none of the
                    // three categories, the query text stays empty.
                    if (bblb == "gwfxb")//高危风项办
                    {
                        _sql.Append("select dqmc,jds,gwscs,convert(varchar,(gwscl*100))+'%' as gwscl,fjglrs,convert(varchar,(fjglzxl*100))+'%' as fjglzxl,gwsfrs,gwsfrc,convert(varchar,(gwsfl*100))+'%' as gwsfl,fmrs,gwzyfmrs,convert(varchar,(gwzyfml*100))+'%' as gwzyfml,gwzzrs,gwjzrs,convert(varchar,(gwzzcgl*100))+'%' as gwzzcgl from " + DbHelper._DataBaseFnbj + ".dbo.rz_bb_gwgl_fxb where rzid='" + SqlText(rzid) + "' and zt=0 and xzjb>=" + czyjb + " and xzjb<=" + czyjb2 + " and dqid like '" + dqid.ShorDqid() + "%' order by xzjb asc");

                    }
                    else if (bblb == "gwbb")//高危管理台帐
                    {
                        _sql.Append("select * from " + DbHelper._DataBaseFnbj + ".dbo.rz_bb_gwgl_mx where rzid='" + SqlText(rzid) + "' and zt=0 and xzjb>=" + czyjb + " and xzjb<=" + czyjb2 + " and dqid like '" + dqid.ShorDqid() + "%' order by xzjb asc");
                    }
                    else if (bblb == "gwtz")//高危风险个案
                    {
                        // The risk-case table is not limited by zt or by level, only by report id
                        // and area prefix.
                        _sql.Append("select * from " + DbHelper._DataBaseFnbj + ".dbo.rz_bb_gwgl_tz where rzid='" + SqlText(rzid) + "' and dqid like '" + dqid.ShorDqid() + "%' order by xzjb asc");
                    }
                DataTable dt = DbHelper.Query(_sql.ToString()).Tables[0];
                dt.Dispose();
                // Builds {"xq":name,"data":[rows]} followed by a comma. The comma is removed by
                // TrimEnd before returning.
                _json.AppendFormat("{{\"xq\":\"{0}\"", dqmc);
                _json.AppendFormat(",\"data\":{0}}},", "[" + dt.DataTableToJson() + "]");

                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 报表审核状态更改
        /// </summary>
        /// <returns></returns>
        public string AppBbSh()
        {
            try
            {
                ArrayList _sqlArray = new ArrayList();
                // The permission check writes its code and message straight into strCode and
                // strMsg. When it denies, those values are what the method returns.
                if (AppCheckOperator("sj_swzx_gwbb", "audition", out strCode, out strMsg))
                {
                    // Access was granted, so the status is reset to error until the batch below
                    // has run.
                    strCode = JString._error;
                    strMsg = string.Empty;
                    // sjid is a comma-separated list of review ids. A missing parameter makes
                    // Split throw, which the catch reports.
                    string[] sjid = Context.Request["sjid"].Split(',');
          
                    foreach (string id in sjid)
                    {
                        // Ids with no matching review row are skipped without error.
                        db.rz_bb_sh _model = dbll.bRzbbsh.GetModel(id);
                        if (_model != null)
                        {
                            _model.sh = true;
                            _model.sh_fs = Context.Request["shfs"];
                            _model.sh_rq = DateTime.Now;
                            // Each review is marked approved with the requested method and the
                            // current time. The operator's push notices and task tips for the same
                            // record are also marked read and handled.
                            _sqlArray.Add(dbll.bRzbbsh.UpdateSql(_model));
                            _sqlArray.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_tsxx set yd=1,yd_model='PC',ydsj=GETDATE(),cl=1,clsj=GETDATE() where jsrid='" + SqlText(Czy.czyid) + "' and jsdx='czy' and dyb='" + SqlText(_model.dyb) + "' and dybid='" + SqlText(_model.dybid) + "'");//修改已有提示信息至已读已处理
                            _sqlArray.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips set js=1,js_rq=GETDATE() where js_czyid='" + SqlText(Czy.czyid) + "' and dyb='" + SqlText(_model.dyb) + "' and dybid='" + SqlText(_model.dybid) + "'");//修改任务提示为已接收
                        }
                        
                    }
                    // Every queued statement for all ids runs in one ExecuteSqlTran call. Success
                    // is reported only if that call returns without throwing.
                    DbHelper.ExecuteSqlTran(_sqlArray);
                    strCode = JString._ok;
                    strMsg = "数据审核成功";
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", "");
        }
        /// <summary>
        /// 督导项目检索
        /// </summary>
        /// <returns></returns>
        public string AppDdxxSearch()
        {
            try
            {

                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // Same paging rule as AppBbSearch: -1 requests rows 1 to size, and any other index
                // n requests rows n+1 to n+size.
                if (_index == -1)//是 -1 从1开始
                {
                    _eindex = _size;
                    _index = 1;
                }
                else//否则 从 _index +1 开始
                {
                    _eindex = _index + _size;
                    _index++;
                }
                StringBuilder _sqldata = new StringBuilder();
                // Only active summary and detail rows that have a risk factor text are listed.
                _sqldata.Append(" and xx.zt=0 and mx.zt=0 and mx.gwys is not null ");
                string _sh = string.Empty;
                // sh picks the supervision stage: 0 means no supervision record, 1 means recorded
                // but not handled, and 2 means handled but not confirmed. Any other value leaves
                // the stage open.
                if (Context.Request["sh"] == "0")//待受理
                {
                    _sqldata.Append(" and ddjl.ddid is null");
                }
                else if (Context.Request["sh"] == "1")//待承办处理
                {
                    _sqldata.Append(" and ddjl.ddid is not null and ddjl.cl=0 ");
                }
                else if (Context.Request["sh"] == "2")//待确认
                {
                    _sqldata.Append(" and ddjl.ddid is not null and ddjl.cl=1 and ddjl.cl_qr=0 ");
                }
                // ddlx 0 lists rows the operator owns or started supervising, and 1 lists rows the
                // operator received. Any other value lists the union of the three cases.
                if (Context.Request["ddlx"] == "0")//我发起的
                {
                    _sqldata.Append(" and ((xx.dyb=''dm_qxgl_czy'' and xx.dybid=''" + Czy.czyid + "'') or (ddjl.dd_czyid=''" + Czy.czyid + "''))");
                }
                else if (Context.Request["ddlx"] == "1")
                {
                    _sqldata.Append(" and ddjl.js_czyid=''" + Czy.czyid + "''");
                }
                else
                {
                    _sqldata.Append(" and ((xx.dyb=''dm_qxgl_czy'' and xx.dybid=''" + Czy.czyid + "'') or (ddjl.dd_czyid=''" + Czy.czyid + "'') or (ddjl.js_czyid=''" + Czy.czyid + "''))");
                }
                if (!string.IsNullOrEmpty(Context.Request["gwycf"]))
                {
                    _sqldata.Append(" and mx.gwycf =''" + SqlText(SqlText(Context.Request["gwycf"])) + "''");

                }
                if (!string.IsNullOrEmpty(Context.Request["gwjb"]))
                {
                    _sqldata.Append(" and mx.gwjb =''" + SqlText(SqlText(Context.Request["gwjb"])) + "''");

                }
                if (!string.IsNullOrEmpty(Context.Request["gljb"]))
                {
                    // The management-level filter compares against the manually set level when
                    // rgszjb is 1, and against the computed level otherwise.
                    _sqldata.Append(" and ((mx.rgszjb=0 and mx.gljb =''" + SqlText(SqlText(Context.Request["gljb"])) + "'') or (mx.rgszjb=1 and mx.rgjb=''" + SqlText(SqlText(Context.Request["gljb"])) + "''))");

                }
                string _sql =
                    @" mx.rzid,mx.sjid,mx.ycfid,mx.xm,mx.yz,mx.gwycf,mx.gwys,mx.pfzf,mx.gwjb,case when mx.rgszjb=1 then mx.rgjbmc else mx.gljbmc end as gljbmc,mx.ddcs,CONVERT(varchar,mx.m_rq,23) as m_rq,mx.ts,mx.bzts,mx.zbmc,case when ddjl.ddid is not null then CONVERT(bit,1) else CONVERT(bit,0) end sh,ddjl.js_czyxm,ddjl.js_dwmc,ddjl.cl,convert(varchar,ddjl.cl_rq,23) as cl_rq,ddjl.cl_sm,ddjl.cl_qr,mx.lxdh,mx.last_modified,ddjl.dd_rq,ddjl.dd_czyxm,ddjl.ddid,ddjl.dd_sm,xx.dybid,''" + _gllx + "'' as gwgllx ";
                // The left join only attaches active supervision records of the same business
                // type, case and detail row that were started by the summary's owner. Rows without
                // such a record still appear, with null supervision columns.
                string _field =
                @"" + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx xx inner join " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx_mx mx on xx.rzid=mx.rzid left join " + DbHelper._DataBaseFnbj + ".dbo.sj_dd_ddjl ddjl on mx.lx=ddjl.ywlx and mx.ycfid=ddjl.yw_dybid and mx.sjid=ddjl.ts_dybid and ddjl.ts_dyb=''rz_dy_xx_mx'' and ddjl.zt=0 and ddjl.dd_czyid=xx.dybid ";
                // Pages on mx.sjid, newest last_modified first.
                DataSet ds = JImportData.JGetDataSet("mx.sjid", _field, _sql, _index, _eindex, "mx.last_modified", "desc", _sqldata.ToString());
                _json.Append(ds.DataSetToAppList(_index, _eindex, _size));
                strCode = "200";
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 督导项目执行
        /// </summary>
        /// <returns></returns>
        public string AppDdxxSave()
        {
            try
            {
                ArrayList _sqlArray = new ArrayList();
                // Access was granted, so the status is reset to error until the batch below has
                // run. Push messages are collected in _tsxx and only sent after the database batch
                // succeeds.
                if (AppCheckOperator("sj_ycf_dd", "permit", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    List<objJsr> _jsrList=null;
                    // sjid is a comma-separated list of detail ids, and a trailing comma is
                    // trimmed first. sjids[0] is later used for the single-row refresh.
                    string[] sjids = Context.Request["sjid"].TrimEnd(',').Split(',');
                    string dd_sm=Context.Request["dd_sm"];
                    string ddfs = Context.Request["ddfs"];
                    List<db.objTsxx> _tsxx = new List<objTsxx>();
                    foreach (string _sjid in sjids)
                    {
                        db.rz_dy_xx_mx _mx = dbll.bRzdyxxmx.GetModel(_sjid);
                        if (_mx != null)
                        {
                            
                            _jsrList = new List<objJsr>();
                            // The indicator id decides how recipients are found: 10100 goes to
                            // MYqgl, 10102 to 10104 to MYqzz, and 107 to MYcfZz. Any other id goes
                            // to MGwsf only when the row is flagged high risk. Otherwise the list
                            // stays empty and no record is created for that detail.
                            if (_mx.zbid == "10100")//乳腺癌筛查规则处理
                            {
                                _jsrList = MYqgl(_mx.ycfid);
                            }
                            else if (_mx.zbid == "10104" || _mx.zbid == "10103" || _mx.zbid == "10102")//疑似乳腺癌规则处理
                            {
                                _jsrList = MYqzz(_mx.zbid, _mx.ycfid);
                            }
                            else if (_mx.zbid == "107")//超出5岁儿童的规则处理
                            {
                                _jsrList = MYcfZz(_mx.zbid, _mx.ycfid);
                            }
                            else if (_mx.gwycf == true)//常规的规则处理
                            {
                                // Passes the manual management level when rgszjb is set, else the
                                // computed level.
                                _jsrList = MGwsf(_mx.zbid, _mx.ycfid, _mx.rgszjb ? _mx.rgjb : _mx.gljb);
                            }
                            // One supervision record, one task tip and one push message are
                            // created per recipient. Two recipients for one detail therefore
                            // produce two records, each with its own new id.
                            foreach (objJsr _jsr in _jsrList)
                            {
                                //改变督导状态
                                db.sj_dd_ddjl _model = new sj_dd_ddjl();
                                _model.ddid = JImportData.GetTableid(Czy.dwid);
                                _model.ywlx = _mx.lx;
                                // Business type "jbzl" links the record to sj_ycf_jbzl, and every
                                // other type links it to sj_yqgl_jbzl.
                                if (_mx.lx == "jbzl")
                                {
                                    _model.yw_dyb = "sj_ycf_jbzl";
                                }
                                else
                                {
                                    _model.yw_dyb = "sj_yqgl_jbzl";
                                }
                                _model.yw_dybid = _mx.ycfid;
                                _model.dd_zbid = _mx.zbid;
                                _model.dd_zmbc = _mx.zbmc;
                                _model.rz_sjid = _mx.sjid;
                                _model.xm = _mx.xm;
                                // Numeric fields are only copied when the detail value differs
                                // from the library's default sentinel. Otherwise the new record
                                // keeps its own default.
                                if (_mx.yz != eroStandComm.DefaultValue.DefaultValueForByte)
                                {
                                    _model.yz = Convert.ToByte(_mx.yz);
                                }
                                _model.sfz_hm = _mx.sfz_hm;
                                _model.lxdh = _mx.lxdh;
                                _model.gwycf = _mx.gwycf;
                                _model.gwys = _mx.gwys;
                                if (_mx.pfzf != eroStandComm.DefaultValue.DefaultValueForByte)
                                {
                                    _model.pfzf = Convert.ToByte(_mx.pfzf);
                                }
                                _model.gwjb = _mx.gwjb;
                                if (_mx.gljb != eroStandComm.DefaultValue.DefaultValueForByte)
                                {
                                    _model.gljb = Convert.ToByte(_mx.gljb);
                                }
                                _model.gwbz = _mx.gwbz;
                                _model.gljbmc = _mx.gljbmc;
                                _model.rgszjb = _mx.rgszjb;
                                // A manual level is kept only when the detail has a manual level
                                // value. Otherwise the record falls back to the computed level by
                                // clearing rgszjb.
                                if (_model.rgszjb)
                                {
                                    if (_mx.rgjb != eroStandComm.DefaultValue.DefaultValueForByte)
                                    {
                                        _model.rgjb = _mx.rgjb;
                                        _model.rgjbmc = _mx.rgjbmc;
                                    }
                                    else
                                    {
                                        _model.rgszjb = false;
                                    }
                                }
                                if (_mx.ddcs != eroStandComm.DefaultValue.DefaultValueForByte)
                                {
                                    // The supervision count goes up by one, e.g. a detail with
                                    // ddcs 2 produces a record with ddcs 3.
                                    _model.ddcs = Convert.ToByte(Convert.ToInt16(_mx.ddcs) + 1);
                                }
                                if (_mx.bzcs != eroStandComm.DefaultValue.DefaultValueForByte)
                                {
                                    _model.bzcs = _mx.bzcs;
                                }
                                _model.mrq = DateTime.Now;
                                if (_mx.ts != eroStandComm.DefaultValue.DefaultValueForInt)
                                {
                                    _model.ts = _mx.ts;
                                }
                                if (_mx.bzts != eroStandComm.DefaultValue.DefaultValueForInt)
                                {
                                    _model.bzts = Convert.ToInt32(_mx.bzts);
                                }
                                // Marks the record as pushed supervision that points back at this
                                // detail row. These are the columns AppDdxxSearch joins on.
                                _model.ddlx = "推送督导";
                                _model.ts_dyb = "rz_dy_xx_mx";
                                _model.ts_dybid = _mx.sjid.ToString();
                                _model.dd_czyid = Czy.czyid;
                                _model.dd_czyxm = Czy.xm;
                                _model.dd_dwid = Czy.dwid;
                                _model.dd_dwmc = Czy.mc;
                                _model.dd_rq = DateTime.Now;
                                _model.dd_sm = dd_sm;
                                _model.ddfs = ddfs;
                                _model.js_czyid = _jsr.js_czyid;
                                _model.js_czyxm = _jsr.js_czyxm;
                                _model.js_dwid = _jsr.js_dwid;
                                _model.js_dwmc = _jsr.js_dwmc;

                                //消息
                                db.sj_ycf_tips _tips = new sj_ycf_tips();
                                // The task tip is keyed to the new supervision record and
                                // addressed to the recipient, with the supervision note as its
                                // content.
                                _tips.sjid = JImportData.GetTableid(Czy.dwid);
                                _tips.sjmc = _model.dd_zmbc;
                                _tips.lb = "fnbj_msg";
                                _tips.sjjb = 0;
                                _tips.dyb = "sj_dd_ddjl";
                                _tips.dybid = _model.ddid;
                                _tips.send_czyid = _model.dd_czyid;
                                _tips.send_czyxm = _model.dd_czyxm;
                                _tips.send_lr = _model.dd_sm;
                                _tips.send_rq = DateTime.Now;
                                _tips.js_czyid = _model.js_czyid;
                                _tips.js_czyxm = _model.js_czyxm;
                                _tips.js = false;
                                _tips.zt = 0;
                                _tips.last_modified = DateTime.Now;
                                // The tip insert is queued before the supervision record insert,
                                // and both go into the same batch.
                                _sqlArray.Add(dbll.bSjycftips.AddSql(_tips));
                                _model.cl = false;
                                _model.zt = 0;
                                _model.cjrq = DateTime.Now;
                                _model.cjczyxm = Czy.xm;
                                _model.cjczyid = Czy.czyid;
                                _model.last_modified = DateTime.Now;
                                _sqlArray.Add(dbll.bSjddddjl.AddSql(_model));
                                //推送消息
                                objTsxx _txx = new objTsxx();
                                _txx.tslx = "zd";
                                _txx.jsdx = "czy";
                                _txx.dyb = "sj_dd_ddjl";
                                _txx.dybid = _model.ddid;
                                _txx.czyid = _model.js_czyid;
                                _txx.xxlx = "tc";
                                _txx.xxlx_url = "cx/rz_dy_ddxx.html";
                                _txx.cdid = "2001";
                                _txx.title = "督导通知";
                                _txx.xx = "您有新的督导通知，请及时处理";
                                _txx.xxlx_xz_yymc = string.Empty;
                                _txx.xxlx_xz_tkbt = string.Empty;
                                _txx.xxlx_xz_xzdz = string.Empty;
                                _txx.xxlx_xz_tkbt = string.Empty;
                                // The push message is a popup that links to the supervision page
                                // for the new record. It is sent to the recipient operator.
                                _tsxx.Add(_txx);
                            }
                         }
                    // For each requested id, the operator's existing 'ddxx' notices and task tips
                    // for that id are marked read and handled. This runs even when no recipient
                    // was found.
                    _sqlArray.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_tsxx set yd=1,yd_model='PC',ydsj=GETDATE(),cl=1,clsj=GETDATE() where jsrid='" + Czy.czyid + "' and jsdx='czy' and dyb='ddxx' and dybid='" + SqlText(_sjid) + "'");//修改已有提示信息至已读已处理
                    _sqlArray.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_tips set js=1,js_rq=GETDATE() where js_czyid='" + Czy.czyid + "' and dyb='ddxx' and dybid='" + SqlText(_sjid) + "'");//修改任务提示为已接收
                    }
                    // All inserts and updates from every id run in one ExecuteSqlTran call. An
                    // exception here skips the push and the success status.
                    DbHelper.ExecuteSqlTran(_sqlArray);
                    strCode = JString._ok;
                    strMsg = "督导成功";
                    // Pushes are sent only after the batch has succeeded.
                    AppLogin.SystemPushMsg(_tsxx, true);
                    // For single-detail supervision, the updated row for the first id is returned,
                    // limited to summaries owned by this operator.
                    if (ddfs == "明细督导")//如果只选择了一条，则刷新数据项目
                    {
                        DataTable dt = DbHelper.Query("select mx.rzid,mx.sjid,mx.ycfid,mx.xm,mx.yz,mx.gwycf,mx.gwys,mx.pfzf,mx.gwjb,case when mx.rgszjb=1 then mx.rgjbmc else mx.gljbmc end as gljbmc,mx.ddcs,CONVERT(varchar,mx.m_rq,23) as m_rq,mx.ts,mx.bzts,mx.zbmc,case when ddjl.ddid is not null then CONVERT(bit,1) else CONVERT(bit,0) end sh,ddjl.js_czyxm,ddjl.js_dwmc,ddjl.cl,convert(varchar,ddjl.cl_rq,23) as cl_rq,ddjl.cl_sm,ddjl.cl_qr,mx.lxdh,mx.last_modified,ddjl.dd_rq,ddjl.dd_czyxm,ddjl.ddid,ddjl.dd_sm,xx.dybid from " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx xx inner join " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx_mx mx on xx.rzid=mx.rzid left join " + DbHelper._DataBaseFnbj + ".dbo.sj_dd_ddjl ddjl on mx.lx=ddjl.ywlx and mx.ycfid=ddjl.yw_dybid and mx.sjid=ddjl.ts_dybid and ddjl.ts_dyb='rz_dy_xx_mx' and ddjl.zt=0 and ddjl.dd_czyid=xx.dybid where 1=1 and xx.zt=0 and mx.zt=0 and xx.dyb='dm_qxgl_czy' and xx.dybid='" + Czy.czyid + "' and mx.sjid='" + SqlText(sjids[0]) + "'").Tables[0];
                        dt.Dispose();
                        _json.Append(dt.DataTableToJson());
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 督导项目反馈
        /// </summary>
        /// <returns></returns>
        public string AppDdxxFk()
        {
            try
            {
                ArrayList _sqlArray = new ArrayList();
                if (AppCheckOperator("sj_swzx_ddcx", "permit", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    // ddid is a comma-separated list of supervision record ids, and a trailing
                    // comma is trimmed first.
                    string[] ddids = Context.Request["ddid"].TrimEnd(',').Split(',');
                    string fkfs = Context.Request["fkfs"];
                    string cl_sm=Context.Request["cl_sm"];
                    string dd_czyid = string.Empty;
                    foreach (string ddid in ddids)
                    {
                        db.sj_dd_ddjl _model = dbll.bSjddddjl.GetModel(ddid);
                        // Only records still unhandled and unconfirmed, and addressed to this
                        // operator, are updated. Other ids are skipped silently, and the request
                        // still reports success.
                        if (_model.cl == false && _model.cl_qr == false && _model.js_czyid == Czy.czyid)
                        {
                            _model.cl = true;
                            _model.cl_rq = DateTime.Now;
                            _model.cl_sm = cl_sm;
                            // Keeps the initiator of the last updated record. With a single id,
                            // this is the owner used to find the refreshed row.
                            dd_czyid=_model.dd_czyid;
                            _sqlArray.Add(dbll.bSjddddjl.UpdateSql(_model));
                            db.sj_ycf_tips _tips = new sj_ycf_tips();
                            _tips.sjid = JImportData.GetTableid(Czy.dwid);
                            _tips.sjmc = _model.dd_zmbc;
                            _tips.lb = "fnbj_tips";
                            _tips.sjjb = 0;
                            _tips.dyb = "sj_dd_ddjl";
                            _tips.dybid = _model.ddid;
                            _tips.send_czyid = _model.js_czyid;
                            _tips.send_czyxm = _model.js_czyxm;
                            // The tip goes back to the initiator. Its text names the initiator,
                            // the case, the indicator, the current time and the responder.
                            _tips.send_lr = _model.dd_czyxm + "关于" + _model.xm + "的" + _model.dd_zmbc + "的督导情况已经于" + DateTime.Now + "由" + _model.js_czyxm + "反馈";
                            _tips.send_rq = DateTime.Now;
                            _tips.js_czyid = _model.dd_czyid;
                            _tips.js_czyxm = _model.dd_czyxm;
                            _tips.js = false;
                            _tips.zt = 0;
                            _tips.last_modified = DateTime.Now;
                            _sqlArray.Add(dbll.bSjycftips.AddSql(_tips));
                        }
                    }
                    DbHelper.ExecuteSqlTran(_sqlArray);
                    strCode = JString._ok;
                    strMsg = "数据确反馈完成";
                    // When exactly one id was sent, the joined detail row for that supervision
                    // record is returned so the app can refresh it.
                    if (ddids.Length == 1)//如果只选择了一条，则刷新数据项目
                    {
                        DataTable dt = DbHelper.Query("select mx.rzid,mx.sjid,mx.ycfid,mx.xm,mx.yz,mx.gwycf,mx.gwys,mx.pfzf,mx.gwjb,case when mx.rgszjb=1 then mx.rgjbmc else mx.gljbmc end as gljbmc,mx.ddcs,CONVERT(varchar,mx.m_rq,23) as m_rq,mx.ts,mx.bzts,mx.zbmc,case when ddjl.ddid is not null then CONVERT(bit,1) else CONVERT(bit,0) end sh,ddjl.js_czyxm,ddjl.js_dwmc,ddjl.cl,convert(varchar,ddjl.cl_rq,23) as cl_rq,ddjl.cl_sm,ddjl.cl_qr,mx.lxdh,mx.last_modified,ddjl.dd_rq,ddjl.dd_czyxm,ddjl.ddid,ddjl.dd_sm,xx.dybid from " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx xx inner join " + DbHelper._DataBaseFnbj + ".dbo.rz_dy_xx_mx mx on xx.rzid=mx.rzid left join " + DbHelper._DataBaseFnbj + ".dbo.sj_dd_ddjl ddjl on mx.lx=ddjl.ywlx and mx.ycfid=ddjl.yw_dybid and mx.sjid=ddjl.ts_dybid and ddjl.ts_dyb='rz_dy_xx_mx' and ddjl.zt=0 and ddjl.dd_czyid=xx.dybid where 1=1 and xx.zt=0 and mx.zt=0 and xx.dyb='dm_qxgl_czy' and xx.dybid='" + SqlText(dd_czyid) + "' and ddjl.ddid='" + SqlText(ddids[0]) + "'").Tables[0];
                        dt.Dispose();
                        _json.Append(dt.DataTableToJson());
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message.ToString().ReplaceAll();
            }
            return strCode.CallBackCode(strMsg, "data", _json.ToString().TrimEnd(','));
        }
    
    }
}

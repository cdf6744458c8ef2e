/*
 * Serves mobile-app requests for child health records: test-date data and service ratings, app
 * push notices, system message lists, unread counts and read marks, age-based care guidance, key
 * health-care stages and a child's basic profile. Public methods read their arguments from
 * Context.Request, build T-SQL text, run it through DbHelper and write JSON through the JString
 * helpers. Each public method reports through the class-level strCode, strMsg and _json members,
 * so code that runs first affects what later calls return. Et_jkda_fwpj saves a rating and then
 * calls Et_jkda_getjcsj, whose JSON is added to the same _json. AppPushJcsj runs getBindAppForEt
 * to find recipients and getTcxxForet to find the pass-through target before it sends any
 * messages.
 */
using db;
using dbll;
using JDBGeneral;
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;

using System.Collections.Generic;
using JGeneral;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted T-SQL literal:
            // O'Brien becomes O''Brien. Null is returned unchanged, and string concatenation then
            // adds nothing for it.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 「等值表接口」
        #region 「查询等值检测结果时间相关的数据」
        /// <summary>
        /// 查询等值检测结果时间相关的数据
        /// </summary>
        /// <returns></returns>
        public string Et_jkda_getjcsj()
        {
            try
            {
                // A missing request key yields null, which SqlEscape keeps as null, so the stored
                // procedure gets an empty string literal for it.
                string _dyb = Context.Request["dyb"];//要查询的单元表
                string _sjid = Context.Request["sjid"];//单元表编码
                string _etid = Context.Request["etid"];//儿童编码
                System.Text.StringBuilder _sql = new System.Text.StringBuilder();
                _sql.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.eap_jkda_jcsj '" + SqlEscape(_etid) + "','" + SqlEscape(_dyb) + "','" + SqlEscape(_sjid) + "'");
                DataSet ds = DbHelper.Query(_sql.ToString());
                ds.Dispose();
                // The stored procedure must return at least two result sets: the first holds the
                // related time data (glsj) and the second the test time data (jcsj). If either one
                // is missing, an exception is caught below.
                DataTable dtGlsj = ds.Tables[0];
                DataTable dtJcsj = ds.Tables[1];
                // Data is written only when the first set has a row. Otherwise _json stays as it
                // was, strCode keeps its prior value and strMsg is not set here.
                if (dtGlsj.Rows.Count > 0)
                {
                    System.Text.StringBuilder _json_glsj = new System.Text.StringBuilder();
                    System.Text.StringBuilder _json_jcsj = new System.Text.StringBuilder();
                    for (int i = 0; i < dtGlsj.Columns.Count; i++)
                    {
                        _json_glsj.Append(JGeneral.JString.ModelToJson(dtGlsj.Columns[i].ColumnName, dtGlsj.Rows[0][i], "text", ""));
                    }
                    for (int i = 0; i < dtJcsj.Columns.Count; i++)
                    {
                        _json_jcsj.Append(JGeneral.JString.ModelToJson(dtJcsj.Columns[i].ColumnName, dtJcsj.Rows[0][i], "text", ""));
                    }
                    // Each ModelToJson call adds one key-value pair with a trailing comma, so
                    // TrimEnd removes the last comma. Only row 0 of each table is used, and each
                    // becomes a one-object array.
                    _json.Append("\"glsj\":[" + _json_glsj.ToString().TrimEnd(',') + "]").Append(",\"jcsj\":[" + _json_jcsj.ToString().TrimEnd(',') + "]");
                    strCode = JGeneral.JString._ok;
                    strMsg = "数据获取成功";
                }
            }
            catch (Exception err)
            {
                strMsg = JGeneral.JString.ReplaceAll(err.Message.ToString());
            }
            // The data is wrapped in braces, giving {"glsj":[...],"jcsj":[...]}. Any trailing
            // comma already in the shared _json is removed first.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", "{" + _json.ToString().TrimEnd(',') + "}");
            
        }
        #endregion

        #region 「等值门户服务评价项目」
        /// <summary>
        /// 等值门户服务评价项目
        /// </summary>
        /// <returns></returns>
        public string Et_jkda_fwpj()
        {
            try
            {
                //参数
                string _dyb = Context.Request["dyb"];//要查询的单元表
                string _key = Context.Request["key"];//收缩编码
                string _sjid = Context.Request["sjid"];//单元表编码
                string _jclb = Context.Request["jclb"];//检测类别
                string _jcmc = Context.Request["jcmc"];//检测名称
                string _userid = Context.Request["userid"];//操作人
                string zt_zc = string.Empty;
                // Convert.ToInt16 turns a missing "pf" into 0, which means "not served".
                // Non-numeric text throws and is reported through the catch.
                Int16 _zc = Convert.ToInt16(Context.Request["pf"]); //评分
                string _zcpj = string.Empty;
                // Maps the score 0 to 5 to its label. Any other number leaves the label empty, but
                // that number is still stored as the score.
                if (_zc == 0)
                    _zcpj = "未服务";
                else if (_zc == 1)
                    _zcpj = "极差";
                else if (_zc == 2)
                    _zcpj = "差";
                else if (_zc == 3)
                    _zcpj = "一般";
                else if (_zc == 4)
                    _zcpj = "满意";
                else if (_zc == 5)
                    _zcpj = "非常满意";
                //保存 
                System.Text.StringBuilder _sql = new System.Text.StringBuilder();
                // Acts as an upsert keyed on dyb plus dybid. Only a row that is not cancelled
                // (qxqr=0) is updated in place; otherwise a new confirmed row (qr=1, qxqr=0) is
                // inserted.
                _sql.Append("if exists (select * from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc where dyb='" + SqlEscape(_dyb) + "' and dybid='" + SqlEscape(_sjid) + "' and qxqr=0)");
                _sql.Append(" update " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc set pf= " + _zc.ToString() + ",pj='" + _zcpj + "' where  dyb='" + SqlEscape(_dyb) + "' and dybid='" + SqlEscape(_sjid) + "' and qxqr=0");
                _sql.Append(" else ");
                _sql.Append("insert " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc (dyb,dybid,jclb,jcmc,qr,pf,pj,qrsj,qr_userid,qr_xm,qxqr) ");
                // The insert copies the operator's name xm from dm_app_user by userid. If no user
                // matches, the select yields no rows and nothing is inserted, even though the
                // batch itself succeeds.
                _sql.Append(" select '" + SqlEscape(_dyb) + "','" + SqlEscape(_sjid) + "','" + SqlEscape(_jclb) + "','" + SqlEscape(_jcmc) + "',1," + _zc.ToString() + ",'" + _zcpj + "',GETDATE(),'" + SqlEscape(_userid) + "',xm,0  from " + DbHelper._DataBaseDm + ".dbo.dm_app_user\twhere userid='" + SqlEscape(_userid) + "'");
                DbHelper.ExecuteSql(_sql.ToString());
                // After saving, returns the same test-date payload as Et_jkda_getjcsj, so the app
                // gets refreshed data in one round trip.
                return Et_jkda_getjcsj();
            }
            catch (Exception err)
            {
                strMsg = JGeneral.JString.ReplaceAll(err.Message.ToString());
                // Wraps whatever _json already holds, so a failure after partial output still
                // returns that output with the error text.
                return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", "{" + _json.ToString().TrimEnd(',') + "}");
            }
        }
        #endregion
        #region 「APP 推送 通用方法」
        /// <summary>
        /// Returns false only when the query returns no table at all. An empty table returns true,
        /// and the caller then finds no rows to push to.
        /// </summary>
        private bool getBindAppForEt(string etid ,out DataTable dt)
        {
            StringBuilder _sql = new StringBuilder();
            _sql.Append(" select distinct yh.userid ,yh.lxdh_sj ,yh.xm,yhmx.sfid,yh_login.czyid,yh_login.cid");
            _sql.Append(" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user yh inner join " + DbHelper._DataBaseDm + ".dbo.dm_app_user_mx yhmx on yh.userid = yhmx.userid and yhmx.zt = 0 ");
            // ROW_NUMBER over each czyid, ordered by last_modified descending, with id = 1 keeps
            // only the latest active login per login id. That login is matched to the user's
            // mobile number, so each user brings at most that one login's cid.
            _sql.Append(" inner join (select  ROW_NUMBER()over(partition by czyid order by czyid, last_modified desc)id, * from " + DbHelper._DataBaseDm + ".dbo.dm_yh_login  where zt = 0   ) yh_login on yh_login.id = 1 and yh.lxdh_sj = yh_login.czyid ");
            // Keeps only active, bound users (bd = 1) whose active, not-suspended detail record is
            // of business type 'et' for this child.
            _sql.Append(" where yh.zt = 0 and yhmx.zt = 0 and yhmx.ty = 0 and ywlx = 'et' and yh.bd = 1 ");
            _sql.Append(" and yhmx.sfid = '" + SqlEscape(etid) + "'");
            DataSet _ds = DbHelper.Query(_sql.ToString());
            _ds.Dispose();
            if (_ds.Tables.Count == 0)
            {
                dt = null;
                return false;
            }
            else
            {
                dt = _ds.Tables[0];
                return true;
            }
        }
         
        /// <summary>
        /// Looks up the pass-through menu id and URL configured for the table code dyb. Both out
        /// values are empty strings when no row matches, and the first row wins if several do.
        /// </summary>
        private bool getTcxxForet(string dyb,out string cdid ,out string url)
        {
            string _sql = @"select * from " + DbHelper._DataBaseDm + ".dbo.dm_app_tcdz where id='" + SqlEscape(dyb) + "'";
            DataSet _ds = DbHelper.Query(_sql.ToString());
            _ds.Dispose();
            cdid = string.Empty;
            url = string.Empty;
            if (_ds.Tables[0].Rows.Count > 0)
            {
                cdid = _ds.Tables[0].Rows[0]["cdid"].ToString();
                url = _ds.Tables[0].Rows[0]["url"].ToString();
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// The out parameter strMsg hides the class field of the same name, so this method reports
        /// only through its out values and leaves the shared strMsg untouched.
        /// </summary>
        public void AppPushJcsj(string etid,string _dyb,string _dybid, string xx_title, string xx_lr,out bool tscg,out string strMsg)
        {
            DataTable dt = new DataTable();
            tscg = false; strMsg = "";
            // Without bound users, nothing is pushed and the pass-through lookup is skipped.
            if (!getBindAppForEt(etid, out dt))
            {
                tscg = false; strMsg = "该儿童还未被App绑定关心！";
            }else{
                List<objTsxx> L_objTsxx = new List<objTsxx>();
                ArrayList _alsql = new ArrayList();
                string jkda_xxx_navigate = string.Empty;
                string jkda_xxx_dybid = string.Empty;
                string _cdid = string.Empty;string _url = string.Empty;
                if (getTcxxForet( _dyb, out  _cdid, out _url))
                {
      
                        // Builds one pass-through ("tc") targeted ("zd") message per bound app
                        // user. The target URL and menu id are shared, and the title gets the
                        // suffix "通知".
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx _objTsxx = new objTsxx();
                            _objTsxx.tslx = "zd";
                            _objTsxx.jsdx = "et";
                            _objTsxx.dyb = _dyb;
                            _objTsxx.dybid = _dybid;
                            // czyid carries the child's id (sfid), while jsrid and jsr carry the
                            // receiving app user's id and name.
                            _objTsxx.czyid = dr["sfid"].ToString();
                            _objTsxx.xxlx = "tc";
                            _objTsxx.xxlx_url = _url;
                            _objTsxx.cdid = _cdid;
                            _objTsxx.title = xx_title + "通知";
                            _objTsxx.xx = xx_lr;
                            _objTsxx.xxlx_xz_yymc = string.Empty;
                            _objTsxx.xxlx_xz_tkbt = string.Empty;
                            _objTsxx.xxlx_xz_xzdz = string.Empty;
                            _objTsxx.xxlx_xz_tkbt = string.Empty;
                            _objTsxx.jsr = dr["xm"].ToString();
                            _objTsxx.jsrid = dr["userid"].ToString();
                            L_objTsxx.Add(_objTsxx);
                        }
                        #region 「检测时间生成推送」

                        // An empty list means the user query returned a table with no rows. In
                        // that case this branch reports that there is no phone to push to.
                        if (L_objTsxx.Count > 0)
                        {
                            try
                            {
                                AppPublic.AppLogin.SystemPushMsg(L_objTsxx, true);
                                tscg = true;
                                // The success message reports the count and the first message's
                                // czyid and cdid. For 3 users that is
                                // "本次生成推送信息3条:czyid<sfid>；cdid:<cdid>".
                                strMsg = "本次生成推送信息" + L_objTsxx.Count.ToString() + "条:czyid" + L_objTsxx[0].czyid + "；cdid:" + L_objTsxx[0].cdid;
                            }
                            catch (Exception)
                            {
                                tscg = false; strMsg = "推送失败";
                            }
                        }
                        else
                        {
                            tscg = false; strMsg = "没有需要推送的手机";
                        }
                        #endregion
 
                }
                else
                {
                    tscg = false; strMsg = "透传地址(" + _dyb + ")获取失败！";
                }
            }
        }
        #endregion
        #region 「系统消息查询」
        /// <summary>
        /// Returns a page of the user's unread, active system messages whose push time is not in
        /// the future, newest first by last_modified.
        /// </summary>
        public string AppTsxxSearch()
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
                // Converts the request paging into start and end rows. An index of -1 means the
                // first page, so with size 10 the rows are 1 to 10. Otherwise index is an offset:
                // index 10 with size 10 gives start 11 and end 20. The _index and _size values
                // keep any earlier value when their keys are absent.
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
                string userId = Context.Request["userid"];//操作人
                string ywlx = Context.Request["ywlx"];//业务类型
                #region 参数列表
                // Validation messages build up in strMsg; any text there makes the query branch
                // below skip.
                if (string.IsNullOrEmpty(userId)) strMsg += "App用户身份不能为空；";
                #endregion
                if (string.IsNullOrEmpty(strMsg))
                {
                    System.Text.StringBuilder strWhere = new System.Text.StringBuilder();
                    strWhere.Append(" and zt=0 and yd=0 and tssj<=DATEADD(DAY,0,GETDATE())");
                    // The where fragment writes every quote doubled, in the same form as the
                    // column list, so user values are escaped twice. A quote in userid therefore
                    // becomes four quotes.
                    strWhere.Append(" and jsrid=''" + SqlEscape(SqlEscape(userId)) + "''");
                    if (!string.IsNullOrEmpty(ywlx))
                        strWhere.Append("and ywlx=''" + SqlEscape(SqlEscape(ywlx)) + "''");
                    // Maps three report table codes to short codes and display names. Other dyb
                    // values pass through with an empty name.
                    string colums = " sjid,title,xx,convert(varchar,tssj,23) as tssj,dybid,jsrid,jsr_cid,xxlx,xxlx_id,xxlx_url,xxlx_xz_xzdz," +
                                    "case when dyb=''rz_bb_gwtz'' then ''gwtz''" +
                                    " when dyb=''rz_bb_gwgl'' then ''gwbb''" +
                                    " when dyb=''rz_bb_gwfxb'' then ''gwfxb'' else dyb end as dyb," +
                                    "case when dyb=''rz_bb_gwtz'' then ''高危台帐统计''" +
                                    " when dyb=''rz_bb_gwgl'' then ''高危管理统计''" +
                                    " when dyb=''rz_bb_gwfxb'' then ''高危指标统计'' else '''' end as name ";
                    string table = DbHelper._DataBaseFnbj + ".dbo.sj_tsxx ";
                    // Pages sj_tsxx keyed on sjid between rows _index and _eindex, sorted by
                    // last_modified descending.
                    DataSet ds = JImportData.JGetDataSet("sjid", table, colums, _index, _eindex, "last_modified", "desc", strWhere.ToString());
                    _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                    strCode = "200";
                    strMsg += "数据获取成功";
                }
                else
                {
                    // A validation failure still returns code "200"; the failure is shown only in
                    // the message text.
                    strCode = "200";
                    strMsg += "逻辑校验错；";
                }
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }

            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 「消息总数查询」
        /// <summary>
        /// Counts unread messages (yd=0) for the user regardless of zt, so the count can include
        /// rows the list query filters out.
        /// </summary>
        public string GetDydxxzs()
        {
            try
            {
                // A missing "userid" key makes ToString throw, and the catch below returns the
                // exception text with no data.
                string czyid = Context.Request["userid"].ToString();
                string sql = "select count(*) as zs from " + DbHelper._DataBaseFnbj + ".dbo.sj_tsxx where yd=0 and jsrid='" + SqlEscape(czyid) + "'";
                Object obj = DbHelper.GetSingle(sql);
                if (obj != null)
                {
                    // Returns the count as a string, e.g. {"dyd":"5"}. A null scalar is reported
                    // as "0".
                    _json.Append("{\"dyd\":\"" + Convert.ToString(obj) + "\"}");
                }
                else
                {
                    _json.Append("{\"dyd\":\"0\"}");
                }
                strCode = "200";
                strMsg = "数据获取成功";

            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        #endregion
        #region 「系统消息阅读接口」
        /// <summary>
        /// Marks one system message as read and records the read time and the client's "model"
        /// value.
        /// </summary>
        public string TsxxYd()
        {
            System.Text.StringBuilder emp_json = new System.Text.StringBuilder();
            try
            {
                string sjid = Context.Request["sjid"];
                sj_tsxx model = bSjtsxx.GetModel(sjid);
                // An unknown sjid updates nothing, yet the code below still reports success.
                if(model!=null)
                {
                    model.yd = true;
                    model.ydsj = DateTime.Now;
                    model.yd_model = Context.Request["model"];
                    DbHelper.ExecuteSql(bSjtsxx.UpdateSql(model));
                }
                strCode = JString._ok;
                strMsg = "阅读成功！";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            // emp_json is never filled here, so data is always empty.
            return JString.AppCallBackCode(strCode, strMsg, "data", emp_json.ToString().TrimEnd(','));
        }
        #endregion
        #region 「保健指导」
        /// <summary>
        /// 获取保健指导信息
        /// </summary>
        /// <returns></returns>
        public string getEtbj_bjzd_bzzdforyl()
        {
            // Convert.ToInt32 turns a missing "yl" into age 0. Non-numeric text throws, because
            // this method has no try block.
            int _yl = Convert.ToInt32(Context.Request["yl"]);
            return getBzzdforyl(_yl);
        }
        /// <summary>
        /// 获取当前月龄的保健指导
        /// </summary>
        /// <returns></returns>
        public string getEtbj_bjzd_bzzdforet()
        {
            int _yl = 0;
            string etid = Context.Request["etid"].ToString();
            // dbo.month_yl turns the birth date into the age in months today. Only an active
            // (zt=0) child record is used.
            string sql = "select dbo.month_yl(csrq,getdate()) as yl from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse where etid='" + SqlEscape(etid) + "' and zt=0";
            Object yl = DbHelper.GetSingle(sql);
            // With no matching active child, the method returns the error code and "[null]"
            // instead of guidance.
            if (yl == null)
            {
                strCode = JString._error;
                strMsg = "没有找到对应的儿童";
                return JString.AppCallBackCode(strCode, strMsg, "data", "[null]");
            }
            else _yl = Convert.ToInt32(yl);
            return getBzzdforyl(_yl);
        }
        /// <summary>
        /// 读取月龄指定的保健指导
        /// </summary>
        /// <param name="_yl"></param>
        /// <returns></returns>
        private string getBzzdforyl(int _yl)
        {
            System.Text.StringBuilder emp_json = new System.Text.StringBuilder();
            try
            {
                // The outer where already requires yl equal to the age, so this filter keeps only
                // 'details' or 'preview' rows at that age. For age 7, a details row at 7 is its
                // own max(yl <= 7), and a preview row at 7 is its own min(yl >= 7).
                string appendsql = "	and ((dl='details' and bz.yl = (	select 	max(yl)	from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd where yl<=" + _yl + " and dl='details' )	)"
                                      + " or	(dl='preview' and bz.yl = (	select 	min(yl)	from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd where yl>=" + _yl + " and dl='preview' ))	)  ";
                System.Text.StringBuilder strSql = new StringBuilder();
                // Runs five queries in one batch, each joining the guidance master with one detail
                // table in fixed order: dz, hj, hl, ss, yy. They are labelled dzzd, hjzd, hlzd,
                // yysszd and yyzd. The bh column numbers each result's rows by bzzdid, highest
                // first.
                strSql.Append("select	'dzzd' as lb,ROW_NUMBER() OVER(ORDER BY bz.bzzdid desc) as bh,bz.dl,bz.yl,mx.Sm,mx.xh,mx.zd" + " from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd bz, " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd_dz mx"
                            + " where	yl = " + _yl + "	and bz.bzzdid = mx.bzzdid ");
                strSql.Append(appendsql);
                strSql.Append("select 'hjzd' as lb,ROW_NUMBER() OVER(ORDER BY bz.bzzdid desc) as bh,bz.dl,bz.yl,mx.Sm,mx.xh,mx.zd" + " from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd  bz," + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd_hj mx"
                                        + " where	yl = " + _yl + "	and bz.bzzdid = mx.bzzdid ");
                strSql.Append(appendsql);
                strSql.Append("select 'hlzd' as lb,ROW_NUMBER() OVER(ORDER BY bz.bzzdid desc) as bh,bz.dl,bz.yl,mx.Sm,mx.xh,mx.zd" + " from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd  bz," + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd_hl mx"
                                        + " where	yl = " + _yl + "	and bz.bzzdid = mx.bzzdid ");
                strSql.Append(appendsql);
                strSql.Append("select 'yysszd' as lb,ROW_NUMBER() OVER(ORDER BY bz.bzzdid desc) as bh,bz.dl,bz.yl,mx.Sm,mx.xh,mx.zd" + " from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd bz, " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd_ss mx"
                                    + " where 	yl = " + _yl + "	and bz.bzzdid = mx.bzzdid");
                strSql.Append(appendsql);
                strSql.Append("select 'yyzd' as lb,ROW_NUMBER() OVER(ORDER BY bz.bzzdid desc) as bh,bz.dl,bz.yl,mx.Sm,mx.xh,mx.zd" + " from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd  bz," + DbHelper._DataBaseEtbj + ".dbo.bz_et_bzzd_yy mx"
                                       + " where 	yl = " + _yl + "	and bz.bzzdid = mx.bzzdid");
                strSql.Append(appendsql);
                DataSet ds = DbHelper.Query(strSql.ToString());
                ds.Dispose();
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    DataTable dt = ds.Tables[i];
                    System.Text.StringBuilder json_zdlb = new System.Text.StringBuilder();
                    // A non-empty table takes its category label from its own lb column. An empty
                    // one gets the label from its position in the batch, so each of the five
                    // categories always appears with a children array.
                    if (dt.Rows.Count > 0)
                    {
                        string json = string.Empty;
                        json = JString.DataTableToJson(dt);
                        json_zdlb.Append("{");
                        json_zdlb.Append("\"zdlb\":\"" + dt.Rows[0]["lb"].ToString() + "\",");
                        json_zdlb.Append("\"children\":[" + json + "]},");
                    }
                    else
                    {
                        string zdlb = string.Empty;
                        if (i == 0) zdlb = "dzzd";
                        if (i == 1) zdlb = "hjzd";
                        if (i == 2) zdlb = "hlzd";
                        if (i == 3) zdlb = "yysszd";
                        if (i == 4) zdlb = "yyzd";
                        json_zdlb.Append("{");
                        json_zdlb.Append("\"zdlb\":\"" + zdlb + "\",");
                        json_zdlb.Append("\"children\":[" + string.Empty + "]},");
                    }
                    emp_json.Append(json_zdlb.ToString());
                }

                // Adds the age as a last array element, so the result looks like
                // [{"zdlb":"dzzd","children":[...]},...,{"dqyl":7}].
                emp_json.Append("{\"dqyl\":" + _yl.ToString() + "},");
                
                strCode = JString._ok;
                strMsg = "数据获取成功";
                
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", "[" + emp_json.ToString().TrimEnd(',') + "]");


        }

        #endregion
        #region 「重点健康关怀」
        /// <summary>
        /// Lists all key health-care stages with their detail rows, marking the stage that contains
        /// the child's current age in months and placing it first.
        /// </summary>
        public string getEtbj_bjzd_jkglrc()
        {
            // Without an etid, the literal text "null" is used as the id, so no stage matches and
            // the list is not reordered.
            string _etid = "null";
            if (Context.Request["etid"] != null) _etid = Context.Request["etid"].ToString();
            System.Text.StringBuilder emp_json = new System.Text.StringBuilder();
            StringBuilder sql = new StringBuilder();
            // The first result set holds the stages whose yl1 to yl2 range contains the child's
            // age; the first one found is treated as the current stage.
            sql.Append(" select rc.sdid,rc.sm from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_jkglrc rc,"
                        + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse  where dbo.month_yl(xse.csrq, GETDATE()) >= rc.yl1 and dbo.month_yl(xse.csrq, getdate()) <= rc.yl2 and xse.etid = '" + SqlEscape(_etid) + "'");
            // The second result set holds all active detail rows ordered by stage order sx, then
            // bh. A bh of 255 is labelled '宝宝动态', and its jkgl text is taken from fyzd.
            sql.Append("select rc.sdid,rc.sm,case when bh=255 then '宝宝动态' else ltrim(str(bh)) end as bh,case when bh=255 then cast (isnull(fyzd,'') as varchar(8000))  else mx.jkgl end as jkgl from " + DbHelper._DataBaseEtbj + ".dbo. bz_et_jkglrc rc, " + DbHelper._DataBaseEtbj + ".dbo.bz_et_jkglrc_mx mx "
                                 +" where rc.sdid = mx.sdid "
                                 +" and mx.zt = 0 order by rc.sx,mx.bh");
            try
            {
                string dqyl = string.Empty;
                DataSet ds = DbHelper.Query(sql.ToString());
                ds.Dispose();
                if (ds.Tables[0].Rows.Count > 0)
                    dqyl = ds.Tables[0].Rows[0]["sdid"].ToString();
                DataTable dt = ds.Tables[1];
                
                Dictionary<string,string> dic_btq_sdid = new Dictionary<string, string>();
                // With no current stage, stages are added in query order and the first occurrence
                // of each sdid keeps its sm.
                if (string.IsNullOrEmpty(dqyl))
                {
                    for(int i=0;i<dt.Rows.Count;i++)
                    {
                        if(!dic_btq_sdid.ContainsKey(dt.Rows[i]["sdid"].ToString()))
                            dic_btq_sdid.Add(dt.Rows[i]["sdid"].ToString(), dt.Rows[i]["sm"].ToString());
                    }
                }
                else
                {
                    // Stages before the current one are set aside, while the current stage and
                    // those after it are added in order.
                    Dictionary<string, string> dic_zhq_sdid = new Dictionary<string, string>();
                    bool istdys = false;
                    for(int i=0;i<dt.Rows.Count;i++)
                    {
                        if (!istdys)
                        {
                            if (dqyl == dt.Rows[i]["sdid"].ToString())
                            {
                                istdys = true;
                                if (!dic_btq_sdid.ContainsKey(dt.Rows[i]["sdid"].ToString()))
                                    dic_btq_sdid.Add(dt.Rows[i]["sdid"].ToString(), dt.Rows[i]["sm"].ToString());
                            }
                            else
                            {
                                if (!dic_zhq_sdid.ContainsKey(dt.Rows[i]["sdid"].ToString()))
                                    dic_zhq_sdid.Add(dt.Rows[i]["sdid"].ToString(), dt.Rows[i]["sm"].ToString());
                            }
                        }
                        else
                        {
                            if (!dic_btq_sdid.ContainsKey(dt.Rows[i]["sdid"].ToString()))
                                dic_btq_sdid.Add(dt.Rows[i]["sdid"].ToString(), dt.Rows[i]["sm"].ToString());
                        }
                    }
                    // The set-aside earlier stages are appended from last to first. For stages A,
                    // B, C and D with C current, the keys are added as C, D, B, A.
                    if(dic_zhq_sdid.Count>0)
                    {
                        for(int i=dic_zhq_sdid.Count-1;i>-1;i--)
                        {
                            dic_btq_sdid.Add(dic_zhq_sdid.ElementAt(i).Key, dic_zhq_sdid.ElementAt(i).Value);
                        }
                    }
                        
                }
                // For each stage, a linear scan of all detail rows collects that stage's rows.
                // Each column is written as a JSON string after passing through
                // JString.ReplaceAll.
                foreach (string sdid in dic_btq_sdid.Keys)
                {
                    StringBuilder Children = new StringBuilder();
                    StringBuilder json_children = new StringBuilder();
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr["sdid"].ToString() == sdid)
                        {
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            foreach (DataColumn dc in dt.Columns)
                            {
                                string dr_value = "";
                                if (dr[dc.ColumnName] != null)
                                {
                                    dr_value = JString.ReplaceAll(dr[dc.ColumnName].ToString());
                                }
                                sb.Append("\"" + dc.ColumnName + "\":\"" + dr_value + "\",");
                            }
                            json_children.Append("{" + sb.ToString().TrimEnd(',') + "},");
                        }
                    }
                    // dqyl is "1" only for the current stage; all others get "0", including every
                    // stage when there is no current one.
                    int dqylbz = -1;
                    if (dqyl == sdid)
                        dqylbz = 1;
                    else
                        dqylbz = 0;
                    Children.Append("{");
                    Children.Append("\"sdid\":\"" + sdid + "\",");
                    Children.Append("\"sm\":\"" + dic_btq_sdid[sdid] + "\",");
                    Children.Append("\"dqyl\":\"" + dqylbz.ToString() + "\",");
                    Children.Append("\"children\":[" + json_children.ToString().Trim(',') + "]},");
                    emp_json.Append(Children.ToString());
                }
                
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", "[" + emp_json.ToString().TrimEnd(',') + "]");

        }
        /// <summary>
        /// Returns the bh = 255 detail rows (fyzd text) for the stages whose age range contains the
        /// child's current age in months.
        /// </summary>
        public string getEtbj_bjzd_jkglrc_fyzd()
        {
            string _etid = "null";
            if (Context.Request["etid"] != null) _etid = Context.Request["etid"].ToString();
            System.Text.StringBuilder emp_json = new System.Text.StringBuilder();
            StringBuilder sql = new StringBuilder();
            sql.Append(" select rc.sdid,rc.sm,mx.bh,mx.fyzd from " + DbHelper._DataBaseEtbj + ".dbo.bz_et_jkglrc rc,"
                        + DbHelper._DataBaseEtbj + ".dbo.bz_et_jkglrc_mx mx," + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse where rc.sdid=mx.sdid and mx.bh=255"
                        +" and dbo.month_yl(xse.csrq,GETDATE())>=rc.yl1 and dbo.month_yl(xse.csrq,getdate())<=rc.yl2 and xse.etid='"+SqlEscape(_etid)+"'");
            try
            {
                DataSet ds = DbHelper.Query(sql.ToString());
                if(ds.Tables.Count>0)
                {
                    // The JSON comes straight from DataTableToJson, without the enclosing brackets
                    // other methods add.
                    string json = JString.DataTableToJson(ds.Tables[0]);
                    emp_json.Append(json);
                }
                
                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", emp_json.ToString().TrimEnd(','));
        }
        #endregion

        # region 获取基本资料
        /// <summary>
        /// 获取字段表设置的缺省值或规则值
        /// </summary>
        /// <param name="obj">待赋值的对象</param>
        /// <param name="fieldtable">字段表名</param>
        /// <param name="tablename">业务表名</param>
        /// <returns></returns>
        private string SetDefaultValue(object obj, string fieldtable, string tablename)
        {
            // Reads the field settings for tablename that have ydyqsz = 1. fieldtable is placed
            // into the SQL as given, not escaped.
            string sql = "select zdid,bm,zdm,zdlx,qsz from " + fieldtable + " where bm='" + SqlEscape(tablename) + "' and ydyqsz =1 order by zdid";
            try
            {
                DataSet ds = DbHelper.Query(sql);
                ds.Dispose();
                if (ds.Tables.Count > 0)
                {
                    // Each public property whose name equals a field row's zdm gets that row's qsz
                    // value. When several rows match, the first one by zdid is used.
                    PropertyInfo[] PInfo = obj.GetType().GetProperties();
                    foreach (PropertyInfo p in PInfo)
                    {
                        DataRow[] drs = ds.Tables[0].Select("zdm='" + p.Name + "'");
                        if (drs.Count() > 0)
                        {
                            // Fields typed "boolean" go through Convert.ToBoolean, so qsz must
                            // read like "True" or "False". All other values are set as strings, so
                            // a non-string property type throws.
                            if(drs[0]["zdlx"].ToString()=="boolean")
                            {
                                p.SetValue(obj, Convert.ToBoolean(drs[0]["qsz"].ToString()), null);
                            }
                            else
                            {
                                p.SetValue(obj, drs[0]["qsz"].ToString(), null);
                            }
                        }
                            
                    }
                    return "";
                }
                else
                    return "";

            }
            catch (Exception err)
            {
                // Returns an empty string on success and the exception message on any failure.
                // Properties set before the failure keep their new values.
                return err.Message;
            }

        }
        /// <summary>
        /// Returns one child's basic profile, merging birth data with the optional tables
        /// sj_et_xse_jbqk and active sj_etbj_jbzl.
        /// </summary>
        public string getEbda_jbzl()
        {
            System.Text.StringBuilder emp_json = new System.Text.StringBuilder();
            try
            {
                string _etid = Context.Request["etid"];
                // emp_json is used here as the buffer for the SQL text, not for the JSON output.
                emp_json.Append(" select xm, xb, CONVERT(varchar, xse.csrq, 23) as csrq, yz2, lxdh, sfz_hm, hkdz_dqid, hkdz_dqfhmc, hkdz_mx, jtzz_dqid, jtzz_dqfhmc, jtzz_mx, fq_xm, lxdh_fq, mq_xm, lxdh_mq");
                emp_json.Append(", gj, mz, cxfl, fmfs, cfts, xx,fq_gj, fq_zy, fq_whcd, mq_gj, mq_zy, mq_whcd ,xse.grdm");
                emp_json.Append(", xse.gsdwmc,jbzl.jdyy,CONVERT(varchar, jbzl.jdrq, 23) as jdrq");
                // Derived flags: jdgl is 'True' when a profile record exists, jd defaults to 0, ja
                // is 'True' only when it equals 1, and gsdw is 'True' when gsdwmc is not empty.
                emp_json.Append(",case when ISNULL(jbzl.etid, '')= '' then 'False' else 'True' end as jdgl,case when(ISNULL(jbzl.jd, 0)) = 0 then 0 else jbzl.jd end as jd,case when ISNULL(jbzl.ja, 0)= 1 then 'True' else 'False' end as ja,jbzl.jayy ,CONVERT(varchar, jbzl.jarq, 23) as jarq,case when ISNULL(xse.gsdwmc, '')= '' then 'False' else 'True' end as gsdw");
                emp_json.Append(" from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse left join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse_jbqk jbqk on xse.etid = jbqk.etid");
                emp_json.Append(" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid = jbzl.etid and jbzl.zt = 0");
                emp_json.Append(" where xse.zt = 0");
                emp_json.Append(" and xse.etid = '" + SqlEscape(_etid) + "'");
                DataTable dt = DbHelper.Query(emp_json.ToString()).Tables[0];
                dt.Dispose();
                if (dt != null)
                {
                    // Only the first row is written. With no matching child, Rows[0] throws and
                    // the catch reports that exception's message.
                    DataRow row = dt.Rows[0];
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        string JsonKey = dt.Columns[i].ColumnName.ToString();
                        _json.Append(JString.ModelToJson(JsonKey, row[JsonKey], "text", ""));
                    }
                }
                strCode = JString._ok;
                strMsg = "数据获取成功";

            }
            catch (Exception err)
            {
                strMsg = JString.ReplaceAll(err.Message.ToString());
            }
            // The field pairs are wrapped as a one-object array, e.g. [{"xm":"...","xb":"..."}].
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        #endregion
        #endregion
    }
}

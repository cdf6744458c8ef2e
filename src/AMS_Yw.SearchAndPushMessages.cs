/*
 * Searches records by name prefix for the mobile app and builds area-based push notifications.
 * getEtBySearch turns the request's size and index into a start and end row, runs a paged query
 * and wraps the result in the callback JSON. The push methods share one pattern. CheckDqid works
 * out which of the record's two areas apply to the current operator. Recipients are looked up and
 * given an objTsxx message and an insert for a sj_ycf_tips row each. All inserts then run in one
 * ExecuteSqlTran before the messages go to AppLogin.SystemPushMsg. They read shared state: Czy,
 * _ts_hkz, _ts_jtzz and _lkts.
 */
using System;
using System.Data;
using AppPublic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using db;
using dbll;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Security.Cryptography;
using HtmlAgilityPack;
using NPinyin;
namespace AppMobile
{
    public partial class AMS_Yw
    {
        #region 个案搜索
   #region 通过姓名查找儿童
        /// <summary>
        /// Returns the callback string in every case. strCode is only set to ok when the whole
        /// query succeeds, so on failure the caller gets the earlier strCode with the exception
        /// text as the message.
        /// </summary>
        public string getEtBySearch()
        {
            try
            {

                //每页查询数
                if (!String.IsNullOrEmpty(Context.Request["size"]))
                {
                    // A non-numeric size or index makes Convert.ToInt32 throw, which the catch
                    // below turns into the returned message.
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                //当前查询页数
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 asks for the first page. For example, size 10 gives start 1 and
                // end 10. Any other index is taken as the count of rows already loaded: index 20,
                // size 10 gives start 21 and end 30.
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
                string sql = string.Empty;
                string t = string.Empty;
                DataSet ds = new DataSet();
                // The column list and filters use doubled single quotes, so they are written to
                // sit inside a quoted SQL string. csrq is built as a style-23 date plus hour and
                // minute, with 00 for a missing part. Null address parts are turned into empty
                // text before joining.
                sql = @" xse.etid,convert(varchar,xse.csrq,23)+'' ''+isnull(convert(varchar,xse.cssj_s),''00'')+'':''+isnull(convert(varchar,xse.cssj_f),''00'') as csrq,xse.xm,isnull(xse.hkdz_dqfhmc,'''')+isnull(xse.hkdz_mx,'''') as hkdz_dqfhmc,isnull(xse.jtzz_dqfhmc,'''')+isnull(xse.jtzz_mx,'''') as jtzz_dqfhmc,xse.yz2,xse.mq_xm,xse.lxdh ";
                t = JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse ";
                // Single quotes are stripped from v before it is concatenated into the LIKE
                // pattern. The trailing % makes the search a prefix match on xm, limited to rows
                // with zt=0.
                string v = (Context.Request["v"] ?? string.Empty).Replace("'", string.Empty);
                // Rows are keyed on xse.etid and ordered by birth date newest first, and _index
                // and _eindex are passed through as the page bounds.
                ds = JDBGeneral.JImportData.JGetDataSet("xse.etid", t, sql, _index, _eindex, "xse.csrq", "desc", " and xse.zt=0 and xse.xm like ''" + v + "%''");
                ds.Dispose();
                // The list is built from the same start, end and size values used for the query.
                // Trailing commas are trimmed from _json only when the callback is assembled.
                _json.Append(JGeneral.JString.DataSetToAppList(ds, _index, _eindex, _size));
                strCode = JGeneral.JString._ok;
                strMsg = "数据提交成功";
            }
            catch (Exception ex)
            {
                // Only strMsg is changed here, and nothing is rethrown.
                strMsg = JGeneral.JString.ReplaceAll(ex.Message.ToString());
            }
            // The accumulated _json is returned under the "data" key, and an empty string is
            // returned there if nothing was appended.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        #endregion


        #endregion

        #region 一村一辅
        /// <summary>
        /// 一村一辅
        /// </summary>
        /// <param name="ycfid">一村一辅</param>
        public void YcfXxts(string ycfid, string title, string msg)
        {
            // Sends one direct push to a single recipient, with no lookup and no sj_ycf_tips row
            // saved.
            objTsxx xx = new objTsxx();
            xx.tslx = "pt";
            xx.jsdx = "ycf";
            xx.dyb = "sj_ycf_jbzl";
            xx.dybid = ycfid;
            // The same ycfid fills both the related record id and the recipient id.
            xx.czyid = ycfid;
            xx.xxlx = "";
            xx.xxlx_url = "";
            xx.cdid = "";
            xx.title = title;
            xx.xx = msg;
            xx.xxlx_xz_yymc = string.Empty;
            xx.xxlx_xz_tkbt = string.Empty;
            xx.xxlx_xz_xzdz = string.Empty;
            xx.xxlx_xz_tkbt = string.Empty;
            AppLogin.SystemPushMsg(xx, _lkts);
        }
        #endregion

        #region 计划新增、解除推送
        /// <summary>
        /// _objYq must be an objYqzl, or the cast throws. Unlike AppPushGwgl, this method has no
        /// catch, so lookup or save failures reach the caller.
        /// </summary>
        private void AppPushYqgl(Object _objYq)
        {
            objYqzl obj = (objYqzl)_objYq;
            string Hkdz_Dqid = obj.hkdz_dqid;
            string Jtzz_Dqid = obj.jtzz_dqid;
            string tablename = obj.dyb;
            string tableId = obj.dybid;
            string Name = obj.name;
            List<objTsxx> list = new List<objTsxx>();
            ArrayList CzySave = new ArrayList();
            #region 地区管理员
            string HkzDq = string.Empty;
            string JtzzDq = string.Empty;
            bool hbq = false;
            bool jbq = false;
            // Czy.dqid must have at least four characters, or Substring throws. CheckDqid sets,
            // through ref, whether the household area (hbq) and the residence area (jbq) apply,
            // and which area id to use for each.
            JGeneral.JString.CheckDqid(Czy.dqid.Substring(0, 4), Hkdz_Dqid, Jtzz_Dqid, ref hbq, ref HkzDq, ref jbq, ref JtzzDq);
            if (hbq)
            {
                // Each branch needs both the area flag from CheckDqid and the matching class
                // switch. With either one off, that side sends nothing.
                if (_ts_hkz)
                {
                    DataTable dt = new DataTable();
                    // Recipients come from the shortened household area id with fixed lookup
                    // arguments. A false return or an empty table adds nothing.
                    if (bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(HkzDq), "8", "05001", ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = tablename;
                            tsxx.dybid = tableId;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "1001";
                            tsxx.title = Name + "通知";
                            tsxx.xx = "您辖区内有新的" + Name + "产生(户口地),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            list.Add(tsxx);
                            // Each recipient also gets a persisted tip row. Czy is the sender and
                            // the looked-up operator is the receiver, and it starts unread (js
                            // false) with zt 0. A new sjid is drawn for every row.
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理孕情";
                            t.lb = "fnbj_tips";
                            t.sjjb = 0;
                            t.dyb = tablename;
                            t.dybid = tableId;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "您辖区内有新的" + Name + "产生(户口地),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            // Only the SQL text is collected here, and nothing is written until
                            // the transaction below.
                            CzySave.Add(bSjycftips.AddSql(t));
                        }
                    }
                }
            }
            // The residence branch mirrors the household one apart from the message text.
            // Recipients are not de-duplicated across the two branches, so an operator returned
            // for both gets two messages and two tips.
            if (jbq)
            {
                if (_ts_jtzz)
                {
                    DataTable dt = new DataTable();
                    if (bDmqxglczy.GetCzyByDqJs(JGeneral.JString.ShorDqid(JtzzDq), "8", "05001", ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = tablename;
                            tsxx.dybid = tableId;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "1001";
                            tsxx.title = Name + "通知";
                            tsxx.xx = "您辖区内有新的" + Name + "产生(现住地址),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            list.Add(tsxx);
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理" + Name + "";
                            t.lb = "fnbj_tips";
                            t.sjjb = 0;
                            t.dyb = tablename;
                            t.dybid = tableId;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "您辖区内有新的" + Name + "产生(现住地址),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            CzySave.Add(bSjycftips.AddSql(t));
                        }
                    }
                }
            }
            // All tip inserts run in one transaction before any push is sent. If the save throws,
            // no messages go out.
            if (CzySave.Count > 0)
            {
                JDBGeneral.DbHelper.ExecuteSqlTran(CzySave);
            }
            if (list.Count > 0)
            {
                // The whole list is pushed in one call, and an empty list is skipped.
                AppLogin.SystemPushMsg(list, _lkts);
            }
            #endregion

        }
        #endregion

        #region 高危管理订阅消息
        /// <summary>
        /// Input for AppPushGwgl. It holds the record's two area ids, its table and id, a display
        /// name, the manual and computed level values, and the risk-level name that selects the
        /// subscription category.
        /// </summary>
        public class objGwgl
        {
            /// <summary>
            /// 孕产妇户口地
            /// </summary>
            public string hkdz_dqid { get; set; }
            /// <summary>
            /// 孕产妇现住地
            /// </summary>
            public string jtzz_dqid { get; set; }
            /// <summary>
            /// 孕产妇档案表
            /// </summary>
            public string dyb { get; set; }
            /// <summary>
            /// 孕产妇Dybid
            /// </summary>
            public string dybid { get; set; }
            /// <summary>
            /// 孕产妇姓名
            /// </summary>
            public string name { get; set; }
            /// <summary>
            /// When true, rgjb is used as the level instead of gljb.
            /// </summary>
            public bool rgszjb { get; set; }
            /// <summary>
            /// 孕产妇管理级别
            /// </summary>
            public byte rgjb { get; set; }
            /// <summary>
            /// The level used when rgszjb is false. AppPushGwgl only acts on the values 3, 4 and 5.
            /// </summary>
            public byte gljb { get; set; }
            /// <summary>
            /// 高危级别码表
            /// </summary>
            public string gwjbmc { get; set; }

        }
        /// <summary>
        /// 高危管理订阅消息
        /// </summary>
        /// <param name="_obj"></param>
        private void AppPushGwgl(Object _obj)
        {
            // Every exception is caught and discarded, so a failure anywhere before the
            // transaction means nothing is saved or pushed.
            try
            {
                objGwgl obj = (objGwgl)_obj;
                string Hkdz_Dqid = obj.hkdz_dqid;
                string Jtzz_Dqid = obj.jtzz_dqid;
                string tablename = obj.dyb;
                string tableId = obj.dybid;
                string Name = obj.name;
                bool rgszjb = obj.rgszjb;
                byte rgjb = obj.rgjb;
                byte gljb = obj.gljb;
                string gwjbmc = obj.gwjbmc;
                List<objTsxx> list = new List<objTsxx>();
                ArrayList CzySave = new ArrayList();
                #region 是否提示
                string HkzDq = string.Empty;
                string JtzzDq = string.Empty;
                bool hbq = false;
                bool jbq = false;
                string gw_pqyylb = "";
                // Czy.dqid must have at least four characters. HkzDq and JtzzDq are read below
                // whatever the flags say.
                JGeneral.JString.CheckDqid(Czy.dqid.Substring(0, 4), Hkdz_Dqid, Jtzz_Dqid, ref hbq, ref HkzDq, ref jbq, ref JtzzDq);
                byte gl = 0;
                if (rgszjb)
                {
                    gl = rgjb;
                }
                else
                {
                    gl = gljb;
                }
                // An unrecognised gwjbmc leaves gw_pqyylb empty, and that empty value is then
                // passed as the subscription category.
                switch (gwjbmc)
                {
                    case "轻度高危": gw_pqyylb = "204401"; break;
                    case "中度高危": gw_pqyylb = "204402"; break;
                    case "重度高危": gw_pqyylb = "204403"; break;
                    case "极重度高危": gw_pqyylb = "204404"; break;
                }
                // A lower level number reaches more area tiers. 5 notifies the 9-character area
                // prefix. 4 adds the 6-character prefix, and 3 adds the 4-character prefix as
                // well. Any other value skips area notices and only notifies the unit. Each tier
                // pairs its own fixed lookup arguments with its prefix length.
                switch (gl)
                {
                    // gw_pqyylb fills the subscription-category parameter, while "4" and "05002"
                    // fill the two arguments used for the role-based lookup. If either area string
                    // is shorter than 9 characters, Substring throws and the outer catch ends the
                    // run silently.
                    case 5:
                        { AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 9), jbq, JtzzDq.Substring(0, 9), "4", "05002", tablename, tableId, Name, gw_pqyylb, 5); }
                        break;
                    case 4:
                        {
                            // The calls share list and CzySave, so recipients from every tier end
                            // up in one transaction and one push. Someone matched at two tiers is
                            // notified twice.
                            AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 9), jbq, JtzzDq.Substring(0, 9), "4", "05002", tablename, tableId, Name, gw_pqyylb, 5);
                            AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 6), jbq, JtzzDq.Substring(0, 6), "5", "04002", tablename, tableId, Name, gw_pqyylb, 4);
                        }
                        break;
                    case 3:
                        {
                            AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 9), jbq, JtzzDq.Substring(0, 9), "4", "05002", tablename, tableId, Name, gw_pqyylb, 5);
                            AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 6), jbq, JtzzDq.Substring(0, 6), "5", "04002", tablename, tableId, Name, gw_pqyylb, 4);
                            AppPushGwglXzgl(list, CzySave, hbq, HkzDq.Substring(0, 4), jbq, JtzzDq.Substring(0, 4), "6", "03002", tablename, tableId, Name, gw_pqyylb, 3);
                        }
                        break;

                }
                // Runs for every level, including those the switch ignores. It notifies operators
                // of the current operator's own unit.
                AppPushGwglDw(list, CzySave, "05003", tablename, tableId, Name);
                #endregion
                // Saving comes before pushing, as in AppPushYqgl.
                if (CzySave.Count > 0)
                {
                    JDBGeneral.DbHelper.ExecuteSqlTran(CzySave);
                }
                if (list.Count > 0)
                {
                    AppLogin.SystemPushMsg(list, _lkts);
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Appends messages and tip inserts to the caller's lists and persists nothing itself. For
        /// each enabled side it adds role-based recipients first and then subscribers, whose
        /// messages carry the 订阅 prefix. _gw_pqyylb is used as the second argument of the role
        /// lookup, and _dyxxlbid with _xzjb selects subscribers.
        /// </summary>
        private void AppPushGwglXzgl(List<objTsxx> _tsxx, ArrayList List, bool _hb, string _hdqid, bool _jb, string _jdqid, string _gw_pqyylb, string _jsid, string _dyb, string _dybid, string _name, string _dyxxlbid, byte _xzjb)
        {
            if (_hb)
            {
                if (_ts_hkz)
                {
                    DataTable dt = new DataTable();
                    // The same shortened id serves both the role lookup and the subscription
                    // lookup for this side.
                    string dq=JGeneral.JString.ShorDqid(_hdqid);
                    // Tips added here use lb fnbj_msg and cdid 2002, unlike the fnbj_tips rows
                    // from AppPushYqgl.
                    if (bDmqxglczy.GetCzyByDqJs(dq, _gw_pqyylb, _jsid, ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = _dyb;
                            tsxx.dybid = _dybid;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "2002";
                            tsxx.title = _name + "通知";
                            tsxx.xx = "您辖区内有新的" + _name + "产生(户口地),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            _tsxx.Add(tsxx);
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理高危孕情";
                            t.lb = "fnbj_msg";
                            t.sjjb = 0;
                            t.dyb = _dyb;
                            t.dybid = _dybid;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "您辖区内有新的" + _name + "产生(户口地),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            List.Add(bSjycftips.AddSql(t));
                        }
                    }
                    // A fresh table is passed so the subscription query does not receive the
                    // role-lookup rows already read above.
                    dt = new DataTable();
                    // Subscribers are matched by category, shortened area and the tier level
                    // passed by the caller (5, 4 or 3).
                    if (bDmdyxx.GetDyCzy(_dyxxlbid, dq, _xzjb, ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = _dyb;
                            tsxx.dybid = _dybid;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "2002";
                            tsxx.title = _name + "通知";
                            tsxx.xx = "订阅:您辖区内有新的" + _name + "产生(户口地),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            _tsxx.Add(tsxx);
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理" + _name + "";
                            t.lb = "fnbj_msg";
                            t.sjjb = 0;
                            t.dyb = _dyb;
                            t.dybid = _dybid;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "订阅:您辖区内有新的" + _name + "产生(户口地),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            List.Add(bSjycftips.AddSql(t));
                        }
                    }
                }
            }
            // The residence side repeats the household logic with _jdqid and the class switch for
            // the residence side.
            if (_jb)
            {
                if (_ts_jtzz)
                {
                    DataTable dt = new DataTable();
                    string dq = JGeneral.JString.ShorDqid(_jdqid);
                    if (bDmqxglczy.GetCzyByDqJs(dq, _gw_pqyylb, _jsid, ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = _dyb;
                            tsxx.dybid = _dybid;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "2002";
                            tsxx.title = _name + "通知";
                            tsxx.xx = "您辖区内有新的" + _name + "产生(现住地),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            _tsxx.Add(tsxx);
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理" + _name + "";
                            t.lb = "fnbj_msg";
                            t.sjjb = 0;
                            t.dyb = _dyb;
                            t.dybid = _dybid;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "您辖区内有新的" + _name + "产生(现住地),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            List.Add(bSjycftips.AddSql(t));
                        }
                    }
                    dt = new DataTable();
                    if (bDmdyxx.GetDyCzy(_dyxxlbid, dq, _xzjb, ref dt))
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            objTsxx tsxx = new objTsxx();
                            tsxx.tslx = "zd";
                            tsxx.jsdx = "czy";
                            tsxx.dyb = _dyb;
                            tsxx.dybid = _dybid;
                            tsxx.czyid = dr["czyid"].ToString();
                            tsxx.xxlx = "tc";
                            tsxx.xxlx_url = "";
                            tsxx.cdid = "2002";
                            tsxx.title = _name + "通知";
                            tsxx.xx = "订阅:您辖区内有新的" + _name + "产生(现住地),请及时管理";
                            tsxx.xxlx_xz_yymc = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            tsxx.xxlx_xz_xzdz = string.Empty;
                            tsxx.xxlx_xz_tkbt = string.Empty;
                            _tsxx.Add(tsxx);
                            sj_ycf_tips t = new sj_ycf_tips();
                            t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                            t.sjmc = "待管理" + _name + "";
                            t.lb = "fnbj_msg";
                            t.sjjb = 0;
                            t.dyb = _dyb;
                            t.dybid = _dybid;
                            t.send_czyid = Czy.czyid;
                            t.send_czyxm = Czy.xm;
                            t.send_lr = "订阅:您辖区内有新的" + _name + "产生(现住地),请及时管理";
                            t.send_rq = DateTime.Now;
                            t.js_czyid = dr["czyid"].ToString();
                            t.js_czyxm = dr["xm"].ToString();
                            t.js = false;
                            t.zt = 0;
                            t.last_modified = DateTime.Now;
                            List.Add(bSjycftips.AddSql(t));
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Unit-level notice that does not depend on area or level. It finds operators of Czy.dwid
        /// holding the given role and appends one message and one tip insert for each.
        /// </summary>
        private void AppPushGwglDw(List<objTsxx> _tsxx, ArrayList List, string _jsid, string _dyb, string _dybid, string _name)
        {
            DataTable dt = new DataTable();
            // A false return or no rows adds nothing to either list.
            if (bDmqxglczy.GetCzyByJs(Czy.dwid, _jsid, ref dt))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    objTsxx tsxx = new objTsxx();
                    tsxx.tslx = "zd";
                    tsxx.jsdx = "czy";
                    tsxx.dyb = _dyb;
                    tsxx.dybid = _dybid;
                    tsxx.czyid = dr["czyid"].ToString();
                    tsxx.xxlx = "tc";
                    tsxx.xxlx_url = "";
                    tsxx.cdid = "2002";
                    tsxx.title = _name + "通知";
                    tsxx.xx = "您所在的单位有新的" + _name + "产生,请及时关注";
                    tsxx.xxlx_xz_yymc = string.Empty;
                    tsxx.xxlx_xz_tkbt = string.Empty;
                    tsxx.xxlx_xz_xzdz = string.Empty;
                    tsxx.xxlx_xz_tkbt = string.Empty;
                    _tsxx.Add(tsxx);
                    sj_ycf_tips t = new sj_ycf_tips();
                    // The tip text mentions the household area even though this notice is
                    // unit-based. Only the push message text differs in that way.
                    t.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                    t.sjmc = "待管理" + _name + "";
                    t.lb = "fnbj_msg";
                    t.sjjb = 0;
                    t.dyb = _dyb;
                    t.dybid = _dybid;
                    t.send_czyid = Czy.czyid;
                    t.send_czyxm = Czy.xm;
                    t.send_lr = "您所在的单位有新的" + _name + "产生(户口地),请及时关注";
                    t.send_rq = DateTime.Now;
                    t.js_czyid = dr["czyid"].ToString();
                    t.js_czyxm = dr["xm"].ToString();
                    t.js = false;
                    t.zt = 0;
                    t.last_modified = DateTime.Now;
                    List.Add(bSjycftips.AddSql(t));
                }
            }
        }

        #endregion
    }

}

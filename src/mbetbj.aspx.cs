/*
 * Serves mobile-app requests for child health records. One entry point returns paged lists
 * selected by the business category in ywlb; another returns one record's details as JSON. The
 * list method reads paging and filter values from the request and collects validation messages in
 * strMsg. For a matching category it builds a WHERE fragment in _builder plus column and table
 * lists, which JImportData.JGetDataSet pages through; the rows go into _json and are wrapped with
 * strCode and strMsg. The detail entry point delegates to Et_ywsj_getonemodel, which either
 * queries tables directly or loads a model through dbll and assembles JSON text, while two helpers
 * escape quotes for the two kinds of SQL text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data;

using System.Security.Cryptography;
using AppPublic;
using JDBGeneral;
using JGeneral;
using db;
using dbll;
using Etcommfunc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using eroStandComm;
using System.Data.SqlClient;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        /// <summary>
        /// 获取早期筛查表单数据信息
        /// </summary>
        /// <returns></returns>
        public string Et_ywsj_getlistformx()
        {
            // These locals feed the shared query call: selectfileds, tables, strsortname,
            // strsortorder and order describe the query, and _builder holds the condition text
            // that starts with " and ".
            string ywlb = string.Empty;
            string userid = string.Empty;
            string czyid = string.Empty; ;
            StringBuilder _builder = new StringBuilder();
            string selectfileds = string.Empty;
            string tables = string.Empty;
            string order = string.Empty;
            string strsortname = string.Empty;
            string strsortorder = string.Empty;
            string appid = string.Empty;
            try
            {
                // size and index are optional; when absent, the values already held in _size and
                // _index are used. Non-numeric text throws, and the catch below turns it into a
                // message in strMsg, so no category branch runs.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // Converts the client's zero-based offset into a 1-based start row in _index and
                // an end row in _eindex; -1 means the first page. Example: size 10 and index 20
                // give _index 21 and _eindex 30, while index -1 gives _index 1 and _eindex 10.
                if (_index == -1) { _eindex = _size; _index = 1; } else { _eindex = _index + _size; _index = _index + 1; }
                // strMsg is cleared so that every later check can test it for emptiness; any text
                // added means validation failed and the query in that branch is skipped.
                strMsg = string.Empty;
                ywlb = Context.Request["ywlb"];
                userid = Context.Request["userid"];
                czyid = Context.Request["czyid"];
                appid = Context.Request["appid"];
                // The checks append rather than return, so the caller receives every missing value
                // in one message.
                if (string.IsNullOrEmpty(ywlb)) strMsg += "请求数据的业务类别不能为空！";
                if (string.IsNullOrEmpty(appid)) strMsg += "App用户身份不能为空！";
            }
            catch (Exception ex) { strMsg += ex.Message; }
            // The categories are tested by separate if statements on distinct literals, so at most
            // one branch runs. An unknown ywlb leaves strCode unchanged and adds nothing to _json.
            if (string.IsNullOrEmpty(strMsg))
            {
                // Lists follow-up visit records of high-risk children, joined to the risk record,
                // the child and the basic data row with jd=1.
                if (ywlb == "gwefs")
                {//高危儿防申
                    try
                    {
                        string ja = Context.Request["ja"];
                        string gwys = Context.Request["gwys"];
                        string gwelb = Context.Request["gwelb"];
                        string dqid_xq = Context.Request["dqid_xq"];
                        string sj1 = Context.Request["sj1"];
                        string sj2 = this.Context.Request["sj2"];

                        string dwid = Context.Request["dwid"];
                        string czyjb = Context.Request["czyjb"];
                        string fsdwid = Context.Request["fsdwid"];
                        string fsys = Context.Request["fsys"];
                        string xm = Context.Request["xm"];
                        string mq_xm = Context.Request["mq_xm"];
                        string etid = Context.Request["etid"];
                        // With an etid the request is for one child, so the closure, date, region
                        // and operator checks are skipped and only the etid filter is added below.
                        if (string.IsNullOrEmpty(etid))
                        {
                            // Dates are normalised to yyyy-MM-dd text. The end date gets one extra
                            // day because it is compared with < below, so visits on the end day
                            // itself are included. An unparsable date throws and is reported
                            // through the catch.
                            if (!string.IsNullOrEmpty(sj1)) sj1 = System.Convert.ToDateTime(sj1).ToString("yyyy-MM-dd");
                            if (!string.IsNullOrEmpty(sj2)) sj2 = System.Convert.ToDateTime(sj2).AddDays(1).ToString("yyyy-MM-dd");
                            if (string.IsNullOrEmpty(ja)) strMsg += "结案不能为空！";
                            if (string.IsNullOrEmpty(sj1)) strMsg += "访视起始时间不能为空！";
                            if (string.IsNullOrEmpty(dqid_xq)) strMsg += "管辖属地不能为空";
                            if (string.IsNullOrEmpty(czyid)) strMsg += "当前操作员身份不能为空！";
                        }
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            // Only follow-up rows with zt=0 are kept in every case. Values inside
                            // the condition are delimited with doubled quotes, which matches the
                            // escaping done by Et_sqlcondvalue.
                            _builder.Append(" and sfjl.zt=0 ");
                            if (!string.IsNullOrEmpty(etid)) _builder.Append(" and gweza.etid = ''" + Et_sqlcondvalue(etid) + "''");
                            else
                            {
                                // A ja value other than the two closure words adds no filter, so
                                // both closed and open records are returned.
                                if (ja == "已结案")
                                {
                                    _builder.Append(" and gweza.ja = 1");
                                }
                                if (ja == "未结案")
                                {
                                    _builder.Append(" and gweza.ja = 0");
                                }
                                if (!string.IsNullOrEmpty(gwys))
                                {
                                    _builder.Append(" and gweza.gwezaid in (select gwezaid from sj_etbj_gweza_gwys where zt=0 and gwys=''" + Et_sqlcondvalue(gwys) + "'')");
                                }
                                if (!string.IsNullOrEmpty(gwelb))
                                {
                                    _builder.Append(" and gweza.gwlb=''" + Et_sqlcondvalue(gwelb) + "''");
                                }
                                // sj1 and sj2 are inserted without Et_sqlcondvalue because they
                                // were already rewritten as formatted dates above.
                                _builder.Append(" and sfjl.rq>=''" + sj1 + "''");
                                if (!string.IsNullOrEmpty(sj2)) _builder.Append(" and sfjl.rq<''" + sj2 + "''");
                                // Convert.ToInt16 returns 0 for a null czyjb and throws for
                                // non-numeric text. Above 97, rows are restricted to the visit
                                // unit fsdwid. Otherwise they are restricted to children whose
                                // gsd_dqid begins with dqid_xq.
                                if (Convert.ToInt16(czyjb) > 97)
                                { _builder.Append(" and sfjl.sfdwid=''" + Et_sqlcondvalue(fsdwid) + "''"); }
                                else
                                {
                                    _builder.Append(" and xse.gsd_dqid like ''" + Et_sqlcondvalue(dqid_xq) + "%''");
                                }


                                // The name filters are prefix matches: an xm of 'ab' matches 'abc'
                                // but not 'cab'.
                                if (!string.IsNullOrEmpty(fsys))
                                { _builder.Append(" and sfjl.fsys=''" + Et_sqlcondvalue(fsys) + "''"); }
                                if (!string.IsNullOrEmpty(xm))
                                { _builder.Append(" and xse.xm like ''" + Et_sqlcondvalue(xm) + "%''"); }
                                if (!string.IsNullOrEmpty(mq_xm))
                                { _builder.Append(" and xse.mq_xm like ''" + Et_sqlcondvalue(mq_xm) + "%''"); }
                            }
                            // gwys is computed per row by the database function
                            // etbj_getgwys_exists on the child's etid. Style 23 returns each date
                            // as yyyy-MM-dd text.
                            selectfileds = " xse.etid,xse.xm,xse.xb,convert(varchar(10),xse.csrq,23) as csrq,xse.gsdwmc,convert(varchar(10),gweza.jdrq,23) as jdrq,gweza.jddwmc,gweza.jdys,gweza.ja,gweza.sznl as jd_sznl," +
                                          DbHelper._DataBaseEtbj + ".dbo.etbj_getgwys_exists(gweza.etid) as gwys,sfjl.sjid ,convert(varchar(10),sfjl.rq,23) rq,sfjl.sznl,sfjl.sfdwid,sfjl.sfdwmc,sfjl.sfys,sfjl.sffs,sfjl.sfjl,sfjl.zhg,sfjl.dwid";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza gweza inner join " +
                                     DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl sfjl on gweza.gwezaid=sfjl.gwezaid and gweza.zt=0 inner join " +
                                     DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on xse.etid=gweza.etid and xse.zt=0 inner join " +
                                     DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on jbzl.etid=xse.etid and jbzl.jd=1";

                            // Rows are keyed by the follow-up id and sorted by visit date, newest
                            // first.
                            strsortname = "sfjl.sjid";
                            strsortorder = "sfjl.rq";
                            order = "desc";
                            // The page is converted with the same _index, _eindex and _size and
                            // appended to the shared _json. The DataSet is disposed after its
                            // content has been serialised.
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());
                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            _ds.Dispose();
                            // strCode and strMsg are set only after the query succeeds. An
                            // exception leaves strCode as it was and appends its message.
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                // Lists the high-risk records themselves, one row per record, filtered by closure,
                // risk factor, category, record date range and region.
                if (ywlb == "gweda")
                {
                    try
                    {
                        string ja = Context.Request["ja"];
                        string gwys = Context.Request["gwys"];
                        string gwelb = Context.Request["gwelb"];
                        string dqid_xq = Context.Request["dqid_xq"];
                        string jdsj1 = Context.Request["jdsj1"];
                        string jdsj2 = this.Context.Request["jdsj2"];

                        string dwid = Context.Request["dwid"];
                        string czyjb = Context.Request["czyjb"];
                        string xm = Context.Request["xm"];
                        string mq_xm = Context.Request["mq_xm"];

                        // Unlike gwefs, both dates are optional here, while ja, dqid_xq, czyjb and
                        // czyid are always required.
                        if (!string.IsNullOrEmpty(jdsj1)) jdsj1 = System.Convert.ToDateTime(jdsj1).ToString("yyyy-MM-dd");
                        if (!string.IsNullOrEmpty(jdsj2)) jdsj2 = System.Convert.ToDateTime(jdsj2).AddDays(1).ToString("yyyy-MM-dd");

                        if (string.IsNullOrEmpty(ja)) strMsg += "结案不能为空！";
                        if (string.IsNullOrEmpty(dqid_xq)) strMsg += "管辖属地不能为空！";
                        if (string.IsNullOrEmpty(czyjb)) strMsg += "操作员级别不能为空！";
                        if (string.IsNullOrEmpty(czyid)) strMsg += "当前操作员身份不能为空！";
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            // The base filter is on the risk record's zt, since this branch does
                            // not join each follow-up row directly.
                            _builder.Append(" and gweza.zt=0 ");
                            if (ja == "已结案")
                            {
                                _builder.Append(" and gweza.ja = 1");
                            }
                            if (ja == "未结案")
                            {
                                _builder.Append(" and gweza.ja = 0");
                            }
                            if (!string.IsNullOrEmpty(gwys))
                            {
                                _builder.Append(" and gweza.gwezaid in (select gwezaid from " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_gwys where zt=0 and gwys=''" + Et_sqlcondvalue(gwys) + "'')");
                            }
                            if (!string.IsNullOrEmpty(gwelb))
                            {
                                _builder.Append(" and gweza.gwlb=''" + Et_sqlcondvalue(gwelb) + "''");
                            }
                            if (!string.IsNullOrEmpty(jdsj1))
                            {
                                _builder.Append(" and gweza.jdrq>=''" + jdsj1 + "''");
                            }
                            if (!string.IsNullOrEmpty(jdsj2))
                            {

                                _builder.Append(" and gweza.jdrq<''" + jdsj2 + "''");
                            }
                            // The region prefix matches either the child's gsd_dqid or the
                            // household address hkdz_dqid, so a child tied to the region by either
                            // field is listed.
                            _builder.Append(" and (xse.gsd_dqid like ''" + Et_sqlcondvalue(dqid_xq) + "%'' or xse.hkdz_dqid like ''" + Et_sqlcondvalue(dqid_xq) + "%'')");
                            if (!string.IsNullOrEmpty(xm))
                            { _builder.Append(" and xse.xm like ''" + Et_sqlcondvalue(xm) + "%''"); }
                            if (!string.IsNullOrEmpty(mq_xm))
                            { _builder.Append(" and xse.mq_xm like ''" + Et_sqlcondvalue(mq_xm) + "%''"); }
                            selectfileds = " xse.etid,xse.xm,xse.xb,CONVERT(varchar(10), xse.csrq,23) as csrq,xse.gsdwmc,gweza.gwezaid,CONVERT(varchar(10), gweza.jdrq,23) as jdrq,gweza.sznl,gweza.jddwmc,gweza.jdys,gweza.ja," +
                                          DbHelper._DataBaseEtbj + ".dbo.etbj_getgwys(gweza.gwezaid) as gwys";
                            // sfcs counts the non-deleted follow-ups of the record, and sfsj comes
                            // from the gwsf join added below.
                            selectfileds = selectfileds + ",convert(varchar(10), gwsf.sfrq,23) as sfsj ,(select count(*) from " +
                                          DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl where zt = 0 and gwezaid=gweza.gwezaid ) as sfcs ";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza gweza inner join " +
                                    DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse on xse.etid=gweza.etid and xse.zt=0 inner join " +
                                    DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on jbzl.etid=xse.etid and jbzl.jd=1";

                            // The derived table numbers each record's follow-ups by date, newest
                            // first, and keeps id=1, so gwsf holds at most the latest visit per
                            // gwezaid. The left join keeps records with no visit, whose sfsj is
                            // then null.
                            tables += " left join( ";
                            tables += " select* from (select ROW_NUMBER() over(partition by gwezaid order by gwezaid, rq desc)id,gwezaid,sjid as fzid,rq as sfrq,nl,cast(sfjl as varchar(200)) as czwt,zdjy as zlfa ,sfdwmc as fzyymc,sfys as fzys  from " +
                                     DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl where zt = 0  ) zafz where id = 1 ";
                            tables += " )gwsf on gwsf.gwezaid = gweza.gwezaid ";//获取访视单位及研究员并排序取第一个数据

                            strsortname = "gweza.gwezaid";
                            strsortorder = "gweza.jdrq";
                            order = "desc";
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());
                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            _ds.Dispose();
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                // Lists temperament assessments for one child when etid is given. Otherwise it
                // lists rows whose appid matches the caller or whose etid equals userid.
                if (ywlb == "etqzcp")
                {
                    //获取儿童气质测评信息
                    try
                    {
                        // stoken is only checked for presence; its value does not enter the query.
                        string etid = Context.Request["etid"];
                        string stoken = this.Context.Request["stoken"];
                        if (string.IsNullOrEmpty(appid)) strMsg += "App身份不能为空；";
                        if (string.IsNullOrEmpty(stoken)) strMsg += "用户登录令牌不能为空！";
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            string cond = string.Empty;
                            _builder.Append(" and zt=0 ");
                            if (!string.IsNullOrEmpty(etid)) _builder.Append(" and etid=''" + Et_sqlcondvalue(etid) + "''");
                            else
                            {
                                // isnull maps a null appid to an empty string before the
                                // comparison. With userid empty, the condition reduces to the
                                // appid match alone.
                                cond = "(isnull(appid,'''')=''" + Et_sqlcondvalue(appid) + "'' ";
                                if (!string.IsNullOrEmpty(userid)) cond += " or etid=''" + Et_sqlcondvalue(userid) + "'' ";
                                cond += ")";
                                
                                _builder.Append(" and " + cond);
                            }

                            // A missing qzlx is returned as the pending label 待评价 instead of null.
                            selectfileds = " pcid,etid,rq,sznl,isnull(qzlx,''待评价'') as qzlx,pcdw,pcys,yyrq";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_etzqfz_rgcy_qzlb ";


                            strsortname = "pcid";
                            strsortorder = "rq";
                            order = "desc";
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());

                            _ds.Dispose();
                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                // Learning-disorder assessments use the same child-or-app ownership filter as
                // etqzcp. The three pd_ flags are turned into 是 or 否 text in SQL.
                if (ywlb == "etxxza")
                {
                    //获取儿童学习障碍测评信息
                    try
                    {
                        string etid = Context.Request["etid"];
                        string stoken = this.Context.Request["stoken"];
                        if (string.IsNullOrEmpty(stoken)) strMsg += "用户登录令牌不能为空！";
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            string cond = string.Empty;
                            _builder.Append(" and zt=0 ");
                            if (!string.IsNullOrEmpty(etid)) _builder.Append(" and etid=''" + Et_sqlcondvalue(etid) + "''");
                            else
                            {
                                cond = "(isnull(appid,'''')=''" + Et_sqlcondvalue(appid) + "'' ";
                                if (!string.IsNullOrEmpty(userid)) cond += " or etid=''" + Et_sqlcondvalue(userid) + "'' ";
                                cond += ")";
                                _builder.Append(" and " + cond);
                            }

                            selectfileds = " pcid,etid,rq,sznl,csr,csr_gx,case when pd_yyza=1 then ''是'' else ''否'' end as yyza,case when pd_fyyza=1 then ''是'' else ''否'' end as fyyza,case when pd_xxza =1 then ''是'' else ''否'' end as xxza ";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_etzqfz_xxza ";


                            strsortname = "pcid";
                            // The sort column text is etid followed by rq, in the descending order
                            // given.
                            strsortorder = "etid,rq";
                            order = "desc";
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());

                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            _ds.Dispose();
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                // Kindergarten search requires a name or a region. The name is a substring match
                // and the region a prefix match, and only rows with zt=0 and ty=0 are listed, in
                // ascending order.
                if (ywlb == "yeycx")
                {//幼儿园检索
                    try
                    {
                        string stoken = this.Context.Request["stoken"];
                        string yeymc = Context.Request["yeymc"];
                        string dqid = Context.Request["dqid"];
                        if (string.IsNullOrEmpty(stoken)) strMsg += "用户登录令牌不能为空！";
                        if (string.IsNullOrEmpty(dqid) && string.IsNullOrEmpty(yeymc)) strMsg += "幼儿园名称和幼儿园属地不能同时为空！";

                        if (string.IsNullOrEmpty(strMsg))
                        {
                            _builder.Append(" and zt=0 and ty=0 ");
                            if (!string.IsNullOrEmpty(yeymc)) _builder.Append(" and mc like ''%" + Et_sqlcondvalue(yeymc) + "%''");
                            if (!string.IsNullOrEmpty(dqid)) _builder.Append(" and gsd_dqid like ''" + Et_sqlcondvalue(dqid) + "%'' ");
                            selectfileds = "yeyid,bm,mc,lxdh,xz,gsd_dqid,gsd_dqfhmc ";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_jtet_yey ";

                            strsortname = "yeyid";
                            strsortorder = " bm,gsd_dqid";
                            order = "asc";
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());

                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            _ds.Dispose();
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        strMsg += ex.Message;
                    }
                }
                // Growth assessments. The inner join to the app user table supplies the assessor
                // name cpr and drops any row whose userid has no matching user.
                if (ywlb == "fyzc")
                {//体格发育评价
                    try
                    {
                        string stoken = this.Context.Request["stoken"];
                        string etid = this.Context.Request["etid"];
                        if (string.IsNullOrEmpty(stoken)) strMsg += "用户登录令牌不能为空！";
                        if (string.IsNullOrEmpty(strMsg))
                        {
                            _builder.Append(" and fyzc.zt=0  ");
                            string cond = string.Empty;
                            // When etid is given, cond stays empty, so the Append below adds
                            // nothing. Otherwise rows must match the caller's appid or, when
                            // userid is present, the assessment's userid.
                            if (!string.IsNullOrEmpty(etid)) _builder.Append(" and etid=''" + Et_sqlcondvalue(etid) + "''");
                            else
                            {
                                cond = " and (isnull(appid,'''')=''" + Et_sqlcondvalue(appid) + "''";
                                if (!string.IsNullOrEmpty(userid)) cond = cond + " or isnull(fyzc.userid,'''')=''" + Et_sqlcondvalue(userid) + "''";
                                cond += ")";
                                
                            }
                            _builder.Append(cond);

                            selectfileds = "tjid,etid,fyzc.userid,fyzc.xb,convert(varchar(10), pjrq,23) as pjrq,yl,sznl,sg,tz,pjff1,sg_lcpj6,tz_lcpj6,sgtz_lcpj6,tgfypj,pjff2,sg_lcpj6_2,tz_lcpj6_2,sgtz_lcpj6_2,tgfypj_2,appuser.xm as cpr ";
                            tables = " " + DbHelper._DataBaseEtbj + ".dbo.sj_etjk_fyzc fyzc inner join "+ DbHelper._DataBaseDm + ".dbo.dm_app_user appuser on fyzc.userid=appuser.userid ";

                            strsortname = "tjid";
                            strsortorder = " pjrq";
                            order = "desc";
                            DataSet _ds = JImportData.JGetDataSet(strsortname, tables, selectfileds, _index, _eindex, strsortorder, order, _builder.ToString());
                            _json.Append(JGeneral.JString.DataSetToAppList(_ds, _index, _eindex, _size));
                            _ds.Dispose();
                            strCode = "200";
                            strMsg = "数据获取成功";
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch replaces strMsg rather than appending to it, so only the
                        // exception text is returned.
                        strMsg = ex.Message;
                    }
                }
            }
            // A trailing comma is trimmed from _json before wrapping. When no branch succeeded,
            // strMsg carries the collected messages and strCode keeps whatever value it already
            // held.
            return JGeneral.JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        /// <summary>
        /// 返回根据关键字返回业务表单记录
        /// </summary>
        /// <returns>返回根据关键字返回业务表单记录</returns>
        public string Et_ywsj_getoneformx()
        {
            string ywlb = string.Empty;
            string userid = string.Empty;
            string sjid = string.Empty;
            string stoken = string.Empty;
            string json = string.Empty;
            strMsg = string.Empty;
            ywlb = Context.Request["ywlb"];
            sjid = Context.Request["sjid"];
            userid = Context.Request["userid"];
            stoken = Context.Request["stoken"];
            // Missing values add messages but do not stop the lookup. Et_ywsj_getonemodel still
            // runs, and its branches may replace or append to strMsg.
            if (string.IsNullOrEmpty(ywlb)) strMsg += "当前业务类别不能为空！";
            if (string.IsNullOrEmpty(sjid)) strMsg += "唯一确定当前数据记录的主键不能为空！";
            if (string.IsNullOrEmpty(userid)) strMsg += "移动应用身份不能为空！";

            // ywlb picks the branch and sjid is the key of the record in that category.
            json = Et_ywsj_getonemodel(ywlb, sjid);
            // The result is wrapped with CallBackCode, not with the AppCallBackCode used by the
            // list method.
            return JGeneral.JString.CallBackCode(strCode, strMsg, "data", json);
        }
        /// <summary>
        /// 根据业务类别及业务数据记录编码，返回指定记录的属性集合表
        /// </summary>
        /// <param name="_ywlb">当前业务类别</param>
        /// <param name="_ywsjid">当前业务数据记录编码</param>
        /// <returns>根据业务类别及业务数据记录编码，返回指定记录的属性集合表</returns>
        private string Et_ywsj_getonemodel(string _ywlb, string _ywsjid)
        {
            string json = string.Empty;
            // Each category is a separate if. An unknown _ywlb returns an empty string and leaves
            // strCode and strMsg unchanged.
            if (_ywlb == "gweza_sfjl")
            {//获取高危儿随访数据记录表单信息
                try
                {
                    // sjid is escaped with Et_sqlvalue, which only doubles quotes, because this
                    // statement is run directly rather than passed as a paging condition.
                    string sql = "select sjid,gwezaid,CONVERT(varchar(10),rq,23) as rq,nl,sznl,sffs,tz,tz_lcpj6,sc,sc_lcpj6,sgtz_lcpj6,sfjl,zhg,zhg_qt,jbzd,zdjy,CONVERT(varchar(10),yyrq,23) as yyrq,yyrq_xingq,yyys,sfdwmc,sfys,sfdwid,dwid,xss,xss_pj,sjmc from "
                               + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_sfjl where sjid='" + Et_sqlvalue(_ywsjid) + "' ";
                    DataTable _dt = DbHelper.Query(sql).Tables[0];
                    _dt.Dispose();
                    // When no row matches, json stays empty and this branch sets neither strCode
                    // nor strMsg.
                    if (_dt.Rows.Count > 0)
                    {
                        JObject _jobj = new JObject();
                        JArray _jarr = new JArray();
                        // Risk factors are looked up by the gwezaid of the follow-up that was
                        // found, not by the requested sjid, and are ordered by xh.
                        DataTable _dtgwys = DbHelper.Query("select sjid,gwezaid,yslb,gwys,gwys_mx,CONVERT(varchar(10),fxsj,23) as fxsj,fxdwmc,fxys,ly,ja,CONVERT(varchar(10),jarq,23) as jarq,jayy,jadwmc,jays,zhg from " +
                                                            DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_gwys where zt=0 and  gwezaid='" + Et_sqlvalue(_dt.Rows[0]["gwezaid"].ToString()) + "' order by xh ").Tables[0];
                        _jarr = JArray.Parse(JsonHelper.SerializeObject(_dtgwys));
                        _dtgwys.Dispose();
                        // The DataTableToJson output is parsed as a JSON object. It is then nested
                        // under gweza_sfjl beside the risk-factor array under gweza_gwys.
                        _jobj = JObject.Parse(JGeneral.JString.DataTableToJson(_dt));
                        JObject _jown = new JObject();
                        _jown.Add("gweza_sfjl", _jobj);
                        _jown.Add("gweza_gwys", _jarr);
                        strCode = "200";
                        strMsg = "数据获取成功";
                        json = JsonHelper.SerializeObject(_jown);
                    }
                }
                catch (Exception ex) { strMsg = ex.Message; };
            }
            if (_ywlb == "gweza")
            {//获取高危儿检测信息表单信息
                try
                {
                    // Clears the shared _json buffer before this branch runs.
                    _json.Clear();
                    string sql = " select gwezaid,etid,ly,CONVERT(varchar(10),jdrq,23) as jdrq,nl,sznl,zdpd,gwlb,jddwmc,jdys,zhg,zg,CONVERT(varchar(10),zgrq,23) as zgrq,zgdwmc,zgyy,ja,CONVERT(varchar(10),jarq,23) as jarq,jadwmc,jays,jayy,clcs from "
                               + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza where gwezaid='" + Et_sqlvalue(_ywsjid) + "' ";
                    DataTable _dt = DbHelper.Query(sql).Tables[0];
                    _dt.Dispose();
                    if (_dt.Rows.Count > 0)
                    {
                        JObject _jobj = new JObject();
                        JArray _jarr = new JArray();
                        DataTable _dtgwys = DbHelper.Query("select sjid,xh,gwezaid,yslb,gwys,gwys_mx,CONVERT(varchar(10),fxsj,23) as fxsj,fxdwmc,fxys,ly,ja,CONVERT(varchar(10),jarq,23) as jarq,jayy,jadwmc,jays,zhg from " +
                                                           DbHelper._DataBaseEtbj + ".dbo.sj_etbj_gweza_gwys where zt=0 and gwezaid='" + Et_sqlvalue(_ywsjid) + "' order by xh").Tables[0];
                        _dtgwys.Dispose();
                        _jobj = JObject.Parse(JGeneral.JString.DataTableToJson(_dt));
                        _jarr = JArray.Parse(JsonHelper.SerializeObject(_dtgwys));
                        JObject _jown = new JObject();
                        _jown.Add("gweza", _jobj);
                        _jown.Add("gweza_gwys", _jarr);
                        // strMsg is appended to, so any messages the caller already set stay in
                        // front of the success or not-found text. strCode becomes 200 in both
                        // cases.
                        strMsg += "数据获取成功";
                        json = JsonHelper.SerializeObject(_jown);
                    }
                    else strMsg += "没有找到对应的高危儿档案数据！";
                    strCode = "200";
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }
            if (_ywlb == "etqzcp")
            {//气质测评数据
                string pjbg = string.Empty;
                string userjbjt = string.Empty;
                // GetModel loads the assessment by the given id. A null result makes the reply a
                // plain message string instead of JSON, still with strCode 200.
                db.sj_etzqfz_rgcy_qzlb _model = dbll.bSjetzqfzrgcyqzlb.GetModel(_ywsjid);
                if (_model != null)
                {
                    // The report is built by concatenating JSON text, with the model values
                    // inserted as they are.
                    pjbg = "{\"说明\":\"本报告只反应受测者本次测试情况与结果\","
                                + "\"pcsj\":\"" + _model.rq.ToShortDateString() + "\","
                                + "\"pcdw\":\"" + _model.pcdw + "\","
                                + "\"pcys\":\"" + _model.pcys + "\"";
                    // App or pad submissions whose pcdw contains the pending label return only a
                    // pending qzlx, without dimension results. The ?? operator lets a null pcdw
                    // count as not pending.
                    if ((_model.cply == "app" || _model.cply == "pad")
                        && (_model.pcdw ?? string.Empty).Contains("待评价"))
                        pjbg = pjbg + ",\"qzlx\":\"待评价\"}";
                    else
                    {//加入测评指导建议分析值
                        // The nine dimension results v1_jl to v9_jl and the type qzlx come first.
                        // Guidance text from Getjudgereport, called with the child's sex and the
                        // model, closes the object.
                        pjbg = pjbg + ",\"活动水平\":\"" + _model.v1_jl + "\"";
                        pjbg = pjbg + ",\"节律性\":\"" + _model.v2_jl + "\"";
                        pjbg = pjbg + ",\"趋避性\":\"" + _model.v3_jl + "\"";
                        pjbg = pjbg + ",\"适应性\":\"" + _model.v4_jl + "\"";
                        pjbg = pjbg + ",\"反应强度\":\"" + _model.v5_jl + "\"";
                        pjbg = pjbg + ",\"气质本质\":\"" + _model.v6_jl + "\"";
                        pjbg = pjbg + ",\"持久性\":\"" + _model.v7_jl + "\"";
                        pjbg = pjbg + ",\"注意分散\":\"" + _model.v8_jl + "\"";
                        pjbg = pjbg + ",\"反应阀\":\"" + _model.v9_jl + "\"";
                        pjbg = pjbg + ",\"qzlx\":\"" + _model.qzlx + "\"";
                        pjbg = pjbg + ",\"建议与指导\":\"" + Etcommfunc.Et_zqcp_qzcp.Getjudgereport(DbHelper._DataBaseEtbj, _model.xb, true, _model) + "\"}";
                    }
                }
                else pjbg = "没有找到对应的气质测评记录；";
                strCode = "200";
                json = pjbg;
            }
            if (_ywlb == "etxxza")
            {//学习障碍测评数据
                string pjbg = string.Empty;
                db.sj_etzqfz_xxza _model = dbll.bSjetzqfzxxza.GetModel(_ywsjid);
                if (_model != null)
                {
                    pjbg = "{\"说明\":\"1、适用年龄范围：5-15岁儿童；2、本报告只反应受测者本次测试情况与结果\"," +
                                    "\"pcsj\":\"" + _model.rq.ToShortDateString() + "\"," +
                                    "\"pcdw\":\"" + _model.pcdwmc + "\"," +
                                    "\"pcys\":\"" + _model.pcys + "\"";
                    // The same pending rule as the temperament report, but tested on pcdwmc.
                    if ((_model.cply == "app" || _model.cply == "pad")
                        && _model.pcdwmc.Contains("待评价"))
                    { pjbg += ",\"可疑学习障碍\":\"待评价\"}"; }
                    else//加入测评指导建议分析值
                    {
                        pjbg = pjbg + ",\"可疑语言性障碍\":\"";
                        if (_model.pd_yyza) pjbg = pjbg + "是"; else pjbg = pjbg + "否";
                        pjbg = pjbg + "\",\"可疑非语言性障碍\":\"";
                        if (_model.pd_fyyza) pjbg = pjbg + "是"; else pjbg = pjbg + "否";
                        pjbg = pjbg + "\",\"可疑学习障碍\":\"";
                        if (_model.pd_xxza) pjbg = pjbg + "是"; else pjbg = pjbg + "否";
                        pjbg = pjbg + "\"";
                        // Pairs each lb=1 item a with its lb=2 entries b through b.xmid_f. zf is
                        // five points per entry, so an item with 4 entries has a total of 20.
                        DataTable _dt = DbHelper.Query("select a.xmid,CAST(a.xmid as int) as xh ,a.mc,COUNT(b.xmid)*5 as zf from " +
                                                   DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_xxza a," + DbHelper._DataBaseEtbj + ".dbo.dm_etzqfz_xxza b " +
                                                  " where a.xmid=b.xmid_f and a.lb=1 and b.lb=2 group by a.xmid,a.mc order by a.xmid").Tables[0];
                        _dt.Dispose();
                        string xh = string.Empty;
                        string arrpjxm = string.Empty;
                        foreach (DataRow _row in _dt.Rows)
                        {
                            // xh comes from CAST(xmid as int), so an xmid of '03' gives xh 3, and
                            // the score is fetched through pub_function.GetObjectProperty under
                            // the name jf_w3.
                            xh = _row["xh"].ToString();
                            arrpjxm = arrpjxm + "{\"项目\":\"" + _row["mc"].ToString()
                                               + "\",\"总分\":\"" + _row["zf"].ToString()
                                               + "\",\"得分\":\"" + pub_function.GetObjectProperty(_model, "jf_w" + xh).ToString() + "\"}"
                                               + ",";
                        }
                        // Every item object is followed by a comma, so the last one is trimmed
                        // before the array is closed. When there are no items, dfqk is an empty
                        // array.
                        pjbg = pjbg + ",\"dfqk\":[" + arrpjxm.TrimEnd(',') + "]}";
                    }
                }
                else pjbg = "没有找到对应的学习障碍测评记录；";
                strCode = "200";
                json = pjbg;
            }
            // json is assigned first from the serialised model and then from the query result, so
            // the query result is what gets returned. sxw 'am' becomes 上午 and any other value 下午.
            // strCode is not set in this branch.
            if (_ywlb == "jcyy")
            {//基层医院获取相关数据
                db.sj_ty_jcyy _model = dbll.bSjtyjcyy.GetModel(_ywsjid);
                json = JGeneral.JsonHelper.SerializeObject(_model);

                string sql = "select sjid,ywlb,yymc,convert(varchar(10), yyfwrq,23) as yyfwrq,case when sxw='am' then '上午' else '下午' end as yyfwsj,yyh,yysj from " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_jcyy where sjid='" + Et_sqlvalue(_ywsjid) + "'";
                DataTable _dtjcyy = DbHelper.Query(sql).Tables[0];
                json = JGeneral.JString.DataTableToJson(_dtjcyy);
                _dtjcyy.Dispose();
            }
            // Trims a trailing comma from whatever text the matching branch produced.
            return json.TrimEnd(',');
        }

        /// <summary>
        /// 转义嵌入分页查询条件中的文本值
        /// </summary>
        private static string Et_sqlcondvalue(string value)
        {
            // Condition fragments delimit values with doubled quotes, so a quote inside a value is
            // quadrupled to keep the same escaping depth: a'b becomes a''''b. A null value stays
            // null and then adds nothing when concatenated.
            return value == null ? null : value.Replace("'", "''''");
        }

        /// <summary>
        /// 转义嵌入SQL语句中的文本值
        /// </summary>
        private static string Et_sqlvalue(string value)
        {
            // Doubles quotes for values placed in directly executed single-quoted SQL literals:
            // a'b becomes a''b. A null value passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}

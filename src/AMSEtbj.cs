/*
 * Answers a mobile app's requests for record data. Each public method reads its parameters from
 * the stored HttpContext request and builds SQL text, passing values through SqlText. It runs that
 * SQL through DbHelper and turns the result tables into JSON, which JString.AppCallBackCode wraps
 * with a status code and a message. The fields strCode, strMsg and _json hold each call's output
 * state: several methods append to strMsg and _json and never clear them, so every call should run
 * on a fresh instance. Several list methods share one grouping step, which turns each result table
 * into a JSON object holding a row count, a combined yqr flag and the rows as children.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;
using System.Web;
using JDBGeneral;
using JGeneral;
using db;
using System.Web.Script.Serialization;
using dbll;

namespace AppMobile
{
    public partial class AMSEtbj
    {
        private Thread _tsThread;

        #region 返回json的结果
        /// <summary>
        /// Builds a result envelope from resultKind and resultMsg, and places data according to
        /// zlx. With 1, data is inserted as a raw JSON value, and empty data becomes an empty
        /// object {}. With 2, data is wrapped in an array, so data {"a":1} gives
        /// resultData:[{"a":1}]. With any other value, data is put verbatim between quotes as a
        /// string.
        /// </summary>
        private string getResult(string data, byte zlx)
        {
            if (zlx == 1)
            {
                if (string.IsNullOrEmpty(data))
                    return "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":{" + data + "}}";
                else
                    return "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":" + data + "}";
            }
            else if (zlx == 2)
                return "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":[" + data + "]}";
            else
                return "{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + resultMsg + "\",\"resultData\":\"" + data + "\"}";
        }
        #endregion

        loginCzy Czy = new loginCzy();
        HttpContext Context = null;
        /// <summary>
        /// Status code that stays in the response unless a method reaches its success branch; an
        /// exception or a failed validation leaves it at this starting value.
        /// </summary>
        string strCode = "300";
        /// <summary>
        /// Collects validation and error text; several methods append with += and go on to query
        /// only while it is still empty, so a message left by an earlier call on the same instance
        /// blocks the next one.
        /// </summary>
        string strMsg = string.Empty;
        /// <summary>
        /// Shared JSON output buffer that the data methods append to; the final text is trimmed of
        /// trailing commas before it is returned.
        /// </summary>
        System.Text.StringBuilder _json = new System.Text.StringBuilder();
        string _sjly = "fnbj";
        string _ywxt = "fnbj";
        string _dataBaseName = DbHelper._DataBaseFnbj;
        /// <summary>
        /// Region id read from the xzdqid app setting in the HTTP constructor, and used there as
        /// the key for the setting lookups.
        /// </summary>
        string _configDqid = string.Empty;
        bool _ts = false;
        /// <summary>
        /// Page size used by Et_getlist_mywork when the request has no size parameter.
        /// </summary>
        int _size = 15;
        /// <summary>
        /// Paging start position; Et_getlist_mywork overwrites it from the request and then shifts
        /// it to a 1-based start.
        /// </summary>
        int _index = 0;
        /// <summary>
        /// Paging end position, worked out in Et_getlist_mywork from the start position and the
        /// page size.
        /// </summary>
        int _eindex = 0;
        bool _lkts = false;
        bool _ts_hkz = false;
        bool _ts_jtzz = false;
        /// <summary>
        /// Fields that getResult writes into every envelope it builds.
        /// </summary>
        byte resultKind = 0; string resultMsg = string.Empty;

        /// <summary>
        /// Stores the request context, which every request-driven method needs because it reads
        /// parameters through Context.Request.
        /// </summary>
        public AMSEtbj(HttpContext _c)
        {
            this.Context = _c;

            // Falls back to "530100" when the setting is missing or empty, so the setting lookups
            // below always get a region key.
            _configDqid = string.IsNullOrEmpty(System.Configuration.ConfigurationSettings.AppSettings["xzdqid"]) ? "530100" : System.Configuration.ConfigurationSettings.AppSettings["xzdqid"];
            _lkts = bDmxtsz.GetBoolDqz("0204_039", _configDqid);      //是否启用两卡提示
            dm_xtsz dmXtszJyz = bDmxtsz.GetModel("0204_036", _configDqid);         //户口地是否校验
            dm_xtsz dmXtszJtzz = bDmxtsz.GetModel("0204_037", _configDqid);        //家庭住址是否校验
            // Only the exact strings "True" or "true" turn these flags on; "TRUE", "1" or any
            // other value leaves them false.
            if (dmXtszJyz.dqz == "True" || dmXtszJyz.dqz == "true") { _ts_hkz = true; }
            if (dmXtszJtzz.dqz == "True" || dmXtszJtzz.dqz == "true") { _ts_jtzz = true; }
        }

        /// <summary>
        /// Leaves Context null, so this instance can run AppCheckOperator and the static
        /// Getmydpj_kssj, but any method that reads Context.Request throws NullReferenceException.
        /// </summary>
        public AMSEtbj()
        {

        }

        /// <summary>
        /// 获取满意度调查启用时间
        /// </summary>
        /// <returns></returns>
        public static string Getmydpj_kssj(string _dwid)
        {
            // Looks up the etbj_myddc_qysj setting whose dqid equals the first six characters of
            // the unit's dqid. The if exists batch returns that setting when one is found and a
            // fixed fallback date string otherwise, so a normal run yields a value; the result is
            // null only when the query returns nothing or DBNull.
            string kssj = null;
            string sql = @"if exists (select distinct dqz from " + DbHelper._DataBaseDm + @".dbo.dm_xtsz xtsz,";
            sql = sql + DbHelper._DataBaseDm + @".dbo.dm_dwdm dwdm where (xtsz.dm='etbj_myddc_qysj') and  left(ISNULL(dwdm.dqid,''),6)=xtsz.dqid  and xtsz.dqz is not null and dwdm.dwid='" + SqlText(_dwid) + "')";
            sql = sql + @"	select distinct dqz from " + DbHelper._DataBaseDm + @".dbo.dm_xtsz xtsz,";
            sql = sql + DbHelper._DataBaseDm + @".dbo.dm_dwdm dwdm where (xtsz.dm = 'etbj_myddc_qysj') and left(ISNULL(dwdm.dqid, ''), 6)= xtsz.dqid  and xtsz.dqz is not null and dwdm.dwid='" + SqlText(_dwid) + "'";
            sql = sql + @"	else ";
            sql = sql + @"	select  '2020-01-01' as dqz";
            object obj = DbHelper.GetSingle(sql);

            // Both null and DBNull leave kssj null, and Et_getlist_mywork treats a null result as
            // a failed lookup.
            if (!(obj is System.DBNull) && obj != null)
            {
                kssj = obj.ToString();
            }
            return kssj;
        }

        #region 验证操作权限
        /// <summary> 
        /// 验证操作权限
        /// </summary> 
        public bool AppCheckOperator(string dxdm, string czdm, out string code, out string msg)
        {
            // Access code starts as "no access", so the permission query failing to return rows
            // leaves this code in place while flag stays false.
            msg = string.Empty;
            code = JString._noaccess;           //noaccess表示无权访问
            StringBuilder strSql = new StringBuilder();
            bool flag = false;

            // The operator id comes from the Czy field and not from the request, so the check
            // depends on what loginCzy holds after construction.
            string czyid = Czy.czyid;

            // Checks run in a fixed order: login, then object code, then operation code, then
            // whether the operation exists, then the database permission. The first failing check
            // sets the message and code, and the later checks are skipped.
            if (string.IsNullOrEmpty(czyid))
            {
                msg = "登录信息已丢失！";
                flag = false;
                code = JString._outline;
            }
            else if (string.IsNullOrEmpty(dxdm))
            {
                msg = "还没有指定操作对象！";
                flag = false;
                code = JString._error;
            }
            else if (string.IsNullOrEmpty(czdm))
            {
                msg = "还没有指定操作方式!";
                flag = false;
                code = JString._error;
            }
            else
            {
                var operate = OperateMode.GetOperateModeForCzfs(czdm);
                // GetOperateModeForCzfs returns 0 for an unknown operation code, and the stored
                // procedure is not called in that case.
                if (operate == 0)
                {
                    msg = "指定的操作方式<" + czdm + ">不存在";
                    flag = false;
                    code = JString._error;
                }
                else
                {
                    // The permission procedure grants access by returning at least one row; the
                    // number of rows and their contents are not read.
                    string txt = "exec " + DbHelper._DataBaseDm + ".dbo.xtgl_qxgl_czyqx @czyid='" + SqlText(czyid) + "',@dxdm='" + SqlText(dxdm) + "',@czdm='" + SqlText(czdm) + "'";
                    DataTable dt = DbHelper.Query(txt).Tables[0];
                    if (dt.Rows.Count < 1)
                    {
                        flag = false;
                        msg = "无权进行操作!";
                    }
                    else
                    {
                        flag = true;
                        msg = "操作允许";
                        code = JString._hvaccess;
                    }
                    dt.Dispose();
                }
            }
            return flag;
        }
        #endregion

        #region 根据档案号，获取档案信息
        /// <summary>
        /// Returns one record for the etid request parameter as a one-element JSON array.
        /// </summary>
        public string Et_getjcda()
        {
            StringBuilder strSql = new StringBuilder();
            StringBuilder jsonList = new StringBuilder();

            try
            {
                string etid = Context.Request["etid"];

                // Dates are formatted with CONVERT style 23 (yyyy-mm-dd). The yes/no columns come
                // back as the strings 'True' or 'False': jdgl is True when a matching jbzl row
                // exists, ja is True only when ja = 1, and gsdw is True when gsdwmc is non-empty.
                strSql.Append(@"select xse.etid,xse.xm,xse.xb,CONVERT(varchar, xse.csrq, 23) as csrq,xse.mq_xm,xse.fq_xm,kxx.kh,xse.sfz_hm,xse.hkdz_dqid,xse.hkdz_dqfhmc,xse.jtzz_dqid,xse.jtzz_dqfhmc,xse.jtzz_mx,xse.gsdwmc,jbzl.jdyy,CONVERT(varchar, jbzl.jdrq, 23) as jdrq,xse.lxdh");
                strSql.Append(@",case when ISNULL(jbzl.etid, '')= '' then 'False' else 'True' end as jdgl,case when(ISNULL(jbzl.jd, 0)) = 0 then 0 else jbzl.jd end as jd,case when ISNULL(jbzl.ja, 0)= 1 then 'True' else 'False' end as ja,jbzl.jayy ,CONVERT(varchar, jbzl.jarq, 23) as jarq,case when ISNULL(xse.gsdwmc,'')='' then 'False' else 'True' end as gsdw");
                // The left joins keep the record even when there is no active card row (zt = 0,
                // zxk = 0, klx 'xtspk') or no active jbzl row. A record with several matching card
                // rows comes back more than once, but only the first row is used.
                strSql.Append(@" from " + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse left join " + DbHelper._DataBaseEtbj + ".dbo.sj_ty_kxx kxx on xse.grid = kxx.grid and kxx.zt = 0 and kxx.zxk = 0 and(kxx.klx = 'xtspk')");
                strSql.Append(@" left join " + DbHelper._DataBaseEtbj + ".dbo.sj_etbj_jbzl jbzl on xse.etid = jbzl.etid and jbzl.zt = 0");
                strSql.Append(@" where xse.zt = 0");
                strSql.Append(@" and xse.etid = '" + SqlText(etid) + "'");

                DataTable dt = DbHelper.Query(strSql.ToString()).Tables[0];
                dt.Dispose();

                if (dt != null)
                {
                    // When no row matches, Rows[0] throws; the catch below puts the message into
                    // strMsg, strCode keeps its earlier value, and data becomes an empty array.
                    DataRow dr = dt.Rows[0];
                    jsonList.Append(JString.ModelToJson("etid", dr["etid"], "text", ""));
                    jsonList.Append(JString.ModelToJson("xm", dr["xm"], "text", ""));
                    jsonList.Append(JString.ModelToJson("xb", dr["xb"], "text", ""));
                    jsonList.Append(JString.ModelToJson("csrq", dr["csrq"], "text", ""));
                    jsonList.Append(JString.ModelToJson("mq_xm", dr["mq_xm"], "text", ""));
                    jsonList.Append(JString.ModelToJson("fq_xm", dr["fq_xm"], "text", ""));
                    jsonList.Append(JString.ModelToJson("kh", dr["kh"], "text", ""));
                    jsonList.Append(JString.ModelToJson("sfz_hm", dr["sfz_hm"], "text", ""));
                    jsonList.Append(JString.ModelToJson("hkdz_dqid", dr["hkdz_dqid"], "text", ""));
                    jsonList.Append(JString.ModelToJson("hkdz_dqfhmc", dr["hkdz_dqfhmc"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jtzz_dqid", dr["jtzz_dqid"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jtzz_dqfhmc", dr["jtzz_dqfhmc"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jtzz_mx", dr["jtzz_mx"], "text", ""));
                    jsonList.Append(JString.ModelToJson("gsdwmc", dr["gsdwmc"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jdyy", dr["jdyy"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jdrq", dr["jdrq"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jdgl", dr["jdgl"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jd", dr["jd"], "text", ""));
                    jsonList.Append(JString.ModelToJson("ja", dr["ja"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jayy", dr["jayy"], "text", ""));
                    jsonList.Append(JString.ModelToJson("jarq", dr["jarq"], "text", ""));
                    jsonList.Append(JString.ModelToJson("gsdw", dr["gsdw"], "text", ""));
                }

                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            // Trailing commas left by the appended fields are trimmed, and the field list is
            // wrapped in brackets before it goes into the envelope.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + jsonList.ToString().TrimEnd(',') + "]");
        }
        #endregion

        #region 获取该档案该类别体检列表
        /// <summary>
        /// Runs eap_jkda_lb for the etid request parameter and groups the result set by table: each
        /// non-empty table becomes one category object, and empty tables are skipped.
        /// </summary>
        public string Et_jkda_getlb()
        {
            StringBuilder jsonList = new StringBuilder();
            try
            {
                string etid = Context.Request["etid"];

                string sql = string.Empty;
                sql = "exec " + DbHelper._DataBaseEtbj + ".dbo.eap_jkda_lb '" + SqlText(etid) + "'";
                DataSet ds = DbHelper.Query(sql);
                ds.Dispose();
                // Combines the rows' yqr values into one flag per table: any "0" makes the flag 0
                // for good, and a "1" lowers it from 2 to 1 but never raises it from 0. For
                // example, rows 2, 1, 2 give 1; rows 1, 0 give 0; rows 0, 1 stay 0.
                int yqr = 2;                //体检已启用筛查 0表示都未启用 1表示部分启用 2表示都已启用
                foreach (DataTable dt in ds.Tables)
                {
                    // Reset for each table so one category's flag does not carry into the next.
                    yqr = 2;
                    if (dt.Rows.Count > 0)
                    {
                        string children = string.Empty;
                        children = JString.DataTableToJson(dt);
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row["yqr"].ToString() == "0")
                                yqr = 0;
                            else if (row["yqr"].ToString() == "1" && yqr == 2)
                                yqr = 1;
                        }
                        StringBuilder docAndChildren = new StringBuilder();
                        docAndChildren.Append("{");
                        // Category code and name come from the first row, on the assumption that
                        // every row in a table shares them; jls is the table's row count.
                        docAndChildren.Append("\"lbdm\":\"" + dt.Rows[0]["jclb"].ToString() + "\",");
                        docAndChildren.Append("\"lbmc\":\"" + dt.Rows[0]["lbmc"].ToString() + "\",");
                        docAndChildren.Append("\"jls\":\"" + dt.Rows.Count.ToString() + "\",");
                        docAndChildren.Append("\"yqr\":\"" + yqr + "\",");
                        docAndChildren.Append("\"children\":[" + children + "]},");
                        jsonList.Append(docAndChildren.ToString());
                    }
                }

                strCode = JString._ok;
                strMsg = "数据获取成功";
            } catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            
            // The comma after the last category object is trimmed before the list is wrapped in an
            // array.
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + jsonList.ToString().TrimEnd(',') + "]");
        }
        #endregion

        #region 获取该档案该类别体检死资料列表
        /// <summary>
        /// Same grouping and yqr combination as Et_jkda_getlb, but it runs eap_jkda_sjz and labels
        /// each group only by the sjz value of its first row.
        /// </summary>
        public string Et_jkda_getsjz()
        {
            StringBuilder jsonList = new StringBuilder();
            try
            {
                string etid = Context.Request["etid"];

                string sql = string.Empty;
                sql = "exec " + DbHelper._DataBaseEtbj + ".dbo.eap_jkda_sjz '" + SqlText(etid) + "'";
                DataSet ds = DbHelper.Query(sql);
                ds.Dispose();
                int yqr = 2;                //体检已启用筛查 0表示都未启用 1表示部分启用 2表示都已启用
                foreach (DataTable dt in ds.Tables)
                {
                    yqr = 2;
                    if (dt.Rows.Count > 0)
                    {
                        string children = string.Empty;
                        children = JString.DataTableToJson(dt);
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row["yqr"].ToString() == "0")
                                yqr = 0;
                            else if (row["yqr"].ToString() == "1" && yqr == 2)
                                yqr = 1;
                        }
                        StringBuilder docAndChildren = new StringBuilder();
                        docAndChildren.Append("{");
                        docAndChildren.Append("\"sjz\":\"" + dt.Rows[0]["sjz"].ToString() + "\",");
                        docAndChildren.Append("\"jls\":\"" + dt.Rows.Count.ToString() + "\",");
                        docAndChildren.Append("\"yqr\":\"" + yqr + "\",");
                        docAndChildren.Append("\"children\":[" + children + "]},");
                        jsonList.Append(docAndChildren.ToString());
                    }
                }

                strCode = JString._ok;
                strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
                // Unlike the sibling methods, the exception is rethrown after the message is
                // recorded, so a failure reaches the caller as an exception and no JSON envelope
                // is returned.
                throw;
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + jsonList.ToString().TrimEnd(',') + "]");
        }
        #endregion

        #region 获取返调下拉框
        /// <summary>
        /// Runs eap_jkda_fyqxt for the etid request parameter and expects at least five tables: 0
        /// holds sg, 1 holds tz, 2 holds sgtz, 3 holds tw and 4 holds lctj. It fills missing values
        /// in the sg, tz and tw columns by straight-line interpolation, leaves tables 2 and 4
        /// unchanged, and returns all five tables as arrays in one object.
        /// </summary>
        public string Et_jkda_fyqxt()
        {
            try
            {
                string etid = Context.Request["etid"];
                StringBuilder strSql = new StringBuilder();

                strSql.Append("exec " + DbHelper._DataBaseEtbj + ".dbo.eap_jkda_fyqxt '" + SqlText(etid) + "'");
                DataSet ds = DbHelper.Query(strSql.ToString());
                ds.Dispose();
                double x1 = 0d;
                double x2 = 0d;
                double xspace = 0d;
                // Counts the null rows in a gap plus the known row that ends it, which is the
                // number of equal steps between the two known values.
                int xNull = 0;     //缺失天数
                int i = 0;
                DataTable sg = ds.Tables[0];
                // For each null at row j, the inner loop scans forward to the first non-null row
                // i. A gap that starts at row 0 or runs to the end of the table has no value on
                // one side and stays DBNull.
                for (int j = 0; j < sg.Rows.Count; j++)
                {
                    if (sg.Rows[j]["sg"] is System.DBNull)
                    {
                        i = j;
                        xNull = 0;
                        for (; i < sg.Rows.Count; i++)
                        {
                            xNull++;
                            if (!(sg.Rows[i]["sg"] is System.DBNull))
                                break;
                        }

                        // Interpolates only when there is a known value before the gap (j > 0) and
                        // a known value after it (i inside the table).
                        if (i < sg.Rows.Count && j > 0)
                        {    //说明缺失值上下都有数据且不是第1行上
                            //--增加的X轴值
                            x1 = Convert.ToDouble(sg.Rows[j - 1]["sg"]);
                            x2 = Convert.ToDouble(sg.Rows[i]["sg"]);
                            // Worked example: sg values 10, null, null, 16 give j = 1, i = 3,
                            // xNull = 3 and a step of 2.
                            xspace = (x2 - x1) / xNull;

                            //--赋值X轴值
                            for (int sgPoint = j; sgPoint < i; sgPoint++)
                            {
                                // Row k gets x1 + (k + 1 - j) * step, so in the example rows 1 and
                                // 2 become 12 and 14 and the known row 3 keeps 16.
                                sg.Rows[sgPoint]["sg"] = x1 + (sgPoint + 1 - j) * xspace;
                            }

                            // Resumes just before the known row i, so the loop's j++ moves on past
                            // the filled gap.
                            j = i - 1;  //--因为下面for中有j++,所以这里减1
                        }
                    }
                }

                //---------------------------体重--------------------------------------
                DataTable tz = ds.Tables[1];
                // Same gap filling for the tz column of table 1.
                for (int j = 0; j < tz.Rows.Count; j++)
                {
                    if (tz.Rows[j]["tz"] is System.DBNull)
                    {
                        i = j;
                        xNull = 0;
                        for (; i < tz.Rows.Count; i++)
                        {
                            xNull++;
                            if (!(tz.Rows[i]["tz"] is System.DBNull))
                                break;
                        }

                        if (i < tz.Rows.Count && j > 0)
                        {    //说明缺失值上下都有数据且不是第1行上
                            //--增加的X轴值
                            x1 = Convert.ToDouble(tz.Rows[j - 1]["tz"]);
                            x2 = Convert.ToDouble(tz.Rows[i]["tz"]);
                            xspace = (x2 - x1) / xNull;

                            //--赋值X轴值
                            for (int sgPoint = j; sgPoint < i; sgPoint++)
                            {
                                tz.Rows[sgPoint]["tz"] = x1 + (sgPoint + 1 - j) * xspace;
                            }

                            j = i - 1;  //--因为下面for中有j++,所以这里减1
                        }
                    }
                }

                //---------------------------体温--------------------------------------
                DataTable tw = ds.Tables[3];
                // Same gap filling for the tw column, which is table 3; table 2 (sgtz) is not
                // interpolated.
                for (int j = 0; j < tw.Rows.Count; j++)
                {
                    if (tw.Rows[j]["tw"] is System.DBNull)
                    {
                        i = j;
                        xNull = 0;
                        for (; i < tw.Rows.Count; i++)
                        {
                            xNull++;
                            if (!(tw.Rows[i]["tw"] is System.DBNull))
                                break;
                        }

                        if (i < tw.Rows.Count && j > 0)
                        {    //说明缺失值上下都有数据且不是第1行上
                            //--增加的X轴值
                            x1 = Convert.ToDouble(tw.Rows[j - 1]["tw"]);
                            x2 = Convert.ToDouble(tw.Rows[i]["tw"]);
                            xspace = (x2 - x1) / xNull;

                            //--赋值X轴值
                            for (int tw_point = j; tw_point < i; tw_point++)
                            {
                                tw.Rows[tw_point]["tw"] = x1 + (tw_point + 1 - j) * xspace;
                            }

                            j = i - 1;  //--因为下面for中有j++,所以这里减1
                        }
                    }
                }

                //--返回一个Json数据
                _json.AppendFormat("{{\"sg\":{0},\"tz\":{1},\"sgtz\":{2},\"tw\":{3},\"lctj\":{4}}},",
                    "[" + JString.DataTableToJson(ds.Tables[0]) + "]",
                    "[" + JString.DataTableToJson(ds.Tables[1]) + "]",
                    "[" + JString.DataTableToJson(ds.Tables[2]) + "]",
                    "[" + JString.DataTableToJson(ds.Tables[3]) + "]",
                    "[" + JString.DataTableToJson(ds.Tables[4]) + "]");
                strCode = JString._ok;
                strMsg = "数据获取成功";
            } catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            
            // The response data is a single object, not an array; if an exception happens before
            // AppendFormat, _json is empty and data is empty.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(',')); 
        }
        #endregion

        #region  获取该儿童返调筛查的具体数据
        /// <summary>
        /// Returns only table 4 of eap_jkda_fyqxt, serialized by JsonHelper, after checking that
        /// etid, userid and appid are present.
        /// </summary>
        public string getFyjclcsj()
        {
            try
            {
                string etid = Context.Request["etid"];
                string fyzc = Context.Request["fyzc"];
                string jclb = Context.Request["jclb"];
                string sjid = Context.Request["sjid"];

                string userid = Context.Request["userid"];
                string appid = Context.Request["appid"];

                if (string.IsNullOrEmpty(etid)) strMsg += "儿童身份不能为空！";
                if (string.IsNullOrEmpty(userid)) strMsg += "用户身份不能为空！";
                if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空！";

                // The query runs only when no validation message has built up, including any
                // message left on this instance by an earlier call.
                if (string.IsNullOrEmpty(strMsg))
                {
                    StringBuilder strSql = new StringBuilder();
                    //获取返调数据
                    string sql = "exec " + DbHelper._DataBaseEtbj + ".dbo.eap_jkda_fyqxt '" + SqlText(etid) + "'";
                    // The extra procedure arguments are positional: a missing or "undefined" fyzc
                    // becomes the number 0, and a missing or "undefined" jclb or sjid becomes an
                    // empty string; any other value is passed quoted.
                    if (string.IsNullOrEmpty(fyzc) || fyzc == "undefined")
                        sql += ",0";
                    else
                        sql = sql + ",'" + SqlText(fyzc) + "'";
                    if (string.IsNullOrEmpty(jclb) || jclb == "undefined")
                        sql += ",''";
                    else
                        sql = sql + ",'" + SqlText(jclb) + "'";
                    if (string.IsNullOrEmpty(sjid) || sjid == "undefined")
                        sql += ",''";
                    else
                        sql = sql + ",'" + SqlText(sjid) + "'";
                    strSql.Append(sql);
                    DataSet ds = DbHelper.Query(strSql.ToString());

                    ds.Dispose();
                    _json.Append(JsonHelper.SerializeObject(ds.Tables[4]));

                    strCode = JString._ok;
                    strMsg = "数据获取成功";
                }
            } catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(',')); 
        }
        #endregion

        #region  获取绘制标准的数据-新生儿体格发育调查
        /// <summary>
        /// Builds chart data: first the reference curves for standard bz, then, when there are any,
        /// the measured points for record etid. Both sets go into one JSON array.
        /// </summary>
        public string Et_getfybz_forchart()
        {
            string dl = Context.Request["dl"];
            string xb = Context.Request["xb"];
            string yl_max = Context.Request["yl_max"];
            string yl = Context.Request["yl"];

            string userid = Context.Request["userid"];
            string appip = Context.Request["appip"];
            string appid = Context.Request["appid"];

            string bz = Context.Request["bz"];
            string etid = Context.Request["etid"];
            string sjfw = Context.Request["sjfw"];
            string nl = Context.Request["nl"];  
            string ly = Context.Request["ly"];
            byte max_yl = 0;
            byte yl_value = 0;
            string tableName = string.Empty;
            if (string.IsNullOrEmpty(dl))
                strMsg += "标准大类不能为空！";
            if (string.IsNullOrEmpty(appip))
                strMsg += "ip地址不能为空！";
            if (string.IsNullOrEmpty(ly))
                strMsg += "来源不能为空！";
            if (string.IsNullOrEmpty(xb))
                strMsg += "性别不能为空！";
            if (string.IsNullOrEmpty(appid))
                strMsg += "appid不能为空！";
            if (string.IsNullOrEmpty(bz))
                strMsg += "标准名称不能为空！";
            if (string.IsNullOrEmpty(etid))
                strMsg += "儿童不能为空！";
            // A missing sjfw defaults to "jkbg", which selects the vw_etbj_tjzl_all view further
            // down.
            if (string.IsNullOrEmpty(sjfw))
                sjfw = "jkbg";

            // A missing yl_max defaults to 37. A value that does not parse as a byte (0-255), such
            // as "300" or "-1", adds a message and blocks the query.
            if (string.IsNullOrEmpty(yl_max))
                max_yl = 37;
            else
            {
                try
                {
                    max_yl = byte.Parse(yl_max);
                }
                catch (Exception ex)
                {
                    strMsg += "最大年龄定义不正确（0-255正整数）!";
                }
            }

            if (!string.IsNullOrEmpty(yl))
            {
                try
                {
                    yl_value = byte.Parse(yl);
                }
                catch (Exception ex)
                {
                    strMsg += "月龄定义不正确（0-255正整数）！";
                }
            }

            // Picks the standard table from bz: sg, tz and tw map to bz_et_nl plus the name (sg
            // gives bz_et_nlsg), and any other bz maps to bz_et_ plus the name. The sgtz branch
            // below names bz_et_sgtz directly.
            if (bz == "sg" || bz == "tz" || bz == "tw")
                tableName = "bz_et_nl" + bz;
            else
                tableName = "bz_et_" + bz;
            // The sgtz standard is keyed by nl rather than by month age, so it needs nl.
            if (bz == "sgtz")
                if (string.IsNullOrEmpty(nl))
                    strMsg += "身高别体重时，年龄不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string[] dlList;
                    // dl may hold several values separated by a full-width semicolon "；". Each
                    // value becomes an OR term, so "a；b" gives (dl='a' or dl='b').
                    if (dl.Contains("；"))
                        dlList = JString.SplitString(dl, "；");
                    else
                        dlList = new string[] { dl };

                    //三个bz标准名称
                    string sqlbz = " (dl='" + SqlText(dlList[0]) + "'";
                    if (dlList.Length > 1)
                    {
                        for (int i = 1; i < dlList.Length; i++)
                            sqlbz += " or dl='" + SqlText(dlList[i]) + "'";
                    }
                    // Adds the xb filter. For sgtz it then matches nl; for every other standard it
                    // keeps yl below max_yl and, when yl was given, matches that exact yl.
                    sqlbz = " where " + sqlbz + ") and xb='" + SqlText(xb) + "' ";
                    if (bz == "sgtz")
                        sqlbz += " and nl='" + SqlText(nl) + "' ";
                    else
                    {
                        sqlbz += " and yl<" + max_yl;
                        if (!string.IsNullOrEmpty(yl))
                            sqlbz += " and yl=" + yl_value;
                    }

                    // Wraps the table name in brackets and doubles any closing bracket, so the
                    // whole bz text is read as one table identifier.
                    string safeTableName = "[" + tableName.Replace("]", "]]") + "]";

                    StringBuilder strSql = new StringBuilder();

                    //----------------------标准数据对比线sql语句

                    if (bz == "sgtz")
                    {
                        // Five unioned selects turn each standard row into one row per curve
                        // (-3SD, -2SD, pjz, +2SD, +3SD), with the value in qz and the curve name
                        // in lx. The x axis is sg for sgtz and yl otherwise, and the rows are
                        // ordered by x and then by value.
                        strSql.Append(@"select xb, sg,'-3SD' as lx,et_3 as qz  from  " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz ").Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, sg,'-2SD' as lx,et_2 as qz  from  " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz ").Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, sg,'pjz' as lx,pjz as qz  from  " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz ").Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, sg,'+2SD' as lx,et2 as qz  from  " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz ").Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, sg,'+3SD' as lx,et3 as qz  from  " + DbHelper._DataBaseEtbj + ".dbo.bz_et_sgtz ").Append(sqlbz);
                        strSql.Append(@" order by   sg,qz");
                    }
                    else
                    {
                        strSql.Append(@"select xb, yl,'-3SD' as lx,et_3 as qz  from " + DbHelper._DataBaseEtbj + ".dbo." + safeTableName).Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, yl,'-2SD' as lx,et_2 as qz   from " + DbHelper._DataBaseEtbj + ".dbo." + safeTableName).Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, yl,'pjz' as lx,pjz as qz	  from " + DbHelper._DataBaseEtbj + ".dbo." + safeTableName).Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, yl,'+2SD' as lx,et2 as qz  from " + DbHelper._DataBaseEtbj + ".dbo." + safeTableName).Append(sqlbz).Append(" union ");
                        strSql.Append(@"select xb, yl,'+3SD' as lx,et3 as qz  from " + DbHelper._DataBaseEtbj + ".dbo." + safeTableName).Append(sqlbz);
                        strSql.Append(@" order by   yl,qz");
                    }
                    DataSet ds = DbHelper.Query(strSql.ToString());
                    // The standard curves go into _json first; the record's own points are
                    // appended after a comma only when that query returns rows.
                    _json.Append(JString.DataTableToJson(ds.Tables[0]));
                    ds.Dispose();

                    //----------------------登记儿童sql语句
                    strSql.Clear();
                    string nlzd = string.Empty;
                    // Maps bz to the measured column in the view: sg reads sc, tz reads tz, tw
                    // reads tw. The sgtz query below reads sc and tz directly.
                    if (bz == "sg")
                        nlzd = "sc";
                    else if (bz == "tz")
                        nlzd = "tz";
                    else if (bz == "tw")
                        nlzd = "tw";
                    string tjzlTable = string.Empty;
                    // sjfw "jkbg" reads vw_etbj_tjzl_all, and any other value reads vw_et_fyjc.
                    if (sjfw == "jkbg")
                        tjzlTable = "vw_etbj_tjzl_all";
                    else
                        tjzlTable = "vw_et_fyjc";
                    string byet = string.Empty;
                    if (bz == "sgtz")
                    {
                        // For sgtz each point uses sc as x and tz as y, keeping only rows where
                        // both are above 0 and yl is below max_yl; lx 'br' tells these points
                        // apart from the standard curves.
                        byet += "select 'xb' as xb,tjzl.sc as sg,'br' as 'lx',tjzl.tz as qz from " + DbHelper._DataBaseEtbj + ".dbo." + tjzlTable + " tjzl," + DbHelper._DataBaseEtbj + ".dbo.sj_et_xse xse  where xse.etid='" + SqlText(etid) + "' and xse.etid=tjzl.etid and yl<" + max_yl;
                        byet += " and isnull(tjzl.sc,0)>0 and isnull(tjzl.tz,0)>0 ";
                        byet += " order by yl";
                    }
                    else
                    {
                        byet += "select 'xb' as xb,yl ,'br' as lx," + nlzd + " as qz from " + DbHelper._DataBaseEtbj + ".dbo." + tjzlTable + " tjzl where etid ='" + SqlText(etid) + "' and yl<" + max_yl + " and isnull(" + nlzd + ",0)>0 order by yl";
                    }
                    strSql.Append(byet);
                    DataTable byetDt = DbHelper.Query(strSql.ToString()).Tables[0];
                    if (byetDt.Rows.Count > 0)
                        _json.Append(",").Append(JString.DataTableToJson(byetDt));
                    byetDt.Dispose();

                    // Status is "200" even when no standard rows match; only the message tells the
                    // empty case from the successful one.
                    strCode = "200";
                    if (ds.Tables[0].Rows.Count == 0)
                        strMsg += "没有满足条件标准数据";
                    else
                        strMsg += "标准数据获取成功！";
                }
                catch (Exception exp)
                {
                    strMsg += exp.Message;
                }
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }
        #endregion
        
        #region 获取随访列表总方法
        /// <summary>
        /// Runs any SQL and appends grouped category objects to the given builder, using the same
        /// table grouping and yqr rule as Et_jkda_getlb. It returns an empty string on success and
        /// the cleaned exception message on failure.
        /// </summary>
        private string Mywork_fwlb(string sql, StringBuilder _json)
        {
            try
            {
                DataSet ds = DbHelper.Query(sql);
                ds.Dispose();
                int yqr = 2;                //体检已启用筛查 0表示都未启用 1表示部分启用 2表示都已启用
                foreach (DataTable dt in ds.Tables)
                {
                    yqr = 2;
                    if (dt.Rows.Count > 0)
                    {
                        string children = string.Empty;
                        children = JString.DataTableToJson(dt);
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row["yqr"].ToString() == "0")
                                yqr = 0;
                            else if (row["yqr"].ToString() == "1" && yqr == 2)
                                yqr = 1;
                        }
                        StringBuilder docAndChildren = new StringBuilder();
                        docAndChildren.Append("{");
                        docAndChildren.Append("\"lbdm\":\"" + dt.Rows[0]["jclb"].ToString() + "\",");
                        docAndChildren.Append("\"lbmc\":\"" + dt.Rows[0]["lbmc"].ToString() + "\",");
                        docAndChildren.Append("\"jls\":\"" + dt.Rows.Count.ToString() + "\",");
                        docAndChildren.Append("\"yqr\":\"" + yqr + "\",");
                        docAndChildren.Append("\"children\":[" + children + "]},");
                        _json.Append(docAndChildren.ToString());
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return JString.ReplaceAll(ex.Message.ToString());
            }
        }
        #endregion

        #region 获取随访列表数据
        /// <summary>
        /// Returns one page of follow-up records for a unit, with each row's evaluation state. It
        /// needs czyid, dwid and userid, and it needs a survey start date from Getmydpj_kssj.
        /// </summary>
        public string Et_getlist_mywork()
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
                // Index -1 and index 0 both give the first page: with size 15 the values passed on
                // are 1 and 15. Index 15 gives 16 and 30, because _eindex = index + size and the
                // start becomes index + 1.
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

                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string dwid = Context.Request["dwid"];
                string dpj = Context.Request["dpj"];
                string fwsj1 = Context.Request["fwsj1"];
                string fwsj2 = Context.Request["fwsj2"];
                string fwry = Context.Request["fwry"];
                string fwlb = Context.Request["fwlb"];

                string userid = Context.Request["userid"];
                string appip = Context.Request["appip"];

                if (string.IsNullOrEmpty(czyid)) strMsg += "操作员身份不能为空！";
                if (string.IsNullOrEmpty(dwid)) strMsg += "单位身份不能为空！";
                if (string.IsNullOrEmpty(userid)) strMsg += "用户身份不能为空！";

                if (string.IsNullOrEmpty(strMsg))
                {
                    string mydpj_kssj = Getmydpj_kssj(dwid);
                    if (!string.IsNullOrEmpty(mydpj_kssj))
                    {
                        StringBuilder strSqlWhere = new StringBuilder();
                        // The range starts at fwsj1 and ends before the day after fwsj2, so the
                        // whole of fwsj2's day is included. A missing or unparsable fwsj2 throws
                        // here, and the catch puts that message into strMsg.
                        strSqlWhere.Append(" and fwsj.jcsj>=''" + SqlText(SqlText(fwsj1)) + "'' and fwsj.jcsj<''" + Convert.ToDateTime(fwsj2).AddDays(1).ToString("yyyy-MM-dd") + "''");
                        strSqlWhere.Append(" and fwsj.jcdwid=''" + SqlText(SqlText(dwid)) + "''");
                        // fwlb "all" turns off the category filter; any other value must match
                        // jclb.
                        if (fwlb != "all")
                            strSqlWhere.Append(" and fwsj.jclb=''" + SqlText(SqlText(fwlb)) + "''");
                        // dpj "dpj" keeps records on or after the survey start date that have no
                        // evaluation, "ypj" keeps records that have one, and any other value
                        // applies no filter.
                        if (dpj == "dpj")
                            strSqlWhere.Append(" and fwsj.jcsj>=''" + mydpj_kssj + "'' and myddc.dybid is null");
                        else if (dpj == "ypj")
                            strSqlWhere.Append(" and myddc.dybid is not null ");

                        // fwry "0" keeps records whose jcys equals czyxm, "1" repeats the unit
                        // filter, and any other value adds nothing.
                        if (fwry == "0")
                            strSqlWhere.Append(" and fwsj.jcys=''" + SqlText(SqlText(czyxm)) + "''");
                        else if (fwry == "1")
                            strSqlWhere.Append(" and fwsj.jcdwid=''" + SqlText(SqlText(dwid)) + "''");

                        // yqr is 2 for records dated before the survey start, 0 for later records
                        // with no evaluation and 1 for later records that have one, cast to
                        // tinyint for the client.
                        string fields = " fwsj.* , myddc.pf,myddc.pj,cast(case when fwsj.jcsj < ''" + mydpj_kssj + "'' then 2 else case  when myddc.dybid is null then 0 else 1 end end as tinyint) as yqr,CONVERT(varchar(50), qrsj, 23) as qrsj,qr_xm ";
                        // The left join keeps records that have no matching evaluation row (qxqr =
                        // 0), so their myddc columns come back null and yqr works them out from
                        // that.
                        string joinTable = " " + DbHelper._DataBaseEtbj + ".dbo.vw_et_jkda_sjz fwsj left join " + DbHelper._DataBaseEtbj + ".dbo.sj_et_myddc myddc on  myddc.dyb = fwsj.dyb and fwsj.sjid = myddc.dybid and myddc.qxqr = 0 ";
                        // The page is keyed by fwsj.sjid and sorted by jcsj, newest first, within
                        // the start and end values computed above.
                        DataSet tsjgresult = JImportData.JGetDataSet("fwsj.sjid", joinTable, fields, _index, _eindex, "jcsj", "desc", strSqlWhere.ToString());
                        _json.Append(JString.DataSetToAppList(tsjgresult, _index, _eindex, _size));

                        strCode = "200";
                        strMsg = "数据获取成功!";
                    }
                    else
                    {
                        strMsg = "获取满意度调查启用时间失败！";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(',')); 
        }
        #endregion

    }
}

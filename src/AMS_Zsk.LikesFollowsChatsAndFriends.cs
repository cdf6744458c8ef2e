/*
 * Handles the mobile app's social actions: likes, comments, follows, chat history, user search and
 * friend requests. Each public method reads its inputs from the current HTTP request, gathers
 * validation messages in strMsg, and does database work only while strMsg stays empty. It builds
 * T-SQL by concatenating values passed through EscapeSqlText and runs it through DbHelper,
 * JImportData or the dbll layer. The write methods (setZan, setPl, setGz) run one statement and
 * then read the affected rows back so the reply carries the new state. The list methods share a
 * paging block that turns the client's index and size into the _index/_eindex window passed to
 * JImportData.JGetDataSet. strCode, strMsg, _json and the paging members are class members these
 * methods write to before the JSON envelope is returned.
 */
using JDBGeneral;
using JGeneral;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles every single quote so a value can sit inside a '...' SQL literal: O'Neil
            // becomes O''Neil. Null stays null, and C# concatenation turns a null into an empty
            // string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 设置赞
        /// </summary>
        /// <returns></returns>
        public string setZan()
        {

            //****获取参数开头
            string userid = Context.Request["userid"];//用户身份
            // dyb and dybid name the table and row being liked; together with userid they form the
            // key of the sj_pj row.
            string dyb = Context.Request["dyb"];//对应表名
            string dybid = Context.Request["dybid"];//对应表的id
            string czfs = Context.Request["czfs"];//操作方式
            string stoken = Context.Request["stoken"];//token
            string appid = Context.Request["appid"];
            string appip = Context.Request["appip"];
            string appadd = Context.Request["appadd"];
            string newid = string.Empty;
            //****获取参数结尾
            strMsg = string.Empty;

            // Each missing value appends the same text, and the database work below runs only
            // while strMsg is empty; stoken and appadd are read but not required.
            if (string.IsNullOrEmpty(userid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(dyb)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(dybid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(czfs)) strMsg += "app身份不能为空！"; //zan 赞   cancelzan 取消赞
            if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(appip)) strMsg += "app身份不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string sql = string.Empty;
                    
                    //未点赞刷新赞数量
                    //已点赞刷新赞总量

                    //判断是否存在了相同的记录
                    //$存在 单表更新
                    //$不存在 记录保存
                    int zan = 0;
                    string zanstr = string.Empty;
                    // Only czfs "zan" stores zan=1 and clears zan_qxsj; any other value, not just
                    // "cancelzan", stores zan=0 and stamps zan_qxsj with the server time.
                    if (czfs == "zan") { zan = 1; zanstr = "null"; } else { zan = 0; zanstr = "getdate()"; }
                    // newid is obtained here but the sj_pj insert below does not list an sjid
                    // column.
                    newid = JImportData.GetTableid(userid);
                    // One batch does the upsert: the (userid, dyb, dybid) triple finds the row, so
                    // liking twice updates it instead of adding a second row.
                    sql = @" if exists (select sjid from "+DbHelper._DataBaseComm+ ".dbo.sj_pj where userid='" + EscapeSqlText(userid) + @"' and dyb='" + EscapeSqlText(dyb) + @"' and dybid='" + EscapeSqlText(dybid) + @"') ";
                    // zan_sj is refreshed on both like and cancel, so it records the latest action
                    // rather than the first like.
                    sql += @"   update " + DbHelper._DataBaseComm + ".dbo.sj_pj set zan=" + zan.ToString() + @",zan_sj=getdate(),zan_qxsj=" + zanstr + @" where userid='" + EscapeSqlText(userid) + @"' and dyb='" + EscapeSqlText(dyb) + @"' and dybid='" + EscapeSqlText(dybid) + @"'";
                    sql += @" else ";
                    // A new row also starts with laj=0 and null laj times, and stores the caller's
                    // appid, appip and appadd.
                    sql += @"      insert " + DbHelper._DataBaseComm + ".dbo.sj_pj (userid,dyb,dybid,zan,zan_sj,zan_qxsj,laj,laj_sj,laj_qxsj,appid,appip,appadd) values ('" + EscapeSqlText(userid) + @"','" + EscapeSqlText(dyb) + @"','" + EscapeSqlText(dybid) + @"'," + zan.ToString() + @",getdate(),null,0,null,null,'" + EscapeSqlText(appid) + @"','" + EscapeSqlText(appip) + @"','" + EscapeSqlText(appadd) + @"')";
                    DbHelper.ExecuteSql(sql);

                    // The read-back always targets sj_czrz by dybid, joins this user's own sj_pj
                    // row to report bezan (0 when absent), and asks getpj_zan for the record's
                    // like count.
                    sql = @"select  czrz.sjid,isnull(sjpj.zan,0) as bezan," + DbHelper._DataBaseComm + ".[dbo].[getpj_zan]('sj_czrz',czrz.sjid) as pj_zan from " + DbHelper._DataBaseComm + ".dbo.sj_czrz czrz  left join " + DbHelper._DataBaseComm + ".dbo.sj_pj sjpj on sjpj.dyb='sj_czrz' and sjpj.dybid=czrz.sjid and sjpj.userid='" + EscapeSqlText(userid) + @"' ";
                    sql += @" where czrz.sjid = '" + EscapeSqlText(dybid) + @"'";
                    DataTable dt = DbHelper.Query(sql).Tables[0];
                    dt.Dispose();
                    // When no sj_czrz row matches dybid, nothing is appended, so data is empty
                    // while the code is still 200.
                    if (dt.Rows.Count > 0)
                    {
                        JArray JA = JArray.Parse(JsonHelper.SerializeObject(dt));
                        // Only the first row is sent, as a single JSON object rather than an
                        // array.
                        _json.Append(JsonHelper.SerializeObject(JA[0]));
                    }


                    strCode = "200";
                    strMsg = "ok";
                }
                catch (Exception ex)
                {
                    // Database errors are appended to strMsg, and strCode keeps whatever value it
                    // already had.
                    strMsg += ex.Message;
                }
            }

            // TrimEnd(',') drops a trailing comma from _json before JString.CallBackCode wraps it
            // with the code and message.
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 评论操作
        /// </summary>
        /// <returns></returns>
        public string setPl()
        {

            //****获取参数开头
            string userid = Context.Request["userid"];//用户身份
            string dyb = Context.Request["dyb"];//对应表名
            string dybid = Context.Request["dybid"];//对应表的id
            string czfs = Context.Request["czfs"]; //操作方式 xz 新增 sc 删除
            string stoken = Context.Request["stoken"];//token
            string appid = Context.Request["appid"];
            string appip = Context.Request["appip"];
            string appadd = Context.Request["appadd"];
            // Needed only for czfs "sc"; it is the sjid of the comment to delete.
            string sjid = Context.Request["sjid"];//操作方式为sc时，必须提供原评论编号
            string pl = Context.Request["pl"];
            string wld = Context.Request["wld"];
            string newid = string.Empty;
            //****获取参数结尾
            strMsg = string.Empty;

            if (string.IsNullOrEmpty(userid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(dyb)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(dybid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(czfs)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(appip)) strMsg += "app身份不能为空！";
            // pl is required even for a deletion, where its text is not used.
            if (string.IsNullOrEmpty(pl)) strMsg += "评论不能为空！";
            // czfs must be exactly "xz" or "sc"; any other value, including a different case, is
            // rejected.
            if (czfs != "xz" && czfs != "sc") strMsg += "操作方式不正确！";
            if (czfs == "sc" && string.IsNullOrEmpty(sjid)) strMsg += "删除时，必须提供删除的原评论！";


            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string sql = string.Empty;

                    if (czfs == "xz")
                    {
                        decimal wldNumber;
                        // wld is put into the SQL unquoted only when it parses as an
                        // invariant-culture decimal: "3.5" is kept as 3.5, while "abc" or a
                        // missing value becomes SQL null.
                        string wldSql = decimal.TryParse(wld, NumberStyles.Float, CultureInfo.InvariantCulture, out wldNumber) ? wld : "null";
                        newid = JImportData.GetTableid(userid);
                        // A new comment is top-level (sjid_f null), active (zt=0) and keyed by the
                        // newid generated for this user.
                        sql = @"insert " + DbHelper._DataBaseComm + ".dbo.sj_pl (sjid,sjid_f,userid,dyb,dybid,plsj,appid,appip,appadd,pl,zt,scsj,wld) values('" + EscapeSqlText(newid) + "',null,'" + EscapeSqlText(userid) + "','" + EscapeSqlText(dyb) + "','" + EscapeSqlText(dybid) + "',getdate(),'" + EscapeSqlText(appid) + "','" + EscapeSqlText(appip) + "','" + EscapeSqlText(appadd) + "','" + EscapeSqlText(pl) + "',0,null,"+wldSql+" )";

                    }
                    else
                    {
                        // Deletion is a soft delete: zt=1 with a timestamp, and only when both
                        // sjid and userid match, so another user's sjid updates no rows and still
                        // returns 200.
                        sql = @" update " + DbHelper._DataBaseComm + ".dbo.sj_pl set zt=1,scsj=getdate() where sjid='" + EscapeSqlText(sjid) + "' and userid='" + EscapeSqlText(userid) + "' ";
                    }

                    DbHelper.ExecuteSql(sql);

                    // After either action the full active comment list for dybid is returned,
                    // showing nc as the commenter name and falling back to xm when nc is null or
                    // empty.
                    sql = @"  select sjpl.sjid,sjpl.sjid_f,sjpl.pl,case when ISNULL(appuser.nc,'')  = '' then appuser.xm else appuser.nc end as plr,appuser.face_img ";
                    // Style 23 yields yyyy-mm-dd, and the first five characters of style 8
                    // (hh:mi:ss) give hh:mi.
                    sql += ",convert(varchar(10),plsj,23) as plrq ,left(CONVERT(varchar(10),plsj,8),5) as plsj,wld ";
                    // The inner join keeps only zt=0 comments whose author exists in dm_app_user.
                    sql += @" from " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join " + DbHelper._DataBaseComm + ".dbo.sj_pl sjpl on appuser.userid = sjpl.userid and sjpl.zt = 0 ";
                    // The list is read for dyb 'sj_czrz' regardless of the dyb posted, oldest
                    // comment first.
                    sql += @" where sjpl.dyb = 'sj_czrz' and sjpl.dybid = '" + EscapeSqlText(dybid) + @"' order by sjpl.plsj ";
                    DataTable dt = DbHelper.Query(sql).Tables[0];
                    dt.Dispose();
                    JArray JA = new JArray();
                    JA = JArray.Parse(JsonHelper.SerializeObject(dt));
                    _json.Append(JsonHelper.SerializeObject(JA));

                    strCode = "200";
                    strMsg = "ok";
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }

            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 设置关注
        /// </summary>
        /// <returns></returns>
        public string setGz()
        {

            //****获取参数开头
            string userid = Context.Request["userid"];//用户身份
            string gzuserid = Context.Request["gzuserid"];//关注对象用户身份
            string czfs = Context.Request["czfs"];//操作方式 gz 关注 qxgz 取消关注
            string stoken = Context.Request["stoken"];//token
            string appid = Context.Request["appid"];
            string appip = Context.Request["appip"];
            string appadd = Context.Request["appadd"];
            string newid = string.Empty;
            //****获取参数结尾
            strMsg = string.Empty;

            // When userid is absent the caller's appid stands in as the follower.
            if (string.IsNullOrEmpty(userid)) userid = appid;
            if (string.IsNullOrEmpty(userid)) strMsg += "用户身份不能为空！";
            if (string.IsNullOrEmpty(czfs)) strMsg += "操作方式不能为空！";
            if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(gzuserid)) strMsg += "被关注对象不能为空！";
            if (string.IsNullOrEmpty(appip)) strMsg += "appip！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string sql = string.Empty;

                    //判断是否存在了相同的记录
                    //$存在 单表更新
                    //$不存在 记录保存
                    int qx = 0;
                    // mmm becomes the zcuser flag: 1 when a userid was posted, 0 when appid stood
                    // in for it.
                    int mmm = 1;
                    string zanstr = string.Empty;
                    // Only czfs "gz" means follow (qx=0, qxsj null); any other value cancels
                    // (qx=1, qxsj now).
                    if (czfs == "gz") { qx = 0; zanstr = "null"; } else { qx = 1; zanstr = "getdate()"; }
                    // This checks the raw request value, because userid itself may already hold
                    // appid by this point.
                    if (string.IsNullOrEmpty(Context.Request["userid"]))
                    { userid = appid; mmm = 0; }

                    newid = JImportData.GetTableid(userid);
                    // Upsert on the (userid, gzuserid) pair, so a follower has at most one row per
                    // followed user from this code.
                    sql = @" if exists (select sjid from " + DbHelper._DataBaseComm + ".dbo.sj_gz where userid='" + EscapeSqlText(userid) + @"' and gzuserid='" + EscapeSqlText(gzuserid) + @"' ) ";
                    sql += @"   update " + DbHelper._DataBaseComm + ".dbo.sj_gz set ";
                    // A re-follow refreshes gzsj, while a cancel keeps the original follow time.
                    if (czfs == "gz") sql += @" gzsj=getdate(),";
                    sql += @"qx=" + qx.ToString() + @",qxsj=" + zanstr + @" where userid='" + EscapeSqlText(userid) + @"' and gzuserid='" + EscapeSqlText(gzuserid) + @"'";
                    sql += @" else ";
                    // The insert branch always writes qx=0 and gzsj now, whatever czfs was.
                    sql += @"      insert " + DbHelper._DataBaseComm + ".dbo.sj_gz (sjid,zcuser,userid,gzuserid,gzsj,qx,cjrq) values ('" + EscapeSqlText(newid) + @"','" + mmm.ToString() + "','" + EscapeSqlText(userid) + @"','" + EscapeSqlText(gzuserid.ToString()) + "',getdate(),0,getdate())";
                    DbHelper.ExecuteSql(sql);

                    // The row is read back and its first match is returned as one object so the
                    // client sees the stored qx.
                    sql = @"select  sjid,zcuser,userid,gzuserid,qx from " + DbHelper._DataBaseComm + ".dbo.sj_gz where userid='" + EscapeSqlText(userid) + @"' and gzuserid='" + EscapeSqlText(gzuserid) + @"' ";
                    DataTable dt = DbHelper.Query(sql).Tables[0];
                    dt.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        JArray JA = JArray.Parse(JsonHelper.SerializeObject(dt));
                        _json.Append(JsonHelper.SerializeObject(JA[0]));
                    }


                    strCode = "200";
                    strMsg = "ok";
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }

            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }


        /// <summary>
        /// 获取关注或已关注
        /// </summary>
        /// <returns></returns>
        public string getGzxx()
        {
            #region 分页参数
            // Paging: size defaults to 15. With index -1 the window is rows 1..size; otherwise,
            // for example index 30 and size 15, _eindex is 45 and _index becomes 31.
            if (string.IsNullOrEmpty(Context.Request["size"]))
                _size = 15;
            else
                _size = Convert.ToInt32(Context.Request["size"]);

            if (!string.IsNullOrEmpty(Context.Request["index"]))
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
            #endregion

            //****获取参数开头
            var userid = Context.Request["userid"];
            var stoken = Context.Request["stoken"];
            var appid = Context.Request["appid"];
            var appip = Context.Request["appip"];
            var appadd = Context.Request["appadd"];
            var model = Context.Request["model"];

            // fslb "gz" lists the people this user follows; any other value lists the users who
            // follow them.
            var fslb = Context.Request["fslb"];//gz我关注的人

            strMsg = string.Empty;

            if (string.IsNullOrEmpty(userid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(appid)) strMsg += "app身份不能为空！";
            if (string.IsNullOrEmpty(appip)) strMsg += "appip！";
            if (string.IsNullOrEmpty(fslb)) strMsg += "类别不能为空！";

            if (string.IsNullOrEmpty(strMsg))
            {
                try
                {
                    string fields = string.Empty;
                    string from = string.Empty;
                    string where = string.Empty;
                    // In the "gz" branch the user is gz.userid and the joined profile is the
                    // followed user; in the other branch the roles swap and the profile joined is
                    // the follower's.
                    if (fslb == "gz")
                    {
                        where += " and gz.qx = 0 and gz.userid = ''" + EscapeSqlText(EscapeSqlText(userid)) + "'' ";
                        fields += @" gz.userid wo_useried, gz.gzuserid wogz_userid, case when ISNULL(appuser.nc,'''')= '''' then appuser.xm else appuser.nc end as gzzmc ,appuser.face_img";
                        // ets counts the other user's dm_app_user_mx rows with ywlx 'et' and bd=1.
                        fields += "\t,(select COUNT(*) from " + DbHelper._DataBaseDm + @".dbo.dm_app_user apu inner join " + DbHelper._DataBaseDm + @".dbo.dm_app_user_mx apum on apu.userid = apum.userid and apum.ywlx = ''et'' and apum.bd = 1 and apu.userid = gz.gzuserid) as ets ";
                        from += @"  " + DbHelper._DataBaseComm + @".dbo.sj_gz gz inner  join " + DbHelper._DataBaseDm + @".dbo.dm_app_user appuser on gz.gzuserid = appuser.userid ";
                    }
                    else
                    {
                        where += " and gz.qx = 0 and gz.gzuserid = ''" + EscapeSqlText(EscapeSqlText(userid)) + "''";

                        fields += @" gz.userid gzw_userid,gz.gzuserid wo_userid, case when ISNULL(appuser.nc,'''')= '''' then appuser.xm else appuser.nc end as gzzmc ,appuser.face_img";
                        fields += @" ,(select COUNT(*) from " + DbHelper._DataBaseDm + @".dbo.dm_app_user apu inner join " + DbHelper._DataBaseDm + @".dbo.dm_app_user_mx apum on apu.userid = apum.userid and apum.ywlx = ''et'' and apum.bd = 1 and apu.userid = gz.userid) as ets ";
                        from += @" " + DbHelper._DataBaseComm + @".dbo.sj_gz gz inner join " + DbHelper._DataBaseDm + @".dbo.dm_app_user appuser on gz.userid = appuser.userid ";
                    }

                    // Rows are ordered by gzsj descending, newest follow first; the second table
                    // carries the total count.
                    DataSet ds = JImportData.JGetDataSet("gzsj", from, fields, _index, _eindex, "gzsj", "desc", where);
                    ds.Dispose();
                    DataTable dt = ds.Tables[0];
                    dt.Dispose();
                    JArray JA = new JArray();
                    JA = JArray.Parse(JsonHelper.SerializeObject(dt));
                    int AllCount = 0;
                    // One row in the second table means its AllCount column is read; several rows
                    // are counted instead; none leaves the count at 0.
                    if (ds.Tables[1].Rows.Count == 1)
                    {
                        AllCount = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
                    }
                    else if (ds.Tables[1].Rows.Count > 1)
                    {
                        AllCount = Convert.ToInt32(ds.Tables[1].Rows.Count);
                    }

                    // The next index rounds _index down to a page boundary and adds the rows
                    // returned: with _index 31, size 15 and 15 rows, k is 2 and index becomes 45.
                    int k = _index / _size;
                    _index = k * _size + ds.Tables[0].Rows.Count;

                    // Unlike the other list methods, this reply is built by hand as {count, index,
                    // list}.
                    JObject jmodel = new JObject();
                    jmodel.Add("count", AllCount);
                    jmodel.Add("index", _index);
                    jmodel.Add("list", JA);
                    _json.Append(JsonHelper.SerializeObject(jmodel));
                    strCode = "200";
                }
                catch (Exception ex)
                {
                    strMsg += ex.Message;
                }
            }

            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        public string saveLtjl()
        {
            try
            {
                string userid = Context.Request["userid"];
                // bool.Parse throws on a missing value or anything other than true/false, and the
                // catch below turns that into the message.
                bool ql = bool.Parse(Context.Request["ql"]);
                string dfid = Context.Request["dfid"];
                bool gzzd = bool.Parse(Context.Request["gzzd"]);
                string gzdfsfid = Context.Request["gzdfsfid"];
                string model = Context.Request["model"];
                string add_mc = Context.Request["add_mc"];
                string lx = Context.Request["lx"];
                string lr = Context.Request["lr"];

                // These messages add to whatever strMsg already held, since strMsg is not cleared
                // here.
                if (string.IsNullOrEmpty(userid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(dfid)) strMsg += "app-ip地址不能为空；";

                if (string.IsNullOrEmpty(lx)) strMsg += "类型不能为空；";
                // Content is required only for text messages; other types may send none.
                if (lx == "text")
                {
                    if (string.IsNullOrEmpty(lr)) strMsg += "内容不能为空；";

                }
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The target folder is rz/ under the current directory, with an audio, img or
                    // video subfolder chosen by lx; other types use rz/ itself.
                    string strrpath = HttpContext.Current.Server.MapPath("./");
                    strrpath += "rz/";
                    if (lx == "audio")
                        strrpath += "audio/";
                    else if (lx == "img")
                        strrpath += "img/";
                    else if (lx == "video")
                        strrpath += "video/";

                    db.sj_ltjl model2 = new db.sj_ltjl();
                    if (true)
                    {
                        dbll.bSjltjl.Add(model2);
                        strCode = "200";
                    }

                }
                else
                {
                    // Validation failures also return code 200, with the reasons carried in
                    // strMsg.
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取聊天记录
        /// </summary>
        /// <returns></returns>
        public string getLtList()
        {
            try
            {
                #region 分页参数
                // Same paging window as getGzxx, with a default size of 20.
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 20;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                if (!string.IsNullOrEmpty(Context.Request["index"]))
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
                #endregion

                string userid = Context.Request["userid"];
                // ql must parse as a boolean here too, even though the query below does not use
                // it.
                bool ql = bool.Parse(Context.Request["ql"]);
                string dfid = Context.Request["dfid"];
                string gzdfsfid = Context.Request["gzdfsfid"];

                if (string.IsNullOrEmpty(userid)) strMsg += "App身份不能为空；";
                // At least one of dfid or gzdfsfid must be given.
                if (string.IsNullOrEmpty(dfid) && string.IsNullOrEmpty(gzdfsfid)) strMsg += "所选好友不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    // An absent dfid or gzdfsfid becomes an empty string in the comparison, so
                    // only the supplied id can match.
                    string where = " and userid=''" + EscapeSqlText(EscapeSqlText(userid)) + "'' and (dfid=''" + EscapeSqlText(EscapeSqlText(dfid)) + "'' or gzdfsfid=''" + EscapeSqlText(EscapeSqlText(gzdfsfid)) + "'')";
                    string field = " sjid,rq,ql,gzzd,lx,wjlj,lr,cjrq   ";
                    string tables = DbHelper._DataBaseComm + ".dbo.sj_ltjl";

                    // Messages are paged by sjid and ordered by rq descending, so page 1 holds the
                    // newest.
                    DataSet ds = JImportData.JGetDataSet("sjid", tables, field, _index, _eindex, "rq", "desc", where);
                    // JString.DataSetToAppList turns the data set and the paging values into the
                    // list JSON.
                    _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                    ds.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 根据好友名称查询
        /// </summary>
        /// <returns></returns>
        public string findAppUserList()
        {
            try
            {
                #region 分页参数
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 20;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                if (!string.IsNullOrEmpty(Context.Request["index"]))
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
                #endregion

                string userid = Context.Request["userid"];
                string mc = Context.Request["mc"];
                string lx = Context.Request["lx"];

                // With no else branch around the query, a validation failure still returns code
                // 200 with the messages in strMsg.
                if (string.IsNullOrEmpty(userid)) strMsg += "App身份不能为空；";
                if (string.IsNullOrEmpty(mc)) strMsg += "查询名称不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    string where = " and appuser.userid<>''" + EscapeSqlText(EscapeSqlText(userid)) + "'' ";
                    // mc matches a mobile number exactly, or appears anywhere in the real name or
                    // nickname.
                    if (!string.IsNullOrEmpty(mc)) where += " and (isnull(lxdh_sj,'''')=''" + EscapeSqlText(EscapeSqlText(mc)) + "'' or isnull(xm,'''') like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or isnull(nc,'''') like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'')";


                    // The shown name prefers this user's own ymc for that contact, then the
                    // nickname, then the real name; yz and tg default to 0 when there is no
                    // relation.
                    string field = " appuser.userid,lxdh_sj,xm,nc,case when isnull(ky.ymc,'''') <>'''' then ky.ymc " +
                        " when isnull(appuser.nc,'''')<>'''' then appuser.nc else appuser.xm end as ymc" +
                        ",face_img,ISNULL(ky.yz,0) as yz,ISNULL(ky.tg,0) as tg   ";
                    // The left join keeps users with no active (zt=0) sj_ky row from this user, so
                    // strangers appear too.
                    string tables = " " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser left join " + DbHelper._DataBaseComm + ".dbo.sj_ky ky " +
                        " on appuser.userid = ky.dfid and ky.userid = ''" + EscapeSqlText(EscapeSqlText(userid)) + @"'' and ky.zt = 0 ";

                    // The caller is excluded by the where clause, and results are sorted by
                    // last_modified with the newest first.
                    DataSet ds = JImportData.JGetDataSet("appuser.userid", tables, field, _index, _eindex, "last_modified",
                        "desc", where);
                    _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                    ds.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取亢友
        /// </summary>

        /// <returns></returns>
        public string getKangyouList()
        {
            try
            {
                #region 分页参数
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 20;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                if (!string.IsNullOrEmpty(Context.Request["index"]))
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
                #endregion

                string userid = Context.Request["userid"];
                string mc = Context.Request["mc"];


                // Here a validation failure leaves strCode as it was, because there is no else
                // branch setting 200.
                if (string.IsNullOrEmpty(userid)) strMsg += "App用户不能为空；";


                if (string.IsNullOrEmpty(strMsg))
                {
                    // Only relations owned by this user with zt=0 are listed.
                    string where = string.Empty;



                    where += "and ky.zt=0 and ky.userid=''" + EscapeSqlText(EscapeSqlText(userid)) + "''"; //亢友关系有效

                    // The optional mc filter searches real name, nickname, ymc and lbmc.
                    if (!string.IsNullOrEmpty(mc))
                        where += " and (appuser.xm like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or appuser.nc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or ky.ymc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or ky.lbmc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'')";



                    // xm is replaced by ymc when one is set; kyid is the other user's userid.
                    string fields = @" appuser.userid as kyid,case when isnull(ky.ymc,'''')='''' then appuser.xm else ky.ymc end as xm,appuser.nc,appuser.face_img,ky.ymc,ky.ms ";
                    // The inner join requires yz=1 and tg=1, so pending requests are not listed.
                    string from = @" " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join " + DbHelper._DataBaseComm + ".dbo.sj_ky ky on appuser.userid=ky.dfid and ky.yz=1 and ky.tg=1 and ky.zt=0 ";
                    DataSet dsuser = JImportData.JGetDataSet("ky.ymc", from, fields, _index, _eindex, "ky.ymc, appuser.nc,appuser.xm", "desc", where);


                    _json.Append(JString.DataSetToAppList(dsuser, _index, _eindex, _size));

                    dsuser.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 获取聊天回话最新的亢友
        /// </summary>
        /// <returns></returns>
        public string getChatKangyou()
        {
            try
            {
                #region 分页参数
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 15;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                if (!string.IsNullOrEmpty(Context.Request["index"]))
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
                #endregion
                string userid = Context.Request["userid"];
                string mc = Context.Request["mc"];
                string appid = Context.Request["appid"];
                string appip = Context.Request["appip"];

                if (string.IsNullOrEmpty(userid)) strMsg += "App用户不能为空；";
                if (string.IsNullOrEmpty(strMsg))
                {
                    // The outer where keeps, for each friend, only the joined message whose
                    // createtime equals the newest live message (bedelete=0, retract=0) with that
                    // friend as sender or receiver.
                    string where = string.Empty;

                    where = " and ltjl.bedelete=0 and ltjl.retract=0" +
                     " and  (hy.userid=ltjl.userid or hy.userid=ltjl.touserid)";
                    where += "and ltjl.createtime= (select MAX(createtime) from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl ltjl" +
                          "" +
                          " where ltjl.bedelete=0 and ltjl.retract=0 and " +
                          "" +
                          " ( hy.userid=ltjl.userid or hy.userid=ltjl.touserid) )";
                    // lx, lr and rq rename kind, msg and createtime, and wyd is the friend's
                    // unread count.
                    string field = " hy.*,ltjl.createtime,ltjl.kind as lx,ltjl.msg as lr,ltjl.createtime as rq,dyd.wyd";
                    // hy is the distinct set of confirmed friends (yz=1, tg=1, zt=0 in sj_ky) with
                    // an active profile (zt=0).
                    string tables = " (select distinct appuser.userid,case when isnull(ky.ymc,'''')='''' then appuser.xm" +
                                               " else ky.ymc end as xm,appuser.nc,appuser.face_img,ky.ymc,ky.ms,appuser.userid as kyid ";
                    tables += @" FROM " + DbHelper._DataBaseDm + ".dbo.dm_app_user appuser inner join " +
                        DbHelper._DataBaseComm + ".dbo.sj_ky ky on appuser.userid = ky.dfid and ky.yz = 1 and ky.tg = 1 and ky.zt = 0" +
                        " and ky.userid = ''" + EscapeSqlText(EscapeSqlText(userid)) + @"'' " +
                        " and appuser.zt = 0 ";
                    // ROW_NUMBER numbers each (userid, touserid) direction newest first; xh=1
                    // later keeps one latest message per direction.
                    tables += @" inner join(select ROW_NUMBER() OVER(PARTITION BY userid, touserid ORDER BY createtime desc) as xh,userid" +
                        ",touserid,chatid as sjid,createtime,clientaddmc,kind,msg from " + DbHelper._DataBaseComm +
                        ".dbo.sj_ltjl where retract = 0 and bedelete = 0  ) ";
                    // A friend enters hy only if a live message exists between them and this user
                    // in either direction, so friends with no chat are left out.
                    tables += @" ltjl on((ltjl.touserid= ''" + EscapeSqlText(EscapeSqlText(userid)) + @"'' and ltjl.userid= appuser.userid) or(ltjl.userid = ''" + EscapeSqlText(EscapeSqlText(userid)) + @"'' and ltjl.touserid = appuser.userid))  ";
                    tables += @" and ltjl.xh = 1";
                    // sj_ltjl is joined again so each friend row can be paired with its latest
                    // message.
                    tables += @" )  hy inner join " + DbHelper._DataBaseComm + ".dbo.sj_ltjl ltjl on(hy.userid = ltjl.userid or hy.userid = ltjl.touserid)";//获取最新的会话
                    // dyd counts live messages with yd=0 that each friend sent to this user; a
                    // friend with none gets a null wyd from the left join.
                    tables += @" left join(select userid,count(*) as wyd from " + DbHelper._DataBaseComm + ".dbo.sj_ltjl where retract = 0 and bedelete = 0 and yd = 0 and touserid = ''" + EscapeSqlText(EscapeSqlText(userid)) + "''  group by userid) dyd on dyd.userid = hy.userid ";

                    // Rows are paged on hy.userid and ordered by ltjl.createtime descending, most
                    // recent conversation first.
                    DataSet dsuser = JImportData.JGetDataSet("hy.userid", tables, field, _index, _eindex, "ltjl.createtime",
                        "desc", where);
                    _json.Append(JString.DataSetToAppList(dsuser, _index, _eindex, _size));

                    dsuser.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }

        public string getKangyouFornew()
        {
            try
            {
                #region 分页参数
                if (string.IsNullOrEmpty(Context.Request["size"]))
                    _size = 20;
                else
                    _size = Convert.ToInt32(Context.Request["size"]);

                if (!string.IsNullOrEmpty(Context.Request["index"]))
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
                #endregion

                string userid = Context.Request["userid"];
                string model = Context.Request["model"];
                string app_ip = Context.Request["app_ip"];
                string mc = Context.Request["mc"];


                if (string.IsNullOrEmpty(userid)) strMsg += "App用户不能为空；";
                // This method also requires app_ip; note the parameter name app_ip, not appip.
                if (string.IsNullOrEmpty(app_ip)) strMsg += "App ip不能为空；";


                if (string.IsNullOrEmpty(strMsg))
                {
                    // The user is matched as dfid, so these are requests other users sent to this
                    // user.
                    string where = string.Empty;
                    where += " and ky.dfid=''" + EscapeSqlText(EscapeSqlText(userid)) + "''";
                    if (!string.IsNullOrEmpty(mc)) where += " and (appuser.xm like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or appuser.nc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or ky.ymc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'' or ky.lbmc like ''%" + EscapeSqlText(EscapeSqlText(mc)) + "%'')";

                    // gq is 1 when the request was made more than 30 days ago; yzxx falls back to
                    // a fixed greeting when it is empty.
                    string fields = @" ky.sjid, ky.userid as dfid,appuser.face_img, case when ISNULL(appuser.nc,'''')='''' then appuser.xm else appuser.nc end as mc,xm,nc ,case when isnull(ky.yzxx,'''')='''' then ''请求添加你为好'' else ky.yzxx end as yzxx,tg,yz,case when DATEDIFF(day,ky.sqrq,getdate())>30 then 1 else 0 end as gq ";
                    string from = @" " + DbHelper._DataBaseDm + @".dbo.dm_app_user appuser inner join ( ";
                    // For each (userid, dfid) pair only the latest request by sqrq is kept (xh=1).
                    from += @" select ROW_NUMBER() over(partition by userid,dfid order by sqrq desc) as xh,sjid,userid,dfid,ymc,lbmc,sqrq,yz,tg,yzxx,fqr_wo ";
                    // fqr_wo=1 keeps rows marked as sent by the requester, and the profile joined
                    // is that requester's.
                    from += @" from " + DbHelper._DataBaseComm + @".dbo.sj_ky) ky on appuser.userid=ky.userid and ky.xh=1 and ky.fqr_wo=1 "; //客户端发出
                    // Paged on ky.sjid and ordered by sqrq descending, newest request first.
                    DataSet ds = JImportData.JGetDataSet("ky.sjid", from, fields, _index, _eindex, "ky.sqrq", "desc", where);


                    _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));

                    ds.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
        /// <summary>
        /// 申请添加亢友
        /// </summary>
        /// <returns></returns>
        public string askforKangyou()
        {
            try
            {
                string userid = Context.Request["userid"];
                string dfid = Context.Request["dfid"];
                string ymc = Context.Request["ymc"];
                string yzxx = Context.Request["yzxx"];

                string app_ip = Context.Request["app_ip"];
                string add_mc = Context.Request["add_mc"];

                if (string.IsNullOrEmpty(userid)) strMsg += "用户身份不能为空；";
                if (string.IsNullOrEmpty(dfid)) strMsg += "对方身份不能为为空；";
                if (string.IsNullOrEmpty(app_ip)) strMsg += "app_ip不能为空；";
                // ymc, the name the requester gives the friend, is required; yzxx is optional.
                if (string.IsNullOrEmpty(ymc)) strMsg += "好友名称不能为空；";

                if (string.IsNullOrEmpty(strMsg))
                {
                    // An existing friendship reported by IfexistsKangyou gives resultKind 0 and
                    // stops here without adding a row.
                    if (IfexistsKangyou(userid, dfid))
                    {
                        strCode = "200";
                        resultKind = 0;
                        strMsg += @"已经是你的好友啦，不需再申请！";
                        resultMsg = strMsg;
                    }
                    else if (IfexistsKangyouWaitforvalid(userid, dfid))
                    {
                        // A pending request reported by IfexistsKangyouWaitforvalid also yields
                        // resultKind 0, with no new row.
                        strCode = "200";
                        resultKind = 0;
                        resultMsg = @"你已发出过请求，正在等待对方应验证通过中，勿需重复请求；";
                        strMsg += @"你已发出过请求，正在等待对方应验证通过中，勿需重复请求；";
                    }
                    else
                    {
                        // A new request is saved with yz and tg false and zt 0, so it stays out of
                        // getKangyouList until it is set to verified and passed.
                        db.sj_ky model = new db.sj_ky();
                        model.sjid = JImportData.GetTableid();
                        model.userid = userid;
                        model.dfid = dfid;
                        model.ymc = ymc;
                        model.sqrq = System.DateTime.Now;
                        model.app_ip = app_ip;
                        model.add_mc = add_mc;
                        // fqr_wo true marks the row as the requester's side, which
                        // getKangyouFornew filters on.
                        model.fqr_wo = true;
                        model.yz = false;
                        model.yzxx = yzxx;
                        model.tg = false;
                        model.zt = 0;
                        dbll.bSjky.Add(model);
                        strCode = "200";
                        resultKind = 1;
                        resultMsg = @"加好友申请已发出，请等待对方申请通过；";
                    }
                }
                else
                {
                    // resultKind 9 signals failed validation, with the reasons in strMsg.
                    resultKind = 9;
                    strCode = "200";
                }


            }
            catch (Exception ex)
            {
                strMsg += ex.Message;
            }
            // resultKind and resultMsg are written as a hand-built JSON object, and an exception
            // still reaches this line with the current values.
            _json.Append("{\"resultKind\":\"" + resultKind + "\",\"resultMsg\":\"" + (resultMsg ?? string.Empty).TrimEnd(',') + "\"}");

            // This reply uses JString.AppCallBackCode rather than the CallBackCode used by the
            // other methods.
            return JString.AppCallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
        }
    }
}

/*
 * Serves mobile-app requests against a knowledge-base database: it lists articles with paging and
 * tag filters, lists categories, fetches one article by downloading its HTML page and pulling out
 * the title and body, records favorites, comments, reads and likes, and saves uploaded article
 * HTML or images to disk. Each public method reads its parameters from the HttpContext given to
 * the constructor, builds SQL text using the database name from JDBGeneral.DbHelper, runs it
 * through DbHelper or JImportData, and wraps the outcome with JString.CallBackCode. Status and
 * payload pass through the instance fields strCode, strMsg and _json. _json is only appended to,
 * and some methods append to strMsg, so a second call on the same instance would carry over text
 * from the first. An instance is therefore meant for one request call. The parameterless
 * constructor leaves Context null.
 */
using JGeneral;
using db;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using eroStandComm;
using HtmlAgilityPack;
using AppMobile.gspubws;
using NPinyin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dbsql;
using dbll;


namespace AppMobile
{
    public partial class AMS_Zsk
    {
        private AppPublic.AppIndex _AppIndex;
        #region "wm-app如何查询队列状态"
        /// <summary>
        /// Builds a status-only JSON object from resultKind and resultMsg by concatenation.
        /// resultMsg is placed between quotes as given, so callers must pass text already escaped
        /// for a JSON string.
        /// </summary>
        private string getResult()
        {
            return "{\"resultKind\":\""
                     + resultKind.ToString()
                     + "\",\"resultMsg\":\""
                     + resultMsg
                     + "\"}";
        }
        /*
         * zlx==1 对象=》数据类型需要{json数据结构}，zlx==2 数组、集=》[json数据结构] 
         */
        private string getResult(string data, byte zlx)
        {


            // zlx picks the shape of resultData. With 1, data is an object. With 2, data becomes
            // the body of an array, so data "1,2" yields "resultData":[1,2]. Any other value puts
            // data between quotes as a string.
            if (zlx == 1)
            {
                // A null or empty data produces an empty object {}. Any other data is inserted
                // raw, so it must already be a complete JSON value such as {"a":1}.
                if (String.IsNullOrEmpty(data))
                    return "{\"resultKind\":\""
                        + resultKind.ToString()
                        + "\",\"resultMsg\":\""
                        + resultMsg
                        + "\",\"resultData\":{" + data + "}}";
                else
                    return "{\"resultKind\":\""
                        + resultKind.ToString()
                        + "\",\"resultMsg\":\""
                        + resultMsg
                        + "\",\"resultData\":" + data + "}";

            }
            else if (zlx == 2)
                return "{\"resultKind\":\""
                    + resultKind.ToString()
                    + "\",\"resultMsg\":\""
                    + resultMsg
                    + "\",\"resultData\":[" + data + "]}";
            else
                return "{\"resultKind\":\""
                    + resultKind.ToString()
                    + "\",\"resultMsg\":\""
                    + resultMsg
                    + "\",\"resultData\":\"" + data + "\"}";
        }
        private db.loginCzy Czy = new loginCzy();
        /// <summary>
        /// resultKind and resultMsg feed only the getResult builders. ZskUpOneFile copies its
        /// validation messages into resultMsg.
        /// </summary>
        private byte resultKind = 0;
        private string resultMsg = String.Empty;
        private HttpContext Context = null;
        /// <summary>
        /// Starts at "300". Each method sets "200" only on the outcomes it handles, so an exception
        /// thrown before that point returns "300".
        /// </summary>
        private string strCode = "300";
        /// <summary>
        /// Collects validation and error text. Several methods append to it with "+=", so messages
        /// from separate checks pile up in one string.
        /// </summary>
        private string strMsg = String.Empty;
        /// <summary>
        /// Payload buffer that the list, record and upload methods append JSON to. CallBackCode
        /// receives its text with trailing commas trimmed.
        /// </summary>
        private System.Text.StringBuilder _json = new System.Text.StringBuilder();
        private string Param = String.Empty;
        private System.Threading.Thread _tsThread;
        private bool _lkts = false;
        private AppMobile.gspubws.gsehrpubws _remotDecry = new AppMobile.gspubws.gsehrpubws();
        private string _configDqid = String.Empty;
        private bool _ts_hkz = false;
        private bool _ts_jtzz = false;
        /// <summary>
        /// Paging state for ZskGetlist. _size is the page length, and _index and _eindex are the
        /// start and end row bounds passed to JGetDataSet.
        /// </summary>
        private int _size = 15;
        private int _index = 0;
        private int _eindex = 0;
        private string _gllx = "fsfj";
        private string _yyjb = "其它";
        /// <summary>
        /// Read once from DbHelper._DataBaseZsk and used as the "name.dbo.table" prefix in queries.
        /// The tag filters in ZskGetlist read DbHelper._DataBaseZsk directly instead.
        /// </summary>
        private string _dataBaseName = JDBGeneral.DbHelper._DataBaseZsk;
        #endregion
        #region 类初始化
        public AMS_Zsk(HttpContext _c)
        {

            Context = _c;
            // The xzdqid app setting selects the area id used by the bDmxtsz setting lookups
            // below. A fixed fallback id is used when the setting is missing or empty.
            _configDqid = String.IsNullOrEmpty(ConfigurationSettings.AppSettings["xzdqid"]) ? "530100" : ConfigurationSettings.AppSettings["xzdqid"];

            // Three system settings are read per area. One comes back as a bool, and the other two
            // come back as models whose dqz text is checked next.
            _lkts = bDmxtsz.GetBoolDqz("0204_039", _configDqid);
            dm_xtsz tsxx_ts_hkz = bDmxtsz.GetModel("0204_036", _configDqid);
            dm_xtsz tsxx_ts_jtzz = bDmxtsz.GetModel("0204_037", _configDqid);

            // Only the exact strings "True" or "true" switch the flag on. Values such as "TRUE" or
            // "1" leave it false.
            if (tsxx_ts_hkz.dqz == "True" || tsxx_ts_hkz.dqz == "true")
            {
                _ts_hkz = true;
            }
            if (tsxx_ts_jtzz.dqz == "True" || tsxx_ts_jtzz.dqz == "true")
            {
                _ts_jtzz = true;
            }
        }
        #endregion
        /// <summary>
        /// Reads the whole request body as text. Disposing the StreamReader also closes the
        /// request's input stream, so the body can be read only once this way.
        /// </summary>
        public static string BodyInfoLoad(HttpRequest res)
        {
            string Body = string.Empty;
            using (StreamReader reader = new StreamReader(res.InputStream))
            {
                Body = reader.ReadToEnd();
            }
            return Body;
        }

        #region "App之知识库相关"
        /// <summary>
        /// Leaves Context null. Every public method here reads Context.Request, so instances built
        /// this way cannot serve those methods.
        /// </summary>
        public AMS_Zsk()
        {

        }
        /// <summary>
        /// App知识库 id,author,
        /// </summary>
        /// <returns></returns>
        public string ZskGetlist()
        {
            try
            {
                #region 参数解析
                // Size defaults to 15. A non-numeric size or index makes Convert.ToInt32 throw;
                // the catch below puts the message in strMsg and strCode stays "300".
                if (String.IsNullOrEmpty(Context.Request["size"])) _size = 15; else _size = Convert.ToInt32(Context.Request["size"]);
                if (!String.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 asks for the first page: bounds 1 to _size. Otherwise index is
                // treated as a zero-based offset. For index 30 and size 15, _eindex becomes 45 and
                // _index becomes 31. A missing index keeps 0, giving 1 to 15.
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

                string appid = Context.Request["appid"];
                string app_ip = Context.Request["app_ip"];
                string dl = Context.Request["dl"]; // 与属性有关   yy\et\ycf
                string tag = Context.Request["tag"]; // 复查提示|消毒隔离（逗号分隔）
                string userid = Context.Request["userid"];
                string where = Context.Request["where"];



                string userid_ip = userid; userid_ip += app_ip; // 用于查询app记录时作为队列的唯一标识

                if (String.IsNullOrEmpty(appid)) strMsg += "App身份不能为空；";
                if (String.IsNullOrEmpty(app_ip)) strMsg += "app-ip地址不能为空；";

                // 2016-12-19 增加一种特例的查询办法，主要用于一些“管理、友情协助”之类的终端
                // 这些终端上运行的最主要的程序就是登录到知识博客上来修改文章，也就是说他们是知识博客的专属客户端
                // 所以，他们要的文章几乎是“未发布”的。目前，他们使用的文章状态只有“未编、编辑、审核中”3中
                // 而验证流程目前只是用了“待审核”、如果使用“知识博客验证”的账号登录的用户，因该能看到“全部”的文章
                string czydm = Context.Request["czydm"];
                string wh = Context.Request["wh"];      // 如果有值且为1说明是要相应知识库的维护程序
                // Maintenance requests (wh=1) must carry czydm. It is only checked for presence
                // and is not used in the query.
                if (wh == "1" && String.IsNullOrEmpty(czydm)) strMsg += "知识库维护必须指定操作员";

                #endregion
                // All failed checks above are joined into strMsg. The query runs only when none
                // failed.
                if (String.IsNullOrEmpty(strMsg))
                {

                    StringBuilder conditions = new StringBuilder();
                    #region 拼接查询条件


                    // The where text is appended as given and comes first. When it is empty, the
                    // condition text begins with " and zt=0 ", so every fragment here is written
                    // to follow an existing condition.
                    if (String.IsNullOrEmpty(where) == false)
                    {
                        conditions.Append(where);
                    }
                    conditions.Append(" and zt=0 ");
                    // Ordinary app requests see only rows with sh = 1. Maintenance requests drop
                    // that filter and see rows of any sh value.
                    if (wh != "1") conditions.Append(" and zsk.sh = 1 ");
                    // dl picks one tag filter. It keeps articles that have at least one linked tag
                    // whose fhmc contains one of the listed keywords. Any other dl value,
                    // including none, adds no tag filter. These fragments start with "and" without
                    // a leading space, relying on the space that ends the previous fragment.
                    // Quotes in them are doubled, unlike the single-quoted direct queries
                    // elsewhere in this class; keep that form when adding a branch.
                    if (dl == "et") conditions.Append("and exists (select tag.zjid from "
                        + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag zsktag,"
                        + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_tag tag where zsktag.zsid=zsk.zsid and zsktag.tagid=tag.zjid and tag.fhmc like ''%儿童%'')"); // 找与儿童有关的
                    else if (dl == "ycf") conditions.Append("and exists (select tag.zjid from "
                        + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag zsktag,"
                        + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_tag tag where zsktag.zsid=zsk.zsid and zsktag.tagid=tag.zjid and (tag.fhmc like ''%孕妇%'' or " +
                        " tag.fhmc like ''%产妇%'' or " +
                        " tag.fhmc like ''%孕产妇%'' ))");
                    else if (dl == "yyss") conditions.Append("and exists (select tag.zjid from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag zsktag," + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_tag tag where zsktag.zsid=zsk.zsid and zsktag.tagid=tag.zjid and (tag.fhmc like ''%营养%'' or " +
                        " tag.fhmc like ''%膳食%'' or " +
                        " tag.fhmc like ''%喂养%'' or " +
                        " tag.fhmc like ''%饮食%'' ))");
                    else if (dl == "nx") conditions.Append("and exists (select tag.zjid from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag zsktag," + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_tag tag where zsktag.zsid=zsk.zsid and zsktag.tagid=tag.zjid and (tag.fhmc like ''%女性%'' or " +
                        " tag.fhmc like ''%知女%'' or " +
                        " tag.fhmc like ''%家庭%'' or " +
                        " tag.fhmc like ''%感情%''  or " +
                        " tag.fhmc like ''%两性%'' ))");
                    else if (dl == "lnmb") conditions.Append("and exists (select tag.zjid from " + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_zsktag zsktag,"
                        + JDBGeneral.DbHelper._DataBaseZsk + ".dbo.dm_jswk_tag tag where zsktag.zsid=zsk.zsid and zsktag.tagid=tag.zjid and (tag.fhmc like ''%老年%'' or " +
                        " tag.fhmc like ''%慢病%'' or " +
                        " tag.fhmc like ''%慢性病%'' or " +
                        " tag.fhmc like ''%养生%''  or " +
                        " tag.fhmc like ''%养老%'' ))");

                    #endregion
                    // img1 is returned as the trimmed img_url plus "/" plus img1, or just img1
                    // when img_url is null. author is a constant. The four subqueries count read,
                    // comment and favorite rows, and like rows with pj=1, for each article. Quotes
                    // are doubled here as in the conditions.
                    string colums = " zsid,lbid,xh,bt,tps,bj,"

                                        + "case when img_url IS NULL then '''' else RTRIM(img_url)+''/'' end +ISNULL(img1,'''') as  img1,"

                                        + "img2,img3,"

                                        + "jj,last_modified,''来源网络'' as author,"
                                        + "(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zsyd where zsid=zsk.zsid) as zsyd,"
                                        + "(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspl where zsid=zsk.zsid) as zspl,"
                                        + "(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zssc where zsid=zsk.zsid) as zssc,"
                                        + "(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspj where zsid=zsk.zsid and pj=1) as zan_count ,"
                                        + "sh,shsj,shczyxm,bh,bhsj,bhczyxm,ty,tyrq,tyczyxm,cjczyxm,bhsm,bhxg ";

                    string table = _dataBaseName + ".dbo.dm_jswk_zsk zsk";
                    // Rows are keyed by zsid and ordered by last_modified descending, newest
                    // first. The start and end bounds computed above select the page.
                    DataSet ds2 = JDBGeneral.JImportData.JGetDataSet("zsid", table, colums,
                       _index, _eindex, "last_modified", "desc", conditions.ToString());
                    // The list formatter gets the same bounds and page size, so the page
                    // information it produces follows the parsing above.
                    _json.Append(JString.DataSetToAppList(ds2, _index, _eindex, _size));
                    ds2.Dispose();
                    strCode = "200";
                    strMsg = "数据获取成功";
                }
                else
                {
                    // Failed validation still returns "200", with the accumulated messages and an
                    // empty data section.
                    strCode = "200";
                }
            }
            catch (Exception ex)
            {
                // On an exception, strCode keeps its earlier value, normally "300", and the
                // message goes through JString.ReplaceAll before being returned.
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                    strMsg,
                                                    "data",
                                                    _json.ToString().TrimEnd(',')
                                                   );

        }
        public string ZskGetlb2()
        {
            string zsktype = Context.Request["lb"];
            string jsonstrReternData = string.Empty;
            // Only lb=et has second-level categories, returned as a fixed id-to-name map. Any
            // other lb leaves strCode at "300" with an explanatory message.
            if (zsktype == "et")
            {
                jsonstrReternData = "{\"1\":\"新生儿\",\"2\":\"婴儿\",\"3\":\"幼儿\",\"5\":\"营养\",\"6\":\"发育\"}";
                strCode = "200";
            }
            else
                strMsg = "目前只支持 儿童的二级分类";

            // Uses AppCallBackCode rather than the CallBackCode used by the other methods. Keep
            // the helper when changing this response.
            return JGeneral.JString.AppCallBackCode(strCode,
                                                        strMsg,
                                                        "data",
                                                        jsonstrReternData.ToString()
                                                       );
        }
        /// <summary>
        /// App知识博客类别信息 zjid,zjid_f,jb,xh,dm,mc,fhmc,fhmcljf
        /// </summary>
        /// <returns></returns>
        public string ZskGetLblist()
        {
            try
            {
                #region 一些参数的空判断
                string czyid = Context.Request["czyid"];
                string czyxm = Context.Request["czyxm"];
                string czymm = Context.Request["czymm"];


                // The three operator values are only checked for being non-empty; the query below
                // does not use them.
                if (String.IsNullOrEmpty(czyid)) strMsg += "操作员身份不有为宽 !";
                if (String.IsNullOrEmpty(czyxm)) strMsg += "操作员姓名不能为空!";
                if (String.IsNullOrEmpty(czymm)) strMsg += "操作员密码!";

                #endregion
                if (String.IsNullOrEmpty(strMsg))
                {
                    // Returns all categories with zt=0 and ty=0, ordered by zjid and then xh,
                    // serialized as one JSON array.
                    string sql = "select zjid,zjid_f,jb,xh,dm,mc,fhmc,fhmcljf from "
                            + _dataBaseName + ".dbo.dm_jswk_zsk_lb where zt=0 and ty=0 order by zjid,xh";

                    DataTable dt = JDBGeneral.DbHelper.Query(sql).Tables[0];
                    _json.Append(JGeneral.JsonHelper.SerializeObject(dt));
                    dt.Dispose();

                    strCode = "200";
                    strMsg = strMsg + "数据获取成功";
                }
            }
            catch (Exception ex)
            {
                // An exception message is appended to strMsg, and strCode stays "300".
                strMsg = strMsg + ex.Message;
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                     strMsg,
                                                     "data",
                                                     _json.ToString().TrimEnd(',')
                                                    );

        }
        /*
         * 通过公式文章标识符返回单片公式地址 
         */
        public string ZskGetoneart()
        {
            #region "Doc 文档说明"
            /*
            解析一个网页中包含一种特殊内容心得体会
            访问一个页面并存为字符串对象
            载入字符串对象
            首先肯定可以得到文章的标题，进一步分析还可以分析出几个特征性的位置
            开始标识->结束标识
            比如在本项目中 <%开始标记%>标签开始内容<%结束标记标思%>
            */
            #endregion
            // 相对URL地址与绝对URL地址，及HTML模版文件
            string strClientData = String.Empty;
            JObject jsonAll = new JObject();
            try
            {
                // zsid is required. Without it strMsg is set and strCode stays "300".
                if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有提供文件值";
                else
                {
                    string work_id = Context.Request["zsid"];
                    // The page address is the trimmed wz_url plus "/" plus wjm. A null wz_url
                    // gives just wjm, and a null wjm gives an empty file part. For example, wz_url
                    // "base " and wjm "x.htm" give "base/x.htm".
                    string urlsql = "select case when wz_url IS null then '' else RTRIM(wz_url)+'/' end +ISNULL(wjm,'') as wj from "
                                            + _dataBaseName + ".dbo.dm_jswk_zsk ";
                    urlsql = urlsql + " where zsid='" + EscapeSqlText(work_id) + "'";

                    // GetSingle returning null means no row matched. That goes to the "no article
                    // body" branch with strCode "200".
                    object holdurl = JDBGeneral.DbHelper.GetSingle(urlsql);

                    if (holdurl != null)
                    {
                        try
                        {
                            string url_register = holdurl.ToString();
                            // 访问一个HTML页面
                            WebClient MyWebClient = new WebClient();
                            string WebProcessStr = String.Empty;
                            // Fetches the article page over the network. A failed download throws
                            // into the inner catch, which sets strMsg and leaves strCode at "300".
                            WebProcessStr = MyWebClient.DownloadString(url_register); //发出请求,并返回页面文档
                            if (WebProcessStr.Length > 0)
                            {
                                //加载当前的字符串
                                HtmlDocument doc1 = new HtmlDocument();
                                doc1.LoadHtml(WebProcessStr);
                                strClientData = "{";
                                // The title is taken from the element with id gswk_title, with
                                // every whitespace character removed, including spaces.
                                // Backslashes are doubled before quotes are escaped, so the
                                // backslashes added for quotes are not doubled again.
                                HtmlNode hninnerhtml1 = doc1.GetElementbyId("gswk_title");
                                if (hninnerhtml1 != null)
                                    strClientData = strClientData + "\"article_title\":\"" + hninnerhtml1.InnerHtml.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",";
                                HtmlNode hninnerhtml2 = doc1.GetElementbyId("gswk_body");
                                if (hninnerhtml2 != null)
                                {
                                    // The body comes from the element with id gswk_body. It keeps
                                    // its spaces but loses line breaks and tabs. It is escaped the
                                    // same way as the title, and single quotes are also escaped.
                                    string cCheXiao1 = hninnerhtml2.InnerHtml.Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
                                    cCheXiao1 = Regex.Replace(cCheXiao1, @"[\n\r]", "");
                                    strClientData = strClientData + "\"article_content\":\"" + cCheXiao1 + "\"";
                                }
                                strClientData = strClientData + "}";
                                // strCode becomes "200" before the record query. A failure in that
                                // query therefore still returns "200", with the extracted content
                                // and the error text.
                                strCode = "200";
                                // Loads the article's full record row. It is serialized as a JSON
                                // array and stored under zskJl in jsonAll, which becomes _json.
                                string sqllb = @"select zsid,lbid,xh,bt,dy,tps,bj,lj_dir,lj_url,wz_dir,wz_url,img_url,img1,img2,img3,wjm,jj,sh,shsj,shczyxm,bh,bhsj,bhczyxm,bhsm,bhxg,cjrq from "
                                       + _dataBaseName + ".dbo.dm_jswk_zsk where zsid='" + EscapeSqlText(work_id) + "'";
                                DataTable dtlb = JDBGeneral.DbHelper.Query(sqllb).Tables[0];
                                dtlb.Dispose();
                                JArray jPlan = JArray.Parse(JsonHelper.SerializeObject(dtlb));
                                jsonAll.Add("zskJl", jPlan);
                                _json.Append(JsonHelper.SerializeObject(jsonAll));
                            }
                            else
                            {
                                strCode = "200";
                                strMsg = "没有找到定义的文件文件！";
                            }
                        }
                        catch (Exception ex)
                        {
                            strMsg = JString.ReplaceAll(ex.Message.ToString());
                        }
                    }
                    else
                    {
                        strCode = "200";
                        strMsg = "给定的文章标识符没有定义文章主体！";
                    }

                }
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }

            string jsonresult = JGeneral.JString.CallBackCode(strCode,
                                                                 strMsg,
                                                                 "data",
                                                                 strClientData.ToString().TrimEnd()
                                                                );

            // TrimEnd removes every trailing "}", not just one. Then one "}" is put back before
            // the added zskRecord member and one after it, so the result depends on how many
            // closing braces CallBackCode emits.
            jsonresult = jsonresult.TrimEnd('}');
            jsonresult = jsonresult + "},\"zskRecord\":" + _json.ToString() + "}";
            return jsonresult;
        }
        public string ZskSetscj()
        {
            string strClientData = String.Empty;
            // The checks are chained with else, so only the first missing parameter is reported.
            if (String.IsNullOrEmpty(Context.Request["userid"])) strMsg = "没有提供登录者帐号";
            else if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有提供收藏的文章";
            else if (String.IsNullOrEmpty(Context.Request["czfs"])) strMsg = "没有提供操作方式";
            else
            {
                string userid = EscapeSqlText(Context.Request["userid"]);
                string zsid = EscapeSqlText(Context.Request["zsid"]);
                string czfs = Context.Request["czfs"];
                try
                {
                    // czfs=sc adds a favorite only if the user and article pair is not already
                    // stored, so repeating the call adds no duplicate. The insert lists values by
                    // position, so it relies on the table's column order being userid, zsid, time.
                    if (czfs == "sc")
                    {
                        string sql = "if not exists (select * from " + _dataBaseName + ".dbo.sj_jswk_zssc where userid='" + userid + "' and zsid='" + zsid + "')  ";
                        sql = sql + " insert " + _dataBaseName + ".dbo.sj_jswk_zssc values('" + userid + "','" + zsid + "',getdate())";
                        JDBGeneral.DbHelper.ExecuteSql(sql);
                        strCode = "200";
                        strClientData = "\"已收藏\"";
                    }
                    else
                    {
                        // Any czfs other than "sc" is a status query that returns "1" if the
                        // favorite exists and "0" otherwise, as a quoted JSON string.
                        string sql = "if exists (select * from " + _dataBaseName + ".dbo.sj_jswk_zssc where userid='" + userid + "' and zsid='" + zsid + "')  select 1 as sc else" +
                                    "	select 0 as sc";
                        object ohold = JDBGeneral.DbHelper.GetSingle(sql);
                        // If GetSingle returns null, strCode stays "300" and the result is empty.
                        if (ohold != null)
                        {
                            strCode = "200";
                            strClientData = "\"" + ohold.ToString() + "\"";
                        }
                    }

                }
                catch (Exception ex)
                {
                    strMsg = ex.Message.ToString();
                }
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                        strMsg,
                                                        "result",
                                                        strClientData.TrimEnd(',')
                                                       );
        }
        public string ZskSaveZspl()
        {
            string strClientData = String.Empty;
            if (String.IsNullOrEmpty(Context.Request["userid"])) strMsg = "没有提供登录者帐号";
            else if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有提供收藏的文章";
            else if (String.IsNullOrEmpty(Context.Request["pl"])) strMsg = "没有提供评论内容";
            else
            {
                try
                {
                    string userid = EscapeSqlText(Context.Request["userid"]);
                    string zsid = EscapeSqlText(Context.Request["zsid"]);
                    string pl = EscapeSqlText(Context.Request["pl"]);
                    // The comment id comes from JImportData.GetTableid with the key "jswk". The
                    // time is set by the database with getdate().
                    string sql = "insert " + _dataBaseName + ".dbo.sj_jswk_zspl (plid,userid,zsid,plsj,pl) values ('" +
                                 JDBGeneral.JImportData.GetTableid("jswk") + "','" + userid + "','" + zsid + "',getdate()" +
                                  ",'" + pl + "')";
                    JDBGeneral.DbHelper.ExecuteSql(sql);
                    strCode = "200";
                    strClientData = "\"ok\"";

                }
                catch (Exception ex)
                {
                    // Failure still reports "200". The client tells it apart by the "提交失败" result
                    // and the error text in strMsg.
                    strClientData = "\"提交失败\"";
                    strCode = "200";
                    // The error text is stripped of line breaks and tabs. Backslashes are doubled
                    // before quotes are escaped, so it can sit inside a JSON string.
                    strMsg = ex.Message.ToString().Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                    strMsg = Regex.Replace(strMsg, @"[\n\r]", "");

                }
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                        strMsg,
                                                        "result",
                                                        strClientData.TrimEnd(',')
                                                       );
        }
        public string ZskGetZspllist()
        {
            string strClientData = String.Empty;
            if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有提供收藏的文章";
            else
            {
                string zsid = EscapeSqlText(Context.Request["zsid"]);
                try
                {

                    StringBuilder strsql = new StringBuilder();
                    // Columns are renamed to the comments_* and u_* names the app reads.
                    strsql.Append(@"select plid as comments_id,pl as comments_contents,add_ip as comments_ip,plsj as comments_date");
                    // The left join keeps comments whose user has no app-user row. Those get the
                    // anonymous default name, and a default face image when face_img is null or
                    // empty.
                    strsql.Append(",case when appuser.nc IS null then '匿名用户' else appuser.nc end as u_name");
                    strsql.Append(@", case when ISNULL(appuser.face_img, '')= '' then 'http://media.example/jswk/zsk/pic/public/jswk_face.jpg' else appuser.face_img end as u_face");
                    strsql.Append(" from " + _dataBaseName + ".dbo.sj_jswk_zspl zspl left join " + JDBGeneral.DbHelper._DataBaseDm + ".dbo.dm_app_user appuser on zspl.userid = appuser.userid ");
                    strsql.Append(" where zsid='" + zsid + "'");
                    // Comments are ordered oldest first by plsj.
                    strsql.Append(" order by zspl.plsj");

                    DataTable dtlb = JDBGeneral.DbHelper.Query(strsql.ToString()).Tables[0];
                    strCode = "200";
                    strMsg = "ok";
                    strClientData = JString.DataTableToJson(dtlb);
                    strClientData = Regex.Replace(strClientData, @"[\n\r]", "");
                    // Line breaks are removed from DataTableToJson's output, and the result is
                    // wrapped in brackets to form the array.
                    strClientData = "[" + strClientData + "]";
                }
                catch (Exception ex)
                {

                    // Errors return "200" with the exception text in strMsg and a fixed error
                    // object as data.
                    strCode = "200";
                    strMsg = ex.Message.ToString();
                    strClientData = "{\"errmsg\";\"获取评论失败\"}";
                }
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                        strMsg,
                                                        "data",
                                                        strClientData.TrimEnd(',')
                                                       );
        }
        public string ZskSaveZsyd()
        {
            string strClientData = String.Empty;
            // bk is read and escaped before validation. When it is present, it is stored with the
            // read record.
            string bk = EscapeSqlText(Context.Request["bk"]);
            //阅读类别 文章/视频/版块
            if (String.IsNullOrEmpty(Context.Request["userid"])) strMsg = "没有提供登录用户信息";
            else if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有提供文章/版块信息";
            else if (String.IsNullOrEmpty(Context.Request["lb"])) strMsg = "没有提供类别信息";
            else
            {
                string lb = EscapeSqlText(Context.Request["lb"]);
                string zsid = EscapeSqlText(Context.Request["zsid"]);
                string sql = string.Empty;
                try
                {
                    // There are four cases. Without bk, lb=bk maps a board code to its id first,
                    // and any other lb stores zsid as given. With bk, both lb cases run the same
                    // insert, which also sets the bk column.
                    if (String.IsNullOrEmpty(bk))
                    {
                        if (lb == "bk")
                        {
                            // zsid is treated as a board code dm and looked up in the
                            // _DataBaseEtbj database. The first match's zjid is what gets stored
                            // as zsid.
                            sql = "select top 1 zjid from " + JDBGeneral.DbHelper._DataBaseEtbj + ".dbo.dm_jswk_bk where dm='" + zsid + "'";

                            object objbkid = JDBGeneral.DbHelper.GetSingle(sql);
                            // For an unknown board the result is the bare message text, not a
                            // quoted JSON string like "\"ok\"". strCode is still "200".
                            if (objbkid == null) { strCode = "200"; strClientData = "没有提交的版块定义"; }
                            else
                            {
                                sql = "insert " + _dataBaseName + ".dbo.sj_jswk_zsyd (lb,userid,zsid,ydsj) values ('" + lb + "','" + EscapeSqlText(Context.Request["userid"]) + "','" + EscapeSqlText(objbkid.ToString()) + "',getdate())";
                                JDBGeneral.DbHelper.ExecuteSql(sql);
                                strCode = "200";
                                strClientData = "\"ok\"";
                            }
                        }
                        else
                        {
                            sql = "insert " + _dataBaseName + ".dbo.sj_jswk_zsyd (lb,userid,zsid,ydsj) values ('" + lb + "','" + EscapeSqlText(Context.Request["userid"]) + "','" + zsid + "',getdate())";
                            JDBGeneral.DbHelper.ExecuteSql(sql);
                            strCode = "200";
                            strClientData = "\"ok\"";
                        }
                    }
                    else
                    {
                        if (lb == "bk")
                        {
                            sql = "insert " + _dataBaseName + ".dbo.sj_jswk_zsyd (lb,userid,zsid,ydsj,bk) values ('" + lb + "','" + EscapeSqlText(Context.Request["userid"]) + "','" + zsid + "',getdate(),'" + bk + "')";
                            JDBGeneral.DbHelper.ExecuteSql(sql);
                            strCode = "200";
                            strClientData = "\"ok\"";
                        }
                        else
                        {
                            sql = "insert " + _dataBaseName + ".dbo.sj_jswk_zsyd (lb,userid,zsid,ydsj,bk) values ('" + lb + "','" + EscapeSqlText(Context.Request["userid"]) + "','" + zsid + "',getdate(),'" + bk + "')";
                            JDBGeneral.DbHelper.ExecuteSql(sql);
                            strCode = "200";
                            strClientData = "\"ok\"";
                        }

                    }
                }
                catch (Exception ex)
                {
                    strClientData = "\"提交失败\"";
                    strCode = "200";
                    strMsg = ex.Message.ToString().Replace("\n", "").Replace("\t", "").Replace("\r", "").Replace("\\", "\\\\").Replace("\"", "\\\"");
                    strMsg = Regex.Replace(strMsg, @"[\n\r]", "");
                }
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                        strMsg,
                                                        "result",
                                                        strClientData.TrimEnd(',')
                                                       );
        }
        public string ZskSetpj()
        {
            string strClientData = String.Empty;
            string bk = EscapeSqlText(Context.Request["bk"]);
            string userid = "";
            if (String.IsNullOrEmpty(Context.Request["zsid"])) strMsg = "没有评价的对象";
            else if (String.IsNullOrEmpty(Context.Request["czfs"])) strMsg = "没有提供操作方式";
            else
            {
                // A missing userid falls back to appid, so anonymous app users can still rate.
                if (!String.IsNullOrEmpty(Context.Request["userid"])) userid = Context.Request["userid"];
                else userid = Context.Request["appid"];
                string zsid = EscapeSqlText(Context.Request["zsid"]);
                string czfs = Context.Request["czfs"];
                // add_ip holds a SQL literal: the quoted, escaped address, or the word null when
                // absent. It is inserted into the statements below without extra quotes.
                string add_ip = "null";
                if (String.IsNullOrEmpty(Context.Request["add_ip"]) == false)
                {
                    add_ip = "'" + EscapeSqlText(Context.Request["add_ip"]) + "'";
                }
                try
                {
                    // czfs=pj records a rating. Any other czfs returns the current like status and
                    // count.
                    if (czfs == "pj")
                    {
                        if (String.IsNullOrEmpty(Context.Request["pj"])) strMsg = "没有提供评价内容";
                        else if (userid == "" & add_ip == "null")
                        {
                            strMsg = "无法确定你的身份";
                            strCode = "200";
                            strClientData = "no";
                        }
                        else
                        {
                            string sAndIP = string.Empty;
                            // The guest account jswk_yk is identified by add_ip. Every other user
                            // is identified by userid.
                            if (userid == "jswk_yk")
                                sAndIP = " add_ip=" + add_ip ?? "";
                            else sAndIP = " userid='" + EscapeSqlText(userid) + "'";
                            string pj = string.Empty;
                            // pj=lj is stored as 0. Any other pj value is stored as 1, which is
                            // the value the like counts read.
                            if (Context.Request["pj"] == "lj") pj = "0"; else pj = "1";
                            string sql = string.Empty;
                            if (String.IsNullOrEmpty(bk))
                            {
                                // A row is inserted only if the same identity has not already
                                // given the same pj value to this article. Repeated likes
                                // therefore add nothing.
                                sql = "if not exists (select * from " + _dataBaseName + ".dbo.sj_jswk_zspj where "
                                            + sAndIP + " and zsid='" + zsid + "' and pj=" + pj + ")  ";
                                sql = sql + " insert " + _dataBaseName + ".dbo.sj_jswk_zspj (userid,zsid,pjsj,add_ip,pj) values('"
                                            + EscapeSqlText(userid) + "','" + zsid + "',getdate()," + add_ip + ",'" + pj + "')";
                            }
                            else
                            {
                                // With bk, the duplicate check compares the first two characters
                                // of the stored bk with the request's bk. A request bk of "ab"
                                // matches a stored "abc", while a request bk longer than two
                                // characters matches no row.
                                sql = "if not exists (select * from " + _dataBaseName + ".dbo.sj_jswk_zspj where "
                                        + sAndIP + " and zsid='" + zsid + "' and pj=" + pj + " and left(isnull(bk,''),2)='" + bk + "' )";
                                sql = sql + " insert " + _dataBaseName + ".dbo.sj_jswk_zspj (userid,zsid,pjsj,add_ip,pj,bk) values('"
                                        + EscapeSqlText(userid) + "','" + zsid + "',getdate()," + add_ip + ",'" + pj + "','" + bk + "')";
                            }

                            JDBGeneral.DbHelper.ExecuteSql(sql);
                            strCode = "200";
                            strClientData = "\"ok\"";
                        }

                    }
                    else
                    {
                        // A guest without add_ip cannot be told apart from other guests. It gets a
                        // plain-text reply with strCode "200".
                        if (userid == "jswk_yk" & add_ip == "null")
                        {
                            strCode = "200";
                            strClientData = "无法识别你的身份";
                        }
                        else
                        {
                            string sAndIP = string.Empty;
                            if (userid == "jswk_yk") sAndIP = " add_ip=" + add_ip;
                            else sAndIP = " userid='" + EscapeSqlText(userid) + "'";
                            // Returns one row. bezan is 1 if this identity has a pj=1 row for the
                            // article, and zan_count counts all pj=1 rows for it.
                            string sql = "select case when exists(select * from " + _dataBaseName + ".dbo.sj_jswk_zspj where " + sAndIP
                                            + " and zsid='" + zsid + "' and pj=1 ) then 1 else 0 end as bezan";
                            sql = sql + " ,(select COUNT(*) from " + _dataBaseName + ".dbo.sj_jswk_zspj where zsid = '" + zsid + "' and pj = 1) as zan_count";
                            DataTable dtlb = JDBGeneral.DbHelper.Query(sql).Tables[0];
                            strClientData = JString.DataTableToJson(dtlb);
                            strCode = "200";
                            strClientData = "[" + strClientData.ToString() + "]";
                        }
                    }

                }
                catch (Exception ex)
                {
                    strMsg = ex.Message.ToString();
                }
            }
            return JGeneral.JString.CallBackCode(strCode,
                                                        strMsg,
                                                        "result",
                                                        strClientData.TrimEnd(',')
                                                       );
        }
        public string ZskUpOneFile()
        {
            try
            {
                string czyid = Context.Request.Form["czyid"];
                string czyxm = Context.Request.Form["czyxm"];
                string wjlx = Context.Request.Form["wjlx"];
                string lj = Context.Request.Form["lj"];
                string wjm = Context.Request.Form["wjm"];
                string wjlr = Context.Request.Form["wjlr"];
                string novo = string.Empty;
                string wjwybs = string.Empty;

                #region 1参数空值判断
                // Checks are joined into strMsg. Processing continues below even when some fail,
                // and the combined result is tested in step 4.
                if (String.IsNullOrEmpty(czyid)) strMsg += "操作员身份不有为宽 ；";
                if (String.IsNullOrEmpty(czyxm)) strMsg += "操作员姓名不能为空；";
                if (String.IsNullOrEmpty(wjlx)) strMsg += "文件类型不能为空；";
                if (String.IsNullOrEmpty(lj)) strMsg += "网络位置不能为空；";
                else if (lj.Contains("..")) strMsg += "网络位置不合法；";
                if (wjlx != "art" && wjlx != "pic") strMsg += "当前文件类型只能是“art”和“pic”";
                if (wjlx == "art" && String.IsNullOrEmpty(wjlr)) strMsg += "文章内容不能为空！";

                #endregion

                #region 2文件位置远程上传路径组合
                // The base file name comes from JImportData.GetTableid(czyid). It is computed
                // before the validation result is checked.
                string ermcorde = JDBGeneral.JImportData.GetTableid(czyid);
                string fileName = ermcorde;

                // wzurl is the address returned to the client. folderPath is where the file is
                // written. Both end in wjlx/lj/.
                string wzurl = getZskRootUrl() + wjlx + "/" + lj + "/";
                string folderPath = getZskCurrMedir() + wjlx + "/" + lj + "/";
                #endregion

                #region 3参数解析
                HttpFileCollection files = Context.Request.Files;
                string strLujing = String.Empty;
                string file1 = String.Empty;
                string file0 = String.Empty;

                string WJM = string.Empty;
                HttpPostedFile file = null;
                // An article is saved as the generated id plus ".htm". A picture needs an uploaded
                // file, and only the first file in the request is used.
                if (wjlx == "art") fileName = fileName + ".htm";
                else
                {
                    if (files.Count == 0) strMsg += "上传文件不能为空；";
                    else
                    {
                        file = files[0];
                        WJM = Path.GetFileNameWithoutExtension(file.FileName);
                        strLujing = Path.GetExtension(file.FileName);
                        // The extension is compared in lower case, so "A.PNG" passes. A name with
                        // no extension gives an empty string and is rejected.
                        if (Array.IndexOf(new string[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }, strLujing.ToLowerInvariant()) < 0) strMsg += "上传文件类型不支持；";
                        // The saved name is the generated id followed by the original file name.
                        // For an upload "a.png" it becomes the id plus "a.png".
                        fileName = fileName + Path.GetFileName(file.FileName);  //将图片名称用科室编码、时间随机数、文件原名组合
                    }
                }
                #endregion

                #region 4数据处理
                if (String.IsNullOrEmpty(strMsg))
                {
                    strCode = "200";
                    // Each of the folder, URL and file name must be at most 100 characters.
                    // strCode is already "200", so an over-long name returns "200" with a message
                    // and no data.
                    if (folderPath.Length <= 100 && wzurl.Length <= 100 && fileName.Length <= 100)
                    {
                        if (wjlx == "art")
                        {
                            // Opens the file in append mode, so an existing file of the same name
                            // gets the new content added at its end. Encoding.UTF8 writes a
                            // byte-order mark at the start of a new file.
                            StreamWriter nFile = new StreamWriter(folderPath + fileName, true, System.Text.Encoding.UTF8);
                            nFile.WriteLine(wjlr);
                            nFile.Close();
                        }
                        else file.SaveAs(folderPath + fileName);

                        strMsg += "上传成功";

                        #region 5输出到压缩json

                        // The client gets the folder URL and the file name separately and joins
                        // them to reach the file.
                        JObject jsonTmp = new JObject();
                        jsonTmp.Add("url", wzurl);
                        jsonTmp.Add("filename", fileName);

                        _json.Append(JsonHelper.SerializeObject(jsonTmp));
                        #endregion
                    }
                    else strMsg += "文件名称(或位置）超长啦；";
                }
                else
                {
                    // Failed validation returns "300" with the collected messages, which are also
                    // copied into resultMsg.
                    resultMsg = strMsg;
                    strCode = "300";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception replaces strMsg with its message. strCode keeps whatever value it
                // had reached.
                strMsg = ex.Message;

            }

            return JGeneral.JString.CallBackCode(strCode,
                                                       strMsg,
                                                       "data",
                                                       _json.ToString().TrimEnd(',')
                                                      );
        }
        #endregion
        #region "私有方法
        #endregion
    }
}

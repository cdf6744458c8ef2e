/*
 * Builds JSON text for client requests about the scoring elements stored in dm_ycf_gwys_fsfj: the
 * other elements in one element's group, a nested element tree, and the elements recorded for one
 * record. The public methods append their JSON to the shared _json builder, set strCode and
 * strMsg, and hand all three to JString.CallBackCode, which wraps the data in square brackets.
 * They depend on _json holding nothing from an earlier call. FnbjGwdmFsfjChildren and GetGwys
 * return bare comma-separated objects for a caller to wrap. The private data-contract classes only
 * carry fields, and GetYz turns a date span into a count of weeks or days.
 */
using JGeneral;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.SessionState;
using AppPublic;
using Etcommfunc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using db;
using HtmlAgilityPack;
using dbll;
using dbsql;
using JDBGeneral;

namespace AppMobile
{
    /// <summary>
    /// App业务主功能类
    /// </summary>
    public partial class AMS_Yw
    {

        #region 其它通用业务




        /// <summary>
        /// Splits the whole-day span from rq1 to rq2 into a display string yz and a number yz2, in
        /// weeks when _yzdw is "周" and in days for any other unit.
        /// </summary>
        private void GetYz(DateTime rq1, DateTime rq2, string _yzdw, out string yz, out int yz2)
        {
            yz = string.Empty;
            yz2 = 0;
            DateTime begin = rq1;
            DateTime end = rq2;
            TimeSpan ts = end - begin;
            // TimeSpan.Days counts whole days only, so a span of 9 days and 23 hours gives 9. If
            // rq2 is earlier than rq1 the count is negative.
            int dt = ts.Days;
            if (_yzdw == "周")
            {
                // Worked example: a 17-day span gives num 2, yssum 14 and ys 3, so yz is "2+3" and
                // yz2 is 2. A 14-day span leaves ys at 0, so yz is just "2". Integer division
                // truncates toward zero, so -10 days gives num -1 and ys -3, and yz is "-1+-3".
                int num = dt / 7;
                int yssum = num * 7;
                int ys = dt - yssum;
                yz2 = num;
                if (ys == 0)
                {
                    yz = num.ToString();
                }
                else
                {
                    yz = num.ToString() + "+" + ys.ToString();
                }
            }
            else
            {
                // For any unit other than "周", the two outputs hold the same day count.
                yz2 = dt;
                yz = dt.ToString();
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal.
        /// Convert.ToString turns null into an empty string, so a null value becomes ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Wraps a column name in square brackets and doubles any closing bracket inside it. A null
        /// name becomes "[]".
        /// </summary>
        private static string SqlColumn(string column)
        {
            return "[" + (column ?? string.Empty).Replace("]", "]]") + "]";
        }
        #endregion



        /// <summary>
        /// 获取同组的其它评分因素，按转归方向排序
        /// </summary>
        /// <returns></returns>
        public string FnbjGywsGwzgYsLoad()
        {

            try
            {
                string sql = string.Empty;
                // ysid is the code of the element whose group members are wanted. If it is missing
                // or matches no row, GetModel's result decides whether a query runs at all.
                string dm = Context.Request["ysid"];
                // Only the exact value "加重" sorts by pf in descending order. Any other value, or a
                // missing parameter, sorts ascending.
                string orderby = Context.Request["gwzg"] == "加重" ? "desc" : "asc";

                var gwys = dbll.bDmycfgwysfsfj.GetModel(dm);
                if (gwys != null)
                {
                    // Picks the other active elements that share the looked-up element's yshc_dm
                    // group, leaving out that element itself, so the list holds its alternatives
                    // ordered by score.
                    sql = "select dm as value,mc as text from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj where yz=1 and hc=0 and yshc=1 and yshc_dm='" + SqlText(gwys.yshc_dm) + "' and dm<>'" + SqlText(gwys.dm) + "' and zt=0 and zdpd=1 order by pf " + orderby + "";
                }
                // When no element was found, sql stays empty and no query runs, but the call still
                // reports success and the data is "[]".
                if (!string.IsNullOrEmpty(sql))
                {
                    DataTable dtShzt = DbHelper.Query(sql).Tables[0];
                    _json.Append(JString.DataTableToJson(dtShzt));
                }
                strCode = JString._ok;
                strMsg = "数据获取成功";

            }
            catch (Exception ex) { strMsg = JString.ReplaceAll(ex.Message.ToString()); }

            // Any trailing comma is trimmed before the data is wrapped in brackets. When an
            // exception is caught, only strMsg is set here and strCode keeps whatever value it
            // held before.
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 获取分数元素datatable-tree
        /// </summary>
        /// <returns></returns>
        public string FnbjGwdmTree()
        {
            try
            {
                // "-1" is used as the dm_f of the top-level elements, so the whole tree is built
                // from that root by recursion.
                _json.Append(FnbjGwdmFsfjChildren("-1"));
                strCode = JString._ok;
                strMsg = "数据加载成功";
            }
            catch (Exception ex) { strMsg = JString.ReplaceAll(ex.Message.ToString()); }
            // The children builder ends every object with a comma, and trimming here removes the
            // last one so the array is valid.
            return JString.CallBackCode(strCode, strMsg, "data", "[" + _json.ToString().TrimEnd(',') + "]");
        }

        /// <summary>
        /// 递归获取分数元素子集数据-树形节点
        /// </summary>
        /// <param name="_dm_f">父级元素信息</param>
        /// <returns></returns>
        private string FnbjGwdmFsfjChildren(string _dm_f)
        {
            // Returns the active (zt=0, ty=0) elements whose dm_f equals _dm_f as comma-terminated
            // JSON objects, with no surrounding brackets, so each caller must trim and wrap the
            // result.
            StringBuilder JsonJBSJ = new StringBuilder();
            //查询子元素
            DataTable dtChildrens = DbHelper.Query("select *,'0' as gd,yshc,yshc_dm,zdpd,xh from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj where zt=0 and ty=0 and dm_f='" + SqlText(_dm_f) + "'").Tables[0];
            DataTable dtChildren = new DataTable();

            // Each row takes one of three forms: a closed node whose children come from one extra
            // query, a leaf, or a closed node whose children come from recursion.
            // Convert.ToBoolean throws on a DBNull yz or hc, and the exception reaches
            // FnbjGwdmTree's catch.
            foreach (DataRow dr in dtChildrens.Rows)
            {
                if (Convert.ToBoolean(dr["yz"]))//元素有值
                {

                    if (Convert.ToBoolean(dr["hc"]))//当前项后接附加数据
                    {
                        // The extra rows are fetched one level deep only, with yz=1, and are
                        // emitted as flat rows with isChildren set to 1. They are not expanded
                        // further.
                        dtChildren = DbHelper.Query("select dm as id,mc as text,dm_f,hc,zx,ys,ys_font,convert(bit,1) as isChildren,'1' as yz,mc,'-' as pf,'0' as gd,yshc,yshc_dm,zdpd,xh from " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj where zt=0 and ty=0 and dm_f='" + SqlText(dr["dm"]) + "' and yz=1").Tables[0];

                        // The bool false in slot 8 is written as "False". The nested rows pass
                        // through DataTableToJson and are wrapped in brackets without further
                        // trimming.
                        JsonJBSJ.AppendFormat("{{\"id\":\"{0}\",\"text\":\"{1}\",\"yz\":\"{2}\",\"hc\":\"{3}\",\"ys\":\"{4}\",\"ys_font\":\"{5}\",\"state\":\"{6}\",\"dm_f\":\"{7}\",\"isChildren\":\"{8}\",\"mc\":\"{9}\",\"pf\":\"{10}\",\"zx\":\"{11}\",\"gd\":\"{12}\",\"yshc\":\"{13}\",\"yshc_dm\":\"{14}\",\"zdpd\":\"{15}\",\"xh\":\"{16}\",\"children\":{17}}},",
                            dr["dm"], dr["mc"], "1", dr["hc"], dr["ys"], dr["ys_font"], "closed", dr["dm_f"], false, dr["mc"], dr["pf"], dr["zx"], dr["gd"], dr["yshc"], dr["yshc_dm"], dr["zdpd"], dr["xh"], "[" + JString.DataTableToJson(dtChildren) + "]");
                    }
                    else
                    {
                        // A leaf has no state or children keys, but it carries jb, which the other
                        // two forms leave out.
                        JsonJBSJ.AppendFormat("{{\"id\":\"{0}\",\"text\":\"{1}\",\"yz\":\"{2}\",\"jb\":\"{3}\",\"pf\":\"{4}\",\"ys\":\"{5}\",\"ys_font\":\"{6}\",\"hc\":\"{7}\",\"dm_f\":\"{8}\",\"mc\":\"{9}\",\"isChildren\":\"{10}\",\"zx\":\"{11}\",\"gd\":\"{12}\",\"yshc\":\"{13}\",\"yshc_dm\":\"{14}\",\"zdpd\":\"{15}\",\"xh\":\"{16}\"}},",
                            dr["dm"], dr["mc"], "1", dr["jb"], dr["pf"], dr["ys"], dr["ys_font"], dr["hc"], dr["dm_f"], dr["mc"], false, dr["zx"], dr["gd"], dr["yshc"], dr["yshc_dm"], dr["zdpd"], dr["xh"]);
                    }
                }
                else//元素无值
                {

                    // The recursive call returns comma-terminated objects, so they are trimmed
                    // before being bracketed as this node's children. The recursion goes as deep
                    // as the dm_f chain does.
                    JsonJBSJ.AppendFormat("{{\"id\":\"{0}\",\"text\":\"{1}\",\"yz\":\"{2}\",\"hc\":\"{3}\",\"ys\":\"{4}\",\"ys_font\":\"{5}\",\"state\":\"{6}\",\"dm_f\":\"{7}\",\"isChildren\":\"{8}\",\"mc\":\"{9}\",\"pf\":\"{10}\",\"zx\":\"{11}\",\"gd\":\"{12}\",\"yshc\":\"{13}\",\"yshc_dm\":\"{14}\",\"zdpd\":\"{15}\",\"xh\":\"{16}\",\"children\":{17}}},",
                                  dr["dm"], dr["mc"], "0", dr["hc"], dr["ys"], dr["ys_font"], "closed", dr["dm_f"], false, dr["mc"], dr["pf"], dr["zx"], dr["gd"], dr["yshc"], dr["yshc_dm"], dr["zdpd"], dr["xh"], "[" + FnbjGwdmFsfjChildren(dr["dm"].ToString()).TrimEnd(',') + "]");
                }

            }
            dtChildren.Dispose();
            // A row with no matching children gives an empty string, which callers wrap as "[]".
            return JsonJBSJ.ToString();
        }
        /// <summary>
        /// 根据业务类型（yqgl,gwgl）获取已登记的分数元素信息
        /// </summary>
        /// <param name="name">字段名</param>
        /// <param name="ycfid">业务主键</param>
        /// <param name="lx">yqgl 按孕期管理数据查询，其它按高危数据查询</param>
        /// <returns></returns>
        private string GetGwys(string name, string ycfid, string lx)
        {
            // Gathers the scoring elements recorded against one record, matched on column name
            // equal to ycfid. It emits the plain elements first, then each element with attached
            // data followed by its correction sub-items, and returns them comma-joined with no
            // outer brackets.
            StringBuilder JsonCj = new StringBuilder();
            DataTable dtElement = new DataTable();
            DataSet dtChild = new DataSet();
            string strSql = string.Empty;
            // The key value has its quotes doubled here, since it is joined into both batch
            // statements directly rather than through SqlText.
            ycfid = (ycfid ?? string.Empty).Replace("'", "''");

            // "yqgl" reads the sj_yqgl_gwtz tables. Any other lx, including null, reads the
            // sj_ycf_gwycf tables, which alias gwycfysid as gwysid so both branches produce the
            // same gwysid key.
            if (lx == "yqgl")
            {
                //查询未被修正的元素
                strSql = "select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit, 1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwysid,gwys.zg,gwys.zg_sm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys on gwtz.gwtzid=gwys.gwtzid inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid = fsfj.dm where gwtz.zt=0 and gwys.zt = 0 and fsfj.zt = 0 and fsfj.zx = 0 and fsfj.hc = 0 and gwtz." + SqlColumn(name) + "='" + ycfid + "'";
                //获取后接附加数据的元素信息
                strSql += ";select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit, 1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwysid,gwys.gwtzid,gwys.zg,gwys.zg_sm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz gwtz inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys on gwtz.gwtzid=gwys.gwtzid  inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid = fsfj.dm where gwtz.zt=0 and gwys.zt = 0 and fsfj.zt = 0 and fsfj.zx = 0 and fsfj.hc = 1 and gwtz." + SqlColumn(name) + "='" + ycfid + "'";


                // The two statements run as one batch. Tables[0] holds elements with hc=0 and
                // Tables[1] holds elements with hc=1, and both exclude correction items (zx=1).
                dtChild = DbHelper.Query(strSql);
                if (dtChild.Tables[0].Rows.Count > 0)
                {
                    JsonCj.Append(JString.DataTableToJson(dtChild.Tables[0]) + ",");
                }
                // Only this second statement selects gwys.gwtzid, which the per-row correction
                // query needs to stay within the same record.
                foreach (DataRow dr in dtChild.Tables[1].Rows)
                {
                    // These rows were selected with '-' as pf, so the pf key is always "-" here.
                    JsonCj.AppendFormat("{{\"id\":\"{0}\",\"text\":\"{1}\",\"yz\":\"{2}\",\"jb\":\"{3}\",\"pf\":\"{4}\",\"ys\":\"{5}\",\"ys_font\":\"{6}\",\"hc\":\"{7}\",\"dm_f\":\"{8}\",\"mc\":\"{9}\",\"isChildren\":\"{10}\",\"zx\":\"{11}\",\"gd\":\"{12}\",\"yshc\":\"{13}\",\"yshc_dm\":\"{14}\",\"zdpd\":\"{15}\",\"xh\":\"{16}\",\"gwysid\":\"{17}\",\"zg\":\"{18}\",\"zg_sm\":\"{19}\",\"qxyx\":\"{20}\",\"jb\":\"{21}\"}},",
                          dr["id"], dr["mc"], "1", dr["jb"], dr["pf"], dr["ys"], dr["ys_font"], dr["hc"], dr["dm_f"], dr["mc"], false, dr["zx"], dr["gd"], dr["yshc"], dr["yshc_dm"], dr["zdpd"], dr["xh"], dr["gwysid"], dr["zg"], dr["zg_sm"], dr["qzyx"], dr["jb"]);
                    //查询元素的修正子项
                    dtElement = DbHelper.Query(("select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit,1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwysid,gwys.zg,gwys.zg_sm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys gwys inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and fsfj.zt=0 and fsfj.zx=1 and fsfj.hc=0 and gwtzid='" + SqlText(dr["gwtzid"]) + "' and fsfj.dm_f='" + SqlText(dr["id"]) + "'")).Tables[0];
                    // This comma is added only when the correction table has rows, so an empty
                    // table adds nothing to the list.
                    if (dtElement.Rows.Count > 0)
                    {
                        JsonCj.Append(JString.DataTableToJson(dtElement) + ",");
                    }
                }

            }
            else
            {
                //查询未被修正的元素
                strSql = "select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit, 1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwycfysid as gwysid,gwys.zg,gwys.zgsm as zg_sm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwycf inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_gwys gwys on gwycf.gwycfid=gwys.gwycfid inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid = fsfj.dm where gwycf.zt=0 and gwys.zt = 0 and fsfj.zt = 0 and fsfj.zx = 0 and fsfj.hc = 0 and gwycf." + SqlColumn(name) + "='" + ycfid + "'";
                //获取后接附加数据的元素信息
                strSql += ";select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit, 1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwycfysid as gwysid,gwys.gwycfid,gwys.zg,gwys.zgsm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf gwycf inner join " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_gwys gwys on gwycf.gwycfid=gwys.gwycfid  inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid = fsfj.dm where gwycf.zt=0 and gwys.zt = 0 and fsfj.zt = 0 and fsfj.zx = 0 and fsfj.hc = 1 and gwycf." + SqlColumn(name) + "='" + ycfid + "'";


                // This branch's second statement keeps the column name zgsm without an alias, so
                // the row loop below reads dr["zgsm"] where the yqgl branch reads dr["zg_sm"].
                dtChild = DbHelper.Query(strSql);
                if (dtChild.Tables[0].Rows.Count > 0)
                {
                    JsonCj.Append(JString.DataTableToJson(dtChild.Tables[0]) + ",");
                }
                // As in the yqgl branch, correction rows are looked up per element by gwycfid and
                // by dm_f equal to the element's id.
                foreach (DataRow dr in dtChild.Tables[1].Rows)
                {
                    JsonCj.AppendFormat("{{\"id\":\"{0}\",\"text\":\"{1}\",\"yz\":\"{2}\",\"jb\":\"{3}\",\"pf\":\"{4}\",\"ys\":\"{5}\",\"ys_font\":\"{6}\",\"hc\":\"{7}\",\"dm_f\":\"{8}\",\"mc\":\"{9}\",\"isChildren\":\"{10}\",\"zx\":\"{11}\",\"gd\":\"{12}\",\"yshc\":\"{13}\",\"yshc_dm\":\"{14}\",\"zdpd\":\"{15}\",\"xh\":\"{16}\",\"gwysid\":\"{17}\",\"zg\":\"{18}\",\"zg_sm\":\"{19}\",\"qxyx\":\"{20}\",\"jb\":\"{21}\"}},",
                          dr["id"], dr["mc"], "1", dr["jb"], dr["pf"], dr["ys"], dr["ys_font"], dr["hc"], dr["dm_f"], dr["mc"], false, dr["zx"], dr["gd"], dr["yshc"], dr["yshc_dm"], dr["zdpd"], dr["xh"], dr["gwysid"], dr["zg"], dr["zgsm"], dr["qzyx"], dr["jb"]);
                    //查询元素的修正子项
                    dtElement = DbHelper.Query(("select fsfj.dm as id,fsfj.mc as text,fsfj.dm_f,fsfj.hc,fsfj.zx,fsfj.ys,fsfj.ys_font,convert(bit,1) as isChildren,'1' as yz,fsfj.mc,'-' as pf,'0' as gd,fsfj.yshc,fsfj.yshc_dm,fsfj.zdpd,fsfj.xh,fsfj.jb,gwys.gwycfysid as gwysid,gwys.zg,gwys.zgsm as zg_sm,gwys.qzyx from " + DbHelper._DataBaseFnbj + ".dbo.sj_ycf_gwycf_gwys gwys inner join " + DbHelper._DataBaseFnbj + ".dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and fsfj.zt=0 and fsfj.zx=1 and fsfj.hc=0 and gwycfid='" + SqlText(dr["gwycfid"]) + "' and fsfj.dm_f='" + SqlText(dr["id"]) + "'")).Tables[0];
                    // The comma is appended only when the correction table has rows, the same as
                    // in the yqgl branch.
                    if (dtElement.Rows.Count > 0)
                    {
                        JsonCj.Append(JString.DataTableToJson(dtElement) + ",");
                    }
                }
            }
            dtElement.Dispose();
            dtChild.Dispose();
            // The trailing comma is removed here, and an empty result yields an empty string.
            return JsonCj.ToString().TrimEnd(',');
        }

        #region 干预业务

        /// <summary>
        /// With DataMember and no Name, each property's own name is its key in the serialized form,
        /// so renaming a property changes the contract.
        /// </summary>
        [DataContract]
        private class objJsr
        {

            [DataMember]
            public string js_czyid { get; set; }
            [DataMember]
            public string js_czyxm { get; set; }
            [DataMember]
            public string js_dwid { get; set; }
            [DataMember]
            public string js_dwmc { get; set; }
        }


        /// <summary>
        /// The same naming rule applies here: every property is a string and is serialized under
        /// its own name.
        /// </summary>
        [DataContract]
        private class objYqzl
        {
            [DataMember]
            public string hkdz_dqid { get; set; }
            [DataMember]
            public string jtzz_dqid { get; set; }
            [DataMember]
            public string dyb { get; set; }
            [DataMember]
            public string dybid { get; set; }
            [DataMember]
            public string name { get; set; }
        }

        /// <summary>
        /// zz, jz and th are bools, so they serialize as true or false rather than as strings.
        /// </summary>
        [DataContract]
        private class objGwzz
        {
            [DataMember]
            public string zc_dwid { get; set; }
            [DataMember]
            public string zc_dwmc { get; set; }
            [DataMember]
            public string zr_dwid { get; set; }
            [DataMember]
            public string zr_dwmc { get; set; }
            [DataMember]
            public bool zz { get; set; }
            [DataMember]
            public bool jz { get; set; }
            [DataMember]
            public bool th { get; set; }
            [DataMember]
            public string dyb { get; set; }
            [DataMember]
            public string dybid { get; set; }
            [DataMember]
            public string zc_ys { get; set; }
            [DataMember]
            public string zc_rq { get; set; }
            [DataMember]
            public string zr_ys { get; set; }
            [DataMember]
            public string zr_rq { get; set; }
            [DataMember]
            public string xm { get; set; }
            [DataMember]
            public string hkdz_dqid { get; set; }
            [DataMember]
            public string jtzz_dqid { get; set; }
        }
        #endregion

        #region 运控业务

        /// <summary>
        /// mcyj and rq are DateTime and dqyz is a byte, so unlike the other contract classes these
        /// members are not all strings.
        /// </summary>
        [DataContract]
        private class objYqGms
        {
            [DataMember]
            public string lbmc { get; set; }
            [DataMember]
            public string dyb { get; set; }
            [DataMember]
            public string dybid { get; set; }
            [DataMember]
            public string xm { get; set; }
            [DataMember]
            public string lxdh { get; set; }
            [DataMember]
            public DateTime mcyj { get; set; }
            [DataMember]
            public DateTime rq { get; set; }
            [DataMember]
            public byte dqyz { get; set; }

        }
        #endregion
    }
}

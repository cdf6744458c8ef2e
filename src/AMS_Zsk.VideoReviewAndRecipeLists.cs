/*
 * Handles mobile requests that approve or reject batches of video records in sj_jksp and that read
 * sj_ss_sp records and their population and category codes. Each public method reads query
 * parameters from Context.Request and validates them, appending any errors to strMsg. It then
 * builds SQL text with the escaped values and runs it through DbHelper or JImportData. The result
 * is serialized into _json and handed back with strCode and strMsg through JString.CallBackCode.
 * strMsg, strCode, _json and resultMsg belong to the partial class and are appended to, not reset,
 * within these methods.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Data;
using JGeneral;
using JDBGeneral;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppMobile
{
    public partial class AMS_Zsk
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. Null is
        /// returned unchanged, so the IsNullOrEmpty checks that follow still see a missing
        /// parameter.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 视频批量审核
        /// </summary>
       public string JkspAudiBatch()
       {
         try
         {
            string czyid = SqlEscape(Context.Request["czyid"]);
            string czyxm = SqlEscape(Context.Request["czyxm"]);
            // The password is never placed in SQL here, so it stays unescaped and is only handed
            // to CheckOperator.
            string czymm = Context.Request["czymm"];
            string spid = SqlEscape(Context.Request["spid"]);

            if (string.IsNullOrEmpty(czyid)) { strMsg += "操作员身份不有为宽 ；"; }
            if (string.IsNullOrEmpty(czyxm)) { strMsg += "操作员姓名不能为空；"; }
            if (string.IsNullOrEmpty(czymm)) { strMsg += "操作员密码；"; }
            if (string.IsNullOrEmpty(spid)) { strMsg += "审核视频不能为空；"; }
            // The credential check runs only when no earlier check has added a message, and it
            // receives the raw request id rather than the escaped copy.
            if (string.IsNullOrEmpty(strMsg) && !CheckOperator(Context.Request["czyid"], czymm)) { strMsg += "操作员身份验证失败；"; }

            if (string.IsNullOrEmpty(strMsg))
            {
               DateTime dtnow = DateTime.Now;
               // Hundredths of a second follow a colon, so the time text is something like
               // 13:05:09:42; every update in the batch shares this one stamp.
               string newTime = dtnow.ToString("yyyy-MM-dd HH:mm:ss:ff");

               // Ids are separated by ';'. Empty or space-only entries are skipped, so an input
               // like "a; ;b;" yields two updates.
               string[] spidarr = spid.Split(';');

               
               System.Text.StringBuilder strBuild = new System.Text.StringBuilder();
               string whereStr=string.Empty;

               foreach (string sp in spidarr)
               {
                 // For each non-empty id, the loop adds one UPDATE statement and one OR term for
                 // the follow-up select, so the two always cover the same ids.
                 string asp=sp.TrimEnd(' ' ).TrimStart(' ');
                 if(!string.IsNullOrEmpty (asp))
                 {
                   whereStr+=" spid='"+asp+"' or ";
                   // Approval sets sh=1, records the time and operator, and clears bh and bhxg.
                   // The statements are joined with "; " so they run as one batch.
                   strBuild.Append(" update "+DbHelper._DataBaseZsk + ".dbo.sj_jksp set sh=1,shsj='" + newTime + "',shczyid='" + czyid + "',shczyxm='" + czyxm + "',bh=0,bhxg=0 where spid='" + asp + "' ").Append("; ");
                 }
               }

               // Split always returns at least one element. Input made only of separators or
               // spaces therefore reaches the empty-builder branch below.
               if (spidarr.Count() > 0)
               {
                 string backmessage=string.Empty;
                 if (!string.IsNullOrEmpty(strBuild.ToString()))
                 {
                   //执行批量审核
                   if (DbHelper.ExecuteSqlTran(strBuild.ToString (),ref backmessage))
                   {
                     // This runs only after the transaction succeeds. It re-reads the touched
                     // videos so the client receives their updated state.
                     string strField = "select  jksp.spid,dwdm.mc as fbr,jksp.fbr_xm,convert(varchar(10),jksp.fbsj,23) as fbsj,ISNULL(wjlj,'') + ISNULL(wjm,'') as spwj,isnull(cover_img_lj,'') + isnull(cover_img_wjm,'') as cover_img,sh,bh,bhxg,bhsm,bt,lrjj ";
                           // DATEADD turns the wjcd seconds into a time of day, and varchar(8)
                           // keeps hh:mm:ss. For example, 125 seconds gives 00:02:05.
                           strField += ",null as fbr_logo,CONVERT(VARCHAR(8),CONVERT(TIME,DATEADD(ss,isnull(jksp.wjcd,0),'1900-01-01'))) as spcd ";
                           // Counts rows in the zsyd and zspj tables whose bk starts with 'sp'.
                           // These are returned as bfl and zan.
                           strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=jksp.spid and left(isnull(bk,''),2)='sp'  ) as bfl";
                           strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=jksp.spid and left(isnull(bk,''),2)='sp' ) as zan";
                           strField += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";
                     string strSql = " from " + DbHelper._DataBaseZsk + ".dbo.sj_jksp jksp inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on jksp.fbrid=dwdm.dwid  ";
                            strSql += " left join ";
                            strSql += " ( ";
                            // ROW_NUMBER keeps one zspj row per userid and zsid pair, the one with
                            // the highest pj. bezan becomes that pj, or 0 when no row joins.
                            strSql += " select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''), 2) = 'sp'";
                            strSql += " ) zspj on jksp.spid = zspj.zsid and id = 1 ";

                       // The terms end in " or ", and dropping the last three characters leaves a
                       // trailing space. For example, " spid='a' or  spid='b' or " becomes "
                       // spid='a' or  spid='b' ". Only rows with zt=0 are returned.
                       whereStr =" where jksp.zt=0 and ("+whereStr.Substring(0,whereStr.Length - 3)+")";

                       // The single result table is serialized as a JSON array straight into
                       // _json.
                       DataTable dtall = DbHelper.Query(strField+strSql + whereStr).Tables[0];
                       _json.Append(JsonHelper.SerializeObject(dtall));
                       dtall.Dispose();

                       strCode = "200";
                       strMsg += "审核成功";
                     }
                      else
                      {
                        // Code 300 marks a failed transaction, and the text DbHelper placed in
                        // backmessage is passed to the caller.
                        strCode = "300";
                        strMsg +=backmessage;
                      }
                  }else
                  {
                  // A batch with no usable ids is still reported as 200, but with an empty data
                  // payload.
                  strCode="200";
                  strMsg+="没有需要审核的数据";          
                  }
               }
            }
         }
         catch (Exception ex)
         {
           // The exception text is appended to strMsg. strCode is not touched, so the response
           // carries whatever code it already held.
           strMsg += ex.Message;
          
         }
         // TrimEnd strips any trailing comma from the accumulated JSON before it is wrapped in the
         // response.
         return JString.CallBackCode(strCode, strMsg, "data", _json .ToString ().TrimEnd(','));
       }

        /// <summary>
        /// 视频批量驳回
        /// </summary>
       public string JkspTurndownBatch()
       {
         try
         {
            string czyid = SqlEscape(Context.Request["czyid"]);
            string czyxm = SqlEscape(Context.Request["czyxm"]);
            string czymm = Context.Request["czymm"];
            string spid = SqlEscape(Context.Request["spid"]);
            // The rejection reason is required and is escaped because it is written into every
            // UPDATE in the batch.
            string bhsm = SqlEscape(Context.Request["bhsm"]);

            if (string.IsNullOrEmpty(czyid)) { strMsg += "操作员身份不有为宽 !"; }
            if (string.IsNullOrEmpty(czyxm)) { strMsg += "操作员姓名不能为空!"; }
            if (string.IsNullOrEmpty(czymm)) { strMsg += "操作员密码!"; }
            if (string.IsNullOrEmpty(spid)) { strMsg += "驳回视频不能为空!"; }
            if (string.IsNullOrEmpty(bhsm)) { strMsg += "驳回说明不能为空!"; }
            // As in approval, the operator check runs only when all five fields are present.
            if (string.IsNullOrEmpty(strMsg) && !CheckOperator(Context.Request["czyid"], czymm)) { strMsg += "操作员身份验证失败!"; }

            if (string.IsNullOrEmpty(strMsg))
            {
               string newTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ff");
               string[] spidarr = spid.Split(';');

               StringBuilder strBuild = new StringBuilder();
               string whereStr = string.Empty;

               foreach (string sp in spidarr)
               {
                 if (!string.IsNullOrEmpty(sp.TrimEnd(' ').TrimStart(' ')))
                 {
                   // The id is trimmed before use, so "a ; b" matches spid 'a' and 'b'.
                   whereStr += " spid='" + sp.Trim() + "' or ";
                   // Rejection mirrors approval with the opposite flags, sh=0 and bh=1. It also
                   // stores the rejection time, the operator and the reason bhsm.
                   strBuild.Append(" update " + DbHelper._DataBaseZsk + ".dbo.sj_jksp set sh=0,bhxg=0, bh=1,bhsj='" + newTime + "',bhczyid='" + czyid + "',bhczyxm='" + czyxm + "',bhsm='" + bhsm + "' where spid='" + sp.Trim() + "' ").Append("; ");
                 }
               }

               if (spidarr.Count() > 0)
               {
                 string backmessage = string.Empty;
                 if (!string.IsNullOrEmpty(strBuild.ToString()))
                 {
                   //执行批量驳回
                   if (DbHelper.ExecuteSqlTran(strBuild.ToString(), ref backmessage))
                   {
                     // The select is the same as the one after approval, so both batch actions
                     // return rows of the same shape.
                     string strField = "select  jksp.spid,dwdm.mc as fbr,jksp.fbr_xm,convert(varchar(10),jksp.fbsj,23) as fbsj,ISNULL(wjlj,'')+ISNULL(wjm,'') as spwj,isnull(cover_img_lj,'') +isnull(cover_img_wjm,'') as cover_img,sh,bhsm,bh,bhxg,bt,lrjj ";
                     strField += ",null as fbr_logo,CONVERT(VARCHAR(8),CONVERT(TIME,DATEADD(ss,isnull(jksp.wjcd,0),'1900-01-01'))) as spcd ";
                     strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=jksp.spid and left(isnull(bk,''),2)='sp'  ) as bfl";
                     strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=jksp.spid and left(isnull(bk,''),2)='sp' ) as zan";
                     strField += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";
                     string strSql = " from " + DbHelper._DataBaseZsk + ".dbo.sj_jksp jksp inner join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dwdm on jksp.fbrid=dwdm.dwid  ";
                     strSql += " left join ";
                     strSql += " ( ";
                     strSql += " select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''), 2) = 'sp'";
                     strSql += " ) zspj on jksp.spid = zspj.zsid and id = 1 ";

                     // The last " or " is cut the same way as in approval. This relies on at least
                     // one id having been added, which the non-empty builder check guarantees.
                     whereStr = " where jksp.zt=0 and (" + whereStr.Substring(0, whereStr.Length - 3) + ")";

                     DataTable dtall = DbHelper.Query(strField + strSql + whereStr).Tables[0];
                     _json.Append(JsonHelper.SerializeObject(dtall));
                     dtall.Dispose();

                     strCode = "200";
                     strMsg += "驳回成功";
                   }
                   else
                   {
                     // A failed transaction yields code 300 with the database message.
                     strCode = "300";
                     strMsg += backmessage;
                   }
                 }
                 else
                 {
                   // Reported as success with an empty payload when every id was blank.
                   strCode = "200";
                   strMsg += "没有需要驳回的数据";
                 }
               }
            }
         }
         catch (Exception ex)
         {
           strMsg += ex.Message;
         }
         return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
       }

       /// <summary>
       /// Runs three queries in one batch and returns their results as the rqlb, ssgx and sssc
       /// arrays of a single object. userid is read but not used.
       /// </summary>
       public string getSsrqgxsc()
       {
         try
         {
           string rqid = SqlEscape(Context.Request["rqid"]);
           string userid = Context.Request["userid"];
           string appid = Context.Request["appid"];
           string appip = Context.Request["appip"];

           if (string.IsNullOrEmpty(appid)) { strMsg += "App身份不能为空！；"; }
           if (string.IsNullOrEmpty(appip)) { strMsg += "App ip不能为！；"; }
           // rqid is used as a LIKE prefix, so a short id also matches its longer descendant
           // codes.
           if (string.IsNullOrEmpty(rqid)) { strMsg += "适用人群不能为空！"; }

           if (string.IsNullOrEmpty(strMsg))
           {
 
             StringBuilder strSql = new StringBuilder();
             // The first query selects active rows (zt=0, ty=0, yz=1) ordered by sx.
             strSql.Append("select rqid,rqjc,rqmc from " + DbHelper._DataBaseZsk + ".dbo.dm_ss_rq where rqid like '" + rqid + "%' and zt=0 and ty=0 and yz=1 order by sx ; ");
             // The second and third queries differ only in the lbid prefix, '01' or '02'. Their
             // order in the batch fixes the table index read below.
             strSql.Append(" select sslb.lbid, sslb.mc from " + DbHelper._DataBaseZsk + ".dbo.dm_ss_rqlb rqlb  inner join " + DbHelper._DataBaseZsk + ".dbo.dm_ss_lb sslb on rqlb.lbid = sslb.lbid where rqlb.rqid like '" + rqid + "%' and sslb.lbid like '01%' order by sslb.lbid ; ");
             strSql.Append(" select sslb.lbid, sslb.mc from " + DbHelper._DataBaseZsk + ".dbo.dm_ss_rqlb rqlb  inner join " + DbHelper._DataBaseZsk + ".dbo.dm_ss_lb sslb on rqlb.lbid = sslb.lbid where rqlb.rqid like '" + rqid + "%' and sslb.lbid like '02%' order by sslb.lbid ; ");
             DataSet ds = DbHelper.Query(strSql.ToString());

             JArray jarrA = new JArray();
             // Each DataTable is serialized and then reparsed so it can be nested inside one
             // JObject.
             jarrA = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[0]));
             JArray jarrB = new JArray();
             jarrB = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[1]));
             JArray jarrC = new JArray();
             jarrC = JArray.Parse(JsonHelper.SerializeObject(ds.Tables[2]));

             JObject jrs = new JObject();
             jrs.Add("rqlb", jarrA);
             jrs.Add("ssgx", jarrB);
             jrs.Add("sssc", jarrC);

             _json.Append(JsonHelper.SerializeObject(jrs));
             strCode = "200";
           }else
           {
           // When validation fails, no query runs and the messages are copied to resultMsg.
           resultMsg=strMsg;
           }
         }
         catch (Exception ex)
         {
           strMsg += ex.Message;
           resultMsg=strMsg;
         }
         return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
       }

       /// <summary>
       /// Returns one page of sj_ss_sp rows with counts and the caller's own rating. The response
       /// also carries a total count and the index the next request should send.
       /// </summary>
       public string getSssplist()
       {
         try
         {
           // size defaults to 15. A non-numeric size or index throws and ends in the catch block.
           if (string.IsNullOrEmpty(Context.Request["size"])) { _size = 15; } else { _size = Convert.ToInt32(Context.Request["size"]); }
           if (!string.IsNullOrEmpty(Context.Request["index"])) { _index = Convert.ToInt32(Context.Request["index"]); }
           // index -1 means the first page. For example, size 15 with index -1 gives rows 1 to 15,
           // and index 30 gives _index 31 and _eindex 45.
           if (_index == -1) { _eindex = _size; _index = 1; } else { _eindex = _index + _size; _index += 1; }

           // Values are escaped twice because every literal quote in these fragments is doubled,
           // and each embedded value must match that quoting level.
           string userid=SqlEscape(SqlEscape(Context .Request ["userid"]));
           string appid = Context.Request["appid"];
           string appip = Context.Request["appip"];
           string fbjgid = SqlEscape(SqlEscape(Context.Request["fbjgid"]));
           string fbsj1 = Context.Request["fbsj1"];
           string fbsj2 = Context.Request["fbsj2"];
           string rqid = SqlEscape(SqlEscape(Context.Request["rqid"]));
           string gl = SqlEscape(SqlEscape(Context.Request["gl"]));
           string sclb = SqlEscape(SqlEscape(Context.Request["sclb"]));
           string czyid = SqlEscape(SqlEscape(Context.Request["czyid"]));

           if (string.IsNullOrEmpty(appid)) { strMsg += "App身份不能为空；"; }
           if (string.IsNullOrEmpty(appip)) { strMsg += "App ip不能为空；"; }

           // Parsing here only checks the dates. An invalid date throws before any SQL is built.
           if (!string.IsNullOrEmpty(fbsj1)) { DateTime.Parse(fbsj1); }
           if (!string.IsNullOrEmpty(fbsj2)) { DateTime.Parse(fbsj2); }

           if (string.IsNullOrEmpty(strMsg))
           {
            // Only rows the operator published (fbr_grid equal to czyid) or rows already approved
            // (sh=1) are shown.
            string strWhere = " and sp.zt=0 and (isnull(fbr_grid,'''')=''"+czyid+"'' or sh=1) ";
            // gl is shown as "gl,ts" when gl is set, otherwise as ts alone. Views and ratings are
            // counted only for bk starting with 'ss'.
            string strField = " sp.spid,dwdm.mc as fbr,sp.fbr_xm,convert(varchar(10),sp.cjrq,23) as fbsj,cover_img,sh,bh,bhsm,bhxg,sp.mc as bt,case when isnull(sp.gl,'''')<>'''' then sp.gl+'',''+isnull(sp.ts,'''') else ts end as gl,sp.sm ";
            strField += ",null as fbr_logo ";
            strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=sp.spid and left(isnull(bk,''''),2)=''ss''  ) as ydl";
            strField += ",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where zsid=sp.spid and left(isnull(bk,''''),2)=''ss'' ) as zan";
            strField += ", case when zspj.pj is null then 0 else zspj.pj  end as bezan ";

             string strTable = DbHelper._DataBaseZsk+".dbo.sj_ss_sp sp ";
            strTable +=" left join "+DbHelper._DataBaseDm+".dbo.dm_dwdm dwdm on sp.fbrid=dwdm.dwid  ";
            strTable +=" left join ";
            strTable +=" ( ";
            strTable +=" select ROW_NUMBER() over(partition by userid, zsid order by userid, pj desc)id,* from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zspj where left(ISNULL(bk, ''''), 2) = ''ss''";
            // Here the rating join is limited to the requesting user, so bezan is that user's
            // highest pj or 0.
            strTable += " ) zspj on sp.spid = zspj.zsid and id = 1 and userid=''"+userid+"'' ";


            if (!string.IsNullOrEmpty(fbjgid)) { strWhere += " and sp.fbrid = ''" + fbjgid + "''"; }
            if (!string.IsNullOrEmpty(gl)) { strWhere += " and sp.gl like ''%" + gl + "%''"; }
            if (!string.IsNullOrEmpty(sclb)) { strWhere += " and sp.sc like ''%" + sclb + "%'' "; }
            // The lower bound is inclusive and uses an ISO timestamp.
            if (!string.IsNullOrEmpty(fbsj1)) { strWhere += " and sp.cjrq>=''" + DateTime.Parse(fbsj1).ToString("yyyy-MM-ddTHH:mm:ss") + "'' "; }
            // One day is added to the upper bound and compared with '<', so the whole end day is
            // included.
            if (!string.IsNullOrEmpty(fbsj2)) { strWhere += " and sp.cjrq < ''" + DateTime.Parse(fbsj2).AddDays(1) + "'' "; }
            if (!string.IsNullOrEmpty(rqid)) { strWhere += " and rqid like ''" + rqid + "%''"; }
               // Paging is done by JImportData with _index and _eindex as bounds, spid as the key
               // and newest cjrq first. Table 0 holds the rows and table 1 holds the count.
               DataSet ds = JImportData.JGetDataSet("spid",strTable , strField, _index, _eindex, "sp.cjrq", "desc", strWhere);
               DataTable dt = ds.Tables[0]; ds.Dispose();
               string optime = string.Empty;
               JArray jarr = new JArray(); int count = 0; int page;
               jarr = JArray.Parse(JsonHelper.SerializeObject(dt));
               // With a single row, the total comes from its AllCount column. With several rows,
               // the row count itself is used.
               if (ds.Tables[1].Rows.Count == 1) { count = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]); }
               else if (ds.Tables[1].Rows.Count > 1) { count = Convert.ToInt32(ds.Tables[1].Rows.Count); }
               // The returned index is the position after the last row served. For example, _index
               // 31 and size 15 give page 2, and with 15 rows the index is 45. The first page
               // (_index 1) gives 0 plus the row count.
               page = _index / _size;
               _index = page * (_size) + (ds.Tables[0].Rows.Count);
               JObject jrs = new JObject();
               jrs.Add("count", count);
               jrs.Add("index", _index);
               jrs.Add("list", jarr);
               _json.Append(JsonHelper.SerializeObject(jrs)); strCode = "200";
               strMsg = "数据获取成功"; strCode = "200";
    
           }
           else
           {
           // When appid or appip is missing, no query runs and the messages go to resultMsg.
           resultMsg=strMsg;
           }
         }
         catch (Exception ex)
         {
           strMsg += ex.Message;
           resultMsg=strMsg;
         }
         return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
       }

       /// <summary>
       /// Returns the sj_ss_rqyd text rows for one population, matched by id or by rqjc.
       /// </summary>
       public string getSsydforrq()
       {
         try
         {
           bool onlyone = false;
           // onlyone is true unless the parameter is exactly "0", so leaving it out returns only
           // the top row.
           if (string.IsNullOrEmpty(Context.Request["onlyone"])) { onlyone = true; } else {
             if (Context.Request["onlyone"] == "0") { onlyone = false; } else { onlyone = true; } 
           }
           string rqjc = SqlEscape(Context.Request["rqjc"]);
           string userid = Context.Request["userid"];
           string appid = Context.Request["appid"];
           string appip = Context.Request["appip"];
           string rqid = SqlEscape(Context.Request["rqid"]);

           if (string.IsNullOrEmpty(appid)) { strMsg += "App身份不能为空；"; }
           if (string.IsNullOrEmpty(appip)) { strMsg += "App ip不能为空；"; }
           // At least one of rqid or rqjc is required. The other may stay empty, because the query
           // matches either one with OR.
           if (string.IsNullOrEmpty(rqjc) && string.IsNullOrEmpty(rqid)) { strMsg += "人群分类不能为空；"; }

           if (string.IsNullOrEmpty(strMsg))
           {
             StringBuilder strSql = new StringBuilder();
             if (onlyone) { strSql.Append("select top 1 "); } else { strSql.Append("select "); }
             strSql.Append("  rq.rqid,rq.rqjc,rq.rqmc,ydbt.lr as bt,rqyd.lr ");
             strSql.Append("from " + DbHelper._DataBaseZsk + ".dbo.dm_ss_rq rq left join " + DbHelper._DataBaseZsk + ".dbo.sj_ss_rqyd rqyd on rq.rqid=rqyd.rqid and rqyd.zt=0 and lb='lr' ");
             // '_bt' matches any single character followed by "bt". These rows supply the bt
             // column beside each lr content row.
             strSql.Append("left join " + DbHelper._DataBaseZsk + ".dbo.sj_ss_rqyd ydbt on rq.rqid=ydbt.rqid and ydbt.zt=0 and ydbt.lb like '_bt'");
             // The order follows rqyd.dh and then xh, so with top 1 the first content row by that
             // order is the one returned.
             strSql.Append("where rq.zt=0 and ty=0 and ((rq.rqid='"+rqid+"')or(rqjc='" + rqjc + "')) order by rqyd.dh,rqyd.xh ");


             // The single result table is returned under "list".
             using (DataSet ds = DbHelper.Query(strSql.ToString()))
             {
               DataTable dt = ds.Tables[0]; ds.Dispose();
               string optime = string.Empty;
               JArray jarr = new JArray();
               jarr = JArray.Parse(JsonHelper.SerializeObject(dt));
               JObject jrs = new JObject();
               jrs.Add("list", jarr);
               _json.Append(JsonHelper.SerializeObject(jrs)); strCode = "200";
               strMsg = "数据获取成功"; strCode = "200";
             }
           }
           else
           {
             // Validation messages are copied to resultMsg and nothing is queried.
             resultMsg=strMsg;
           }
         }
         catch (Exception ex)
         {
           strMsg += ex.Message;
           resultMsg=strMsg;
         }
         return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
       }

       /// <summary>
       /// Loads one sj_ss_sp record together with its sw and pr detail rows, using three queries
       /// batched on the same spid.
       /// </summary>
       public string getOnesp()
       {
         try
         {
           string userid = Context.Request["userid"];
           string appid = Context.Request["appid"];
           string appip = Context.Request["appip"];
           string spid = SqlEscape(Context.Request["spid"]);

           if (string.IsNullOrEmpty(appid)) { strMsg += "App身份不能为空；"; }
           if (string.IsNullOrEmpty(appip)) { strMsg += "App ip不能为空；"; }
           // Without spid, no query runs and the messages go to resultMsg.
           if (string.IsNullOrEmpty(spid)) { strMsg += "食谱不能为空"; }

           if (string.IsNullOrEmpty(strMsg))
           {
             StringBuilder strSql = new StringBuilder();
             // gx joins gl and ts with a full-width semicolon, and omits the separator when gl is
             // empty.
             strSql.Append("  select spid, sp.mc as spmc,case when isnull(sp.gl,'')<> '' then sp.gl + '；' else '' end + isnull(ts, '') as gx,sp.sc,sm,zy,sp.cover_img,rq.rqmc,dw.mc as fbr ");
             // ydl counts view rows whose bk starts with 'ss', the same way the list query counts
             // them.
             strSql.Append(",(select count(*) from " + DbHelper._DataBaseZsk + ".dbo.sj_jswk_zsyd where zsid=sp.spid and left(isnull(bk,''),2)='ss'  ) as ydl,sh,bh,bhxg");
             strSql.Append("  from " + DbHelper._DataBaseZsk + ".dbo.sj_ss_sp sp left  join " + DbHelper._DataBaseZsk + ".dbo.dm_ss_rq rq on sp.rqid = rq.rqid ");
             strSql.Append("  left join " + DbHelper._DataBaseDm + ".dbo.dm_dwdm dw on sp.fbrid = dw.dwid ");
             strSql.Append("  where sp.spid = '" + spid + "' ; ");
             // When sl is 0 or null, the text sl_mx is used. Otherwise STR gives the whole number,
             // which is trimmed and followed by dw, so 200 with 'g' becomes "200g". Only rows with
             // zt=0 are kept, ordered by sx.
             strSql.Append("  select spid,mxid,mc, case when ISNULL(sl,0)=0 then sl_mx else ltrim(rtrim(str(sl)))+dw end as sl,bz from " + DbHelper._DataBaseZsk + ".dbo.sj_ss_sp_sw where zt = 0 and spid = '" + spid + "' order by sx; ");
             // Like the sw rows, only zt=0 rows are kept, ordered by sx.
             strSql.Append("  select spid,mxid,sx, lb, lr, bz from " + DbHelper._DataBaseZsk + ".dbo.sj_ss_sp_pr where zt = 0 and spid = '" + spid + "' order by sx; ");

             using (DataSet ds = DbHelper.Query(strSql.ToString()))
             {
               DataTable dtsp = ds.Tables[0];
               DataTable dtsw = ds.Tables[1];
               DataTable dtpr = ds.Tables[2]; ds.Dispose();
               string optime = string.Empty;
               JArray jarrSp = new JArray();
               JArray jarrSw = new JArray();
               JArray jarrPr = new JArray();
               jarrSp = JArray.Parse(JsonHelper.SerializeObject(dtsp));
               jarrSw = JArray.Parse(JsonHelper.SerializeObject(dtsw));
               jarrPr = JArray.Parse(JsonHelper.SerializeObject(dtpr));
               // The three tables become the sp, sw and pr arrays. sp holds at most the rows
               // matching the single spid, and is empty when the id does not exist.
               JObject jrs = new JObject();
               jrs.Add("sp", jarrSp);
               jrs.Add("sw", jarrSw);
               jrs.Add("pr", jarrPr);


               _json.Append(JsonHelper.SerializeObject(jrs)); strCode = "200";
               strMsg = "数据获取成功"; strCode = "200";
             }
           }
           else
           {
             // Missing fields leave strCode unset by this method, and the messages are also stored
             // in resultMsg.
             resultMsg=strMsg;
           }
         }
         catch (Exception ex)
         {
           strMsg += ex.Message;
           resultMsg=strMsg;
         }
         // The response wraps whatever was appended to _json, and is empty when validation failed.
         return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(','));
       }

    }
}

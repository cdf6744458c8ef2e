/*
 * Handles the mobile high-risk pregnancy ledger: releasing or confirming one high-risk factor,
 * paging the follow-up list, loading one follow-up for a form, and saving or soft-deleting a
 * follow-up together with its appointment notice. Every method reads its input from
 * Context.Request and reports through the class-level strCode, strMsg and _json, which
 * JString.CallBackCode turns into the response. The write methods collect SQL statements in an
 * ArrayList and run them in one DbHelper.ExecuteSqlTran call. That call happens only when
 * validation has left strMsg empty. A thrown exception is turned into strMsg by JString.ReplaceAll
 * in each catch block.
 */
using JGeneral;
using JDBGeneral;
using AppPublic;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net.Mime;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.Caching;
using NPinyin;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        #region 高危台帐

        /// <summary>
        /// 高危因素转归
        /// </summary>
        /// <returns></returns>
        public string YqglGwysZg()
        {
            // Any exception, including a failed lookup, ends up in strMsg. strCode is set to
            // JString._ok only after the transaction has run, so any earlier exit returns whatever
            // strCode already held.
            try
            {
                // Statements are only queued here. Nothing reaches the database until
                // ExecuteSqlTran, so any rejection leaves every table untouched.
                ArrayList arlist = new ArrayList();
                db.sj_yqgl_gwtz_gwys mGwys = dbll.bSjyqglgwtzgwys.GetModel(Context.Request["gwysid"]);
                // Both levels start at 99 and are then replaced by GetYyjb. They are compared at
                // the cross-unit check below.
                int YyjbCzySign = 99, YyjbGwysSign = 99;
                db.dm_dwdm mCzy = dbll.bDmdwdm.GetModel(Czy.dwid);
                db.dm_dwdm mGwys_dw = dbll.bDmdwdm.GetModel(mGwys.dwid);
                YyjbCzySign = GetYyjb(mCzy.yyjb);
                YyjbGwysSign = GetYyjb(mGwys_dw.yyjb);
                // All release work happens inside this block. If it is skipped, no statement is
                // queued and the response data is an empty array.
                if (mGwys != null)
                {
                    db.sj_yqgl_gwtz mGwtz = dbll.bSjyqglgwtz.GetModel(mGwys.gwtzid);
                    // Checks run in this order: a closed file (ja), then a ledger already released
                    // (zg), then an operator from another unit. Only the first failing check in
                    // the chain sets its message.
                    if (mGwtz.ja)
                    {
                        strMsg = "高危档案已结案,不能解除";
                    }
                    else if (mGwtz.zg)
                    {
                        strMsg = "当前因素已解除,不能再次解除";
                    }
                    else
                    {
                        // A release from another unit is refused only when GetYyjb gives the
                        // operator's unit a larger number than the unit that created the factor.
                        // For example, operator 3 against creator 2 is refused, while 2 against 3
                        // is allowed. Operators of the same unit are never refused here.
                        if (mGwys.dwid != Czy.dwid)
                        {
                            if (YyjbCzySign > YyjbGwysSign)
                            {
                                strMsg = "该高危因素由" + mGwys_dw.yyjb + "创建,不能解除";
                            }
                        }
                    }

                    // The reason is validated even if a message was already set, and a bad reason
                    // replaces the earlier message. Any non-empty strMsg still blocks the write.
                    string gwzg = Context.Request["gwzg"];
                    if (string.IsNullOrEmpty(gwzg))
                    {
                        strMsg = "解除原因不能为空";
                    }
                    else
                    {
                        // Only the three exact strings are accepted. A value with extra spaces or
                        // different wording is rejected.
                        if (gwzg != "好转" && gwzg != "加重" && gwzg != "解除")
                        {
                            strMsg = "解除原因只能是好转/加重/解除中一种";
                        }
                    }
                    if (string.IsNullOrEmpty(strMsg))
                    {
                        // The ledger's ycfid leads to the basic record. Its mcyj value is the
                        // starting point for the pregnancy week stored with the release.
                        db.sj_yqgl_jbzl mJbzl = dbll.bSjyqgljbzl.GetModel(mGwtz.ycfid);
                        string sd;
                        int yz;
                        // Only the text output sd is used. It is wrapped as 孕{sd}周 in zg_sd and
                        // passed to WriteGwtz. The number yz is ignored.
                        GetYz(mJbzl.mcyj, System.DateTime.Now, "周", out sd, out yz);
                        mGwys.zg = true;
                        mGwys.zg_rq = System.DateTime.Now;
                        mGwys.zg_sm = gwzg;
                        mGwys.zg_xm = Czy.xm;
                        mGwys.zg_sd = "孕" + sd + "周";
                        arlist.Add(dbll.bSjyqglgwtzgwys.UpdateSql(mGwys));
                        // The factor's code row tells, through zx, whether this factor sits under
                        // a parent code dm_f that may need releasing as well.
                        db.dm_ycf_gwys_fsfj mYsFj = dbll.bDmycfgwysfsfj.GetModel(mGwys.ysid);
                        //验证父节点是否需要解除(同级因素还未全部解除)
                        if (mYsFj.zx)
                        {
                            //获取当前因素分节点还未解除的高危因素分节点
                            DataTable dtCheck = DbHelper.Query(string.Format("select gwys.gwysid from {0}.dbo.sj_yqgl_gwtz_gwys gwys inner join {0}.dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and gwys.zg=0 and fsfj.zt=0 and fsfj.dm_f ='{1}' and gwys.gwysid<>'{2}'", DbHelper._DataBaseFnbj, mYsFj.dm_f,mGwys.gwysid)).Tables[0];
                            dtCheck.Dispose();
                            if (dtCheck.Rows.Count == 0)
                            {
                                object dmf = DbHelper.GetSingle(string.Format("select gwysid from {0}.dbo.sj_yqgl_gwtz_gwys where zt=0 and ysid='{1}' and gwtzid='{2}'", DbHelper._DataBaseFnbj, mYsFj.dm_f, mGwys.gwtzid));
                                if (dmf != null)
                                {
                                    db.sj_yqgl_gwtz_gwys mGwysF = dbll.bSjyqglgwtzgwys.GetModel(dmf.ToString());
                                    if (mGwysF != null)
                                    {
                                        // The parent row gets the same reason, operator and time
                                        // as the child, but no zg_sd.
                                        mGwysF.zg = true;
                                        mGwysF.zg_rq = System.DateTime.Now;
                                        mGwysF.zg_sm = gwzg;
                                        mGwysF.zg_xm = Czy.xm;
                                        arlist.Add(dbll.bSjyqglgwtzgwys.UpdateSql(mGwysF));
                                        mYsFj = dbll.bDmycfgwysfsfj.GetModel(mGwysF.ysid);
                                    }
                                }
                            }
                        }

                        // Collects the ledger's other factors that are still open, meaning zt=0
                        // and zg=0 with an active code row. The outcome decides whether the ledger
                        // is rebuilt or closed.
                        DataTable dtY = DbHelper.Query(string.Format("select gwys.ysid from {0}.dbo.sj_yqgl_gwtz_gwys gwys inner join {0}.dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and gwys.zg=0 and fsfj.zt=0 and gwys.gwtzid ='{1}' and gwys.gwysid<>'{2}'", DbHelper._DataBaseFnbj, mGwtz.gwtzid, mGwys.gwysid)).Tables[0];
                        if (dtY.Rows.Count > 0)
                        {
                            //当前还有其他已确定的高危因素
                            string rtnNames = string.Empty;
                            // The request's gwys value and the remaining rows are parsed into a
                            // factor list and a names string. WriteGwtz receives the same arlist
                            // that is executed below, so its work shares the one transaction.
                            List<db.dm_ycf_gwys_fsfj> listGwys = _AppIndex.parseListGwys(Context.Request["gwys"], dtY, ref rtnNames);
                            _AppIndex.WriteGwtz(mJbzl, mGwtz, false, rtnNames, "sj_yqgl_gwtz", mGwtz.gwtzid, "孕" + sd + "周", _yyjb, listGwys, arlist);
                        }
                        else
                        {
                            // The ledger is closed only when nothing else is open and the reason
                            // is 解除. With 好转 or 加重 and nothing left open, the factor is released
                            // but the ledger stays open.
                            if (gwzg == "解除")
                            {
                                //全部解除了
                                arlist.Add("update "+DbHelper._DataBaseFnbj+".dbo.sj_yqgl_gwtz_gwys set zg=1,zg_rq=getdate(),zg_sm='因素解除',zg_xm='" + this.Czy.xm + "' where zt=0 and zg=0 and gwtzid='" + mGwys.gwtzid + "'");
                                mGwtz.ja = true;
                                mGwtz.zg = true;
                                mGwtz.zgdw = Czy.mc;
                                mGwtz.zgrq = System.DateTime.Now;
                                mGwtz.zgys = Czy.xm;
                                mGwtz.zgyy = "高危因素全部解除";
                                mGwtz.zt = 0;
                                mGwtz.jarq = System.DateTime.Now;
                                mGwtz.jays = Czy.xm;
                                mGwtz.jayy = "高危因素全部解除";
                                if (mJbzl != null)
                                {
                                    // Clearing gwyq on the basic record is skipped when no record
                                    // was found for ycfid.
                                    mJbzl.gwyq = false;
                                    arlist.Add(dbll.bSjyqgljbzl.UpdateSql(mJbzl));
                                }
                            }
                        }
                        // The ledger update is queued in every path, so it is rewritten even when
                        // none of its fields changed.
                        arlist.Add(dbll.bSjyqglgwtz.UpdateSql(mGwtz));

                        DbHelper.ExecuteSqlTran(arlist);
                        strCode = JString._ok;
                        strMsg = "转归成功";
                        // The reply carries the factor's new qzyx, zg and zg_sm so the client can
                        // refresh that row. The trailing comma is trimmed in the return statement.
                        _json.AppendFormat("{{\"qzyx\":\"{0}\",\"zg\":\"{1}\",\"zg_sm\":\"{2}\",\"gwysid\":\"{3}\",\"id\":\"{4}\"}},", mGwys.qzyx, mGwys.zg, mGwys.zg_sm, mGwys.gwysid, mGwys.ysid);
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = string.Format("{0}", JString.ReplaceAll(ex.Message.ToString()));
            }
            return JString.CallBackCode(strCode, strMsg, "data", string.Format("[{0}]", _json.ToString().TrimEnd(new char[] { ',' })));
        }

        /// <summary>
        /// 高危因素确诊
        /// </summary>
        /// <returns></returns>
        public string YqglGwysQz()
        {
            // Follows the same validate-then-transact pattern as the release method. Here the
            // request value qzyx chooses between confirming the factor and releasing it.
            try
            {
                ArrayList arlist = new ArrayList();
                db.sj_yqgl_gwtz_gwys mGwys = dbll.bSjyqglgwtzgwys.GetModel(Context.Request["gwysid"]);
                int YyjbCzySign = 99, YyjbGwysSign = 99;
                db.dm_dwdm mCzy = dbll.bDmdwdm.GetModel(Czy.dwid);
                db.dm_dwdm mGwys_dw = dbll.bDmdwdm.GetModel(mGwys.dwid);
                YyjbCzySign = GetYyjb(mCzy.yyjb);
                YyjbGwysSign = GetYyjb(mGwys_dw.yyjb);
                // qzyx equal to 确诊 confirms the factor. Any other value goes down the release path
                // and is stored as the release reason, with no check against a fixed list.
                string qzyx= Context.Request["qzyx"];
                string qzsm = Context.Request["qzsm"];
                if (mGwys != null)
                {
                    db.sj_yqgl_gwtz mGwtz = dbll.bSjyqglgwtz.GetModel(mGwys.gwtzid);
                    // The duplicate check blocks only a repeated confirmation. A release request
                    // for an already confirmed factor goes on to the next checks.
                    if (mGwtz.ja)
                    {
                        strMsg = "高危档案已结案,不能确诊";
                    }
                    else if (mGwys.qzyx && qzyx=="确诊")
                    {
                        strMsg = "当前因素已确诊,不能重复确诊";
                    }
                    else if (mGwtz.zg)
                    {
                        strMsg = "当前因素已解除,不能确诊";
                    }
                    else
                    {
                        // Confirmation is refused when the operator's own unit level is 其它 or 无.
                        // This test reads mCzy.yyjb directly, not the GetYyjb numbers.
                        if ((mCzy.yyjb=="其它" || mCzy.yyjb=="无")){
                            strMsg = "二级及以上医疗机构才能进行确诊";
                        }
                    }

                    if (string.IsNullOrEmpty(strMsg))
                    {
                        // Confirmation updates only the factor row. The ledger, its parent factors
                        // and the basic record are left as they are.
                        if (qzyx == "确诊")
                        {
                            mGwys.qzyx = true;
                            mGwys.qzyx_sj = System.DateTime.Now;
                            mGwys.qzys_qzyy = qzsm;
                            mGwys.qzys_qzys = Czy.xm;
                            mGwys.qzys_qzjg = Czy.mc;
                            arlist.Add(dbll.bSjyqglgwtzgwys.UpdateSql(mGwys));
                        }
                        else
                        {
                            // The release path repeats the release method's steps, with qzyx as
                            // the child's reason.
                            db.sj_yqgl_jbzl mJbzl = dbll.bSjyqgljbzl.GetModel(mGwtz.ycfid);
                            string sd;
                            int yz;
                            GetYz(mJbzl.mcyj, System.DateTime.Now, "周", out sd, out yz);
                            mGwys.zg = true;
                            mGwys.zg_rq = System.DateTime.Now;
                            mGwys.zg_sm = qzyx;
                            mGwys.zg_xm = Czy.xm;
                            mGwys.zg_sd = "孕" + sd + "周";
                            arlist.Add(dbll.bSjyqglgwtzgwys.UpdateSql(mGwys));
                            db.dm_ycf_gwys_fsfj mYsFj = dbll.bDmycfgwysfsfj.GetModel(mGwys.ysid);
                            //验证父节点是否需要解除(同级因素还未全部解除)
                            if (mYsFj.zx)
                            {
                                //获取当前因素分节点还未解除的高危因素分节点
                                DataTable dtCheck = DbHelper.Query(string.Format("select gwys.gwysid from {0}.dbo.sj_yqgl_gwtz_gwys gwys inner join {0}.dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and gwys.zg=0 and fsfj.zt=0 and fsfj.dm_f ='{1}' and gwys.gwysid<>'{2}'", DbHelper._DataBaseFnbj, mYsFj.dm_f, mGwys.gwysid)).Tables[0];
                                dtCheck.Dispose();
                                if (dtCheck.Rows.Count == 0)
                                {
                                    object dmf = DbHelper.GetSingle(string.Format("select gwysid from {0}.dbo.sj_yqgl_gwtz_gwys where zt=0 and ysid='{1}' and gwtzid='{2}'", DbHelper._DataBaseFnbj, mYsFj.dm_f, mGwys.gwtzid));
                                    if (dmf != null)
                                    {
                                        db.sj_yqgl_gwtz_gwys mGwysF = dbll.bSjyqglgwtzgwys.GetModel(dmf.ToString());
                                        if (mGwysF != null)
                                        {
                                            mGwysF.zg = true;
                                            mGwysF.zg_rq = System.DateTime.Now;
                                            // The parent row takes qzsm as its reason, while the
                                            // child took qzyx. The two reasons can therefore
                                            // differ.
                                            mGwysF.zg_sm = qzsm;
                                            mGwysF.zg_xm = Czy.xm;
                                            arlist.Add(dbll.bSjyqglgwtzgwys.UpdateSql(mGwysF));
                                            // mYsFj now points to the parent's code row. That
                                            // row's zx is what the closure check further down
                                            // reads.
                                            mYsFj = dbll.bDmycfgwysfsfj.GetModel(mGwysF.ysid);
                                        }
                                    }
                                }
                            }

                            DataTable dtY = DbHelper.Query(string.Format("select gwys.ysid from {0}.dbo.sj_yqgl_gwtz_gwys gwys inner join {0}.dbo.dm_ycf_gwys_fsfj fsfj on gwys.ysid=fsfj.dm where gwys.zt=0 and gwys.zg=0 and fsfj.zt=0 and gwys.gwtzid ='{1}' and gwys.gwysid<>'{2}'", DbHelper._DataBaseFnbj, mGwtz.gwtzid, mGwys.gwysid)).Tables[0];
                            if (dtY.Rows.Count > 0)
                            {
                                //当前还有其他已确定的高危因素
                                string rtnNames = string.Empty;
                                List<db.dm_ycf_gwys_fsfj> listGwys = _AppIndex.parseListGwys(Context.Request["gwys"], dtY, ref rtnNames);
                                _AppIndex.WriteGwtz(mJbzl, mGwtz, false, rtnNames, "sj_yqgl_gwtz", mGwtz.gwtzid, "孕" + sd + "周", _yyjb, listGwys, arlist);
                            }
                            else
                            {
                                // Closure depends on zx, not on the reason text. If the child's
                                // code row had zx false, nothing was reassigned and the ledger
                                // stays open. If the parent was released, the parent's own zx
                                // decides.
                                if (mYsFj.zx)
                                {
                                    //全部解除了
                                    arlist.Add("update " + DbHelper._DataBaseFnbj + ".dbo.sj_yqgl_gwtz_gwys set zg=1,zg_rq=getdate(),zg_sm='因素解除',zg_xm='" + this.Czy.xm + "' where zt=0 and zg=0 and gwtzid='" + mGwys.gwtzid + "'");
                                    mGwtz.ja = true;
                                    mGwtz.zg = true;
                                    mGwtz.zgdw = Czy.mc;
                                    mGwtz.zgrq = System.DateTime.Now;
                                    mGwtz.zgys = Czy.xm;
                                    mGwtz.zgyy = "高危因素全部解除";
                                    mGwtz.zt = 0;
                                    mGwtz.jarq = System.DateTime.Now;
                                    mGwtz.jays = Czy.xm;
                                    mGwtz.jayy = "高危因素全部解除";
                                    if (mJbzl != null)
                                    {
                                        mJbzl.gwyq = false;
                                        arlist.Add(dbll.bSjyqgljbzl.UpdateSql(mJbzl));
                                    }
                                }
                            }
                            // The ledger update is queued only on the release path, because the
                            // confirm path never touches the ledger.
                            arlist.Add(dbll.bSjyqglgwtz.UpdateSql(mGwtz));
                        }
                        DbHelper.ExecuteSqlTran(arlist);
                        strCode = JString._ok;
                        // The success message repeats the request value, so a release reads as
                        // that value followed by 成功.
                        strMsg = qzyx+"成功";
                        _json.AppendFormat("{{\"qzyx\":\"{0}\",\"zg\":\"{1}\",\"zg_sm\":\"{2}\",\"gwysid\":\"{3}\",\"id\":\"{4}\"}},", mGwys.qzyx, mGwys.zg, mGwys.zg_sm, mGwys.gwysid, mGwys.ysid);
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = string.Format("{0}", JString.ReplaceAll(ex.Message.ToString()));
            }
            return JString.CallBackCode(strCode, strMsg, "data", string.Format("[{0}]", _json.ToString().TrimEnd(new char[] { ',' })));
        }

        /// <summary>
        /// 孕情列表方法
        /// </summary>
        /// <returns></returns>
        public string yqtzZfSearch()
        {
            try
            {
                // size and index are optional. Without them the class-level _size and _index
                // values are used.
                if (!string.IsNullOrEmpty(Context.Request["size"]))
                {
                    _size = Convert.ToInt32(Context.Request["size"]);
                }
                if (!string.IsNullOrEmpty(Context.Request["index"]))
                {
                    _index = Convert.ToInt32(Context.Request["index"]);
                }
                // An index of -1 asks for the first page. With size 10 that gives bounds 1 and 10.
                // Any other index is an offset: index 20 with size 10 gives _index 21 and _eindex
                // 30.
                if (_index == -1)
                {
                    _eindex = _size;
                    _index = 1;
                }
                else
                {
                    _eindex = _index + _size;
                    _index += 1;
                }

                StringBuilder sb = new StringBuilder();
                // Only rows whose joined basic record, follow-up, unit, area and ledger all have
                // zt=0 are listed.
                sb.Append(" and jbzl.zt=0 and zf.zt=0 and dwdm.zt=0 and xzdq.zt=0 and gwtz.zt=0 ");
                if (!string.IsNullOrEmpty(Context.Request["xm"]))
                {
                    // Single quotes are stripped from every request value. Literals use doubled
                    // single quotes, matching the field list below.
                    sb.Append(" and jbzl.xm like ''%" + Context.Request["xm"].Replace("'", string.Empty) + "%''");

                }
                if (!string.IsNullOrEmpty(Context.Request["zffs"]))
                {
                    sb.Append(" and zf.zffs =''" + Context.Request["zffs"].Replace("'", string.Empty) + "''");

                }
                if (!string.IsNullOrEmpty(Context.Request["gwjb"]))
                {
                    sb.Append(" and gwtz.gwjb =''" + Context.Request["gwjb"].Replace("'", string.Empty) + "''");

                }
                string dqid = Czy.dqid_xq;
                // The operator's own area is the default. A requested dqid replaces it only when
                // InOwnArea accepts it for the operator's area. The area filter is a prefix match
                // on the shortened id.
                if (InOwnArea(Context.Request["dqid"], dqid))
                {
                    dqid = Context.Request["dqid"].Replace("'", string.Empty);
                }
                sb.Append(" and xzdq.dqid like ''" + JString.ShorDqid(dqid) + "%''");
                if (!string.IsNullOrEmpty(Context.Request["rq1"]))
                {
                    sb.Append(" and zf.rq >=''" + Context.Request["rq1"].Replace("'", string.Empty) + "''");
                }
                if (!string.IsNullOrEmpty(Context.Request["rq2"]))
                {
                    // The end date is shifted one day forward and compared with <. An end date of
                    // day D therefore keeps follow-ups up to, but not including, day D+1.
                    sb.Append(" and zf.rq <''" + Convert.ToDateTime(Context.Request["rq2"]).AddDays(1) + "''");
                }
                // gwyq_color is computed per row by the GetGwyqColor database function from _gllx
                // and the record's ycfid. Empty home and current address parts become '' before
                // they are joined.
                string strField = " ISNULL(jbzl.img,''../../images/tx.png'') as img,jbzl.xm,zf.zfid,zf.gwtzid,gwtz.gwjb,gwtz.pfzf,jbzl.jd,CONVERT(varchar,zf.rq,23) as rq,zf.yz,zf.zffs,zf.ysjy,zf.gljbmc,zf.gwzg,zfyy,zfys,jbzl.gwyq,"+DbHelper._DataBaseFnbj+".dbo.GetGwyqColor(''" + _gllx + "'',jbzl.ycfid) as gwyq_color,''" + _gllx + "'' as gwgllx,isnull(jbzl.hkdz_dqfhmc,'''')+isnull(jbzl.hkdz_mx,'''') as hkdz_dqfhmc,isnull(jbzl.jtzz_dqfhmc,'''')+isnull(jbzl.jtzz_mx,'''') as jtzz_dqfhmc";
                string strTable = string.Format("{0}.dbo.sj_yqgl_jbzl jbzl inner join {0}.dbo.sj_yqgl_gwtz gwtz on jbzl.ycfid=gwtz.ycfid inner join {0}.dbo.sj_yqgl_gwtz_zf zf on gwtz.gwtzid=zf.gwtzid inner join {1}.dbo.dm_dwdm dwdm on zf.dwid=dwdm.dwid inner join {1}.dbo.dm_xzdq xzdq on dwdm.dqid=xzdq.dqid ", DbHelper._DataBaseFnbj, DbHelper._DataBaseDm);
                // Rows are keyed on zf.zfid and sorted by follow-up date, newest first, between
                // the page bounds computed above.
                DataSet ds = JImportData.JGetDataSet("zf.zfid", strTable, strField, _index, _eindex, "zf.rq", "desc", sb.ToString());
                _json.Append(JString.DataSetToAppList(ds, _index, _eindex, _size));
                // Success here is the literal 200 rather than JString._ok.
                this.strCode = "200";
                this.strMsg = "数据获取成功";
            }
            catch (Exception ex)
            {
                this.strMsg = string.Format("{0}", JString.ReplaceAll(ex.Message.ToString()));
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// 高危追访记录读取
        /// </summary>
        /// <returns></returns>
        public string gwtzZfRead()
        {
            try
            {
                // lx equal to edit loads an existing follow-up by zfid. Any other value prepares
                // an empty form for a new one.
                string lx = Context.Request["lx"];
                string zfid = Context.Request["zfid"];
                string ycfid = Context.Request["ycfid"];
                string gwtzid = Context.Request["gwtzid"];
                StringBuilder sbMx = new StringBuilder();
                StringBuilder sbYs = new StringBuilder();
                // The ledger is always loaded from gwtzid. Its id, ycfid, level and score are
                // added in both modes.
                db.sj_yqgl_gwtz mGwtz = dbll.bSjyqglgwtz.GetModel(gwtzid);
                if (lx == "edit")
                {

                    db.sj_yqgl_gwtz_zf mZf = dbll.bSjyqglgwtzzf.GetModel(zfid);
                    // An unknown zfid in edit mode adds no record fields, so the form gets only
                    // the ledger fields and no date.
                    if (mZf != null)
                    {
                        sbMx.Append(JString.ModelToJson("zfid", mZf.zfid, "text", ""));
                        sbMx.Append(JString.ModelToJson("rq", JString.DefulteValue(mZf.rq), "text", ""));
                        sbMx.Append(JString.ModelToJson("zffs", mZf.zffs, "select", "text"));
                        sbMx.Append(JString.ModelToJson("gwzg", mZf.gwzg, "select", "text"));
                        sbMx.Append(JString.ModelToJson("zjzz", mZf.zjzz, "text", ""));
                        sbMx.Append(JString.ModelToJson("ysjy", mZf.ysjy, "text", ""));
                        sbMx.Append(JString.ModelToJson("zfsm", JString.ReplaceAll(mZf.zfsm), "textarea", ""));
                    }
                }
                sbMx.Append(JString.ModelToJson("gwtzid", mGwtz.gwtzid, "text", ""));
                sbMx.Append(JString.ModelToJson("ycfid", mGwtz.ycfid, "text", ""));
                // A new form gets today's date as yyyy-MM-dd. In edit mode the date comes from the
                // stored record, formatted by DefulteValue.
                if (lx != "edit") sbMx.Append(JString.ModelToJson("rq", DateTime.Now.ToString("yyyy-MM-dd"), "text", ""));
                sbMx.Append(JString.ModelToJson("gwjb", mGwtz.gwjb, "text", ""));
                sbMx.Append(JString.ModelToJson("pfzf", mGwtz.pfzf, "text", ""));
                strCode = JString._ok;
                strMsg = "数据读取成功";
                // The reply is one object holding the field list mx and the list gwys, each
                // wrapped in brackets with trailing commas removed.
                _json.AppendFormat("{{\"mx\":{0},\"gwys\":{1}}},", "[" + sbMx.ToString().TrimEnd(new char[] { ',' }) + "]", "[" + sbYs.ToString().TrimEnd(new char[] { ',' }) + "]");
            }
            catch (Exception ex)
            {
                strMsg = JString.ReplaceAll(ex.Message.ToString());
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }

        /// <summary>
        /// 高危追访保存
        /// </summary>
        /// <returns></returns>
        public string gwyqZfSave()
        {
            try
            {
                ArrayList arlist = new ArrayList();
                bool isAdd = true;
                // A non-empty zfid makes the save an update. Otherwise a new follow-up is created.
                if (!string.IsNullOrEmpty(Context.Request["zfid"]))
                {
                    isAdd = false;
                }
                // AppCheckOperator fills strCode and strMsg when permission is denied. On success
                // both are reset so that only the checks below decide the outcome.
                if (AppCheckOperator("sj_yqgl_gwzf", JString.boolToCzfs(isAdd), out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    db.sj_yqgl_gwtz_zf mZf = new db.sj_yqgl_gwtz_zf();
                    db.sj_yqgl_gwtz mGwtz = dbll.bSjyqglgwtz.GetModel(Context.Request["gwtzid"]);
                    db.sj_yqgl_jbzl mJbzl = dbll.bSjyqgljbzl.GetModel(mGwtz.ycfid);
                    if (isAdd)
                    {
                        // A new follow-up gets a fresh id from JImportData.GetTableid for the
                        // operator's unit, plus creation stamps. The update branch keeps the
                        // stored id and creation stamps.
                        mZf.zfid = JImportData.GetTableid(Czy.dwid);
                        mZf.gwtzid = mGwtz.gwtzid;
                        mZf.zt = 0;
                        mZf.dwid = Czy.dwid;
                        mZf.cjrq = System.DateTime.Now;
                        mZf.cjczyid = Czy.czyid;
                        mZf.cjczyxm = Czy.xm;
                        mZf.cjjqid = "--";
                    }
                    else
                    {
                        mZf = dbll.bSjyqglgwtzzf.GetModel(Context.Request["zfid"]);
                        mZf.jqid = "--";
                        mZf.gxczyid = Czy.czyid;
                        mZf.gxczyxm = Czy.xm;
                        mZf.gxrq = System.DateTime.Now;
                    }
                    mZf.last_modified = System.DateTime.Now;
                    // Without rq, the model's current date is kept and used for the week and
                    // appointment values below.
                    if (!string.IsNullOrEmpty(Context.Request["rq"]))
                    {
                        mZf.rq = Convert.ToDateTime(Context.Request["rq"]);
                    }
                    // The pregnancy week counts whole days from mcyj to the follow-up date. For
                    // example, 45 days gives 6 weeks and 3 days, so yz is 6+3 and yz2 is 6. 42
                    // days gives yz 6. More than 255 weeks overflows Convert.ToByte and ends in
                    // the catch block.
                    TimeSpan t = mZf.rq - mJbzl.mcyj;
                    int sum_t = t.Days;
                    int y_t = sum_t / 7;
                    int h_t = sum_t % 7;
                    mZf.yz2 = Convert.ToByte(y_t);
                    if (h_t == 0)
                    {
                        mZf.yz = y_t.ToString();
                    }
                    else
                    {
                        mZf.yz = y_t.ToString() + "+" + h_t.ToString();
                    }
                    mZf.zffs = Context.Request["zffs"];
                    mZf.gwzg = Context.Request["gwzg"];
                    mZf.zjzz = Context.Request["zjzz"];
                    mZf.ysjy = Context.Request["ysjy"];
                    mZf.zfsm = Context.Request["zfsm"];

                    // When rgszjb is set, the ledger's rg level and name are copied onto the
                    // follow-up instead of gljb and gljbmc.
                    if (mGwtz.rgszjb)
                    {
                        mZf.gljb = mGwtz.rgjb;
                        mZf.gljbmc = mGwtz.rgjbmc;
                    }
                    else
                    {
                        mZf.gljb = mGwtz.gljb;
                        mZf.gljbmc = mGwtz.gljbmc;
                    }

                    mZf.zfyy = Czy.mc;
                    mZf.zfys = Czy.xm;
                    // The next appointment is fixed at 30 days after the follow-up date. yyrq_xqi
                    // stores DayOfWeek as a number from 0 for Sunday to 6.
                    mZf.yyrq = mZf.rq.AddDays(30);
                    mZf.yyrq_xqi = Convert.ToByte(((int)mZf.yyrq.DayOfWeek).ToString("d"));
                    mZf.yyyy = Czy.mc;
                    mZf.yyys = Czy.xm;

                    string gwys = Context.Request["gwys"];
                    // Only a non-empty gwys value updates the ledger's factors. It goes through
                    // WriteGwtz with the follow-up as source, so it is written in the same
                    // transaction.
                    if (!string.IsNullOrEmpty(gwys))
                    {
                        //多项高危因素
                        if (mGwtz != null)
                        {
                            string rtnNames = string.Empty;
                            List<db.dm_ycf_gwys_fsfj> listGwys = _AppIndex.ParsegGwys(gwys, ref rtnNames);
                            // The week label here comes from mJbzl.yz, not from the yz just
                            // computed for the follow-up.
                            _AppIndex.WriteGwtz(mJbzl, mGwtz, false, rtnNames, "sj_yqgl_gwtz_zf", mZf.zfid, "孕" + mJbzl.yz + "周", _yyjb, listGwys, arlist);
                        }
                    }
                    // At most one appointment notice is kept per follow-up. It is found by dyb,
                    // dybid and ycfid and updated if found, otherwise created with a new id.
                    object pTzid = DbHelper.GetSingle(string.Format("select sjid from {0}.dbo.sj_ycf_yytz where zt=0 and dyb='sj_yqgl_gwtz_zf' and dybid='{1}' and ycfid='{2}'", _dataBaseName, mZf.zfid, mGwtz.ycfid));
                    bool isAddPtz = true;
                    db.sj_ycf_yytz mPtz = new db.sj_ycf_yytz();
                    if (pTzid != null)
                    {
                        mPtz = dbll.bSjycfyytz.GetModel(pTzid.ToString());
                        mPtz.gxczyxm = Czy.xm;
                        mPtz.gxrq = System.DateTime.Now;
                        isAddPtz = false;
                    }
                    else
                    {
                        mPtz.sjid = JDBGeneral.JImportData.GetTableid(Czy.dwid);
                        mPtz.ycfid = mGwtz.ycfid;
                        mPtz.lb = "sj_yqgl_gwtz_zf";
                        mPtz.lbmc = "高危台帐追访";
                        mPtz.dyb = "sj_yqgl_gwtz_zf";
                        mPtz.dybid = mZf.zfid;
                        mPtz.zt = 0;
                        mPtz.dwid = Czy.dwid;
                        mPtz.bbh = System.DateTime.Now;
                        mPtz.cjrq = System.DateTime.Now;
                        mPtz.cjczyid = Czy.czyid;
                        mPtz.cjczyxm = Czy.xm;
                        mPtz.cjjqid = "--";
                        mPtz.jqid = "--";
                        mPtz.last_modified = System.DateTime.Now;
                        mPtz.tb_ysc = true;
                        isAddPtz = true;
                    }
                    // The appointment and contact fields are copied from the follow-up and the
                    // basic record on every save. This keeps an existing notice in line with an
                    // edited follow-up.
                    mPtz.jcrq = mZf.rq;
                    mPtz.jcdwid = mZf.dwid;
                    mPtz.jcdwmc = mZf.zfyy;
                    mPtz.jcys = mZf.zfys;
                    mPtz.yyrq = mZf.yyrq;
                    mPtz.yyrq_xqi = mZf.yyrq_xqi.ToString();
                    mPtz.yydwid = Czy.dwid;
                    mPtz.yyfz = "高危孕情追访";
                    mPtz.yydwmc = mZf.yyyy;
                    mPtz.yyys = mZf.yyys;
                    mPtz.xm = mJbzl.xm;
                    mPtz.lxdh = mJbzl.lxdh;
                    // The notice text is built from the patient name, the appointment unit, the
                    // date as yyyy-MM-dd and the doctor.
                    mPtz.tzlr = mJbzl.xm + "您好," + mPtz.yydwmc + "将于" + mPtz.yyrq.ToString("yyyy-MM-dd") + "由" + mPtz.yyys + "进行高危孕情追访工作,请保持电话畅通";
                    // The notice statement is queued before validation. It is only executed if
                    // every check below leaves strMsg empty.
                    if (isAddPtz)
                    {
                        arlist.Add(dbll.bSjycfyytz.AddSql(mPtz));
                    }
                    else
                    {
                        arlist.Add(dbll.bSjycfyytz.UpdateSql(mPtz));
                    }

                    // Later checks overwrite earlier messages. Because yyrq is rq plus 30 days, a
                    // follow-up dated 40 days ago gets an appointment 10 days in the past and is
                    // rejected by the second check.
                    if (System.DateTime.Compare(mZf.rq, System.DateTime.Now) > 0)
                    {
                        strMsg = "追访日期不能大于当前日期";
                    }
                    if (!(System.DateTime.Compare(mZf.yyrq, System.DateTime.Now) > 0))
                    {
                        strMsg = "预约日期必须大于当前日期";
                    }
                    if (isAdd)
                    {
                        // Only new follow-ups are checked for another active follow-up of the same
                        // ledger with the same rq value.
                        object pZfid = DbHelper.GetSingle(string.Format("select zfid from {0}.dbo.sj_yqgl_gwtz_zf where zt=0 and rq='{1}' and gwtzid='{2}'", DbHelper._DataBaseFnbj, mZf.rq, mZf.gwtzid));

                        if (pZfid != null)
                        {
                            strMsg = "当天已有追访记录";
                        }
                    }
                    else
                    {
                        // An existing follow-up can be changed only by the unit that created it.
                        if (Czy.dwid != mZf.dwid)
                        {
                            strMsg = "非本单位数据不能修改";
                        }
                    }

                    if (string.IsNullOrEmpty(strMsg))
                    {
                        if (isAdd)
                        {
                            arlist.Add(dbll.bSjyqglgwtzzf.AddSql(mZf));
                            // Each new follow-up raises the ledger's zfcs counter by one, stored
                            // as a byte. Updates leave the count alone.
                            int cs = mGwtz.zfcs;
                            cs += 1;
                            mGwtz.zfcs = Convert.ToByte(cs);
                            arlist.Add(dbll.bSjyqglgwtz.UpdateSql(mGwtz));
                        }
                        else
                        {
                            arlist.Add(dbll.bSjyqglgwtzzf.UpdateSql(mZf));
                        }
                        // The notice, the factor changes, the follow-up and the ledger counter are
                        // committed together.
                        DbHelper.ExecuteSqlTran(arlist);
                        strCode = JString._ok;
                        strMsg = "数据提交成功";                       
                    }  
                }
            }
            catch (Exception ex)
            {
                strMsg = string.Format("{0}", JString.ReplaceAll(ex.Message.ToString()));
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
        /// <summary>
        /// 孕产妇追访删除
        /// </summary>
        /// <returns></returns>
        public string yqglZfDelete()
        {
            try
            {
                ArrayList arlist = new ArrayList();
                // Deletion needs the delete permission on sj_yqgl_gwzf. A denial keeps the code
                // and message set by AppCheckOperator.
                if (AppCheckOperator("sj_yqgl_gwzf", "delete", out strCode, out strMsg))
                {
                    strCode = JString._error;
                    strMsg = string.Empty;
                    db.sj_yqgl_gwtz_zf mZf = dbll.bSjyqglgwtzzf.GetModel(Context.Request["zfid"]);
                    if (mZf != null)
                    {
                        db.sj_yqgl_gwtz mGwtz = dbll.bSjyqglgwtz.GetModel(mZf.gwtzid);
                        // Follow-ups of a closed ledger, or from another unit, are refused, and
                        // nothing is queued.
                        if (mGwtz.ja)
                        {
                            strMsg = "已结案台帐不能删除";
                        }
                        else
                        {
                            if (mZf.dwid != Czy.dwid)
                            {
                                strMsg = "非本单位数据不能删除";
                            }
                            else
                            {
                                // The row is soft-deleted by setting zt to 1 with delete stamps.
                                // The request's sm text is appended to zfsm after a semicolon, so
                                // the earlier text is kept.
                                mZf.zt = 1;
                                mZf.scczyid = Czy.czyid;
                                mZf.scczyxm = Czy.xm;
                                mZf.scrq = System.DateTime.Now;
                                mZf.zfsm = mZf.zfsm + ";" + Context.Request["sm"];
                                arlist.Add(dbll.bSjyqglgwtzzf.UpdateSql(mZf));

                                // The notice is looked up by dyb and dybid only. When found it is
                                // closed with gb and a fixed reason rather than deleted, in the
                                // same transaction as the follow-up.
                                object pTZid = DbHelper.GetSingle(string.Format("select sjid from {0}.dbo.sj_ycf_yytz where dyb='sj_yqgl_gwtz_zf' and dybid='{1}'", DbHelper._DataBaseFnbj, mZf.zfid));
                                if (pTZid != null)
                                {
                                    db.sj_ycf_yytz mYytz = dbll.bSjycfyytz.GetModel(pTZid.ToString());
                                    if (mYytz != null)
                                    {
                                        mYytz.gb = true;
                                        mYytz.gbr = Czy.xm;
                                        mYytz.gbrq = System.DateTime.Now;
                                        mYytz.gbyy = "高危孕情追访删除";
                                        arlist.Add(dbll.bSjycfyytz.UpdateSql(mYytz));
                                    }
                                }
                                DbHelper.ExecuteSqlTran(arlist);
                                strCode = JString._ok;
                                strMsg = "数据删除成功";
                            }
                        }
                    }
                    else
                    {
                        // A zfid that matches no follow-up leaves strCode at the error value and
                        // gives this message.
                        strMsg = "没有找到对应的追访数据";
                    }
                }
            }
            catch (Exception ex)
            {
                strMsg = string.Format("{0}", JString.ReplaceAll(ex.Message.ToString()));
            }
            return JString.CallBackCode(strCode, strMsg, "data", _json.ToString().TrimEnd(new char[] { ',' }));
        }
        #endregion
    }
}

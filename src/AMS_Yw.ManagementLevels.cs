/*
 * Two helpers for the business handler. One turns a hospital level text into a sort rank; the
 * other reads the operator's unit to find its high-risk management level.
 */
using System;
using JGeneral;

namespace AppMobile
{
    public partial class AMS_Yw
    {
        /// <summary>
        /// 医院级别的序号：三级 1、二级 2、一级 3，其它/无 99（序号越小级别越高）
        /// </summary>
        private static int GetYyjb(string yyjb)
        {
            // Null becomes "" and falls through to 99. Only the start of the text is checked, so
            // "三级甲等" and "3级" both give 1.
            string jb = (yyjb ?? string.Empty).Trim();
            if (jb.StartsWith("三级") || jb.StartsWith("3")) return 1;
            if (jb.StartsWith("二级") || jb.StartsWith("2")) return 2;
            if (jb.StartsWith("一级") || jb.StartsWith("1")) return 3;
            return 99;
        }

        /// <summary>
        /// 当前操作员所在高危管理单位的管理级别（2 省、3 市、4 县、5 乡、6 村）；不是高危管理单位时返回 false 和原因
        /// </summary>
        private bool FnbjGwycfCzyGwgljb(out byte gljb, out string msg)
        {
            // Every false return leaves gljb at 99.
            gljb = 99;
            msg = string.Empty;
            if (string.IsNullOrEmpty(Czy.czyid))
            {
                msg = "登录信息已丢失！";
                return false;
            }
            db.dm_dwdm dw = dbll.bDmdwdm.GetModel(Czy.dwid);
            if (dw == null)
            {
                msg = "当前操作员的单位不存在";
                return false;
            }
            // The unit must have gl set and a gl_jb from 2 to 6; 1, 7 or 0 are all refused.
            if (!dw.gl || dw.gl_jb < 2 || dw.gl_jb > 6)
            {
                msg = "当前单位不是高危管理单位";
                return false;
            }
            gljb = (byte)dw.gl_jb;
            return true;
        }
    }
}

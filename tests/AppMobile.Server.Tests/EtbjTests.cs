/*
 * Calls AMSEtbj's methods through the shared ServerHost with plain forms and no operator prefix,
 * and pins each answer's status, message or data fields. The lookups by id in these tests come
 * back empty or as not found, while the growth evaluation computes ages from its dates. Method by
 * method, the checks show whether missing inputs are joined into one message or only the first
 * failing check is reported.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMSEtbj's jobs (child health care) as the app sends them, and the rules they rest on.</summary>
    [Collection("server")]
    public class EtbjTests
    {
        private readonly ServerHost _s;
        public EtbjTests(ServerHost s) { _s = s; }

        private JObject Call(string m, params (string, string)[] form) => _s.Call("AMSEtbj", m, form);

        [Fact]
        public void Health_record_lists_and_follow_ups()
        {
            // Status 200 with an empty data array: the list call succeeds even though nothing is
            // found for e1.
            JObject r = Call("Et_jkda_getlb", ("etid", "e1"));
            Assert.Equal("200", (string)r["statusCode"]);
            Assert.Empty(r["data"]);
            // With no form, three missing identities are joined in one message: operator, unit and
            // user.
            Assert.Equal("操作员身份不能为空！单位身份不能为空！用户身份不能为空！", (string)Call("Et_getlist_mywork")["message"]);
        }

        [Fact]
        public void System_messages_search_count_and_read()
        {
            JObject list = Call("AppTsxxSearch", ("userid", "u1"), ("index", "0"), ("size", "10"));
            Assert.Equal("数据获取成功", (string)list["message"]);
            Assert.Equal(0, (int)list["data"]["count"]);
            Assert.Empty(list["data"]["list"]);
            // Without userid, the search reports the missing user and a logic-check error
            // together.
            Assert.Equal("App用户身份不能为空；逻辑校验错；", (string)Call("AppTsxxSearch")["message"]);
            Assert.Equal("0", (string)Call("GetDydxxzs", ("userid", "u1"))["data"]["dyd"]);
            // Marking message s1 as read answers success in this test.
            Assert.Equal("阅读成功！", (string)Call("TsxxYd", ("sjid", "s1"))["message"]);
        }

        [Fact]
        public void Care_guidance_by_month_of_age_needs_a_known_child()
        {
            JObject r = Call("getEtbj_bjzd_bzzdforyl", ("yl", "6"));
            Assert.Equal(("200", "数据获取成功"), ((string)r["statusCode"], (string)r["message"]));
            // Guidance by month of age answers 200, but guidance by child id answers 300 when e1
            // matches no child.
            r = Call("getEtbj_bjzd_bzzdforet", ("etid", "e1"));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal("没有找到对应的儿童", (string)r["message"]);
        }

        [Fact]
        public void Child_info_submit_checks_the_fields_first()
        {
            // Both save methods get an empty form, yet only the name message comes back, so their
            // checks stop at the first missing field.
            foreach (string m in new[] { "ebdaJbzlSave", "appSimpleInfoSave" })
                Assert.Equal("姓名不能为空", (string)Call(m)["message"]);
        }

        [Fact]
        public void Child_info_submit_reaches_its_write()
        {
            foreach (string m in new[] { "ebdaJbzlSave", "appSimpleInfoSave" })
            {
                // Name, sex, birth date, phone and both region codes are enough for a save; the
                // answer carries a new, non-empty sfid.
                JObject r = Call(m, ("xm", "王小"), ("xb", "男"), ("csrq", "2023-01-01"), ("lxdh", "13800000000"), ("jtzz_xzdqid", "530102001"), ("hkdz_xzdqid", "530102001"));
                Assert.Equal("数据提交成功", (string)r["message"]);
                Assert.NotEmpty((string)r["data"]["sfid"]);
            }
        }

        [Fact]
        public void Service_counts_and_business_data_need_operator_and_kind()
        {
            // Three messages with no separators: missing operator, missing operator level, missing
            // region.
            Assert.Equal("缺少操作员缺少操作员级别缺少属地", (string)Call("Et_getswzx")["message"]);
            Assert.Equal("业务类别不能为空！App用户身份代码不能为空！操作类型不能为为空!操作员身份不能为空！", (string)Call("Et_ywsj_submit")["message"]);
            // The expected text keeps its inner and trailing spaces, so any change to spacing in
            // the handler's message fails this check.
            Assert.Equal("管辖辖区 不能为空！ ", (string)Call("Et_swzx_getmxsj", ("ywlb", "xsedjd"), ("userid", "u1"), ("dwid", "d1"), ("czyjb", "1"))["message"]);
        }

        [Fact]
        public void Purchased_service_statistics_accept_only_known_household_kinds()
        {
            (string, string)[] form = { ("userid", "u1"), ("czyid", "c1"), ("tjfs", "fwdw"), ("fwdwid", "d1"), ("fwsj1", "2024-01-01"), ("fwsj2", "2024-01-31") };
            // The operator check fails for c1, and hkmc 其他 adds the out-of-range household
            // message; with 全部 at the next call, only the operator failure remains, so 全部 is one
            // of the accepted values.
            JObject bad = Call("Et_ywsj_gmsfwtj_old", Append(form, ("hkmc", "其他")));
            Assert.Equal("操作员登录失败户口名称没在合法范围！", (string)bad["message"]);
            Assert.Equal("操作员登录失败", (string)Call("Et_ywsj_gmsfwtj_old", Append(form, ("hkmc", "全部")))["message"]);
            // Failures of this method come back inside data, as resultKind "0" with the text in
            // resultMsg, rather than in message.
            JObject zb = Call("Et_ywsj_ywzbtj", ("userid", "u1"), ("czyid", "c1"), ("tjfs", "dw"), ("fwdwid", "d1"), ("fwsj1", "2024-01-01"),
                ("fwsj2", "2024-01-31"), ("bblx", "ybb"), ("nf", "2024"), ("yf", "1"), ("xian", "true"));
            Assert.Equal(("0", "操作员登录失败"), ((string)zb["data"]["resultKind"], (string)zb["data"]["resultMsg"]));
            Assert.StartsWith("操作员身份不能为空！", (string)Call("Et_ywsj_ywzbjd", ("userid", "u1"))["data"]["resultMsg"]);
        }

        /// <summary>
        /// Returns a new array one longer, with b last; a is not changed, so the same form can be
        /// reused with different hkmc values.
        /// </summary>
        private static (string, string)[] Append((string, string)[] a, (string, string) b)
        {
            var r = new (string, string)[a.Length + 1];
            a.CopyTo(r, 0);
            r[a.Length] = b;
            return r;
        }

        [Fact]
        public void Growth_evaluation_of_a_visitor_child()
        {
            // The age is traced from the dates: 2022-03-15 plus 2 years is 2024-03-15, plus 2
            // months is 2024-05-15, and 17 more days reach 2024-06-01.
            JObject r = Call("Et_getfypj", ("userid", "u1"), ("sjly", "app"), ("pjrq", "2024-06-01"), ("csrq", "2022-03-15"), ("xb", "男"), ("sg", "92.5"), ("tz", "13.6"));
            JToken msg = r["data"]["resultMsg"];
            Assert.Equal("1", (string)r["data"]["resultKind"]);
            Assert.Equal("2岁2月17天", (string)msg["年龄"]);
            // Two evaluations come back, one per growth standard, in this order.
            Assert.Equal(new[] { "中国0到7岁", "WHO新修订生长标准" }, new[] { (string)msg["fypj"][0]["评价标准"], (string)msg["fypj"][1]["评价标准"] });
            // A child born in 2010 is 14 on 2024-06-01, so the call is refused as outside 0 to 7
            // years.
            JObject old = Call("Et_getfypj", ("userid", "u1"), ("sjly", "app"), ("pjrq", "2024-06-01"), ("csrq", "2010-03-15"), ("xb", "男"), ("sg", "92.5"));
            Assert.Equal("只能评价0~7岁儿童；", (string)old["message"]);
            // 2017-12-01 plus 6 years and 6 months lands exactly on 2024-06-01, and 6 years 6
            // months is still accepted.
            JObject six = Call("Et_getfypj", ("userid", "u1"), ("sjly", "app"), ("pjrq", "2024-06-01"), ("csrq", "2017-12-01"), ("xb", "男"), ("sg", "120"), ("tz", "22"));
            Assert.Equal(("1", "6岁6月0天"), ((string)six["data"]["resultKind"], (string)six["data"]["resultMsg"]["年龄"]));
        }

        [Fact]
        public void Screening_and_appointments()
        {
            // The test pins resultKind "4" for this screening submission.
            Assert.Equal("4", (string)Call("Zlfz_zzpc_ddst", ("userid", "u1"), ("appid", "a"), ("model", "m"), ("etid", "e1"), ("csrq", "2022-01-01"),
                ("pcrq", "2024-01-01"), ("pcr", "doc"))["data"]["resultKind"]);
            // An appointment date of 2020-01-01 is before the day the test runs, so the submit is
            // refused with resultKind "-1".
            JObject yy = Call("Et_yygl_yy_submit", ("userid", "u1"), ("stoken", "t"), ("yyxxid", "x1"), ("yymc", "体检"), ("yyly", "app"),
                ("fwdx_dyb", "sj_et_xse"), ("fwdxid", "e1"), ("yyfwdwid", "d1"), ("yyfwrq", "2020-01-01"), ("sxw", "am"));
            Assert.Equal("预约日期不能早于今天；", (string)yy["message"]);
            Assert.Equal("-1", (string)yy["data"]["resultKind"]);
        }

        [Fact]
        public void Reminders_reports_and_early_screening_forms()
        {
            Assert.Equal("App用户身份不能为空；登录令牌不能为空；设备型号不能为空；app身份不能为空；app ip不能为空；", (string)Call("getAllbindboy")["message"]);
            Assert.Equal("单位身份为空；操作员身份不能为空;口令不能为空;", (string)Call("saveJbda")["message"]);
            // When the record is missing, data carries the not-found text itself instead of an
            // object.
            JObject qz = Call("Et_ywsj_getoneformx", ("ywlb", "etqzcp"), ("ywsjid", "s1"), ("userid", "u1"), ("appid", "a"));
            Assert.Equal("没有找到对应的气质测评记录；", (string)qz["data"]);
            JObject tips = Call("getTipsforuserid", ("userid", "u1"), ("stoken", "t"), ("model", "m"), ("appid", "a"), ("appip", "1"));
            Assert.Equal(("200", ""), ((string)tips["statusCode"], (string)tips["message"]));
            JObject visits = Call("Et_ywsj_getlistformx", ("ywlb", "gwefs"), ("appid", "a"), ("ja", "全部"), ("dqid_xq", "530102"), ("czyid", "c1"));
            Assert.Equal("访视起始时间不能为空！", (string)visits["message"]);
            // For etqzcp, a missing stoken is refused, while any non-empty token, here t, gets a
            // successful list.
            Assert.Equal("用户登录令牌不能为空！", (string)Call("Et_ywsj_getlistformx", ("ywlb", "etqzcp"), ("appid", "a"), ("etid", "e1"))["message"]);
            Assert.Equal("数据获取成功", (string)Call("Et_ywsj_getlistformx", ("ywlb", "etqzcp"), ("appid", "a"), ("etid", "e1"), ("stoken", "t"))["message"]);
        }
    }
}

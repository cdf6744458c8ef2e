/*
 * Runs AMSDeb's methods through the shared ServerHost, posting each as a form with the operator
 * fields of Op put in front by With. The expected messages pin the order of the handler's reports:
 * missing inputs come first, joined into one text, and the operator refusal is appended after them
 * even when inputs were missing, so an empty call and a complete call both end in Refused.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMSDeb's jobs (child data) as the app sends them: the input checks first, then the operator check: an operator id whose stored password is not the one given is refused.</summary>
    [Collection("server")]
    public class DebTests
    {
        /// <summary>
        /// Operator id c1, password pw and unit 530100001, which With places ahead of each test's
        /// own fields.
        /// </summary>
        private static readonly (string, string)[] Op = { ("czyid", "c1"), ("mm", "pw"), ("dwid", "530100001") };
        private readonly ServerHost _s;
        public DebTests(ServerHost s) { _s = s; }

        private JObject Call(string m, params (string, string)[] form) => _s.Call("AMSDeb", m, form);
        /// <summary>
        /// Spreads Op and then form, so With(("etid", "e1")) gives four pairs with the three of Op
        /// first.
        /// </summary>
        private static (string, string)[] With(params (string, string)[] form) => [.. Op, .. form];

        private const string Refused = "操作员身份验证失败！";

        [Fact]
        public void Combined_query_checks_operator_then_pages()
        {
            // An empty form gives status 300 and three missing-input messages joined with no
            // separator beyond their own punctuation, then Refused.
            JObject r = Call("getJdetzhcx");
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal("操作员身份不能为空!操作员密码不能为空!查询类别不能为空！" + Refused, (string)r["message"]);
            // With every input given, no input message remains, so the answer comes from the
            // operator check before any paging by index.
            r = Call("getJdetzhcx", With(("cxlb", "zhcx_etjbzl"), ("cardtypename", "mnk"), ("index", "-1"), ("swhere", " and xse.xm like ''张%''")));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(Refused, (string)r["message"]);   // no operator c1 holds password pw
        }

        [Fact]
        public void Simple_save_checks_the_operator_before_saving()
        {
            Assert.Equal("单位身份为空；操作员身份不能为空;口令不能为空;业务类别不能为空！ 提交业务数据不能为空！" + Refused, (string)Call("saveSimpledata")["message"]);
            JObject r = Call("saveSimpledata", With(("ywlb", "etstj_sdjs"), ("data", "set ets=3 where sjid='1'")));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(Refused, (string)r["message"]);
        }

        [Fact]
        public void One_child_basic_info_and_home_visit()
        {
            // Given ywlb and data but no card type, the card type is the only missing input that
            // is reported.
            Assert.Equal("卡类型不能为空！" + Refused, (string)Call("getOneEtBasic", With(("ywlb", "x"), ("data", "x")))["message"]);
            Assert.Equal("指定的数据不能为空" + Refused, (string)Call("getOneXsejtfs", With(("etid", "e1")))["message"]);
            Assert.Equal(Refused, (string)Call("getOneEtBasic", With(("ywlb", "x"), ("data", "x"), ("etid", "e1"), ("cardtypename", "mnk")))["message"]);
            Assert.Equal(Refused, (string)Call("getOneXsejtfs", With(("etid", "e1"), ("sjid", "s1")))["message"]);
        }

        [Fact]
        public void Child_statistics_query_list_save_totals()
        {
            // With only ets_where, getEtstjfortz still reports its statistics field and its
            // condition as missing, while getEtstjcxfortz on the same form goes straight to the
            // operator check.
            Assert.Equal("儿童数统计字段不能为空！儿童数统计条件不能为空！" + Refused, (string)Call("getEtstjfortz", With(("ets_where", " and 1=1")))["message"]);
            Assert.Equal(Refused, (string)Call("getEtstjcxfortz", With(("ets_where", " and 1=1")))["message"]);
            Assert.Equal(Refused, (string)Call("getEtstjsjhz", With(("sql", "select "), ("sum1", "sum(ets)"), ("sum2", " as ets"), ("tjdl", "tzdw"), ("hzfs", "xian"), ("where", " and 1=1"), ("group", " group by dwdm.dqid")))["message"]);
            JObject r = Call("saveEtstjsj", With(("data", "{\"bbsj\":{\"Data\":[{\"sjid\":\"b1\",\"dqid\":\"530100001\",\"yf\":\"2024-01\"}]}}")));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(Refused, (string)r["message"]);
        }

        [Fact]
        public void Group_children_list_add_child_and_physical_test()
        {
            Assert.Equal(Refused, (string)Call("getJtettjzl", With(("cxlb", "jtet_rytj"), ("zjzd", "ettj.sjid"), ("fname", "ettj.sjid"), ("fidx", "ettj.tjrq"), ("lidx", "desc")))["message"]);
            // Op is passed alone, so seven inputs are missing: unit name, operator name, region
            // code, region name, machine code, submitted data and record condition.
            Assert.Equal("单位名称不能为空！操作员姓名不能为空！属地代码不能为空！属地名称不能为空！机器代码不为空！提交数据不能为空！建档条件不能为空！" + Refused,
                (string)Call("jtSaveOneTzjc", Op)["message"]);
            // The fields jtSaveOneTzjc asked for, with an ettj table of no rows as data;
            // jtSaveOneEttj then fails only on the operator.
            var unit = With(("dwmc", "u"), ("czyxm", "op"), ("dqid", "530102"), ("dqfhmc", "r"), ("jqid", "m1"), ("mjd", "1"), ("data", "{\"ettj\":{\"Data\":[]}}"));
            Assert.Equal(Refused, (string)Call("jtSaveOneEttj", unit)["message"]);
        }
    }
}

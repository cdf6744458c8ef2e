using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMSDeb's jobs (child data) as the app sends them: the input checks and operator check first, then the answer the handler builds.</summary>
    [Collection("server")]
    public class DebTests
    {
        /// <summary>
        /// The message a write gives when it passes its checks and reaches its SQL statement with
        /// no SQL Server configured. The tests use it to show that a save got through its checks.
        /// </summary>
        private const string NoServer = "no SQL Server is configured: the statement was not run";
        /// <summary>
        /// Operator id, password and unit id, which the operator check needs. With puts them ahead
        /// of a job's own fields.
        /// </summary>
        private static readonly (string, string)[] Op = { ("czyid", "c1"), ("mm", "pw"), ("dwid", "530100001") };
        private readonly ServerHost _s;
        public DebTests(ServerHost s) { _s = s; }

        private JObject Call(string m, params (string, string)[] form) => _s.Call("AMSDeb", m, form);
        /// <summary>
        /// Op comes first and then the job's fields, so With(("a", "b")) gives four pairs.
        /// </summary>
        private static (string, string)[] With(params (string, string)[] form) => [.. Op, .. form];

        [Fact]
        public void Combined_query_checks_operator_then_pages()
        {
            // With no form at all, every missing field is named in one message, in this order,
            // rather than only the first.
            JObject r = Call("getJdetzhcx");
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal("操作员身份不能为空!操作员密码不能为空!查询类别不能为空！", (string)r["message"]);
            r = Call("getJdetzhcx", With(("cxlb", "zhcx_etjbzl"), ("cardtypename", "mnk"), ("index", "-1"), ("swhere", " and xse.xm like ''张%''")));
            Assert.Equal("查询完毕：没有满足条件的数据!", (string)r["message"]);
            Assert.Equal(0, (int)r["data"]["zhcx"]["count"]);
            Assert.Empty(r["data"]["zhcx"]["cxsj"]["Data"]);
        }

        [Fact]
        public void Simple_save_reports_the_failed_transaction()
        {
            Assert.Equal("单位身份为空；操作员身份不能为空;口令不能为空;业务类别不能为空！ 提交业务数据不能为空！", (string)Call("saveSimpledata")["message"]);
            JObject r = Call("saveSimpledata", With(("ywlb", "etstj_sdjs"), ("data", "set ets=3 where sjid='1'")));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(NoServer, (string)r["message"]);
            // Only the business kind etstj_sdjs reaches the statement; another kind is answered
            // with nothing to submit.
            Assert.Equal("没有需要提交的数据", (string)Call("saveSimpledata", With(("ywlb", "other"), ("data", "x")))["message"]);
        }

        [Fact]
        public void One_child_basic_info_and_home_visit()
        {
            Assert.Equal("卡类型不能为空！", (string)Call("getOneEtBasic", With(("ywlb", "x"), ("data", "x")))["message"]);
            Assert.Equal("指定的数据不能为空", (string)Call("getOneXsejtfs", With(("etid", "e1")))["message"]);
            // Both jobs answer the same shape: xse and jbzl tables that stay empty when there are
            // no rows.
            foreach (JObject r in new[] { Call("getOneEtBasic", With(("ywlb", "x"), ("data", "x"), ("etid", "e1"), ("cardtypename", "mnk"))),
                                          Call("getOneXsejtfs", With(("etid", "e1"), ("sjid", "s1"))) })
            {
                Assert.Equal("数据获取成功", (string)r["message"]);
                Assert.Empty(r["data"]["xse"]["Data"]);
                Assert.Empty(r["data"]["jbzl"]["Cols"]);
            }
        }

        [Fact]
        public void Child_statistics_query_list_save_totals()
        {
            Assert.Equal("儿童数统计字段不能为空！儿童数统计条件不能为空！", (string)Call("getEtstjfortz", With(("ets_where", " and 1=1")))["message"]);
            Assert.Equal("统计完毕：没有满足条件的统计数据生成!", (string)Call("getEtstjfortz", With(("ets_where", " and 1=1"), ("etstj_field", "select count(*) as n"), ("etstj_where", " where 1=1")))["message"]);
            Assert.Equal("数据获取完毕：没有满足条件的儿童数据!", (string)Call("getEtstjcxfortz", With(("ets_where", " and 1=1")))["message"]);
            JObject r = Call("getEtstjsjhz", With(("sql", "select "), ("sum1", "sum(ets)"), ("sum2", " as ets"), ("tjdl", "tzdw"), ("hzfs", "xian"), ("where", " and 1=1"), ("group", " group by dwdm.dqid")));
            Assert.Equal(0, (int)r["data"]["list"]["count"]);
            r = Call("saveEtstjsj", With(("data", "{\"bbsj\":{\"Data\":[{\"sjid\":\"b1\",\"dqid\":\"530100001\",\"yf\":\"2024-01\"}]}}")));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(NoServer, (string)r["message"]);
        }

        [Fact]
        public void Group_children_list_add_child_and_physical_test()
        {
            JObject r = Call("getJtettjzl", With(("cxlb", "jtet_rytj"), ("zjzd", "ettj.sjid"), ("fname", "ettj.sjid"), ("fidx", "ettj.tjrq"), ("lidx", "desc")));
            Assert.Equal("查询完毕：没有满足条件的数据!", (string)r["message"]);
            Assert.Empty(r["data"]["slsc"]["Data"]);
            // With only the operator fields, all seven unit and data checks fail together; the
            // unit set below clears them.
            Assert.Equal("单位名称不能为空！操作员姓名不能为空！属地代码不能为空！属地名称不能为空！机器代码不为空！提交数据不能为空！建档条件不能为空！",
                (string)Call("jtSaveOneTzjc", Op)["message"]);
            var unit = With(("dwmc", "u"), ("czyxm", "op"), ("dqid", "530102"), ("dqfhmc", "r"), ("jqid", "m1"), ("mjd", "1"));
            string row = "{\"sjid\":\"t1\",\"jcid\":\"t1\",\"etid\":\"e1\",\"dwid\":\"d1\",\"jcdwid\":\"d2\",\"jcdwmc\":\"k\",\"xm\":\"Li\",\"xb\":\"男\",\"lxdh\":\"1\","
                + "\"csrq\":\"2020-01-01\",\"tjrq\":\"2024-01-01\",\"jcsj\":\"2024-01-01\",\"yl\":\"48\",\"nl\":\"4\",\"sznl\":\"4岁\",\"last_modified\":\"2024-01-01\"}";
            // The same row is sent under ettj and under tzjc, and each save gets as far as its
            // statement.
            Assert.Equal(NoServer, (string)Call("jtSaveOneEttj", [.. unit, ("data", "{\"ettj\":{\"Data\":[" + row + "]}}")])["message"]);
            Assert.Equal(NoServer, (string)Call("jtSaveOneTzjc", [.. unit, ("data", "{\"tzjc\":{\"Data\":[" + row + "]}}")])["message"]);
        }
    }
}

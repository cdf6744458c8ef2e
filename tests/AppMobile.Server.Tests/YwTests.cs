/*
 * Sends AMS_Yw jobs (perinatal business) through the shared host, each with the operator key in
 * front of its own fields. The tests check that list jobs answer an empty page and that writes
 * stop at the operator check with 301. Reads of unknown records report their own "not found"
 * messages, and trees and reads answer empty data.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMS_Yw's jobs (perinatal business) as the app sends them (the operator by key), and the rules they rest on.</summary>
    [Collection("server")]
    public class YwTests
    {
        private readonly ServerHost _s;
        public YwTests(ServerHost s) { _s = s; }

        // The app names its operator by key; this one has no row (no SQL Server), so the jobs run as for a lost login.
        private JObject Call(string m, params (string, string)[] form)
        {
            // Builds a new array one longer than form, with key first and the caller's pairs after
            // it; an empty form sends only the key.
            var all = new (string, string)[form.Length + 1];
            all[0] = ("key", "czy1");
            form.CopyTo(all, 1);
            return _s.Call("AMS_Yw", m, all);
        }

        /// <summary>
        /// Each list job gets a negative index and a name holding a single quote. Every one must
        /// still answer 200 with count 0 and an empty list.
        /// </summary>
        [Theory]
        [InlineData("AppDdxxSearch")]   // supervision
        [InlineData("AppBbSearch")]     // reports
        [InlineData("yqtzGrid")]        // public-opinion list
        [InlineData("zqzfSearch")]      // early-risk follow-ups
        [InlineData("zqscGrid")]        // early screening
        [InlineData("yqglGwtzSearch")]  // high-risk ledger
        [InlineData("gwsfSearch")]      // high-risk follow-ups
        [InlineData("YqjcGrid")]        // prenatal checkups
        [InlineData("ChfsGrid")]        // postpartum visits
        [InlineData("EtfsGrid")]        // newborn visits
        [InlineData("ycfGwycfSearch")]  // high-risk cases
        public void Lists_answer_an_empty_page(string m)
        {
            JObject r = Call(m, ("index", "-1"), ("size", "10"), ("xm", "O'Neil"));
            Assert.Equal("200", (string)r["statusCode"]);
            Assert.Equal(0, (int)r["data"]["count"]);
            Assert.Empty(r["data"]["list"]);
        }

        // every write asks the operator check (AppCheckOperator) first
        [Fact]
        public void Writes_need_a_logged_in_operator()
        {
            JObject r = Call("YqglJbzlSave", ("sjid", "s1"), ("ycfid", "y1"));
            // 301 is the lost-login code, apart from 300, which the other rejections use.
            Assert.Equal("301", (string)r["statusCode"]);
            Assert.Equal("登录信息已丢失！", (string)r["message"]);
        }

        [Fact]
        public void City_centre_data_and_subscriptions()
        {
            Assert.Empty(Call("AppSwzxLoadData")["data"]);
            Assert.Empty(Call("UserDyxx")["data"]);
            // The subscription save answers 200 for this operator, though the update and bind jobs
            // below find no operator.
            JObject r = Call("UserDyxxSave", ("xxlbid", "204302"), ("dy", "true"));
            Assert.Equal("200", (string)r["statusCode"]);
            Assert.Equal("数据提交成功", (string)r["message"]);
        }

        [Fact]
        public void Unit_account_password_and_binding_need_a_known_operator()
        {
            JObject r = Call("UserUpdate", ("mm", "secret"));
            Assert.Equal("没有找到对应的操作员", (string)r["message"]);
            // The reply field read here is dat, not data; it is empty.
            Assert.Equal("", (string)r["dat"]);
            r = Call("UserBind", ("userid", "u1"));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal("没有找到对应才操作员", (string)r["message"]);
        }

        [Theory]
        [InlineData("zqzfRead", "xjid", "没有找到对应的数据")]
        [InlineData("getYcfByJdm", "jdm", "没有找到对应的孕情信息")]
        [InlineData("ycfGwycfRead", "gwycfid", "没有找到对应的数据")]
        [InlineData("ycfGwycfDo", "gwycfid", "没有找到对应的高危专案")]
        [InlineData("CffsDelete", "sjid", "没有找到对应的产后方式数据")]
        [InlineData("JcImgSave", "ycfid", "没有找到健康档案相关数据")]
        public void Unknown_records_are_reported(string m, string key, string message)
        {
            // Each job receives its key field set to x1 and lx set to "gl". Each answers 300 with
            // the message given in its row.
            JObject r = Call(m, (key, "x1"), ("lx", "gl"));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(message, (string)r["message"]);
        }

        [Fact]
        public void Reads_and_trees_answer_empty()
        {
            Assert.Empty(Call("YqglJbzlRead", ("ycfid", "y1"))["data"]);
            Assert.Empty(Call("YqjcRead", ("sjid", "s1"))["data"]);
            // YqglZqscRead nests its empty rows under data.mx, and AppBbGrid under data.data.
            Assert.Empty(Call("YqglZqscRead", ("scid", "s1"))["data"]["mx"]);
            Assert.Empty(Call("AppBbGrid")["data"]["data"]);
            // The tree job reports loading success with nothing to load.
            Assert.Equal("数据加载成功", (string)Call("FnbjGwdmTree")["message"]);
            Assert.Empty(Call("FnbjGywsGwzgYsLoad")["data"]);
        }
    }
}

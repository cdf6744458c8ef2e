/*
 * Drives the AMS_Fnbj handler (maternal care) through the host shared by the "server" collection.
 * Each test sends a job name with form fields and checks the reply's statusCode, message or data.
 * Because the host comes from that collection, every test class in it shares one host, and xUnit
 * runs the classes one after another.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMS_Fnbj's jobs (maternal care) as the app sends them, and the rules they rest on.</summary>
    [Collection("server")]
    public class FnbjTests
    {
        private readonly ServerHost _s;
        public FnbjTests(ServerHost s) { _s = s; }

        /// <summary>
        /// Sends job m of AMS_Fnbj with the name/value pairs as its form fields and returns the
        /// reply object.
        /// </summary>
        private JObject Call(string m, params (string, string)[] form) => _s.Call("AMS_Fnbj", m, form);

        /// <summary>
        /// Each row gets past the checks that the rows above it fail. A named woman is next judged
        /// on her birth date, then on her last period. The last row fills all three, so the address
        /// rule is what fails.
        /// </summary>
        [Theory]
        [InlineData("", "1990-01-01", "2024-01-01", "姓名不能为空")]
        [InlineData("Wang", "2015-01-01", "2024-01-01", "年龄不能小于13岁")]
        [InlineData("Wang", "1990-01-01", "", "末次月经不能为空")]
        [InlineData("Wang", "1990-01-01", "2024-01-01", "户口地址为本地必须选择到乡镇！")]
        public void Pregnancy_record_save_checks_the_record(string mc, string csrq, string mcyj, string message)
        {
            // The phone and ID-card fields are the same in every row, so only mc, csrq and mcyj
            // decide the message.
            JObject r = Call("YqglJbzlSave", ("mc", mc), ("csrq", csrq), ("mcyj", mcyj), ("lxdh", "13800000000"), ("sfz_hm", "530102199001010021"));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal(message, (string)r["message"]);
        }

        [Fact]
        public void Pregnancy_record_read_code_and_termination()
        {
            // An unknown ycfid is not an error for the read: it answers 200 with empty data. The
            // code lookup answers an empty string, and the termination job names the woman as not
            // found.
            JObject r = Call("YqglJbzlRead", ("ycfid", "y1"));
            Assert.Equal("200", (string)r["statusCode"]);
            Assert.Empty(r["data"]);
            Assert.Equal("", (string)Call("YqglGetJdm", ("ycfid", "y1"))["data"]);
            Assert.Equal("未找到该孕产妇", (string)Call("YqglJbzlZzgl", ("ycfid", "y1"), ("userid", "u1"), ("bz", "x"))["message"]);
        }

        // (the phone update reads the user's row unchecked: an unknown user gets only the exception's message)
        [Fact]
        public void Avatar_and_password_need_a_known_user()
        {
            JObject r = Call("TxImgSave", ("ycfid", "y1"), ("img", "data:x"));
            // Compares code and message as one tuple, so a failure shows both values.
            Assert.Equal(("300", ""), ((string)r["statusCode"], (string)r["message"]));
            Assert.Equal("没有找到对应的数据", (string)Call("AMS_updatePassword", ("userid", "u1"), ("mm", "new"))["message"]);
        }

        [Fact]
        public void Follow_up_chart_messages_and_checkups()
        {
            JObject r = Call("FnbjFzjlLineCharts", ("ycfid", "y1"));
            // yz comes back as "30" even when the woman has no follow-up rows.
            Assert.Equal("30", (string)r["data"]["yz"]);
            Assert.Empty(r["data"]["list"]);
            r = Call("AppTsxxSearch", ("userid", "u1"), ("ywlx", "ycf"), ("index", "15"));
            // The requested index of 15 is echoed back even though count is 0.
            Assert.Equal((0, 15), ((int)r["data"]["count"], (int)r["data"]["index"]));
            Assert.Empty(r["data"]["list"]);
            Assert.Equal(0, (int)Call("getYcfjcBySearch", ("ycfid", "y1"))["data"]["count"]);
            Assert.Equal("阅读成功！", (string)Call("TsxxYd", ("sjid", "s1"), ("model", "phone"))["message"]);
            Assert.Empty(Call("YqglYqxxRead", ("userid", "u1"))["data"]);
            // Without their key fields, JcxmRead and JcImgDelete answer "数据有误". With a dybid,
            // JcxmRead answers empty data instead.
            Assert.Equal("数据错误", (string)Call("JcImgSave", ("ycfid", "y1"), ("img", "x"))["message"]);
            Assert.Equal("数据有误", (string)Call("JcxmRead")["message"]);
            Assert.Empty(Call("JcxmRead", ("dybid", "d1"))["data"]);
            Assert.Equal("数据有误", (string)Call("JcImgDelete")["message"]);
        }

        [Fact]
        public void Handbook_home_and_first_registration()
        {
            Assert.Empty(Call("AppMzjkscSy")["data"]);
            JObject r = Call("AppMzjkscJbqk", ("key", "y1"));
            Assert.Equal("当前妇女还未绑定基础信息", (string)r["message"]);
            // An unbound woman still gets jd and dq in data, alongside the message.
            Assert.Equal(("False", "True"), ((string)r["data"]["jd"], (string)r["data"]["dq"]));
        }
    }
}

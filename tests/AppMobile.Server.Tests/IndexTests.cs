/*
 * Calls AMS_Index's identity and registration methods through the shared ServerHost; one test also
 * reads the server log, through ServerHost.Logged, for the values a child-card registration
 * writes.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMS_Index's jobs (the app's start and identity registration) as the app sends them.</summary>
    [Collection("server")]
    public class IndexTests
    {
        private readonly ServerHost _s;
        public IndexTests(ServerHost s) { _s = s; }

        // (AMS_userMsg reads the user's row unchecked: an unknown user gets only the exception's message)
        [Fact]
        public void Identity_types_of_a_user()
        {
            // A user with no identities gets status 200 and three empty lists: ycf, czy and et.
            JObject r = _s.Call("AMS_Index", "AMS_user", ("kdwid", "u1"));
            Assert.Equal(("200", "数据获取成功!"), ((string)r["statusCode"], (string)r["message"]));
            Assert.Empty(r["data"]["ycf"]);
            Assert.Empty(r["data"]["czy"]);
            Assert.Empty(r["data"]["et"]);
        }

        [Fact]
        public void Registering_a_pregnancy_identity_needs_a_known_record()
        {
            JObject r = _s.Call("AMS_Index", "UserSfdj", ("kdwid", "u1"), ("lx", "ycf"), ("sfzh", "530102199001011234"), ("mcyj", "2024-01-01"));
            Assert.Equal("300", (string)r["statusCode"]);
            Assert.Equal("身份证或末次月经有误，请确认后再次输入！", (string)r["message"]);
        }

        [Fact]
        public void Registering_a_new_child_card_writes_its_identity()
        {
            // An entry with an empty mxid is treated as a new card for user u7.
            JObject r = _s.Call("AMS_Index", "UserSfdj", ("kdwid", "u7"), ("userid", "u7"), ("lx", "et"), ("data", "[{\"mxid\":\"\",\"kh\":\"K7001\",\"csrq\":\"2024-01-02\"}]"));
            Assert.Equal("User身份登记成功,重新登录后加载对应功能!", (string)r["message"]);
            // The logged statement shows the card number kh stored as ys_1 and the birth date csrq
            // stored as ys_2, both as N'' literals.
            Assert.True(_s.Logged("userid=N'u7',ywlx=N'et',ys_1=N'K7001',ys_2=N'2024-01-02'"));
        }

        [Fact]
        public void Registration_lists()
        {
            // Both lists answer 200, the same success message and an empty data array.
            foreach (JObject r in new[] { _s.Call("AMS_Index", "GetDwry", ("dwid", "d1")), _s.Call("AMS_Index", "GetXqYwDw", ("pqyylb", "1"), ("xzdqid", "530100")) })
            {
                Assert.Equal("200", (string)r["statusCode"]);
                Assert.Equal("数据获取成功", (string)r["message"]);
                Assert.Empty(r["data"]);
            }
        }
    }
}

/*
 * Sends AMS_Login jobs through the shared host with the form fields the app uses. Each test checks
 * status code and message with Is, plus any reply fields that job sets. Several tests chain two
 * calls: an SMS code is sent and then used for a password reset, and the version check is followed
 * by its release-notes request. The status codes seen are 200, 300 and 100.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMS_Login's jobs as the app sends them. The SQL Server stand-in holds no rows, so each job answers its "not found" branch.</summary>
    [Collection("server")]
    public class LoginTests
    {
        private readonly ServerHost _s;
        public LoginTests(ServerHost s) { _s = s; }

        /// <summary>
        /// Checks the reply's statusCode and message, both read as strings.
        /// </summary>
        private static void Is(JObject r, string code, string msg)
        {
            Assert.Equal(code, (string)r["statusCode"]);
            Assert.Equal(msg, (string)r["message"]);
        }

        [Fact]
        public void LogIn_unknown_phone_number()
        {
            JObject r = _s.Call("AMS_Login", "AMS_LoginTap", ("lxdh", "13800000000"), ("mm", "secret"), ("model", "Pixel"), ("uuid", "u-1"));
            Is(r, "300", "账号不存在");
            // A failed login still returns a state field, as an empty string.
            Assert.Equal("", (string)r["state"]);
        }

        [Fact]
        public void Register_without_a_valid_sms_code()
        {
            // A code that was never sent is answered as expired.
            Is(_s.Call("AMS_Login", "AMS_RegSave", ("regCname", "张三"), ("regNumber", "13800000001"), ("regYzm", "123456"), ("regPsd", "pw")), "300", "验证码已过期!");
        }

        [Fact]
        public void Sms_code_is_sent_and_forgot_password_needs_a_live_code()
        {
            JObject sent = _s.Call("AMS_Login", "YzmSend", ("number", "13800000002"));
            Is(sent, "200", "验证码已发送至您的手机");
            // Data must be non-empty once a code is sent. A different code for the same number
            // (000000) still gets the expired answer.
            Assert.NotEqual("", (string)sent["data"]);
            Is(_s.Call("AMS_Login", "AMS_ForgetPassword", ("lxdh", "13800000002"), ("yzm", "000000")), "300", "验证码已过期!");
        }

        [Fact]
        public void Init_data_and_update_check()
        {
            JObject init = _s.Call("AMS_Login", "AMS_Init", ("dxlb", "gr"));
            Is(init, "200", "数据包获取成功");
            // The region table's layer is "3" and the unit table's data is empty, for dxlb "gr".
            Assert.Equal("3", (string)init["data"]["dm_xzdq"]["layer"]);
            Assert.Empty(init["data"]["dm_dwdm"]["data"]);
            // The update check takes a JSON array of table name and last_modified pairs; an older
            // date still yields "none".
            JObject check = _s.Call("AMS_Login", "AMS_Data_Update", ("dxlb", "gr"), ("data", "[{\"bm\":\"dm_xzdq\",\"last_modified\":\"2020-01-01\"}]"));
            Is(check, "200", "检测成功");
            Assert.Equal("none", (string)check["data"]["update"]);
        }

        [Fact]
        public void App_update_without_a_newer_version()
        {
            JObject r = _s.Call("AMS_Login", "AppUpdate", ("bbh", "1.0.0"), ("name", "Android"));
            Is(r, "200", "当前版本已是最新");
            // With no newer version, lx is "n" and yhz is "GS". Asking for the notes of that same
            // version answers 300.
            Assert.Equal("n", (string)r["data"]["lx"]);
            Assert.Equal("GS", (string)r["data"]["yhz"]);
            Is(_s.Call("AMS_Login", "AppUpdateBz", ("bbh", "1.0.0")), "300", "当前更新版本已失效");
        }

        [Fact]
        public void Identity_binding_rules()
        {
            // The missing-parent rule is reported with status 200, not 300. With a mother's name,
            // the search runs and finds no child.
            Is(_s.Call("AMS_Login", "Et_getbindlist", ("xm", "李四"), ("csrq", "2020-01-01")), "200", "用儿童姓名查询时，必须同时输入母亲或父亲姓名！");
            Is(_s.Call("AMS_Login", "Et_getbindlist", ("xm", "李四"), ("mq_xm", "王五"), ("csrq", "2020-01-01")), "200", "没有的到符合条件的儿童");
            Is(_s.Call("AMS_Login", "AMS_YcfBind", ("userid", "nobody"), ("ycfid", "y1"), ("dyb", "sj_ycf_jbzl")), "300", "没有找到注册信息");
        }

        [Fact]
        public void Operator_info_of_an_unknown_identity()
        {
            // A failed identity check answers 100, a code distinct from the usual 300.
            Is(_s.Call("AMS_Login", "getCzyMsg", ("lx", "ycf"), ("sfid", "y1")), "100", "身份验证失败,请重新登录");
        }

        [Fact]
        public void Online_state_on_auto_login_and_close()
        {
            // With no fields at all, the three missing-field messages come back joined in one
            // message.
            Is(_s.Call("AMS_Login", "AMS_autologin"), "300", "身份不能为空！来源不能为空！运行方式不能为空！");
            Is(_s.Call("AMS_Login", "AMS_appclose", ("runingid", "r1"), ("lxdh", "13800000000"), ("ly", "app")), "200", "没有执行语句");
        }

        [Fact]
        public void Permission_check_without_a_grant()
        {
            JObject r = _s.Call("AMS_Login", "Checkidentpower", ("userid", "u1"), ("ywlx", "czy"), ("dxdm", "d1"), ("czdm", "c1"));
            Is(r, "200", "没有对应的授权记录");
            // state.power is false when no grant row exists.
            Assert.False((bool)r["state"]["power"]);
        }

        [Fact]
        public void A_public_method_that_is_no_handler_is_refused()
        {
            // GetOperator is public on the handler but is not a job. The dispatcher refuses it
            // with 300 and names handler and method.
            Is(_s.Call("AMS_Login", "GetOperator"), "300", "unknown handler method: AMS_Login.GetOperator");
        }
    }
}

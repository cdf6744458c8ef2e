/*
 * Calls AMS_Zsk's methods through the shared ServerHost, and posts multipart and JSON bodies
 * itself with Post, because ServerHost.Text sends only URL-encoded forms. Upload tests find the
 * served folder with WebRoot, check the files the server writes there or serves back, and delete
 * those files in finally blocks, so a later run starts with the same folder contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>AMS_Zsk's jobs (knowledge base, chat, friends, notices, videos, recipes, uploads, reports) as the app sends them.</summary>
    [Collection("server")]
    public class ZskTests
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Bytes posted as p.png in the upload tests and compared byte for byte with what the
        /// server keeps or serves.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR42mM4kWIERww4OQBHKhBpQqoUJQAAAABJRU5ErkJggg==");
        private readonly ServerHost _s;
        public ZskTests(ServerHost s) { _s = s; }

        private JObject Z(string m, params (string, string)[] form) => _s.Call("AMS_Zsk", m, form);

        /// <summary>
        /// Like ServerHost.Text, but takes any HttpContent, and a non-success status fails the test
        /// with the body as the message.
        /// </summary>
        private string Post(string m, HttpContent content)
        {
            HttpResponseMessage r = Http.PostAsync(_s.Url + "?c=AMS_Zsk&m=" + m, content).Result;
            string body = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, body);
            return body;
        }

        /// <summary>The web root run.sh serves (the folder beside it), where the handlers keep uploaded files.</summary>
        private static string WebRoot()
        {
            // Walks up from the test binaries in the same way ServerHost does.
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "server", "run.sh"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "server");
        }

        [Fact]
        public void Knowledge_base_lists_and_reads()
        {
            // Without appid and app_ip, both missing identities are reported together.
            Assert.Equal("App身份不能为空；app-ip地址不能为空；", (string)Z("ZskGetlist")["message"]);
            JObject list = Z("ZskGetlist", ("appid", "a1"), ("app_ip", "10.0.0.1"), ("dl", "et"), ("index", "0"), ("size", "10"));
            Assert.Equal("数据获取成功", (string)list["message"]);
            Assert.Equal(0, (int)list["data"]["count"]);
            Assert.Empty(list["data"]["list"]);
            Assert.Equal("新生儿", (string)Z("ZskGetlb2", ("lb", "et"))["data"]["1"]);
            // Checked on the raw text with Contains instead of through a parsed field.
            Assert.Contains("给定的文章标识符没有定义文章主体！", _s.Text("AMS_Zsk", "ZskGetoneart", ("zsid", "z1")));
            // The operator check fails for c1, and this method ends its message with a full-width
            // semicolon.
            JObject review = Z("ZskAudiBatch", ("czyid", "c1"), ("czyxm", "张三"), ("czymm", "x"), ("zsid", "z1"));
            Assert.Equal(("300", "操作员身份验证失败；"), ((string)review["statusCode"], (string)review["message"]));
            // This method answers with a result key of "ok" instead of statusCode and message.
            Assert.Equal("ok", (string)Z("ZskSaveZspl", ("userid", "u1"), ("zsid", "z1"), ("pl", "好文章"))["result"]);
        }

        [Fact]
        public void Chat_messages()
        {
            Assert.Equal("200", (string)Z("saveLtjl", ("userid", "u1"), ("dfid", "u2"), ("lr", "你好"), ("lx", "text"), ("ql", "false"), ("gzzd", "false"))["statusCode"]);
            // An unknown chat id gives resultKind "2" with the not-found text.
            JObject retract = Z("retractOneChat", ("userid", "u1"), ("chatid", "c1"));
            Assert.Equal("2", (string)retract["data"]["resultKind"]);
            Assert.Equal("没有找到对应的聊天记录；", (string)retract["message"]);
            // syd lists the chat ids to mark as read, separated by semicolons.
            Assert.Equal("ok", (string)Z("setChatyd", ("userid", "u1"), ("dfid", "u2"), ("syd", "c1;c2"))["message"]);
            Assert.Empty(Z("getChatList", ("userid", "u1"), ("dfid", "u2"), ("index", "0"), ("size", "10"))["data"]["list"]);
            // With nothing unread, data is JSON null, not an empty object.
            Assert.Equal(JTokenType.Null, Z("getAllchatdyd", ("userid", "u1"))["data"].Type);
        }

        [Fact]
        public void Friends_request_and_unknown_friend()
        {
            JObject ask = Z("askforKangyou", ("userid", "u1"), ("dfid", "u2"), ("app_ip", "10.0.0.1"), ("ymc", "小王"), ("yzxx", "我是小李"));
            Assert.Equal("1", (string)ask["data"]["resultKind"]);
            Assert.Equal("加好友申请已发出，请等待对方申请通过；", (string)ask["data"]["resultMsg"]);
            JObject ky = Z("getKyxx", ("userid", "u1"), ("kyid", "u2"));
            Assert.Equal("没有找到对应的好友！", (string)ky["data"]["resultMsg"]);
            // Renaming friend record k9 is refused because the record does not belong to u1.
            JObject rename = Z("updateHyxx", ("lb", "bz"), ("userid", "u1"), ("appip", "10.0.0.1"), ("sjid", "k9"), ("ymc", "小王"));
            Assert.Equal("该好友记录不属于当前用户；", (string)rename["data"]["resultMsg"]);
            // Eleven permission keys, each set to "1", turned into form pairs.
            var rights = new[] { "qx", "qx_yeq_brtk", "qx_yeq_bkt", "qx_ymb_brtk", "qx_ymb_bkt", "qx_kyq_brtk", "qx_kyq_bkt", "qx_rz_brtk", "qx_rz_bkt", "qx_xc_brtk", "qx_xc_bkt" }.Select(k => (k, "1"));
            // The permission pairs are spread ahead of the identity fields into one params array;
            // acceptance still fails because k9 was not sent to u1.
            JObject accept = Z("validKangyou", [.. rights, ("userid", "u1"), ("app_ip", "10.0.0.1"), ("sjid", "k9"), ("ymc", "小王")]);
            Assert.Equal("该好友申请不是发给当前用户的；", (string)accept["message"]);
        }

        [Fact]
        public void Profile_update_takes_only_profile_fields()
        {
            Assert.Equal("更新完毕!", (string)Z("updateGrxx", ("userid", "u1"), ("fieldname", "nc"), ("fieldvalue", "小李"))["message"]);
            // nc is an allowed profile field, while zt is rejected as an invalid update item.
            Assert.Equal("更新项目不正确！", (string)Z("updateGrxx", ("userid", "u1"), ("fieldname", "zt"), ("fieldvalue", "1"))["message"]);
        }

        [Fact]
        public void Notices_lists_and_push()
        {
            // The list answer puts its rows under resultData, and this test pins resultKind "9"
            // and a count of 0.
            JObject list = Z("getGgblist", ("appid", "a"), ("appip", "1"), ("userid", "u1"), ("fbjgid", "d1"), ("fbsj1", "2024-01-01"), ("fbsj2", "2024-12-31"), ("xxlx", "通知"));
            Assert.Equal("9", (string)list["data"]["resultKind"]);
            Assert.Equal(0, (int)list["data"]["resultData"]["count"]);
            // dxlx names the receivers as type et in region 530100; with no one matching, the push
            // reports that nobody needs the notice.
            JObject push = Z("pushMsgforggb", ("appip", "1"), ("userid", "u1"), ("bt", "通知"), ("msg", "内容"), ("fbr", "张"), ("fbjgmc", "医院"),
                ("fbjgid", "d1"), ("jsywlb", "et"), ("xxlx", "通知"), ("xxlbid", "1"), ("dxid", "x"), ("fdx", "true"),
                ("dxlx", "{\"jsz_lxdm\":\"et\",\"jsz_lxmc\":\"儿童\",\"jsz_dqid\":\"530100\"}"));
            Assert.Equal("没有需要接收通知的人员", (string)push["data"]["resultMsg"]);
        }

        [Fact]
        public void Videos_and_recipes()
        {
            Assert.Empty(Z("getJksplist", ("appid", "a"), ("appip", "1"), ("index", "0"), ("size", "10"))["data"]["list"]);
            Assert.Equal("操作员身份不有为宽 !操作员姓名不能为空!操作员密码!驳回视频不能为空!驳回说明不能为空!", (string)Z("JkspTurndownBatch")["message"]);
            JObject sp = Z("getOnesp", ("appid", "a"), ("appip", "1"), ("spid", "s1"), ("userid", "u1"));
            Assert.Empty(sp["data"]["sp"]);
            // The recipe has its oSp details and one step in oPr, but oSw is left empty, and the
            // save stops at the food-composition check.
            string recipe = "{\"czyid\":\"c1\",\"czyxm\":\"张\",\"czymm\":\"x\",\"dwid\":\"d1\",\"oSp\":{\"spid\":\"\",\"rqid\":\"01\",\"mc\":\"南瓜粥\",\"ts\":\"少糖\","
                + "\"sm\":\"简介\",\"zy\":\"补钙\",\"cover_img\":\"a.png\",\"sc\":\"早餐\",\"gl\":\"\"},\"oSw\":[],\"oPr\":[{\"mxid\":\"\",\"sx\":\"1\",\"lb\":\"煮\",\"lr\":\"煮\"}]}";
            // Sent as a JSON body instead of a form.
            JObject save = JObject.Parse(Post("SsspSaveOne", new StringContent(recipe, Encoding.UTF8, "application/json")));
            Assert.Equal("食物构成不能为空！", (string)save["message"]);
        }

        [Fact]
        public void Uploads_are_kept_under_the_web_root()
        {
            string img = Path.Combine(WebRoot(), "upload", "lt", "img"), art = Path.Combine(WebRoot(), "zsk", "art", "t1");
            // Only the article folder is made here; the upload image folder is expected to exist
            // already.
            Directory.CreateDirectory(art); // the article's folder (lj) is one the operator names; run.sh makes upload/lt/img
            try
            {
                var form = new MultipartFormDataContent { { new StringContent("u9"), "userid" }, { new StringContent("face"), "lx" }, { new ByteArrayContent(Png), "file", "p.png" } };
                Post("UpImgFile", form);
                // The stored name joins lx, userid and the file's base name: face + u9 + p gives
                // faceu9p_ori.png, which holds the uploaded bytes unchanged, beside
                // faceu9p_prev.png.
                Assert.Equal(Png, File.ReadAllBytes(Path.Combine(img, "faceu9p_ori.png")));
                Assert.True(File.Exists(Path.Combine(img, "faceu9p_prev.png")));
                // The text in wjlr is written as a file under zsk/art/t1, whose URL and generated
                // file name come back in data.
                JObject up = Z("ZskUpOneFile", ("czyid", "c1"), ("czyxm", "张"), ("wjlx", "art"), ("lj", "t1"), ("wjlr", "知识库文章"));
                Assert.EndsWith("/zsk/art/t1/", (string)up["data"]["url"]);
                Assert.Equal("知识库文章", File.ReadAllText(Path.Combine(art, (string)up["data"]["filename"])).Trim());
            }
            finally
            {
                // Removes the files the test created but leaves the folders in place.
                foreach (string f in Directory.GetFiles(img, "faceu9p*").Concat(Directory.GetFiles(art))) File.Delete(f);
            }
        }

        [Fact]
        public async Task Chat_file_upload_answers_the_address_it_is_served_at()
        {
            var form = new MultipartFormDataContent { { new StringContent("u9"), "userid" }, { new StringContent("a"), "appid" }, { new StringContent("1"), "app_ip" },
                { new StringContent("lt"), "dl" }, { new StringContent("img"), "lx" }, { new ByteArrayContent(Png), "file", "p.png" } };
            JToken up = JObject.Parse(Post("saveUpFile", form))["data"];
            try
            {
                // The address is fileulr, spelled as the handler answers it, joined with filename;
                // fetching it must return the posted bytes.
                Assert.Equal(Png, await Http.GetByteArrayAsync((string)up["fileulr"] + (string)up["filename"]));
            }
            finally
            {
                // The file is deleted from upload/lt/img, the folder that matches dl lt and lx
                // img.
                File.Delete(Path.Combine(WebRoot(), "upload", "lt", "img", (string)up["filename"]));
            }
        }

        [Fact]
        public void Fitness_report_and_diary_checks()
        {
            Assert.Equal("没有找到对应的体质测评检查记录！", (string)Z("getTzcpbg", ("appid", "a"), ("appip", "1"), ("sjid", "j1"))["message"]);
            Assert.Equal("指定检查数据不能为空;", (string)Z("getTzcpbg", ("appid", "a"), ("appip", "1"))["message"]);
            // A visibility value of 5 is refused; the message allows only 0 to 3.
            Assert.Equal("可见性只能是0—3", (string)Z("saveRz", ("appid", "a"), ("app_ip", "1"), ("userid", "u1"), ("lr", "今天"), ("kjx", "5"))["message"]);
        }
    }
}

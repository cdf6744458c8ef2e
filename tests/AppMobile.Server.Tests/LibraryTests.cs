using System;
using System.Data;
using db;
using JGeneral;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>The library rules the handlers rest on: the JSON answers, the stored password form, the SQL text of a model.</summary>
    public class LibraryTests
    {
        [Fact]
        public void Answer_json_carries_rows_and_plain_text()
        {
            var dt = new DataTable();
            dt.Columns.Add("xm");
            dt.Columns.Add("rq", typeof(DateTime));
            dt.Rows.Add("a\"b", new DateTime(2020, 1, 2));
            dt.Rows.Add("c", DBNull.Value);
            JObject r = JObject.Parse(JString.CallBackCode("200", "ok", "data", "[" + JString.DataTableToJson(dt) + "]"));
            Assert.Equal("a\"b", (string)r["data"][0]["xm"]);
            Assert.Equal("2020-01-02 00:00:00", (string)r["data"][0]["rq"]);
            Assert.Equal("", (string)r["data"][1]["rq"]);
            Assert.Equal("sent", (string)JObject.Parse(JString.AppCallBackCode("200", "ok", "data", "sent"))["data"]);
        }

        [Fact]
        public void Password_des_hex_round_trip()
        {
            string hex = EncryDec.encDESEncryptStrToHex("密码Ab1", eroStandComm.DefaultValue.const_deskey);
            Assert.Matches("^([0-9A-F]{16})+$", hex);
            Assert.Equal("密码Ab1", EncryDec.endDESDecryptStrFromHex(hex, eroStandComm.DefaultValue.const_deskey));
        }

        [Fact]
        public void Model_sql_text_escapes_values()
        {
            var u = new dm_app_user { userid = "u1", xm = "O'Brien", bd = true, last_modified = new DateTime(2020, 1, 2, 3, 4, 5) };
            string add = dbll.bDmappuser.AddSql(u), update = dbll.bDmappuser.UpdateSql(u);
            Assert.StartsWith("insert into AppMobileDm.dbo.dm_app_user (", add);
            Assert.Contains("N'O''Brien'", add);
            Assert.Contains("'2020-01-02 03:04:05.000'", add);
            Assert.Contains("bd=1", update);
            Assert.EndsWith(" where userid=N'u1'", update);
            Assert.DoesNotContain("userid=N'u1',", update);
        }
    }
}

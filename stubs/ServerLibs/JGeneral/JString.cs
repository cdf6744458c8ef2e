// Stand-in for the maker's JGeneral.JString: the JSON answers of the handlers and small text helpers, written from what
// the handlers splice around them. An answer is {"statusCode":"200","message":"...","<name>":<value>}: statusCode and
// message as the handlers' own session answer (AMS_Login.AMS_TODO) has them, codes 200 ok / 300 error / 301 logged out;
// the value goes in as the JSON the handler built (object, array, quoted string or null), as "" when empty, as a JSON
// string when it is plain text (an SMS gateway's answer); no name leaves the value out. Also the form-field items of the
// read answers, the paged list answer {"count","index","list"} (as the handlers build it by hand), the region checks of
// the push routing and text helpers, written from the handlers that splice them.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JGeneral
{
    public static partial class JString
    {
        public static string _ok = "200";
        public static string _error = "300";
        public static string _outline = "301";
        /// <summary>AppCheckOperator's answer codes: 302 no right to the operation; the right granted is the ok code 200.</summary>
        public static string _noaccess = "302";
        public static string _hvaccess = "200";

        public static string AppCallBackCode(string strCode, string strMsg, string name, string json)
        {
            return CallBackCode(strCode, strMsg, name, json);
        }

        public static string CallBackCode(this string strCode, string strMsg, string name, string json)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"statusCode\":").Append(JsonConvert.ToString(strCode ?? string.Empty));
            sb.Append(",\"message\":").Append(JsonConvert.ToString(strMsg ?? string.Empty));
            if (!string.IsNullOrEmpty(name))
            {
                string value = (json ?? string.Empty).Trim();
                sb.Append(',').Append(JsonConvert.ToString(name)).Append(':');
                if (value.StartsWith("{") || value.StartsWith("[") || value.StartsWith("\"") || value == "null")
                    sb.Append(value);
                else
                    sb.Append(JsonConvert.ToString(value));
            }
            return sb.Append('}').ToString();
        }

        /// <summary>Makes a message safe to splice into a JSON string: no line breaks, quotes or backslashes.</summary>
        public static string ReplaceAll(this string Message)
        {
            if (Message == null) return string.Empty;
            return Message.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ')
                .Replace('"', '\'').Replace('\\', '/');
        }

        /// <summary>The rows as JSON objects joined by commas (no brackets: the callers add them), every value a string.</summary>
        public static string DataTableToJson(this DataTable dt)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append('{');
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(JsonConvert.ToString(dt.Columns[i].ColumnName)).Append(':').Append(JsonConvert.ToString(Text(dr[i])));
                }
                sb.Append("},");
            }
            return sb.ToString().TrimEnd(',');
        }

        private static string Text(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A region id without its trailing zero levels (530100 -> 5301), for "dqid like '5301%'".</summary>
        public static string ShorDqid(this string dqid)
        {
            string s = dqid ?? string.Empty;
            while (s.Length > 6 && s.EndsWith("000")) s = s.Substring(0, s.Length - 3);
            while (s.Length > 2 && s.Length <= 6 && s.EndsWith("00")) s = s.Substring(0, s.Length - 2);
            return s;
        }

        /// <summary>The region an operator of level czyjb oversees, as the handlers' SQL works it out (czdqid).</summary>
        public static string GetDqid_xq(byte czyjb, string dqid)
        {
            string s = dqid ?? string.Empty;
            switch (czyjb)
            {
                case 2: return Left(s, 2) + "0000";
                case 3: return Left(s, 4) + "00";
                case 4: return Left(s, 6);
                case 5: return Left(s, 9);
                case 6: return Left(s, 12);
                default: return s;
            }
        }

        private static string Left(string s, int n)
        {
            return s.Length > n ? s.Substring(0, n) : s;
        }

        /// <summary>n random digits.</summary>
        public static string GetRandom(int n)
        {
            byte[] bytes = new byte[Math.Max(0, n)];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            StringBuilder sb = new StringBuilder(n);
            foreach (byte b in bytes) sb.Append((char)('0' + b % 10));
            return sb.ToString();
        }

        /// <summary>A new login token.</summary>
        public static string GetStoken()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>The operation a save asks the permission check about: add for a new record, update for an old one.</summary>
        public static string boolToCzfs(bool add)
        {
            return add ? "add" : "update";
        }

        /// <summary>One field of a form as a JSON item {"name","value","type","text"} followed by a comma (the callers wrap the
        /// items in [] and trim the last comma); the value as DefulteValue shows it.</summary>
        public static string ModelToJson(string name, object value)
        {
            return ModelToJson(name, value, "text", string.Empty);
        }

        public static string ModelToJson(string name, object value, string type)
        {
            return ModelToJson(name, value, type, string.Empty);
        }

        public static string ModelToJson(string name, object value, string type, string text)
        {
            return "{\"name\":" + JsonConvert.ToString(name ?? string.Empty) + ",\"value\":" + JsonConvert.ToString(DefulteValue(value))
                + ",\"type\":" + JsonConvert.ToString(type ?? string.Empty) + ",\"text\":" + JsonConvert.ToString(text ?? string.Empty) + "},";
        }

        /// <summary>A value as the app shows it: empty for null and the never-set date, dates as yyyy-MM-dd (with the time when it has one).</summary>
        public static string DefulteValue(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                if (d == eroStandComm.DefaultValue.DefaultValueForNullDate) return string.Empty;
                return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A page of a JImportData.JGetDataSet result: {"count":all rows,"index":rows shown so far,"list":[rows]}.</summary>
        public static string DataSetToAppList(this DataSet ds, int index, int eindex, int size)
        {
            DataTable rows = ds.Tables[0];
            int count = 0;
            if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count == 1) count = Convert.ToInt32(ds.Tables[1].Rows[0]["AllCount"]);
            else if (ds.Tables.Count > 1) count = ds.Tables[1].Rows.Count;
            JObject page = new JObject();
            page.Add("count", count);
            page.Add("index", (size > 0 ? index / size * size : 0) + rows.Rows.Count);
            page.Add("list", JArray.Parse(JsonConvert.SerializeObject(rows)));
            return page.ToString(Formatting.None);
        }

        /// <summary>
        /// Whether a person with these hukou / home regions belongs to the region configDqid (any level); zsxz is then the
        /// township (9-digit region) whose staff look after her: the home's when it is inside, else the hukou's.
        /// </summary>
        public static bool CheckDqid(string configDqid, string hkdz_dqid, string jtzz_dqid, ref string zsxz)
        {
            bool hkts = false, jzts = false;
            string hkxz = string.Empty, jzxz = string.Empty;
            CheckDqid(configDqid, hkdz_dqid, jtzz_dqid, ref hkts, ref hkxz, ref jzts, ref jzxz);
            zsxz = jzts ? jzxz : hkts ? hkxz : string.Empty;
            return hkts || jzts;
        }

        /// <summary>The same for each address: hkts/jzts whether hukou/home is inside configDqid, hkxz/jzxz its township.</summary>
        public static bool CheckDqid(string configDqid, string hkdz_dqid, string jtzz_dqid, ref bool hkts, ref string hkxz, ref bool jzts, ref string jzxz)
        {
            string area = ShorDqid(configDqid);
            hkts = Inside(hkdz_dqid, area);
            jzts = Inside(jtzz_dqid, area);
            hkxz = hkts ? Left(hkdz_dqid, 9) : string.Empty;
            jzxz = jzts ? Left(jtzz_dqid, 9) : string.Empty;
            return hkts || jzts;
        }

        private static bool Inside(string dqid, string area)
        {
            return !string.IsNullOrEmpty(dqid) && !string.IsNullOrEmpty(area) && dqid.StartsWith(area, StringComparison.Ordinal);
        }

        /// <summary>The codes the app sent for a multiple choice (key, key[] or a comma list) as one comma list in Param; false when none.</summary>
        public static bool ArrayToParam(HttpContext Context, string key, ref string Param)
        {
            string[] values = Context.Request.Params.GetValues(key + "[]") ?? Context.Request.Params.GetValues(key) ?? new string[0];
            Param = string.Join(",", values.SelectMany(v => v.Trim('[', ']').Split(',')).Select(v => v.Trim().Trim('"').Trim()).Where(v => v.Length > 0));
            return Param.Length > 0;
        }

        /// <summary>A gestational week as the records name it: 孕12周.</summary>
        public static object YzToStr(int yz)
        {
            return "孕" + yz + "周";
        }

        /// <summary>The date as year, month and day joined by the separator: 2024-03-01 for "-".</summary>
        public static string FormatDate(DateTime date, string separator)
        {
            return date.ToString("yyyy", CultureInfo.InvariantCulture) + separator + date.ToString("MM", CultureInfo.InvariantCulture) + separator + date.ToString("dd", CultureInfo.InvariantCulture);
        }

        /// <summary>The text cut at each separator, empty pieces left out.</summary>
        public static string[] SplitString(string text, string separator)
        {
            return (text ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

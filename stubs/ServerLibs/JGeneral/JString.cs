// Stand-in for the maker's JGeneral.JString: the JSON answers of the handlers and small text helpers, written from what
// the handlers splice around them. An answer is {"statusCode":"200","message":"...","<name>":<value>}: statusCode and
// message as the handlers' own session answer (AMS_Login.AMS_TODO) has them, codes 200 ok / 300 error / 301 logged out;
// the value goes in as the JSON the handler built, as "" when empty, as a JSON string when it is plain text (an SMS
// gateway's answer); no name leaves the value out.
using System;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace JGeneral
{
    public static partial class JString
    {
        public static string _ok = "200";
        public static string _error = "300";
        public static string _outline = "301";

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
                if (value.StartsWith("{") || value.StartsWith("["))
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
    }
}

// Stand-in for the maker's eroStandComm.DJson: a table's columns as JSON for the app's data-entry forms, and the other
// way, a form row (JSON object) copied onto a data model.
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace eroStandComm
{
    public static partial class DJson
    {
        /// <summary>
        /// One {"FieldName","FieldType","MaxLength","Required"} per column of the table; tableok is false when a column's
        /// type is none the forms know (text, int, decimal, date, bool), and that column goes out as "text".
        /// </summary>
        public static JArray TbstrucToJson(DataTable dt, ref bool tableok)
        {
            tableok = true;
            JArray cols = new JArray();
            if (dt == null) return cols;
            foreach (DataColumn c in dt.Columns)
            {
                string type = FieldType(c.DataType);
                if (type == null) { tableok = false; type = "text"; }
                JObject col = new JObject();
                col.Add("FieldName", c.ColumnName);
                col.Add("FieldType", type);
                col.Add("MaxLength", c.MaxLength);
                col.Add("Required", !c.AllowDBNull);
                cols.Add(col);
            }
            return cols;
        }

        private static string FieldType(Type t)
        {
            if (t == typeof(string) || t == typeof(char) || t == typeof(Guid)) return "text";
            if (t == typeof(byte) || t == typeof(short) || t == typeof(int) || t == typeof(long)) return "int";
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float)) return "decimal";
            if (t == typeof(DateTime)) return "date";
            if (t == typeof(bool)) return "bool";
            return null;
        }

        /// <summary>Sets each property of the model that the row names, converted to the property's type; an empty value
        /// leaves a non-text property as it is; fields the model lacks are left alone.</summary>
        public static void setModelvalue(JObject jo, object soul)
        {
            foreach (PropertyInfo p in soul.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                JToken v = jo[p.Name];
                if (v == null || !p.CanWrite) continue;
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                string s = v.Type == JTokenType.Null ? null : v.Type == JTokenType.Date
                    ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : v.ToString();
                if (t == typeof(string) || t == typeof(object)) { p.SetValue(soul, s, null); continue; }
                if (string.IsNullOrEmpty(s) || s.Trim().Length == 0) continue;
                object value;
                if (t == typeof(bool)) value = s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
                else if (t == typeof(DateTime)) value = DateTime.Parse(s, CultureInfo.InvariantCulture);
                else if (t.IsEnum) value = Enum.Parse(t, s);
                else value = Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
                p.SetValue(soul, value, null);
            }
        }
    }
}

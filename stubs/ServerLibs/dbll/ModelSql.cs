// Ours, for the dbll/dbsql stand-ins: builds the SQL text of a model row (INSERT / UPDATE / insert-or-update / DELETE)
// from the model's properties, values written as escaped T-SQL literals (the maker's API hands SQL text to
// DbHelper.ExecuteSqlTran), and reads a model back with a parameterised SELECT (null when no row comes back); also the
// operator rows the look-ups give and an archive's completeness rate.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using eroStandComm;
using JDBGeneral;

namespace dbll
{
    internal static partial class ModelSql
    {
        private static PropertyInfo[] Props(object model)
        {
            return model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
        }

        public static string Insert(string table, object model)
        {
            PropertyInfo[] ps = Props(model);
            return "insert into " + table + " (" + string.Join(",", ps.Select(p => p.Name)) + ") values ("
                + string.Join(",", ps.Select(p => Value(p.GetValue(model, null)))) + ")";
        }

        public static string Update(string table, object model, params string[] keys)
        {
            PropertyInfo[] ps = Props(model);
            return "update " + table + " set " + string.Join(",", ps.Where(p => !keys.Contains(p.Name)).Select(p => p.Name + "=" + Value(p.GetValue(model, null))))
                + Where(model, keys);
        }

        public static string InsertUpdate(string table, object model, params string[] keys)
        {
            return "if exists (select 1 from " + table + Where(model, keys) + ") " + Update(table, model, keys) + " else " + Insert(table, model);
        }

        public static string Delete(string table, string key, object value)
        {
            return "delete from " + table + " where " + key + "=" + Value(value);
        }

        private static string Where(object model, string[] keys)
        {
            return " where " + string.Join(" and ", keys.Select(k => k + "=" + Value(model.GetType().GetProperty(k).GetValue(model, null))));
        }

        /// <summary>The first row of "select * from table where k1=@k1 and ..." as a model; null when no row comes back.</summary>
        public static T Get<T>(string table, params object[] keyValues) where T : class, new()
        {
            Dictionary<string, object> ps = new Dictionary<string, object>();
            for (int i = 0; i < keyValues.Length; i += 2)
                ps["@" + keyValues[i]] = keyValues[i + 1] ?? DBNull.Value;
            return First<T>("select top 1 * from " + table + " where " + string.Join(" and ", ps.Keys.Select(k => k.Substring(1) + "=" + k)), ps);
        }

        public static T First<T>(string sql, Dictionary<string, object> parameters) where T : class, new()
        {
            DataTable dt = DbHelper.Query(sql, parameters).Tables[0];
            return dt.Rows.Count == 0 ? null : Row<T>(dt.Rows[0]);
        }

        public static T Row<T>(DataRow dr) where T : class, new()
        {
            T model = new T();
            foreach (PropertyInfo p in Props(model))
            {
                if (!dr.Table.Columns.Contains(p.Name) || dr[p.Name] is DBNull) continue;
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(model, t == typeof(object) ? dr[p.Name] : Convert.ChangeType(dr[p.Name], t, CultureInfo.InvariantCulture), null);
            }
            return model;
        }

        /// <summary>A T-SQL literal: N'text' with quotes doubled, dates as 'yyyy-MM-dd HH:mm:ss.fff' (the empty date as NULL), bits 1/0.</summary>
        public static string Value(object v)
        {
            if (v == null || v is DBNull) return "NULL";
            if (v is DateTime) return (DateTime)v == DefaultValue.DefaultValueForNullDate ? "NULL" : "'" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (v is bool) return (bool)v ? "1" : "0";
            if (v is Enum) return Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture);
            if (v is IFormattable) return ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture);
            return "N'" + v.ToString().Replace("'", "''") + "'";
        }

        // Operator, staff name and unit, the columns the callers read from the rows.
        internal static string CzySelect(string where)
        {
            return CzySelect("distinct czy.czyid,rydm.xm,dwdm.dwid,dwdm.mc,dwdm.mc as dwmc", "", where);
        }

        // The live operators (czy) joined with their staff member (rydm), unit (dwdm) and the joins given: the columns asked for.
        internal static string CzySelect(string columns, string joins, string where)
        {
            string dm = DbHelper._DataBaseDm + ".dbo.";
            return "select " + columns + " from " + dm + "dm_qxgl_czy czy inner join " + dm + "dm_dw_rydm rydm on czy.ryid=rydm.ryid inner join "
                + dm + "dm_dwdm dwdm on rydm.dwid=dwdm.dwid" + joins + " where czy.zt=0 and czy.ty=0 and " + where;
        }

        internal static bool Fill(string sql, Dictionary<string, object> ps, ref DataTable dt)
        {
            dt = DbHelper.Query(sql, ps).Tables[0];
            return dt.Rows.Count > 0;
        }

        /// <summary>The filled share of a record's properties in percent (two decimals): the archive's completeness rate.</summary>
        internal static decimal Completeness(params object[] models)
        {
            int all = 0, filled = 0;
            foreach (object m in models.Where(m => m != null))
                foreach (PropertyInfo p in m.GetType().GetProperties().Where(p => p.Name != "zlwzl"))
                {
                    object v = p.GetValue(m, null);
                    all++;
                    if (v != null && !(v is string && ((string)v).Length == 0) && !(v is DateTime && (DateTime)v == DefaultValue.DefaultValueForNullDate)) filled++;
                }
            return all == 0 ? 0m : Math.Round(filled * 100m / all, 2);
        }
    }
}

/*
 * Query helpers for the database manager. Scalar and Page run SQL with name-value parameter pairs,
 * and Page adds a row count and LIMIT/OFFSET to one query text. The static readers turn record
 * columns into plain values, with defaults for NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Proxy.Data
{
    internal sealed partial class DataManagerDb
    {
        public object Scalar(string sql, params object[] nameValues)
        {
            // Locking the manager keeps commands issued through it from overlapping.
            lock (this)
                using (var command = Command(sql, nameValues))
                {
                    object value = command.ExecuteScalar();
                    // DBNull comes back as null.
                    return value == DBNull.Value ? null : value;
                }
        }

        /// <summary>
        /// One page of "SELECT columns fromWhere ORDER BY orderBy", rows [offset, offset + rows), with the count of all rows.
        /// orderBy is SQL text the callers build from checked column names.
        /// </summary>
        public List<T> Page<T>(string columns, string fromWhere, string orderBy, int offset, int rows, Func<IDataRecord, T> read, out int total, params object[] nameValues)
        {
            // The count and the page are two separate queries sharing the same parameters. For
            // example, offset 40 with rows 20 gives LIMIT 20 OFFSET 40, which is rows 40 to 59;
            // negative values become 0.
            total = Convert.ToInt32(Scalar("SELECT COUNT(*) " + fromWhere, nameValues));
            return Query("SELECT " + columns + " " + fromWhere + (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy) + " LIMIT @pageRows OFFSET @pageOffset",
                read, nameValues.Concat(new object[] { "@pageRows", Math.Max(rows, 0), "@pageOffset", Math.Max(offset, 0) }).ToArray());
        }

        public static string Text(IDataRecord r, string name) { int i = r.GetOrdinal(name); return r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i)); }
        public static long Long(IDataRecord r, string name) { int i = r.GetOrdinal(name); return r.IsDBNull(i) ? 0 : Convert.ToInt64(r.GetValue(i)); }
        public static bool Bool(IDataRecord r, string name) => Long(r, name) != 0;
        /// <summary>
        /// NULL or text that doesn't parse gives Guid.Empty.
        /// </summary>
        public static Guid Id(IDataRecord r, string name) { Guid g; Guid.TryParse(Text(r, name), out g); return g; }
        public static DateTime Time(IDataRecord r, string name) { int i = r.GetOrdinal(name); return r.IsDBNull(i) ? DateTime.MinValue : r.GetDateTime(i); }

        /// <summary>A new T whose public settable properties take the columns of the same name (Guid text, enum numbers and 0/1 converted).</summary>
        public static T Map<T>(IDataRecord r) where T : new()
        {
            var item = new T();
            for (int i = 0; i < r.FieldCount; i++)
            {
                var property = typeof(T).GetProperty(r.GetName(i));
                // Columns that have no public settable property of the same name, or that hold
                // NULL, are skipped and leave the property's default.
                if (property == null || property.GetSetMethod() == null || r.IsDBNull(i))
                    continue;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object value = r.GetValue(i);
                // Nullable properties convert to their underlying type. For example, a column
                // value of 1 for a bool property goes through Convert.ChangeType to true, and 2
                // for an enum property becomes that enum's value 2.
                property.SetValue(item, type == typeof(Guid) ? (value is Guid ? value : Guid.Parse(value.ToString())) : type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(value))
                    : type == typeof(string) ? Convert.ToString(value) : Convert.ChangeType(value, type));
            }
            return item;
        }
    }
}

// Stand-in for the maker's InovarMais.Core extension methods that the library calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Extensions
{
    public static class Dates
    {
        /// <summary>True when d falls within [inicio, fim], both ends included.</summary>
        public static bool IsBetween(DateTime d, DateTime inicio, DateTime fim) => d >= inicio && d <= fim;

        /// <summary>A school year by its starting year: 2027 gives "2027/2028".</summary>
        public static string ToStringAnoLectivo(this int ano) => ano + "/" + (ano + 1);

        public static string To_ddmmyyyyhhmmss(this DateTime d) => d.ToString("dd/MM/yyyy HH:mm:ss");
    }

    public static class StringExtensions
    {
        /// <summary>The whole number in the text, or 0 when it holds none.</summary>
        public static int ToInt(this string s) => int.TryParse(s?.Trim(), out var n) ? n : 0;
    }

    public static class EnumExtensions
    {
        /// <summary>The value's [Description], or its name when it has none.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr?.Description ?? value.ToString();
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class DictionaryExtensions
    {
        /// <summary>The value under the key, or the default when the key is null or absent.</summary>
        public static TValue Try<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return key != null && dic.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataTables
    {
        /// <summary>The distinct non-null values of a column, as text, in the order they come.</summary>
        public static List<string> Distinct(DataTable dt, string column)
            => dt.Rows.Cast<DataRow>().Where(r => r[column] != DBNull.Value).Select(r => Convert.ToString(r[column])).Distinct().ToList();
    }

    public static class DataRowExtensions
    {
        public static string Try(this DataRow row, string column) => row.Try(column, (string)null);

        /// <summary>The column's value converted to T, or the default when the column is absent or null.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            if (!row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return defaultValue;
            return (T)Convert.ChangeType(row[column], Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }
}

namespace InovarMais.Core.Shared
{
    public static class DateExtensions
    {
        /// <summary>The last instant of the same day.</summary>
        public static DateTime EndOfDay(this DateTime d) => d.Date.AddDays(1).AddTicks(-1);
    }
}

namespace InovarMais.Core.Extensions
{
    public static class ImageExtensions
    {
        public static System.Drawing.Image ToImage(this byte[] bytes) => System.Drawing.Image.FromStream(new System.IO.MemoryStream(bytes));
    }
}

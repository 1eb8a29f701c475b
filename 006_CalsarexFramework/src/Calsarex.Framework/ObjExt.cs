/*
 * Lenient conversions from any object to string, int, long, decimal, bool and DateTime that fall
 * back to a default instead of throwing. The parsing methods first turn the value into text with
 * ToStr and Trim, so surrounding whitespace is accepted, while boxed bool and DateTime values are
 * handled directly without going through text.
 */
using System;

namespace Calsarex.Framework
{
    /// <summary>
    /// 对象转换扩展方法（null、DBNull、非法值时返回默认值）
    /// </summary>
    public static class ObjExt
    {
        /// <summary>
        /// 转字符串，null 为 ""
        /// </summary>
        public static string ToStr(this object o)
        {
            return o == null ? "" : o.ToString();
        }

        public static int ToInt(this object o, int defValue = 0)
        {
            // A boxed bool maps to 1 or 0, because its text "True" or "False" would not parse as a
            // number.
            if (o is bool) return (bool)o ? 1 : 0;
            string s = ToStr(o).Trim();
            int i;
            if (int.TryParse(s, out i)) return i;
            decimal d;
            // The decimal fallback accepts text such as "12.7", which int.TryParse rejects, and
            // the cast truncates toward zero to give 12. The range check sends values like
            // "3000000000" to the default instead of overflowing.
            if (decimal.TryParse(s, out d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            return defValue;
        }

        public static long ToLong(this object o, long defValue = 0)
        {
            if (o is bool) return (bool)o ? 1 : 0;
            string s = ToStr(o).Trim();
            long l;
            if (long.TryParse(s, out l)) return l;
            decimal d;
            if (decimal.TryParse(s, out d) && d >= long.MinValue && d <= long.MaxValue) return (long)d;
            return defValue;
        }

        public static decimal ToDecimal(this object o)
        {
            decimal d;
            // Unparsable text returns 0; this method has no default parameter.
            return decimal.TryParse(ToStr(o).Trim(), out d) ? d : 0;
        }

        public static bool ToBoolean(this object o)
        {
            return ToBoolean(o, false);
        }

        /// <summary>
        /// 转布尔："true"/"false"（不分大小写）或数字（非 0 为真）
        /// </summary>
        public static bool ToBoolean(this object o, bool defValue)
        {
            if (o is bool) return (bool)o;
            string s = ToStr(o).Trim();
            bool b;
            if (bool.TryParse(s, out b)) return b;
            decimal d;
            // Numeric text is true when it is non-zero: "0.0" is false and "-1" is true.
            if (decimal.TryParse(s, out d)) return d != 0;
            return defValue;
        }

        /// <summary>
        /// 转日期，无法转换时为 1900-01-01（空日期）
        /// </summary>
        public static DateTime ToDateTime(this object o)
        {
            return ToDateTime(o, new DateTime(1900, 1, 1));
        }

        public static DateTime ToDateTime(this object o, DateTime defValue)
        {
            // A boxed DateTime is returned unchanged; any other value is parsed as text using the
            // current culture's rules.
            if (o is DateTime) return (DateTime)o;
            DateTime d;
            return DateTime.TryParse(ToStr(o).Trim(), out d) ? d : defValue;
        }
    }
}

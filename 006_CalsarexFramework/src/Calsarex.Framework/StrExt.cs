/*
 * Null-tolerant string extensions used across the framework: emptiness and type checks,
 * formatting, truncation, HTML stripping, escape decoding, case conversion, colour parsing,
 * date-format translation and SHA1 hashing. Most methods treat null as empty and return "" rather
 * than throwing. The three Cut overloads share one implementation that measures width one
 * character at a time.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Calsarex.Framework
{
    /// <summary>
    /// 字符串扩展方法（null 安全）
    /// </summary>
    public static class StrExt
    {
        /// <summary>
        /// 是否为空（null 或 ""）
        /// </summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool IsNotEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// string.Format 的简写
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            // A null format becomes "", so the result is "" rather than an exception. A
            // placeholder index beyond the supplied args still throws FormatException.
            return string.Format(format ?? "", args);
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        public static string Cut(this string s, int length)
        {
            return Cut(s, 0, length, "", false);
        }

        /// <summary>
        /// 截取字符串，被截断时加上后缀（如"..."）
        /// </summary>
        public static string Cut(this string s, int length, string suffix)
        {
            return Cut(s, 0, length, suffix, false);
        }

        /// <summary>
        /// 从 start 起截取 length 长，被截断时加上后缀
        /// </summary>
        /// <param name="byByte">是否按字节计长（中文算两个）</param>
        public static string Cut(this string s, int start, int length, string suffix, bool byByte)
        {
            // A start at or beyond the end gives "" instead of letting Substring throw.
            if (string.IsNullOrEmpty(s) || start >= s.Length) return "";
            s = s.Substring(start);
            int width = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // In byte mode, any character above code 255 counts as width 2. Example: "中文abc"
                // with length 4 and suffix "..." reaches widths 2 and 4, then 5 at index 2, which
                // exceeds 4 and gives "中文...". The suffix is added only when text is cut, and it
                // does not count toward length.
                width += byByte && s[i] > 255 ? 2 : 1;
                if (width > length) return s.Substring(0, i) + suffix;
            }
            // The whole remaining string fits, so no suffix is appended.
            return s;
        }

        /// <summary>
        /// 去掉 HTML 标签
        /// </summary>
        public static string RemoveHtml(this string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Script and style blocks are removed together with their contents first, so their
            // code is not left behind as text once the tags are stripped.
            s = Regex.Replace(s, @"<script[^>]*>[\s\S]*?</script>|<style[^>]*>[\s\S]*?</style>", "", RegexOptions.IgnoreCase);
            // All remaining tags are dropped. Entities stay encoded, except &nbsp;, which becomes
            // a space.
            s = Regex.Replace(s, @"<[^>]*>", "");
            return s.Replace("&nbsp;", " ");
        }

        public static bool IsInt(this string s)
        {
            int i;
            return int.TryParse(s, out i);
        }

        public static bool IsDataTime(this string s)
        {
            DateTime d;
            // Parses with current-culture rules; null returns false.
            return DateTime.TryParse(s, out d);
        }

        /// <summary>
        /// 是否为绝对地址（http://、https://、ftp:// 等）
        /// </summary>
        public static bool IsUrl(this string s)
        {
            // Requires a letter, then any letters, digits, plus signs, dots or hyphens, then
            // "://". Relative paths and "mailto:" therefore return false.
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^[a-zA-Z][a-zA-Z0-9+.-]*://");
        }

        /// <summary>
        /// 参数中是否含有 SQL 注入等危险字符（为真时调用方丢弃该值）
        /// </summary>
        public static bool IsSafeSqlaParms(this string s)
        {
            // Null or empty input returns false without calling SafetyUtil; otherwise the result
            // is whatever CheckData returns.
            return !string.IsNullOrEmpty(s) && SafetyUtil.Instance.CheckData(s);
        }

        /// <summary>
        /// 把 /uXXXX 形式的 Unicode 转义还原为汉字
        /// </summary>
        public static string ToGB(this string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Converts each "/u" followed by exactly four hex digits. For example, "/u4e2d"
            // becomes the single character with code 0x4E2D, and all other text is kept as it is.
            return Regex.Replace(s, @"/u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        /// <summary>
        /// 转为 camelCase：首个单词小写，其余单词首字母大写，去掉分隔符
        /// </summary>
        public static string ToCamelCase(this string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder();
            // Any run of non-alphanumeric characters splits words. Example: "user_first-name"
            // becomes "userFirstName".
            foreach (string w in Regex.Split(s.Trim(), @"[^a-zA-Z0-9]+"))
            {
                // A leading or trailing separator produces an empty split part; skipping it keeps
                // the first real word lowercase.
                if (w.Length == 0) continue;
                // Later words keep only their first letter in uppercase, and the first word is
                // lowercased entirely, so "XMLHttp" becomes "xmlhttp".
                sb.Append(sb.Length == 0 ? w.ToLower() : char.ToUpper(w[0]) + w.Substring(1).ToLower());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 颜色文字（#RRGGBB、#RGB 或颜色名）转为 Color
        /// </summary>
        public static Color ToColor(this string s)
        {
            if (string.IsNullOrEmpty(s)) return Color.Black;
            s = s.Trim();
            // Six bare hex digits get a leading "#" so that FromHtml reads them as RGB. A bare
            // three-digit value is not given a prefix.
            if (Regex.IsMatch(s, "^[0-9a-fA-F]{6}$")) s = "#" + s;
            return ColorTranslator.FromHtml(s);
        }

        /// <summary>
        /// .NET 日期格式转为 WdatePicker 的 dateFmt（星期：dddd→DD，ddd→D；其余写法相同）
        /// </summary>
        public static string ToDateTimeFormat(this string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // The order matters: replacing "ddd" first would turn "dddd" into "Dd".
            return s.Replace("dddd", "DD").Replace("ddd", "D");
        }

        /// <summary>
        /// SHA1 摘要，40 位大写十六进制
        /// </summary>
        public static string GetSHA1Str(string s)
        {
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(s ?? ""));
                // BitConverter produces pairs like "A1-B2"; removing the hyphens leaves 40
                // uppercase hex characters for the 20-byte digest. Null input is hashed as the
                // empty string.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}

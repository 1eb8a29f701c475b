/*
 * Removes script-capable markup from field values before they are written into generated pages.
 */
using System.Text.RegularExpressions;

namespace Calsarex.Framework
{
    /// <summary>
    /// 前台生成页面中输出字段值时使用
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// 把值中的脚本等危险内容替换为 replacement
        /// </summary>
        public static string ReplaceDangerWord(object value, string replacement)
        {
            // Matches, case-insensitively, whole script blocks, lone opening or closing script,
            // iframe, frame, object and embed tags, on-event assignments and "javascript:"
            // prefixes. A null value becomes "", and a null replacement simply deletes the
            // matches.
            return Regex.Replace(value.ToStr(),
                @"<\s*script\b[\s\S]*?<\s*/\s*script\s*>|<\s*/?\s*(script|iframe|frame|object|embed)\b[^>]*>|\bon[a-z]+\s*=|javascript\s*:",
                replacement ?? "", RegexOptions.IgnoreCase);
        }
    }
}

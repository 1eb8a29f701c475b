// 替身：代替汉字转拼音的 Translater（栏目名转栏目路径用，ColumnService.GetPathByColumnName）。
// 没有可用的包，完整的拼音表又远大于它唯一的调用方；这里把任意名称转成稳定的 ASCII 串：
// 英文字母和数字原样保留，其他每个字符写成 "c" + 四位十六进制码（如 "新闻" → "c65b0 c95fb"），以空格分词供 ToCamelCase 使用。
using System.Text;

namespace Calsarex.Framework
{
    public enum TranslateLanguage
    {
        Chinese,
        English
    }

    public enum TranslateType
    {
        Spell
    }

    public static class Translater
    {
        public static string Translate(string text, TranslateLanguage from, TranslateLanguage to, TranslateType type)
        {
            var sb = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c < 128 && char.IsLetterOrDigit(c)) sb.Append(c);
                else if (char.IsWhiteSpace(c) || c < 128) sb.Append(' ');
                else sb.Append(' ').Append('c').Append(((int)c).ToString("x4")).Append(' ');
            }
            return sb.ToString().Trim();
        }
    }
}

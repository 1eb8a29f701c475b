/*
 * Converts the page-break markers that three rich-text editors leave in article HTML into the
 * marker of one chosen editor. GetContentPagePattern returns the regex for one editor's marker or,
 * for any other type, an alternation of all three. changeContent uses the combined pattern to find
 * breaks and the single pattern to skip content that is already in the target format.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;

namespace Calsarex.Framework
{
    public class EditorUtil
    {
        public static EditorUtil Instance
        {
            get
            {
                // Every access builds a new object; the class holds no state.
                return new EditorUtil();
            }
        }
        private EditorUtil()
        {

        }

        /// <summary>
        /// 获取特定编辑器的分页标签
        /// </summary>
        /// <param name="type">编辑器类型 0综合 1eWebEditor 2kindeditor 3UEditor</param> 
        /// <returns></returns>
        public string GetContentPagePattern(int type)
        {
            string pattern = @"(<!--/ewebeditor:page-->\s*<!--ewebeditor:page title=""""-->)|(_ueditor_page_break_tag_)|(<hr [^>]*[""']ke-pagebreak[""'][^>]*/?>)";
            switch (type)
            {
                case 1: pattern = @"<!--/ewebeditor:page-->\s*<!--ewebeditor:page title=""""-->";
                    break;
                case 2: pattern = @"<hr [^>]*[""']ke-pagebreak[""'][^>]*/?>";
                    break;
                case 3: pattern = @"_ueditor_page_break_tag_";
                    break;
            }
            return pattern;
        }

        /// <summary>
        /// 替换内容
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        public string changeContent(string content, int type)
        {
            string pattern = GetContentPagePattern(0);

            string txt = "";
            switch (type)
            {
                case 1:
                    // Content that already holds any target marker comes back untouched, so breaks
                    // from other editors in that content stay as they are.
                    if (Regex.IsMatch(content, GetContentPagePattern(1)))
                    {
                        break;
                    }
                    // Each break becomes a close-then-open comment pair, and the whole text is
                    // wrapped in an open and a close, so every page sits inside its own pair.
                    txt = "<!--/ewebeditor:page-->\n<!--ewebeditor:page title=\"\"-->";
                    content = Regex.Replace(content, pattern, txt, RegexOptions.IgnoreCase);
                    content = "<!--ewebeditor:page title=\"\"-->" + content + "<!--/ewebeditor:page-->";
                    break;
                case 2:
                    if (Regex.IsMatch(content, GetContentPagePattern(2)))
                    {
                        break;
                    }
                    txt = @"<hr style=""page-break-after:always;"" class=""ke-pagebreak"">";
                    content = Regex.Replace(content, pattern, txt, RegexOptions.IgnoreCase);
                    // The combined pattern matches only the close-open pair between pages, so the
                    // wrapping open at the start and close at the end are removed here. Example:
                    // '<!--ewebeditor:page title="">A<!--/ewebeditor:page-->\n<!--ewebeditor:page
                    // title=""-->B<!--/ewebeditor:page-->' becomes 'A<hr ...
                    // class="ke-pagebreak">B'.
                    content = ClearEwebeditorContentPage(content);
                    break;
                case 3:
                    if (Regex.IsMatch(content, GetContentPagePattern(3)))
                    {
                        break;
                    }
                    txt = "_ueditor_page_break_tag_";
                    content = Regex.Replace(content, pattern, txt, RegexOptions.IgnoreCase);
                    // Carriage returns and line feeds are removed from the whole content, not only
                    // around the breaks.
                    content = Regex.Replace(content, @"\r", "", RegexOptions.IgnoreCase);
                    content = Regex.Replace(content, @"\n", "",RegexOptions.IgnoreCase);
                    content = ClearEwebeditorContentPage(content);
                    break;
                default:

                    break;
            }

            return content;
        }

        public string ClearEwebeditorContentPage(string content)
        {
            content = Regex.Replace(content, "<!--ewebeditor:page title=\"\"-->", "", RegexOptions.IgnoreCase);
            content = Regex.Replace(content, "<!--/ewebeditor:page-->", "", RegexOptions.IgnoreCase);
            return content;
        }



    }
}

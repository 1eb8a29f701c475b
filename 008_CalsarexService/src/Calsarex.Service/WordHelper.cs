/*
 * Produces Word-openable documents from HTML table markup. A single instance is exposed through
 * Instance and held in a nested class's static field. GetFileLabels writes the HTML head with
 * Office namespaces, a text-format cell style and workbook XML. The two content methods prepend
 * that head, wrap the caller's rows in a centered table and close the document.
 * CreateJobRequestWord sends the result as a GB2312 attachment in the current HTTP response;
 * GetWordContent returns it as a string.
 */
using System;
using System.Text;
using System.Web;

namespace Calsarex.Service
{
    public sealed class WordHelper
    {
        /// <summary>
        /// Private, so the only instance is the one created by LazyClass.
        /// </summary>
        private WordHelper()
        {
        }

        public static WordHelper Instance
        {
            get { return LazyClass.instance; }
        }

        /// <summary>
        /// inner must be table-row markup and is placed between the table tags unchanged. fileName
        /// goes straight into the Content-Disposition header.
        /// </summary>
        public void CreateJobRequestWord(string inner, string fileName)
        {
            StringBuilder str = new StringBuilder();
            str.Append(GetFileLabels());
            str.Append(
                "<table align=\"center\" style='border-collapse:collapse;table-layout:fixed'>");
            str.Append(inner);
            str.Append(" </table> </body> </html>");
            // Clearing first discards anything already buffered, so the response holds only the
            // document.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.Buffer = true;
            // The header charset, the response encoding and the meta tag in the head all name
            // GB2312, so the bytes match the declared charset.
            HttpContext.Current.Response.Charset = "GB2312";
            HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + fileName);
            HttpContext.Current.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
            HttpContext.Current.Response.ContentType = "application/ms-word";
            HttpContext.Current.Response.Write(str);
            // Response.End stops the request by raising ThreadAbortException, so code after this
            // call in the caller does not run normally.
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Builds the same markup as CreateJobRequestWord but returns it instead of writing it to
        /// the response.
        /// </summary>
        public string GetWordContent(string inner)
        {
            StringBuilder str = new StringBuilder();
            str.Append(GetFileLabels());
            str.Append(
                "<table align=\"center\" style='border-collapse:collapse;table-layout:fixed'>");
            str.Append(inner);
            str.Append(" </table> </body> </html>");
            return str.ToString();
        }

        public string GetFileLabels()
        {
            StringBuilder str = new StringBuilder();
            str.Append(" <html xmlns:o=\"urn:schemas-microsoft-com:office:office\"");
            str.Append("xmlns:x=\"urn:schemas-microsoft-com:office:excel\"");
            str.Append("xmlns=\"http://www.w3.org/TR/REC-html40\"");
            str.Append(" <head> <meta http-equiv='Content-Type' content='text/html; charset=gb2312'>");
            str.Append(" <style>");
            // Cells with class xl26 use mso-number-format "@", which makes Office treat their
            // contents as text.
            str.Append(".xl26");
            str.Append(" {mso-style-parent:style0;");
            str.Append(" font-family:\"Times New Roman\", serif;");
            str.Append(" mso-font-charset:0;");
            str.Append(" mso-number-format:\"@\";}");
            str.Append(" </style>");
            // Workbook XML that Office reads when it opens the HTML: one worksheet named Sheet1,
            // with protection settings off.
            str.Append(" <xml>");
            str.Append(" <x:ExcelWorkbook>");
            str.Append("  <x:ExcelWorksheets>");
            str.Append("  <x:ExcelWorksheet>");
            str.Append("    <x:Name>Sheet1 </x:Name>");
            str.Append("    <x:WorksheetOptions>");
            str.Append("    <x:DefaultRowHeight>285 </x:DefaultRowHeight>");
            str.Append("    <x:Selected/>");
            str.Append("    <x:Panes>");
            str.Append("      <x:Pane>");
            str.Append("      <x:Number>3 </x:Number>");
            str.Append("      <x:ActiveCol>1 </x:ActiveCol>");
            str.Append("      </x:Pane>");
            str.Append("    </x:Panes>");
            str.Append("    <x:ProtectContents>False </x:ProtectContents>");
            str.Append("    <x:ProtectObjects>False </x:ProtectObjects>");
            str.Append("    <x:ProtectScenarios>False </x:ProtectScenarios>");
            str.Append("    </x:WorksheetOptions>");
            str.Append("  </x:ExcelWorksheet>");
            str.Append("  <x:WindowHeight>6750 </x:WindowHeight>");
            str.Append("  <x:WindowWidth>10620 </x:WindowWidth>");
            str.Append("  <x:WindowTopX>480 </x:WindowTopX>");
            str.Append("  <x:WindowTopY>75 </x:WindowTopY>");
            str.Append("  <x:ProtectStructure>False </x:ProtectStructure>");
            str.Append("  <x:ProtectWindows>False </x:ProtectWindows>");
            str.Append(" </x:ExcelWorkbook>");
            str.Append(" </xml>");
            str.Append("");
            // Opens the body; callers append the table and then close the body and html tags
            // themselves.
            str.Append(" </head> <body> ");
            return str.ToString();
        }

        private class LazyClass
        {
            public LazyClass()
            {
            }

            /// <summary>
            /// Created by the CLR type initializer, which runs once, so every read of Instance
            /// returns the same object.
            /// </summary>
            internal static readonly WordHelper instance = new WordHelper();
        }
    }
}

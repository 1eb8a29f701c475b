/*
 * Renders one value from a dictionary kept in the shared cache under CacheName, looked up by Field
 * and optionally formatted as a date or shortened to Length. GetData returns a message string
 * instead of a value when the cache entry is missing or not a string-keyed dictionary, or when the
 * key is absent, and Render writes any exception into the page.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web.UI;
using System.Linq;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    [ToolboxData("<{0}:PreviewField runat=server></{0}:PreviewField>")]
    public class PreviewField : DynamicLabelBase
    {
        string format;
        int length;
        string field;

        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        [Bindable(true)]
        public string Format
        {
            get { return format; }
            set { format = value; }
        }
        /// <summary>
        /// 截断
        /// </summary>
        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// 字段名称
        /// 例如：id或者标题或是栏目ID。。。。按需而定，如果没有找到对应的字段则不显示
        /// </summary>
        public string Field
        {
            get { return field; }
            set { field = value; }
        }

        /// <summary>
        /// 预览字段缓存名
        /// </summary>
        public static string CacheName
        {
            get
            {
                // A fixed key shared with the code that fills the cache; the empty-cache message
                // in GetData repeats the same text.
                return "CALSAREX_LABEL_PREVIEFIELD";
            }
        }
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                //取标签命中结果
                output.Write(GetData());
            }
            catch (Exception xe)
            {
                output.Write("'{0}'标签解析异常!<br />{1}<br />{2}".FormatWith(this.ID, xe.Message, xe.StackTrace));
            }
        }
        private string GetData()
        {
            // The "as" cast yields null for a missing entry or any other type, and both are
            // reported as an empty cache.
            Dictionary<string, object> dic = CacheUtil.Instance.GetCache(CacheName) as Dictionary<string, object>;
            if (dic != null)
            {
                // The key match is exact and case-sensitive, because it uses string equality over
                // the keys.
                if (!dic.Keys.Any(p => p == Field))
                    return "未找到{0}对应的值".FormatWith(Field);
                string val = dic[Field].ToStr();
                // Format takes priority over Length: a non-empty format makes the value parse as a
                // date, so a value that is not a date throws, and Render prints the error.
                if (!Format.IsEmpty())
                    return DateTime.Parse(val).ToString(Format);
                // Truncation applies only when Length is above zero; a zero or negative Length
                // returns the full value.
                if (Length > 0)//需要截取字符串
                    return val.Cut(Length);
                return val;
            }
            return "CALSAREX_LABEL_PREVIEFIELD数据为空";
        }
    }
}

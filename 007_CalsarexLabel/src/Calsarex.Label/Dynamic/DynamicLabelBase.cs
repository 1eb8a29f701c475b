/*
 * Shared base for dynamic labels. It holds the page's column and site info and locates the pager
 * bound to a list control. It also turns control attributes into dictionaries and into ordered
 * value lists that fill {0}, {1}… placeholders in SQL or where text. Labels first collect the
 * attribute values, format them into their text, and then call RemoveCondition to replace each
 * condition-pattern match with " 1=1 " before querying. GetCurrentPageColumnId lets a label fall
 * back to the page's column when it has no positive ID of its own.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using Calsarex.Repository;
using Calsarex.Domain;
using Calsarex.Framework;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 动态标签的基特征
    /// </summary>
    public class DynamicLabelBase : LabelBase
    {
        /// <summary>
        /// Column of the page being rendered, set by the label that creates the instance.
        /// </summary>
        private Calsarex.Domain.Column _pageColumn;
        /// <summary>
        /// 当前页的栏目
        /// </summary>
        public Column PageColumn
        {
            get
            {
                return _pageColumn;
            }
            set
            {
                _pageColumn = value;
            }
        }

        private Calsarex.Domain.SiteInfo _pageSiteInfo;
        /// <summary>
        /// 当前页的站点信息
        /// </summary>
        public SiteInfo PageSiteInfo
        {
            get
            {
                return _pageSiteInfo;
            }
            set
            {
                _pageSiteInfo = value;
            }
        }

        /// <summary>
        /// 查找目标为指定列表标签的分页标签
        /// </summary>
        /// <param name="page"></param>
        /// <param name="listID"></param>
        /// <returns></returns>
        public Pager FindPagerByList(Page page, string listID)
        {
            // The search covers only fixed depths. These are top-level page controls; two levels
            // under an HtmlForm or UserControl; and, under a MasterPage, two levels below each
            // ContentPlaceHolder found among its grandchildren. It returns the first pager whose
            // TargetID equals listID exactly, or null.
            foreach (Control c in page.Controls)
            {
                Pager pager = c as Pager;

                // A pager found at the first level is not searched into. A non-matching one is
                // skipped with continue.
                if (c is HtmlForm || c is UserControl)
                {
                    foreach (Control c2 in c.Controls)
                    {
                        pager = c2 as Pager;

                        if (pager != null)
                        {
                            if (pager.TargetID == listID)
                            {
                                return pager;
                            }
                            continue;
                        }

                        foreach (Control c3 in c2.Controls)
                        {
                            pager = c3 as Pager;

                            if (pager == null)
                            {
                                continue;
                            }

                            if (pager.TargetID == listID)
                            {
                                return pager;
                            }
                        }
                    }
                }

                // A master page's content sits in ContentPlaceHolder controls two levels down, so
                // those are searched in place of the direct children.
                if (c is MasterPage)
                {
                    foreach (Control c2 in c.Controls)
                    {
                        foreach (Control c3 in c2.Controls)
                        {
                            if (c3 is ContentPlaceHolder)
                            {
                                foreach (Control c4 in c3.Controls)
                                {
                                    pager = c4 as Pager;
                                    if (pager != null)
                                    {
                                        if (pager.TargetID == listID)
                                        {
                                            return pager;
                                        }
                                        continue;
                                    }

                                    foreach (Control c5 in c4.Controls)
                                    {
                                        pager = c5 as Pager;
                                        if (pager == null)
                                        {
                                            continue;
                                        }
                                        if (pager.TargetID == listID)
                                        {
                                            return pager;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // For a top-level control that is none of those containers, pager still holds c
                // cast to Pager. This is how a pager placed directly on the page gets matched.
                if (pager == null) continue;
                if (pager.TargetID == listID) return pager; 
            }
            return null;
        }

        /// <summary>
        /// 根据传入的标签名获取用户控件的动态属性值
        /// </summary>
        /// <param name="c">用户控件</param>
        /// <param name="tagName">用户控件的标签名如(where,order等)属性名将通过tagName+number的方式进行识别。如sql1</param>
        /// <returns></returns>
        public List<string> GetUserControlArgDynamicPropertyValue(UserControl c,string tagName)
        {
            // Attribute names match the tag by case-insensitive prefix, so "where" also catches a
            // name like "whereclause". Values are trimmed. Example: sql2="b", sql1=" a", title="x"
            // with tag "sql" give ["a", "b"].
            Dictionary<string, string> dataDictionary = GetUserControlDynamicPropertyValue(c);
            // Ordered by name as text, so sql10 comes before sql2 in the placeholder order.
            var query = from s in dataDictionary where s.Key.ToLower().StartsWith(tagName.ToLower()) orderby s.Key select s;
            List<string> plist = new List<string>();
            foreach (var s in query)
            {
                plist.Add(s.Value.ToStr().Trim());

            }
            return plist;
        }

        /// <summary>
        /// 根据传入的"sql"获取用户控件的动态属性值
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public List<string> GetUserControlArgDynamicPropertyValue(UserControl c)
        {
            // Default tag used for the raw Sql text.
            return GetUserControlArgDynamicPropertyValue(c, "sql");
        }

        /// <summary>
        /// 获取动态用户控件中的动态属性值
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetUserControlDynamicPropertyValue(UserControl c)
        {
            // Copies every attribute into a new dictionary. The ContainsKey guard keeps the first
            // value if a key repeats.
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
            IEnumerator attrNames = c.Attributes.Keys.GetEnumerator();
            while (attrNames.MoveNext())
            {
                string attrName = (string)attrNames.Current;
                if (!dataDictionary.ContainsKey(attrName))
                {
                    dataDictionary.Add(attrName, c.Attributes[attrName]);
                }

            }
            return dataDictionary;
        }
        
        /// <summary>
        /// 获取页动态服务端控件中的动态属性值
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetWebControlDynamicPropertyValue(WebControl c)
        {
            // Same copy as for user controls, but read from a WebControl.
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
            IEnumerator attrNames = c.Attributes.Keys.GetEnumerator();
            while (attrNames.MoveNext())
            {
                string attrName = (string)attrNames.Current;
                if (!dataDictionary.ContainsKey(attrName))
                {
                    dataDictionary.Add(attrName, c.Attributes[attrName]);
                }

            }
            return dataDictionary;
        }

        /// <summary>
        /// 获取动态服务端控件中的动态属性值
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetContentDynamicPropertyValue(Content c)
        {
            // Same copy as for user controls, but read from a Content control.
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
            IEnumerator attrNames = c.Attributes.Keys.GetEnumerator();
            while (attrNames.MoveNext())
            {
                string attrName = (string)attrNames.Current;
                if (!dataDictionary.ContainsKey(attrName))
                {
                    dataDictionary.Add(attrName, c.Attributes[attrName]);
                }

            }
            return dataDictionary;
        }

        /// <summary>
        /// 获取content标签中动态属性值 
        /// </summary>
        /// <param name="tagName">标签名如(where,order等)属性名将通过tagName+number的方式进行识别。如sql1</param>
        /// <returns></returns>
        public List<string> GetContentDynamicPropertyValue(Content c,string tagName)
        {
            // Same prefix match, sort and trim as the user-control version, applied to a Content
            // control's attributes.
            Dictionary<string, string> dataDictionary = GetContentDynamicPropertyValue(c);
            var query = from s in dataDictionary where s.Key.ToLower().StartsWith(tagName.ToLower()) orderby s.Key select s;
            List<string> plist = new List<string>();
            foreach (var s in query)
            {
                plist.Add(s.Value.ToStr().Trim());

            }
            return plist;
        }

        /// <summary>
        /// Each match of LabelHelper's shared condition pattern is replaced by " 1=1 ".
        /// string.Replace swaps every occurrence of that matched text. Empty input comes back as
        /// given.
        /// </summary>
        public string RemoveCondition(string sql)
        {
            if (!sql.IsEmpty())
            {
                MatchCollection mc = LabelHelper.Instance.RegCondition.Matches(sql);
                foreach (Match m in mc)
                {
                    sql = sql.Replace(m.Value, " 1=1 ");
                }
            }
            return sql;
        }
      
        /// <summary>
        /// A positive columnId wins. Otherwise the page column's ID is used when there is one, and
        /// the given value is kept when there is none. Examples: (3, col 9) gives 3, (0, col 9)
        /// gives 9, (0, null) gives 0.
        /// </summary>
        public Func<int, Column, int> GetCurrentPageColumnId = (columnId, pageColumn) => { return columnId > 0 || pageColumn == null ? columnId : pageColumn.ColumnId; };
    }
}

/*
 * Extends Web Forms controls with a lazy, depth-first walk over all of their descendants.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Calsarex.Framework
{
    /// <summary>
    /// 控件扩展
    /// </summary>
    public static class ControlExt
    {
        /// <summary>
        /// 控件下的全部子孙控件
        /// </summary>
        public static IEnumerable<Control> FindAllControls(this Control c)
        {
            foreach (Control child in c.Controls)
            {
                // Each child is yielded before its own descendants, in pre-order. The starting
                // control itself is never included, and recursion goes as deep as the tree.
                yield return child;
                foreach (Control sub in child.FindAllControls()) yield return sub;
            }
        }
    }
}

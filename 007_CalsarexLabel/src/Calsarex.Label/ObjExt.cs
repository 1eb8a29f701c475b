/*
 * Converts any object to text, null to empty, escaping single quotes as &apos; entities.
 */
using System;

namespace Calsarex.Label
{
    /// <summary>
    /// object扩展
    /// </summary>
    public static class ObjExt
    {
        public static string ToReplace(this object obj)
        {
            return obj == null ? string.Empty : obj.ToString().Replace("'", "&apos;");
        }
    }
}

/*
 * Kinds of value a query-string page parameter can hold.
 */
using System;

namespace Calsarex.ezEIP.Web.HttpModules.QueryString.Page
{
    public enum ParamType
    {
        Int,
        String,
        Bool
    }
}

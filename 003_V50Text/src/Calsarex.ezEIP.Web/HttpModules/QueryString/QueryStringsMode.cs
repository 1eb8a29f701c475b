/*
 * Query-string handling modes, with All as the zero default.
 */
namespace Calsarex.ezEIP.Web.HttpModules.QueryString
{
    public enum QueryStringsMode
    {
        Debug = 2,
        All = 0,
        OnlyList = 1
    }
}

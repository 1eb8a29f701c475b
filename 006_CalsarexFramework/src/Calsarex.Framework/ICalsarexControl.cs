namespace Calsarex.Framework
{
    /// <summary>
    /// Calsarex 表单控件（带提示/校验样式的控件）的标记接口
    /// </summary>
    public interface ICalsarexControl
    {
    }
}

/*
 * Carries the outcome of an operation to its caller: a success flag and a message.
 */
namespace Calsarex.Framework
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class ActionResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }
}

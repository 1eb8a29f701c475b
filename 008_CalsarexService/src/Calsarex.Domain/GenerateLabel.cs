/*
 * Plain label entry read from a config file rather than a table entity.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// 生成标签（读自GenerateLabel.config）
    /// </summary>
    public class GenerateLabel
    {
        public int LabelId { get; set; }
        public string LabelName { get; set; }
    }
}

/*
 * DynamicFormService reads id as an option's value and name as its text.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// zTree树节点
    /// </summary>
    public class ZTreeNode
    {
        public string id { get; set; }
        public string name { get; set; }
        public bool isParent { get; set; }
    }
}

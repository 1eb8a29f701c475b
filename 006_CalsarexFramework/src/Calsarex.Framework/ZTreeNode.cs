namespace Calsarex.Framework
{
    /// <summary>
    /// zTree 节点（序列化为 JSON：{ id, name, isParent }）
    /// </summary>
    public class ZTreeNode
    {
        public string id { get; set; }

        public string name { get; set; }

        public bool isParent { get; set; }
    }
}

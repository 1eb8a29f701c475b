/*
 * Row of Calsarex_Ext_SensitiveWord, keyed by SensitiveWordId. Each row holds one word, in
 * SensitiveWordName.
 */
using Calsarex.Repository;

namespace Calsarex.Domain
{
    /// <summary>
    /// 敏感词：Calsarex_Ext_SensitiveWord
    /// </summary>
    [TableName("Calsarex_Ext_SensitiveWord")]
    [PrimaryKey("SensitiveWordId", sequenceName = "seq_ezEIP")]
    public class SensitiveWord : DomainBase
    {
        public int SensitiveWordId { get; set; }
        public string SensitiveWordName { get; set; }
    }
}

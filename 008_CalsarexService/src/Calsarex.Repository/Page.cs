/*
 * Paging results: either a list of entities or a DataSet, each with a long TotalItems that counts
 * every matching row, not only the rows on this page.
 */
using System.Collections.Generic;
using System.Data;

namespace Calsarex.Repository
{
    /// <summary>
    /// 一页实体及总条数
    /// </summary>
    public class Page<T>
    {
        public List<T> Items { get; set; }

        public long TotalItems { get; set; }
    }

    /// <summary>
    /// 一页数据（DataSet）及总条数
    /// </summary>
    public class PageDataSet
    {
        public DataSet Items { get; set; }

        public long TotalItems { get; set; }
    }
}

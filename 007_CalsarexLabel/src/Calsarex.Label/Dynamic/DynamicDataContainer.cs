/*
 * Wraps one DataRow, its zero-based position and the total row count in a naming container.
 * Templates instantiated into it can then bind to the row and show numbering without clashing
 * control IDs.
 */
using System.Data;
using System.Web.UI;

namespace Calsarex.Label.Dynamic
{
    /// <summary>
    /// 动态数据源标签，用来显示动态数据源
    /// </summary>
    public class DynamicDataContainer : Control, INamingContainer
    {
        /// <summary>
        /// Null when the DataTable constructor received no table or an empty one.
        /// </summary>
        private DataRow m_row;
        /// <summary>
        /// 当前行index索引，默认从0开始
        /// </summary>
        private int m_index;
        /// <summary>
        /// 数据源总行数
        /// </summary>
        private int m_itemcount;


        /// <summary>
        /// 动态数据源标签的构造函数
        /// </summary>
        /// <param name="dt"></param>
        public DynamicDataContainer(DataTable dt)
        {
            // This constructor keeps only the first row. Index and count stay 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                m_row = dt.Rows[0];
            }
            else
            {
                m_row = null;
            }
        }

        /// <summary>
        /// 动态数据源标签的构造函数
        /// </summary>
        /// <param name="row"></param>
        /// <param name="itemIndex"></param>
        /// <param name="itemCount"></param>
        public DynamicDataContainer(DataRow row, int itemIndex, int itemCount)
        {
            // Used for per-row containers built from a query result, as in Category.
            m_index = itemIndex;
            m_itemcount = itemCount;
            m_row = row;
        }

        /// <summary>
        /// 动态数据源的数据行信息
        /// </summary>
        public DataRow DataRow
        {
            get
            {
                return m_row;
            }
        }

        /// <summary>
        /// 当前行数据源的位置
        /// </summary>
        public int ItemIndex
        {
            get
            {
                return m_index;
            }
        }
        /// <summary>
        /// One-based position for display. The third row has ItemIndex 2 and ItemIndexFromOne 3.
        /// </summary>
        public int ItemIndexFromOne
        {
            get
            {
                return m_index + 1;
            }
        }
        /// <summary>
        /// 数据行总行数
        /// </summary>
        public int ItemCount
        {
            get
            {
                return m_itemcount;
            }
        }
    }
}

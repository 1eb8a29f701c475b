namespace Calsarex.Service
{
    /// <summary>
    /// Nested enum with default values: SqlServer is 0, Oracle 1, MySql 2.
    /// </summary>
    public class EnumType
    {
        /// <summary>
        /// 数据库类型
        /// </summary>
        public enum DbType
        {
            /// <summary>
            /// SQLserver
            /// </summary>
            SqlServer,
            /// <summary>
            /// Oracle
            /// </summary>
            Oracle,
            /// <summary>
            /// MySQL
            /// </summary>
            MySql
        }

    }
}
